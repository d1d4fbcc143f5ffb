/*
 * Shows a small fixed-size Yes/No dialog that asks to restart an automatic configuration (option
 * 0) or to reboot the sensor (option 1). Style picks one of three states: 0 asks the question, 1
 * shows progress, and 2 reports a failure and offers a retry. The constructor builds both buttons
 * and wires them to one click handler. OnPaint draws centered text for the current option and
 * style. A click stores Result and raises YesNoClicked, and callers then move the dialog between
 * states by setting Style.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using LorvoRa;
using Obdelin.SS125Protocol;

using SSMHDLanguage;

namespace SSMHDJobs
{
    /// <summary>
    /// The constructor stores option and style as given, without the clamping the properties apply.
    /// An option outside 0..1 or a style outside 0..2 matches no case in OnPaint, so no text is
    /// drawn.
    /// </summary>
    public class RestartCfgDlg : BaseDlgBox
    {
        private int _style;
        private int _option;

        private CALDAVIOBaseButton _yesBtn;
        private CALDAVIOBaseButton _noBtn;

        bool _result;

        private Font _font;

        public RestartCfgDlg(int option, int style)
        {

            _style = style;
            _option = option;

            // These scaled sizes are the same ones OnPaintBackground checks and restores, so the
            // dialog keeps this size.
            Width = BaseGlobals.MultiAdjust(142, true, true);
            Height = BaseGlobals.MultiAdjust(104, true, true);
            DragAbility = BaseDlgBox.DragState.NoDrag;

            // The unscaled font is used for measuring and drawing the text in OnPaint, while the
            // buttons get scaled copies of it through MultiAdjust.
            _font = new Font("Tahoma", 8, FontStyle.Bold);

            #region dlg buttons
            _yesBtn = new CALDAVIOBaseButton();
            _yesBtn.MaxWidth = BaseGlobals.MultiAdjust(60, true, true);
            _yesBtn.GrowDirection = CALDAVIOBaseButton.Grow.Left;
            _yesBtn.Click += new EventHandler(YesNoBtnClick);
            // The buttons sit at x 33 and x 75 and are each 34 wide, leaving 8 units between them.
            // Their GrowDirection values point away from each other, and MaxWidth limits each one
            // to 60.
            _yesBtn.Bounds = BaseGlobals.MultiAdjust(33, 71, 34, 18, true, true, false);
            _yesBtn.Text = SSMHDStrings.STR("Yes");
            _yesBtn.Font = BaseGlobals.MultiAdjust(_font, true, true);
            _yesBtn.BackColor = Color.LightGray;

            _noBtn = new CALDAVIOBaseButton();
            _noBtn.MaxWidth = BaseGlobals.MultiAdjust(60, true, true);
            _noBtn.GrowDirection = CALDAVIOBaseButton.Grow.Right;
            _noBtn.Click += new EventHandler(YesNoBtnClick);
            _noBtn.Bounds = BaseGlobals.MultiAdjust(75, 71, 34, 18, true, true, false);
            _noBtn.Text = SSMHDStrings.STR("No");
            _noBtn.Font = BaseGlobals.MultiAdjust(_font, true, true);
            _noBtn.BackColor = Color.LightGray;

            // Result reads false until the Yes button is clicked.
            _result = false;

            #endregion

            Controls.Add(_yesBtn);
            Controls.Add(_noBtn);
        }

        /// <summary>
        /// The handler receives the clicked button as sender, not the dialog.
        /// </summary>
        public delegate void RestartCfgEvent(object sender, bool result);
        public event RestartCfgEvent YesNoClicked;

        /// <summary>
        /// The new value is compared before it is clamped to 0..1. Only the text area is
        /// invalidated, because the buttons do not depend on the option.
        /// </summary>
        public int Option
        {
            get { return _option; }
            set
            {
                if (value != _option)
                {
                    _option = value;
                    if (_option > 1)
                    {
                        _option = 1;
                    }
                    if (_option < 0)
                    {
                        _option = 0;
                    }
                    Invalidate(new Rectangle(10, 14, 122, 52));
                }
            }
        }

        /// <summary>
        /// The style is clamped to 0..2. Update paints synchronously, so the new state is on screen
        /// before the setter returns, even if the caller then blocks the UI thread.
        /// </summary>
        public int Style
        {
            get { return _style; }
            set
            {
                if (value != _style)
                {
                    _style = value;
                    if (_style > 2)
                    {
                        _style = 2;
                    }
                    if (_style < 0)
                    {
                        _style = 0;
                    }
                    Invalidate();
                    Update();
                }
            }
        }

        public bool Result
        {
            get
            {
                return _result;
            }
        }

        /// <summary>
        /// If anything has resized the dialog, it is snapped back to its scaled fixed size before
        /// the background is painted.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            if (Width != BaseGlobals.MultiAdjust(142, true, true) || Height != BaseGlobals.MultiAdjust(104, true, true))
            {

                Width = BaseGlobals.MultiAdjust(142, true, true);
                Height = BaseGlobals.MultiAdjust(104, true, true);

            }
            base.OnPaintBackground(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Color botColor = Color.Black;
            // The text is drawn into the inherited _bitmap before base.OnPaint runs, and this
            // Graphics is disposed once painting is done.
            Graphics g = Graphics.FromImage(_bitmap);

            string text = "";
            SizeF size = new SizeF(0, 0);
            int x = 0;

            // The buttons are visible in every style but the progress one. They are set to their
            // final state here: showing and then hiding them again in each paint invalidates the
            // dialog from inside its own paint, over and over.
            _yesBtn.Visible = _noBtn.Visible = (_style != 1);
            // The width is converted back to unscaled units by dividing by the zoom and DPI
            // factors, which matches the fixed y positions. For example, a Width of 284 with a
            // combined factor of 2 gives 142, and text measuring 90 is then drawn at x = (142 -
            // 90) / 2 = 26.
            int width = (int)(Width / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));

            switch (_option)
            {
                case 0:

                    switch (_style)
                    {
                        // The question uses two lines, at y 17 and y 32.
                        case 0:
                            text = SSMHDStrings.STR("Restart automatic");
                            size = g.MeasureString(text, _font);
                            x = (width - (int)size.Width) / 2;
                            BaseGlobals.DrawString(g, text, _font, botColor, x, 17, false);
                            text = SSMHDStrings.STR("configuration?");
                            size = g.MeasureString(text, _font);
                            x = (width - (int)size.Width) / 2;
                            BaseGlobals.DrawString(g, text, _font, botColor, x, 32, false);
                            break;

                        // The progress state shows a single line and no buttons, so the user
                        // cannot answer while the restart runs.
                        case 1:
                            text = SSMHDStrings.STR("Restarting...");
                            size = g.MeasureString(text, _font);
                            x = (width - (int)size.Width) / 2;
                            BaseGlobals.DrawString(g, text, _font, botColor, x, 30, false);
                            _yesBtn.Visible = false;
                            _noBtn.Visible = false;
                            break;

                        // The failure state shows both buttons again, so Yes asks for a retry.
                        case 2:
                            text = SSMHDStrings.STR("Restart failed!");
                            size = g.MeasureString(text, _font);
                            x = (width - (int)size.Width) / 2;
                            BaseGlobals.DrawString(g, text, _font, botColor, x, 17, false);
                            text = SSMHDStrings.STR("Try again?");
                            size = g.MeasureString(text, _font);
                            x = (width - (int)size.Width) / 2;
                            BaseGlobals.DrawString(g, text, _font, botColor, x, 30, false);
                            _yesBtn.Visible = true;
                            _noBtn.Visible = true;
                            break;
                    }

                    break;

                case 1:

                    switch (_style)
                    {
                        // The reboot question fits on one line, so it is drawn at y 30.
                        case 0:
                            text = SSMHDStrings.STR("Reboot the sensor?");
                            size = g.MeasureString(text, _font);
                            x = (width - (int)size.Width) / 2;
                            BaseGlobals.DrawString(g, text, _font, botColor, x, 30, false);
                            break;

                        case 1:
                            _yesBtn.Hide();
                            _noBtn.Hide();
                            _yesBtn.Invalidate();
                            _yesBtn.Update();

                            text = SSMHDStrings.STR("Rebooting...");
                            size = g.MeasureString(text, _font);
                            x = (width - (int)size.Width) / 2;
                           BaseGlobals.DrawString(g, text, _font, botColor, x, 30, false);
                            break;

                        case 2:
                            _yesBtn.Show();
                            _noBtn.Show();
                            text = SSMHDStrings.STR("Reboot failed!");
                            size = g.MeasureString(text, _font);
                            x = (width - (int)size.Width) / 2;
                            BaseGlobals.DrawString(g, text, _font, botColor, x, 17, false);
                            text = SSMHDStrings.STR("Try again?");
                            size = g.MeasureString(text, _font);
                            x = (width - (int)size.Width) / 2;
                            BaseGlobals.DrawString(g, text, _font, botColor, x, 30, false);
                            break;
                    }
                    break;
            }

            size = g.MeasureString(text, _font);
            x = (Width - (int)size.Width) / 2;

            base.OnPaint(e);

            g.Dispose();
        }

        /// <summary>
        /// A later paint sets visibility again from Style, so for styles other than 1 the buttons
        /// reappear at the next repaint.
        /// </summary>
        public void HideButtons()
        {
            _yesBtn.Hide();
            _noBtn.Hide();
        }

        /// <summary>
        /// Any sender other than the Yes button counts as No. Result is stored even when nothing is
        /// subscribed to YesNoClicked.
        /// </summary>
        private void YesNoBtnClick(object sender, EventArgs e)
        {
            if (sender == _yesBtn)
            {
                _result = true;
            }
            else
            {
                _result = false;
            }
            if (YesNoClicked != null)
            {
                YesNoClicked(sender, _result);
            }
        }
    }
}
