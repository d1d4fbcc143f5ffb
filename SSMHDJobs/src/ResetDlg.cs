/*
 * Asks which lane adjustments to reset and reports the choice as a DialogResult: Yes for all
 * lanes, No for selected lanes, Cancel otherwise. Each button goes through BtnClick, which stores
 * the result, raises ButtonClicked and closes the dialog. Listeners can act on the event or read
 * Result afterwards. OnPaint centers the prompt line across the dialog's width.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using LorvoRa;
using SSMHDLanguage;
using HDProtocol;

namespace SSMHDJobs
{
    //########################################################################
    public class ResetDlg: BaseDlgBox
    {
        //****************************************************************
        public ResetDlg()
        {
            Width = BaseGlobals.MultiAdjust(220, true, true);
            Height = BaseGlobals.MultiAdjust(100, true, true);
            DragAbility = DragState.None;
            _font = new Font("Tahoma", 7, FontStyle.Bold);

            _resetAllBtn = new Button();
            _resetAllBtn.Click += BtnClick;
            _resetAllBtn.Bounds = BaseGlobals.MultiAdjust(15, 50, 120, 18, true, true, false);
            _resetAllBtn.Text = SSMHDStrings.STR("Reset ALL Lanes");
            _resetAllBtn.Font = BaseGlobals.MultiAdjust(_font, true, true);
            _resetAllBtn.BackColor = Color.LightGray;

            _resetSelectedBtn = new Button();
            _resetSelectedBtn.Click += BtnClick;
            _resetSelectedBtn.Bounds = BaseGlobals.MultiAdjust(15, 70, 120, 18, true, true, false);
            _resetSelectedBtn.Text = SSMHDStrings.STR("Reset Selected Lanes");
            _resetSelectedBtn.Font = BaseGlobals.MultiAdjust(_font, true, true);
            _resetSelectedBtn.BackColor = Color.LightGray;

            _cancelBtn = new Button();
            _cancelBtn.Click += BtnClick;
            _cancelBtn.Bounds = BaseGlobals.MultiAdjust(150, 70, 50, 18, true, true, false);
            _cancelBtn.Text = SSMHDStrings.STR("Cancel");
            _cancelBtn.Font = BaseGlobals.MultiAdjust(_font, true, true);
            _cancelBtn.BackColor = Color.LightGray;
            
            // Defaults to Cancel, so a dialog closed without a button press reports Cancel.
            _result = DialogResult.Cancel;
            Controls.Add(_resetAllBtn);
            Controls.Add(_resetSelectedBtn);
            Controls.Add(_cancelBtn);
        }
        //****************************************************************
        public delegate void ResetEvent(Object sender, DialogResult result);
        /// <summary>
        /// Raised with the clicked button as sender, before the dialog closes.
        /// </summary>
        public event ResetEvent ButtonClicked;
        //****************************************************************
        public DialogResult Result { get { return _result; } }
        //****************************************************************
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = Graphics.FromImage(_bitmap);

            Color           fontColor = Color.Black;
            string          text = "";
            SizeF           fontSize = new SizeF(0,0);
            int             x = 0;

            _resetAllBtn.Visible = true;
            _resetSelectedBtn.Visible = true;
            _cancelBtn.Visible = true;
            // Divides the scaled width by the zoom and DPI factors to get the width in drawing
            // units. For example, Width 440 with a combined factor of 2 gives 220, so a prompt
            // measuring 180 is drawn at x = (220 - 180) / 2 = 20 and y = 25.
            int iwidth = (int)((double)Width / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));

            text = SSMHDStrings.STR("Reset lane adjustments to default values");
            fontSize = g.MeasureString(text, _font);
            x = (iwidth - (int)fontSize.Width) / 2;
            BaseGlobals.DrawString(g, text, _font, fontColor, x, 25, false);

            // The prompt is drawn into _bitmap first, and base.OnPaint is called afterwards with
            // the original arguments.
            base.OnPaint(e);
        }
        //********************************************************************
        void BtnClick(Object sender, EventArgs e)
        {
            // Reset all maps to Yes and reset selected maps to No. The only other sender, the
            // Cancel button, gives Cancel.
            if(sender == _resetAllBtn)
            {
                _result = DialogResult.Yes;
            }
            else if (sender == _resetSelectedBtn)
            {
                _result = DialogResult.No;
            }
            else
            {
                _result = DialogResult.Cancel;
            }
            // The event fires before Close, so a handler sees the dialog still open with Result
            // already set.
            if (null != ButtonClicked)
                ButtonClicked(sender, _result);
            Close();
        }
        //********************************************************************
        private Button		_resetAllBtn;
        private Button      _resetSelectedBtn;
        private Button		_cancelBtn;
        
        private DialogResult _result;
        
        private Font _font;
    }
}
