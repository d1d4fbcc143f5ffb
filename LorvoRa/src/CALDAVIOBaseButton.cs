using System;
using System.Drawing;
using System.Windows.Forms;

namespace LorvoRa
{
    #region CALDAVIOBaseButton - the library's push button
    /// <summary>
    /// A flat push button drawn in the library's style. Bounds are device pixels. When the text
    /// does not fit, the button widens up to MaxWidth (pixels; 0 = never widen), in the direction
    /// GrowDirection names, so huge fonts still show their text.
    /// </summary>
    public class CALDAVIOBaseButton : Control
    {
        #region Inner types
        /// <summary>
        /// Which way the button widens. Left: the right edge stays; Right: the left edge stays;
        /// Horizontal: both edges move by half; Down: the left edge stays and, once MaxWidth is
        /// reached, the button grows downward so the text wraps onto a second line.
        /// absolute_left keeps the left edge and relative_right keeps the right edge.
        /// </summary>
        public enum Grow
        {
            Left = 0, LEFT = 0, left = 0, RightToLeft = 0, relative_right = 0,
            Right = 1, RIGHT = 1, right = 1, LeftToRight = 1, absolute_left = 1,
            Horizontal = 2, both = 2, LeftRight = 2,
            Down = 3, down = 3
        }
        #endregion

        #region Private Members
        private int _maxWidth;
        private Grow _growDirection = Grow.Right;
        private bool _pressed;
        private Rectangle _requested;
        private bool _fitting;
        #endregion

        #region Constructor
        public CALDAVIOBaseButton()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            BackColor = Color.LightGray;
            ForeColor = Color.Black;
            Font = BaseGlobals.MultiAdjust(new Font("Tahoma", 8f, FontStyle.Bold), true, true);
            _requested = new Rectangle(0, 0, BaseGlobals.MultiAdjust(60, true, true), BaseGlobals.MultiAdjust(18, true, true));
            Size = _requested.Size;
        }
        #endregion

        #region Public Properties
        /// <summary>Largest width (pixels) the button may widen to; 0 keeps the width set.</summary>
        public int MaxWidth
        {
            get { return _maxWidth; }
            set { _maxWidth = value; FitText(); }
        }

        public Grow GrowDirection
        {
            get { return _growDirection; }
            set { _growDirection = value; FitText(); }
        }
        #endregion

        #region Sizing
        /// <summary>Pixel width the text needs, with a margin each side.</summary>
        internal int TextWidthNeeded()
        {
            Size s = TextRenderer.MeasureText(Text ?? "", Font);
            return s.Width + BaseGlobals.MultiAdjust(8, true, true);
        }

        /// <summary>Lays the button out again from the bounds the caller asked for.</summary>
        private void FitText()
        {
            Rectangle r = _requested;
            int needed = TextWidthNeeded();
            if (_maxWidth > 0 && needed > r.Width)
            {
                int w = Math.Min(needed, Math.Max(_maxWidth, r.Width));
                int extra = w - r.Width;
                switch (_growDirection)
                {
                    case Grow.Left:
                        r.X -= extra;
                        break;
                    case Grow.Horizontal:
                        r.X -= extra / 2;
                        break;
                }
                r.Width = w;
                if (_growDirection == Grow.Down && needed > w)
                    r.Height += TextRenderer.MeasureText("Ag", Font).Height;
                // A widened button stays inside its parent.
                if (Parent != null)
                {
                    if (r.Right > Parent.ClientSize.Width)
                        r.X = Parent.ClientSize.Width - r.Width;
                    if (r.X < 0)
                        r.X = 0;
                }
            }
            _fitting = true;
            SetBounds(r.X, r.Y, r.Width, r.Height);
            _fitting = false;
            Invalidate();
        }

        protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
        {
            if (!_fitting)
            {
                if ((specified & BoundsSpecified.X) != 0) _requested.X = x;
                if ((specified & BoundsSpecified.Y) != 0) _requested.Y = y;
                if ((specified & BoundsSpecified.Width) != 0) _requested.Width = width;
                if ((specified & BoundsSpecified.Height) != 0) _requested.Height = height;
                if (_maxWidth > 0 && TextWidthNeeded() > _requested.Width)
                {
                    FitText();
                    return;
                }
            }
            base.SetBoundsCore(x, y, width, height, specified);
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            FitText();
        }

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            FitText();
        }

        protected override void OnParentChanged(EventArgs e)
        {
            base.OnParentChanged(e);
            FitText();
        }
        #endregion

        #region Mouse
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                _pressed = true;
                Invalidate();
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            _pressed = false;
            Invalidate();
            base.OnMouseUp(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            _pressed = false;
            Invalidate();
            base.OnMouseLeave(e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            if (e.KeyCode == Keys.Space || e.KeyCode == Keys.Enter)
                OnClick(EventArgs.Empty);
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            Invalidate();
        }
        #endregion

        #region Drawing
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            Rectangle r = new Rectangle(0, 0, Width - 1, Height - 1);
            Color fill = _pressed ? CALDAVIOColors._ObdelinGold : BackColor;
            using (SolidBrush b = new SolidBrush(fill))
                g.FillRectangle(b, 0, 0, Width, Height);
            // Raised look: light top-left edge, dark bottom-right edge; pressed swaps them.
            Color light = _pressed ? CALDAVIOColors._Obdelin60Gray : Color.White;
            Color dark = _pressed ? Color.White : CALDAVIOColors._Obdelin60Gray;
            using (Pen p = new Pen(light))
            {
                g.DrawLine(p, 1, 1, r.Right - 1, 1);
                g.DrawLine(p, 1, 1, 1, r.Bottom - 1);
            }
            using (Pen p = new Pen(dark))
            {
                g.DrawLine(p, r.Right - 1, 1, r.Right - 1, r.Bottom - 1);
                g.DrawLine(p, 1, r.Bottom - 1, r.Right - 1, r.Bottom - 1);
            }
            using (Pen p = new Pen(Focused ? Color.Black : CALDAVIOColors._Obdelin80Gray))
                g.DrawRectangle(p, r);
            Color text = Enabled ? ForeColor : CALDAVIOColors._Obdelin60Gray;
            TextFormatFlags flags = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak;
            Rectangle tr = new Rectangle(0, 0, Width, Height);
            if (_pressed)
                tr.Offset(1, 1);
            TextRenderer.DrawText(g, Text, Font, tr, text, flags);
        }
        #endregion
    }
    #endregion
}
