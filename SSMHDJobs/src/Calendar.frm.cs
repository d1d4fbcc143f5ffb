/*
 * Shows a date-picker popup: a header with month and year labels and two jump buttons, above a
 * grid of 42 day cells, and it reports a picked day through DateClicked. The constructor orders
 * and normalizes the allowed range, clamps the selection into it, lays out fixed hit rectangles,
 * fills the cell dates and loads the arrow icons. Mouse handling is a press/release pair:
 * OnMouseDown records the pressed target and repaints it sunken. OnMouseUp acts only if the
 * release lands on that same target, then changes _selection, refills _dates and invalidates the
 * affected areas. Painting goes into the inherited _bitmap and only the clip area is copied to the
 * screen. The popup closes on a day pick that has a listener, or when it loses focus.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Windows.Forms;
using System.Globalization;
using System.Reflection;
using System.Resources;
using  SSMHDLanguage;

  
using LorvoRa;

namespace SSMHDJobs
{
    /// <summary>
    /// Summary description for Calendar.
    /// </summary>
     public class CALDAVIOCalendarPopup : BaseDlgBox
    {
          #region Declarations
        /// <summary>
        /// Handler signature for DateClicked; the picked date arrives split into year, month and
        /// day rather than as a DateTime.
        /// </summary>
        public delegate void CalendarDateClick(object sender, int year, int month, int day);

        /// <summary>
        /// Raised from OnMouseUp when a release lands on the pressed day cell of the shown month;
        /// the popup closes right after. With no handler attached, the click only moves the
        /// selection and the popup stays open.
        /// </summary>
        public event CalendarDateClick DateClicked;

        /// <summary>
        /// _minDate and _maxDate bound every selectable day; the constructor strips their time and
        /// swaps them if they arrive in reverse order.
        /// </summary>
        DateTime _minDate;
        
        DateTime _maxDate;
        
        /// <summary>
        /// Currently selected day, with its time stripped so equality tests against cell dates
        /// match whole days. Each path that changes it keeps it between _minDate and _maxDate, and
        /// its month and year decide which month the grid shows.
        /// </summary>
        DateTime _selection;
        
        /// <summary>
        /// Dates of the 42 grid cells (six weeks of seven days, Sunday first), index-aligned with
        /// _dayRects; filled by PopulateDates.
        /// </summary>
        ArrayList _dates;
        
        /// <summary>
        /// Fonts are created in the constructor and disposed in Dispose.
        /// </summary>
        Font _yearFont;
        
        Font _monthFont;
        
        Font _weekFont;
        
        Font _dayFont;
        
        /// <summary>
        /// The heading band and day names use the active caption color, in-range cells of the shown
        /// month get the _gridColor fill, out-of-range cells get _unselectableColor, and the
        /// selected day gets the highlight color.
        /// </summary>
        Color  _headingColor;   
        Color _gridColor;     
        Color _weekDaysColor; 
        Color _boldDateColor; 
        Color _dimDateColor;  // color of dates belonging to prev and next months  
        Color _selDateTextColor; 
        Color _selColor;         
        Color _unselectableColor;
        
        /// <summary>
        /// Hit and drawing rectangles, set once by DefineHitRectangles; HitTest tests the four
        /// header buttons before the grid.
        /// </summary>
        Rectangle _oldestRect;
        
        Rectangle _newestRect;
        
        Rectangle _monthRect;
        
        Rectangle _yearRect;
        
        Rectangle _gridRect;
        
        /// <summary>
        /// _weekDayRects holds the seven day-name cells; _dayRects holds the 42 day cells in
        /// row-major order, so index = row * 7 + column.
        /// </summary>
        Rectangle [] _weekDayRects;
        
        Rectangle [] _dayRects;
        
        /// <summary>
        /// Month names and abbreviated day names, taken from the current culture at construction.
        /// </summary>
        DateTimeFormatInfo _dtFormatInfo;

        /// <summary>
        /// _dayHit is the cell found by the last HitTest, or -1 when there is none. _downDayHit and
        /// _upDayHit keep the pressed and released cells of the current click, -1 when there is
        /// none, and DrawDays uses them to draw a pressed cell sunken.
        /// </summary>
        int _dayHit;     
        int _downDayHit; 
        int _upDayHit;   
        /// <summary>
        /// Target of the current press, or missed when no press is active; the Draw methods render
        /// the matching button sunken while it is set.
        /// </summary>
        HitEnum _mouseDownHit;  
        /// <summary>
        /// One pixel passed through the scaling helper; pressed text and icons shift by it so they
        /// look pushed in.
        /// </summary>
        int _adjust1;

        /// <summary>
        /// Targets HitTest can report; missed means none.
        /// </summary>
        enum HitEnum : int {missed = 0, oldest, month, year, newest, grid};

        Icon _oldestIcon;
        
        Icon _newestIcon;

        /// <summary>
        /// Drawing tools built once in the constructor and reused by every paint.
        /// </summary>
        Pen _blackPen;
        
        Brush _whiteBrush;
        
        Brush _boldDateBrush;
        
        Pen _grayPen;
        
        Pen _lightGrayPen;

        /// <summary>
        /// Centers text both ways in its rectangle; all text drawing here uses it.
        /// </summary>
        StringFormat _format;

        /// <summary>
        /// Cell index of the selection before a click changed it, or -1; used to repaint the old
        /// cell.
        /// </summary>
        int _prevSelIndex;

          #endregion Declarations


          #region Constructor/Destructor

        /// <summary>
        /// Normalizes the range and the selection, then prepares the layout, cell dates, icons and
        /// culture names. A selection outside the range is pulled to the nearer bound, so a
        /// selection after max starts on max.
        /// </summary>
        public CALDAVIOCalendarPopup(DateTime min, DateTime max, DateTime selection)
	    {
            // need the _minDate and _maxDate have a zero time. Otherwise will mess up
            // validating against them.

            min = new DateTime(min.Year, min.Month, min.Day);
            max = new DateTime(max.Year, max.Month, max.Day);
            
            // Reversed bounds are swapped instead of rejected.
            if(min > max)
            {
                _minDate = max;
                _maxDate = min;
            }
            else
            {
                _minDate = min;
                _maxDate = max;
            }
            
            // The selection is stripped the same way so that clamping and the cell equality test
            // in DrawDays compare whole days.
            _selection = new DateTime(selection.Year, selection.Month, selection.Day);
            if(_selection < _minDate)
                _selection = _minDate;
            if(_selection > _maxDate)
                _selection = _maxDate;

            // Forty-two placeholders make the list indexable; PopulateDates overwrites every slot
            // before the first paint.
            _dates = new ArrayList(42);
            
            for(int i = 0; i < 42; i++)
            {
                _dates.Add(new DateTime(1999, 1, 1)); // initializes with some date
            }
            
            // change font when font scaling is available
            _yearFont = BaseGlobals.MultiAdjust("Tahoma",8d, FontStyle.Bold, true, true);
            _monthFont = BaseGlobals.MultiAdjust("Tahoma",8d, FontStyle.Bold, true, true);
            _weekFont = BaseGlobals.MultiAdjust("Tahoma",8d, FontStyle.Regular, true, true);
            _dayFont = BaseGlobals.MultiAdjust("Tahoma",8d, FontStyle.Bold, true, true);
            
            // Dialog setup on the base: no dragging, a close button, and a scaled size of 200 by
            // 163 units.
            Title = SSMHDStrings.STR("Lane Adjustment");
            DragAbility = DragState.NONE;
            UseCloseBtn = true;
            Width = BaseGlobals.MultiAdjust(200,true, true);
            Height = BaseGlobals.MultiAdjust(163, true, true);
            _mouseDownHit = HitEnum.missed;

            _headingColor = SystemColors.ActiveCaption;
            _gridColor = Color.FromArgb(250, 247, 175);
            _weekDaysColor = SystemColors.ActiveCaption;
            _boldDateColor = SystemColors.WindowText;
            _dimDateColor = SystemColors.GrayText;
            _selDateTextColor = SystemColors.HighlightText;

            _unselectableColor = Color.FromArgb(175, 175, 175);

            _selColor = SystemColors.Highlight;

            _boldDateBrush = new SolidBrush(_boldDateColor);
            _whiteBrush = new SolidBrush(Color.White);
            _blackPen = new Pen(Color.Black);
            _grayPen = new Pen(Color.Gray);
            _lightGrayPen = new Pen(Color.LightGray);

            _format = new StringFormat();
            _format.Alignment = StringAlignment.Center;
            _format.LineAlignment = StringAlignment.Center;

            // -1 marks no pressed or released cell, so the first paint draws no sunken day.
            _downDayHit = -1;
            _upDayHit = -1;
            _dayHit = -1;
            // The layout, the dates and the icons must all exist before the first paint, because
            // the Draw methods read _dayRects, the icons and _selection's cells.
            DefineHitRectangles();
            PopulateDates();
            GetIcons();
            _dtFormatInfo = CultureInfo.CurrentCulture.DateTimeFormat;
          }

          /// <summary>
          /// Base disposal runs first; the fonts and icons this class created are released only
          /// when disposing from code.
          /// </summary>
          protected override void Dispose( bool disposing )
          {
              base.Dispose (disposing);
              if (disposing)
              {
                  _yearFont.Dispose();
                  _monthFont.Dispose();
                  _weekFont.Dispose();
                  _dayFont.Dispose();
                  _oldestIcon.Dispose();
                  _newestIcon.Dispose();
              }
          }

          #endregion Constructor/Destructor


          #region Properties

        /// <summary>
        /// Both bounds are date-only and ordered, whatever order the constructor received them in.
        /// </summary>
        public DateTime MinDate
        {
            get {return _minDate;}
        }

        public DateTime MaxDate
        {
            get {return _maxDate;}
        }

        /// <summary>
        /// Current selection; the month, year and jump buttons may have moved it without any day
        /// being clicked.
        /// </summary>
        public DateTime DateSelected
        {
            get {return _selection;}
        }

          #endregion Properties


          #region Private Methods

          

        /// <summary>
        /// Lays out all hit areas in unscaled units and passes each through
        /// BaseGlobals.MultiAdjust. The header buttons sit at y 16 and are 16 high: the oldest
        /// arrow at x 25 (11 wide), month at 44 (66), year at 112 (44) and newest at 164 (11).
        /// </summary>
        private void DefineHitRectangles()
        {
            // these rectangles will not scale properly in the future due to the
            // positions overlapping

            _oldestRect = BaseGlobals.MultiAdjust(25,16,11,16,true, true,false);
            _monthRect = BaseGlobals.MultiAdjust(44,16,66,16,true,true,false);
            _yearRect =  BaseGlobals.MultiAdjust(112,16,44,16,true,true,false);
            _newestRect =  BaseGlobals.MultiAdjust(164,16,11,16,true,true,false);
            _weekDayRects = new Rectangle[7];
            _adjust1 = BaseGlobals.MultiAdjust(1,true, true);
            // Columns are 26 wide from x 9 and the seventh is 25, so seven columns span 181, the
            // width of _gridRect. Example: column 3 starts at 9 + 78 = 87.
            int xpos = 0;
            int ypos = 38;
            int width = 0;
              
            for(int i = 0; i < 7; i++)
            {
                xpos = 9 + (i * 26);
                width = 26;
                if(i == 6) 
                    width = 25;
                _weekDayRects[i] = BaseGlobals.MultiAdjust(xpos, ypos, width, 15, true, true, false);
            }

            // Grid box at x 9, y 53, 181 wide and 96 high, which is six rows of 16.
            _gridRect = BaseGlobals.MultiAdjust(9,53,(7*26)-1,96,true, true, false);

            _dayRects = new Rectangle[42];
            xpos = 0;
            ypos = 0;
            int index = 0;
            // Rows are outer and columns inner, so the index runs row-major: row 2, column 4 is
            // index 18, at x 113 and y 85.
            for(int i = 0; i < 6; i++)
            {
                ypos = 53 + (i * 16);
                for(int j = 0; j < 7; j ++)
                {
                    xpos = 9 + (j * 26);
                    width = 26;
                    if(j == 6) 
                        width = 25;
                    _dayRects[index++] = BaseGlobals.MultiAdjust(xpos, ypos, width, 16, true, true, false);   
                }
            }
                        
        }
        /// <summary>
        /// Classifies a mouse point; the first match wins, in the order oldest, month, year,
        /// newest, grid. As a side effect _dayHit holds the cell index for grid hits and -1
        /// otherwise, and callers read it right after.
        /// </summary>
        private HitEnum HitTest(MouseEventArgs e)
        {
            Point p = new Point(e.X, e.Y);
            _dayHit = -1;
            if(_oldestRect.Contains(p))
                return HitEnum.oldest;
            if(_monthRect.Contains(p))
                return HitEnum.month;
            if(_yearRect.Contains(p))
                return HitEnum.year;
            if(_newestRect.Contains(p))
                return HitEnum.newest;

            if(_gridRect.Contains(p))
            {
                // Linear scan of the 42 cells that stops at the first cell containing the point.
                for(int i = 0; i < _dayRects.Length; i++)
                {
                    if(_dayRects[i].Contains(p))
                    {
                        _dayHit = i;
                        break;
                    }
                }
                return HitEnum.grid;
            }
            return HitEnum.missed;
        }
        /// <summary>
        /// Fills _dates for the month of _selection: leading cells take the last days of the
        /// previous month, then come the month's own days, then following days until all 42 cells
        /// are filled. Columns start on Sunday because DayOfWeek counts Sunday as 0.
        /// </summary>
        private void PopulateDates()
        {
            int month = _selection.Month;
            int year = _selection.Year;
            // prevM is 12 only when month is 1, so only January reaches back into the previous
            // year.
            int prevM = month - 1;
            if(prevM == 0)
                prevM = 12;
            int prevY = year;
            if(prevM == 12)
                prevY = year - 1;
            int days = DateTime.DaysInMonth(year, month);
            int prevDays = DateTime.DaysInMonth(prevY, prevM);
            DateTime dt = new DateTime(year, month, 1);
            // Number of leading cells: for a month that starts on a Wednesday, day is 3.
            int day = (int) dt.DayOfWeek;
            int dayCount = 1;
            int index = 0;
            while(index < day)
            {
                // Counts up to the last day of the previous month. Example: with day 3 after a
                // 30-day month, cells 0 to 2 get 28, 29 and 30.
                dayCount = prevDays - day + index + 1;
                _dates[index++] = new DateTime(prevY, prevM, dayCount);
            }
            // now other (next month dates) 
            dayCount = 1;
            // After the last day, dayCount restarts at 1 in the next month, and December rolls
            // into January of the next year. At most 14 trailing days are needed, for a 28-day
            // month that starts on a Sunday.
            while(index < 42)
            {
                _dates[index++] = new DateTime(year, month, dayCount);
                dayCount++;
                if(dayCount > days)
                {
                    dayCount = 1;
                    month++;
                    if(month > 12)
                    {
                        month = 1;
                        year++;
                    }
                }
            }
        }
        

        
        /// <summary>
        /// Raises the <see cref="Control.MouseDown"/> event.
        /// </summary>
        /// <param name="e">A <see cref="MouseEventArgs"/> that contains the event data.</param>
        protected override void OnMouseDown(MouseEventArgs e) 
        {
            // Starts a click: it clears the released cell, records the pressed target and cell,
            // and repaints only that target so it draws sunken.
            _upDayHit = -1;
            _mouseDownHit = HitTest(e);
            _downDayHit = _dayHit;
            switch(_mouseDownHit)
            {
                // A press on a cell outside the range is cancelled as if it missed, so the
                // matching release does nothing and no sunken cell appears.
                case HitEnum.grid:
                    DateTime dt = (DateTime)_dates[_dayHit];
                    if(dt >= _minDate && dt <= _maxDate)
                        Invalidate(_dayRects[_downDayHit]);
                    else
                    {
                        _downDayHit = -1;
                        _mouseDownHit = HitEnum.missed;
                    }
                    break;
                case HitEnum.month:
                    // Button areas are enlarged by one pixel so their right and bottom shadow
                    // lines, drawn at Right and Bottom, are repainted too.
                    Invalidate(new Rectangle(_monthRect.X, _monthRect.Y, _monthRect.Width + 1, _monthRect.Height +1));
                    break;
                case HitEnum.year:
                    Invalidate(new Rectangle(_yearRect.X, _yearRect.Y, _yearRect.Width + 1, _yearRect.Height +1));
                    break;
                case HitEnum.oldest:
                    Invalidate(new Rectangle(_oldestRect.X, _oldestRect.Y, _oldestRect.Width + 1, _oldestRect.Height +1));
                    break;
                case HitEnum.newest:
                    Invalidate(new Rectangle(_newestRect.X, _newestRect.Y, _newestRect.Width + 1, _newestRect.Height +1));
                    break;
            }
            base.OnMouseDown (e);
        }
        /// <summary>
        /// While a press is active the base handler is skipped; moves with no press pass on to the
        /// base.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e) 
        {
            if(_mouseDownHit != HitEnum.missed)
                return; // not processing up/drag moves for now.

            base.OnMouseMove (e);
        }
        /// <summary>
        /// Completes a click. If the release lands on another target than the press, or on a
        /// different day cell, the pressed target is only repainted raised and nothing else
        /// changes. Otherwise the released target acts: a day is selected, the month and year
        /// buttons step the shown month or year, and the arrows jump to the ends of the range.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            
            HitEnum upHit = HitTest(e);
            _upDayHit = _dayHit;

            _prevSelIndex = -1;
            
            int newMonth;
            int newDaysInMonth;
            int newDay, month, year;
            
            // Selection before the click; the month, year and arrow handling compare against it.
            DateTime dtSel = _selection;
            
            if(upHit != _mouseDownHit || 
                (upHit == _mouseDownHit && upHit == HitEnum.grid && _upDayHit != _downDayHit))
            {
                // moused up on a different hit and
                // moused over a different hit for grid
                // the _mouseDownHit  = HitEnum.missed
                
                switch(_mouseDownHit)
                {
                    case HitEnum.grid:
                        int i = _downDayHit;
                        // Cleared so the coming repaint draws the cell raised.
                        _downDayHit = -1;
                        Invalidate(_dayRects[i]);
                        break;
                    case HitEnum.month:
                        Invalidate(new Rectangle(_monthRect.X, _monthRect.Y, _monthRect.Width + 1, _monthRect.Height +1));
                        break;
                    case HitEnum.year:
                        Invalidate(new Rectangle(_yearRect.X, _yearRect.Y, _yearRect.Width + 1, _yearRect.Height +1));
                        break;
                    case HitEnum.oldest:
                        Invalidate(new Rectangle(_oldestRect.X, _oldestRect.Y, _oldestRect.Width + 1, _oldestRect.Height +1));
                        break;
                    case HitEnum.newest:
                        Invalidate(new Rectangle(_newestRect.X, _newestRect.Y, _newestRect.Width + 1, _newestRect.Height +1));
                        break;
                }
                // Ends the press so the repainted button draws raised.
                _mouseDownHit = HitEnum.missed;
                base.OnMouseUp (e);
                return;
            }
            // Cleared before acting so that every repaint triggered below draws the buttons
            // raised.
            _mouseDownHit = HitEnum.missed;
            switch(upHit)
            {
                case HitEnum.grid:
                    // Remembers the old selection's cell, then takes the released cell's date,
                    // which OnMouseDown already checked is in range.
                    if(_downDayHit == _upDayHit)
                    {
                        _prevSelIndex = GetDateIndex(_selection);
                        _selection = (DateTime)_dates[_upDayHit];
                    }
                    if(_prevSelIndex >= 0)
                        Invalidate(_dayRects[_prevSelIndex]);
                    // _dates[_prevSelIndex] is the old selected date, so this asks whether the
                    // click picked a dim day of a neighboring month. If so, the grid is refilled
                    // for that month and fully repainted, and the popup stays open.
                    if(_selection.Month != ((DateTime)_dates[_prevSelIndex]).Month)
                    {
                        PopulateDates();
                        _downDayHit = -1;
                        Invalidate();
                    }
                    else
                    {
                        // A day of the shown month was picked: its cell is repainted, and if a
                        // listener is attached the date is reported and the popup closes.
                        Invalidate(_dayRects[_downDayHit]);
                        
                        // run the event handler, and close
                        if(DateClicked != null)
                        {
                            DateClicked(this, _selection.Year, _selection.Month, _selection.Day);
                            Close();
                        }
                    }
                    break;
                // Month button: steps to the next month of the same year, and the year never
                // changes here. It wraps to January past December, or past the max month when
                // showing the max year. Example: day 31 stepping into a 30-day month becomes 30,
                // and the result is then clamped into the range.
                case HitEnum.month:
                    newDay = dtSel.Day;
                    newMonth = dtSel.Month;
                    year = dtSel.Year;
                    newMonth++; 
                    if(newMonth > _maxDate.Month && year == _maxDate.Year)
                        newMonth = 1; // startover
                    if(newMonth > 12)
                        newMonth = 1;
                    newDaysInMonth = DateTime.DaysInMonth(year, newMonth);
                    if(newDay > newDaysInMonth) // not a valid day
                        newDay = newDaysInMonth;
                    _selection = new DateTime(year, newMonth, newDay);
                    // Clamping matters when wrapping to January lands before _minDate, or when the
                    // step passes _maxDate's day.
                    if(_selection > _maxDate) 
                        _selection = _maxDate;
                    if(_selection < _minDate)
                        _selection = _minDate;
                    // Refills the cells for the new month and repaints only the header labels and
                    // the grid.
                    PopulateDates();
                    Invalidate(new Rectangle(_monthRect.X, _monthRect.Y, _monthRect.Width + 1, _monthRect.Height +1));
                    Invalidate(new Rectangle(_yearRect.X, _yearRect.Y, _yearRect.Width + 1, _yearRect.Height +1));

                    Invalidate(_gridRect);
                    break;
                // Year button: steps the year and wraps back to the min year after the max year.
                // Example: day 29 of February stepping into a non-leap year becomes 28, and the
                // result is then clamped into the range.
                case HitEnum.year:
                    newDay = dtSel.Day;
                    newMonth = dtSel.Month;
                    year = dtSel.Year;
                    year++; 
                    
                    if(year > _maxDate.Year)
                        year = _minDate.Year;
                    newDaysInMonth = DateTime.DaysInMonth(year, newMonth);
                    if(newDay > newDaysInMonth) // not a valid day
                        newDay = newDaysInMonth;
                    
                    _selection = new DateTime(year, newMonth, newDay);
                    if(_selection > _maxDate) 
                        _selection = _maxDate;
                    if(_selection < _minDate)
                        _selection = _minDate;
                   PopulateDates();
                    Invalidate(new Rectangle(_monthRect.X, _monthRect.Y, _monthRect.Width + 1, _monthRect.Height +1));
                    Invalidate(new Rectangle(_yearRect.X, _yearRect.Y, _yearRect.Width + 1, _yearRect.Height +1));

                    Invalidate(_gridRect);
                    break;
                // Oldest arrow: jumps to _minDate unless the selection is already there. A change
                // of month or year refills and repaints everything, with Update painting at once;
                // otherwise only the old and new cells are repainted.
                case HitEnum.oldest:
                    if(_selection.Date != _minDate.Date)
                    {
                        _prevSelIndex = GetDateIndex(_selection);
                        _selection = _minDate;
                        if(dtSel.Month != _selection.Month || dtSel.Year != _selection.Year)
                        {
                            PopulateDates();
                            Invalidate();
                            Update();
                        }
                        else
                        {
                            if(_prevSelIndex >= 0)
                                Invalidate(_dayRects[_prevSelIndex]);
                            Invalidate(_dayRects[GetDateIndex(_minDate)]);
                        }
                        
                    }
                    // The button is repainted in every case so it returns to its raised look.
                    Invalidate(new Rectangle(_oldestRect.X, _oldestRect.Y, _oldestRect.Width + 1, _oldestRect.Height +1));
                    break;
                // Newest arrow: mirrors the oldest case, jumping to _maxDate.
                case HitEnum.newest:
                    if(_selection.Date != _maxDate.Date)
                    {
                        _prevSelIndex = GetDateIndex(_selection);
                        _selection = _maxDate;
                        if(dtSel.Month != _selection.Month || dtSel.Year != _selection.Year)
                        {
                            PopulateDates();
                            Invalidate();
                            Update();
                        }
                        else
                        {
                            if(_prevSelIndex >= 0)
                                Invalidate(_dayRects[_prevSelIndex]);
                            Invalidate(_dayRects[GetDateIndex(_maxDate)]);
                        }
                        
                    }
                    Invalidate(new Rectangle(_newestRect.X, _newestRect.Y, _newestRect.Width + 1, _newestRect.Height +1));
                    break;
            }
            // Both cell markers end at -1 so later repaints show no pressed or released cell.
            _upDayHit = -1;
            _downDayHit = -1;
            base.OnMouseUp (e);
        }
        /// <summary>
        /// Returns the cell showing dt's day, or -1 if that day is not among the current 42 cells.
        /// The cells hold consecutive days, so at most one matches, and the time of day is ignored.
        /// </summary>
        private int GetDateIndex(DateTime dt)
        {
            int index = -1;
            for(int i = 0; i < _dates.Count; i++)
            {
                if(dt.Date == ((DateTime)_dates[i]).Date)
                {
                    index = i;
                    break;
                }
            }
            return index;
        }
        /// <summary>
        /// Raises the <see cref="Control.Paint"/> event.
        /// </summary>
        /// <param name="e">A <see cref="PaintEventArgs"/> that contains the event data.</param>
        /// <remarks>If this is overridden by a derived class, be sure you call the SSMs _bitmap
        /// drawing function
        /// </remarks>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // The background goes into the shared _bitmap, not onto the screen; OnPaint copies the
            // bitmap out later.
            Graphics g = Graphics.FromImage(_bitmap);
            PaintEventArgs pe = new PaintEventArgs(g, e.ClipRectangle);
            base.OnPaintBackground(pe);

            // Heading band behind the header buttons: x 9, y 9, 182 wide and 29 high, ending at y
            // 38 where the day names start.
            BaseGlobals.FillRectangle(g, _headingColor, 9, 9, 7*26, 29, false);
        }
        /// <summary>
        /// Raises the <see cref="Control.Paint"/> event.
        /// </summary>
        /// <param name="e">A <see cref="PaintEventArgs"/> that contains the event data.</param>
        /// <remarks>If this is overridden by a derived class, be sure you call the SSMs _bitmap
        /// drawing function
        /// </remarks>
        protected override void OnPaint(PaintEventArgs e)
        {

            // Everything draws into _bitmap first, and then only the clip rectangle is copied to
            // the screen.
            Graphics g = Graphics.FromImage(_bitmap);
            PaintEventArgs pe = new PaintEventArgs(g, e.ClipRectangle);     
                  

            base.OnPaint(pe);  // allow for a frame, a hdr statement, and close 

            
            
            // Runs after the base paint so the calendar parts draw over it.
            DrawMonthName(ref g);
            DrawYear(ref g);
            DrawDayNames(ref g);
            DrawDays(ref g);
            DrawOldestIcon(ref g);
            DrawNewestIcon(ref g);
            // Black separator just above the first grid row.
            g.DrawLine(_blackPen, _gridRect.Left, _gridRect.Top - 1 , _gridRect.Right, _gridRect.Top - 1);

            // Copies the clip area from the bitmap to the same position on screen.
            e.Graphics.DrawImage(_bitmap, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle, GraphicsUnit.Pixel);
        }
        /// <summary>
        /// Losing focus closes the popup without raising DateClicked.
        /// </summary>
        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus (e);
            Close();
        }
        /// <summary>
        /// Draws the month label sunken, with the text shifted in, while the month button is
        /// pressed; otherwise it draws a white box with black bottom and right shadow lines.
        /// </summary>
        private void DrawMonthName(ref Graphics g)
        {
            // MonthNames is zero-based, hence Month - 1.
            string name = _dtFormatInfo.MonthNames[_selection.Month - 1];
            
            if(_mouseDownHit == HitEnum.month)
            {
                DrawSunkenRect(ref g, _monthRect, Color.White);
                // Inset by 2 to clear the sunken border, plus _adjust1 so the text shifts down and
                // right.
                Rectangle rect = new Rectangle(_monthRect.X + 2, _monthRect.Y + 2, 
                    _monthRect.Width - 3 + _adjust1, _monthRect.Height - 3 + _adjust1);
                g.DrawString(name, _monthFont, _boldDateBrush, rect, _format);
            }
            else
            {
                Rectangle r = _monthRect;
                g.FillRectangle(_whiteBrush, _monthRect);
                // The shadow lines run along Bottom and Right, one pixel outside the filled
                // rectangle.
                g.DrawLines( _blackPen, new Point[] {
                                                        new Point(r.Left + 1, r.Bottom),
                                                        new Point(r.Right,  r.Bottom),
                                                        new Point(r.Right, r.Top + 1)
                                                    }); 


                g.DrawString(name, _monthFont, _boldDateBrush, _monthRect, _format);
            }
            
        }
        /// <summary>
        /// Same pressed and raised rendering as DrawMonthName, with the selection's year as the
        /// text.
        /// </summary>
        private void DrawYear(ref Graphics g)
        {
            if(_mouseDownHit == HitEnum.year)
            {
                DrawSunkenRect(ref g, _yearRect, Color.White);
                Rectangle rect = new Rectangle(_yearRect.X + 2, _yearRect.Y + 2, 
                    _yearRect.Width - 3 + _adjust1, _yearRect.Height - 3 + _adjust1);
                g.DrawString(_selection.Year.ToString(), _yearFont, _boldDateBrush, rect, _format);
                
            }
            else
            {
                
                Rectangle r = _yearRect;
                g.FillRectangle(_whiteBrush, _yearRect);
                g.DrawLines(    _blackPen, new Point[] {
                                                        new Point(r.Left + 1, r.Bottom),
                                                        new Point(r.Right,  r.Bottom),
                                                        new Point(r.Right, r.Top + 1)
                                                    }); 
                g.DrawString(_selection.Year.ToString(), _yearFont, _boldDateBrush, _yearRect, _format);
            }
        }
        private void DrawOldestIcon(ref Graphics g)
        {
            // Centers the icon in its button; while pressed the button draws sunken and the icon
            // shifts by _adjust1.
            int x = _oldestRect.X + (_oldestRect.Width - _oldestIcon.Width)/2;
            int y = _oldestRect.Y + (_oldestRect.Height - _oldestIcon.Height)/2;
            if(_mouseDownHit == HitEnum.oldest)
            {
                DrawSunkenRect(ref g, _oldestRect, Color.White);
                g.DrawIcon(_oldestIcon, x + _adjust1, y + _adjust1);
            }
            else
            {
                Rectangle r = _oldestRect;
                g.FillRectangle(_whiteBrush, _oldestRect);
                g.DrawLines(_blackPen, new Point[] {
                                                        new Point(r.Left + 1, r.Bottom),
                                                        new Point(r.Right,  r.Bottom),
                                                        new Point(r.Right, r.Top + 1)                                                  
                                                        
                });
                g.DrawIcon(_oldestIcon, x, y);
            }
        }
        /// <summary>
        /// Same as DrawOldestIcon, for the newest button.
        /// </summary>
        private void DrawNewestIcon(ref Graphics g)
        {
            int x = _newestRect.X + (_newestRect.Width - _newestIcon.Width)/2;
            int y = _newestRect.Y + (_newestRect.Height - _newestIcon.Height)/2;
            if(_mouseDownHit == HitEnum.newest)
            {
                DrawSunkenRect(ref g, _newestRect, Color.White);
                g.DrawIcon(_newestIcon, x + _adjust1, y + _adjust1);
            }
            else
            {
                Rectangle r = _newestRect;
                g.FillRectangle(_whiteBrush, _newestRect);
                g.DrawLines(_blackPen, new Point[] {
                                                        new Point(r.Left + 1, r.Bottom),
                                                        new Point(r.Right,  r.Bottom),
                                                        new Point(r.Right, r.Top + 1)                                                  
                                                        
                    
                });
                g.DrawIcon(_newestIcon, x, y);
            }
        }
        /// <summary>
        /// Paints the 42 cells by recomputing the same date sequence as PopulateDates instead of
        /// reading _dates, so the two must stay in step. Out-of-range days get the unselectable
        /// fill, days of the shown month the _gridColor fill and the selected day the highlight
        /// color, and the pressed cell draws sunken.
        /// </summary>
        private void DrawDays(ref Graphics g)
        {
            int month = _selection.Month;
            int year = _selection.Year;
            int prevM = month - 1;
            if(prevM == 0)
                prevM = 12;
            int prevY = year;
            if(prevM == 12)
                prevY = year - 1;
            int days = DateTime.DaysInMonth(year, month);
            int prevDays = DateTime.DaysInMonth(prevY, prevM);
            DateTime dt = new DateTime(year, month, 1);
            int day = (int)dt.DayOfWeek;
            int dayCount = 1;
            int index = 0;
            Color foreColor = _weekDaysColor;
            DateTime dtDate;
            SolidBrush foreBrush = new SolidBrush(foreColor);
            Pen pen = new Pen(Color.White);
            // Leading days of the previous month: light text on gray when out of range, sunken
            // when pressed, and otherwise a white fill with _weekDaysColor text.
            while(index < day)
            {
                dayCount = prevDays - day + index + 1;
                dtDate = new DateTime(prevY, prevM, dayCount);
                if(dtDate < _minDate || dtDate > _maxDate)
                {
                    g.FillRectangle(new SolidBrush(_unselectableColor),_dayRects[index]);
                    foreBrush.Color = Color.FromArgb(220, 220, 220);
                    
                    g.DrawString(dayCount.ToString(), _dayFont, foreBrush, _dayRects[index++], _format);
                    
                }
                else if(_downDayHit == index)
                {
                    DrawSunkenDay(ref g, _dayRects[index++], dayCount, _dayFont, _format, foreColor, Color.White);
                }
                else 
                {
                    g.FillRectangle(new SolidBrush(Color.White),_dayRects[index]);
                    foreBrush.Color = foreColor;
                    g.DrawString(dayCount.ToString(), _dayFont, foreBrush, _dayRects[index++], _format);
                }
            }
            dayCount = 1;
            // foreColor carries across iterations: each in-range cell of the shown month resets it
            // to bold, out-of-range cells set a gray, and the month rollover below switches it to
            // _weekDaysColor for the trailing days.
            foreColor = _boldDateColor;
            while(index < 42)
            {
                dtDate = new DateTime(year, month, dayCount);
                if(dtDate < _minDate || dtDate > _maxDate)
                {
                    foreBrush.Color =  _unselectableColor;
                    g.FillRectangle(foreBrush, _dayRects[index]);
                    
                    foreColor = SystemColors.GrayText;
                    // Out-of-range days whose month number is above the selection's get a lighter
                    // gray.
                    if(dtDate.Month > _selection.Month)
                        foreColor = Color.FromArgb(220, 220, 220);
                    
                }
                else if(dtDate.Month == _selection.Month && dtDate.Year == _selection.Year)
                {
                    foreBrush.Color = _gridColor;
                    pen.Color = Color.White;
                    g.FillRectangle(foreBrush, _dayRects[index]);
                    g.DrawRectangle(pen, _dayRects[index]);
                    foreColor = _boldDateColor;
                }

                // Exact equality works because neither side has a time part. A released cell gets
                // a flat highlight and a pressed one a sunken look; otherwise the selection gets
                // the highlight fill with a black inner shadow.
                if(dtDate == _selection)
                {
                    if(_upDayHit == index)
                    {
                        foreBrush.Color = _selColor;
                        g.FillRectangle(foreBrush, _dayRects[index]);
                        g.DrawString(dayCount.ToString(), _dayFont, 
                            new SolidBrush(SystemColors.HighlightText), _dayRects[index++], _format);
                    }
                    else if(_downDayHit == index)
                    {
                        DrawSunkenDay(ref g, _dayRects[index++], dayCount, _dayFont, _format, foreColor, Color.White);
                    }
                    else // this is the currently selected day, and no hit over it
                    {
                        Rectangle r = _dayRects[index];
                        foreBrush.Color = _selColor;
                        g.FillRectangle(foreBrush, _dayRects[index]);
                        pen.Color = Color.Black;
                        g.DrawLines( pen, new Point[] {
                                                        new Point(r.Left + 1, r.Bottom - 1),
                                                        new Point(r.Right - 1,  r.Bottom - 1),
                                                        new Point(r.Right - 1, r.Top + 1)
                                                      });
                        g.DrawString(dayCount.ToString(), _dayFont, 
                            new SolidBrush(SystemColors.HighlightText), _dayRects[index++], _format);
                    }
                }
                else if(_downDayHit == index)
                {
                    DrawSunkenDay(ref g, _dayRects[index++], dayCount, _dayFont, _format, foreColor, Color.White);
                }
                else // just draw the day no mark or hit bg
                {
                    foreBrush.Color = foreColor;
                    g.DrawString(dayCount.ToString(), _dayFont, foreBrush, _dayRects[index++], _format);
                }
                
                dayCount++;
                // Rollover to the next month, the same as in PopulateDates.
                if(dayCount > days)
                {
                    dayCount = 1;
                    month++;
                    if(month > 12)
                    {
                        month = 1;
                        year++;
                    }
                    foreColor = _weekDaysColor; // day of next month after   
                }
            }
            foreBrush.Dispose();
            pen.Dispose();
        }
        
        /// <summary>
        /// Writes the culture's abbreviated day names, which start on Sunday like the grid columns;
        /// the loop stops at the shorter of the two arrays.
        /// </summary>
        private void DrawDayNames(ref Graphics g)
        {
            string[] names = _dtFormatInfo.AbbreviatedDayNames;
            Brush brush = new SolidBrush(_headingColor);
            for(int i = 0; i < _weekDayRects.Length && i < names.Length; i++)
            {
                g.DrawString(names[i], _weekFont, brush, _weekDayRects[i], _format);
            }    
            brush.Dispose();
        }
       
        
        /// <summary>
        /// Loads the two arrow icons from manifest resources of this assembly; the Icon constructor
        /// picks the image closest to the requested size.
        /// </summary>
        private void GetIcons()
        {
            Assembly thisExe;
            thisExe = System.Reflection.Assembly.GetExecutingAssembly();
            System.IO.Stream _stream;
            int iconSize;
            
            _stream = thisExe.GetManifestResourceStream("SSMHDJobs.DataJob.Graphics.oldest.ico");
            // ZoomFactor is cast to int before multiplying, so a factor of 2 gives 18 by 18.
            iconSize = 9 * (int)BaseGlobals.ZoomFactor;
            _oldestIcon = new Icon(_stream, iconSize, iconSize);


            _stream = thisExe.GetManifestResourceStream("SSMHDJobs.DataJob.Graphics.newest.ico");
            iconSize = 9 * (int)BaseGlobals.ZoomFactor;
            _newestIcon = new Icon(_stream, iconSize, iconSize);
        }
        /// <summary>
        /// Draws a two-pixel sunken border, gray and then black along the top and left and light
        /// gray along the bottom and right, then fills the inside with back.
        /// </summary>
        private void DrawSunkenRect(ref Graphics g, Rectangle rect, Color back)
        {   
            
            g.DrawLine(_grayPen, rect.Left, rect.Top, rect.Left, rect.Bottom - 1);
            
            
            g.DrawLine(_grayPen, rect.Left, rect.Top,
                rect.Right -1 , rect.Top); // the gray

            
            g.DrawLine(_blackPen, rect.Left + 1, rect.Top + 1,
                rect.Left + 1, rect.Bottom - 2);  // the black
            
            
            g.DrawLine(_blackPen, rect.Left + 1, rect.Top + 1,
                rect.Right-2, rect.Top + 1); // the black
            g.DrawLine(_lightGrayPen, rect.Left + 1, rect.Bottom - 1,
                rect.Right - 1, rect.Bottom - 1);
            g.DrawLine(_lightGrayPen, rect.Right - 1, rect.Bottom - 1,
                rect.Right - 1, rect.Top + 1);
            
            // The interior starts inside the two dark lines and stops before the light gray ones.
            rect = new Rectangle(rect.X + 2, rect.Y + 2, rect.Width - 3, rect.Height - 3);

            Brush brush = new SolidBrush(back);
            g.FillRectangle(brush, rect);
            brush.Dispose();
        }
        /// <summary>
        /// Sunken day cell: like DrawSunkenRect but starting one pixel lower. It writes the day
        /// number in fore inside the inset area and adds the light gray bottom and right edges last
        /// so the fill does not cover them.
        /// </summary>
        private void DrawSunkenDay(ref Graphics g, Rectangle rect, int day, Font font, StringFormat format, Color fore, Color back)
        {
            
            g.DrawLine(_grayPen, rect.Left, rect.Top + 1, rect.Left, rect.Bottom - 2);
            
            g.DrawLine(_grayPen, rect.Left, rect.Top + 1,
                rect.Right, rect.Top + 1); // the gray

            g.DrawLine(_blackPen, rect.Left + 1, rect.Top + 2,
                 rect.Left + 1, rect.Bottom - 3);  // the black
            g.DrawLine(_blackPen, rect.Left + 1, rect.Top + 2,
                rect.Right - 1, rect.Top + 2); // the black
            rect = new Rectangle(rect.X + 2, rect.Y + 3, rect.Width - 3, rect.Height - 4);

            Brush brush = new SolidBrush(back);
            g.FillRectangle(brush, rect);
            g.DrawString(day.ToString(), font, new SolidBrush(fore), rect, format);
            // These edges are placed relative to the inset rectangle, on its last row and just
            // past its right side.
            g.DrawLine(_lightGrayPen, rect.Left - 1, rect.Bottom - 1,
                rect.Right, rect.Bottom - 1);
            g.DrawLine(_lightGrayPen, rect.Right, rect.Bottom - 1,
                rect.Right, rect.Top - 1);
            brush.Dispose();
        }
        #endregion Private Methods
    }
}
