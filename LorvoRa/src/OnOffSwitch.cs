/*
 * Draws a small on/off switch that flips on each mouse press. Painting renders the word On or Off
 * into an offscreen bitmap the size of the control. It then copies the clipped part to the screen
 * and draws the matching icon at the top left. A press toggles the state, repaints, raises
 * SwitchedOn or SwitchedOff, and then raises LabelMouseDown with the white label's UID; a release
 * raises LabelMouseUp with the same UID. Setting SwitchState changes the look without raising the
 * switch events.
 */
using System.Reflection;
using System.Windows.Forms;
using System.Drawing;

namespace LorvoRa {
    #region OnOffSwitch - Class used to implement the ON/OFF controls
    /// <summary>
    /// This class is used to draw and implmenet an On/Off Switch control.
    /// </summary>
    public class OnOffSwitch : Control {
        #region Inner Classes and delegates
        /// <summary>
        /// SwitchedOn and SwitchedOff fire only from a mouse press, never from the SwitchState
        /// setter.
        /// </summary>
        public delegate void SwitchEvent();
        public event SwitchEvent SwitchedOn;
        public event SwitchEvent SwitchedOff;
        /// <summary>
        /// Label events carry the uID given to the constructor, so one handler can tell several
        /// switches apart.
        /// </summary>
        public delegate void SwitchLabelEvent(MouseEventArgs e, int uID);
        public event SwitchLabelEvent LabelMouseDown;
        public event SwitchLabelEvent LabelMouseUp;
        #endregion

        #region Private Members
        private bool _switchedOn;
        /// <summary>
        /// Offscreen surface for the text. It has to match the control size, so the Bounds setter
        /// replaces it whenever the size is set that way.
        /// </summary>
        private Bitmap _bitmap;
        /// <summary>
        /// Eight black copies of the text sit at every one-pixel neighbour of the white label's
        /// position 17,4. Because they are drawn first, they give the white text a black border.
        /// </summary>
        private CALDAVIOBaseLabel _textLbl1;
        private CALDAVIOBaseLabel _textLbl2;
        private CALDAVIOBaseLabel _textLbl3;
        private CALDAVIOBaseLabel _textLbl4;
        private CALDAVIOBaseLabel _textLbl5;
        private CALDAVIOBaseLabel _textLbl6;
        private CALDAVIOBaseLabel _textLbl7;
        private CALDAVIOBaseLabel _textLbl8;
        private CALDAVIOBaseLabel _textLblWhite;
        /// <summary>
        /// _icon holds whichever of the two icons the last paint chose.
        /// </summary>
        public Icon _onIcon;
        public Icon _offIcon;
        public Icon _icon;
        #endregion

        #region Constructor
        public OnOffSwitch(int uID) {
            _switchedOn = false;
            this.Visible = true;
            // The control and the bitmap start at the scaled 46 by 19 size, while the label
            // rectangles are given in unscaled pixels.
            this.Size = new Size(BaseGlobals.MultiAdjust(46, true, true), BaseGlobals.MultiAdjust(19, true, true));
            _bitmap = new Bitmap(BaseGlobals.MultiAdjust(46, true, true), BaseGlobals.MultiAdjust(19, true, true));
            this.MouseDown += new MouseEventHandler(this.SwitchMouseDown);
            Assembly myAssembly = Assembly.GetExecutingAssembly();
            System.IO.Stream myStream;
            myStream = myAssembly.GetManifestResourceStream("LorvoRa.graphics.SwitchOnIcon.ico");
            // Each icon is loaded from the assembly's embedded resources at a scaled 20 by 20
            // size.
            _onIcon = new Icon(myStream, BaseGlobals.MultiAdjust(20, true, true), BaseGlobals.MultiAdjust(20, true, true));
            myStream = myAssembly.GetManifestResourceStream("LorvoRa.graphics.SwitchOffIcon.ico");
            _offIcon = new Icon(myStream, BaseGlobals.MultiAdjust(20, true, true), BaseGlobals.MultiAdjust(20, true, true));
            // One Font instance is shared by all nine labels.
            Font font = new Font("Tahoma", 8.0f, FontStyle.Bold);
            _textLbl1 = new CALDAVIOBaseLabel(new Rectangle(18, 5, 28, 13), false);
            _textLbl1.TextFont = font;
            _textLbl1.TextColor = Color.Black;
            _textLbl2 = new CALDAVIOBaseLabel(new Rectangle(16, 3, 28, 13), false);
            _textLbl2.TextFont = font;
            _textLbl2.TextColor = Color.Black;
            _textLbl3 = new CALDAVIOBaseLabel(new Rectangle(18, 3, 28, 13), false);
            _textLbl3.TextFont = font;
            _textLbl3.TextColor = Color.Black;
            _textLbl4 = new CALDAVIOBaseLabel(new Rectangle(16, 5, 28, 13), false);
            _textLbl4.TextFont = font;
            _textLbl4.TextColor = Color.Black;
            _textLbl5 = new CALDAVIOBaseLabel(new Rectangle(18, 4, 28, 13), false);
            _textLbl5.TextFont = font;
            _textLbl5.TextColor = Color.Black;
            _textLbl6 = new CALDAVIOBaseLabel(new Rectangle(17, 5, 28, 13), false);
            _textLbl6.TextFont = font;
            _textLbl6.TextColor = Color.Black;
            _textLbl7 = new CALDAVIOBaseLabel(new Rectangle(17, 3, 28, 13), false);
            _textLbl7.TextFont = font;
            _textLbl7.TextColor = Color.Black;
            _textLbl8 = new CALDAVIOBaseLabel(new Rectangle(16, 4, 28, 13), false);
            _textLbl8.TextFont = font;
            _textLbl8.TextColor = Color.Black;
            _textLblWhite = new CALDAVIOBaseLabel(new Rectangle(17, 4, 28, 13), false);
            _textLblWhite.TextFont = font;
            _textLblWhite.TextColor = Color.White;
            // Only the white label carries the uID, and both label events read it from there.
            _textLblWhite.UID = uID;

        }
        #endregion

        #region Public Properties
        public bool SwitchState {
            get { return _switchedOn; }
            set {
                // Setting the same state does nothing and causes no repaint. A change repaints but
                // raises no switch event.
                if (value == _switchedOn)
                    return;
                else {
                    if (value)
                        _switchedOn = true;
                    else
                        _switchedOn = false;

                    this.Refresh();
                }
            }
        }
        public new Rectangle Bounds {
            get { return base.Bounds; }
            set {
                // This hides Control.Bounds rather than overriding it, so only assignments made
                // through an OnOffSwitch reference also rebuild the bitmap at the new size.
                base.Bounds = value;
                this.Size = new Size(value.Width, value.Height);
                _bitmap = new Bitmap(value.Width, value.Height);
            }
        }
        public CALDAVIOBaseLabel Label { get { return _textLblWhite; } }
        public Rectangle TextBounds {
            set {
                // The text area starts 17 pixels in. For a 60 by 20 value, the white label gets a
                // 43 by 16 rectangle at 17,4, with the value's X and Y as adjustments, and the
                // eight border labels get width 43.
                int width = value.Width - 17;
                _textLblWhite.TextRect = new Rectangle(17, 4, value.Width - 17, value.Height - 4);
                _textLblWhite.XAdjust = value.X;
                _textLblWhite.YAdjust = value.Y;
                _textLbl1.Width = width; _textLbl2.Width = width; _textLbl3.Width = width; _textLbl4.Width = width;
                _textLbl5.Width = width; _textLbl6.Width = width; _textLbl7.Width = width; _textLbl8.Width = width;
            }
        }
        #endregion

        #region Override Method
        /// <summary>
        /// This method is invoked whenever the display is to be redrawn
        /// </summary>
        /// <param name="e">The eventargs for the paint method</param>
        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e) {
            // All text is drawn on the bitmap's Graphics. Background painting is sent there too,
            // through a new PaintEventArgs that keeps the original clip.
            Graphics g = Graphics.FromImage(_bitmap);
            PaintEventArgs args = new PaintEventArgs(g, e.ClipRectangle);
            g.Clear(this.BackColor);
            base.OnPaintBackground(args);
            string tmp;
            if (_switchedOn) {
                // Every label gets the same localized word so the border copies line up with the
                // white text.
                _textLblWhite.Text = _textLbl8.Text = _textLbl7.Text = _textLbl6.Text = _textLbl5.Text = _textLbl4.Text = _textLbl3.Text = _textLbl2.Text = _textLbl1.Text = tmp = LorvoRa.Language.BaseStrings.STR("On");
                _textLbl1.OnDraw(g, false);
                _textLbl2.OnDraw(g, false);
                _textLbl3.OnDraw(g, false);
                _textLbl4.OnDraw(g, false);
                _textLbl5.OnDraw(g, false);
                _textLbl6.OnDraw(g, false);
                _textLbl7.OnDraw(g, false);
                _textLbl8.OnDraw(g, false);
                _textLblWhite.OnDraw(g, false);

                _icon = _onIcon;
            } else {
                _textLblWhite.Text = _textLbl8.Text = _textLbl7.Text = _textLbl6.Text = _textLbl5.Text = _textLbl4.Text = _textLbl3.Text = _textLbl2.Text = _textLbl1.Text = tmp = LorvoRa.Language.BaseStrings.STR("Off");
                // A disabled switch in the Off state uses two grey tones in place of black and
                // white.
                if (!this.Enabled) {
                    _textLbl8.TextColor = _textLbl7.TextColor = _textLbl6.TextColor = _textLbl5.TextColor = _textLbl4.TextColor = _textLbl3.TextColor = _textLbl2.TextColor = _textLbl1.TextColor = CALDAVIOColors._Obdelin80Gray;
                    _textLblWhite.TextColor = CALDAVIOColors._Obdelin20Gray;
                } else {
                    _textLbl8.TextColor = _textLbl7.TextColor = _textLbl6.TextColor = _textLbl5.TextColor = _textLbl4.TextColor = _textLbl3.TextColor = _textLbl2.TextColor = _textLbl1.TextColor = Color.Black;
                    _textLblWhite.TextColor = Color.White;
                }
                _textLbl1.OnDraw(g, false);
                _textLbl2.OnDraw(g, false);
                _textLbl3.OnDraw(g, false);
                _textLbl4.OnDraw(g, false);
                _textLbl5.OnDraw(g, false);
                _textLbl6.OnDraw(g, false);
                _textLbl7.OnDraw(g, false);
                _textLbl8.OnDraw(g, false);
                _textLblWhite.OnDraw(g, false);
                _icon = _offIcon;
            }
            // The bitmap's Graphics is released before the bitmap is copied to the screen.
            g.Dispose();

            // Copies only the clipped area of the bitmap to the same position on screen.
            e.Graphics.DrawImage(_bitmap, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle, GraphicsUnit.Pixel);

            // The icon is drawn straight onto the screen after the bitmap, so it sits over the
            // text area at the top left.
            BaseGlobals.DrawIcon(e.Graphics, this._icon, 0, 0, false, false);
        }
        #endregion
        #region Event Methods
        private void SwitchMouseDown(object sender, MouseEventArgs e) {
            // The state is toggled and repainted before the event fires, so handlers already read
            // the new SwitchState.
            if (_switchedOn) {
                _switchedOn = false;
                this.Refresh();
                if (SwitchedOff != null)
                    SwitchedOff();
            } else {
                _switchedOn = true;
                this.Refresh();
                if (SwitchedOn != null)
                    SwitchedOn();
            }
            // LabelMouseDown follows the switch event on every press, whichever way the switch
            // moved.
            if (LabelMouseDown != null)
                LabelMouseDown(e, this._textLblWhite.UID);
        }
        protected override void OnMouseUp(MouseEventArgs e) {
            base.OnMouseUp(e);
            // base.OnMouseUp runs first, so ordinary MouseUp subscribers see the release before
            // LabelMouseUp.
            if (LabelMouseUp != null)
                LabelMouseUp(e, this._textLblWhite.UID);
        }
        #endregion
    }
    #endregion
}
