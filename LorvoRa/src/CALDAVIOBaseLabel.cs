using System.Drawing;

namespace LorvoRa
{
    /// <summary>
    /// A text drawn by its owner through OnDraw; it is not a control. TextRect is in design
    /// units (u) and is scaled when drawn.
    /// </summary>
    public class CALDAVIOBaseLabel
    {
        /// <summary>Where the text sits in its rectangle. The several spellings callers use are aliases.</summary>
        public enum Alignment
        {
            TopLeft = 0, TOP_LEFT = 0, LEFT_TOP = 0, LeftTop = 0,
            TopCenter = 1, HCenterTop = 1, UpperCenter = 1, CenterHor = 1,
            TopRight = 2, TOPRIGHT = 2, RIGHT_TOP = 2,
            MiddleLeft = 3, middle_left = 3, MIDDLE_LEFT = 3, MIDLEFT = 3, Left = 3, ALIGN_LEFT = 3, LeftEdge = 3,
            MiddleCenter = 4, Center = 4, CENTER = 4, Middle = 4, middlecenter = 4, middle_center = 4, MIDDLE_CENTER = 4,
            MIDDLECENTER = 4, CenterCenter = 4, ForwardCenter = 4, BackwardCenter = 4,
            MiddleRight = 5, middle_right = 5, Right = 5, right = 5, RIGHT_MIDDLE = 5,
            BottomLeft = 6, LowerLeft = 6,
            BottomCenter = 7,
            BottomRight = 8, LowerRight = 8
        }

        /// <summary>The kind of input control a label captions.</summary>
        public enum LabelFor
        {
            None = 0, NONE = 0,
            TextBox = 1,
            ComboBox = 2, Combo = 2,
            IncDecBox = 3, IncDec = 3,
            CHECKBOX = 4,
            Right = 5
        }

        private Rectangle _textRect;

        #region Constructors
        public CALDAVIOBaseLabel()
        {
            Text = "";
            TextFont = new Font("Tahoma", 8f, FontStyle.Regular);
            TextColor = Color.Black;
            BackColor = Color.Transparent;
            TextAlign = Alignment.TopLeft;
            LabelForOjbect = LabelFor.None;
        }

        public CALDAVIOBaseLabel(Rectangle textRect) : this()
        {
            _textRect = textRect;
        }

        public CALDAVIOBaseLabel(Rectangle textRect, bool wrap) : this(textRect)
        {
            TextWrap = wrap;
        }
        #endregion

        #region Properties
        public string Text { get; set; }
        /// <summary>Unscaled font; it is scaled when drawn.</summary>
        public Font TextFont { get; set; }
        public Color TextColor { get; set; }
        public Color BackColor { get; set; }
        public Rectangle TextRect { get { return _textRect; } set { _textRect = value; } }
        public Alignment TextAlign { get; set; }
        /// <summary>End the text with "..." when it does not fit.</summary>
        public bool ShowDots { get; set; }
        public bool TextWrap { get; set; }
        /// <summary>Echoed in label mouse events.</summary>
        public int UID { get; set; }
        public int Width { get { return _textRect.Width; } set { _textRect.Width = value; } }
        public int Height { get { return _textRect.Height; } set { _textRect.Height = value; } }
        /// <summary>Offset (u) of the drawing control within its owner; used by GetDrawRect, not by OnDraw.</summary>
        public int XAdjust { get; set; }
        public int YAdjust { get; set; }
        public bool Visible { get; set; } = true;
        /// <summary>True between a label mouse down and mouse up.</summary>
        public bool Pressed { get; set; }
        public LabelFor LabelForOjbect { get; set; }
        #endregion

        #region Drawing
        /// <summary>
        /// Pixel rectangle of the text area where it is drawn; fix adds ReferencePt (labels of a
        /// BaseForm). ownerOffset adds XAdjust/YAdjust: the place (u) in the owner of the control
        /// that draws the label, for hit tests in the owner's coordinates.
        /// </summary>
        private Rectangle ScaledRect(bool fix, bool ownerOffset)
        {
            int dx = ownerOffset ? XAdjust : 0;
            int dy = ownerOffset ? YAdjust : 0;
            return BaseGlobals.MultiAdjust(_textRect.X + dx, _textRect.Y + dy, _textRect.Width, _textRect.Height, true, true, fix);
        }

        private StringFormat Format()
        {
            StringFormat sf = new StringFormat();
            int a = (int)TextAlign;
            sf.Alignment = (a % 3 == 0) ? StringAlignment.Near : (a % 3 == 1) ? StringAlignment.Center : StringAlignment.Far;
            sf.LineAlignment = (a / 3 == 0) ? StringAlignment.Near : (a / 3 == 1) ? StringAlignment.Center : StringAlignment.Far;
            if (!TextWrap)
                sf.FormatFlags |= StringFormatFlags.NoWrap;
            sf.Trimming = ShowDots ? StringTrimming.EllipsisCharacter : StringTrimming.None;
            return sf;
        }

        public void OnDraw(Graphics g)
        {
            OnDraw(g, false);
        }

        /// <summary>Draws the text; fix = true offsets it by ReferencePt (inside a BaseForm's frame).</summary>
        public void OnDraw(Graphics g, bool fix)
        {
            if (!Visible || string.IsNullOrEmpty(Text))
                return;
            Rectangle r = ScaledRect(fix, false);
            if (BackColor.A != 0)
                using (SolidBrush bb = new SolidBrush(BackColor))
                    g.FillRectangle(bb, r);
            using (Font f = TextFont.MultiAdjust(true, true))
            using (SolidBrush b = new SolidBrush(TextColor))
            using (StringFormat sf = Format())
                g.DrawString(Text, f, b, r, sf);
        }

        /// <summary>The pixel rectangle the text actually covers, for hit tests (with XAdjust/YAdjust).</summary>
        public Rectangle GetDrawRect(Graphics g, bool fix)
        {
            Rectangle r = ScaledRect(fix, true);
            if (string.IsNullOrEmpty(Text))
                return new Rectangle(r.X, r.Y, 0, 0);
            using (Font f = TextFont.MultiAdjust(true, true))
            using (StringFormat sf = Format())
            {
                SizeF size = g.MeasureString(Text, f, r.Width, sf);
                int w = System.Math.Min(r.Width, (int)System.Math.Ceiling(size.Width));
                int h = System.Math.Min(r.Height, (int)System.Math.Ceiling(size.Height));
                int a = (int)TextAlign;
                int x = (a % 3 == 0) ? r.X : (a % 3 == 1) ? r.X + (r.Width - w) / 2 : r.Right - w;
                int y = (a / 3 == 0) ? r.Y : (a / 3 == 1) ? r.Y + (r.Height - h) / 2 : r.Bottom - h;
                return new Rectangle(x, y, w, h);
            }
        }
        #endregion
    }
}
