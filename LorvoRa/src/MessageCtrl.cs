/*
 * Shows a message of one or more lines above a row of up to two buttons, inside a dialog box with
 * a title bar and close button. The constructor splits the text into lines, creates both buttons
 * with one shared click handler, and then sets Style. Style picks the captions, hides the buttons
 * it doesn't need and lays the rest out. The layout runs again on every resize, so the buttons
 * stay centred at the bottom. OnPaint wraps the lines to the width and centres them vertically
 * between the title bar and the button row, and a click sets Result from the button that was
 * pressed.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace LorvoRa
{
    /// <summary>
    /// The message area of a MessageDlg: the text (wrapped to the width when Wrap is set) and the
    /// buttons of its Style. A button raises ButtonClicked with Result = true for
    /// Yes/OK/Retry/Confirm and false for No/Cancel/Deny; the title bar X raises
    /// DlgBoxEventNotice(closeX) and then (close).
    /// </summary>
    public class MessageCtrl : BaseDlgBox
    {
        #region Styles
        /// <summary>
        /// STYLE_WARNING has no case of its own in the Style setter, so it shows the same single OK
        /// button as STYLE_OK.
        /// </summary>
        public const int STYLE_OK = 1;
        public const int STYLE_OKCANCEL = 2;
        public const int STYLE_YESNO = 3;
        public const int STYLE_WARNING = 4;
        public const int STYLE_RETRYCANCEL = 5;
        public const int STYLE_NONE = 6;
        public const int STYLE_CONFIRMDENY = 7;
        #endregion

        /// <summary>
        /// result is true only for the left-hand button (Yes, OK, Retry or Confirm).
        /// </summary>
        public delegate void OkCancelEvent(object sender, bool result);
        public event OkCancelEvent ButtonClicked;

        private int _style;
        private string[] _message;
        private Button _yesBtn;
        private Button _noBtn;
        private Font _font = new Font("Tahoma", 8f, FontStyle.Regular);

        public MessageCtrl(string text, int style, bool wrap)
        {
            ShowTitleBar = true;
            UseCloseBtn = true;
            Wrap = wrap;
            // Converting CRLF to LF before splitting keeps stray '\r' characters out of the lines,
            // so "a\r\nb" gives ["a", "b"]; null text gives one empty line.
            _message = (text ?? "").Replace("\r\n", "\n").Split('\n');
            _yesBtn = new Button();
            _yesBtn.BackColor = Color.LightGray;
            _yesBtn.Click += new EventHandler(BtnClick);
            _noBtn = new Button();
            _noBtn.BackColor = Color.LightGray;
            _noBtn.Click += new EventHandler(BtnClick);
            Controls.Add(_yesBtn);
            Controls.Add(_noBtn);
            // Style must be set after both buttons exist, because its setter changes their
            // captions and bounds.
            Style = style;
        }

        #region Properties
        public int Style
        {
            get { return _style; }
            set
            {
                _style = value;
                string yes = null, no = null;
                switch (_style)
                {
                    case STYLE_OKCANCEL: yes = "OK"; no = "Cancel"; break;
                    case STYLE_YESNO: yes = "Yes"; no = "No"; break;
                    case STYLE_RETRYCANCEL: yes = "Retry"; no = "Cancel"; break;
                    case STYLE_CONFIRMDENY: yes = "Confirm"; no = "Deny"; break;
                    case STYLE_NONE: break;
                    // STYLE_OK, STYLE_WARNING and any unknown code all get one OK button;
                    // STYLE_NONE leaves both captions null, so both buttons are hidden.
                    default: yes = "OK"; break;
                }
                _yesBtn.Visible = yes != null;
                _noBtn.Visible = no != null;
                // The English word is used as the key for the caption looked up through
                // Language.BaseStrings.STR.
                _yesBtn.Text = yes == null ? "" : Language.BaseStrings.STR(yes);
                _noBtn.Text = no == null ? "" : Language.BaseStrings.STR(no);
                LayoutButtons();
                Invalidate();
            }
        }

        /// <summary>True once Yes/OK/Retry/Confirm was clicked.</summary>
        public bool Result { get; private set; }

        /// <summary>The message, one string per line.</summary>
        public string[] Message { get { return _message; } set { _message = value ?? new string[0]; Invalidate(); } }

        /// <summary>
        /// Lines reads this only at paint time and the setter doesn't invalidate, so a change shows
        /// on the next repaint.
        /// </summary>
        public bool Wrap { get; set; }
        #endregion

        /// <summary>Called when the hosting form is activated: focuses the first button.</summary>
        public void Activated()
        {
            // Yes is tried first; when only one button is visible it is always the yes button,
            // since each style that sets a no caption also sets a yes one.
            if (_yesBtn.Visible)
                _yesBtn.Focus();
            else if (_noBtn.Visible)
                _noBtn.Focus();
        }

        private void LayoutButtons()
        {
            int w = BaseGlobals.MultiAdjust(44, true, true);
            int h = BaseGlobals.MultiAdjust(18, true, true);
            // The button row sits 6 u (scaled) above the bottom edge, so its position depends on
            // the current Height.
            int y = Height - h - BaseGlobals.MultiAdjust(6, true, true);
            int gap = BaseGlobals.MultiAdjust(10, true, true);
            Font f = BaseGlobals.MultiAdjust(new Font("Tahoma", 8f, FontStyle.Bold), true, true);
            _yesBtn.Font = f;
            _noBtn.Font = f;
            if (_yesBtn.Visible && _noBtn.Visible)
            {
                // The two buttons sit on either side of the centre, gap apart; with unscaled
                // values, Width 200, w 44 and gap 10 put yes at x 51 and no at x 105.
                _yesBtn.Bounds = new Rectangle(Width / 2 - gap / 2 - w, y, w, h);
                _noBtn.Bounds = new Rectangle(Width / 2 + gap / 2, y, w, h);
            }
            else
            {
                _yesBtn.Bounds = new Rectangle((Width - w) / 2, y, w, h);
                // The hidden no button takes the same bounds, so _yesBtn.Top is still the row's
                // top whichever button is visible.
                _noBtn.Bounds = _yesBtn.Bounds;
            }
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            // Button positions come from Width and Height, so they must be recomputed after each
            // resize.
            LayoutButtons();
        }

        private void BtnClick(object sender, EventArgs e)
        {
            // Both buttons share this handler, so the sender tells which one was clicked.
            Result = sender == _yesBtn;
            if (ButtonClicked != null)
                ButtonClicked(this, Result);
        }

        /// <summary>The lines to draw, wrapped to the given pixel width when Wrap is set.</summary>
        private ArrayList Lines(Graphics g, Font f, int width)
        {
            ArrayList lines = new ArrayList();
            foreach (string line in _message)
            {
                // A line that fits, or any line when Wrap is off, is kept whole; a longer line is
                // filled greedily word by word.
                if (!Wrap || g.MeasureString(line, f).Width <= width)
                {
                    lines.Add(line);
                    continue;
                }
                string cur = "";
                foreach (string word in line.Split(' '))
                {
                    string next = cur.Length == 0 ? word : cur + " " + word;
                    // The first word on a new line is always accepted, so a word wider than the
                    // width gets a line of its own and is not split.
                    if (cur.Length > 0 && g.MeasureString(next, f).Width > width)
                    {
                        lines.Add(cur);
                        cur = word;
                    }
                    else
                        cur = next;
                }
                lines.Add(cur);
            }
            return lines;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Text is drawn into the inherited _bitmap and base.OnPaint is called afterwards; the
            // scaled font is created and disposed on each paint.
            using (Graphics g = Graphics.FromImage(_bitmap))
            using (Font f = BaseGlobals.MultiAdjust(_font, true, true))
            using (StringFormat sf = new StringFormat { Alignment = StringAlignment.Center })
            {
                int margin = BaseGlobals.MultiAdjust(6, true, true);
                int top = ShowTitleBar ? BaseGlobals.MultiAdjust(TITLE_HEIGHT, true, true) : 0;
                // The text area ends where the button row starts, or at the bottom edge when both
                // buttons are hidden.
                int bottom = (_yesBtn.Visible || _noBtn.Visible) ? _yesBtn.Top : Height;
                ArrayList lines = Lines(g, f, Width - 2 * margin);
                int lineHeight = (int)Math.Ceiling(f.GetHeight(g));
                // Centres the block between top and bottom, at least margin down; with top 20,
                // bottom 170, 3 lines of 14 px and margin 6, the offset is (150-42)/2 = 54, so y
                // starts at 74. Text taller than the space starts margin below top and runs
                // downward.
                int y = top + Math.Max(margin, (bottom - top - lines.Count * lineHeight) / 2);
                foreach (string line in lines)
                {
                    g.DrawString(line, f, Brushes.Black, new RectangleF(margin, y, Width - 2 * margin, lineHeight), sf);
                    y += lineHeight;
                }
            }
            base.OnPaint(e);
        }
    }
}
