using System;
using System.Drawing;
using System.Windows.Forms;

namespace LorvoRa
{
    #region CALDAVIOBaseCheckBox - the library's check box
    /// <summary>
    /// A check box drawn in the library's style: the box sits at the left of the control and the
    /// Text, when the control is wide enough, to its right. The uID given to the constructor is
    /// put on Label and echoed by the label mouse events, so one handler can tell several boxes
    /// apart; Style.ThreeDText passed as uID draws the text with a light 3D edge.
    /// Label is for the owner's label collection (AddLabel); TextBounds places it in the owner's
    /// coordinates (u). The owner does not draw it: the control draws its own text.
    /// </summary>
    public class CALDAVIOBaseCheckBox : Control
    {
        #region Inner Classes and delegates
        public enum Style
        {
            Plain = 0,
            ThreeDText = 100
        }

        public delegate void CheckBoxEvent(object sender, EventArgs e);
        public delegate void CheckBoxLabelEvent(MouseEventArgs e, int uID);

        /// <summary>Raised when Checked changes, by a click or in code.</summary>
        public new event CheckBoxEvent CheckStateChanged;
        /// <summary>Raised when the text part of the control is pressed and released.</summary>
        public event CheckBoxLabelEvent LabelMouseDown;
        public event CheckBoxLabelEvent LabelMouseUp;
        #endregion

        #region Private Members
        private bool _checked;
        private readonly int _uID;
        private readonly CALDAVIOBaseLabel _label;
        private bool _labelDown;
        #endregion

        #region Constructor
        public CALDAVIOBaseCheckBox(int uID)
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            _uID = uID;
            _label = new CALDAVIOBaseLabel(new Rectangle(0, 0, 0, 0), false);
            _label.UID = uID;
            _label.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleLeft;
            _label.LabelForOjbect = CALDAVIOBaseLabel.LabelFor.CHECKBOX;
            Font = new Font("Tahoma", 8f, FontStyle.Regular);
            ForeColor = Color.Black;
            Size = new Size(BaseGlobals.MultiAdjust(13, true, true), BaseGlobals.MultiAdjust(13, true, true));
            TabStop = true;
        }
        #endregion

        #region Public Properties
        public bool Checked
        {
            get { return _checked; }
            set
            {
                if (value == _checked)
                    return;
                _checked = value;
                Invalidate();
                if (CheckStateChanged != null)
                    CheckStateChanged(this, EventArgs.Empty);
            }
        }

        public CheckState CheckState
        {
            get { return _checked ? CheckState.Checked : CheckState.Unchecked; }
            set { Checked = value != CheckState.Unchecked; }
        }

        /// <summary>The label registered with the owner; its UID is the constructor's uID.</summary>
        public CALDAVIOBaseLabel Label { get { return _label; } }

        /// <summary>Where the text is in the owner's coordinates (u).</summary>
        public Rectangle TextBounds
        {
            get { return _label.TextRect; }
            set { _label.TextRect = value; }
        }
        #endregion

        #region Layout
        /// <summary>Side of the square box in pixels: 13 u, or less in a smaller control.</summary>
        private int BoxSize
        {
            get { return Math.Max(1, Math.Min(BaseGlobals.MultiAdjust(13, true, true), Math.Min(Width, Height) - 1)); }
        }

        private Rectangle BoxRect
        {
            get
            {
                int s = BoxSize;
                return new Rectangle(0, (Height - s) / 2, s, s);
            }
        }

        private Rectangle TextRect
        {
            get
            {
                int x = BoxSize + BaseGlobals.MultiAdjust(4, true, true);
                return new Rectangle(x, 0, Math.Max(0, Width - x), Height);
            }
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            _label.Text = Text;
            Invalidate();
        }

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            _label.TextFont = Font;
            Invalidate();
        }

        protected override void OnForeColorChanged(EventArgs e)
        {
            base.OnForeColorChanged(e);
            _label.TextColor = ForeColor;
            Invalidate();
        }
        #endregion

        #region Mouse and keys
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (CanFocus)
                Focus();
            _labelDown = TextRect.Width > 0 && TextRect.Contains(e.X, e.Y);
            if (_labelDown && LabelMouseDown != null)
                LabelMouseDown(e, _uID);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (_labelDown && LabelMouseUp != null)
                LabelMouseUp(e, _uID);
            _labelDown = false;
            // A press released over the control toggles it.
            if (e.Button == MouseButtons.Left && ClientRectangle.Contains(e.X, e.Y))
                Checked = !Checked;
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            if (e.KeyCode == Keys.Space)
                Checked = !Checked;
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            Invalidate();
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            Invalidate();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);
            Invalidate();
        }
        #endregion

        #region Drawing
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            using (SolidBrush b = new SolidBrush(BackColor))
                g.FillRectangle(b, ClientRectangle);
            Rectangle box = BoxRect;
            Color edge = Enabled ? CALDAVIOColors._Obdelin80Gray : CALDAVIOColors._Obdelin60Gray;
            using (SolidBrush b = new SolidBrush(Enabled ? Color.White : CALDAVIOColors._Obdelin20Gray))
                g.FillRectangle(b, box);
            using (Pen p = new Pen(edge))
                g.DrawRectangle(p, box.X, box.Y, box.Width - 1, box.Height - 1);
            if (_checked)
            {
                // The tick: two strokes from the left middle down to the bottom third and up to the top right.
                float w = box.Width;
                PointF[] tick = new PointF[]
                {
                    new PointF(box.X + w * 0.22f, box.Y + w * 0.50f),
                    new PointF(box.X + w * 0.42f, box.Y + w * 0.72f),
                    new PointF(box.X + w * 0.80f, box.Y + w * 0.25f)
                };
                using (Pen p = new Pen(Enabled ? Color.Black : CALDAVIOColors._Obdelin60Gray, Math.Max(1.5f, w / 7f)))
                    g.DrawLines(p, tick);
            }
            Rectangle tr = TextRect;
            if (tr.Width > 0 && !string.IsNullOrEmpty(Text))
            {
                Color color = Enabled ? ForeColor : CALDAVIOColors._Obdelin60Gray;
                TextFormatFlags flags = TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis;
                using (Font f = Font.MultiAdjust(true, true))
                {
                    if (_uID == (int)Style.ThreeDText)
                    {
                        Rectangle shade = tr;
                        shade.Offset(1, 1);
                        TextRenderer.DrawText(g, Text, f, shade, Color.White, flags);
                    }
                    TextRenderer.DrawText(g, Text, f, tr, color, flags);
                }
            }
            if (Focused && ShowFocusCues)
                ControlPaint.DrawFocusRectangle(g, new Rectangle(box.X, box.Y, box.Width, box.Height));
        }
        #endregion
    }
    #endregion
}
