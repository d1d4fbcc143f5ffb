using System;
using System.Drawing;
using System.Windows.Forms;

namespace LorvoRa
{
    #region SideBarCtrl - a sidebar with several windows
    /// <summary>
    /// A narrow bar at the left or right edge of a form that shows one of NumWindows windows.
    /// Window 0 is hidden: only a slim grip strip at the outer edge is shown. Any other window
    /// shows the subclass's _contentBmp (built in its OnPaint before calling base.OnPaint) over
    /// BackColors[window], SideBarWidth x SideBarHeight pixels, with a grip below it.
    /// A click on the grip (or anywhere while hidden) asks for the next window through
    /// SideBarWindowChanged(sender, window) (with no listener the bar moves to it itself); a
    /// long press raises OpenSidebarMenu(sender, CurrentWindow) instead. A subclass that has
    /// handled a click itself sets _skipMouseUp before calling base.SideBarCtrlClick.
    /// </summary>
    public class SideBarCtrl : Control
    {
        #region Inner Classes and delegates
        public delegate void SideBarEvent(object sender, int window);
        /// <summary>Asks the owner to show another window (the next one after a grip click).</summary>
        public event SideBarEvent SideBarWindowChanged;
        /// <summary>A long press: the owner may open a menu for the window.</summary>
        public event SideBarEvent OpenSidebarMenu;
        #endregion

        #region Protected Members
        /// <summary>The current window's content, drawn at the top of the bar by the base OnPaint.</summary>
        protected Bitmap _contentBmp;
        /// <summary>Started on a press in the grip; when it fires the press counts as a long press.</summary>
        protected Timer _mouseDownTimer;
        protected Rectangle _parentActualBounds;
        /// <summary>Pixel size of the content area.</summary>
        protected int _sidebarWidth, _sidebarHeight;
        /// <summary>Set when the press has been handled, so the mouse up changes no window.</summary>
        protected bool _skipMouseUp;
        #endregion

        #region Private Members
        private int _numWindows;
        private int _currentWindow;
        private bool _leftSide = true;
        private Point _location;
        private readonly string[] _windowLabels;
        private const int HIDDEN_WIDTH = 20;
        private const int GRIP_HEIGHT = 17;
        #endregion

        #region Constructors
        public SideBarCtrl(int numWindows) : this(numWindows, null)
        {
        }

        /// <summary>labels: a name for each window, given as the bar's accessible name while it shows.</summary>
        public SideBarCtrl(int numWindows, string[] labels)
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            _numWindows = Math.Max(1, numWindows);
            BackColors = new Color[_numWindows];
            for (int i = 0; i < _numWindows; i++)
                BackColors[i] = Color.White;
            _windowLabels = labels;
            _mouseDownTimer = new Timer();
            _mouseDownTimer.Interval = 1000;
            _mouseDownTimer.Tick += MouseDownTimerTick;
            MouseDown += SideBarCtrlMouseDown;
            MouseUp += SideBarCtrlClick;
            _sidebarWidth = BaseGlobals.MultiAdjust(25, true, true);
            _sidebarHeight = BaseGlobals.MultiAdjust(200, true, true);
            Relayout();
        }
        #endregion

        #region Public Properties
        /// <summary>Windows in use (at most the number the bar was made with).</summary>
        public int NumWindows
        {
            get { return _numWindows; }
            set
            {
                _numWindows = Math.Max(1, Math.Min(value, BackColors.Length));
                if (_currentWindow >= _numWindows)
                    CurrentWindow = 0;
            }
        }

        /// <summary>Background colour of each window's content area.</summary>
        public Color[] BackColors { get; private set; }

        /// <summary>The window shown; 0 is hidden.</summary>
        public int CurrentWindow
        {
            get { return _currentWindow; }
            set
            {
                _currentWindow = (value >= 0 && value < BackColors.Length) ? value : 0;
                // The window's name, when given, is the bar's accessible name.
                if (_windowLabels != null && _currentWindow < _windowLabels.Length)
                    AccessibleName = _windowLabels[_currentWindow];
                Relayout();
                Invalidate();
            }
        }

        /// <summary>True: the bar sits at the parent's left edge; false: at its right edge.</summary>
        public bool LeftSide
        {
            get { return _leftSide; }
            set { _leftSide = value; Relayout(); }
        }

        /// <summary>Top-left corner of the shown bar in the parent (pixels).</summary>
        public Point SideBarLocation
        {
            get { return _location; }
            set { _location = value; Relayout(); }
        }

        /// <summary>Content width in pixels.</summary>
        public int SideBarWidth
        {
            get { return _sidebarWidth; }
            set { _sidebarWidth = value; Relayout(); }
        }

        /// <summary>Content height in pixels; the grip is below it.</summary>
        public int SideBarHeight
        {
            get { return _sidebarHeight; }
            set { _sidebarHeight = value; Relayout(); }
        }

        /// <summary>The owner form's ActualBounds, where messages about the bar open.</summary>
        public Rectangle ParentActualBounds
        {
            get { return _parentActualBounds; }
            set { _parentActualBounds = value; }
        }
        #endregion

        #region Layout
        private int GripHeight { get { return BaseGlobals.MultiAdjust(GRIP_HEIGHT, true, true); } }

        /// <summary>The full bar when a window shows; a slim strip at the outer edge while hidden.</summary>
        private void Relayout()
        {
            int w = _sidebarWidth;
            int x = _location.X;
            if (_currentWindow == 0)
            {
                int slim = Math.Min(w, BaseGlobals.MultiAdjust(HIDDEN_WIDTH, true, true));
                if (!_leftSide)
                    x += w - slim;
                w = slim;
            }
            Bounds = new Rectangle(x, _location.Y, Math.Max(1, w), Math.Max(1, _sidebarHeight + GripHeight));
        }
        #endregion

        #region Mouse
        /// <summary>A press on the grip (anywhere while hidden) starts the long-press timer.</summary>
        protected virtual void SideBarCtrlMouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
                return;
            if (_currentWindow == 0 || e.Y > _sidebarHeight)
                _mouseDownTimer.Enabled = true;
        }

        /// <summary>
        /// Mouse up. Unless the press was handled (_skipMouseUp) or was a long press, a click on
        /// the grip (anywhere while hidden) asks for the next window.
        /// </summary>
        protected virtual void SideBarCtrlClick(object sender, MouseEventArgs e)
        {
            _mouseDownTimer.Enabled = false;
            bool skip = _skipMouseUp;
            _skipMouseUp = false;
            if (skip || e.Button != MouseButtons.Left || !ClientRectangle.Contains(e.X, e.Y))
                return;
            if (_currentWindow != 0 && e.Y <= _sidebarHeight)
                return;
            int next = (_currentWindow + 1) % _numWindows;
            if (SideBarWindowChanged != null)
                SideBarWindowChanged(this, next);
            else
                CurrentWindow = next;
        }

        private void MouseDownTimerTick(object sender, EventArgs e)
        {
            _mouseDownTimer.Enabled = false;
            _skipMouseUp = true;
            if (OpenSidebarMenu != null)
                OpenSidebarMenu(this, _currentWindow);
        }
        #endregion

        #region Drawing
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            using (SolidBrush b = new SolidBrush(BackColor))
                g.FillRectangle(b, ClientRectangle);
            Color edge = CALDAVIOColors._Obdelin60Gray;
            if (_currentWindow == 0)
            {
                // Hidden: a raised strip with an arrow pointing into the form.
                Rectangle strip = new Rectangle(BaseGlobals.MultiAdjust(2, true, true), BaseGlobals.MultiAdjust(2, true, true),
                    Math.Max(1, Width - BaseGlobals.MultiAdjust(5, true, true)), Math.Max(1, Height - BaseGlobals.MultiAdjust(4, true, true)));
                using (SolidBrush b = new SolidBrush(Color.FromArgb(200, 200, 200)))
                    g.FillRectangle(b, strip);
                using (Pen p = new Pen(edge))
                    g.DrawRectangle(p, strip);
                DrawArrow(g, new Rectangle(strip.X, strip.Y + strip.Height / 2 - strip.Width, strip.Width, strip.Width * 2), _leftSide);
                return;
            }
            Color back = _currentWindow < BackColors.Length ? BackColors[_currentWindow] : Color.White;
            using (SolidBrush b = new SolidBrush(back))
                g.FillRectangle(b, 0, 0, _sidebarWidth, _sidebarHeight);
            if (_contentBmp != null)
                g.DrawImage(_contentBmp, 0, 0, _contentBmp.Width, _contentBmp.Height);
            using (Pen p = new Pen(edge))
                g.DrawRectangle(p, 0, 0, _sidebarWidth - 1, _sidebarHeight - 1);
            // The grip under the content: a 15 u square with an arrow pointing out of the form.
            int s = BaseGlobals.MultiAdjust(15, true, true);
            Rectangle grip = new Rectangle((_sidebarWidth - s) / 2, _sidebarHeight + BaseGlobals.MultiAdjust(2, true, true), s, s);
            using (SolidBrush b = new SolidBrush(Color.FromArgb(200, 200, 200)))
                g.FillRectangle(b, grip);
            using (Pen p = new Pen(edge))
                g.DrawRectangle(p, grip);
            DrawArrow(g, grip, !_leftSide);
        }

        private static void DrawArrow(Graphics g, Rectangle r, bool pointRight)
        {
            int cx = r.X + r.Width / 2, cy = r.Y + r.Height / 2;
            int s = Math.Max(2, Math.Min(r.Width, r.Height) / 3);
            Point[] tri = pointRight
                ? new Point[] { new Point(cx - s / 2, cy - s), new Point(cx - s / 2, cy + s), new Point(cx + s / 2 + 1, cy) }
                : new Point[] { new Point(cx + s / 2, cy - s), new Point(cx + s / 2, cy + s), new Point(cx - s / 2 - 1, cy) };
            using (SolidBrush b = new SolidBrush(Color.Black))
                g.FillPolygon(b, tri);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _mouseDownTimer.Dispose();
            base.Dispose(disposing);
        }
        #endregion
    }
    #endregion
}
