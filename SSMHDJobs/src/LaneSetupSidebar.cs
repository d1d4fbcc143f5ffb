/*
 * Draws one of several narrow side panels beside the lane-setup view as a bitmap whose rows stand
 * for range bins, counted down from LaneSetupJobConstants.MAX_FAR_RANGE_BIN at the top. The
 * current ConfigContent decides which Display method OnPaint calls to rebuild _contentBmp:
 * automatic lanes colored by alignment, saved lanes colored by state, a range scale image,
 * detection peaks, accumulated track counts or a slider. Callers feed data through the public
 * properties and methods (lane lists, peak arrays, AddTracks, UpdateCentroidArray), and most of
 * them repaint only when the matching window is showing. Left clicks are turned into a bin number,
 * marked with an icon and passed on through SideBarMouseUp.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

using LorvoRa;
using HDProtocol;
using SSMHDCommunication;
using SSMHDLanguage;

using static SSMHDLanguage.SSMHDStrings;

namespace SSMHDJobs
{
  public class LaneSetupSidebar : SideBarCtrl
  {
    #region Public Members

    /// <summary>
    /// Values are cast to int and used as the base control's window indexes, so their order must
    /// match BackColors and the switch in OnPaint; hidden (0) means no content, and the click and
    /// mouse-down handlers treat any greater value as an open window.
    /// </summary>
    public enum ConfigContent { hidden, autocfg, savedcfg, scale, centers, tracks, slider };
    public enum VerifyContent { hidden, presence, volume, speed, class1, class2, class3, class4, class5, class6, class7, class8 };

    #endregion

    #region Private Members

    /// <summary>
    /// Range scale images picked in the constructor by zoom factor and unit system; DisplayScale
    /// draws one or the other depending on LeftSide, and Dispose releases both.
    /// </summary>
    private Bitmap _leftScaleBmp, _rightScaleBmp;
    private Icon _clickMarkIcon;
    private LaneList _autoLaneList, _savedLaneList;
    private Pen _undefinedPen;
    /// <summary>
    /// Top-left corner of the click mark icon in control pixels; (-100, -100) is the marker for no
    /// mark, checked by both DrawClickMark overloads.
    /// </summary>
    private Point _clickMarkPoint;
    /// <summary>
    /// Reset to true at the start of every OnPaint and set false there for centers, tracks and
    /// slider, so the mark is not drawn over those windows.
    /// </summary>
    private bool _useClickMarks;

    /// <summary>
    /// Height in bins of the slider box drawn by DisplaySlider and reported by SliderLength.
    /// </summary>
    private const int SLIDER_LENGTH = 50;
    /// <summary>
    /// Width in bins of the peak, track and slider drawings; on the left side, peak markers start
    /// at SLIDER_WIDTH - (length + 1).
    /// </summary>
    private const int SLIDER_WIDTH = 23;

    #endregion

    #region Constructor

    /// <summary>
    /// The base gets seven windows, one per ConfigContent value, since slider is 6 and one is
    /// added; with the full-beamwidth license NumWindows is then set to (int) slider, which is 6.
    /// </summary>
    public LaneSetupSidebar()
      : base((int) ConfigContent.slider + 1)
    {
      // check for license for expanded content
      if (SSMHDCommunication.License.Instance.FullBeamwidthAllowed)
      {
        // support for 240' beam
        NumWindows = (int) ConfigContent.slider;
      }

      // initialize the background colors
      for (int i = 0; i < NumWindows; i++)
        BackColors[i] = (i == (int) ConfigContent.scale) || (i > (int) ConfigContent.slider)
          ? Color.Black
          : Color.FromArgb(234, 220, 153);

      // Backdating by a day makes the first non-forced UpdateCentroidArray call pass its
      // one-second throttle.
      _lastCentroidCalculated = DateTime.Now.AddDays(-1);

      // Initialize the undefined pen
      _undefinedPen = new Pen(BackColors[(int) ConfigContent.autocfg]);

      // initialize the scale bitmap
      var scaleOffset = (int) BaseGlobals.ZoomFactor - 1;
      // For zoom factors 1 to 3, scaleOffset is 0 to 2; metric or UK units add 3 so it indexes the
      // meter images. For example, zoom 2 in metric mode gives 4, the M meter scale.
      if (HDDriver.IsMetric || HDDriver.UseUKMeasurement) scaleOffset = scaleOffset + 3;

      // The six resource names must stay in the order feet S, M, L, then meter S, M, L, because
      // scaleOffset indexes them directly.
      var bmpArr = new ArrayList();
      bmpArr.Add("SSMHDJobs.LanesJob.Graphics.RightFtScaleS.png");
      bmpArr.Add("SSMHDJobs.LanesJob.Graphics.RightFtScaleM.png");
      bmpArr.Add("SSMHDJobs.LanesJob.Graphics.RightFtScaleL.png");
      bmpArr.Add("SSMHDJobs.LanesJob.Graphics.RightMeterScaleS.png");
      bmpArr.Add("SSMHDJobs.LanesJob.Graphics.RightMeterScaleM.png");
      bmpArr.Add("SSMHDJobs.LanesJob.Graphics.RightMeterScaleL.png");
      Assembly asm = Assembly.GetExecutingAssembly();
      Stream imgStream = asm.GetManifestResourceStream((string) bmpArr[scaleOffset]);
      _rightScaleBmp = new Bitmap(imgStream);

      bmpArr = new ArrayList();
      bmpArr.Add("SSMHDJobs.LanesJob.Graphics.LeftFtScaleS.png");
      bmpArr.Add("SSMHDJobs.LanesJob.Graphics.LeftFtScaleM.png");
      bmpArr.Add("SSMHDJobs.LanesJob.Graphics.LeftFtScaleL.png");
      bmpArr.Add("SSMHDJobs.LanesJob.Graphics.LeftMeterScaleS.png");
      bmpArr.Add("SSMHDJobs.LanesJob.Graphics.LeftMeterScaleM.png");
      bmpArr.Add("SSMHDJobs.LanesJob.Graphics.LeftMeterScaleL.png");
      imgStream = asm.GetManifestResourceStream((string) bmpArr[scaleOffset]);
      _leftScaleBmp = new Bitmap(imgStream);

      // Load click mark icon
      imgStream = asm.GetManifestResourceStream("SSMHDJobs.LanesJob.Graphics.clickMark.ico");
      // Asks for the 13 by 13 image from the icon resource; the mark is drawn later by the
      // DrawClickMark overloads.
      _clickMarkIcon = new Icon(imgStream, 13, 13);

      // Starts with no click mark.
      _clickMarkPoint = new Point(-100, -100);

      _useClickMarks = true;

      // initialize the slider position
      SliderPosition = new Point(0, 0);

      // Initialize the track array
      _tracksArr = new int[250];

      // Initialize peaks arrays
      _peaksBinArr = new int[32];
      // Both peak arrays have a fixed 32 entries; the setters copy at most that many, and
      // ClearPeaks and DisplayPeaks walk the first MAX_PEAKS_REPORTED of them.
      _peaksSizeArr = new int[32];
      for(int i = 0; i < 32; i++)
        _peaksBinArr[i] = _peaksSizeArr[i] = 0;

      // initialize lane lists
      InitializeLaneLists();

      // Bold 8-point Tahoma is the font set for the control.
      Font = new Font("Tahoma", 8.0F, FontStyle.Bold);

      // set alignment image resource depending on zoom factor
      scaleOffset = (int) BaseGlobals.ZoomFactor - 1;

      // Only arrow resource names are stored here; DisplayAutoCfg loads the chosen image each time
      // it draws. scaleOffset is recomputed without the unit offset because these lists hold just
      // three sizes.
      bmpArr = new ArrayList();
      bmpArr.Add("SSMHDJobs.LanesJob.Graphics.ArwSmUpBlkS.png");
      bmpArr.Add("SSMHDJobs.LanesJob.Graphics.ArwSmUpBlkM.png");
      bmpArr.Add("SSMHDJobs.LanesJob.Graphics.ArwSmUpBlkL.png");
      _arwSmUpBlkPng = (string) bmpArr[scaleOffset];

      // The list is reused, and the same zoom index picks each arrow variant.
      bmpArr.Clear();
      bmpArr.Add("SSMHDJobs.LanesJob.Graphics.ArwSmRtBlkS.png");
      bmpArr.Add("SSMHDJobs.LanesJob.Graphics.ArwSmRtBlkM.png");
      bmpArr.Add("SSMHDJobs.LanesJob.Graphics.ArwSmRtBlkL.png");
      _arwSmRtBlkPng = (string) bmpArr[scaleOffset];

      bmpArr.Clear();
      bmpArr.Add("SSMHDJobs.LanesJob.Graphics.ArwSmRtWhtS.png");
      bmpArr.Add("SSMHDJobs.LanesJob.Graphics.ArwSmRtWhtM.png");
      bmpArr.Add("SSMHDJobs.LanesJob.Graphics.ArwSmRtWhtL.png");
      _arwSmRtWhtPng = (string) bmpArr[scaleOffset];

      bmpArr.Clear();
      bmpArr.Add("SSMHDJobs.LanesJob.Graphics.ArwSmLftBlkS.png");
      bmpArr.Add("SSMHDJobs.LanesJob.Graphics.ArwSmLftBlkM.png");
      bmpArr.Add("SSMHDJobs.LanesJob.Graphics.ArwSmLftBlkL.png");
      _arwSmLftBlkPng = (string) bmpArr[scaleOffset];

      bmpArr.Clear();
      bmpArr.Add("SSMHDJobs.LanesJob.Graphics.ArwSmLftWhtS.png");
      bmpArr.Add("SSMHDJobs.LanesJob.Graphics.ArwSmLftWhtM.png");
      bmpArr.Add("SSMHDJobs.LanesJob.Graphics.ArwSmLftWhtL.png");
      _arwSmLftWhtPng = (string) bmpArr[scaleOffset];
    }

    /// <summary>
    /// Base disposal runs first, then the bitmaps, icon and pen created in the constructor are
    /// released.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);

      _leftScaleBmp.Dispose();
      _rightScaleBmp.Dispose();
      _clickMarkIcon.Dispose();
      _undefinedPen.Dispose();
    }

    #endregion

    #region Delegates

    /// <summary>
    /// Raised from SideBarCtrlClick with the base window index and the clicked bin, already flipped
    /// to MAX_FAR_RANGE_BIN minus the clicked row.
    /// </summary>
    public delegate void LaneCfgSidebarMouseEvent(object sender, int window, int BinSelected);
    public event LaneCfgSidebarMouseEvent SideBarMouseUp;

    #endregion

    #region Properties

    /// <summary>
    /// Turns on alignment display in DisplayAutoCfg: lanes are colored by GetColorForLane, and
    /// arrows are drawn only when the centroid list length matches the automatic lane count.
    /// </summary>
    public bool ShowAlignment { get; set; }

    /// <summary>
    /// The getter creates an empty list on first use. The setter adds each lane of value into a
    /// fresh LaneList rather than keeping the caller's list object, recomputes centroids against
    /// the new lanes, and repaints if autocfg is showing; a null value leaves an empty list.
    /// </summary>
    public LaneList AutoLaneList
    {
      get
      {
        if (_autoLaneList == null)
        {
          _autoLaneList = new LaneList();
        }

        return _autoLaneList;
      }

      set
      {
        _autoLaneList = new LaneList();
        for (int i = 0; value != null && i < value.Count; i++)
        {
          _autoLaneList.AddLane(value.GetLane(i), true);
        }

        // Centroids are indexed by lane, so they must be recomputed whenever the lanes change;
        // force skips the one-second throttle. If no events have been stored yet, _recentEvents is
        // null and this clears _laneCentroids.
        this.UpdateCentroidArray(_recentEvents, true);

        if (CurrentWindow == LaneSetupSidebar.ConfigContent.autocfg)
        {
          Invalidate();
        }
      }
    }

    /// <summary>
    /// Casts between ConfigContent and the base class's integer window index.
    /// </summary>
    public ConfigContent CurrentWindow
    {
      get
      {
        return (ConfigContent) base.CurrentWindow;
      }

      set
      {
        base.CurrentWindow = (int) value;
      }
    }

    /// <summary>
    /// Y is the slider's offset in bins from the bottom; DisplaySlider places the box top at 250 -
    /// Y - SLIDER_LENGTH.
    /// </summary>
    public Point SliderPosition { get; set; }

    public int SliderLength
    {
      get
      {
        return SLIDER_LENGTH;
      }
    }

    /// <summary>
    /// The getter returns the live array. The setter copies into the existing 32-entry array,
    /// dropping extra input and leaving later entries unchanged when the input is shorter; it does
    /// not repaint.
    /// </summary>
    public int[] PeaksBinArr
    {
      get
      {
        return _peaksBinArr;
      }

      set
      {
        for (int i = 0; (i < value.Length) && (i < _peaksBinArr.Length); i++)
        {
          _peaksBinArr[i] = value[i];
        }
      }
    }

    /// <summary>
    /// Same copy rules as PeaksBinArr; entry i is the size code, 1 to 32, that DisplayPeaks draws
    /// for the peak at PeaksBinArr[i].
    /// </summary>
    public int[] PeaksSizeArr
    {
      get
      {
        return _peaksSizeArr;
      }

      set
      {
        for (int i = 0; (i < value.Length) && (i < _peaksSizeArr.Length); i++)
        {
          _peaksSizeArr[i] = value[i];
        }
      }
    }

    /// <summary>
    /// Unlike AutoLaneList, a null or empty value is ignored and the current saved list is kept;
    /// neither case triggers a repaint.
    /// </summary>
    public LaneList SavedLaneList
    {
      get
      {
        if (_savedLaneList == null)
        {
          _savedLaneList = new LaneList();
        }

        return _savedLaneList;
      }

      set
      {
        if (value == null || value.Count < 1)
        {
          return;
        }

        _savedLaneList = new LaneList();
        for (int i = 0; i < value.Count; i++)
        {
          HDLane hdlane = new HDLane();
          hdlane = value.GetLane(i);
          _savedLaneList.AddLane(hdlane, true);
        }
      }
    }

    /// <summary>
    /// Any value set here is overwritten with true at the start of the next OnPaint.
    /// </summary>
    public bool UseClickMarks
    {
      get
      {
        return _useClickMarks;
      }

      set
      {
        _useClickMarks = value;
      }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Counts one track in a range bin; values outside 0 to MAX_FAR_RANGE_BIN are dropped. When the
    /// tracks window is visible, only a 3-row strip at that bin is invalidated instead of the whole
    /// control.
    /// </summary>
    public void AddTracks(int range)
    {
      if (range > LaneSetupJobConstants.MAX_FAR_RANGE_BIN || range < 0)
      {
        return;
      }

      // Update Tracks array
      _tracksArr[range]++;

      if (CurrentWindow == LaneSetupSidebar.ConfigContent.tracks)
      {
        // Same row formula as DisplayTracks, so the invalidated strip starts on the drawn line;
        // for example, range 10 gives row MAX_FAR_RANGE_BIN - 11. Rows below 1 are clamped to 1.
        int y = LaneSetupJobConstants.MAX_FAR_RANGE_BIN - range - 1;
        if (y < 1)
        {
          y = 1;
        }

        // The right sidebar strip starts two units in and the left one at zero, matching the arrow
        // offsets in DisplayAutoCfg.
        int xStart = 2; // zero based

        if (LeftSide)
        {
          xStart = 0;
        }

        // Invalidate section of screen related the new track added
        Invalidate(BaseGlobals.MultiAdjust(xStart, y, SLIDER_WIDTH, 3, true, true, false));
      }
    }

    /// <summary>
    /// The old mark's rectangle is taken before the point is reset, so the area the icon covered is
    /// repainted without it.
    /// </summary>
    public void ClearClickMark()
    {
      Rectangle oldMark = new Rectangle(_clickMarkPoint.X, _clickMarkPoint.Y,
        BaseGlobals.MultiAdjust(LaneSetupJobConstants.ICON_SIZE, true, true),
        BaseGlobals.MultiAdjust(LaneSetupJobConstants.ICON_SIZE, true, true));

      _clickMarkPoint = new Point(-100, -100);

      Invalidate(oldMark);
    }

    /// <summary>
    /// Zeroes only the first MAX_PEAKS_REPORTED entries of each peak array and repaints only if the
    /// centers window is showing.
    /// </summary>
    public void ClearPeaks()
    {
      for (int i = 0; i < LaneSetupJobConstants.MAX_PEAKS_REPORTED; i++)
      {
        _peaksBinArr[i] = 0;
        _peaksSizeArr[i] = 0;
      }

      if (CurrentWindow == LaneSetupSidebar.ConfigContent.centers)
      {
        Invalidate();
      }
    }

    /// <summary>
    /// Resets every bin count from 0 through MAX_FAR_RANGE_BIN and repaints only if the tracks
    /// window is showing.
    /// </summary>
    public void ClearTracks()
    {
      for (int i = 0; i <= LaneSetupJobConstants.MAX_FAR_RANGE_BIN; i++)
      {
        _tracksArr[i] = 0;
      }

      if (CurrentWindow == LaneSetupSidebar.ConfigContent.tracks)
      {
        Invalidate();
      }
    }

    /// <summary>
    /// Builds the saved list from the message's lane structs, copying state, direction and range
    /// limits into new HDLane objects. A null message, or a null or empty lane array, leaves the
    /// current list untouched.
    /// </summary>
    public void CreateSavedLaneList(SavedCfgMsg msg)
    {
      if (msg != null)
      {
        LaneStruct[] oldLaneArr = msg.LanesArr;
        if (oldLaneArr != null && oldLaneArr.Length > 0)
        {
          _savedLaneList = new LaneList();

          for (int i = 0; i < oldLaneArr.Length; i++)
          {
            HDLane hdlane = new HDLane();
            LaneStruct oldLane = oldLaneArr[i];

            hdlane.State = oldLane._state;
            hdlane.Direction = oldLane._direction;
            hdlane.NearRange = oldLane._nearRange;
            hdlane.FarRange = oldLane._farRange;
            _savedLaneList.AddLane(hdlane, true);
          }

          // Rename lanes if there are no names
          _savedLaneList.RenameDefaultLaneNames();

          if (CurrentWindow == LaneSetupSidebar.ConfigContent.savedcfg)
          {
            Invalidate();
          }
        }
      }
    }

    /// <summary>
    /// Empties the existing list in place; it does nothing if the list was never created, and
    /// repaints only if autocfg is showing.
    /// </summary>
    public void EmptyAutoLaneList()
    {
      if (_autoLaneList != null)
      {
        _autoLaneList.EmptyList();
        if (CurrentWindow == LaneSetupSidebar.ConfigContent.autocfg)
        {
          Invalidate();
        }
      }
    }

    /// <summary>
    /// Same pattern as EmptyAutoLaneList, applied to the saved list and the savedcfg window.
    /// </summary>
    public void EmptySavedLaneList()
    {
      if (_savedLaneList != null)
      {
        _savedLaneList.EmptyList();
        if (CurrentWindow == LaneSetupSidebar.ConfigContent.savedcfg)
        {
          Invalidate();
        }
      }
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Rebuilds _contentBmp as the automatic lane view. Over the background, each lane is drawn as
    /// a white band one row taller than the lane, with its colored fill inset by one row, which
    /// leaves white lines at yTop and yTop + width. An alignment arrow is added when centroid data
    /// allows. Rows count from the top, so yTop = MAX_FAR_RANGE_BIN - FarBin puts farther lanes
    /// higher.
    /// </summary>
    private void DisplayAutoCfg()
    {
      _contentBmp = new Bitmap(_sidebarWidth, _sidebarHeight);
      Graphics g = Graphics.FromImage(_contentBmp);

      // Fill the background with backcolor
      BaseGlobals.FillRectangle(g, _undefinedPen.Color, 0, 0, _contentBmp.Width, _contentBmp.Height, false);

      // Arrows need a centroid list whose length equals the automatic lane count, so that each
      // centroid index maps to the lane drawn at that index.
      var haveAlignment = ShowAlignment && _laneCentroids != null && _laneCentroids.Count == AutoLaneList.Count;

      for (int i = 0; i < AutoLaneList.Count; i++)
      {
        HDLane lane = _autoLaneList.GetLane(i);
        int yTop = LaneSetupJobConstants.MAX_FAR_RANGE_BIN - lane.FarBin;
        int width = lane.WidthAsBins;

        // Draw lane boundaries
        BaseGlobals.FillRectangle(g, Color.White, new Rectangle(0, yTop, 240, width + 1), false);

        // Fill lane with color 
        BaseGlobals.FillRectangle(g, GetColorForLane(i), new Rectangle(0, yTop + 1, 240, width - 1), false);

        // Determine how far off this lane is from its target.
        float centroidOffsetAbsolute = LaneSetupJobConstants.MISSING_CENTROID;
        if (haveAlignment)
        {
          centroidOffsetAbsolute = Math.Abs(_laneCentroids[i]);
        }

        // A centroid at or beyond OUT_OF_RANGE_CENTROID, or equal to the MISSING_CENTROID marker,
        // gets no arrow. A non-missing centroid that is out of range still gets a colored fill
        // from GetColorForLane.
        if (haveAlignment && centroidOffsetAbsolute < LaneSetupJobConstants.OUT_OF_RANGE_CENTROID && centroidOffsetAbsolute != LaneSetupJobConstants.MISSING_CENTROID)
        {
          // display alignment arrow
          string imgName = _arwSmUpBlkPng;

          // The arrow is chosen by sign and size. Within plus or minus UNALIGNED_THRESHOLD the up
          // arrow stays. A negative offset beyond it gives a black right arrow, which turns white
          // past WARN_THRESHOLD; a positive offset gives the matching left arrows.
          if (_laneCentroids[i] < -LaneSetupJobConstants.UNALIGNED_THRESHOLD)
          {
            //Mid range Offset
            imgName = _arwSmRtBlkPng;
            if (_laneCentroids[i] < -LaneSetupJobConstants.WARN_THRESHOLD)
            {
              // Far Range offset
              imgName = _arwSmRtWhtPng;
            }
          }

          if (_laneCentroids[i] > LaneSetupJobConstants.UNALIGNED_THRESHOLD)
          {
            //Mid Range Offset
            imgName = _arwSmLftBlkPng;
            if (_laneCentroids[i] > LaneSetupJobConstants.WARN_THRESHOLD) 
            {
              //Far Range Offset
              imgName = _arwSmLftWhtPng;
            }
          }

          // A failure to load or draw the arrow is shown in a message box with the resource name,
          // and drawing goes on with the next lane.
          try
          {
            // Get the alignment arrow to draw
            Bitmap arw = new Bitmap(Assembly.GetExecutingAssembly().GetManifestResourceStream(imgName));

            //1) x offset needs to determine if this is the left or right sidebar : 2 for left and 0 for right
            int xOffset = 2;
            if (LeftSide)
            {
              xOffset = 0;
            }

            //2) y offset needs to be vertically centered in lane
            int yOffset = (int) ((lane.WidthAsBins - (int) (arw.Height / BaseGlobals.ZoomFactor)) / 2.0);

            // margin needed because of inconsistent rounding in wider lanes
            if (lane.WidthAsBins > 8)
            {
              // yOffset centers the arrow: the lane height in bins, minus the arrow height divided
              // by zoom, halved. For example, a 10-bin lane and a 12-pixel arrow at zoom 2 give
              // (10 - 6) / 2 = 2, and this margin for lanes wider than 8 bins makes it 3.
              yOffset += 1;
            }

            // Create a rectangle for arrow to draw in
            Rectangle r = new Rectangle(
              BaseGlobals.MultiAdjust(xOffset, true, true),
              BaseGlobals.MultiAdjust(yTop + yOffset, true, true),
              arw.Width,
              arw.Height);

            // Dark red (128, 0, 0) is keyed out as transparent, so only the arrow shape covers the
            // lane fill; DisplayScale uses the same key.
            ImageAttributes imgAtts = new ImageAttributes();
            imgAtts.SetColorKey(Color.FromArgb(128, 0, 0), Color.FromArgb(128, 0, 0));

            // Draw the arrow in the correct direction
            g.DrawImage(
              arw,
              r,
              0,
              0,
              r.Width,
              r.Height,
              GraphicsUnit.Pixel,
              imgAtts);

            _lastAlignmentDrawn = DateTime.Now;
          }
          catch (Exception ex)
          {
            MessageBox.Show(ex.Message + " " + imgName, "Sidebar Image Error");
          }
        }
      }
      g.Dispose();
    }

    private DateTime _lastAlignmentDrawn = DateTime.Now;

    /// <summary>
    /// Rebuilds _contentBmp with one marker per reported peak: a main horizontal line at the peak's
    /// row whose length grows with the size code, plus up to three shorter pairs of lines above and
    /// below it, so larger peaks look longer and thicker. Size codes outside 1 to 32, including 0
    /// as left by ClearPeaks, draw nothing.
    /// </summary>
    private void DisplayPeaks()
    {
      _contentBmp = new Bitmap(_sidebarWidth, _sidebarHeight);
      Graphics g = Graphics.FromImage(_contentBmp);

      // Fill the background with backcolor
      BaseGlobals.FillRectangle(g, _undefinedPen.Color, 0, 0, _contentBmp.Width, _contentBmp.Height, false);

      Color peakColor = Color.Black;

      // Loop through the bins beginning in the first bin forward
      for (int i = 0; i < LaneSetupJobConstants.MAX_PEAKS_REPORTED; i++)
      {
        int bin = (int) _peaksBinArr.GetValue(i);
        int sizeVal = (int) _peaksSizeArr.GetValue(i);
        // Row from the top: bin 0 maps to MAX_FAR_RANGE_BIN - 1, and rows above the top are
        // clamped to 0.
        int y = LaneSetupJobConstants.MAX_FAR_RANGE_BIN - bin - 1;
        if (y < 0)
        {
          y = 0;
        }

        int length = 0;
        int gap1 = 0;
        int gap2 = 0;
        int gap3 = 0;
        // Table of main line length and the widths of the line pairs at one, two and three rows
        // from the center. For example, size 16 gives a 15-unit main line, 10-unit lines one row
        // away, 7-unit lines two rows away and 2-unit lines three rows away.
        switch (sizeVal)
        {
          case 1: { length = 4; gap1 = 1; gap2 = 0; gap3 = 0; break; }
          case 2: { length = 5; gap1 = 2; gap2 = 0; gap3 = 0; break; }
          case 3: { length = 6; gap1 = 3; gap2 = 0; gap3 = 0; break; }
          case 4: { length = 6; gap1 = 4; gap2 = 1; gap3 = 0; break; }
          case 5: { length = 7; gap1 = 4; gap2 = 1; gap3 = 0; break; }
          case 6: { length = 8; gap1 = 5; gap2 = 2; gap3 = 0; break; }
          case 7: { length = 9; gap1 = 5; gap2 = 2; gap3 = 0; break; }
          case 8: { length = 9; gap1 = 6; gap2 = 3; gap3 = 0; break; }
          case 9: { length = 10; gap1 = 7; gap2 = 3; gap3 = 0; break; }
          case 10: { length = 11; gap1 = 7; gap2 = 4; gap3 = 0; break; }
          case 11: { length = 12; gap1 = 8; gap2 = 4; gap3 = 0; break; }
          case 12: { length = 13; gap1 = 8; gap2 = 5; gap3 = 0; break; }
          case 13: { length = 13; gap1 = 9; gap2 = 5; gap3 = 0; break; }
          case 14: { length = 14; gap1 = 9; gap2 = 6; gap3 = 1; break; }
          case 15: { length = 14; gap1 = 10; gap2 = 6; gap3 = 1; break; }
          case 16: { length = 15; gap1 = 10; gap2 = 7; gap3 = 2; break; }
          case 17: { length = 15; gap1 = 11; gap2 = 7; gap3 = 2; break; }
          case 18: { length = 16; gap1 = 11; gap2 = 8; gap3 = 3; break; }
          case 19: { length = 16; gap1 = 12; gap2 = 8; gap3 = 3; break; }
          case 20: { length = 17; gap1 = 12; gap2 = 9; gap3 = 4; break; }
          case 21: { length = 17; gap1 = 13; gap2 = 9; gap3 = 4; break; }
          case 22: { length = 18; gap1 = 13; gap2 = 10; gap3 = 5; break; }
          case 23: { length = 18; gap1 = 14; gap2 = 10; gap3 = 6; break; }
          case 24: { length = 19; gap1 = 15; gap2 = 11; gap3 = 6; break; }
          case 25: { length = 19; gap1 = 16; gap2 = 11; gap3 = 7; break; }
          case 26: { length = 20; gap1 = 17; gap2 = 12; gap3 = 7; break; }
          case 27: { length = 20; gap1 = 17; gap2 = 12; gap3 = 8; break; }
          case 28: { length = 21; gap1 = 18; gap2 = 13; gap3 = 8; break; }
          case 29: { length = 21; gap1 = 18; gap2 = 13; gap3 = 9; break; }
          case 30: { length = 22; gap1 = 19; gap2 = 14; gap3 = 9; break; }
          case 31: { length = 22; gap1 = 19; gap2 = 15; gap3 = 10; break; }
          case 32: { length = 23; gap1 = 20; gap2 = 16; gap3 = 10; break; }
          default: { break; }
        }

        if (length > 0)
        {
          int xStart = 0;
          int xEnd = length;
          // On the right sidebar the main line runs from x 0 to length; on the left it is
          // mirrored, running from xTip to SLIDER_WIDTH. For example, length 15 gives 0 to 15 on
          // the right and 7 to 23 on the left.
          int xTip = SLIDER_WIDTH - (length + 1);
          if (LeftSide)
          {
            xStart = xTip;
            xEnd = SLIDER_WIDTH;
          }

          // Draw the major line
          if (LeftSide)
          {
            BaseGlobals.DrawLine(g, peakColor, xStart, y, xEnd, y, false);
          }
          else
          {
            BaseGlobals.DrawLine(g, peakColor, xStart, y, xEnd, y, false);
          }

          // Draw the first gap lines
          int gapStart = xEnd - gap1;
          // The pair lines sit at the tip end of the main line: on the right they end at xEnd, and
          // on the left they start at xTip. With length 15 and gap1 10, that is 5 to 15 on the
          // right and 7 to 17 on the left.
          if (LeftSide)
          {
            gapStart = xTip;
          }
          int gapEnd = gapStart + gap1;

          BaseGlobals.DrawLine(g, peakColor, gapStart, (y - 1), gapEnd, (y - 1), false);
          BaseGlobals.DrawLine(g, peakColor, gapStart, (y + 1), gapEnd, (y + 1), false);

          // Draw the second gap lines
          gapStart = xEnd - gap2;
          if (LeftSide)
          {
            gapStart = xTip;
          }
          gapEnd = gapStart + gap2;
          BaseGlobals.DrawLine(g, peakColor, gapStart, (y - 2), gapEnd, (y - 2), false);
          BaseGlobals.DrawLine(g, peakColor, gapStart, (y + 2), gapEnd, (y + 2), false);

          // Draw the third gap lines
          gapStart = xEnd - gap3;
          if (LeftSide)
          {
            gapStart = xTip;
          }
          gapEnd = gapStart + gap3;
          BaseGlobals.DrawLine(g, peakColor, gapStart, (y - 3), gapEnd, (y - 3), false);
          BaseGlobals.DrawLine(g, peakColor, gapStart, (y + 3), gapEnd, (y + 3), false);
        }
      }
      g.Dispose();
    }

    /// <summary>
    /// Rebuilds _contentBmp with each saved lane drawn as a band colored by its LaneState; every
    /// state except disabled also gets white lines on its top and bottom rows. Rows here use
    /// MAX_FAR_RANGE_BIN - bin - 1, one row lower than in DisplayAutoCfg.
    /// </summary>
    private void DisplaySavedCfg()
    {
      _contentBmp = new Bitmap(_sidebarWidth, _sidebarHeight);
      Graphics g = Graphics.FromImage(_contentBmp);
      // boxColor starts as the background color and is replaced for each lane by the state switch
      // below.
      Color boxColor = _undefinedPen.Color;

      // Fill the background with backcolor
      BaseGlobals.FillRectangle(g, _undefinedPen.Color, 0, 0, _contentBmp.Width, _contentBmp.Height, false);

      for (int i = 0; i < SavedLaneList.Count; i++)
      {
        HDLane lane = _savedLaneList.GetLane(i);
        int yTop = LaneSetupJobConstants.MAX_FAR_RANGE_BIN - lane.FarBin - 1;
        int yBtm = LaneSetupJobConstants.MAX_FAR_RANGE_BIN - lane.NearBin - 1;
        int width = lane.WidthAsBins;

        switch (lane.State)
        {
          case LaneState.undefined:
            boxColor = Color.FromArgb(92, 92, 92);
            break;
          case LaneState.enabled:
            boxColor = Color.FromArgb(214, 214, 214);
            break;
          case LaneState.disabled:
            boxColor = Color.FromArgb(255, 128, 128);
            break;
          case LaneState.auto:
            boxColor = Color.FromArgb(21, 160, 185);
            break;
          case LaneState.suppression:
            boxColor = BackColor;
            break;
        }

        BaseGlobals.FillRectangle(g, boxColor, new Rectangle(0, yTop, 240, width), false);

        if (lane.State != LaneState.disabled)
        {
          BaseGlobals.FillRectangle(g, Color.White, new Rectangle(0, yTop, 240, 1), false);
          BaseGlobals.FillRectangle(g, Color.White, new Rectangle(0, yBtm, 240, 1), false);
        }
      }

      g.Dispose();
    }

    /// <summary>
    /// Sizes _contentBmp to the adjusted size of the scale image, then draws the left or right
    /// scale at the unadjusted size, with dark red keyed out as transparent. On the right side the
    /// image is shifted right by 1 pixel at zoom 2 and by 4 pixels at zoom 3.
    /// </summary>
    private void DisplayScale()
    {
      _contentBmp = new Bitmap(BaseGlobals.MultiAdjust(_leftScaleBmp.Width, true, true),
        BaseGlobals.MultiAdjust(_leftScaleBmp.Height, true, true));
      Graphics g = Graphics.FromImage(_contentBmp);
      Rectangle r = new Rectangle(0, 0, _leftScaleBmp.Width, _leftScaleBmp.Height);
      ImageAttributes imgAtts = new ImageAttributes();
      imgAtts.SetColorKey(Color.FromArgb(128, 0, 0), Color.FromArgb(128, 0, 0));
      if (LeftSide)
      {
        g.DrawImage(_leftScaleBmp, r, 0, 0, r.Width, r.Height, GraphicsUnit.Pixel, imgAtts);
      }
      else
      {
        switch ((int) BaseGlobals.ZoomFactor)
        {
          case 2:
            r.X += 1;
            break;

          case 3:
            r.X += 4;
            break;
        }

        g.DrawImage(_rightScaleBmp, r, 0, 0, r.Width, r.Height, GraphicsUnit.Pixel, imgAtts);
      }

      imgAtts.Dispose();
      g.Dispose();
    }

    /// <summary>
    /// Rebuilds _contentBmp as a mid-gray panel over rows 0 to 172, with a gray line on row 172,
    /// and a raised slider box SLIDER_LENGTH rows tall whose top is at 250 - SliderPosition.Y -
    /// SLIDER_LENGTH. For example, Y = 0 puts the box on rows 200 to 249.
    /// </summary>
    private void DisplaySlider()
    {
      _contentBmp = new Bitmap(_sidebarWidth, _sidebarHeight);
      Graphics g = Graphics.FromImage(_contentBmp);

      // Fill the background with backcolor
      BaseGlobals.FillRectangle(g, _undefinedPen.Color, 0, 0, _contentBmp.Width, _contentBmp.Height, false);

      // Draw the main wand box
      BaseGlobals.FillRectangle(g, Color.FromArgb(150, 150, 150), 0, 0, _contentBmp.Width, 173, false);
      BaseGlobals.FillRectangle(g, Color.Gray, 0, 172, _contentBmp.Width, 1, false);

      int xStart = 0;
      // The right sidebar shifts the box one unit in.
      if (LeftSide == false)
      {
        xStart = 1;
      }

      int yTop = 250 - SliderPosition.Y - SLIDER_LENGTH;
      // The dimple is three pairs of gray and light-gray lines centered 25 rows below the box top,
      // which is half of SLIDER_LENGTH.
      int dimpleY = yTop + 25;
      BaseGlobals.FillRectangle(g, Color.Gray, new Rectangle(xStart, yTop, SLIDER_WIDTH, SLIDER_LENGTH), false);
      BaseGlobals.FillRectangle(g, Color.DarkGray, new Rectangle(xStart + 1, yTop + 1, 21, 48), false);

      // Draw the dimple
      BaseGlobals.DrawLine(g, Color.Gray, 6, (dimpleY - 2), 16, (dimpleY - 2), false);
      BaseGlobals.DrawLine(g, Color.LightGray, 7, (dimpleY - 1), 17, (dimpleY - 1), false);

      BaseGlobals.DrawLine(g, Color.Gray, 6, (dimpleY), 16, (dimpleY), false);
      BaseGlobals.DrawLine(g, Color.LightGray, 7, (dimpleY + 1), 17, (dimpleY + 1), false);

      BaseGlobals.DrawLine(g, Color.Gray, 6, (dimpleY + 2), 16, (dimpleY + 2), false);
      BaseGlobals.DrawLine(g, Color.LightGray, 7, (dimpleY + 3), 17, (dimpleY + 3), false);

      g.Dispose();
    }

    /// <summary>
    /// Rebuilds _contentBmp from the track counts: a bin hit once gets a dotted line, a bin hit
    /// more than once gets a solid line, and an empty bin gets nothing. Bin rows use the same
    /// formula as the strip AddTracks invalidates.
    /// </summary>
    private void DisplayTracks()
    {
      _contentBmp = new Bitmap(_sidebarWidth, _sidebarHeight);
      Graphics g = Graphics.FromImage(_contentBmp);

      // Fill the background with backcolor
      BaseGlobals.FillRectangle(g, _undefinedPen.Color, 0, 0, _contentBmp.Width, _contentBmp.Height, false);

      Color trackColor = Color.Black;

      // Loop through the bins beginning in the first bin forward
      for (int i = 0; i <= LaneSetupJobConstants.MAX_FAR_RANGE_BIN; i++)
      {
        int y = LaneSetupJobConstants.MAX_FAR_RANGE_BIN - i - 1;
        if (y < 0)
        {
          y = 0;
        }

        int tracksVal = (int) _tracksArr.GetValue(i);
        if (tracksVal > 0)
        {
          if (tracksVal == 1)
          {
            // The dot phase follows bin parity, with even bins starting at x 0 and odd bins at x
            // 1, so adjacent single-track rows form a checker pattern. SetPixel works in bitmap
            // pixels, so both coordinates go through MultiAdjust first.
            for (int x = i % 2; x < SLIDER_WIDTH; x = x + 2)
            {
              _contentBmp.SetPixel(BaseGlobals.MultiAdjust(x, true, true),
                BaseGlobals.MultiAdjust(y, true, true), Color.Black);
            }
          }
          else
          {
            BaseGlobals.DrawLine(g, trackColor, 0, y, SLIDER_WIDTH, y, false);
          }
        }
      }
      g.Dispose();
    }

    /// <summary>
    /// Draws the mark straight onto the control through a temporary Graphics, right after a click,
    /// without waiting for a repaint. OnPaint uses the overload that takes a Graphics.
    /// </summary>
    private void DrawClickMark()
    {
      if (!_useClickMarks)
      {
        return;
      }

      // Both coordinates must differ from -100; the no-mark point set by the constructor and
      // ClearClickMark suppresses drawing.
      if (_clickMarkPoint.X != -100 && _clickMarkPoint.Y != -100)
      {
        Graphics g = CreateGraphics();
        // The stored point is in control pixels and is divided back by zoom times DPI before
        // DrawIcon; for example, x 120 at zoom 2 and DPI 1.5 gives 40.
        int x = (int) ((_clickMarkPoint.X) / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));
        int y = (int) ((_clickMarkPoint.Y) / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));
        BaseGlobals.DrawIcon(g, _clickMarkIcon, x, y, false, true);

        g.Dispose();
      }
    }

    private void DrawClickMark(Graphics g)
    {
      if (!_useClickMarks)
      {
        return;
      }

      if (_clickMarkPoint.X != -100 && _clickMarkPoint.Y != -100)
      {
        int x = (int) ((_clickMarkPoint.X) / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));
        int y = (int)((_clickMarkPoint.Y) / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));
        BaseGlobals.DrawIcon(g, _clickMarkIcon, x, y, false, true);
      }
    }

    /// <summary>
    /// Lane fill by centroid offset: green within UNALIGNED_THRESHOLD, yellow within
    /// WARN_THRESHOLD, and red beyond. The plain blue fill, the same color DisplaySavedCfg uses for
    /// auto lanes, applies when alignment is off, the index has no centroid, or the centroid is
    /// MISSING_CENTROID.
    /// </summary>
    private Color GetColorForLane(int laneIndex)
    {
      if (ShowAlignment && _laneCentroids != null && laneIndex < _laneCentroids.Count &&
          _laneCentroids[laneIndex] != LaneSetupJobConstants.MISSING_CENTROID)
      {
        if (Math.Abs(_laneCentroids[laneIndex]) <= LaneSetupJobConstants.UNALIGNED_THRESHOLD)
        {
          return Color.FromArgb(0, 255, 0);
        }
        if (Math.Abs(_laneCentroids[laneIndex]) <= LaneSetupJobConstants.WARN_THRESHOLD)
        {
          return Color.FromArgb(240, 240, 0);
        }
        return Color.Red;
      }
      else
      {
        return Color.FromArgb(21, 160, 185);
      }
    }

    private void InitializeLaneLists()
    {
      _autoLaneList = new LaneList();
      _savedLaneList = new LaneList();
    }

    #endregion

    #region Overloads

    /// <summary>
    /// Each branch replaces _contentBmp for the current window before base.OnPaint runs, and hidden
    /// disposes and clears it. The click mark is drawn last so it sits on top of the content.
    /// </summary>
    protected override void OnPaint(PaintEventArgs e)
    {
      _useClickMarks = true;
      switch (CurrentWindow)
      {
        case ConfigContent.hidden:
          // don't display any content bitmap
          if (_contentBmp != null)
          {
            _contentBmp.Dispose();
            _contentBmp = null;
          }
          break;

        case ConfigContent.autocfg:
          // Display Auto Cfg window content
          DisplayAutoCfg();
          break;

        case ConfigContent.savedcfg:
          // Display Saved Cfg window content
          DisplaySavedCfg();
          break;

        case ConfigContent.scale:
          // Display Range Scale window content
          DisplayScale();
          break;

        case ConfigContent.centers:
          // Display Peaks in the Scale bitmap
          _useClickMarks = false;
          DisplayPeaks();
          break;

        case ConfigContent.tracks:
          // Display Tracks in the Scale bitmap
          _useClickMarks = false;
          DisplayTracks();
          break;

        case ConfigContent.slider:
          // Display slider bitmap
          _useClickMarks = false;
          DisplaySlider();
          break;

        default:
          break;
      }

      base.OnPaint(e);

      DrawClickMark(e.Graphics);
    }

    /// <summary>
    /// Handles left clicks inside an open window. The click row is divided by DPI times zoom to get
    /// a bin row, then flipped to a bin number. On the scale window it is shown as a distance, and
    /// on the tracks window the user is offered to clear tracks. In either case, and in the other
    /// windows too, the click is marked and forwarded through SideBarMouseUp. Clicks at or below
    /// SideBarHeight only clear the mark, and base handling always runs afterwards.
    /// </summary>
    protected override void SideBarCtrlClick(object sender, MouseEventArgs e)
    {
      // Make sure this is the left mouse button
      if (e.Button == MouseButtons.Left)
      {
        // Make sure we are clicking inside the sidebar
        if (e.X > 0 && e.X < Width && (int)CurrentWindow > (int)ConfigContent.hidden)
        {
          // Translate click point y to its true location in the full size range scale
          if (e.Y < SideBarHeight)
          {
            // For example, y 300 with DPI 1.25 and zoom 2 gives row 120, which becomes bin
            // MAX_FAR_RANGE_BIN - 120 below.
            int binSelected = (int)(e.Y / (BaseGlobals.DpiFactor * BaseGlobals.ZoomFactor));

            // Check bounds
            if (binSelected < 0 || binSelected > LaneSetupJobConstants.MAX_FAR_RANGE_BIN)
            {
              return;
            }

            // Translate bin value to "north" range
            binSelected = LaneSetupJobConstants.MAX_FAR_RANGE_BIN - binSelected;

            if (CurrentWindow == ConfigContent.scale)
            {
              // Determine range in feet
              var rangeStr = binSelected + " " + STR("feet");
              // A bin is shown directly as feet; metric and UK modes multiply it by
              // FEET_TO_METERS_FACTOR and show one decimal place.
              if (HDDriver.IsMetric || HDDriver.UseUKMeasurement)
              {
                rangeStr = (binSelected * LaneSetupJobConstants.FEET_TO_METERS_FACTOR).ToString("0.0") + " " + STR("meters");
              }

              // Display the range on the screen
              MessageDlg dlg = new MessageDlg(rangeStr, 6, true, _parentActualBounds, 2000, 90, 60)
              {
                Text = STR("Range"),
                Icon = ((BaseForm)Parent).Icon
              };
              // Show returns at once, unlike the ShowDialog call below, whose Yes answer must be
              // known before the tracks are cleared.
              dlg.Show();
            }
            else if (CurrentWindow == ConfigContent.tracks)
            {
              // Ask if the user really wants to clear the tracks
              MessageDlg dlg = new MessageDlg(STR("Clear Tracks?"),
                3, true, _parentActualBounds, 0, 120, 100)
              {
                Text = STR("Clear?"),
                Icon = ((BaseForm)Parent).Icon
              };
              dlg.ShowDialog();
              if (dlg.DialogResult == DialogResult.Yes)
              {
                ClearTracks();
              }
            }

            // Clear any existing click mark
            ClearClickMark();

            // Update the click mark
            int clickMarkRadius = BaseGlobals.MultiAdjust(LaneSetupJobConstants.ICON_SIZE / 2, true, true);
            // The stored point is the icon's top-left corner, half an icon size up and left of the
            // click, so the mark is centered on the click.
            _clickMarkPoint = new Point(e.X - clickMarkRadius, e.Y - clickMarkRadius);
            DrawClickMark();

            // Forward event for parent form to circumvent the sidebar
            if (SideBarMouseUp != null)
            {
              SideBarMouseUp(this, base.CurrentWindow, binSelected);
            }

            _skipMouseUp = true;
          }
          else
          {
            ClearClickMark();
          }
        }
      }

      base.SideBarCtrlClick(sender, e);
    }

    /// <summary>
    /// Enables _mouseDownTimer only for presses on small target areas. When hidden, that is a strip
    /// 2 to 17 units from the left edge on the left side, or 4 to 17 units from the right edge
    /// otherwise, below the top 2 units. When a window is open, it is a 15-unit-wide area below
    /// SideBarHeight.
    /// </summary>
    protected override void SideBarCtrlMouseDown(object sender, MouseEventArgs e)
    {
      // yPos holds the left x of the 15-unit area centered across _sidebarWidth; for example,
      // width 23 and an unchanged 15 give (23 - 15) / 2 = 4, so the area spans x 4 to 19.
      int yPos = (_sidebarWidth - BaseGlobals.MultiAdjust(15, true, true)) / 2;
      if (CurrentWindow == ConfigContent.hidden)
      {
        if (LeftSide && e.X >= BaseGlobals.MultiAdjust(2, true, true) &&
          e.X <= BaseGlobals.MultiAdjust(17, true, true) &&
          e.Y > BaseGlobals.MultiAdjust(2, true, true))
        {
          _mouseDownTimer.Enabled = true;
        }
        else if (!LeftSide && e.X >= (Width - BaseGlobals.MultiAdjust(17, true, true)) &&
          e.X <= (Width - BaseGlobals.MultiAdjust(4, true, true)) &&
          e.Y > BaseGlobals.MultiAdjust(2, true, true))
        {
          _mouseDownTimer.Enabled = true;
        }
      }
      else if (CurrentWindow > ConfigContent.hidden)
      {
        if (e.X >= yPos && e.X <= (yPos + BaseGlobals.MultiAdjust(15, true, true)) &&
            e.Y > SideBarHeight + BaseGlobals.MultiAdjust(2, true, true))
        {
          _mouseDownTimer.Enabled = true;
        }
      }
    }

    #endregion

    #region Private Members

    /// <summary>
    /// Hit count per range bin, indexed by the range passed to AddTracks.
    /// </summary>
    private int[] _tracksArr;
    private int[] _peaksBinArr, _peaksSizeArr;
    /// <summary>
    /// Average centroid per automatic lane, in lane order; a lane with no events holds
    /// MISSING_CENTROID, and the list is null after UpdateCentroidArray receives null.
    /// </summary>
    private List<float> _laneCentroids;
    /// <summary>
    /// The last event list used, kept so the AutoLaneList setter can recompute centroids against
    /// new lanes.
    /// </summary>
    private List<VehEvent> _recentEvents;
    private DateTime _lastCentroidCalculated;

    #region PNG File Name Members

    /// <summary>
    /// Resource names chosen by zoom factor in the constructor and loaded by DisplayAutoCfg.
    /// </summary>
    private string _arwSmUpBlkPng;
    private string _arwSmRtBlkPng;
    private string _arwSmRtWhtPng;
    private string _arwSmLftBlkPng;
    private string _arwSmLftWhtPng;

    #endregion

    /// <summary>
    /// Assigns each recent event to the automatic lane that contains its range, then averages up to
    /// MAX_EVENTS_FOR_AVERAGE centroids per lane. A run happens when forced, when the list is
    /// empty, or when more than a second has passed since the last run; otherwise the call changes
    /// nothing. It never repaints.
    /// </summary>
    public void UpdateCentroidArray(List<VehEvent> recentEvents, bool force)
    {
      // If no events clear any existing array
      if (recentEvents == null)
      {
        _laneCentroids = null;
        return;
      }

      // An empty list always recalculates, giving MISSING_CENTROID for every lane.
      if (recentEvents.Count == 0 || force || (DateTime.Now - _lastCentroidCalculated > TimeSpan.FromSeconds(1)))
      {
        Dictionary<int, List<float>> events = new Dictionary<int, List<float>>();
        _lastCentroidCalculated = DateTime.Now;
        _recentEvents = recentEvents;

        // Assign all the events to lanes
        foreach (var e in recentEvents)
        {
          // Events whose range gives a negative lane index are skipped.
          var laneIndex = _autoLaneList.GetLaneIndex(e.Range);
          if (laneIndex >= 0)
          {
            if (!events.ContainsKey(laneIndex))
            {
              events[laneIndex] = new List<float>();
            }

            // Only the first MAX_EVENTS_FOR_AVERAGE events per lane are used, in list order.
            if (events[laneIndex].Count < LaneSetupJobConstants.MAX_EVENTS_FOR_AVERAGE)
            {
              events[laneIndex].Add(e.Centroid);
            }
          }
        }

        // Calculate the averages
        var newCentroids = new List<float>();
        for (int i = 0; i < _autoLaneList.Count; i++)
        {
          // Every lane gets an entry, so the list length equals the lane count that DisplayAutoCfg
          // checks before drawing arrows.
          newCentroids.Add((float) LaneSetupJobConstants.MISSING_CENTROID);
          if (events.ContainsKey(i) && events[i].Count > 0)
          {
            var sum = 0f;
            foreach (var cent in events[i])
            {
              sum += cent;
            }

            // Plain mean; for example, centroids 2, -1 and 5 give 6 / 3 = 2.
            newCentroids[i] = sum / events[i].Count;
          }
        }
        _laneCentroids = newCentroids;
      }
    }

    #endregion
  }
}
