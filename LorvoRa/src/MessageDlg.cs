/*
 * Shows a message with a chosen button style in its own borderless white form by wrapping a
 * MessageCtrl. Each constructor builds the control, sizes the form to match it and hooks its
 * events. A button answer becomes DialogResult Yes or No and is raised again as ButtonClicked; a
 * close notice from the control closes the form; drag offsets move the form. Two constructors also
 * centre the form on a given rectangle, and one of them can close it after a set time. The public
 * properties read and write straight through to the control, which every constructor creates
 * before anything else can use it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;

namespace LorvoRa {
    #region UpdateMVS Message Dialog Box - this class is used to allow formatted responses to errors
    /// <summary>
    /// This class is uses the MessageCtrl class to instantiate a template that can be used to answer common
    /// questions.  This class also provides extra formatting fot the questions
    /// </summary>
    public class MessageDlg : System.Windows.Forms.Form {
        /// <summary>
        /// Raised after DialogResult has been set, passing on the bool the wrapped control
        /// reported.
        /// </summary>
        public delegate void OkCancelEvent(object sender, bool result);
        public event OkCancelEvent ButtonClicked;
        #region Style names callers pass as the int style
        /// <summary>
        /// The nested classes below are alias names for MessageCtrl style values, and several names
        /// share one value. For example, DlgType.TimedOk equals DlgType.Ok, so a timed close comes
        /// from the timeToLive constructor argument, not from the style.
        /// </summary>
        public const int _DLG_OK = MessageCtrl.STYLE_OK, _DLG_ERROR = MessageCtrl.STYLE_WARNING;
        public static class MessageDlgButtons { public const int OK = MessageCtrl.STYLE_OK, ok = MessageCtrl.STYLE_OK, OKCancel = MessageCtrl.STYLE_OKCANCEL, YesNo = MessageCtrl.STYLE_YESNO, yesno = MessageCtrl.STYLE_YESNO, none = MessageCtrl.STYLE_NONE; }
        public static class DlgType { public const int Ok = MessageCtrl.STYLE_OK, TimedOk = MessageCtrl.STYLE_OK; }
        public static class DLGTYPES { public const int OKAY = MessageCtrl.STYLE_OK, YESNO = MessageCtrl.STYLE_YESNO; }
        public static class MessageDlgType { public const int Ok = MessageCtrl.STYLE_OK, YesNo = MessageCtrl.STYLE_YESNO; }
        public static class MessageButtonsTypes { public const int OK_ONLY = MessageCtrl.STYLE_OK; }
        public static class Type { public const int Warning = MessageCtrl.STYLE_WARNING; }
        public static class Style { public const int OK = MessageCtrl.STYLE_OK, RETRYCANCEL = MessageCtrl.STYLE_RETRYCANCEL; }
        #endregion
        #region Private Member Variables
        private Button _noBtn;
        private MessageCtrl _control;
        private System.Windows.Forms.Timer _timer;
        private System.Drawing.Graphics _g;

        #endregion
        #region Constructors
        //Yes and No
        public MessageDlg(string text, int style, bool wrap) {
            //Creat the base graphic object to set prefered text size- Touchscreen baseline 800x480
            _g = this.CreateGraphics();
            _g.Dispose();
            // Base size in layout units. MultiAdjust scales it before it is applied to the
            // control, and the form then copies the control's scaled size so the two match
            // exactly.
            int Width = 152;
            int Height = 114;
            //Form set up
            this.ControlBox = false;
            this.BackColor = Color.White;
            this.FormBorderStyle = FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;

            //Load Icon for the window.            
            Assembly a = Assembly.GetExecutingAssembly();
            this.Icon = new System.Drawing.Icon(a.GetManifestResourceStream("LorvoRa.graphics.ssmce.ico"));

            //This is the underlying message portion of the dialog
            _control = new MessageCtrl(text, style, wrap);

            //Create the No button.
            _noBtn = new Button();
            _noBtn.Visible = false;
            _control.Location = new Point(0, 0);
            _control.Width = BaseGlobals.MultiAdjust(Width, true, true);
            _control.Height = BaseGlobals.MultiAdjust(Height, true, true);
            _control.DragAbility = BaseDlgBox.DragState.overridden;
            // Control events are routed to this form: button answers, close notices and drag
            // offsets.
            _control.ButtonClicked += new MessageCtrl.OkCancelEvent(YesNoBtnClick);
            _control.DlgBoxEventNotice += new BaseDlgBox.DlgBoxEvent(DlgBoxEventNotice);
            // In this constructor, disposing the control also closes the form.
            _control.Disposed += new EventHandler(DlgDisposed);
            _control.DragDlg += new BaseDlgBox.DlgBoxMouseEvent(DragDialog);
            this.Controls.Add(_control);
            this.Width = _control.Width;
            this.Height = _control.Height;
            this.Text = "Message Window";
            this.Activated += new EventHandler(this.MessageDlgActivated);
        }
        //Yes and No
        public MessageDlg(string text, int style, bool show, System.Drawing.Rectangle pRect, int? widthValue = null, int? heightValue = null) {
            _g = this.CreateGraphics();
            _g.Dispose();
            // A null width or height falls back to 152 by 114. Unlike the timed constructor, an
            // explicit 0 is passed on to MultiAdjust unchanged.
            int Width = widthValue == null ? 152 : (int)widthValue;
            int Height = heightValue == null ? 114 : (int)heightValue;
            this.ControlBox = false;
            this.BackColor = Color.White;
            this.FormBorderStyle = FormBorderStyle.None;

            Assembly a = Assembly.GetExecutingAssembly();
            this.Icon = new System.Drawing.Icon(a.GetManifestResourceStream("LorvoRa.graphics.ssmce.ico"));

            //This is the underlying message portion of the dialog
            _control = new MessageCtrl(text, style, show);

            //Create the No button.
            _noBtn = new Button();
            _noBtn.Visible = false;
            this.Controls.Add(_noBtn);
            _control.Location = new Point(0, 0);
            _control.Width = BaseGlobals.MultiAdjust(Width, true, true);
            _control.Height = BaseGlobals.MultiAdjust(Height, true, true);
            _control.DragAbility = BaseDlgBox.DragState.overridden;
            _control.ButtonClicked += new MessageCtrl.OkCancelEvent(YesNoBtnClick);
            _control.DlgBoxEventNotice += new BaseDlgBox.DlgBoxEvent(DlgBoxEventNotice);
            _control.DragDlg += new BaseDlgBox.DlgBoxMouseEvent(DragDialog);
            this.Controls.Add(_control);
            this.Width = _control.Width;
            this.Height = _control.Height;
            //Calculate the position of the messagebox to be at the center of the parent screen.
            Point p = BaseGlobals.MultiAdjust(pRect.Width / 2, pRect.Height / 2, true, true, false);
            p.X = pRect.X + p.X - this.Width / 2;
            p.Y = pRect.Y + p.Y - this.Height / 2;
            this.Location = p;
            //Assign a title to the message window            
            this.Text = "Message Window";
            this.Activated += new EventHandler(this.MessageDlgActivated);
        }

        public MessageDlg(string text, int style, bool show, System.Drawing.Rectangle pRect, int timeToLive, int width, int height) {
            _g = this.CreateGraphics();
            _g.Dispose();
            // Zero means the default 152 by 114; any other value goes to MultiAdjust as given.
            if (width == 0) width = 152;
            if (height == 0) height = 114;
            this.ControlBox = false;
            this.BackColor = Color.White;
            this.FormBorderStyle = FormBorderStyle.None;

            Assembly a = Assembly.GetExecutingAssembly();
            this.Icon = new System.Drawing.Icon(a.GetManifestResourceStream("LorvoRa.graphics.ssmce.ico"));

            //This is the underlying message portion of the dialog
            _control = new MessageCtrl(text, style, show);
            // This variant hides the control's close button.
            _control.UseCloseBtn = false;

            //Create the No button.
            _noBtn = new Button();
            _noBtn.Visible = false;
            this.Controls.Add(_noBtn);
            _control.Location = new Point(0, 0);
            _control.Width = BaseGlobals.MultiAdjust(width, true, true);
            _control.Height = BaseGlobals.MultiAdjust(height, true, true);
            _control.DragAbility = BaseDlgBox.DragState.overridden;
            _control.ButtonClicked += new MessageCtrl.OkCancelEvent(YesNoBtnClick);
            _control.DlgBoxEventNotice += new BaseDlgBox.DlgBoxEvent(DlgBoxEventNotice);
            _control.DragDlg += new BaseDlgBox.DlgBoxMouseEvent(DragDialog);
            this.Controls.Add(_control);
            this.Width = _control.Width;
            this.Height = _control.Height;
            //Calculate the position of the messagebox to be at the center of the parent screen.
            Point p = BaseGlobals.MultiAdjust(pRect.Width / 2, pRect.Height / 2, true, true, false);
            p.X = pRect.X + p.X - this.Width / 2;
            p.Y = pRect.Y + p.Y - this.Height / 2;
            this.Location = p;
            //Add a timer to hold the dialog for a few seconds
            if (timeToLive > 0) {
                this._timer = new System.Windows.Forms.Timer();
                this._timer.Interval = timeToLive;
                this._timer.Tick += new EventHandler(this.TimerTick);
                this._timer.Enabled = true;
            }
            //Assign a title to the message window            
            this.Text = "Message Window";
            this.Activated += new EventHandler(this.MessageDlgActivated);
        }
        #endregion
        #region public Properties
        /// <summary>
        /// These properties hold no state of their own; each one reads or writes the wrapped
        /// control.
        /// </summary>
        public int ButtonStyle { get { return _control.Style; } set { _control.Style = value; } }
        public bool Result { get { return _control.Result; } }
        public string[] Message { get { return _control.Message; } set { _control.Message = value; } }
        public bool Wrap { get { return _control.Wrap; } set { _control.Wrap = value; } }
        public bool UseCloseButton { get { return _control.UseCloseBtn; } set { _control.UseCloseBtn = value; } }
        #endregion
        #region Event methods
        /// <summary>
        /// Passes each activation of the form on to the control.
        /// </summary>
        private void MessageDlgActivated(object sender, EventArgs e) {
            _control.Activated();
        }
        private void DlgDisposed(object sender, EventArgs e) {
            Close();
        }
        protected override void OnPaint(PaintEventArgs e) {
            // Call methods of the base class and Control.
            base.OnPaint(e);
        }
        private void TimerTick(object sender, EventArgs e) {
            // The timer is stopped first so it cannot tick again while the form is closing.
            this._timer.Enabled = false;
            this.Close();
        }
        private void YesNoBtnClick(object sender, bool result) {
            // Yes or No is what ShowDialog returns. It is set before ButtonClicked is raised, so
            // subscribers can already read it from DialogResult.
            if (result) {
                DialogResult = DialogResult.Yes;
            } else {
                DialogResult = DialogResult.No;
            }
            if (ButtonClicked != null) {
                ButtonClicked(this, result);
            }
        }
        private void DlgBoxEventNotice(object sender, BaseDlgBox.DlgBoxResult result) {
            // Only a close notice from this form's own control closes it; other senders and
            // results are ignored.
            if (sender == _control && result == BaseDlgBox.DlgBoxResult.close) {
                this.Close();//Closes dialog when close button clicked.
            }
        }
        private void DragDialog(object sender, int x, int y) {
            // x and y are offsets added to the current position, so the form follows the drag one
            // step at a time.
            this.Left += x;
            this.Top += y;
        }
        #endregion
    }
    #endregion
}
