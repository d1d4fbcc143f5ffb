using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Windows.Forms;

namespace LorvoRa
{
    #region IncDecBox - numeric multi-field spinner
    /// <summary>
    /// A numeric box of one or more fields, each stepped with the arrows at its right, the Up and
    /// Down keys, or typed. The pattern given to the constructor is the box's largest text: each
    /// run of digits is a field whose digits give its maximum and its width ("255/65535" is a
    /// 0-255 field and a 0-65535 field shown as "001/00002"), and the text between fields is
    /// shown as it is (" 17:59:59 ", "9999 ms"). PrecisionFields adds decimals to a field, whose
    /// step is then 0.1, 0.01...; FieldMinValues and FieldMaxValues bound each field and
    /// WrapFields lets a field roll over from its maximum to its minimum and back.
    /// InputString is the whole text; setting it takes the numbers in it, in order, as the field
    /// values (text between them is ignored), held within each field's limits.
    /// Incremented, Decremented and IncDecBoxChanged report (field, value, value with decimals)
    /// after the user changes a field; setting values in code raises nothing.
    /// </summary>
    public class IncDecBox : Control
    {
        #region Inner Classes and delegates
        public delegate void IncDecEvent(int field, int val, double fval);
        /// <summary>Raised after the user steps a field up.</summary>
        public event IncDecEvent Incremented;
        /// <summary>Raised after the user steps a field down.</summary>
        public event IncDecEvent Decremented;
        /// <summary>Raised after any change the user makes: a step or a typed value.</summary>
        public event IncDecEvent IncDecBoxChanged;
        #endregion

        #region Private Members
        private string _format;
        private string[] _literals;
        private int[] _digits;
        private double[] _values;
        private double[] _minValues;
        private double[] _maxValues;
        private int[] _precision;
        private bool[] _wrap;
        private int _selField;
        private string _typed;
        private bool _readOnly;
        private bool _autoSize = true;
        private bool _sizing;
        private int _arrowDown;
        private readonly Timer _repeatTimer;
        /// <summary>False hides the arrows (an editor inside a list view brings its own).</summary>
        internal bool _showArrows = true;
        #endregion

        #region Constructor
        public IncDecBox(string pattern)
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
            _repeatTimer = new Timer();
            _repeatTimer.Tick += RepeatTimerTick;
            BackColor = Color.White;
            ForeColor = Color.Black;
            ParsePattern(pattern ?? "", false);
            Font = BaseGlobals.MultiAdjust(new Font("Tahoma", 8f, FontStyle.Regular), true, true);
            TabStop = true;
        }
        #endregion

        #region Pattern
        /// <summary>
        /// Splits the pattern into fields and literal text. With keep, a pattern with as many
        /// fields as before keeps the values, minimums, decimals and wrap settings.
        /// </summary>
        private void ParsePattern(string pattern, bool keep)
        {
            List<string> literals = new List<string>();
            List<string> fields = new List<string>();
            StringBuilder lit = new StringBuilder();
            int i = 0;
            while (i < pattern.Length)
            {
                if (char.IsDigit(pattern[i]))
                {
                    int start = i;
                    while (i < pattern.Length && char.IsDigit(pattern[i]))
                        i++;
                    literals.Add(lit.ToString());
                    lit.Length = 0;
                    fields.Add(pattern.Substring(start, i - start));
                }
                else
                {
                    lit.Append(pattern[i]);
                    i++;
                }
            }
            literals.Add(lit.ToString());

            int n = fields.Count;
            bool same = keep && _values != null && _values.Length == n;
            _format = pattern;
            _literals = literals.ToArray();
            _digits = new int[n];
            _maxValues = new double[n];
            for (int f = 0; f < n; f++)
            {
                _digits[f] = fields[f].Length;
                _maxValues[f] = double.Parse(fields[f], CultureInfo.InvariantCulture);
            }
            if (!same)
            {
                _values = new double[n];
                _minValues = new double[n];
                _precision = new int[n];
                _wrap = new bool[n];
            }
            for (int f = 0; f < n; f++)
                _values[f] = Clamp(f, _values[f]);
            _selField = 0;
            _typed = null;
            AutoFit();
            Invalidate();
        }

        /// <summary>The pattern; setting it lays the fields out again.</summary>
        public string FormatString
        {
            get { return _format; }
            set { ParsePattern(value ?? "", true); }
        }

        public int NumFields { get { return _values.Length; } }
        #endregion

        #region Values
        private double Clamp(int f, double v)
        {
            if (v > _maxValues[f]) v = _maxValues[f];
            if (v < _minValues[f]) v = _minValues[f];
            return Math.Round(v, Precision(f));
        }

        private int Precision(int f)
        {
            return f < _precision.Length ? Math.Max(0, _precision[f]) : 0;
        }

        /// <summary>The text of field f: zero padded to its width, with its decimals.</summary>
        private string FieldText(int f)
        {
            int p = Precision(f);
            double v = _values[f];
            string s = Math.Abs(v).ToString("F" + p, CultureInfo.InvariantCulture);
            int whole = p > 0 ? s.IndexOf('.') : s.Length;
            if (whole < _digits[f])
                s = new string('0', _digits[f] - whole) + s;
            return v < 0 ? "-" + s : s;
        }

        /// <summary>The whole text: literal text and fields as shown.</summary>
        public string InputString
        {
            get
            {
                StringBuilder sb = new StringBuilder(_literals[0]);
                for (int f = 0; f < _values.Length; f++)
                {
                    sb.Append(FieldText(f));
                    sb.Append(_literals[f + 1]);
                }
                return sb.ToString();
            }
            set
            {
                string s = value ?? "";
                int f = 0;
                int i = 0;
                while (i < s.Length && f < _values.Length)
                {
                    if (char.IsDigit(s[i]) || (s[i] == '.' && i + 1 < s.Length && char.IsDigit(s[i + 1])))
                    {
                        int start = i;
                        bool point = false;
                        while (i < s.Length && (char.IsDigit(s[i]) || (s[i] == '.' && !point)))
                        {
                            if (s[i] == '.') point = true;
                            i++;
                        }
                        double v;
                        if (double.TryParse(s.Substring(start, i - start), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out v))
                            _values[f] = Clamp(f, v);
                        f++;
                    }
                    else
                    {
                        i++;
                    }
                }
                _typed = null;
                Invalidate();
            }
        }

        /// <summary>The text the control shows: the same as InputString.</summary>
        public override string Text
        {
            get { return _values == null ? "" : InputString; }
            set { if (_values != null) InputString = value; }
        }

        /// <summary>Each field's value without its decimals.</summary>
        public int[] FieldValues
        {
            get
            {
                int[] r = new int[_values.Length];
                for (int f = 0; f < r.Length; f++)
                    r[f] = (int)_values[f];
                return r;
            }
        }

        /// <summary>Each field's value with its decimals.</summary>
        public double[] FieldFloatValues
        {
            get { return (double[])_values.Clone(); }
        }

        /// <summary>Each field's text as shown ("001", "6.0").</summary>
        public string[] FieldStrings
        {
            get
            {
                string[] r = new string[_values.Length];
                for (int f = 0; f < r.Length; f++)
                    r[f] = FieldText(f);
                return r;
            }
        }

        /// <summary>Lowest value of each field (0 unless set). Elements may be set in place.</summary>
        public double[] FieldMinValues
        {
            get { return _minValues; }
            set { _minValues = Fit(value, _minValues); Reclamp(); }
        }

        /// <summary>Highest value of each field (from the pattern unless set). Elements may be set in place.</summary>
        public double[] FieldMaxValues
        {
            get { return _maxValues; }
            set { _maxValues = Fit(value, _maxValues); Reclamp(); }
        }

        /// <summary>Decimals shown in each field (0 unless set).</summary>
        public int[] PrecisionFields
        {
            get { return _precision; }
            set { _precision = Fit(value, _precision); AutoFit(); Invalidate(); }
        }

        /// <summary>Which fields roll over at their limits instead of stopping (none unless set).</summary>
        public bool[] WrapFields
        {
            get { return _wrap; }
            set { _wrap = Fit(value, _wrap); }
        }

        private void Reclamp()
        {
            for (int f = 0; f < _values.Length; f++)
                _values[f] = Clamp(f, _values[f]);
            Invalidate();
        }

        /// <summary>Takes a caller's array of the right length as it is; other lengths are copied over the current one.</summary>
        private static T[] Fit<T>(T[] given, T[] current)
        {
            if (given == null)
                return current;
            if (given.Length == current.Length)
                return given;
            T[] r = (T[])current.Clone();
            Array.Copy(given, r, Math.Min(given.Length, r.Length));
            return r;
        }

        /// <summary>No typing and no stepping; the box can still be clicked.</summary>
        public bool ReadOnly
        {
            get { return _readOnly; }
            set { _readOnly = value; AutoFit(); Invalidate(); }
        }

        /// <summary>Show the compact framework's software keyboard with the focus (no effect on the desktop).</summary>
        public bool DisplaySIP { get; set; }
        #endregion

        #region Stepping
        /// <summary>Steps field f up by one unit of its last decimal; returns true when it changed.</summary>
        public bool Increment(int f)
        {
            if (f < 0 || f >= _values.Length)
                return false;
            CommitTyped();
            double step = Math.Pow(10, -Precision(f));
            double v = Math.Round(_values[f] + step, Precision(f));
            if (v > _maxValues[f])
                v = _wrap[f] ? _minValues[f] : _maxValues[f];
            return SetByUser(f, v, Incremented);
        }

        /// <summary>Steps field f down by one unit of its last decimal; returns true when it changed.</summary>
        public bool Decrement(int f)
        {
            if (f < 0 || f >= _values.Length)
                return false;
            CommitTyped();
            double step = Math.Pow(10, -Precision(f));
            double v = Math.Round(_values[f] - step, Precision(f));
            if (v < _minValues[f])
                v = _wrap[f] ? _maxValues[f] : _minValues[f];
            return SetByUser(f, v, Decremented);
        }

        private bool SetByUser(int f, double v, IncDecEvent step)
        {
            v = Clamp(f, v);
            if (v == _values[f])
                return false;
            _values[f] = v;
            Invalidate();
            if (step != null)
                step(f, (int)v, v);
            if (IncDecBoxChanged != null)
                IncDecBoxChanged(f, (int)v, v);
            return true;
        }

        /// <summary>Puts the digits typed into the selected field, held within its limits.</summary>
        internal void CommitTyped()
        {
            if (_typed == null)
                return;
            string t = _typed;
            _typed = null;
            double v;
            if (t.Length > 0 && double.TryParse(t, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out v))
                SetByUser(_selField, v, null);
            Invalidate();
        }
        #endregion

        #region Keys
        protected override bool IsInputKey(Keys keyData)
        {
            switch (keyData & Keys.KeyCode)
            {
                case Keys.Up:
                case Keys.Down:
                case Keys.Left:
                case Keys.Right:
                    return true;
            }
            return base.IsInputKey(keyData);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (_values.Length == 0)
                return;
            switch (e.KeyCode)
            {
                case Keys.Up:
                    if (!_readOnly) Increment(_selField);
                    e.Handled = true;
                    break;
                case Keys.Down:
                    if (!_readOnly) Decrement(_selField);
                    e.Handled = true;
                    break;
                case Keys.Left:
                    CommitTyped();
                    if (_selField > 0) _selField--;
                    Invalidate();
                    e.Handled = true;
                    break;
                case Keys.Right:
                    CommitTyped();
                    if (_selField < _values.Length - 1) _selField++;
                    Invalidate();
                    e.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// Digits overwrite the selected field from the left; once the field's width is typed the
        /// value is taken and the next field selected. Backspace removes the last digit typed and
        /// Enter takes the value. The KeyPress event is raised after the value is taken.
        /// </summary>
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            if (!_readOnly && _values.Length > 0)
            {
                char c = e.KeyChar;
                int p = Precision(_selField);
                int width = _digits[_selField] + (p > 0 ? p + 1 : 0);
                if (char.IsDigit(c) || (c == '.' && p > 0 && (_typed == null || _typed.IndexOf('.') < 0)))
                {
                    _typed = (_typed ?? "") + c;
                    if (_typed.Length >= width)
                    {
                        CommitTyped();
                        if (_selField < _values.Length - 1) _selField++;
                    }
                    Invalidate();
                    e.Handled = true;
                }
                else if (c == '\b')
                {
                    if (!string.IsNullOrEmpty(_typed))
                        _typed = _typed.Substring(0, _typed.Length - 1);
                    Invalidate();
                    e.Handled = true;
                }
                else if (c == '\r')
                {
                    CommitTyped();
                }
            }
            base.OnKeyPress(e);
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            if (DisplaySIP && !BaseGlobals.FullFramework)
                BaseDlgBox.SipShowIM((int)BaseDlgBox.SIP_ShowSIP.SIPF_ON);
            Invalidate();
        }

        protected override void OnLostFocus(EventArgs e)
        {
            CommitTyped();
            base.OnLostFocus(e);
            if (DisplaySIP && !BaseGlobals.FullFramework)
                BaseDlgBox.SipShowIM((int)BaseDlgBox.SIP_ShowSIP.SIPF_OFF);
            Invalidate();
        }
        #endregion

        #region Mouse
        private bool ArrowsShown { get { return _showArrows && !_readOnly; } }

        private int ArrowWidth { get { return ArrowsShown ? BaseGlobals.MultiAdjust(11, true, true) : 0; } }

        private int Pad { get { return BaseGlobals.MultiAdjust(3, true, true); } }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (CanFocus)
                Focus();
            if (e.Button == MouseButtons.Left && _values.Length > 0)
            {
                if (ArrowsShown && e.X >= Width - ArrowWidth)
                {
                    _arrowDown = e.Y < Height / 2 ? 1 : -1;
                    Step();
                    _repeatTimer.Interval = 400;
                    _repeatTimer.Enabled = true;
                }
                else
                {
                    int f = FieldAt(e.X);
                    if (f >= 0 && f != _selField)
                    {
                        CommitTyped();
                        _selField = f;
                    }
                }
                Invalidate();
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            _repeatTimer.Enabled = false;
            _arrowDown = 0;
            Invalidate();
            base.OnMouseUp(e);
        }

        private void RepeatTimerTick(object sender, EventArgs e)
        {
            _repeatTimer.Interval = 100;
            if (_arrowDown == 0 || !Enabled)
                _repeatTimer.Enabled = false;
            else
                Step();
        }

        private void Step()
        {
            if (_arrowDown > 0)
                Increment(_selField);
            else if (_arrowDown < 0)
                Decrement(_selField);
        }

        /// <summary>The field under pixel x, or the nearest one.</summary>
        private int FieldAt(int x)
        {
            int best = -1, bestDist = int.MaxValue;
            Rectangle[] rects = FieldRects();
            for (int f = 0; f < rects.Length; f++)
            {
                int d = x < rects[f].Left ? rects[f].Left - x : x > rects[f].Right ? x - rects[f].Right : 0;
                if (d < bestDist)
                {
                    bestDist = d;
                    best = f;
                }
            }
            return best;
        }
        #endregion

        #region Layout and drawing
        private const TextFormatFlags Flags = TextFormatFlags.NoPadding | TextFormatFlags.SingleLine | TextFormatFlags.NoPrefix;

        private int Measure(string s)
        {
            if (string.IsNullOrEmpty(s))
                return 0;
            return TextRenderer.MeasureText(s, Font, new Size(int.MaxValue, int.MaxValue), Flags).Width;
        }

        private string ShownField(int f)
        {
            if (f == _selField && _typed != null && Focused)
                return _typed.PadLeft(_digits[f] + (Precision(f) > 0 ? Precision(f) + 1 : 0), ' ');
            return FieldText(f);
        }

        /// <summary>Pixel rectangles of the fields as drawn.</summary>
        private Rectangle[] FieldRects()
        {
            Rectangle[] r = new Rectangle[_values.Length];
            int x = Pad + Measure(_literals[0]);
            for (int f = 0; f < _values.Length; f++)
            {
                int w = Measure(ShownField(f));
                r[f] = new Rectangle(x, 0, w, Height);
                x += w + Measure(_literals[f + 1]);
            }
            return r;
        }

        /// <summary>Sizes the box to its largest text, unless the caller set a size.</summary>
        private void AutoFit()
        {
            if (!_autoSize || _values == null || Font == null)
                return;
            StringBuilder sb = new StringBuilder(_literals[0]);
            for (int f = 0; f < _values.Length; f++)
            {
                int p = Precision(f);
                sb.Append(new string('8', _digits[f]));
                if (p > 0) sb.Append('.').Append(new string('8', p));
                sb.Append(_literals[f + 1]);
            }
            int w = Measure(sb.ToString()) + 2 * Pad + ArrowWidth + 2;
            int h = Math.Max(TextRenderer.MeasureText("0", Font).Height + 2 * Pad, BaseGlobals.MultiAdjust(16, true, true));
            _sizing = true;
            Size = new Size(w, h);
            _sizing = false;
        }

        protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
        {
            if (!_sizing && (specified & BoundsSpecified.Size) != 0)
                _autoSize = false;
            base.SetBoundsCore(x, y, width, height, specified);
        }

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            AutoFit();
            Invalidate();
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            using (SolidBrush b = new SolidBrush(BackColor))
                g.FillRectangle(b, ClientRectangle);
            // The text field: white (grey when read only or disabled) with a dark edge.
            Rectangle field = new Rectangle(0, 0, Width - ArrowWidth - 1, Height - 1);
            Color fieldColor = (!Enabled || _readOnly) ? CALDAVIOColors._Obdelin20Gray : Color.White;
            using (SolidBrush b = new SolidBrush(fieldColor))
                g.FillRectangle(b, field);
            using (Pen p = new Pen(CALDAVIOColors._Obdelin60Gray))
                g.DrawRectangle(p, field);

            Color ink = Enabled ? ForeColor : CALDAVIOColors._Obdelin60Gray;
            int textH = TextRenderer.MeasureText("0", Font).Height;
            int y = (Height - textH) / 2;
            int x = Pad;
            TextRenderer.DrawText(g, _literals[0], Font, new Point(x, y), ink, Flags);
            x += Measure(_literals[0]);
            for (int f = 0; f < _values.Length; f++)
            {
                string s = ShownField(f);
                int w = Measure(s);
                if (Focused && f == _selField && !_readOnly)
                {
                    using (SolidBrush b = new SolidBrush(CALDAVIOColors._ObdelinGold))
                        g.FillRectangle(b, x, y, w, textH);
                }
                TextRenderer.DrawText(g, s, Font, new Point(x, y), ink, Flags);
                x += w;
                TextRenderer.DrawText(g, _literals[f + 1], Font, new Point(x, y), ink, Flags);
                x += Measure(_literals[f + 1]);
            }

            if (ArrowsShown)
            {
                int aw = ArrowWidth;
                int ax = Width - aw;
                int half = Height / 2;
                Rectangle up = new Rectangle(ax, 0, aw - 1, half - 1);
                Rectangle down = new Rectangle(ax, half, aw - 1, Height - half - 1);
                DrawArrow(g, up, true, _arrowDown > 0);
                DrawArrow(g, down, false, _arrowDown < 0);
            }
        }

        private void DrawArrow(Graphics g, Rectangle r, bool up, bool pressed)
        {
            using (SolidBrush b = new SolidBrush(pressed ? CALDAVIOColors._ObdelinGold : Color.LightGray))
                g.FillRectangle(b, r);
            using (Pen p = new Pen(CALDAVIOColors._Obdelin60Gray))
                g.DrawRectangle(p, r);
            int cx = r.X + r.Width / 2;
            int cy = r.Y + r.Height / 2;
            int s = Math.Max(2, Math.Min(r.Width, r.Height) / 3);
            Point[] tri = up
                ? new Point[] { new Point(cx - s, cy + s / 2), new Point(cx + s, cy + s / 2), new Point(cx, cy - s / 2 - 1) }
                : new Point[] { new Point(cx - s, cy - s / 2), new Point(cx + s, cy - s / 2), new Point(cx, cy + s / 2 + 1) };
            using (SolidBrush b = new SolidBrush(Enabled ? Color.Black : CALDAVIOColors._Obdelin60Gray))
                g.FillPolygon(b, tri);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _repeatTimer.Dispose();
            base.Dispose(disposing);
        }
        #endregion
    }
    #endregion
}
