/*
 * Turns a RichTextBox character index into a 1-based line and column. It asks Win32 for the
 * caret's pixel point and compares it with the point the box reports for that index.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace SharePointBySql
{
    class CursorPosition
    {
        [DllImport("user32")] 
        public static extern int GetCaretPos(ref Point lpPoint);

        private static int GetCorrection(RichTextBox e, int index)
        {
            Point p1 = Point.Empty;
            CursorPosition.GetCaretPos(ref p1);
            Point p2 = e.GetPositionFromCharIndex(index);
            // If the two points differ, the index is taken as one past the caret and corrected by
            // one.
            return (p1 != p2) ? 1 : 0;
        }

        public static int Line(RichTextBox e, int index)
        {
            int wCorr = GetCorrection(e, index);
            return e.GetLineFromCharIndex(index) - wCorr + 1;
        }

        public static int Column(RichTextBox e, int index1)
        {
            int wCorr = GetCorrection(e, index1);
            Point wP = e.GetPositionFromCharIndex(index1 - wCorr);
            if (wP.X == 1)
            {
                return (1);
            }
            wP.X = 0;
            // X is set to 0 to find the index of the first character on that line. For example,
            // index 14 on a line starting at index 10 gives column 5.
            int wIndex = e.GetCharIndexFromPosition(wP);
            int wCol = index1 - wIndex + 1;
            return (wCol);
        }
    }
}
