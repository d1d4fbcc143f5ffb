/*
 * A flat, owner-drawn button that shows one entry from an icon list or a string list, with a
 * pressed highlight and an optional border. Each paint renders into an off-screen bitmap sized to
 * the control, then copies the invalidated region to the screen; the Width and Height overrides
 * keep that bitmap matched to the control size. A press inside the bounds followed by a release
 * inside fires ButtonClick, and can step the icon or string index first, while a release outside
 * fires ButtonClickAbort. A WinForms timer can also step the shown index, either through a
 * start-to-end range or through a caller-supplied list of indices.
 */
using LorvoRa;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace LorvoRa
{
    /// <summary>
    /// Sizes and positions mix pixel values with unscaled values divided by BaseGlobals.ZoomFactor
    /// times BaseGlobals.DpiFactor; Location and ActualLocation expose the two sides.
    /// </summary>
    public class IconButton : Control
    {
        /// <summary>
        /// Both events pass only the button itself, so handlers read CurrentIcon, CurrentString or
        /// the index properties to learn what was clicked.
        /// </summary>
        public delegate void ButtonEvent(object sender);
        public event ButtonEvent ButtonClick;
        /// <summary>
        /// Raised when a press that began inside the control is released outside it.
        /// </summary>
        public event ButtonEvent ButtonClickAbort;

        private Bitmap _bitmap;
        private bool _cycleIcons;
        private bool _cycleStrings;

        /// <summary>
        /// _mouseDown is true only between an accepted press and the next release; OnPaint uses it
        /// to choose the highlight colours.
        /// </summary>
        private bool _mouseDown;
        /// <summary>
        /// _useIcons and _useStrings are kept opposite by their setters; only the cycle timer reads
        /// them, while OnPaint draws icons and strings whenever each list and its index are valid.
        /// </summary>
        private bool _useIcons;
        private bool _useStrings;
        private bool _showBorder;
        private bool _handleMouseClick = true;
        public enum CycleType { none, array, range };
        /// <summary>
        /// Records what the caller asked for, because the tick handler turns the timer off while it
        /// works and restores this value afterwards.
        /// </summary>
        private bool _cycleTimerEnabled;
        private CycleType _cycleMethod;
        private Font _stringsFont;
        private Icon _icon;
        private Icon[] _icons;
        private int _iconIndex;
        private int _stringIndex;
        /// <summary>
        /// Bounds for CycleType.range; both start at -1 until StartIndex and EndIndex are assigned.
        /// </summary>
        private int _startIndex;
        private int _endIndex;
        /// <summary>
        /// _cycleIndexArr lists the indices visited by CycleType.array and _cycleArrIndex is the
        /// position in it; the position starts at 0, so the first tick shows element 1.
        /// </summary>
        private int[] _cycleIndexArr;
        private int _cycleArrIndex;

        private Color _stringsColor;
        private Color _borderColor;
        private Color _highlightBorderColor;
        private Color _highlightColor;

        /// <summary>
        /// Unscaled location as given by the caller; base.Location holds the zoomed pixel position.
        /// </summary>
        private Point _location;

        private string _string;
        private string[] _strings;

        private Timer _cycleTimer;

        /// <summary>
        /// Copies both arrays, so later changes to the caller's arrays do not affect the button; a
        /// null or empty array leaves the list null, which makes the matching index -1.
        /// </summary>
        public IconButton(Icon[] icons, string[] strings)
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            TabStop = false;

            _icons = null;
            _scale = true;
            if (icons != null)
            {
                if (icons.Length > 0)
                {
                    _icons = new Icon[icons.Length];
                    for (int i = 0; i < icons.Length; i++)
                    {
                        _icons[i] = icons[i];
                    }
                }
            }
            _strings = null;
            if (strings != null)
            {
                if (strings.Length > 0)
                {
                    _strings = new string[strings.Length];
                    for (int i = 0; i < strings.Length; i++)
                    {
                        _strings[i] = strings[i];
                    }
                }
            }

            // UseIcons also clears string mode, and the IconIndex setter repaints.
            UseIcons = true;
            IconIndex = 0;
            StringIndex = 0;

            _cycleIcons = false;
            _cycleStrings = false;

            _stringsFont = new Font("Tahoma", 8, FontStyle.Bold);
            _stringsColor = Color.Black;

            // The 22-unit square is converted to pixels by BaseGlobals.MultiAdjust, and the bitmap
            // is created before Width and Height are set because their setters read its size.
            int iv = BaseGlobals.MultiAdjust(22, true, true);
            _bitmap = new Bitmap(iv, iv);
            Width = Height = iv;
            _mouseDown = false;

            BackColor = Color.FromArgb(225, 223, 217);
            _borderColor = Color.FromArgb(128, 128, 128);
            _highlightColor = Color.LightBlue;
            _highlightBorderColor = Color.DarkBlue;

            _showBorder = true;
            _handleMouseClick = true;
            _startIndex = -1;
            _endIndex = -1;

            // Ticks every 500 ms once enabled through CycleTimerEnabled; CycleTimerTick does the
            // stepping.
            _cycleTimer = new System.Windows.Forms.Timer();
            _cycleTimer.Interval = 500;// default
            _cycleTimer.Enabled = false;// default
            _cycleTimer.Tick += new System.EventHandler(CycleTimerTick);
        }

        /// <summary>
        /// Hides Control.Width so a new width also rebuilds the off-screen bitmap at that width and
        /// the current height; the bitmap is replaced only when the size differs. Code holding a
        /// Control reference reaches base.Width and skips this.
        /// </summary>
        public new int Width
        {
            get
            {
                return base.Width;
            }
            set
            {
                if (_bitmap.Width != value)
                {
                    _bitmap = new Bitmap(value, _bitmap.Height);
                }
                base.Width = value;
            }
        }

        /// <summary>
        /// Same as Width, applied to the bitmap height.
        /// </summary>
        public new int Height
        {
            get
            {
                return base.Height;
            }
            set
            {
                if (_bitmap.Height != value)
                {
                    _bitmap = new Bitmap(_bitmap.Width, value);
                }
                base.Height = value;
            }
        }

        /// <summary>
        /// Sets the size through the hiding Width and Height so the bitmap follows, then sets the
        /// pixel location directly, bypassing the zoom that Location applies.
        /// </summary>
        public new Rectangle Bounds
        {
            get
            {
                return base.Bounds;
            }
            set
            {
                Width = value.Width;
                Height = value.Height;
                base.Location = new Point(value.X, value.Y);
            }
        }

        public new Size Size
        {
            get
            {
                return new Size(Width, Height);
            }
            set
            {
                Width = value.Width;
                Height = value.Height;
            }
        }

        /// <summary>
        /// Set by OnPaint from the current index, so it holds the last painted icon and is null
        /// before the first paint with a valid icon.
        /// </summary>
        public Icon CurrentIcon
        {
            get { return _icon; }
        }

        public string CurrentString
        {
            get { return _string; }
        }

        public bool CycleIcons
        {
            get { return _cycleIcons; }
            set { _cycleIcons = value; }
        }

        public bool CycleStrings
        {
            get { return _cycleStrings; }
            set { _cycleStrings = value; }
        }

        public CycleType CycleMethod
        {
            get { return _cycleMethod; }
            set { _cycleMethod = value; }
        }


        /// <summary>
        /// The getter reports -1 when there are no icons and 0 when the stored index is past the
        /// end. The setter wraps any value at or beyond the count to 0, so incrementing from the
        /// last index returns to the first: with three icons, 2 + 1 gives 3, which is stored as 0.
        /// Every assignment repaints.
        /// </summary>
        public int IconIndex
        {
            get
            {
                if (_icons == null || _icons.Length < 1)
                    return -1;
                if (_iconIndex >= _icons.Length)
                    return 0;
                return _iconIndex;
            }
            set
            {
                if (_icons != null && _icons.Length != 0)
                {
                    if (value < _icons.Length)
                    {
                        _iconIndex = value;
                        Refresh();
                    }
                    else
                    {
                        _iconIndex = 0;
                        Refresh();
                    }
                }
                else
                {
                    _iconIndex = -1;
                    Refresh();
                }
            }
        }

        /// <summary>
        /// Replaces the list without checking the current index; OnPaint draws nothing when the
        /// index is out of range.
        /// </summary>
        public Icon[] Icons
        {
            get { return _icons; }
            set { _icons = value; }
        }

        /// <summary>
        /// Stores the caller's unscaled point and places the control at BaseGlobals.Zoom of it.
        /// </summary>
        public new Point Location
        {
            get
            {
                return _location;
            }
            set
            {
                _location = value;
                base.Location = BaseGlobals.Zoom(value);

            }
        }

        /// <summary>
        /// Moves the control in pixels without updating the value returned by Location.
        /// </summary>
        public Point ActualLocation
        {
            get
            {
                return base.Location;
            }
            set
            {
                base.Location = value;
            }
        }

        public string[] Strings
        {
            get { return _strings; }
            set { _strings = value; }
        }

        public Color StringsColor
        {
            get { return _stringsColor; }
            set { _stringsColor = value; }
        }
        public Font StringsFont
        {
            get { return _stringsFont; }
            set { _stringsFont = value; }
        }
        /// <summary>
        /// Same wrap rules as IconIndex, but assignment does not repaint; OnMouseUp calls Refresh
        /// afterwards.
        /// </summary>
        public int StringIndex
        {
            get
            {
                if (_strings == null || _strings.Length < 1)
                    return -1;
                if (_stringIndex >= _strings.Length)
                    return 0;
                else
                    return _stringIndex;
            }
            set
            {
                if (_strings != null && _strings.Length != 0)
                {
                    if (value < _strings.Length)
                    {
                        _stringIndex = value;
                    }
                    else
                    {
                        _stringIndex = 0;
                    }
                }
                else
                {
                    _stringIndex = -1;
                }
            }
        }
        /// <summary>
        /// Setting either mode flag sets the other to the opposite, so after construction exactly
        /// one of them is true.
        /// </summary>
        public bool UseIcons
        {
            get { return _useIcons; }
            set
            {
                _useIcons = value;
                _useStrings = !_useIcons;
            }
        }

        public bool UseStrings
        {
            get { return _useStrings; }
            set
            {
                _useStrings = value;
                _useIcons = !_useStrings;
            }
        }

        public Color HighlightColor
        {
            get { return _highlightColor; }
            set { _highlightColor = value; }
        }

        public Color HighlightBorderColor
        {
            get { return _highlightBorderColor; }
            set { _highlightBorderColor = value; }
        }

        public Color BorderColor
        {
            get { return _borderColor; }
            set { _borderColor = value; }
        }


        public bool ShowBorder
        {
            get { return _showBorder; }
            set { _showBorder = value; Refresh(); }
        }

        /// <summary>
        /// Also moves the shown icon to the new start and repaints, so range cycling begins there;
        /// it writes _iconIndex directly, without the IconIndex range check.
        /// </summary>
        public int StartIndex
        {
            get { return _startIndex; }
            set { _iconIndex = _startIndex = value; Refresh(); }
        }

        public int EndIndex
        {
            get { return _endIndex; }
            set { _endIndex = value; }
        }

        public bool HandleMouseClick
        {
            get { return _handleMouseClick; }
            set { _handleMouseClick = value; }
        }

        public int CycleInterval
        {
            get { return _cycleTimer.Interval; }
            set { _cycleTimer.Interval = value; }
        }

        /// <summary>
        /// Starts or stops the timer and records the request so the tick handler can restore it.
        /// </summary>
        public bool CycleTimerEnabled
        {
            get { return _cycleTimerEnabled; }
            set { _cycleTimerEnabled = _cycleTimer.Enabled = value; }
        }

        /// <summary>
        /// Stores a copy of the given indices; null is ignored and keeps the previous array, and
        /// the position within the list is not reset.
        /// </summary>
        public int[] CycleIndexArr
        {
            get { return _cycleIndexArr; }
            set
            {
                if (value != null)
                {
                    _cycleIndexArr = new int[value.Length];
                    for (int n = 0; n < value.Length; n++)
                    {
                        _cycleIndexArr[n] = value[n];
                    }
                }
            }
        }

        /// <summary>
        /// Passed to BaseGlobals.DrawIcon as its last argument when the icon is painted.
        /// </summary>
        private bool _scale;
        public bool ScaleIcon
        {
            get { return _scale; }
            set { _scale = value; }
        }

        /// <summary>
        /// With click handling on, a press counts only if its point lies within 0..Width and
        /// 0..Height inclusive; the control then repaints in the highlight colours.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (_handleMouseClick)
            {
                _mouseDown = false;
                if (e.X >= 0 && e.X <= base.Width && e.Y >= 0 && e.Y <= base.Height)
                {
                    _mouseDown = true;
                    Refresh();
                }
            }
            base.OnMouseDown(e);
        }

        /// <summary>
        /// Completes a click only for a press that OnMouseDown accepted. A release inside steps any
        /// cycling lists, repaints and raises ButtonClick; a release outside repaints and raises
        /// ButtonClickAbort. Exceptions from the handlers or from base processing are caught and
        /// dropped.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            try
            {
                if (_handleMouseClick && _mouseDown)
                {
                    _mouseDown = false;
                    if (e.X >= 0 && e.X <= base.Width && e.Y >= 0 && e.Y <= base.Height)
                    {
                        if (_cycleIcons)
                        {
                            this.IconIndex++;
                        }
                        if (_cycleStrings)
                        {
                            this.StringIndex++;
                        }
                        Refresh();
                        if (ButtonClick != null)
                        {
                            ButtonClick(this);
                        }
                    }
                    else
                    {
                        Refresh();
                        if (ButtonClickAbort != null)
                        {
                            ButtonClickAbort(this);
                        }
                    }
                }
                base.OnMouseUp(e);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Left empty because OnPaint fills the whole bitmap before copying it to the screen.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        /// <summary>
        /// Draws the full button into _bitmap, then copies only the clip rectangle to the screen at
        /// the same position.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = Graphics.FromImage(_bitmap);
            if (_mouseDown && HandleMouseClick)
            {
                g.FillRectangle(new SolidBrush(HighlightColor), 0, 0, Width, Height);
                if (ShowBorder)
                {
                    g.DrawRectangle(new Pen(HighlightBorderColor), 0, 0, Width - 1, Height - 1);
                }
            }
            else
            {
                g.FillRectangle(new SolidBrush(BackColor), 0, 0, Width, Height);
                if (ShowBorder)
                {
                    g.DrawRectangle(new Pen(Color.FromArgb(128, 128, 128)), 0, 0, Width - 1, Height - 1);
                }
            }
            // Available space in unscaled units, rounded to the nearest value. With Width 44,
            // ZoomFactor 2 and DpiFactor 1, width is 22, so a 16-pixel icon gets x = 3.
            int width = (int)(((float)Width / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor)) + 0.5);
            int height = (int)(((float)Height / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor)) + 0.5);
            int x = 0;
            int y = 0;
            // Draws only when the stored index lies inside the list, so a -1 or stale index shows
            // no icon.
            if (_icons != null && _icons.Length != 0 && _iconIndex >= 0 && _iconIndex < _icons.Length)
            {
                _icon = _icons[_iconIndex];
                if (_icon.Width < width)
                {
                    x = (width - _icon.Width) / 2;
                }
                if (_icon.Height < height)
                {
                    y = (height - _icon.Height) / 2;
                }
                BaseGlobals.DrawIcon(g, _icon, x, y, false, _scale);
            }
            if (_strings != null && _strings.Length != 0 && _stringIndex >= 0 && _stringIndex < _strings.Length)
            {
                _string = _strings[_stringIndex];

                // Text is centred on its rounded measured size in the same units; x stays 0 when
                // the text is wider than the area, and y stays -1 when it is taller.
                x = 0;
                SizeF fSize = g.MeasureString(_string, _stringsFont);
                int iWidth = (int)(fSize.Width + .5);
                int iHeight = (int)(fSize.Height + .5);
                if (iWidth < width)
                {
                    x = (int)(((float)(width - iWidth) / 2) + .5);
                }
                y = -1;
                if (iHeight < height)
                {
                    y = (int)(((float)(height - iHeight) / 2) + .5);
                }
                BaseGlobals.DrawString(g, _string, _stringsFont.Size, _stringsColor, x, y, false);
            }
            g.Dispose();
            // Source and destination are both the clip rectangle, so a partial invalidation
            // redraws only that part.
            e.Graphics.DrawImage(_bitmap, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle, GraphicsUnit.Pixel);
        }

        /// <summary>
        /// The timer is off during the step and restored from _cycleTimerEnabled at the end, so
        /// ticks never overlap. CycleType.none returns early and leaves the timer stopped.
        /// </summary>
        private void CycleTimerTick(object sender, EventArgs e)
        {
            _cycleTimer.Enabled = false;
            if (_useIcons)
            {
                switch (_cycleMethod)
                {
                    case CycleType.none:
                        return;
                    // Advances, and wraps to the start on leaving the range: with start 2 and end
                    // 4, the shown index runs 2, 3, 4, 2. Writes the field directly, bypassing the
                    // IconIndex checks.
                    case CycleType.range:
                        _iconIndex++;
                        if (_iconIndex > _endIndex || _iconIndex < _startIndex)
                        {
                            _iconIndex = _startIndex;
                        }
                        Refresh();

                        break;
                    // Steps through the index list, wrapping at its end: with {5, 7, 9} at
                    // position 0, ticks show 7, 9, 5, 7.
                    case CycleType.array:
                        _cycleArrIndex++;
                        if (_cycleArrIndex >= _cycleIndexArr.Length)
                        {
                            _cycleArrIndex = 0;
                        }
                        _iconIndex = _cycleIndexArr[_cycleArrIndex];
                        Refresh();
                        break;
                }
            }
            else if (_useStrings)
            {
                // Same stepping as for icons, applied to the string index.
                switch (_cycleMethod)
                {
                    case CycleType.none:
                        return;
                    case CycleType.range:
                        _stringIndex++;
                        if (_stringIndex > _endIndex || _stringIndex < _startIndex)
                        {
                            _stringIndex = _startIndex;
                        }
                        Refresh();

                        break;
                    case CycleType.array:
                        _cycleArrIndex++;
                        if (_cycleArrIndex >= _cycleIndexArr.Length)
                        {
                            _cycleArrIndex = 0;
                        }
                        _stringIndex = _cycleIndexArr[_cycleArrIndex];
                        Refresh();
                        break;
                }
            }
            _cycleTimer.Enabled = _cycleTimerEnabled;
        }

    }

}
