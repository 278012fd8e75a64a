using System.Windows.Forms;

namespace SharePointBySql
{
    /// <summary>
    /// The query editor.
    /// </summary>
    class RichTextBoxPro : RichTextBox
    {
    }
}
