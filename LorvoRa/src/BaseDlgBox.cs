using System;
using System.Drawing;
using System.Windows.Forms;

namespace LorvoRa
{
    /// <summary>
    /// Base of the self-drawn dialogs. Subclasses set Width/Height in pixels, draw into the
    /// back buffer _bitmap and call base.OnPaint last, which draws the title bar when ShowTitleBar
    /// (15 u high, over the dialog's own top; with the close X when UseCloseBtn) and puts _bitmap
    /// on screen. By default the dialog is dragged
    /// by its title bar; DragState.overridden raises DragDlg instead and the other values forbid
    /// dragging. Close() closes the hosting PopupForm and raises DlgBoxEventNotice.
    /// </summary>
    public class BaseDlgBox : Control
    {
        #region Nested types
        public enum DlgBoxResult
        {
            noaction = 0,
            close,
            closeX,
            OK,
            Cancel,
            UserNotice,
            UserScrollClick
        }

        public enum DragState
        {
            Allowed = 0,
            overridden = 1,
            None = 2, NONE = 2, DragNowhere = 2, Unable = 2, NoMove = 2, NoDrag = 2, Forbidden = 2, Disabled = 2, DRAG_NO = 2
        }

        public enum SIP_ShowSIP
        {
            SIPF_OFF = 0,
            SIPF_ON = 1
        }

        public delegate void DlgBoxEvent(object sender, DlgBoxResult result);
        public delegate void DlgBoxMouseEvent(object sender, int x, int y);

        public event DlgBoxEvent DlgBoxEventNotice;
        public event DlgBoxMouseEvent DragDlg;
        #endregion

        /// <summary>The two MultiAdjust flags (clientRes, graphicsScaling) for program-sized dialogs.</summary>
        public const bool PROG_WIDTH_ADJUST = true;
        public const bool PROG_HEIGHT_ADJUST = true;
        /// <summary>Title bar height (u).</summary>
        public const int TITLE_HEIGHT = 15;

        protected Bitmap _bitmap;
        protected CALDAVIOBaseLabelCollection _labels = new CALDAVIOBaseLabelCollection();

        private bool _dragging;
        private Point _dragStart;

        public BaseDlgBox()
        {
            Title = "";
            // Only dialogs that leave room for it (their layout starts 15 u down) turn the title bar on.
            ShowTitleBar = false;
            // A titled dialog closes from its X unless it says otherwise.
            UseCloseBtn = true;
            BackColor = Color.White;
            DragAbility = DragState.Allowed;
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);
            _bitmap = new Bitmap(Math.Max(1, Width), Math.Max(1, Height));
        }

        #region Properties
        public string Title { get; set; }
        public bool ShowTitleBar { get; set; }
        public bool UseCloseBtn { get; set; }
        public DragState DragAbility { get; set; }
        /// <summary>Set by a dialog whose close was a cancel.</summary>
        public bool CancelClose { get; set; }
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

        #region Closing
        /// <summary>Closes the dialog: raises DlgBoxEventNotice(close) and closes the hosting PopupForm.</summary>
        public virtual void Close()
        {
            // A dialog that is not shown (never hosted, or already closed) has nothing to close.
            if (Parent == null || IsDisposed)
                return;
            RaiseNotice(DlgBoxResult.close);
            Form host = Parent as PopupForm;
            if (host != null)
                host.Close();
            else if (!(Parent is Form))
                Visible = false;
        }

        /// <summary>A click outside a non-modal popup: raises DlgBoxEventNotice(noaction) and closes it.</summary>
        internal void CloseFromOutside()
        {
            RaiseNotice(DlgBoxResult.noaction);
            if (Parent is PopupForm)
                Close();
        }

        /// <summary>Raises DlgBoxEventNotice with the given result.</summary>
        protected void RaiseNotice(DlgBoxResult result)
        {
            if (DlgBoxEventNotice != null)
                DlgBoxEventNotice(this, result);
        }

        /// <summary>Software input panel of the compact framework; nothing to do on the desktop.</summary>
        public static void SipShowIM(int mode)
        {
        }
        #endregion

        #region Drawing
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            if (Width > 0 && Height > 0 && (_bitmap == null || _bitmap.Width != Width || _bitmap.Height != Height))
            {
                Bitmap old = _bitmap;
                _bitmap = new Bitmap(Width, Height);
                if (old != null)
                    old.Dispose();
            }
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            using (Graphics g = Graphics.FromImage(_bitmap))
                g.Clear(BackColor);
        }

        private Rectangle CloseRect()
        {
            int s = BaseGlobals.MultiAdjust(TITLE_HEIGHT, true, true);
            return new Rectangle(Width - s, 0, s, s);
        }

        /// <summary>Draws the title bar and frame into _bitmap and puts _bitmap on screen.</summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            using (Graphics g = Graphics.FromImage(_bitmap))
            {
                if (ShowTitleBar)
                {
                    int h = BaseGlobals.MultiAdjust(TITLE_HEIGHT, true, true);
                    using (SolidBrush b = new SolidBrush(Color.FromArgb(51, 51, 51)))
                        g.FillRectangle(b, 0, 0, Width, h);
                    string title = Title;
                    if (string.IsNullOrEmpty(title) && Parent != null)
                        title = Parent.Text;
                    using (Font f = BaseGlobals.MultiAdjust("Tahoma", 8.0, FontStyle.Bold, true, true))
                    using (StringFormat sf = new StringFormat { LineAlignment = StringAlignment.Center, FormatFlags = StringFormatFlags.NoWrap, Trimming = StringTrimming.EllipsisCharacter })
                        g.DrawString(title ?? "", f, Brushes.White, new RectangleF(BaseGlobals.MultiAdjust(3, true, true), 0, Width - h - BaseGlobals.MultiAdjust(3, true, true), h), sf);
                    if (UseCloseBtn)
                    {
                        Rectangle r = CloseRect();
                        int m = Math.Max(2, r.Width / 4);
                        using (Pen p = new Pen(Color.White, Math.Max(1, r.Width / 8)))
                        {
                            g.DrawLine(p, r.Left + m, r.Top + m, r.Right - m, r.Bottom - m);
                            g.DrawLine(p, r.Left + m, r.Bottom - m, r.Right - m, r.Top + m);
                        }
                    }
                }
                using (Pen p = new Pen(Color.FromArgb(51, 51, 51)))
                    g.DrawRectangle(p, 0, 0, Width - 1, Height - 1);
            }
            e.Graphics.DrawImage(_bitmap, 0, 0);
            base.OnPaint(e);
        }
        #endregion

        #region Mouse
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (e == null)
                return;
            int h = BaseGlobals.MultiAdjust(TITLE_HEIGHT, true, true);
            if (ShowTitleBar && UseCloseBtn && CloseRect().Contains(e.X, e.Y))
            {
                RaiseNotice(DlgBoxResult.closeX);
                Close();
                return;
            }
            if (ShowTitleBar && e.Y < h && (DragAbility == DragState.Allowed || DragAbility == DragState.overridden))
            {
                _dragging = true;
                _dragStart = new Point(e.X, e.Y);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!_dragging || e == null)
                return;
            int dx = e.X - _dragStart.X;
            int dy = e.Y - _dragStart.Y;
            if (dx == 0 && dy == 0)
                return;
            if (DragAbility == DragState.overridden)
            {
                if (DragDlg != null)
                    DragDlg(this, dx, dy);
            }
            else if (Parent is PopupForm)
            {
                Parent.Left += dx;
                Parent.Top += dy;
            }
            else
            {
                Left += dx;
                Top += dy;
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            _dragging = false;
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
