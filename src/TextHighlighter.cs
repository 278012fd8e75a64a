/*
 * Keeps two keyword tables and two RichTextBoxPro controls together for highlighting, all supplied
 * once through the constructor.
 */
using System.Collections;
using System.Windows.Forms;

namespace SharePointBySql
{
    // Class to highlight text in a RichTextBox.
    class TextHighlighter
    {
        private Hashtable myHashtable_keyWordAllowed = null;
        private Hashtable myHashtable_keyWordNotAllowed = null;
        private RichTextBoxPro myRichTextBox = null;
        private RichTextBoxPro myRichTextBox_Twin = null;

		/// <summary>
		/// Stores references to the caller's tables and boxes rather than copies, with no null
		/// checks, so later changes to those tables show through here.
		/// </summary>
		public TextHighlighter(Hashtable keyWordAllowed, Hashtable keyWordNotAllowed, RichTextBoxPro richTextBox, RichTextBoxPro richTextBox_Twin)
		{
			myHashtable_keyWordAllowed = keyWordAllowed;
			myHashtable_keyWordNotAllowed = keyWordNotAllowed;
			myRichTextBox = richTextBox;
			myRichTextBox_Twin = richTextBox_Twin;
		}

    }
}
