using System;
using System.Drawing;
using System.Windows.Forms;
using HDProtocol;
using LorvoRa;
using SSMHDLanguage;

namespace SSMHDJobs
{
    /// <summary>
    /// Popup opened by a click on the roadway. It edits a copy of the clicked lane: its type
    /// (detection lane, inactive lane, excluded area, or removed), its direction, and whether the
    /// automatic lanes are hidden. Every change is reported through PopupChanged; the owner reads
    /// CurrentLane and AutoLanesHidden, and the roadway keeps the edited lane when the popup closes.
    /// </summary>
    public class RoadwayClickPopup : BaseDlgBox
    {
        #region Members

        /// <summary>
        /// Width given to a lane made in an empty area, centred on the clicked bin and kept inside
        /// the gap between the neighbouring lanes.
        /// </summary>
        private const int NEW_LANE_WIDTH = 12;
        private const int ROW_TOP = 33;
        private const int ROW_STEP = 15;

        public delegate void RoadwayPopupEvent(HDLane lane);
        public event RoadwayPopupEvent PopupChanged;

        private HDLane _lane;
        private LaneState _originalState;
        private int _binSelected;
        private bool _autoLanesHidden;
        private int _buttonPressed;

        private CALDAVIOBaseLabel _headerLbl;
        private CALDAVIOBaseLabel[] _rowLbl;
        /// <summary>
        /// What each visible row does, in drawing order.
        /// </summary>
        private Row[] _rows;

        private enum Row { active, inactive, excluded, remove, direction, autoLanes };

        #endregion

        #region Constructor

        /// <summary>
        /// lane is the lane under the click (a blank lane spanning the gap when the click hit no
        /// lane); binSelected is the clicked range bin in feet.
        /// </summary>
        public RoadwayClickPopup(HDLane lane, int binSelected) : base()
        {
            _lane = new HDLane(lane);
            _originalState = _lane.State;
            _binSelected = binSelected;
            _buttonPressed = -1;
            DragAbility = DragState.None;

            // Automatic lanes and empty areas cannot be removed; only lanes with a direction
            // (detection and inactive lanes) get the direction row.
            if (_lane.State == LaneState.active || _lane.State == LaneState.inactive)
            {
                _rows = new Row[] { Row.active, Row.inactive, Row.excluded, Row.remove, Row.direction, Row.autoLanes };
                Height = BaseGlobals.MultiAdjust(127, true, true);
            }
            else if (_lane.State == LaneState.excluded)
            {
                _rows = new Row[] { Row.active, Row.inactive, Row.excluded, Row.remove, Row.autoLanes };
                Height = BaseGlobals.MultiAdjust(120, true, true);
            }
            else
            {
                _rows = new Row[] { Row.active, Row.inactive, Row.excluded, Row.autoLanes };
                Height = BaseGlobals.MultiAdjust(120, true, true);
            }
            Width = BaseGlobals.MultiAdjust(156, true, true);

            Font f = new Font("Tahoma", 8.0f, FontStyle.Bold);
            _headerLbl = new CALDAVIOBaseLabel(new Rectangle(5, 9, 146, 14));
            _headerLbl.TextFont = f;
            _headerLbl.TextColor = Color.Black;
            _headerLbl.TextAlign = CALDAVIOBaseLabel.Alignment.Middle;
            AddLabel(_headerLbl);

            _rowLbl = new CALDAVIOBaseLabel[_rows.Length];
            for (int i = 0; i < _rows.Length; i++)
            {
                _rowLbl[i] = new CALDAVIOBaseLabel(new Rectangle(24, ROW_TOP + i * ROW_STEP, 127, 14));
                _rowLbl[i].TextFont = f;
                _rowLbl[i].TextColor = Color.Black;
                _rowLbl[i].TextAlign = CALDAVIOBaseLabel.Alignment.Left;
                AddLabel(_rowLbl[i]);
            }
            ResetStrings();
        }

        #endregion

        #region Properties

        /// <summary>
        /// A copy of the lane as edited so far.
        /// </summary>
        public HDLane CurrentLane
        {
            get { return new HDLane(_lane); }
        }

        public bool AutoLanesHidden
        {
            get { return _autoLanesHidden; }
            set
            {
                _autoLanesHidden = value;
                ResetStrings();
                Invalidate();
            }
        }

        #endregion

        #region Methods

        private void ResetStrings()
        {
            if (_lane.State == LaneState.active || _lane.State == LaneState.inactive)
            {
                _headerLbl.Text = _lane.Description.Trim('\0');
            }
            else if (_lane.State == LaneState.auto)
            {
                _headerLbl.Text = SSMHDStrings.STR("Automatic Lane");
            }
            else if (_lane.State == LaneState.excluded)
            {
                _headerLbl.Text = SSMHDStrings.STR("Excluded Area");
            }
            else
            {
                _headerLbl.Text = SSMHDStrings.STR("Empty Area");
            }

            for (int i = 0; i < _rows.Length; i++)
            {
                switch (_rows[i])
                {
                    case Row.active:
                        _rowLbl[i].Text = SSMHDStrings.STR("Detection Lane");
                        break;
                    case Row.inactive:
                        _rowLbl[i].Text = SSMHDStrings.STR("Inactive Lane");
                        break;
                    case Row.excluded:
                        _rowLbl[i].Text = SSMHDStrings.STR("Excluded Area");
                        break;
                    case Row.remove:
                        _rowLbl[i].Text = SSMHDStrings.STR("Remove");
                        break;
                    case Row.direction:
                        string dir = SSMHDStrings.STR("Right");
                        if (_lane.Direction == LaneDirection.left)
                        {
                            dir = SSMHDStrings.STR("Left");
                        }
                        else if (_lane.Direction == LaneDirection.both)
                        {
                            dir = SSMHDStrings.STR("Bi-direction");
                        }
                        _rowLbl[i].Text = SSMHDStrings.STR("Direction") + ": " + dir;
                        break;
                    case Row.autoLanes:
                        _rowLbl[i].Text = _autoLanesHidden ? SSMHDStrings.STR("Show Auto Lanes") : SSMHDStrings.STR("Hide Auto Lanes");
                        break;
                }
            }
        }

        /// <summary>
        /// True when the row shows the lane's current type, which is drawn checked.
        /// </summary>
        private bool IsRowChecked(Row row)
        {
            return (row == Row.active && _lane.State == LaneState.active)
                || (row == Row.inactive && _lane.State == LaneState.inactive)
                || (row == Row.excluded && _lane.State == LaneState.excluded);
        }

        /// <summary>
        /// A lane made in an empty area gets NEW_LANE_WIDTH feet around the clicked bin, kept
        /// inside the gap it was clicked in. A gap narrower than that is used whole.
        /// </summary>
        private void SizeNewLane()
        {
            double gapNear = _lane.NearRangeInFeet;
            double gapFar = _lane.FarRangeInFeet;
            if (gapFar - gapNear <= NEW_LANE_WIDTH)
            {
                return;
            }
            double near = Math.Max(gapNear, _binSelected - NEW_LANE_WIDTH / 2);
            double far = Math.Min(gapFar, near + NEW_LANE_WIDTH);
            near = far - NEW_LANE_WIDTH;
            _lane.NearRangeInFeet = near;
            _lane.FarRangeInFeet = far;
        }

        private void ApplyRow(Row row)
        {
            switch (row)
            {
                case Row.active:
                case Row.inactive:
                case Row.excluded:
                    if (_lane.State == LaneState.undefined && _originalState == LaneState.undefined)
                    {
                        SizeNewLane();
                    }
                    _lane.State = (row == Row.active) ? LaneState.active : (row == Row.inactive) ? LaneState.inactive : LaneState.excluded;
                    if (_lane.State != LaneState.excluded && _lane.Direction == LaneDirection.undefined)
                    {
                        _lane.Direction = LaneDirection.right;
                    }
                    break;
                case Row.remove:
                    _lane.State = LaneState.undefined;
                    break;
                case Row.direction:
                    if (_lane.Direction == LaneDirection.left)
                    {
                        _lane.Direction = LaneDirection.both;
                    }
                    else if (_lane.Direction == LaneDirection.both)
                    {
                        _lane.Direction = LaneDirection.right;
                    }
                    else
                    {
                        _lane.Direction = LaneDirection.left;
                    }
                    break;
                case Row.autoLanes:
                    _autoLanesHidden = !_autoLanesHidden;
                    break;
            }
            ResetStrings();
            if (PopupChanged != null)
            {
                PopupChanged(CurrentLane);
            }
        }

        private Rectangle RowRect(int index)
        {
            return BaseGlobals.MultiAdjust(5, ROW_TOP - 1 + index * ROW_STEP, 146, ROW_STEP, true, true, false);
        }

        private int GetRow(int x, int y)
        {
            for (int i = 0; i < _rows.Length; i++)
            {
                if (RowRect(i).Contains(x, y))
                {
                    return i;
                }
            }
            return -1;
        }

        #endregion

        #region Overridden Methods

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = Graphics.FromImage(_bitmap);
            Color hilite = Color.FromArgb(250, 247, 175);

            BaseGlobals.FillRectangle(g, Color.White, 0, 0, 156, 127, false);
            BaseGlobals.DrawLine(g, hilite, 5, 28, 150, 28, false);
            BaseGlobals.DrawLine(g, Color.DarkGray, 5, 29, 150, 29, false);
            BaseGlobals.DrawLine(g, Color.LightGray, 5, 30, 150, 30, false);
            BaseGlobals.DrawLine(g, hilite, 5, 31, 150, 31, false);

            for (int i = 0; i < _rows.Length; i++)
            {
                _rowLbl[i].BackColor = (i == _buttonPressed) ? hilite : Color.White;
                if (i == _buttonPressed)
                {
                    BaseGlobals.FillRectangle(g, hilite, 5, ROW_TOP - 1 + i * ROW_STEP, 146, ROW_STEP, false);
                }
                // The lane's current type gets a filled box, the other type rows an empty one.
                if (_rows[i] == Row.active || _rows[i] == Row.inactive || _rows[i] == Row.excluded)
                {
                    BaseGlobals.FillRectangle(g, Color.Black, 9, ROW_TOP + 2 + i * ROW_STEP, 10, 10, false);
                    BaseGlobals.FillRectangle(g, IsRowChecked(_rows[i]) ? Color.DarkBlue : Color.White, 10, ROW_TOP + 3 + i * ROW_STEP, 8, 8, false);
                }
            }

            _headerLbl.OnDraw(g, false);
            for (int i = 0; i < _rows.Length; i++)
            {
                _rowLbl[i].OnDraw(g, false);
            }
            g.Dispose();

            //Must be called last to flush drawing
            base.OnPaint(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            _buttonPressed = -1;
            if (e.Button == MouseButtons.Left)
            {
                _buttonPressed = GetRow(e.X, e.Y);
                if (_buttonPressed >= 0)
                {
                    Invalidate(RowRect(_buttonPressed));
                }
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // While a row is held, mouse moves are not passed to the base class.
            if (_buttonPressed < 0)
            {
                base.OnMouseMove(e);
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            int pressed = _buttonPressed;
            _buttonPressed = -1;
            if (pressed >= 0)
            {
                // The row acts only when the release lands in the row that was pressed.
                if (e.Button == MouseButtons.Left && GetRow(e.X, e.Y) == pressed)
                {
                    ApplyRow(_rows[pressed]);
                }
                Invalidate();
            }
        }

        #endregion
    }
}
