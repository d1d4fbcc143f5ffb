/*
 * Draws a small two-group selection menu and turns left-button presses, drags and releases into a
 * committed choice reported through VehModeSelected. The upper group picks where vehicles are
 * displayed by (0 range, 1 lane). The lower group picks what to show (2 speed, 3 length, 4 class,
 * 5 alignment, or -1 for none). The constructor seeds both groups from its arguments, and OnPaint
 * draws the committed state. During a press, SelectWhere or SelectWhat repaint only the affected
 * rows straight onto the control, and a release commits the last highlighted row of the pressed
 * group or clears the what group.
 */
#region ***********  Using  **********
using System.Drawing;
using System.Windows.Forms;
using LorvoRa;
using SSMHDLanguage;



#endregion

namespace SSMHDJobs
{
  /// <summary>
  /// Row geometry is fixed. Each row is 14 high and starts 16 below the previous one in its group,
  /// at y=28 and 44 for where and at 82, 98, 114 and 130 for what. The highlight spans x=34 to 119,
  /// which is the label's right edge (49 + 70). The drawing code, the GetMenuItem bands and the
  /// dialog height must therefore change together.
  /// </summary>
  public class VehModeMenu : BaseDlgBox
  {
    /// <summary>
    /// Committed what row: 2 to 5, or -1 when nothing is shown. _prevWhat and _newWhat hold the
    /// previously and currently highlighted rows while a press is in progress.
    /// </summary>
    private int _curWhat = -1;
    private int _prevWhat = -1;
    private int _newWhat = -1;

    /// <summary>
    /// Committed where row; mouse input only ever sets 0 or 1, so this group cannot be cleared by
    /// the user.
    /// </summary>
    private int _curWhere = 0;
    private int _prevWhere = 0;
    private int _newWhere = 0;

    /// <summary>
    /// Records which group the current press started in. OnMouseMove follows drags only within that
    /// group, and both flags are cleared on release.
    /// </summary>
    private bool _mouseDownWhere = false;
    private bool _mouseDownWhat = false;

    /// <summary>
    /// When false, the class row is drawn gray and row 4 is ignored by every mouse handler.
    /// </summary>
    private bool _enableClass = false;

    private CALDAVIOBaseLabel _displayDistanceLbl;
    private CALDAVIOBaseLabel _displayInfoLbl;
    private CALDAVIOBaseLabel _rangeLbl;
    private CALDAVIOBaseLabel _laneLbl;
    private CALDAVIOBaseLabel _speedLbl;
    private CALDAVIOBaseLabel _lengthLbl;
    private CALDAVIOBaseLabel _classLbl;
    private CALDAVIOBaseLabel _alignmentLbl;

    /// <summary>
    /// Handlers receive the committed where and what values; what is -1 after a deselect.
    /// </summary>
    public delegate void VehModeMenuEvent(object sender, int where, int what);
    public event VehModeMenuEvent VehModeSelected;

    #region OnInits
    /// <summary>
    /// vehChar is compared with the first character of each localized option name in the order
    /// speed, length, class, alignment, so if two names share a first letter the earlier one wins.
    /// Any other character leaves nothing selected. A class request while class is disabled falls
    /// back to speed (2), and inLanes selects lane (1) instead of range (0).
    /// </summary>
    public VehModeMenu(bool inLanes, char vehChar, bool enableClass)
    {
      Width = BaseGlobals.MultiAdjust(146, true, true);
      // The extra 16 of height (156 against 140) makes room for the alignment row at y=130 to 144.
      Height = BaseGlobals.MultiAdjust(LaneSetupJobConstants.DEBUG_ALIGNMENT ? 156 : 140, true, true);

      _enableClass = enableClass;

      _curWhat = _prevWhat = _newWhat = -1;
      if (vehChar == SSMHDStrings.STR("Speed")[0])
      {
        _curWhat = _prevWhat = _newWhat = 2;
      }
      else if (vehChar == SSMHDStrings.STR("Length")[0])
      {
        _curWhat = _prevWhat = _newWhat = 3;
      }
      else if (vehChar == SSMHDStrings.STR("Class")[0])
      {
        if (_enableClass)
        {
          _curWhat = _prevWhat = _newWhat = 4;
        }
        else
        {
          _curWhat = _prevWhat = _newWhat = 2;
        }
      }
      else if (LaneSetupJobConstants.DEBUG_ALIGNMENT && vehChar == SSMHDStrings.STR("Alignment")[0])
      {
        _curWhat = _prevWhat = _newWhat = 5;
      }
      else
      {
        _curWhat = _prevWhat = _newWhat = -1;
      }
      DragAbility = DragState.None;

      _curWhere = _prevWhere = _newWhere = 0;
      if (inLanes)
      {
        _curWhere = _prevWhere = _newWhere = 1;
      }

      _mouseDownWhere = false;
      _mouseDownWhat = false;

      // One font instance is shared by every label.
      Font tahoma8Bold = new System.Drawing.Font("Tahoma", 8, FontStyle.Bold);

      _displayDistanceLbl = new CALDAVIOBaseLabel(new Rectangle(10, 12, 120, 14));
      _displayDistanceLbl.TextFont = tahoma8Bold;
      _displayDistanceLbl.TextColor = Color.Black;
      _displayDistanceLbl.Text = SSMHDStrings.STR("Display vehicles by:");
      _displayDistanceLbl.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleLeft;
      AddLabel(_displayDistanceLbl);

      _rangeLbl = new CALDAVIOBaseLabel(new Rectangle(49, 28, 70, 14));
      _rangeLbl.TextFont = tahoma8Bold;
      _rangeLbl.TextColor = Color.Black;
      _rangeLbl.Text = SSMHDStrings.STR("range");
      _rangeLbl.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleLeft;
      AddLabel(_rangeLbl);

      _laneLbl = new CALDAVIOBaseLabel(new Rectangle(49, 44, 70, 14));
      _laneLbl.TextFont = tahoma8Bold;
      _laneLbl.TextColor = Color.Black;
      _laneLbl.Text = SSMHDStrings.STR("lane");
      _laneLbl.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleLeft;
      AddLabel(_laneLbl);


      _displayInfoLbl = new CALDAVIOBaseLabel(new Rectangle(10, 66, 120, 14));
      _displayInfoLbl.TextFont = tahoma8Bold;
      _displayInfoLbl.TextColor = Color.Black;
      _displayInfoLbl.Text = SSMHDStrings.STR("Display vehicle:");
      _displayInfoLbl.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleLeft;
      AddLabel(_displayInfoLbl);

      _speedLbl = new CALDAVIOBaseLabel(new Rectangle(49, 82, 70, 14));
      _speedLbl.TextFont = tahoma8Bold;
      _speedLbl.TextColor = Color.Black;
      _speedLbl.Text = SSMHDStrings.STR("speed");
      _speedLbl.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleLeft;
      AddLabel(_speedLbl);

      _lengthLbl = new CALDAVIOBaseLabel(new Rectangle(49, 98, 70, 14));
      _lengthLbl.TextFont = tahoma8Bold;
      _lengthLbl.TextColor = Color.Black;
      _lengthLbl.Text = SSMHDStrings.STR("length");
      _lengthLbl.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleLeft;
      AddLabel(_lengthLbl);

      _classLbl = new CALDAVIOBaseLabel(new Rectangle(49, 114, 70, 14));
      _classLbl.TextFont = tahoma8Bold;
      // This gray is applied again on every paint, because OnPaint resets each label's color
      // before drawing.
      _classLbl.TextColor = _enableClass ? Color.Black : Color.Gray;
      _classLbl.Text = SSMHDStrings.STR("class");
      _classLbl.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleLeft;
      AddLabel(_classLbl);

      // _alignmentLbl stays null unless DEBUG_ALIGNMENT is set, which is why every later use of it
      // is guarded by the same flag.
      if (LaneSetupJobConstants.DEBUG_ALIGNMENT)
      {
        _alignmentLbl = new CALDAVIOBaseLabel(new Rectangle(49, 130, 70, 14));
        _alignmentLbl.TextFont = tahoma8Bold;
        _alignmentLbl.TextColor = Color.Black;
        _alignmentLbl.Text = SSMHDStrings.STR("alignment");
        _alignmentLbl.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleLeft;
        AddLabel(_alignmentLbl);
      }

    }

    #endregion
    #region Properties
    /// <summary>
    /// Setting this changes only the committed value. No row is repainted at once, the drag fields
    /// are left as they are and VehModeSelected is not raised; the value shows on the next OnPaint.
    /// </summary>
    public int CurrentWhat
    {
      get
      {
        return _curWhat;
      }
      set
      {
        _curWhat = value;
      }
    }

    public int CurrentWhere
    {
      get
      {
        return _curWhere;
      }
      set
      {
        _curWhere = value;
      }
    }
    #endregion
    #region Protected Methods
    /// <summary>
    /// Left empty so the background is painted only inside OnPaint, immediately before the rows are
    /// drawn over it.
    /// </summary>
    protected override void OnPaintBackground(PaintEventArgs e)
    {
      //do nothing;
    }

    /// <summary>
    /// Redraws everything from _curWhere and _curWhat. Each label's color is reset first because
    /// SelectWhere and SelectWhat leave a highlighted label white. The selected row is then covered
    /// by a dark blue box, made of the 15-wide arrow area at x=34 plus the label's own rectangle,
    /// and the label and a white six-point arrow are drawn on top.
    /// </summary>
    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaintBackground(e);
      base.OnPaint(e);

      Color blackBrush = Color.Black;
      Color whiteBrush = Color.White;
      Color blueBrush = Color.DarkBlue;

      _displayDistanceLbl.OnDraw(e.Graphics, false);

      _rangeLbl.TextColor = blackBrush;
      _rangeLbl.OnDraw(e.Graphics, false);

      _laneLbl.TextColor = blackBrush;
      _laneLbl.OnDraw(e.Graphics, false);

      _displayInfoLbl.OnDraw(e.Graphics, false);

      _speedLbl.TextColor = blackBrush;
      _speedLbl.OnDraw(e.Graphics,false);

      _lengthLbl.TextColor = blackBrush;
      _lengthLbl.OnDraw(e.Graphics, false);

      _classLbl.TextColor = _enableClass ? blackBrush : Color.Gray;
      _classLbl.OnDraw(e.Graphics, false);

      if (LaneSetupJobConstants.DEBUG_ALIGNMENT)
      {
        _alignmentLbl.TextColor = blackBrush;
        _alignmentLbl.OnDraw(e.Graphics, false);
      }

      Point[] arrow;
      // Values other than 0 and 1, which the CurrentWhere setter can store, draw no where
      // highlight.
      switch (_curWhere)
      {
        case 0:
          arrow = new Point[]{new Point(37,33),
                              new Point(37,36),
                              new Point(40,39),  
                              new Point(46,33),
                              new Point(46,30),
                              new Point(40,36)};
          BaseGlobals.FillRectangle(e.Graphics, blueBrush, 34, 28, 15, 14, false);
          BaseGlobals.FillRectangle(e.Graphics, blueBrush, _rangeLbl.TextRect, false); 
          _rangeLbl.TextColor = whiteBrush;
          _rangeLbl.OnDraw(e.Graphics, false);

          BaseGlobals.FillPolygon(e.Graphics, whiteBrush, arrow, false);
          break;
        case 1:
          arrow = new Point[]{new Point(37,49),
                              new Point(37,52),
                              new Point(40,55),  
                              new Point(46,49),
                              new Point(46,46),
                              new Point(40,52)};
          BaseGlobals.FillRectangle(e.Graphics, blueBrush, 34, 44, 15, 14, false);
          BaseGlobals.FillRectangle(e.Graphics, blueBrush, _laneLbl.TextRect, false);
          _laneLbl.TextColor = whiteBrush;
          _laneLbl.OnDraw(e.Graphics, false);
          BaseGlobals.FillPolygon(e.Graphics, whiteBrush, arrow, false);
          break;
      }

      // -1 and any unknown value draw no highlight; case 5 draws nothing unless the alignment row
      // exists.
      switch (_curWhat)
      {
        case 2:
          arrow = new Point[]{new Point(37,87),
                              new Point(37,90),
                              new Point(40,93),  
                              new Point(46,87),
                              new Point(46,84),
                              new Point(40,90)};
          BaseGlobals.FillRectangle(e.Graphics, blueBrush, 34, 82, 15, 14, false);
          BaseGlobals.FillRectangle(e.Graphics, blueBrush, _speedLbl.TextRect, false);
          _speedLbl.TextColor = whiteBrush;
          _speedLbl.OnDraw(e.Graphics, false);
          BaseGlobals.FillPolygon(e.Graphics, whiteBrush, arrow, false);
          break;
        case 3:
          arrow = new Point[]{new Point(37,103),
                              new Point(37,106),
                              new Point(40,109),  
                              new Point(46,103),
                              new Point(46,100),
                              new Point(40,106)};
          BaseGlobals.FillRectangle(e.Graphics, blueBrush, 34, 98, 15, 14, false);
          BaseGlobals.FillRectangle(e.Graphics, blueBrush, _lengthLbl.TextRect, false);
          _lengthLbl.TextColor = whiteBrush;
          _lengthLbl.OnDraw(e.Graphics, false);
          BaseGlobals.FillPolygon(e.Graphics, whiteBrush, arrow, false);
          break;
        case 4:
          arrow = new Point[]{new Point(37,119),
                              new Point(37,122),
                              new Point(40,125),  
                              new Point(46,119),
                              new Point(46,116),
                              new Point(40,122)};
          BaseGlobals.FillRectangle(e.Graphics, blueBrush, 34, 114, 15, 14, false);
          BaseGlobals.FillRectangle(e.Graphics, blueBrush, _classLbl.TextRect, false);
          _classLbl.TextColor = whiteBrush;
          _classLbl.OnDraw(e.Graphics, false);
          BaseGlobals.FillPolygon(e.Graphics, whiteBrush, arrow, false);
          break;
        case 5:
          if (LaneSetupJobConstants.DEBUG_ALIGNMENT)
          {
            arrow = new Point[]{new Point(37,135),
                              new Point(37,138),
                              new Point(40,141),  
                              new Point(46,135),
                              new Point(46,132),
                              new Point(40,138)};
            BaseGlobals.FillRectangle(e.Graphics, blueBrush, 34, 130, 15, 14, false);
            BaseGlobals.FillRectangle(e.Graphics, blueBrush, _alignmentLbl.TextRect, false);
            _alignmentLbl.TextColor = whiteBrush;
            _alignmentLbl.OnDraw(e.Graphics, false);
            BaseGlobals.FillPolygon(e.Graphics, whiteBrush, arrow, false);
          }
          break;
      }


    }

    /// <summary>
    /// Only left-button presses on a row start a selection. The pressed group is remembered and its
    /// new row is highlighted at once, but the committed fields wait for OnMouseUp. Presses on the
    /// disabled class row, on gaps between rows or outside every band are ignored.
    /// </summary>
    protected override void OnMouseDown(MouseEventArgs e)
    {
      
      base.OnMouseDown(e);
      if (e.Button == MouseButtons.Left)
      {
        int item = GetMenuItem(e.X, e.Y);
        if (item < 0)
        {
          return;
        }
        if (item == 0 || item == 1)
        {
          _mouseDownWhere = true;
          // Seeding _prevWhere from the committed value makes SelectWhere erase the row currently
          // shown.
          _prevWhere = _curWhere;
          _newWhere = item;

          if (_newWhere != _prevWhere)
          {
            SelectWhere(_prevWhere, _newWhere);
          }

        }
        else if (item == 2 || item == 3 || (item == 4 && _enableClass) || item == 5)
        {
          _mouseDownWhat = true;
          _prevWhat = _curWhat;
          _newWhat = item;

          if (_newWhat != _prevWhat)
          {
            SelectWhat(_prevWhat, _newWhat);
          }
        }
      }
    }

    /// <summary>
    /// While a press is active, moving over another row of the same group moves the highlight
    /// there. For example, press on speed (2) and drag to length (3): _prevWhat becomes 2, _newWhat
    /// becomes 3 and SelectWhat repaints both rows. Rows of the other group and gaps are ignored,
    /// and base handling runs only when no press is active.
    /// </summary>
    protected override void OnMouseMove(MouseEventArgs e)
    {
      if (_mouseDownWhere || _mouseDownWhat)
      {
        int item = GetMenuItem(e.X, e.Y);
        if (item < 0)
        {
          return;
        }

        if (item == 0 || item == 1)
        {
          if (_mouseDownWhere)
          {
            // _prevWhere takes the last highlighted row, not the committed one, so the row just
            // left is the one that gets erased.
            _prevWhere = _newWhere;
            _newWhere = item;

            if (_newWhere != _prevWhere)
            {
              SelectWhere(_prevWhere, _newWhere);
            }
          }
        }
        else if (item == 2 || item == 3 || (item == 4 && _enableClass) || item == 5)
        {
          if (_mouseDownWhat)
          {

            _prevWhat = _newWhat;
            _newWhat = item;

            if (_newWhat != _prevWhat)
            {
              SelectWhat(_prevWhat, _newWhat);
            }
          }
        }
      }
      else
      {
        base.OnMouseMove(e);
      }
    }

    /// <summary>
    /// The commit uses the last highlighted row of the pressed group even if the button is released
    /// outside every row. It then raises VehModeSelected with both current values.
    /// </summary>
    protected override void OnMouseUp(MouseEventArgs e)
    {
      base.OnMouseUp(e);
      if (e.Button == MouseButtons.Left)
      {
        if (_mouseDownWhere || _mouseDownWhat)
        {
          // The test looks at both groups, so a pending value left over from an earlier press also
          // leads here. For example, a deselect leaves _newWhat at the old row while _curWhat is
          // -1. Only the pressed group's value is then copied and the event is still raised.
          if (_newWhat != _curWhat || _newWhere != _curWhere)
          {
            if (_mouseDownWhere)
            {
              _curWhere = _newWhere;

            }
            else if (_mouseDownWhat)
            {
              _curWhat = _newWhat;
            }

            if (VehModeSelected != null)
            {
              VehModeSelected(this, _curWhere, _curWhat);
            }
          }
          else //picking the already selected item deselects it
          {
            // Here the release position, not the pressed row, decides the outcome; releasing over
            // a where row does nothing more.
            int item = GetMenuItem(e.X, e.Y);
            if (item < 0)
            {
              _mouseDownWhere = false;
              _mouseDownWhat = false;
              return;
            }
            else if (item == 2 || item == 3 || (item == 4 && _enableClass) || item == 5)
            {
              if (_mouseDownWhat)
              {
                // _curWhat is cleared before DeselectWhat is called, so DeselectWhat reads
                // _newWhat, still the previously selected row, to know which row to erase.
                _prevWhat = -1;
                _curWhat = -1;

                DeselectWhat();

                if (VehModeSelected != null)
                {
                  VehModeSelected(this, _curWhere, _curWhat);
                }
              }
            }
          }
        }
      }
      // Cleared on every release; the early return above clears them itself before returning.
      _mouseDownWhere = false;
      _mouseDownWhat = false;
    }

    #endregion

    #region Private Methods
    /// <summary>
    /// Maps a position to a row using only y, compared against band edges passed through
    /// BaseGlobals.MultiAdjust; x is ignored. The range band starts at 24, above its drawn row at
    /// 28, and gaps such as 43 or 59 to 81 return -1. For example, if MultiAdjust leaves values
    /// unchanged, y=100 falls in 98 to 112 and returns 3. Row 4 is returned even when class is
    /// disabled, so callers filter it out.
    /// </summary>
    private int GetMenuItem(int x, int y)
    {
      if (y >= BaseGlobals.MultiAdjust(24, true, true) && y <= BaseGlobals.MultiAdjust(42, true, true)) { return 0; }
      if (y >= BaseGlobals.MultiAdjust(44, true, true) && y <= BaseGlobals.MultiAdjust(58, true, true)) { return 1; }
      if (y >= BaseGlobals.MultiAdjust(82, true, true) && y <= BaseGlobals.MultiAdjust(96, true, true)) { return 2; }
      if (y >= BaseGlobals.MultiAdjust(98, true, true) && y <= BaseGlobals.MultiAdjust(112, true, true)) { return 3; }
      if (y >= BaseGlobals.MultiAdjust(114, true, true) && y <= BaseGlobals.MultiAdjust(128, true, true)) { return 4; }
      if (LaneSetupJobConstants.DEBUG_ALIGNMENT && y >= BaseGlobals.MultiAdjust(130, true, true) && y <= BaseGlobals.MultiAdjust(144, true, true)) { return 5; }

      return -1;
    }

    /// <summary>
    /// Repaints just two rows straight onto the control through CreateGraphics, outside the paint
    /// cycle. prevItem's row is filled white with a black label, then newItem's full 85-wide row is
    /// filled dark blue with a white label and arrow. A prevItem of -1 matches no case, so nothing
    /// is erased. A full OnPaint redraws from the committed fields instead, so it drops any
    /// highlight not yet committed.
    /// </summary>
    private void SelectWhat(int prevItem, int newItem)
    {
      if (prevItem == newItem)
      {
        return;
      }

      Color blackBrush = Color.Black;
      Color whiteBrush = Color.White;
      Color blueBrush = Color.DarkBlue;

      Point[] arrow;
      Graphics g = CreateGraphics();
      switch (prevItem)
      {
        case 2:
          BaseGlobals.FillRectangle(g, whiteBrush, 34, 82, 85, 14, false);
          _speedLbl.TextColor = blackBrush;
          _speedLbl.OnDraw(g, false);
          break;
        case 3:
          BaseGlobals.FillRectangle(g, whiteBrush, 34, 98, 85, 14, false);
          _lengthLbl.TextColor = blackBrush;
          _lengthLbl.OnDraw(g, false);
          break;
        case 4:
          BaseGlobals.FillRectangle(g, whiteBrush, 34, 114, 85, 14, false);
          _classLbl.TextColor = blackBrush;
          _classLbl.OnDraw(g, false);
          break;
        case 5:
          if (LaneSetupJobConstants.DEBUG_ALIGNMENT)
          {
            BaseGlobals.FillRectangle(g, whiteBrush, 34, 130, 85, 14, false);
            _alignmentLbl.TextColor = blackBrush;
            _alignmentLbl.OnDraw(g, false);
          }
          break;
      }

      switch (newItem)
      {
        case 2:
          arrow = new Point[]{new Point(37,87),
                              new Point(37,90),
                              new Point(40,93),  
                              new Point(46,87),
                              new Point(46,84),
                              new Point(40,90)};
          BaseGlobals.FillRectangle(g, blueBrush, 34, 82, 85, 14, false);
          _speedLbl.TextColor = whiteBrush;
          _speedLbl.OnDraw(g, false);
          BaseGlobals.FillPolygon(g, whiteBrush, arrow, false);
          break;
        case 3:
          arrow = new Point[]{new Point(37,103),
                              new Point(37,106),
                              new Point(40,109),  
                              new Point(46,103),
                              new Point(46,100),
                              new Point(40,106)};
          BaseGlobals.FillRectangle(g, blueBrush, 34, 98, 85, 14, false);
          _lengthLbl.TextColor = whiteBrush;
          _lengthLbl.OnDraw(g, false);
          BaseGlobals.FillPolygon(g, whiteBrush, arrow, false);
          break;
        case 4:
          arrow = new Point[]{new Point(37,119),
                              new Point(37,122),
                              new Point(40,125),  
                              new Point(46,119),
                              new Point(46,116),
                              new Point(40,122)};
          BaseGlobals.FillRectangle(g, blueBrush, 34, 114, 85, 14, false);
          _classLbl.TextColor = whiteBrush;
          _classLbl.OnDraw(g, false);
          BaseGlobals.FillPolygon(g, whiteBrush, arrow, false);
          break;
        case 5:
          if (LaneSetupJobConstants.DEBUG_ALIGNMENT)
          {
            arrow = new Point[]{new Point(37,135),
                              new Point(37,138),
                              new Point(40,141),  
                              new Point(46,135),
                              new Point(46,132),
                              new Point(40,138)};
            BaseGlobals.FillRectangle(g, blueBrush, 34, 130, 85, 14, false);
            _alignmentLbl.TextColor = whiteBrush;
            _alignmentLbl.OnDraw(g, false);
            BaseGlobals.FillPolygon(g, whiteBrush, arrow, false);
          }
          break;
      }
      g.Dispose();
    }

    /// <summary>
    /// Erases the row in _newWhat rather than _curWhat, because OnMouseUp has already set _curWhat
    /// to -1 when this runs; values outside 2 to 5 draw nothing.
    /// </summary>
    private void DeselectWhat()
    {
      Color blackBrush = Color.Black;
      Color whiteBrush = Color.White;


      Graphics g = CreateGraphics();
      switch (_newWhat)
      {
        case 2:
          BaseGlobals.FillRectangle(g, whiteBrush, 34, 82, 85, 14, false);
          _speedLbl.TextColor = blackBrush;
          _speedLbl.OnDraw(g, false);
          break;
        case 3:
          BaseGlobals.FillRectangle(g, whiteBrush, 34, 98, 85, 14, false);
          _lengthLbl.TextColor = blackBrush;
          _lengthLbl.OnDraw(g, false);
          break;
        case 4:
          BaseGlobals.FillRectangle(g, whiteBrush, 34, 114, 85, 14, false);
          _classLbl.TextColor = blackBrush;
          _classLbl.OnDraw(g, false);
          break;
        case 5:
          if (LaneSetupJobConstants.DEBUG_ALIGNMENT)
          {
            BaseGlobals.FillRectangle(g, whiteBrush, 34, 130, 85, 14, false);
            _alignmentLbl.TextColor = blackBrush;
            _alignmentLbl.OnDraw(g, false);
          }
          break;
      }
      g.Dispose();
    }

    /// <summary>
    /// Does the same two-step repaint as SelectWhat for the where group, with 0 as the range row at
    /// y=28 and 1 as the lane row at y=44. Other values draw nothing.
    /// </summary>
    private void SelectWhere(int prevItem, int newItem)
    {
      if (prevItem == newItem)
      {
        return;
      }

      Color blackBrush = Color.Black;
      Color whiteBrush = Color.White;
      Color blueBrush = Color.DarkBlue;

      Point[] arrow;
      Graphics g = CreateGraphics();
      switch (prevItem)
      {
        case 0:
          BaseGlobals.FillRectangle(g, whiteBrush, 34, 28, 85, 14, false);
          _rangeLbl.TextColor = blackBrush;
          _rangeLbl.OnDraw(g, false);
          break;
        case 1:
          BaseGlobals.FillRectangle(g, whiteBrush, 34, 44, 85, 14, false);
          _laneLbl.TextColor = blackBrush;
          _laneLbl.OnDraw(g, false);
          break;
      }

      switch (newItem)
      {
        case 0:
          arrow = new Point[]{new Point(37,33),
                              new Point(37,36),
                              new Point(40,39),  
                              new Point(46,33),
                              new Point(46,30),
                              new Point(40,36)};
          BaseGlobals.FillRectangle(g, blueBrush, 34, 28, 85, 14, false);
          _rangeLbl.TextColor = whiteBrush;
          _rangeLbl.OnDraw(g, false);
          BaseGlobals.FillPolygon(g, whiteBrush, arrow, false);
          break;
        case 1:
          arrow = new Point[]{new Point(37,49),
                              new Point(37,52),
                              new Point(40,55),  
                              new Point(46,49),
                              new Point(46,46),
                              new Point(40,52)};
          BaseGlobals.FillRectangle(g, blueBrush, 34, 44, 85, 14, false);
          _laneLbl.TextColor = whiteBrush;
          _laneLbl.OnDraw(g, false);
          BaseGlobals.FillPolygon(g, whiteBrush, arrow, false);
          break;
      }
      g.Dispose();
    }
    #endregion
  }
}
