using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace LorvoRa
{
    #region CALDAVIOBaseListView - owner-drawn grid
    /// <summary>
    /// A grid drawn in the library's style: a title row, then rows in the alternating
    /// RowBackColors, the selected row in gold. Column widths are design units (u); rows are
    /// RowHeight pixels (14 u plus RowHeightAdjustment) under a 16 u title row. Each column keeps
    /// its cells in ColumnStruct._strings, so a caller may change a cell in place.
    /// Mouse presses select rows: DownClick is raised for every press (row is the row under the
    /// mouse, or past the last row / -1 for empty space), RowSelectedChange when the press
    /// changes the selection and SelectedRowClick when it lands on the row already selected.
    /// Setting RowSelected in code raises nothing. A right press shows RowsPopupMenu.
    /// Views made with (maxValue, inputColumn, allowNegative) carry an inline numeric editor
    /// (an IncDecBox) placed over the selected row's cell in inputColumn (counted from 1) by
    /// UpdateInputControl; Enter in it raises NumInputBoxChanged.
    /// </summary>
    public class CALDAVIOBaseListView : Control
    {
        #region Inner Classes and delegates
        public delegate void ListViewClickEvent(object sender, int column, int row, ArrayList details, MouseButtons button);
        public event ListViewClickEvent DownClick;
        public event ListViewClickEvent SelectedRowClick;
        public event ListViewClickEvent RowSelectedChange;
        /// <summary>Raised when Enter is struck in the inline editor: (0, value, value with decimals).</summary>
        public event IncDecBox.IncDecEvent NumInputBoxChanged;

        /// <summary>One column: its title, width (u), flags and its cells, one string per row.</summary>
        public class ColumnStruct
        {
            public string _title;
            public ArrayList _strings = new ArrayList();
            public int _width = 50;
            /// <summary>Clicking the title sorts the rows by this column.</summary>
            public bool _sortable = true;
            /// <summary>The title's right edge can be dragged to change the width.</summary>
            public bool _resizable = true;
            /// <summary>The column moves with the horizontal scroll bar; false keeps it in place at the left.</summary>
            public bool _scrollable = true;
            public bool _visible = true;

            public ColumnStruct(string title)
            {
                _title = title ?? "";
            }
        }
        #endregion

        #region Private Members
        /// <summary>
        /// ROW_DEFAULT draws with RowFont as it is; the other two force regular or bold.
        /// </summary>
        private const int ROW_DEFAULT = -1, ROW_REGULAR = 0, ROW_BOLD = 1;
        private ColumnStruct[] _columns = new ColumnStruct[0];
        /// <summary>
        /// Holds one entry per row, kept in step with the cells. It may be shorter than the rows,
        /// so readers check Count.
        /// </summary>
        private readonly List<int> _rowStyles = new List<int>();
        private readonly bool _useRowStyles;
        private int _rowSelected = -1;
        private int _outOfOrderRow = -1;
        private int _rowHeightAdjustment;
        private int _topRow;
        private int _hOffset;
        private int _sortColumn = -1;
        private bool _sortAscending = true;
        private int _resizeColumn = -1;
        private int _resizeStartX, _resizeStartWidth;
        private readonly VScrollBar _vScroll;
        private readonly HScrollBar _hScroll;
        private Font _titleFont;
        private Font _rowFont;

        // inline numeric editor
        private IncDecBox _inputBox;
        private int _inputColumn;
        private bool _allowNegative;
        private bool _negative;
        private int _inputRow = -1;
        #endregion

        #region Constructors
        public CALDAVIOBaseListView()
        {
            // Double buffering avoids flicker, and Selectable lets the view take focus for the
            // arrow keys.
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
            RowBackColors = new ArrayList();
            BackColor = Color.White;
            ForeColor = Color.Black;
            _titleFont = BaseGlobals.MultiAdjust(new Font("Tahoma", 7f, FontStyle.Bold), true, true);
            _rowFont = BaseGlobals.MultiAdjust(new Font("Tahoma", 7f, FontStyle.Regular), true, true);
            _vScroll = new VScrollBar();
            _vScroll.Visible = false;
            _vScroll.ValueChanged += ScrollChanged;
            _hScroll = new HScrollBar();
            _hScroll.Visible = false;
            _hScroll.ValueChanged += ScrollChanged;
            Controls.Add(_vScroll);
            Controls.Add(_hScroll);
            TabStop = true;
        }

        /// <summary>rowStyles: rows may be added "regular" or "bold" (AddRow(items, style)) and switched with ChangeFontForRow.</summary>
        public CALDAVIOBaseListView(bool rowStyles) : this()
        {
            _useRowStyles = rowStyles;
        }

        /// <summary>A view whose cells in inputColumn (counted from 1) are edited with a numeric box of 0 to maxValue.</summary>
        public CALDAVIOBaseListView(int maxValue, int inputColumn, bool allowNegative) : this()
        {
            _inputBox = new IncDecBox(maxValue.ToString(CultureInfo.InvariantCulture));
            _inputBox._showArrows = false;
            _inputBox.Visible = false;
            _inputBox.KeyPress += InputBoxKeyPress;
            Controls.Add(_inputBox);
            ResetInputControl(maxValue, inputColumn, allowNegative);
        }
        #endregion

        #region Public Properties
        /// <summary>The columns; setting null removes every column and row.</summary>
        public ColumnStruct[] Columns
        {
            get { return _columns; }
            set
            {
                // Row fonts set with AddRow or ChangeFontForRow are lost; one default entry is
                // made for each row of the new first column.
                _columns = value ?? new ColumnStruct[0];
                _rowStyles.Clear();
                for (int r = 0; r < NumRows; r++)
                    _rowStyles.Add(ROW_DEFAULT);
                _rowSelected = -1;
                _sortColumn = -1;
                Relayout();
            }
        }

        public int NumRows
        {
            // Rows are counted in the first column only. Every column must hold that many strings,
            // which AddColumn, AddRow and RemoveRow maintain.
            get { return _columns.Length > 0 ? _columns[0]._strings.Count : 0; }
        }

        /// <summary>The selected row, -1 for none. Setting it raises no event.</summary>
        public int RowSelected
        {
            get { return _rowSelected; }
            set
            {
                // Out-of-range values become -1 instead of throwing.
                _rowSelected = (value >= 0 && value < NumRows) ? value : -1;
                if (_rowSelected < 0)
                    HideInput();
                EnsureVisible(_rowSelected);
                Invalidate();
            }
        }

        /// <summary>Row height in pixels.</summary>
        public int RowHeight
        {
            // Max(1) keeps VisibleRows and the row arithmetic in OnMouseDown from dividing by zero
            // when RowHeightAdjustment is -14 or less.
            get { return Math.Max(1, BaseGlobals.MultiAdjust(14 + _rowHeightAdjustment, true, true)); }
        }

        /// <summary>Added to the 14 u row height (u).</summary>
        public int RowHeightAdjustment
        {
            get { return _rowHeightAdjustment; }
            set { _rowHeightAdjustment = value; Relayout(); }
        }

        private int TitleHeight { get { return BaseGlobals.MultiAdjust(16, true, true); } }

        /// <summary>Title font, already scaled.</summary>
        public Font TitleFont
        {
            get { return _titleFont; }
            set { _titleFont = value; Invalidate(); }
        }

        /// <summary>Row font, already scaled.</summary>
        public Font RowFont
        {
            get { return _rowFont; }
            set { _rowFont = value; Invalidate(); }
        }

        /// <summary>Row background colours used in turn; white when empty.</summary>
        public ArrayList RowBackColors { get; private set; }

        /// <summary>No column can be sorted or resized.</summary>
        public bool AllColumnsLocked { get; set; }

        /// <summary>Menu shown on a right press over the view (set it in a DownClick handler).</summary>
        public ContextMenu RowsPopupMenu { get; set; }
        #endregion

        #region Columns and rows
        public void AddColumn(ColumnStruct col)
        {
            if (col == null)
                return;
            int rows = NumRows;
            if (col._strings == null)
                col._strings = new ArrayList();
            // Shorter lists are padded with empty cells; longer ones are not cut.
            while (col._strings.Count < rows)
                col._strings.Add("");
            ColumnStruct[] cols = new ColumnStruct[_columns.Length + 1];
            Array.Copy(_columns, cols, _columns.Length);
            cols[_columns.Length] = col;
            _columns = cols;
            // The first column defines the rows, so the styles are rebuilt to its count.
            if (_columns.Length == 1)
            {
                _rowStyles.Clear();
                for (int r = 0; r < col._strings.Count; r++)
                    _rowStyles.Add(ROW_DEFAULT);
            }
            Relayout();
        }

        public void AddRow(string[] items)
        {
            AddRow(items, null);
        }

        /// <summary>Adds a row; style "bold" or "regular" sets its font when the view uses row styles.</summary>
        public void AddRow(string[] items, string style)
        {
            if (_columns.Length == 0)
                return;
            for (int j = 0; j < _columns.Length; j++)
                _columns[j]._strings.Add(items != null && j < items.Length && items[j] != null ? items[j] : "");
            int s = ROW_DEFAULT;
            // The style is ignored unless the view was made with rowStyles. Any text other than
            // "bold", in any case, means regular.
            if (_useRowStyles && style != null)
                s = string.Equals(style, "bold", StringComparison.OrdinalIgnoreCase) ? ROW_BOLD : ROW_REGULAR;
            _rowStyles.Add(s);
            Relayout();
        }

        /// <summary>The cells of a row, one string per column; null for no such row.</summary>
        public ArrayList GetRow(int row)
        {
            if (row < 0 || row >= NumRows)
                return null;
            ArrayList r = new ArrayList();
            foreach (ColumnStruct c in _columns)
                r.Add(c._strings[row]);
            return r;
        }

        public void RemoveRow(int row)
        {
            if (row < 0 || row >= NumRows)
                return;
            foreach (ColumnStruct c in _columns)
                c._strings.RemoveAt(row);
            // _rowStyles can be shorter than the rows, so the index is checked first.
            if (row < _rowStyles.Count)
                _rowStyles.RemoveAt(row);
            // The selection keeps pointing at the same row after the removal; clearing it also
            // hides the editor.
            if (_rowSelected == row)
                RowSelected = -1;
            else if (_rowSelected > row)
                _rowSelected--;
            if (_outOfOrderRow == row)
                _outOfOrderRow = -1;
            Relayout();
        }

        /// <summary>Removes every row; the columns stay.</summary>
        public void ClearAll()
        {
            foreach (ColumnStruct c in _columns)
                c._strings.Clear();
            _rowStyles.Clear();
            _rowSelected = -1;
            _outOfOrderRow = -1;
            _topRow = 0;
            HideInput();
            Relayout();
        }

        /// <summary>Switches a row between the bold and the regular font.</summary>
        public void ChangeFontForRow(int row)
        {
            if (row < 0 || row >= _rowStyles.Count)
                return;
            int s = _rowStyles[row];
            // A default row switches relative to RowFont: with a regular RowFont it becomes bold.
            // This works whether or not the view uses row styles.
            if (s == ROW_DEFAULT)
                s = _rowFont.Bold ? ROW_BOLD : ROW_REGULAR;
            _rowStyles[row] = s == ROW_BOLD ? ROW_REGULAR : ROW_BOLD;
            Invalidate();
        }

        /// <summary>Shows a row's text in red, as out of order, until the rows are cleared.</summary>
        public void ValueOutOfOrder(int row)
        {
            // Only one row is marked at a time. ClearAll, Sort or removing that row clears the
            // mark.
            _outOfOrderRow = row;
            EnsureVisible(row);
            Invalidate();
        }
        #endregion

        #region Registry
        /// <summary>Writes each column's width (u) under key as ColumnWidth0, ColumnWidth1, ...</summary>
        public void SaveListviewStateToRegistry(uint hive, string key)
        {
            BaseRegistry reg = new BaseRegistry(BaseGlobals.FullFramework);
            for (int j = 0; j < _columns.Length; j++)
                reg.SetInt(hive, key, "ColumnWidth" + j, _columns[j]._width);
        }

        /// <summary>Reads back the widths saved for the visible, resizable columns; missing values leave a column as it is.</summary>
        public void RetrieveListviewStateFromRegistry(uint hive, string key)
        {
            BaseRegistry reg = new BaseRegistry(BaseGlobals.FullFramework);
            for (int j = 0; j < _columns.Length; j++)
            {
                if (!_columns[j]._visible || !_columns[j]._resizable)
                    continue;
                int w = reg.GetInt(hive, key, "ColumnWidth" + j);
                // Zero and negative widths are ignored.
                if (w > 0)
                    _columns[j]._width = w;
            }
            Relayout();
        }
        #endregion

        #region Inline numeric editor
        /// <summary>Sets the editor's maximum, its column (counted from 1) and whether values may be negative.</summary>
        public void ResetInputControl(int maxValue, int inputColumn, bool allowNegative)
        {
            if (_inputBox == null)
                return;
            // Columns are counted from 1 here: inputColumn 3 edits column index 2, and 0 or less
            // edits the first column.
            _inputColumn = Math.Max(0, inputColumn - 1);
            _allowNegative = allowNegative;
            _negative = false;
            _inputBox.FormatString = maxValue.ToString(CultureInfo.InvariantCulture);
            HideInput();
        }

        public void UpdateInputControl(int row)
        {
            UpdateInputControl(row, true);
        }

        /// <summary>
        /// Loads the value of row's cell into the editor and places it over the cell; editable =
        /// false keeps it hidden. The cell's decimals become the editor's.
        /// </summary>
        public void UpdateInputControl(int row, bool editable)
        {
            if (_inputBox == null)
                return;
            if (row < 0 || row >= NumRows || _inputColumn >= _columns.Length)
            {
                HideInput();
                return;
            }
            // Only a sign and a decimal point are accepted, in invariant culture, and an
            // unparseable cell loads as 0. The characters after the point set the decimals:
            // "12.50" gives two, and the editor shows "12.50".
            string text = ((string)_columns[_inputColumn]._strings[row] ?? "").Trim();
            double v;
            if (!double.TryParse(text, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out v))
                v = 0;
            int point = text.IndexOf('.');
            int decimals = point >= 0 ? text.Length - point - 1 : 0;
            // Without allowNegative, "-3.5" loads as 3.5 and GetInputControlValue returns 3.5.
            // With it, the sign is kept in _negative and shown as a "-" prefix on the format.
            _negative = _allowNegative && v < 0;
            // The maximum is read back from the editor, so the format can be rebuilt on every call
            // without keeping maxValue.
            string max = ((int)_inputBox.FieldMaxValues[0]).ToString(CultureInfo.InvariantCulture);
            _inputBox.FormatString = (_negative ? "-" : "") + max;
            _inputBox.PrecisionFields = new int[] { decimals };
            _inputBox.InputString = Math.Abs(v).ToString("F" + decimals, CultureInfo.InvariantCulture);
            _inputRow = row;
            PlaceInput();
            _inputBox.Visible = editable && Enabled;
            if (_inputBox.Visible)
            {
                _inputBox.BringToFront();
                _inputBox.Focus();
            }
        }

        /// <summary>The editor's value, with its sign.</summary>
        public double GetInputControlValue()
        {
            if (_inputBox == null)
                return 0;
            _inputBox.CommitTyped();
            double v = _inputBox.FieldFloatValues[0];
            // The sign comes from the cell last loaded, not from anything typed.
            return _negative ? -v : v;
        }

        private void InputBoxKeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar != '\r')
                return;
            e.Handled = true;
            double v = GetInputControlValue();
            if (NumInputBoxChanged != null)
                NumInputBoxChanged(0, (int)v, v);
        }

        private void HideInput()
        {
            _inputRow = -1;
            if (_inputBox != null)
                _inputBox.Visible = false;
        }

        private void PlaceInput()
        {
            if (_inputBox == null || _inputRow < 0)
                return;
            Rectangle cell = CellRect(_inputRow, _inputColumn);
            // The editor is at most 32 u wide and is kept 2 pixels narrower than the cell.
            int w = Math.Min(cell.Width - 2, BaseGlobals.MultiAdjust(32, true, true));
            _inputBox.Font = _rowFont;
            _inputBox.Bounds = new Rectangle(cell.X + 1, cell.Y, Math.Max(1, w), Math.Max(1, cell.Height));
            // The editor is hidden while its cell lies above or below the rows; ScrollChanged
            // shows it again when the selected row comes back into view.
            if (cell.Y < TitleHeight || cell.Bottom > RowsBottom)
                _inputBox.Visible = false;
        }
        #endregion

        #region Layout
        private int TotalWidth()
        {
            int w = 0;
            foreach (ColumnStruct c in _columns)
                if (c._visible)
                    w += BaseGlobals.MultiAdjust(c._width, true, true);
            return w;
        }

        private int VisibleRows
        {
            get { return Math.Max(1, (RowsBottom - TitleHeight) / RowHeight); }
        }

        private int RowsBottom
        {
            get { return Height - (_hScroll.Visible ? _hScroll.Height : 0); }
        }

        private int RowsRight
        {
            get { return Width - (_vScroll.Visible ? _vScroll.Width : 0); }
        }

        /// <summary>Shows the scroll bars when the rows or columns do not fit.</summary>
        private void Relayout()
        {
            int sb = SystemInformation.VerticalScrollBarWidth;
            // The horizontal bar is decided first so VisibleRows already allows for its height.
            // The width is then checked again against RowsRight, because a vertical bar narrows
            // the rows.
            bool h = TotalWidth() > Width;
            _hScroll.Visible = h;
            bool v = NumRows > VisibleRows;
            _vScroll.Visible = v;
            if (!h && TotalWidth() > RowsRight)
                _hScroll.Visible = true;
            _vScroll.Bounds = new Rectangle(Width - sb, 0, sb, Math.Max(1, RowsBottom));
            _hScroll.Bounds = new Rectangle(0, Height - SystemInformation.HorizontalScrollBarHeight, Math.Max(1, RowsRight), SystemInformation.HorizontalScrollBarHeight);
            int maxTop = Math.Max(0, NumRows - VisibleRows);
            _vScroll.Minimum = 0;
            _vScroll.LargeChange = VisibleRows;
            // The user can move Value only up to Maximum - LargeChange + 1. So 50 rows with 10
            // visible give Maximum 49 and a top row of at most 40.
            _vScroll.Maximum = Math.Max(0, NumRows - 1);
            if (_topRow > maxTop) _topRow = maxTop;
            if (_vScroll.Value != _topRow) _vScroll.Value = Math.Min(_topRow, _vScroll.Maximum);
            int maxOffset = Math.Max(0, TotalWidth() - RowsRight);
            _hScroll.Minimum = 0;
            _hScroll.LargeChange = Math.Max(1, RowsRight);
            _hScroll.SmallChange = Math.Max(1, BaseGlobals.MultiAdjust(10, true, true));
            // The same rule applies in pixels: the offset reaches TotalWidth - RowsRight, the
            // width hidden past the right edge.
            _hScroll.Maximum = Math.Max(0, TotalWidth() - 1);
            if (_hOffset > maxOffset) _hOffset = maxOffset;
            if (_hScroll.Value != _hOffset) _hScroll.Value = Math.Min(_hOffset, _hScroll.Maximum);
            PlaceInput();
            Invalidate();
        }

        private void ScrollChanged(object sender, EventArgs e)
        {
            // Code may set Value as high as Maximum, past the last full page, so the top row and
            // the offset are clamped again here.
            _topRow = Math.Min(_vScroll.Value, Math.Max(0, NumRows - VisibleRows));
            _hOffset = Math.Min(_hScroll.Value, Math.Max(0, TotalWidth() - RowsRight));
            if (_inputRow >= 0)
            {
                PlaceInput();
                // The editor is shown again only while its row is in view and still selected.
                if (_inputRow >= _topRow && _inputRow < _topRow + VisibleRows && _inputRow == _rowSelected)
                    _inputBox.Visible = true;
            }
            Invalidate();
        }

        private void EnsureVisible(int row)
        {
            if (row < 0)
                return;
            if (row < _topRow)
                _topRow = row;
            else if (row >= _topRow + VisibleRows)
                _topRow = row - VisibleRows + 1;
            // Setting Value raises ScrollChanged, which clamps _topRow again.
            if (_vScroll.Visible && _vScroll.Value != _topRow && _topRow <= _vScroll.Maximum)
                _vScroll.Value = _topRow;
        }

        /// <summary>Pixel left edge of a column, after the horizontal scroll.</summary>
        private int ColumnLeft(int col)
        {
            int x = 0;
            for (int j = 0; j < col; j++)
                if (_columns[j]._visible)
                    x += BaseGlobals.MultiAdjust(_columns[j]._width, true, true);
            // A fixed column ignores the scroll offset but is still placed after every visible
            // column before it.
            return _columns[col]._scrollable ? x - _hOffset : x;
        }

        private Rectangle CellRect(int row, int col)
        {
            int y = TitleHeight + (row - _topRow) * RowHeight;
            return new Rectangle(ColumnLeft(col), y, BaseGlobals.MultiAdjust(_columns[col]._width, true, true), RowHeight);
        }

        private int ColumnAt(int x)
        {
            for (int j = 0; j < _columns.Length; j++)
            {
                if (!_columns[j]._visible)
                    continue;
                int left = ColumnLeft(j);
                if (x >= left && x < left + BaseGlobals.MultiAdjust(_columns[j]._width, true, true))
                    return j;
            }
            return -1;
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            Relayout();
        }
        #endregion

        #region Mouse and keys
        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Focus is taken first so that Up and Down reach OnKeyDown after a press.
            if (CanFocus)
                Focus();
            base.OnMouseDown(e);
            int col = ColumnAt(e.X);
            if (e.Y < TitleHeight)
            {
                TitlePress(e);
                return;
            }
            // e.Y is at least TitleHeight here, so row is never below _topRow but may be past the
            // last row.
            int row = (e.Y - TitleHeight) / RowHeight + _topRow;
            bool onRow = row >= 0 && row < NumRows;
            int old = _rowSelected;
            // A press on the selected row raises only SelectedRowClick. A press on empty space
            // below the rows clears any selection and raises RowSelectedChange with a row past the
            // end and null details; with nothing selected it raises only DownClick.
            if (onRow && row == old)
            {
                if (SelectedRowClick != null)
                    SelectedRowClick(this, col, row, GetRow(row), e.Button);
            }
            else if (onRow || old >= 0)
            {
                // The editor stays visible only for a press on its own row; the caller re-places
                // it with UpdateInputControl.
                if (_inputRow >= 0 && _inputRow != row)
                    HideInput();
                _rowSelected = onRow ? row : -1;
                Invalidate();
                if (RowSelectedChange != null)
                    RowSelectedChange(this, col, row, GetRow(row), e.Button);
            }
            // DownClick follows the selection events, so its handlers see the new selection. The
            // menu is shown after DownClick, so a handler can set RowsPopupMenu first.
            if (DownClick != null)
                DownClick(this, col, row, GetRow(row), e.Button);
            if (e.Button == MouseButtons.Right && RowsPopupMenu != null)
                RowsPopupMenu.Show(this, new Point(e.X, e.Y));
        }

        /// <summary>A press on the titles: near a column's right edge starts a resize, elsewhere sorts.</summary>
        private void TitlePress(MouseEventArgs e)
        {
            // Right presses, and any press while locked, do nothing on the titles. Title presses
            // return before DownClick, so they raise no event at all.
            if (AllColumnsLocked || e.Button != MouseButtons.Left)
                return;
            int grip = BaseGlobals.MultiAdjust(3, true, true);
            for (int j = 0; j < _columns.Length; j++)
            {
                if (!_columns[j]._visible || !_columns[j]._resizable)
                    continue;
                int right = ColumnLeft(j) + BaseGlobals.MultiAdjust(_columns[j]._width, true, true);
                // A press within 3 u either side of a right edge resizes. Edges are tried before
                // sorting, so such a press never sorts.
                if (Math.Abs(e.X - right) <= grip)
                {
                    _resizeColumn = j;
                    _resizeStartX = e.X;
                    _resizeStartWidth = _columns[j]._width;
                    // Capture keeps mouse moves arriving while the pointer is outside the control
                    // during the drag.
                    Capture = true;
                    return;
                }
            }
            int col = ColumnAt(e.X);
            if (col >= 0 && _columns[col]._sortable)
                Sort(col);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (_resizeColumn >= 0)
            {
                double scale = BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor;
                // The drag is measured in pixels but the width is in u. At a ZoomFactor times
                // DpiFactor of 1.5, a 30-pixel drag adds 20 u. Widths never go below 5 u.
                int w = _resizeStartWidth + (int)Math.Round((e.X - _resizeStartX) / scale);
                _columns[_resizeColumn]._width = Math.Max(5, w);
                Relayout();
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (_resizeColumn >= 0)
            {
                _resizeColumn = -1;
                Capture = false;
            }
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            if (!_vScroll.Visible)
                return;
            // The view scrolls three rows per wheel event in the delta's direction, whatever the
            // delta's size.
            int top = Math.Max(0, Math.Min(_vScroll.Maximum, _topRow - Math.Sign(e.Delta) * 3));
            _vScroll.Value = Math.Min(top, Math.Max(0, NumRows - VisibleRows));
        }

        /// <summary>Sorts the rows by a column's text (numbers by value); a second press reverses.</summary>
        private void Sort(int col)
        {
            // Pressing another column starts ascending; pressing the same column again flips the
            // direction.
            _sortAscending = _sortColumn == col ? !_sortAscending : true;
            _sortColumn = col;
            int n = NumRows;
            int[] order = new int[n];
            for (int i = 0; i < n; i++)
                order[i] = i;
            ArrayList cells = _columns[col]._strings;
            Comparison<int> cmp = (a, b) =>
            {
                string sa = (string)cells[a] ?? "", sb = (string)cells[b] ?? "";
                double da, db;
                // Cells compare as numbers only when both parse in invariant culture ("1.5" parses
                // but "1,5" does not). Otherwise they compare as text, ignoring case.
                int c = double.TryParse(sa, NumberStyles.Float, CultureInfo.InvariantCulture, out da) && double.TryParse(sb, NumberStyles.Float, CultureInfo.InvariantCulture, out db)
                    ? da.CompareTo(db)
                    : string.Compare(sa, sb, StringComparison.CurrentCultureIgnoreCase);
                // Ties fall back to the original row order, so equal cells keep their order. The
                // sign flip below also flips this tie-break, so descending puts equal cells in
                // reverse order.
                if (c == 0) c = a.CompareTo(b);
                return _sortAscending ? c : -c;
            };
            Array.Sort(order, cmp);
            // Every column is rebuilt from the same order, so rows stay whole.
            foreach (ColumnStruct c in _columns)
            {
                ArrayList sorted = new ArrayList(n);
                for (int i = 0; i < n; i++)
                    sorted.Add(c._strings[order[i]]);
                c._strings.Clear();
                c._strings.AddRange(sorted);
            }
            List<int> styles = new List<int>(n);
            for (int i = 0; i < n; i++)
                styles.Add(order[i] < _rowStyles.Count ? _rowStyles[order[i]] : ROW_DEFAULT);
            _rowStyles.Clear();
            _rowStyles.AddRange(styles);
            int sel = _rowSelected;
            // order[new] holds the old index, so IndexOf finds where the selected row went: with
            // order {2, 0, 1}, old row 0 becomes row 1. No event is raised.
            _rowSelected = sel >= 0 ? Array.IndexOf(order, sel) : -1;
            // The red mark and the editor are dropped rather than moved with their rows.
            _outOfOrderRow = -1;
            HideInput();
            Invalidate();
        }

        protected override bool IsInputKey(Keys keyData)
        {
            Keys k = keyData & Keys.KeyCode;
            // Up and Down are claimed as input keys so the form does not use them to move focus.
            return k == Keys.Up || k == Keys.Down || base.IsInputKey(keyData);
        }

        /// <summary>Up and Down move the selection as a press on that row would.</summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            int row = _rowSelected;
            // Down with nothing selected picks row 0. At either end nothing happens and no event
            // is raised.
            if (e.KeyCode == Keys.Up && row > 0)
                row--;
            else if (e.KeyCode == Keys.Down && row < NumRows - 1)
                row++;
            else
                return;
            HideInput();
            RowSelected = row;
            // Keyboard changes report column 0 and MouseButtons.None.
            if (RowSelectedChange != null)
                RowSelectedChange(this, 0, row, GetRow(row), MouseButtons.None);
        }
        #endregion

        #region Drawing
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            int right = RowsRight, bottom = RowsBottom;
            using (SolidBrush b = new SolidBrush(BackColor))
                g.FillRectangle(b, 0, 0, Width, Height);

            // rows, kept clear of the scroll bars and the corner between them
            g.SetClip(new Rectangle(0, 0, right, bottom));
            int rh = RowHeight;
            Font bold = null, regular = null;
            try
            {
                for (int r = _topRow; r < NumRows; r++)
                {
                    int y = TitleHeight + (r - _topRow) * rh;
                    if (y >= bottom)
                        break;
                    Color back = Color.White;
                    // Colours cycle by row index, not by screen position, so stripes stay with
                    // their rows when scrolling. Entries that are not a Color give white.
                    if (RowBackColors.Count > 0 && RowBackColors[r % RowBackColors.Count] is Color)
                        back = (Color)RowBackColors[r % RowBackColors.Count];
                    if (r == _rowSelected)
                        back = CALDAVIOColors._ObdelinGold;
                    using (SolidBrush b = new SolidBrush(back))
                        g.FillRectangle(b, 0, y, right, rh);
                    Font f = _rowFont;
                    int style = r < _rowStyles.Count ? _rowStyles[r] : ROW_DEFAULT;
                    // Each styled font is made at most once per paint and disposed in the finally
                    // block.
                    if (style == ROW_BOLD)
                        f = bold ?? (bold = new Font(_rowFont, FontStyle.Bold));
                    else if (style == ROW_REGULAR)
                        f = regular ?? (regular = new Font(_rowFont, FontStyle.Regular));
                    // Disabled grey takes precedence over the red out-of-order mark.
                    Color ink = !Enabled ? CALDAVIOColors._Obdelin60Gray : r == _outOfOrderRow ? Color.Red : ForeColor;
                    for (int j = 0; j < _columns.Length; j++)
                    {
                        if (!_columns[j]._visible || _columns[j]._width <= 0)
                            continue;
                        Rectangle cell = CellRect(r, j);
                        cell.Inflate(-BaseGlobals.MultiAdjust(2, true, true), 0);
                        TextRenderer.DrawText(g, (string)_columns[j]._strings[r], f, cell, ink,
                            TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine | TextFormatFlags.NoPrefix);
                    }
                }
            }
            finally
            {
                if (bold != null) bold.Dispose();
                if (regular != null) regular.Dispose();
            }

            g.ResetClip();
            // titles
            int th = TitleHeight;
            using (SolidBrush b = new SolidBrush(Color.FromArgb(220, 220, 220)))
                g.FillRectangle(b, 0, 0, right, th);
            using (Pen edge = new Pen(CALDAVIOColors._Obdelin60Gray))
            {
                for (int j = 0; j < _columns.Length; j++)
                {
                    if (!_columns[j]._visible || _columns[j]._width <= 0)
                        continue;
                    Rectangle cell = new Rectangle(ColumnLeft(j), 0, BaseGlobals.MultiAdjust(_columns[j]._width, true, true), th);
                    Rectangle text = Rectangle.Inflate(cell, -BaseGlobals.MultiAdjust(2, true, true), 0);
                    string title = _columns[j]._title;
                    if (j == _sortColumn)
                        title += _sortAscending ? " \u25B2" : " \u25BC";
                    TextRenderer.DrawText(g, title, _titleFont, text, Enabled ? Color.Black : CALDAVIOColors._Obdelin60Gray,
                        TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine | TextFormatFlags.NoPrefix);
                    g.DrawLine(edge, cell.Right - 1, 0, cell.Right - 1, th - 1);
                }
                g.DrawLine(edge, 0, th - 1, right, th - 1);
                g.DrawRectangle(edge, 0, 0, Width - 1, Height - 1);
            }
        }
        #endregion
    }
    #endregion
}
