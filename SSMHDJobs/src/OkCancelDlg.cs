/*
 * Shows a fixed-size yes/no confirmation box whose message is chosen by a style number, records
 * which button was pressed, reports it through ButtonClicked and then closes itself. Style 0 asks
 * about saving, 1 about closing without saving, 2 shows a saving message with both buttons hidden,
 * and 3 reports a failed save and offers a retry. OnPaint draws the centred message lines into the
 * inherited _bitmap and then calls the base paint. Style can be changed while the box is open, and
 * that repaints only the message area.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using SSMHDLanguage;
using LorvoRa;

namespace SSMHDJobs
{
    public class OkCancelDlg : BaseDlgBox
    //************************************************************************
    {
        private int _style;
        private Button _yesBtn;
        private Button _noBtn;
        private bool _result;
        private Font _font;

        /// <summary>
        /// The style passed here is stored as given, without the 0–3 clamp the Style setter
        /// applies; a value such as 5 matches no case in OnPaint, so no text is drawn and both
        /// buttons stay visible.
        /// </summary>
        public OkCancelDlg(int style)
            : base()
        //------------------------------------------------------------------------
        {
            _style = style;
            Width = BaseGlobals.MultiAdjust(142, true, true);
            Height = BaseGlobals.MultiAdjust(104, true, true);

            DragAbility = DragState.None;

            _font = new Font("Tahoma", 8f, FontStyle.Bold);

            _yesBtn = new Button();
            // Both buttons share one handler, which tells them apart by comparing the sender with
            // _yesBtn.
            _yesBtn.Click += new EventHandler(YesNoBtnClick);
            _yesBtn.Bounds = BaseGlobals.MultiAdjust(30, 71, 34, 18, true, true, false);
            _yesBtn.Text = SSMHDStrings.STR("Yes");
            _yesBtn.Font = BaseGlobals.MultiAdjust(_font, true, true);
            _yesBtn.BackColor = Color.LightGray;

            _noBtn = new Button();
            _noBtn.Click += new EventHandler(YesNoBtnClick);
            _noBtn.Bounds = BaseGlobals.MultiAdjust(78, 71, 34, 18, true, true, false);
            _noBtn.Text = SSMHDStrings.STR("No");
            _noBtn.Font = BaseGlobals.MultiAdjust(_font, true, true);
            _noBtn.BackColor = Color.LightGray;

            _result = false;

            Controls.Add(_yesBtn);
            Controls.Add(_noBtn);

        }
        //------------------------------------------------------------------------
        public delegate void OkCancelEvent(object sender, bool result);
        public event OkCancelEvent ButtonClicked;
        public int Style
        {
            get { return _style; }
            set
            {
                // Setting the current value does nothing. Otherwise the value is clamped to 0–3,
                // so 7 becomes 3 and -1 becomes 0, and only the message band is invalidated,
                // leaving the buttons untouched.
                if (value == _style)
                    return;
                _style = value;
                if (_style > 3)
                    _style = 3;
                if (_style < 0)
                    _style = 0;
                Invalidate(new Rectangle(10, 14, 122, 52));
            }
        }

        public bool Result
        {
            get { return _result; }
        }


        protected override void OnPaint(PaintEventArgs e)
        //------------------------------------------------------------------------
        {
            // The box keeps one fixed scaled size: any resize made from outside is undone at the
            // start of each paint.
            if (Width != BaseGlobals.MultiAdjust(142, true, true) ||
                Height != BaseGlobals.MultiAdjust(104, true, true))
            {
                Width = BaseGlobals.MultiAdjust(142, true, true);
                Height = BaseGlobals.MultiAdjust(104, true, true);
            }

            Graphics g = Graphics.FromImage(_bitmap);
            Color color = Color.Black;
            string text = "";

            SizeF size = new SizeF(0, 0);
            int x = 0;
            // Set to their final state at once: showing and then hiding them again in each paint
            // invalidates the dialog from inside its own paint, over and over.
            _yesBtn.Visible = _noBtn.Visible = (_style != 2);

            // Text positions are in unscaled units, so the pixel width is divided by ZoomFactor *
            // DpiFactor. With a width of 284 and a combined factor of 2, width is 142, and a
            // string measuring 100 starts at x = (142 - 100) / 2 = 21.
            int width = (int)(Width / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));
            switch (_style)
            {
                case 0:
                    text = SSMHDStrings.STR("Save changes to");
                    size = g.MeasureString(text, _font);
                    x = (width - (int)size.Width) / 2;
                    BaseGlobals.DrawString(g, text, _font, color, x, 24, false);
                    text = SSMHDStrings.STR("the configuration?");
                    size = g.MeasureString(text, _font);
                    x = (width - (int)size.Width) / 2;
                    BaseGlobals.DrawString(g, text, _font, color, x, 39, false);
                    break;
                case 1:
                    text = SSMHDStrings.STR("Close without saving");
                    size = g.MeasureString(text, _font);
                    x = (width - (int)size.Width) / 2;
                    BaseGlobals.DrawString(g, text, _font, color, x, 24, false);
                    text = SSMHDStrings.STR("the configuration?");
                    size = g.MeasureString(text, _font);
                    x = (width - (int)size.Width) / 2;
                    BaseGlobals.DrawString(g, text, _font, color, x, 39, false);
                    break;
                case 2:
                    text = SSMHDStrings.STR("Saving changes...");
                    size = g.MeasureString(text, _font);
                    x = (width - (int)size.Width) / 2;
                    BaseGlobals.DrawString(g, text, _font, color, x, 30, false);
                    _yesBtn.Visible = false;
                    _noBtn.Visible = false;
                    break;
                case 3:
                    text = SSMHDStrings.STR("Save failed!");
                    size = g.MeasureString(text, _font);
                    x = (width - (int)size.Width) / 2;
                    BaseGlobals.DrawString(g, text, _font, color, x, 17, false);
                    text = SSMHDStrings.STR("Try again?");
                    size = g.MeasureString(text, _font);
                    x = (width - (int)size.Width) / 2;
                    BaseGlobals.DrawString(g, text, _font, color, x, 30, false);
                    _yesBtn.Visible = true;
                    _noBtn.Visible = true;
                    break;
            }
            base.OnPaint(e);
        }

        private void YesNoBtnClick(object sender,EventArgs e)
        //------------------------------------------------------------------------
        {
            // Any sender other than the yes button, including the no button, yields false.
            if (sender == _yesBtn)
                _result = true;
            else
                _result = false;

            if (ButtonClicked != null)
            {
                // The clicked button, not the dialog, is passed as sender; Result keeps the same
                // value after the box closes.
                ButtonClicked(sender, _result);
            }

            Close();
        }
    }
}
