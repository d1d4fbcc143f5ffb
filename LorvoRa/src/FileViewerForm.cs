using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace LorvoRa
{
    #region FileViewerForm - shows a text file
    /// <summary>
    /// A window that shows a text file (a log or an exported file) read only, with scroll bars.
    /// The file is read when the window is made; the caller sets the title in Text.
    /// </summary>
    public class FileViewerForm : BaseForm
    {
        private readonly TextBox _textBox;
        private readonly string _fileName;

        public FileViewerForm(ref Form parent, Point pos, bool startIcon, bool taskbar, bool sip, string fileName)
            : base(ref parent, pos, startIcon, taskbar, sip)
        {
            _fileName = fileName ?? "";
            Text = Path.GetFileName(_fileName);
            _textBox = new TextBox();
            _textBox.Multiline = true;
            _textBox.ReadOnly = true;
            _textBox.WordWrap = false;
            _textBox.ScrollBars = ScrollBars.Both;
            _textBox.BackColor = Color.White;
            _textBox.Font = BaseGlobals.MultiAdjust(new Font(FontFamily.GenericMonospace, 7f, FontStyle.Regular), true, true);
            _textBox.Bounds = BaseGlobals.MultiAdjust(0, 0, Width - 2 * BaseGlobals.ReferencePt.X, Height - BaseGlobals.ReferencePt.Y - BaseGlobals.ReferencePt.X, true, true, true);
            _textBox.Text = ReadFile(_fileName);
            Controls.Add(_textBox);
        }

        /// <summary>The file's text with its line ends as the box needs them; a note when it cannot be read.</summary>
        private static string ReadFile(string fileName)
        {
            try
            {
                string text = File.ReadAllText(fileName);
                return text.Replace("\r\n", "\n").Replace("\n", "\r\n");
            }
            catch (Exception ex)
            {
                if (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
                    return LorvoRa.Language.BaseStrings.STR("The file cannot be read:") + " " + fileName;
                throw;
            }
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            _textBox.SelectionStart = 0;
            _textBox.SelectionLength = 0;
        }
    }
    #endregion
}
