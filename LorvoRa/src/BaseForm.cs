using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace LorvoRa
{
    /// <summary>
    /// Base of the program's windows: a borderless form that draws its own frame, title bar
    /// (IconCE, Text, close X) and background. Width and Height are design units (u); the window
    /// is Width x Height scaled. The client origin sits at ReferencePt inside the frame.
    /// Painting contract: subclasses paint into the back buffer _bitmap (kept at the window's
    /// pixel size): base.OnPaintBackground draws the background and frame, base.OnPaint the
    /// title bar and close button; then the subclass draws its content and puts _bitmap on screen.
    /// CreatePopup hosts a dialog in a PopupForm; a modal popup blocks until it closes.
    /// </summary>
    public class BaseForm : Form
    {
        #region Shell constants (compact framework)
        public const int SHFS_SHOWTASKBAR = 0x0001;
        public const int SHFS_HIDETASKBAR = 0x0002;
        public const int SHFS_SHOWSIPBUTTON = 0x0004;
        public const int SHFS_HIDESIPBUTTON = 0x0008;
        public const int SHFS_SHOWSTARTICON = 0x0010;
        public const int SHFS_HIDESTARTICON = 0x0020;
        #endregion

        #region Protected members
        /// <summary>Back buffer at the window's pixel size.</summary>
        protected Bitmap _bitmap;
        /// <summary>The 16 u title bar icon.</summary>
        protected Icon _iconCE;
        protected bool _minimized;
        protected int _screenModeMask;
        protected CALDAVIOBaseLabelCollection _labels = new CALDAVIOBaseLabelCollection();
        #endregion

        private Form _parentForm;
        private int _width = 240;
        private int _height = 320;
        private bool _dragging;
        private Point _dragStart;
        private bool _closePressed;
        private PopupForm _popup;

        public BaseForm(ref Form parent, Point pos, bool startIcon, bool taskbar, bool sip)
        {
            _parentForm = parent;
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            ControlBox = false;
            BackColor = Color.FromArgb(38, 38, 38);
            ShowTitleBar = true;
            UseCloseBtn = true;
            Location = pos;
            Width = 240;
            Height = 320;
        }

        #region Size and position
        /// <summary>Width in u; the window is Width scaled.</summary>
        public new int Width
        {
            get { return _width; }
            set
            {
                _width = value;
                base.Width = BaseGlobals.Zoom(value);
                AllocateBitmap();
            }
        }

        /// <summary>Height in u; the window is Height scaled.</summary>
        public new int Height
        {
            get { return _height; }
            set
            {
                _height = value;
                base.Height = BaseGlobals.Zoom(value);
                AllocateBitmap();
            }
        }

        /// <summary>Window position in pixels (screen).</summary>
        public Point ActualLocation
        {
            get { return base.Location; }
            set { base.Location = value; }
        }

        /// <summary>Pixel location with the size in u, the form MessageDlg takes.</summary>
        public Rectangle ActualBounds
        {
            get { return new Rectangle(base.Location.X, base.Location.Y, _width, _height); }
        }

        private void AllocateBitmap()
        {
            int w = Math.Max(1, base.Width);
            int h = Math.Max(1, base.Height);
            if (_bitmap != null && _bitmap.Width == w && _bitmap.Height == h)
                return;
            Bitmap old = _bitmap;
            _bitmap = new Bitmap(w, h);
            if (old != null)
                old.Dispose();
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            AllocateBitmap();
            Invalidate();
        }
        #endregion

        #region Look
        public bool ShowTitleBar { get; set; }
        public bool UseCloseBtn { get; set; }
        /// <summary>Draw the library's background behind the client area.</summary>
        public bool UseBackgroundImage { get; set; }
        public Icon IconCE { get { return _iconCE; } set { _iconCE = value; Invalidate(); } }
        #endregion

        #region Labels
        public void AddLabel(CALDAVIOBaseLabel label)
        {
            _labels.Add(label);
        }

        public void RemoveAllLabels()
        {
            _labels.RemoveAll();
        }
        #endregion

        #region Shell (compact framework only)
        public void ScreenMode(int mask)
        {
            _screenModeMask = mask;
        }

        public void HideTaskbar()
        {
        }

        public void ShowTaskbar()
        {
        }
        #endregion

        #region Popups
        /// <summary>The popup window open now (null when none).</summary>
        public Form BaseFormPopup { get { return _popup != null && !_popup.IsDisposed ? _popup : null; } }

        /// <summary>Screen position (px) of the popup open now; setting it moves the popup.</summary>
        public Point PopupLocation
        {
            get { return BaseFormPopup != null ? _popup.Location : Point.Empty; }
            set
            {
                if (BaseFormPopup != null)
                    _popup.Location = value;
            }
        }

        public bool PopupVisible
        {
            set
            {
                if (BaseFormPopup != null)
                    _popup.Visible = value;
            }
        }

        public void CreatePopup(Control popup, string title, bool modal = false)
        {
            CreatePopup(popup, title, Icon, modal);
        }

        /// <summary>
        /// Shows popup in a PopupForm titled title, at the popup's Location within this form, or
        /// centred over this form when that is 0,0. A modal popup returns only when it has
        /// closed. A non-modal one stays until it closes or the user clicks on this form, which
        /// closes it with DlgBoxResult.noaction.
        /// </summary>
        public void CreatePopup(Control popup, string title, Icon icon, bool modal)
        {
            BaseDlgBox dlg = popup as BaseDlgBox;
            if (dlg != null && title != null)
                dlg.Title = title;
            Point offset = popup.Location;
            PopupForm form = new PopupForm(popup, title, icon);
            Point loc;
            if (offset != Point.Empty)
                loc = new Point(base.Location.X + offset.X, base.Location.Y + offset.Y);
            else
                loc = new Point(base.Location.X + (base.Width - form.Width) / 2, base.Location.Y + (base.Height - form.Height) / 2);
            form.Location = loc;
            if (_popup != null && !_popup.IsDisposed && _popup.Visible)
                _popup.Close();
            _popup = form;
            if (modal)
            {
                form.ShowDialog(this);
                if (_popup == form)
                    _popup = null;
                form.Dispose();
            }
            else
            {
                form.FormClosed += (s, e) => { if (_popup == form) _popup = null; };
                if (dlg != null)
                    form.Deactivate += (s, e) => BeginInvoke(new MethodInvoker(() =>
                    {
                        if (!form.IsDisposed && form.Visible && Form.ActiveForm == this)
                            dlg.CloseFromOutside();
                    }));
                form.Show(this);
            }
        }
        #endregion

        #region Drawing
        private int TitleHeight { get { return BaseGlobals.MultiAdjust(BaseGlobals.ReferencePt.Y, true, true); } }

        private Rectangle CloseRect()
        {
            int h = TitleHeight;
            int m = Math.Max(1, h / 8);
            return new Rectangle(base.Width - h - BaseGlobals.MultiAdjust(BaseGlobals.ReferencePt.X, true, true), m, h - 2 * m, h - 2 * m);
        }

        /// <summary>Background (fill and the library's background image) and frame.</summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            Rectangle r = new Rectangle(0, 0, base.Width, base.Height);
            using (SolidBrush b = new SolidBrush(BackColor))
                g.FillRectangle(b, r);
            if (UseBackgroundImage && r.Width > 1 && r.Height > 1)
                using (LinearGradientBrush lb = new LinearGradientBrush(r, Color.FromArgb(40, Color.White), Color.FromArgb(0, Color.White), LinearGradientMode.Vertical))
                    g.FillRectangle(lb, r);
            int border = Math.Max(1, BaseGlobals.MultiAdjust(BaseGlobals.ReferencePt.X, true, true));
            using (Pen p = new Pen(Color.FromArgb(85, 85, 85), border))
            {
                p.Alignment = PenAlignment.Inset;
                g.DrawRectangle(p, 0, 0, r.Width - 1, r.Height - 1);
            }
        }

        /// <summary>Title bar: IconCE, Text and the close X.</summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (ShowTitleBar)
            {
                Graphics g = e.Graphics;
                int h = TitleHeight;
                using (LinearGradientBrush lb = new LinearGradientBrush(new Rectangle(0, 0, Math.Max(1, base.Width), Math.Max(1, h)), Color.FromArgb(90, 90, 90), Color.FromArgb(30, 30, 30), LinearGradientMode.Vertical))
                    g.FillRectangle(lb, 0, 0, base.Width, h);
                int x = BaseGlobals.MultiAdjust(BaseGlobals.ReferencePt.X + 1, true, true);
                if (_iconCE != null)
                {
                    int s = BaseGlobals.MultiAdjust(16, true, true);
                    g.DrawIcon(_iconCE, new Rectangle(x, (h - s) / 2, s, s));
                    x += s + BaseGlobals.MultiAdjust(3, true, true);
                }
                Rectangle close = CloseRect();
                using (Font f = BaseGlobals.MultiAdjust("Tahoma", 8.0, FontStyle.Bold, true, true))
                using (StringFormat sf = new StringFormat { LineAlignment = StringAlignment.Center, FormatFlags = StringFormatFlags.NoWrap, Trimming = StringTrimming.EllipsisCharacter })
                    g.DrawString(Text ?? "", f, Brushes.White, new RectangleF(x, 0, Math.Max(1, close.Left - x), h), sf);
                if (UseCloseBtn)
                {
                    using (SolidBrush b = new SolidBrush(_closePressed ? Color.FromArgb(234, 171, 0) : Color.FromArgb(120, 40, 40)))
                        g.FillRectangle(b, close);
                    int m = Math.Max(2, close.Width / 4);
                    using (Pen p = new Pen(Color.White, Math.Max(1, close.Width / 8)))
                    {
                        g.DrawLine(p, close.Left + m, close.Top + m, close.Right - m, close.Bottom - m);
                        g.DrawLine(p, close.Left + m, close.Bottom - m, close.Right - m, close.Top + m);
                    }
                }
            }
            base.OnPaint(e);
        }
        #endregion

        #region Mouse: close button and moving by the title bar
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e == null || e.Button != MouseButtons.Left || !ShowTitleBar)
                return;
            if (UseCloseBtn && CloseRect().Contains(e.X, e.Y))
            {
                _closePressed = true;
                Invalidate(CloseRect());
                return;
            }
            if (e.Y < TitleHeight)
            {
                _dragging = true;
                _dragStart = new Point(e.X, e.Y);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (_dragging && e != null)
                base.Location = new Point(base.Location.X + e.X - _dragStart.X, base.Location.Y + e.Y - _dragStart.Y);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            _dragging = false;
            if (_closePressed)
            {
                _closePressed = false;
                Invalidate(CloseRect());
                if (e != null && CloseRect().Contains(e.X, e.Y))
                    Close();
            }
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && _bitmap != null)
            {
                _bitmap.Dispose();
                _bitmap = null;
            }
            base.Dispose(disposing);
        }
    }
}
