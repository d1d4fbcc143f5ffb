/*
 * Implements a small popup menu that lets the user pick which vehicle attribute to display: speed,
 * length or class as index 0, 1 or 2, or no choice as -1. It reports the result through the
 * VehModeSelected event. The constructor asks the device for the classification configuration,
 * greys out the class row when none is configured, and maps the passed character to a starting
 * index. A left press on a row starts tracking, moving over rows shifts _prevWhat and _newWhat,
 * and SelectWhat redraws the two affected rows directly on the window. Releasing commits _newWhat
 * to _curWhat, or clears the choice when the pressed row was already the committed one; OnPaint
 * redraws from _curWhat alone.
 */
using System.Drawing;
using System.Windows.Forms;

using LorvoRa;
using HDProtocol;
using WxCommunication;
using SSMHDLanguage;
namespace SSMHDJobs
{
  /// <summary>
  /// popup menu for selecting verification type: speed, length or class
  /// </summary>
  public class VerificationVehModeMenu : BaseDlgBox
  {
    /// <summary>
    /// Handlers receive the committed index: 0, 1 or 2 when a new row is chosen, or -1 when the
    /// user clicks the already selected row to clear it.
    /// </summary>
    public delegate void VehModeMenuEvent(object sender, int what);
    public event VehModeMenuEvent VehModeSelected;

    //  When user clicks on any menu choice, while the mouse is
    //   down their new selection is already highlighted !
    //   curWHAT     = original user's choice
    //   prevWHAT    = user's previous selection  (when user moves mouse)
    //   newWHAT     = user's new selection,  when user finally mouses-up
    //
    //   mouseDownWHAT = TRUE when they start with mouse down
    //                = FALSE when coming in "hot", i.e. they already selected something
    private int _curWhat;       // = _prevWHAT when exiting menu
    private int _prevWhat;
    private int _newWhat;
    private bool _mouseDownWhat;

    /// <summary>
    /// Fixed once in the constructor from the device reply; every hit-test and paint path checks it
    /// so that row 2 can be neither drawn as active nor selected when it is false.
    /// </summary>
    private bool _enableClass;

    private char _vehChar;
    private CALDAVIOBaseLabel _displayInfoLbl;
    private CALDAVIOBaseLabel _speedLbl;
    private CALDAVIOBaseLabel _lengthLbl;
    private CALDAVIOBaseLabel _classLbl;


    //************************************************************//
    public VerificationVehModeMenu( char vehChar)
    //************************************************************//
    {
      // The window size is scaled through MultiAdjust, but the label rectangles and highlight
      // shapes below use raw pixel coordinates.
      _vehChar = vehChar;

      this.Width = BaseGlobals.MultiAdjust(134);
      this.Height = BaseGlobals.MultiAdjust(86);

      // Must run before the character mapping below, because a class character only selects row 2
      // when classification is enabled.
      _enableClass = EnableClassLabel();

      _curWhat = _prevWhat = _newWhat = -1;
      // The character is compared with the first letter of each localized label name, in the order
      // speed, length, class, so the first match wins. Any other character leaves the menu with
      // nothing selected (-1).
      if (vehChar == SSMHDStrings.STR("Speed")[0])
      {
        _curWhat = _prevWhat = _newWhat = 0;
      }
      else if (vehChar == SSMHDStrings.STR("Length")[0])
      {
        _curWhat = _prevWhat = _newWhat = 1;
      }
      else if (vehChar == SSMHDStrings.STR("Class")[0])
      {
        if (_enableClass)
        {
          _curWhat = _prevWhat = _newWhat = 2;
        }
        else
        {
          // A class request with classification disabled falls back to speed rather than leaving
          // nothing selected.
          _curWhat = _prevWhat = _newWhat = 0;
        }
      }
      else
      {
        _curWhat = _prevWhat = _newWhat = -1;
      }

      // Dragging is turned off so that mouse movement with the button down is used for choosing
      // rows rather than moving the box.
      this.DragAbility = DragState.DRAG_NO;
      _mouseDownWhat = false;

      // Initialize Label shapes and strings
      Font lblFont = new Font("Tahoma", 8F, FontStyle.Bold);

      // The rows sit 16 pixels apart, at y = 28, 44 and 60. The highlight rectangles and check
      // marks in OnPaint, SelectWhat and DeselectWhat use these same offsets.
      _displayInfoLbl = new CALDAVIOBaseLabel(new Rectangle(10, 12, 106, 14));
      _displayInfoLbl.TextFont = lblFont;
      _displayInfoLbl.TextColor = Color.Black;
      _displayInfoLbl.Text = SSMHDStrings.STR("Display vehicle:");
      _displayInfoLbl.TextAlign = CALDAVIOBaseLabel.Alignment.ALIGN_LEFT;
      this.AddLabel(_displayInfoLbl);

      _speedLbl = new CALDAVIOBaseLabel(new Rectangle(49, 28, 70, 14));
      _speedLbl.TextFont = lblFont;
      _speedLbl.TextColor = Color.Black;
      _speedLbl.Text = SSMHDStrings.STR("speed");
      _speedLbl.TextAlign = CALDAVIOBaseLabel.Alignment.ALIGN_LEFT;
      this.AddLabel(_speedLbl);

      _lengthLbl = new CALDAVIOBaseLabel(new Rectangle(49, 44, 70, 14));
      _lengthLbl.TextFont = lblFont;
      _lengthLbl.TextColor = Color.Black;
      _lengthLbl.Text = SSMHDStrings.STR("length");
      _lengthLbl.TextAlign = CALDAVIOBaseLabel.Alignment.ALIGN_LEFT;
      this.AddLabel(_lengthLbl);

      _classLbl = new CALDAVIOBaseLabel(new Rectangle(49, 60, 70, 14));
      _classLbl.TextFont = lblFont;
      // The grey text is the only visual sign that the class row is disabled; the mouse handlers
      // enforce the same rule.
      _classLbl.TextColor = (_enableClass ? Color.Black : Color.Gray);
      _classLbl.Text = SSMHDStrings.STR("class");
      _classLbl.TextAlign = CALDAVIOBaseLabel.Alignment.ALIGN_LEFT;
      this.AddLabel(_classLbl);
    } // end of ctor() VerificationVehModeMenu


    /// <summary>
    /// Setting this changes only the stored index. It neither repaints nor raises VehModeSelected.
    /// </summary>
    public int CurrentWhat
    {
      get { return _curWhat; }
      set { _curWhat = value; }
    } // end of CurrentWhat


    //************************************************************//
    protected override void OnPaint( PaintEventArgs e )
    //************************************************************//
    {
      // Draws the header and all three rows in normal colours, then overlays the highlight for
      // _curWhat. A tracked but uncommitted _newWhat is not shown after a repaint.
      base.OnPaint(e);

      // create local brushes and fonts
      Font tmpFont = new Font("Tahoma", 8F, FontStyle.Bold);

      Color textColor = Color.Black;
      Color boxColor = Color.White;
      Color greenColor = Color.DarkBlue;

      _displayInfoLbl.OnDraw(e.Graphics);

      // Text colours are reset on every paint because the highlight branches and SelectWhat leave
      // the chosen label white. Without the reset, that label would stay white on the white
      // background after the selection changes.
      _speedLbl.TextColor = textColor;
      _speedLbl.OnDraw(e.Graphics);

      _lengthLbl.TextColor = textColor;
      _lengthLbl.OnDraw(e.Graphics);

      _classLbl.TextColor = (_enableClass ? textColor : Color.Gray);
      _classLbl.OnDraw(e.Graphics);
      
      // create drawing polygon
       Point[] polyPoints = new Point[6] { new Point(),new Point(),new Point(),new Point(),new Point(),new Point()};
      
      // -1 and any other value match the default case, so no row is highlighted.
      switch (_curWhat)
      {
        default:
          break;

        case 0:
          polyPoints = new Point[6] {
                new Point( 37, 33),
                new Point( 37, 36),
                new Point( 40, 39),
                new Point( 46, 33),
                new Point( 46, 30),
                new Point( 40, 36) };
        
          // Fills the marker area to the left of the label (x 34 to 49) and then the label's own
          // text rectangle. The label is redrawn in white on top, and the six-point white check
          // mark is drawn last so it sits above the fill.
          BaseGlobals.FillRectangle(e.Graphics, greenColor, 34, 28, 15, 14);
          BaseGlobals.FillRectangle(e.Graphics, greenColor, _speedLbl.TextRect);
          _speedLbl.TextColor = boxColor;
          _speedLbl.OnDraw(e.Graphics);
        
          BaseGlobals.FillPolygon(e.Graphics, boxColor, polyPoints);
          break;

        case 1:
          polyPoints = new Point[6] {
                new Point( 37, 49),
                new Point( 37, 52),
                new Point( 40, 55),
                new Point( 46, 49),
                new Point( 46, 46),
                new Point( 40, 52) };
        
          BaseGlobals.FillRectangle(e.Graphics, greenColor, 34, 44, 64, 14);
          BaseGlobals.FillRectangle(e.Graphics, greenColor, _lengthLbl.TextRect);
          _lengthLbl.TextColor = boxColor;
          _lengthLbl.OnDraw(e.Graphics);
        
          BaseGlobals.FillPolygon(e.Graphics, boxColor, polyPoints);
          break;

        case 2:
          polyPoints = new Point[6] {
                new Point( 37, 65),
                new Point( 37, 68),
                new Point( 40, 71),
                new Point( 46, 65),
                new Point( 46, 62),
                new Point( 40, 68) };

          BaseGlobals.FillRectangle(e.Graphics, greenColor, 34, 60, 64, 14);
          BaseGlobals.FillRectangle(e.Graphics, greenColor, _classLbl.TextRect);
          _classLbl.TextColor = boxColor;
          _classLbl.OnDraw(e.Graphics);

          BaseGlobals.FillPolygon(e.Graphics, boxColor, polyPoints);
          break;
      }

    } // end of OnPaint


    //************************************************************//
    protected override void OnMouseDown( MouseEventArgs e )
    //************************************************************//
    { 
      int idx;

      // Called before the menu logic, so the base handler's own press handling happens even when
      // the click misses every row.
      base.OnMouseDown(e);

      // note:  default action is to set "mouseDownOnHandle" to true
      if ( e.Button == MouseButtons.Left )
      {
        // Only y decides the row; a press anywhere across the width of a row's band counts.
        idx = GetMenuItem(e.X, e.Y );

        // if not clicking on menu choice, then kick out
        if ( idx < 0)
          return;

        // may not select if greyed out
        if (idx == 2 && !_enableClass)
          return;

        // if more to this than the user has not moved so far
        //  but they have chosen a different mode !
        _mouseDownWhat = true;
        // The previous item starts from the committed choice, so SelectWhat un-highlights the row
        // that OnPaint last drew as active.
        _prevWhat = _curWhat;
        _newWhat = idx;

        // Pressing the committed row draws nothing yet, but tracking stays on, so OnMouseUp can
        // treat the release as a request to clear the choice.
        if (_newWhat == _prevWhat)
          return;

        // A single press moves the visible highlight at once, before the button is released.
        SelectWhat(_prevWhat, _newWhat);
      } //if (e.Button == MouseButtons.Left)
    } // end of OnMouseDown()

    
    //************************************************************//
    protected override void OnMouseMove( MouseEventArgs e )
    //************************************************************//
    {
      int idx;

      // They moved the mouse while the button is down
      if (_mouseDownWhat)
      {
        // Off-row positions and the disabled class row are ignored, so the last valid row stays
        // highlighted while the pointer passes over gaps.
        idx = GetMenuItem(e.X, e.Y);

        // if not clicking any menu choice, kick out
        if (idx < 0)
          return;
        
        // may not select if grayed out
        if (! ((idx == 0 || idx == 1) || (idx == 2 && _enableClass)))
          return;

        if (_mouseDownWhat)
        {
          // _prevWhat follows the last highlighted row rather than the committed one, so each move
          // un-highlights exactly what the previous move drew.
          _prevWhat = _newWhat;
          _newWhat = idx;

          if (_newWhat == _prevWhat)
            return;

          SelectWhat(_prevWhat, _newWhat);
        }
      }
      else
      {
        // The base move handling runs only when no row tracking is active.
        base.OnMouseMove(e);
      }
    } // end of OnMouseMove()

    
    //************************************************************//
    protected override void OnMouseUp(MouseEventArgs e)
    //************************************************************//
    {

      // The base release handling runs first, then the tracking result is evaluated.
      base.OnMouseUp(e);

      // user did not move the vehicle,
      //   only pressed & released the button
      if (e.Button == MouseButtons.Left && _mouseDownWhat)
      {
        // The release point is not hit-tested here. Whatever row was last highlighted is
        // committed, even if the button is released outside the rows.
        if (_newWhat != _curWhat)
        {
          _curWhat = _newWhat;

          if (VehModeSelected != null)
          {
            VehModeSelected(this, _curWhat);
          }
        }
        else
        {
          // Reached when the tracked row equals the committed one, for example on a click on the
          // active row, or after moving away and back. Releasing off a valid row then keeps the
          // selection unchanged.
          _mouseDownWhat = false;
          int idx = GetMenuItem(e.X, e.Y);

          // if not clicking any menu choice, kick out
          if (idx < 0)
            return;
          // or can not do it
          if (idx == 2 && (! _enableClass))
            return;

          // Clearing to -1 makes OnPaint draw no highlight and makes the next press start from no
          // previous row.
          _prevWhat = -1;
          _curWhat = -1;

          // DeselectWhat clears the row held in _newWhat, which here still equals the formerly
          // committed index.
          DeselectWhat();

          if (VehModeSelected != null)
          {
            // The event fires with -1 to report that no display mode is now chosen.
            VehModeSelected(this, _curWhat);
          }
        }
      } // end of if()

      // Tracking always ends on release, whichever branch ran, so later moves go back to the base
      // handler.
      _mouseDownWhat = false;
    } // end of OnMouseUp()


    //************************************************************//
    private void DeselectWhat()
    //************************************************************//
    {
      // create local brushes and fonts
      Color textColor = Color.Black;
      Color boxColor = Color.White;

      // Draws straight onto the window outside OnPaint. The graphics object is disposed at the
      // end.
      Graphics gr = this.CreateGraphics();

      // A value of -1 matches no case and leaves the window unchanged.
      switch (_newWhat)
      {
        case 0:
          BaseGlobals.FillRectangle(gr, boxColor, 34, 28, 85, 14);
          _speedLbl.TextColor = textColor;
          _speedLbl.OnDraw(gr);
          break;

        case 1:
          BaseGlobals.FillRectangle(gr, boxColor, 34, 44, 85, 14);
          _lengthLbl.TextColor = textColor;
          _lengthLbl.OnDraw(gr);
          break;

        case 2:
          BaseGlobals.FillRectangle(gr, boxColor, 34, 60, 85, 14);
          _classLbl.TextColor = textColor;
          _classLbl.OnDraw(gr);
          break;
      } //switch
      
      gr.Dispose();
    } // end of DeselectWhat()

    
    //**************************************************************************************************//
    private int GetMenuItem( int x, int y )
    // given pos of X and Y in client area, returns menu choice 0-2  (or -1 if not found)
    //**************************************************************************************************//
    {
      // Row bands before scaling: 24 to 42 for speed, 44 to 58 for length, 60 to 74 for class. For
      // example, y = 50 unscaled returns 1, while y = 43 or 59 falls in a gap and returns -1.
      if (y >= BaseGlobals.MultiAdjust(24) && y <= BaseGlobals.MultiAdjust(24 + 18))
      {
        return 0;
      }
      else if ( y >= BaseGlobals.MultiAdjust(24 + 20) && y <= BaseGlobals.MultiAdjust(24 + 20 + 14)) 
      { 
        return 1; 
      }
      else if ( y >= BaseGlobals.MultiAdjust(24 + 36) && y <= BaseGlobals.MultiAdjust(24 + 36 + 14)) 
      { 
        return 2; 
      }
      else
      {
        return -1;
      }
        
    } // end of GetMenuItem()
    
    
    //**************************************************************************************************//
    private bool EnableClassLabel()
    //**************************************************************************************************//
    {
      // Runs a synchronous device request from the constructor, so opening the menu waits for this
      // exchange to finish.
      ClassificationConfigMsg classMsg = new ClassificationConfigMsg(HDMsg.AccessType.ACCESS_GET);
      classMsg.Communicate();
      // Class is enabled only when the reply is valid and at least one classification boundary is
      // configured. An invalid reply or zero boundaries disables it.
      if (classMsg.ValidResponse && classMsg.BoundaryCount > 0)
      {
        return true;
      }

      return false;
    } // end of EnableClassLabel()


    //************************************************************//
    private void SelectWhat(int prevItem, int newItem)
    //************************************************************//
    {
      // Equal indices mean no change, so nothing is drawn.
      if (prevItem == newItem)
        return;

      // create local brushes
      Color textColor = Color.Black;
      Color boxColor = Color.White;
      Color greenColor = Color.DarkBlue;

      // create updated shape for the new select
      Point[] polyPointsNew = new Point[6] { new Point(), new Point(), new Point(), new Point(), new Point(), new Point() };

      // As in DeselectWhat, drawing goes straight to the window. A later OnPaint redraws from
      // _curWhat and replaces this highlight until mouse-up commits it.
      Graphics gr = this.CreateGraphics();


      //Deselect Menu Item
      switch (prevItem)
      {
        // The previous row is wiped to white across its full 85-pixel width and its label redrawn
        // in black. A prevItem of -1 matches no case, so nothing is wiped.
        case 0:
          BaseGlobals.FillRectangle(gr, boxColor, 34, 28, 85, 14);
          _speedLbl.TextColor = textColor;
          _speedLbl.OnDraw(gr);
          break;
        case 1:
          BaseGlobals.FillRectangle(gr, boxColor, 34, 44, 85, 14);
          _lengthLbl.TextColor = textColor;
          _lengthLbl.OnDraw(gr);
          break;
        case 2:
          BaseGlobals.FillRectangle(gr, boxColor, 34, 60, 85, 14);
          _classLbl.TextColor = textColor;
          _classLbl.OnDraw(gr);
          break;
      } //switch(prevItem)
      
      //Select Menu Item
      switch (newItem)
      {
        // The new row gets the full-width dark fill, white label text, and the white check mark,
        // matching the offsets OnPaint uses for the same index.
        case 0:
          polyPointsNew = new Point[6] { new Point( 37, 33),
                                        new Point( 37, 36),
                                        new Point( 40, 39),
                                        new Point( 46, 33),
                                        new Point( 46, 30),
                                        new Point( 40, 36) };

          BaseGlobals.FillRectangle(gr, greenColor, 34, 28, 85, 14);
          _speedLbl.TextColor = boxColor;
          _speedLbl.OnDraw(gr);
          BaseGlobals.FillPolygon(gr, boxColor, polyPointsNew);
          break;

        case 1:
          polyPointsNew = new Point[6] { new Point( 37, 49),
                                        new Point( 37, 52),
                                        new Point( 40, 55),
                                        new Point( 46, 49),
                                        new Point( 46, 46),
                                        new Point( 40, 52) };

          BaseGlobals.FillRectangle(gr, greenColor, 34, 44, 85, 14);
          _lengthLbl.TextColor = boxColor;
          _lengthLbl.OnDraw(gr);
          BaseGlobals.FillPolygon(gr, boxColor, polyPointsNew);
          break;

        case 2:
          polyPointsNew = new Point[6] { new Point( 37, 65),
                                        new Point( 37, 67),
                                        new Point( 40, 71),
                                        new Point( 46, 65),
                                        new Point( 46, 62),
                                        new Point( 40, 68) };

          BaseGlobals.FillRectangle(gr, greenColor, 34, 60, 85, 14);
          _classLbl.TextColor = boxColor;
          _classLbl.OnDraw(gr);
          BaseGlobals.FillPolygon(gr, boxColor, polyPointsNew);
          break;
      } //switch(newItem)
      
      // Disposing here frees the graphics object created at the start of this call.
      gr.Dispose();
    } // end of SelectWhat()
  } // end of class VerificationVehModeMenu
} // end of namespace
