/*
 * Draws a vertical roadway map, 250 bins tall, in which bin b sits on row 249 minus b, so far bins
 * appear at the top. It overlays lane names and direction arrows, moving vehicle boxes, the beam
 * line, optional beam blinders, a compass and an alignment indicator. Lane edits go through
 * several LaneList fields: auto lanes, working lanes and the lane being modified are merged into
 * _roadwayLaneList, which is the list every draw and hit-test reads. Undo works by snapshotting or
 * swapping lists before each change. Painting goes to an off-screen bitmap and only the clip
 * region is copied to the screen; InitializeLaneLists must run before the edit methods, because
 * _undoLaneList and _lastInvalidatedList are created only there or by list swaps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using LorvoRa;
using SSMHDCommunication;
using SSMHDJobs;
using SSMHDLanguage;
using HDProtocol;

namespace SSMHDJobs
{
    /// <summary>
    /// This control displays the roadway map.  It takes response messages and processes them 
    /// into the respective functions to store and create the map.  Also takes the vehicle event
    /// messages and positions them on the map.
    /// </summary>
    public class RoadwayCtrl : Control
    {
        #region Private Members

        /// <summary>
        /// Back buffer that OnPaint composes each frame before copying the clipped part to the
        /// screen. It is one pixel wider and taller than the client area.
        /// </summary>
        private Bitmap _bitmap;
        /// <summary>
        /// Holds vehicles moving left. OnPaint copies only the left half of this buffer (left of
        /// the beam) back onto _bitmap, so boxes drawn here on the right half never show.
        /// </summary>
        private Bitmap _leftScreen;
        /// <summary>
        /// Holds vehicles moving right or both ways. Only its right half is copied back onto
        /// _bitmap, so these boxes are cut off at the beam line.
        /// </summary>
        private Bitmap _rightScreen;
        private bool _autoLanesHidden = false;
        /// <summary>
        /// Set by SelectLane and cleared once it has been used. While true, the next UpdateRoadway
        /// removes the selected lane's original bins from the working list, or the ModifiedLane
        /// setter removes the first adjoining working lane instead.
        /// </summary>
        private bool _preserveRoadwayList = false;
        private bool _showCompass = false;
        private bool _showLaneDirections;
        private bool _showLaneNames;
        private bool _useClickMarks;
        private bool _useLaneDirection;
        /// <summary>
        /// Colour used to erase click marks. The constructor sets it to the initial BackColor and
        /// does not update it if BackColor changes later.
        /// </summary>
        private Color _backBrush;
        /// <summary>
        /// Colour of the text drawn on vehicle boxes. DrawCurrentVehicles switches it to white on
        /// red boxes and back to black on all others.
        /// </summary>
        private Color _speedBrush;
        private Color _vehBrush;
        private Font _font;
        private Icon _clickMarkIcon;
        private Bitmap _compassNorth;
        private Bitmap _compassSouth;
        private Bitmap _compassEast;
        private Bitmap _compassWest;
        private Bitmap _rightDirArw;
        private Bitmap _leftDirArw;
        private Bitmap _biDirArw;
        private Bitmap _arrowGreen;
        private Bitmap _arrowRightYellow;
        private Bitmap _arrowLeftYellow;
        private Bitmap _arrowRightRed;
        private Bitmap _arrowLeftRed;
        private Bitmap _questionMark;
        private Bitmap _currentAlignmentImage = null;
        /// <summary>
        /// Time of the last alignment calculation. The constructor sets it one day in the past so
        /// that the first painted frame calculates at once.
        /// </summary>
        private DateTime _lastAlignmentCalculated;
        /// <summary>
        /// The last calculated alignment value.
        /// </summary>
        private float _lastAlignmentValue;
        /// <summary>
        /// Used to determine whether or not the alignment calculation succeeded or not and 
        /// whether or not there are any valid centroids.
        /// </summary>
        private bool _containsValidCentroids = false;

        /// <summary>
        /// Lanes supplied through AutoLaneList. UpdateRoadway places them first in _roadwayLaneList
        /// unless _autoLanesHidden is set.
        /// </summary>
        LaneList _autoLaneList;
        /// <summary>
        /// Lane layout as of the last InvalidateRoadwayCfg call. It is compared with
        /// _roadwayLaneList to find which screen rows changed.
        /// </summary>
        LaneList _lastInvalidatedList;
        /// <summary>
        /// Merged list that is drawn, made from auto lanes, working lanes and the modified lane.
        /// UpdateRoadway rebuilds it on every lane change.
        /// </summary>
        LaneList _roadwayLaneList;
        /// <summary>
        /// Lanes supplied through SavedLaneList or SavedLaneListAdd. None of the drawing code in
        /// this class reads it.
        /// </summary>
        LaneList _savedLaneList;
        /// <summary>
        /// The state to return to on UndoLastChange. It is either a copy taken before an edit or,
        /// after a swap, the former working list object itself.
        /// </summary>
        LaneList _undoLaneList;
        /// <summary>
        /// Snapshot of the working list taken in SelectLane. DeselectLane compares it with the
        /// result to decide whether the edit counts as an undoable change.
        /// </summary>
        LaneList _tmpUndoList;
        /// <summary>
        /// Lanes edited by the user, apart from the lane currently being modified. These lanes are
        /// saved by SaveToFile.
        /// </summary>
        LaneList _workingLaneList;
        /// <summary>
        /// Screen area of the alignment indicator, invalidated each time the alignment is
        /// recalculated.
        /// </summary>
        Rectangle _alignmentRectangle;
        /// <summary>
        /// Lane being edited, held apart from the working list until DeselectLane commits it. Null
        /// when no lane is selected.
        /// </summary>
        private HDLane _modifiedLane;
        Orientation _compass;
        /// <summary>
        /// Top-left corner of the click-mark icon in control pixels. The value (-100,-100) means no
        /// mark is shown; the same holds for _prevClickMark.
        /// </summary>
        private Point _curClickMark;
        private Point _prevClickMark;
        /// <summary>
        /// Vehicle events animated on the map. UpdateVehicleArrays sets each event's CurrentRect,
        /// and DrawCurrentVehicles paints those rectangles.
        /// </summary>
        public VehEventlist _eventlist;
        /// <summary>
        /// Events used for the alignment average, replaced as a whole by UpdateRecentVehicles.
        /// </summary>
        public List<VehEvent> _recentVehicleEvents;
        /// <summary>
        /// Near edge of the allowed beam. It is compared directly with bins, and with lane ranges
        /// after converting metres to feet. It is also the distance from the bottom row to the
        /// lower blinder.
        /// </summary>
        private int _beamOffset;
        /// <summary>
        /// Length of the allowed beam from _beamOffset outward, in the same units. Its far edge is
        /// _beamOffset plus _beamWidth (bin 250 by default).
        /// </summary>
        private int _beamWidth;
        private bool _showBeamBlinders = false;

        #endregion

        #region Delegate Methods

        /// <summary>
        /// Handler for roadway clicks. The lanes argument is null when the click hits no indexed
        /// lane, and the lane argument then comes from GetLaneAtBin.
        /// </summary>
        public delegate void RoadwayMouseEvent(object sender, int binSelected, LaneList lanes, HDLane lane);

        /// <summary>
        /// Handler for compass clicks. It receives the orientation after rotation.
        /// </summary>
        public delegate void RoadwayCompassEvent(Orientation orientation);

        /// <summary>
        /// Signature for UpdateTraffic, which the constructor points at UpdateVehicleEvents.
        /// </summary>
        public delegate void RoadwayUpdateDelegate();

        /// <summary>
        /// Handler called from DrawBeamBlinders during each paint in which blinders are drawn. The
        /// instruction passed is "drawBlinders".
        /// </summary>
        public delegate void RoadwayBeamBlindersEvent(object sender, string instruction);

        #endregion

        #region Events

        /// <summary>
        /// Raised when the user clicks on the roadway.  Passes the selected bin,
        /// a copy of the current roadway lanes and the lane that was clicked.
        /// </summary>
        public event RoadwayMouseEvent RoadwayMouseUp;

        /// <summary>
        /// This is the function that gets called when the compass has been clicked.
        /// Called from MouseUp whenever we detect that the compass was clicked on.
        /// </summary>
        public event RoadwayCompassEvent RoadwayCompassClick;

        /// <summary>
        /// This is the function that gets called to display the beam blinders.
        /// </summary>
        public event RoadwayBeamBlindersEvent RoadwayBlinderDraw;

        #endregion

        #region Normal Members/Constructors

        /// <summary>
        /// True when the absolute value of the current alignment average reaches
        /// OUT_OF_RANGE_CENTROID. Each read recalculates from _recentVehicleEvents and ignores the
        /// half-second cache used for drawing.
        /// </summary>
        public bool IsExtremelyMisaligned
        {
            get
            {
                // Receives the valid-centroid flag, which this property does not use.
                bool b;
                return Math.Abs(CalculateAverageAlignmentInfo(out b)) >= LaneSetupJobConstants.OUT_OF_RANGE_CENTROID;
            }
        }
        /// <summary>
        /// The number of detection lanes that are visible on the roadway.
        /// </summary>
        public int ActiveLanesVisible
        {
            get
            {
                // Counts lanes in the merged roadway list whose state is LANE_AUTO. Both lists are
                // walked in full; an empty list gives 0.
                int activeLanesVisible = 0;

                // Guard kept for clarity only: the loop below would also give 0 on an empty list.
                if (_roadwayLaneList.Count > 0)
                {
                    for (int i = 0; i < _roadwayLaneList.Count; i++)
                    {
                        if (_roadwayLaneList.GetLane(i).State == LaneState.LANE_AUTO)
                        {
                            activeLanesVisible++;
                        }
                    }
                }
                return activeLanesVisible;
            }
        }

        /// <summary>
        /// Used to tell the setup job if we have decided to instruct
        /// the sensor to draw the image on the sensor device, or on the PC itself.
        /// </summary>
        public bool DrawRoadwayGrip { get; set; }

        /// <summary>
        /// Used to tell the setup job if we want to show the alignment on the PC.
        /// </summary>
        public bool ShowAlignment { get; set; }

        /// <summary>
        /// Before sending data down to the sensor, we make
        /// this property check for nulls.
        /// </summary>
        public LaneList AutoLaneList
        {
            get
            {
                // Creates the list on first use so callers never receive null.
                if (_autoLaneList == null)
                {
                    _autoLaneList = new LaneList();
                }
                return _autoLaneList;
            }

            set
            {
                if (_autoLaneList == null)
                {
                    _autoLaneList = new LaneList();
                }
                // Passes value to CopyList on the control's own list instead of keeping the
                // caller's reference. The roadway is then rebuilt with an incremental, diff-based
                // repaint.
                _autoLaneList.CopyList(value);
                UpdateRoadway(false);
            }
        }
        public bool AutoLanesHidden
        {
            get { return _autoLanesHidden; }
            set
            {
                // Changing visibility rebuilds the roadway with a full Refresh, because auto lanes
                // can cover any number of rows.
                _autoLanesHidden = value;
                UpdateRoadway(true);
            }
        }
        public int AutoLanesVisible
        {
            get
            {
                // Counts lanes in the merged list whose state is LANE_MANUAL.
                int autoLanesVisible = 0;

                if (_roadwayLaneList.Count > 0)
                {
                    for (int i = 0; i < _roadwayLaneList.Count; i++)
                    {
                        if (_roadwayLaneList.GetLane(i).State == LaneState.LANE_MANUAL)
                        {
                            autoLanesVisible++;
                        }
                    }
                }
                return autoLanesVisible;
            }
        }
        /// <summary>
        /// Used to tell the setup job if we have the beam blinders visible.
        /// </summary>
        public bool ShowBeamBlinders
        {
            get { return _showBeamBlinders; }
            // Only stores the flag. The blinders change on screen at the next paint, and only when
            // the licence does not allow the full beam width.
            set { _showBeamBlinders = value; }
        }
        /// <summary>
        /// Exposed Property for this control. Get or set the beam offset.
        /// </summary>
        public int BeamOffset
        {
            get { return _beamOffset; }
            // No repaint happens here; callers must invalidate the control to show a new beam
            // window. Working lanes edited through ModifiedLane are clamped to this window.
            set { _beamOffset = value; }
        }
        /// <summary>
        /// Exposed Property for this control. Get or set the beam width.
        /// </summary>
        public int BeamWidth
        {
            get { return _beamWidth; }
            set { _beamWidth = value; }
        }

        public Orientation Compass
        {
            get { return _compass; }
            // Setting the orientation repaints only the compass area at logical (100,3) with size
            // 36x36.
            set
            {
                _compass = value;
                // MultiAdjust converts logical coordinates into scaled control pixels, which
                // Invalidate expects.
                Invalidate(BaseGlobals.MultiAdjust(100, 3, 36, 36));
            }
        }
        public Point CurClickMark
        {
            get { return _curClickMark; }
        }
        /// <summary>
        /// When true, vehicle boxes are drawn at the centre of the lane that holds them instead of
        /// at their raw range bin.
        /// </summary>
        public bool DrawInLanes { get; set; }
        public bool HideInvalidSpeeds { get; set; }
        public HDLane ModifiedLane
        {
            get { return _modifiedLane; }
            set
            {
                // Chooses between a full Refresh (true) and a diff-based repaint (false) at the
                // end of the setter.
                bool eraseExistingGrip = false;
                // Clamping and edge joining only run when a lane was already being modified. The
                // first assignment after DeselectLane or UndoLastChange stores the value
                // unchanged.
                if (_modifiedLane != null)
                {
                    //  If we've created a new lane and it's detection state is LANE_WORKING,
                    //  make sure to erase the existing grip.  Only do this if the state of the 
                    //  Lane we're changing is in it's initial 'GRIP OFF' state (LANE_MASK).
                    if (_modifiedLane.State == LaneState.LANE_MASK)
                    {
                        eraseExistingGrip = true;
                    }

                    // A working lane is clamped to the beam window and snapped to the edges of
                    // adjoining working lanes.
                    if (value.State == LaneState.LANE_WORKING)
                    {
                        // FarBin is compared in bin units, but FarRange is written in the user's
                        // unit. In metric or UK mode, feet are divided by 3.2808399 feet per
                        // metre. For example, offset 0 and width 250 give a far range of about
                        // 76.2 m.
                        if (value.FarBin > _beamOffset + _beamWidth)
                        {
                            if (HDDriver.IsMetric || HDDriver.UseUKMeasurement)
                            {
                                value.FarRange = (((_beamOffset + _beamWidth) / 3.2808399));
                            }
                            else
                            {
                                value.FarRange = _beamOffset + _beamWidth;
                            }
                        }
                        // The same clamp applied to the near edge: a near bin below _beamOffset
                        // moves up to the beam's near edge.
                        if (value.NearBin < _beamOffset)
                        {
                            if (HDDriver.IsMetric || HDDriver.UseUKMeasurement)
                            {
                                value.NearRange = (_beamOffset / 3.2808399);
                            }
                            else
                            {
                                value.NearRange = _beamOffset;
                            }
                        }

                        //  Now I will finally go through the list and compare all
                        //  edges of this working lane against all other working lanes.
                        //  Value has ALREADY been set in the property settings above.
                        for (int i = 0; i < _workingLaneList.Count; i++)
                        {
                            HDLane curWorkingLane = _workingLaneList.GetLane(i);
                            if (curWorkingLane.State == LaneState.LANE_WORKING)
                            {
                                if (curWorkingLane.NearBin == value.FarBin)
                                {
                                    value.FarRange = curWorkingLane.FarRange;
                                    if (_preserveRoadwayList)
                                    {
                                        // The post-decrement keeps the loop index on the element
                                        // that moves into the removed slot.
                                        _workingLaneList.RemoveLane(i--);
                                        _preserveRoadwayList = false;
                                    }
                                }
                                else if (curWorkingLane.FarBin == value.NearBin)
                                {
                                    value.NearRange = curWorkingLane.NearRange;
                                    if (_preserveRoadwayList)
                                    {
                                        _workingLaneList.RemoveLane(i--);
                                        _preserveRoadwayList = false;
                                    }
                                }
                            }
                        }
                    }
                }
                // Stores a new HDLane built from value rather than the caller's object.
                // UpdateRoadway then adds it to the merged list unless it is a mask or manual
                // lane.
                _modifiedLane = new HDLane(value);
                UpdateRoadway(eraseExistingGrip);
                
            }
        }
        public LaneList RoadwayLaneList
        {
            get
            {
                // Created on demand; InitializeLaneLists also replaces it with a fresh list.
                if (_roadwayLaneList == null)
                {
                    _roadwayLaneList = new LaneList();
                }
                return _roadwayLaneList;
            }
        }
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
                if (_savedLaneList == null)
                {
                    _savedLaneList = new LaneList();
                }
                // Copies value's lanes into the control's list; nothing is repainted.
                _savedLaneList.CopyList(value);
            }
        }
        public bool ShowCompass
        {
            get { return _showCompass; }
            set
            {
                // Repaints only when the value actually changes, so repeated assignments cost
                // nothing.
                if (_showCompass != value)
                {
                    _showCompass = value;
                    Invalidate(BaseGlobals.MultiAdjust(100, 3, 36, 36));
                }
            }
        }
        public bool ShowLaneDirections
        {
            get { return _showLaneDirections; }
            set
            {
                // A change triggers UpdateRoadway(true), which rebuilds the merged list and forces
                // a synchronous full Refresh.
                if (_showLaneDirections != value)
                {
                    _showLaneDirections = value;
                    UpdateRoadway(true);
                }
            }
        }
        public bool ShowLaneNames
        {
            get { return _showLaneNames; }
            set
            {
                // A change rebuilds the roadway and forces a full Refresh, because names can
                // appear or disappear on every lane.
                if (_showLaneNames != value)
                {
                    _showLaneNames = value;
                    UpdateRoadway(true);
                }
            }
        }
        public bool UseClickMarks
        {
            get { return _useClickMarks; }
            // When false, clicks no longer place or erase marks, but a mark that is already set
            // stays stored.
            set { _useClickMarks = value; }
        }
        public bool UseLaneDirection
        {
            // When true, vehicle boxes take their side of the beam from the direction of their
            // LANE_AUTO lane instead of only from the event's own Direction value.
            get { return _useLaneDirection; }
            set { _useLaneDirection = value; }
        }
        /// <summary>
        /// The first character of a localized word (Speed, Length, Class or Alignment) chooses
        /// which value is printed on vehicle boxes. A space turns the text off.
        /// </summary>
        public char VehicleChar { get; set; }
        public LaneList WorkingLaneList
        {
            get
            {
                if (_workingLaneList == null)
                {
                    _workingLaneList = new LaneList();
                }
                return _workingLaneList;
            }
            set
            {
                if (_workingLaneList == null)
                {
                    _workingLaneList = new LaneList();
                }
                // Copies value's lanes into the existing list, so any reference held elsewhere,
                // such as the undo list after a swap, sees the new contents.
                _workingLaneList.CopyList(value);
            }
        }
        /// <summary>
        /// While false, WorkingLaneListAdd also adds each lane to the undo list, so undo starts
        /// from the same lanes.
        /// </summary>
        public bool UndoLaneListCreated { get; set; }

        /// <summary>
        /// Public delegate field rather than an event. Callers invoke it to step the vehicle
        /// animation; by default it calls UpdateVehicleEvents.
        /// </summary>
        public RoadwayUpdateDelegate UpdateTraffic;

        #endregion
        
        #region Constructors

        public RoadwayCtrl()
        {
            BackColor = Color.FromArgb(228, 211, 129); //backgroundColor
            _eventlist = new VehEventlist();
            _recentVehicleEvents = new List<VehEvent>();
            // Taken from the initial BackColor so that click marks are erased in the roadway's
            // background colour.
            _backBrush = BackColor;
            _vehBrush = Color.FromArgb(0, 255, 255);
            _speedBrush = Color.Black;
            // Shows speeds by default, using the first letter of the localized word for speed.
            VehicleChar = SSMHDStrings.STR("Speed")[0];
            DrawInLanes = false;
            _autoLanesHidden = false;
            _useLaneDirection = false;
            _showLaneNames = true;
            _showLaneDirections = true;
            _compass = Orientation.north;
            _showCompass = false;
            _showBeamBlinders = false;
            _beamOffset = 0;
            // The default beam spans bins 0 to 250, the whole map height.
            _beamWidth = 250;
            DrawRoadwayGrip = false;
            ShowAlignment = false;
            _lastAlignmentCalculated = DateTime.Now.AddDays(-1);
            // Area around the alignment icon, which is drawn at logical (69,202) and invalidated
            // whenever the alignment is recalculated.
            _alignmentRectangle = BaseGlobals.MultiAdjust(60, 200, 115, 55);
            _font = new Font("Tahoma", 7, FontStyle.Bold);

            // Size is given in logical units and scaled by MultiAdjust. The 250 logical rows match
            // the 250 bins.
            Width = BaseGlobals.MultiAdjust(198 + 38);
            Height = BaseGlobals.MultiAdjust(250);
            // Buffers are one pixel larger than the client area so that drawing at the last row or
            // column still lands inside the bitmap.
            _bitmap = new Bitmap(ClientRectangle.Width + 1, ClientRectangle.Height + 1);
            _leftScreen = new Bitmap(ClientRectangle.Width + 1, ClientRectangle.Height + 1);
            _rightScreen = new Bitmap(ClientRectangle.Width + 1, ClientRectangle.Height + 1);
            // Sets the default animation step that outside callers reach through UpdateTraffic.
            UpdateTraffic = UpdateVehicleEvents;
            MouseUp += RoadwayCtrlClick;
            Assembly myAssembly = Assembly.GetExecutingAssembly();
            // Loads the click-mark icon at 13x13, the same size the mark drawing and erasing code
            // assumes.
            Stream myStream = myAssembly.GetManifestResourceStream("SSMHDJobs.LanesJob.Graphics.clickMark.ico");
            _clickMarkIcon = new Icon(myStream, 13, 13);
            // (-100,-100) is the "no mark" value that every click-mark method checks before
            // drawing or erasing.
            _prevClickMark = new Point(-100, -100);
            _curClickMark = new Point(-100, -100);
            _useClickMarks = true;
            ArrayList al = new ArrayList();
            // ZoomFactor 1, 2 or 3 selects the S, M or L variant of each image. Any other zoom
            // value would index past the three names added below.
            int bitmapIndex = (int)BaseGlobals.ZoomFactor - 1;
            al.Add("SSMHDJobs.LanesJob.Graphics.questionMarkS.png");
            al.Add("SSMHDJobs.LanesJob.Graphics.questionMarkM.png");
            al.Add("SSMHDJobs.LanesJob.Graphics.questionMarkL.png");
            myStream = myAssembly.GetManifestResourceStream((string)al[bitmapIndex]);
            _questionMark = new Bitmap(myStream);
            al.Clear();
            al.Add("SSMHDJobs.LanesJob.Graphics.BiDirArwS.png");
            al.Add("SSMHDJobs.LanesJob.Graphics.BiDirArwM.png");
            al.Add("SSMHDJobs.LanesJob.Graphics.BiDirArwL.png");
            myStream = myAssembly.GetManifestResourceStream((string)al[bitmapIndex]);
            _biDirArw = new Bitmap(myStream);
            al.Clear();
            al.Add("SSMHDJobs.LanesJob.Graphics.leftDirArwS.png");
            al.Add("SSMHDJobs.LanesJob.Graphics.leftDirArwM.png");
            al.Add("SSMHDJobs.LanesJob.Graphics.leftDirArwL.png");
            myStream = myAssembly.GetManifestResourceStream((string)al[bitmapIndex]);
            _leftDirArw = new Bitmap(myStream);
            al.Clear();
            al.Add("SSMHDJobs.LanesJob.Graphics.rightDirArwS.png");
            al.Add("SSMHDJobs.LanesJob.Graphics.rightDirArwM.png");
            al.Add("SSMHDJobs.LanesJob.Graphics.rightDirArwL.png");
            myStream = myAssembly.GetManifestResourceStream((string)al[bitmapIndex]);
            _rightDirArw = new Bitmap(myStream);
            al.Clear();
            al.Add("SSMHDJobs.LanesJob.Graphics.ArwLgGrnS.png");
            al.Add("SSMHDJobs.LanesJob.Graphics.ArwLgGrnM.png");
            al.Add("SSMHDJobs.LanesJob.Graphics.ArwLgGrnL.png");
            myStream = myAssembly.GetManifestResourceStream((string)al[bitmapIndex]);
            _arrowGreen = new Bitmap(myStream);
            al.Clear();
            al.Add("SSMHDJobs.LanesJob.Graphics.ArwLgRedLftS.png");
            al.Add("SSMHDJobs.LanesJob.Graphics.ArwLgRedLftM.png");
            al.Add("SSMHDJobs.LanesJob.Graphics.ArwLgRedLftL.png");
            myStream = myAssembly.GetManifestResourceStream((string)al[bitmapIndex]);
            _arrowLeftRed = new Bitmap(myStream);
            al.Clear();
            al.Add("SSMHDJobs.LanesJob.Graphics.ArwLgYelLftS.png");
            al.Add("SSMHDJobs.LanesJob.Graphics.ArwLgYelLftM.png");
            al.Add("SSMHDJobs.LanesJob.Graphics.ArwLgYelLftL.png");
            myStream = myAssembly.GetManifestResourceStream((string)al[bitmapIndex]);
            _arrowLeftYellow = new Bitmap(myStream);
            al.Clear();
            al.Add("SSMHDJobs.LanesJob.Graphics.ArwLgRedRtS.png");
            al.Add("SSMHDJobs.LanesJob.Graphics.ArwLgRedRtM.png");
            al.Add("SSMHDJobs.LanesJob.Graphics.ArwLgRedRtL.png");
            myStream = myAssembly.GetManifestResourceStream((string)al[bitmapIndex]);
            _arrowRightRed = new Bitmap(myStream);
            al.Clear();
            al.Add("SSMHDJobs.LanesJob.Graphics.ArwLgYelRtS.png");
            al.Add("SSMHDJobs.LanesJob.Graphics.ArwLgYelRtM.png");
            al.Add("SSMHDJobs.LanesJob.Graphics.ArwLgYelRtL.png");
            myStream = myAssembly.GetManifestResourceStream((string)al[bitmapIndex]);
            _arrowRightYellow = new Bitmap(myStream);
            al.Clear();
            al.Add("SSMHDJobs.LanesJob.Graphics.CompassNorthS.png");
            al.Add("SSMHDJobs.LanesJob.Graphics.CompassNorthM.png");
            al.Add("SSMHDJobs.LanesJob.Graphics.CompassNorthL.png");
            myStream = myAssembly.GetManifestResourceStream((string)al[bitmapIndex]);
            _compassNorth = new Bitmap(myStream);
            al.Clear();
            al.Add("SSMHDJobs.LanesJob.Graphics.CompassSouthS.png");
            al.Add("SSMHDJobs.LanesJob.Graphics.CompassSouthM.png");
            al.Add("SSMHDJobs.LanesJob.Graphics.CompassSouthL.png");
            myStream = myAssembly.GetManifestResourceStream((string)al[bitmapIndex]);
            _compassSouth = new Bitmap(myStream);
            al.Clear();
            al.Add("SSMHDJobs.LanesJob.Graphics.CompassEastS.png");
            al.Add("SSMHDJobs.LanesJob.Graphics.CompassEastM.png");
            al.Add("SSMHDJobs.LanesJob.Graphics.CompassEastL.png");
            myStream = myAssembly.GetManifestResourceStream((string)al[bitmapIndex]);
            _compassEast = new Bitmap(myStream);
            al.Clear();
            al.Add("SSMHDJobs.LanesJob.Graphics.CompassWestS.png");
            al.Add("SSMHDJobs.LanesJob.Graphics.CompassWestM.png");
            al.Add("SSMHDJobs.LanesJob.Graphics.CompassWestL.png");
            myStream = myAssembly.GetManifestResourceStream((string)al[bitmapIndex]);
            _compassWest = new Bitmap(myStream);
        }

        #endregion

        #region Events & Event Handlers

        protected void RoadwayCtrlClick(System.Object sender, MouseEventArgs e)
        {
            // unscale mouse position coordinates
            if (e.Button == MouseButtons.Left)
            {
                // Clicks below the last logical row are ignored, because the row would not map to
                // a bin from 0 to 249.
                if (e.Y < 0 || e.Y > BaseGlobals.MultiAdjust(249))
                {
                    return;
                }

                if (_showCompass)
                {
                    // The compass hit area is a little larger than the 36x36 region that Compass
                    // and ShowCompass invalidate.
                    Rectangle rt = BaseGlobals.MultiAdjust(96, 3, 40, 41);
                    if (rt.Contains(new Point(e.X, e.Y)))
                    {
                        // Each click turns the compass one step: north to west, west to south,
                        // south to east, east to north.
                        switch (_compass)
                        {
                            case Orientation.north:
                                _compass = Orientation.west;
                                break;
                            case Orientation.south:
                                _compass = Orientation.east;
                                break;
                            case Orientation.east:
                                _compass = Orientation.north;
                                break;
                            case Orientation.west:
                                _compass = Orientation.south;
                                break;
                        }
                        if (RoadwayCompassClick != null)
                        {
                            RoadwayCompassClick(_compass);
                        }
                        // Returning here keeps a compass click from also being treated as a click
                        // on a roadway bin.
                        Invalidate(BaseGlobals.MultiAdjust(96, 3, 42, 42));
                        return;
                    }
                }
                // Removes the zoom and DPI scaling and flips the axis. With ZoomFactor 2 and
                // DpiFactor 1, a click at y = 100 gives 250 - 50 = bin 200.
                int binSelected = 250 - (int)(e.Y / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));
                // Moves the mark up and left by 6 scaled pixels, which is about half the 13-pixel
                // icon, so the icon centres on the click.
                int offset = BaseGlobals.MultiAdjust(6);
                _prevClickMark = _curClickMark;
                _curClickMark.X = e.X - offset;
                _curClickMark.Y = e.Y - offset;
                // Draws the new mark straight into the back buffer and erases the previous one,
                // then invalidates only those small areas.
                DrawClickMark();
                // An index of -1 means no indexed lane covers the bin. Handlers then get a null
                // list and the lane that GetLaneAtBin returns for that bin.
                int i = _roadwayLaneList.GetLaneIndex(binSelected);
                if (i == -1 && RoadwayMouseUp != null)
                {
                    RoadwayMouseUp(this, binSelected, null, _roadwayLaneList.GetLaneAtBin(binSelected));
                    return;
                }
                // Handlers get a new LaneList built from the roadway list and a lane taken from
                // it, not the control's own list.
                LaneList test = new LaneList(_roadwayLaneList);
                HDLane lane = test.GetLaneReference(i);
                if (RoadwayMouseUp != null && lane != null)
                {
                    RoadwayMouseUp(this, binSelected, test, lane);
                }

            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // We want to do our own drawing on top of this bitmap, which will in turn be drawn
            // onto the screen.
            // With this bitmap set, Graphics g, when defined later in this function, is automatically
            // pointing to Bitmap bitmap because the size of bitmap determines the drawing area covered by g.
            Graphics g = Graphics.FromImage(_bitmap);
            Graphics flg = Graphics.FromImage(_leftScreen);
            Graphics frg = Graphics.FromImage(_rightScreen);

            // The lane background is redrawn from scratch on every paint, which wipes out the
            // previous frame's vehicle boxes and overlays.
            DrawRoadwayCfg(ref g);

            DrawLaneNames(ref g);
            // Both vehicle buffers start from the same roadway image, so the half taken from each
            // one still shows the lanes.
            flg.DrawImage(_bitmap, 0, 0);
            frg.DrawImage(_bitmap, 0, 0);

            DrawCurrentVehicles(ref flg, ref frg);
            // Takes the right half from the right-moving buffer and the left half from the
            // left-moving buffer. Each vehicle is therefore shown only on its own side of the
            // beam.
            g.DrawImage(_rightScreen, _bitmap.Width / 2, 0, new Rectangle(_rightScreen.Width / 2, 0, _rightScreen.Width / 2, _rightScreen.Height), GraphicsUnit.Pixel);
            g.DrawImage(_leftScreen, 0, 0, new Rectangle(0, 0, _leftScreen.Width / 2, _leftScreen.Height), GraphicsUnit.Pixel);
            // Overlays drawn after the vehicles, so arrows, blinders, the beam line, compass,
            // click mark and alignment icon stay visible above the boxes.
            DrawLaneDirections(ref g);
            DrawBeamBlinders(ref g);
            DrawBeam(ref g);
            DrawCompass(ref g);
            DrawClickMark(ref g);
            DrawAlignment(ref g);
            g.Dispose();
            flg.Dispose();
            frg.Dispose();
            // Copies only the invalidated clip region from the back buffer, using the same
            // coordinates for source and destination.
            e.Graphics.DrawImage(_bitmap, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle, GraphicsUnit.Pixel); // redraw our bitmap on the screen
        }
        /// <summary>
        /// Fixing a subtle issue that was present when moving between LaneSetup and PlayBackMode.
        /// If we don't fix this, then when user moves between the two the transparency will
        /// get all wonky.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs e)
        {
            
        }
        #endregion

        #region Normal Functions
        /// <summary>
        /// Averages the horizontal centroid of recent vehicles. Each lane is averaged first and the
        /// lane averages are then averaged, so every lane counts equally. For example, lane A with
        /// 4 and 6 gives 5, lane B with 20 gives 20, and the result is 12.5.
        /// </summary>
        private float CalculateAverageAlignmentInfo(out bool containsValidCentroids)
        {
            containsValidCentroids = false;
            bool hasADetectionLane = false;
            // If any LANE_AUTO lane exists, only events in such lanes are counted below; otherwise
            // events in every lane count.
            for (int i = 0; i < _roadwayLaneList.Count; i++)
            {
                if (_roadwayLaneList.GetLane(i).State == LaneState.LANE_AUTO)
                {
                    hasADetectionLane = true;
                    break;
                }
            }

            // With no recent events there is nothing to average, so the missing-centroid value is
            // returned and the output flag stays false.
            if (_recentVehicleEvents == null || _recentVehicleEvents.Count < 1)
            {
                return LaneSetupJobConstants.MISSING_CENTROID;
            }

            //  Create a dictionary to capture all different lane animation 'buckets' and 
            //  store the events that occurred in that bucket, limiting the maximum events 
            //  generated to the defined constants value.
            Dictionary<string, List<float>> dictionaryOfMovingEvents = new Dictionary<string, List<float>>();

            foreach (VehEvent veh in _recentVehicleEvents)
            {
                // Lanes are grouped by their Description text. Events in lanes with an empty
                // description are skipped, and lanes with the same name share one group.
                HDLane lane = _roadwayLaneList.GetLaneAtBin(veh.Range);
                if (hasADetectionLane && lane.State != LaneState.LANE_AUTO)
                {
                    continue;
                }
                if (!string.IsNullOrEmpty(lane.Description))
                {
                    if (!dictionaryOfMovingEvents.ContainsKey(lane.Description))
                    {
                        dictionaryOfMovingEvents.Add(lane.Description, new List<float>());
                    }
                    // Each lane keeps at most MAX_EVENTS_FOR_AVERAGE centroids. Later events
                    // beyond that limit are ignored, so the first events in the list decide that
                    // lane's average.
                    if (dictionaryOfMovingEvents[lane.Description].Count < LaneSetupJobConstants.MAX_EVENTS_FOR_AVERAGE)
                    {
                        // Set only when at least one centroid is stored. A missing-centroid result
                        // with the flag true cannot occur, because any stored centroid also
                        // creates a group.
                        containsValidCentroids = true;
                        dictionaryOfMovingEvents[lane.Description].Add(veh.Centroid);
                    }
                }
            }

            //  Now go through the list and calculate an 'average' across all of the lanes.
            float TOTAL_AVERAGE = 0;

            foreach (List<float> list in dictionaryOfMovingEvents.Values)
            {
                float average = 0;
                foreach (float centroid in list)
                {
                    average += centroid;
                }
                // No list here can be empty, since a group is only created just before a value is
                // added to it, so the division is never by zero.
                TOTAL_AVERAGE += average / list.Count;
            }


            // Reached when every event was skipped, for example when all lanes lack a description.
            if (dictionaryOfMovingEvents.Values.Count <= 0)
            {
                return LaneSetupJobConstants.MISSING_CENTROID;
            }
            return TOTAL_AVERAGE / dictionaryOfMovingEvents.Values.Count;
        }

        public void UpdateRecentVehicles(List<VehEvent> recentVehEvents)
        {
            // Replaces the contents of the existing list, so the reference held in
            // _recentVehicleEvents never changes. Passing null just clears it.
            _recentVehicleEvents.Clear();
            if (recentVehEvents != null)
            {
                _recentVehicleEvents.AddRange(recentVehEvents);
            }
        }

        private void DrawAlignment(ref Graphics g)
        {
            if (!ShowAlignment)
            {
                return;
            }

            // Recalculates at most twice a second. Paints in between reuse the cached image and
            // the cached value.
            TimeSpan span = DateTime.Now - _lastAlignmentCalculated;
            if (span > TimeSpan.FromSeconds(0.5))
            {
                // The out argument updates _containsValidCentroids, which decides below whether
                // the cached image is drawn.
                float averageSpeed = CalculateAverageAlignmentInfo(out _containsValidCentroids);
                float averageSpeedMagnitude = Math.Abs(averageSpeed);
                _lastAlignmentCalculated = DateTime.Now;
                _lastAlignmentValue = averageSpeed;
                // Force the alignment rectangle to invalidate.
                Invalidate(_alignmentRectangle);

                //  A missing centroid means that nothing can be displayed.  A magnitude
                //  that is out of range displays a question mark.
                if (averageSpeed == LaneSetupJobConstants.MISSING_CENTROID)
                {
                    _currentAlignmentImage = null;
                    return;
                }
                else if (averageSpeedMagnitude >= LaneSetupJobConstants.OUT_OF_RANGE_CENTROID)
                {
                    // An out-of-range value shows the question mark and clears the cached image,
                    // so the arrow branch below draws nothing.
                    DisplayBadAlignment(g);
                    return;
                }
                else
                {
                    _currentAlignmentImage = GetAlignmentBitmap(averageSpeed, averageSpeedMagnitude);
                }
            }
            else if (Math.Abs(_lastAlignmentValue) >= LaneSetupJobConstants.OUT_OF_RANGE_CENTROID)
            {
                DisplayBadAlignment(g);
            }
            if (_containsValidCentroids)
            {
                try
                {
                    if (_currentAlignmentImage != null)
                    {
                        // The alignment image is kept at a fixed location so that it is never
                        // set any higher than the beam height.
                        Rectangle dstRect = new Rectangle(BaseGlobals.MultiAdjust(69), BaseGlobals.MultiAdjust(202), _currentAlignmentImage.Width, _currentAlignmentImage.Height);
                        // Define drawing attributes
                        ImageAttributes attr = new ImageAttributes();
                        // Pixels of colour (128,0,0) become transparent, so the arrow's background
                        // does not cover the roadway.
                        attr.SetColorKey(Color.FromArgb(128, 0, 0), Color.FromArgb(128, 0, 0));

                        // Draw the image with attributes
                        g.DrawImage(_currentAlignmentImage, dstRect, 0, 0, dstRect.Width, dstRect.Height, GraphicsUnit.Pixel, attr);
                    }
                }
                catch (Exception e)
                {
                    // A drawing failure is reported with the alignment value that caused it
                    // instead of ending the paint.
                    MessageBox.Show(e.Message + " " + _lastAlignmentValue, "Roadway Image Error");
                }
            }
        }

        private void DisplayBadAlignment(Graphics g)
        {
            // Clearing the cached arrow means the question mark stays on screen until a later
            // recalculation gives an in-range value.
            _currentAlignmentImage = null;
            Rectangle dstRect = new Rectangle(BaseGlobals.MultiAdjust(69), BaseGlobals.MultiAdjust(202), _questionMark.Width, _questionMark.Height);
            // Define drawing attributes
            ImageAttributes attr = new ImageAttributes();
            attr.SetColorKey(Color.FromArgb(128, 0, 0), Color.FromArgb(128, 0, 0));

            // Draw the image with attributes
            g.DrawImage(_questionMark, dstRect, 0, 0, dstRect.Width, dstRect.Height, GraphicsUnit.Pixel, attr);
        }

        /// <summary>
        /// Picks the arrow by sign and size. A magnitude up to 10 gives green. Up to 30 gives
        /// yellow, and below OUT_OF_RANGE_CENTROID gives red, pointing left for a positive angle
        /// and right otherwise. For example, -25 gives the right yellow arrow.
        /// </summary>
        private Bitmap GetAlignmentBitmap(float angle, float magnitude)
        {
            if (angle > 0)
            {
                if (magnitude <= 10)
                {
                    return _arrowGreen;
                }
                else if (magnitude <= 30)
                {
                    return _arrowLeftYellow;
                }
                else if (magnitude < LaneSetupJobConstants.OUT_OF_RANGE_CENTROID)
                {
                    return _arrowLeftRed;
                }
            }
            else if (angle <= 0)
            {
                if (magnitude <= 10)
                {
                    return _arrowGreen;
                }
                else if (magnitude <= 30)
                {
                    return _arrowRightYellow;
                }
                else if (magnitude < LaneSetupJobConstants.OUT_OF_RANGE_CENTROID)
                {
                    return _arrowRightRed;
                }
            }
            // Reached for magnitudes at or above OUT_OF_RANGE_CENTROID. DrawAlignment treats a
            // null result as nothing to draw.
            return null;
        }

        #region Draw Functions
        public void DrawBeam()
        {
            // Draws the one-pixel beam line at logical x 117 straight onto the screen. It is not
            // kept in the back buffer and survives only until the next paint, which redraws it.
            Graphics g = CreateGraphics();
            BaseGlobals.FillRectangle(g, _vehBrush, 117, 0, 1, Height, false);
            g.Dispose();
        }

        private void DrawBeam(ref Graphics g)
        {
            BaseGlobals.FillRectangle(g, _vehBrush, 117, 0, 1, Height, false);
        }

        private void DrawClickMark()
        {
            if (!_useClickMarks)
                return;
            if (_curClickMark.X != -100 && _curClickMark.Y != -100)
            {
                // Mark coordinates are stored in scaled pixels but are divided back to logical
                // units here, because the BaseGlobals drawing helpers are given logical
                // coordinates.
                int posX = (int)(_curClickMark.X / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));
                int posY = (int)(_curClickMark.Y / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));
                Graphics g = Graphics.FromImage(_bitmap);
                BaseGlobals.DrawIcon(g, _clickMarkIcon, posX, posY, false, true);
                // Invalidates only the icon area, so the mark appears without a full repaint.
                Invalidate(BaseGlobals.MultiAdjust(posX, posY, 13, 13));
                if (_prevClickMark.X != -100 && _prevClickMark.Y != -100)
                {
                    posX = (int)(_prevClickMark.X / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));
                    posY = (int)(_prevClickMark.Y / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));
                    // Covers the previous mark with the stored background colour. This works only
                    // where the mark sat on bare background, not on a lane.
                    Rectangle rt = new Rectangle(posX, posY, 13, 13);
                    BaseGlobals.FillRectangle(g, _backBrush, rt, false);
                    Invalidate(BaseGlobals.MultiAdjust(rt));
                    // Clears the previous mark so it is erased only once.
                    _prevClickMark.X = -100;
                    _prevClickMark.Y = -100;
                }
                g.Dispose();
            }
        }
        
        private void DrawClickMark(ref Graphics g)
        {
            if (!_useClickMarks)
                return;
            // Called on every paint so that the mark survives the roadway layer being redrawn
            // underneath it.
            if (_curClickMark.X != -100 && _curClickMark.Y != -100)
            {
                int posX = (int)(_curClickMark.X / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));
                int posY = (int)(_curClickMark.Y / (BaseGlobals.ZoomFactor * BaseGlobals.DpiFactor));
                BaseGlobals.DrawIcon(g, _clickMarkIcon, posX, posY, false, true);
            }
        }
        
        public void DrawCompass(ref Graphics g)
        {
            // North is the default image; orientations not listed below keep it.
            Bitmap tmpBitmap = _compassNorth;

            if (_showCompass)
            {
                switch (_compass)
                {
                    case (Orientation.south):
                        tmpBitmap = _compassSouth;
                        break;
                    case (Orientation.east):
                        tmpBitmap = _compassEast;
                        break;
                    case (Orientation.west):
                        tmpBitmap = _compassWest;
                        break;
                }

                // Drawn at logical (100,3) at the bitmap's own size, inside the area that the
                // compass click and invalidate code uses.
                Rectangle dstRect = new Rectangle(BaseGlobals.MultiAdjust(100), BaseGlobals.MultiAdjust(3), tmpBitmap.Width, tmpBitmap.Height);
                // Define drawing attributes
                ImageAttributes attr = new ImageAttributes();
                attr.SetColorKey(Color.FromArgb(128, 0, 0), Color.FromArgb(128, 0, 0));

                // Draw the image with attributes
                g.DrawImage(tmpBitmap, dstRect, 0, 0, dstRect.Width, dstRect.Height, GraphicsUnit.Pixel, attr);
            }

        }

        public Color GetAlignmentColorForVehicle(VehEvent veh)
        {
            // Colours by alignment only when alignment is shown and the constant allows it;
            // otherwise every vehicle is aqua.
            if (ShowAlignment && LaneSetupJobConstants.DRAW_ALIGNMENT_COLOR_ON_VEHICLE)
            {
                // Truncating to an int makes 10.9 count as 10 (green) and 30.9 as 30 (yellow). The
                // exact limits are 11 and 31.
                int range = (int)Math.Abs(veh.Centroid);
                //  Red represents critical misalignment.
                if (range < 11)
                {
                    return Color.FromArgb(0, 255, 0);
                }
                else if (range < 31)
                {
                    return Color.FromArgb(240, 240, 0);
                }
                return Color.Red;
            }
            return Color.Aqua;
        }
        public void DrawCurrentVehicles(ref Graphics lg, ref Graphics rg)
        {
            int i;

            // Boxes entirely left of x 0 or starting beyond logical x 234 are skipped as off
            // screen.
            for (i = 0; i < _eventlist.Count; i++)
            {
                VehEvent ev = _eventlist.GetEvent(i);
                LaneDirection direction;
                if (ev.CurrentRect.X + ev.CurrentRect.Width >= 0)
                {
                    if (ev.CurrentRect.X <= 234)
                    {
                        // Event Direction 1 means left; every other value means right.
                        direction = (ev.Direction == 1) ? LaneDirection.LEFT : LaneDirection.RIGHT;
                        if (_useLaneDirection)
                        {
                            // With lane directions in use, the side comes from the vehicle's auto
                            // lane and is flipped for Direction 1. An unknown or two-way lane
                            // counts as right before the flip.
                            direction = GetActiveLaneDirection(ev.Lane);
                            if (direction == LaneDirection.NONE || direction == LaneDirection.BIDIRECTIONAL)
                            {
                                direction = LaneDirection.RIGHT;
                            }
                            if (ev.Direction == 1)
                                direction = direction == LaneDirection.LEFT ? LaneDirection.RIGHT : LaneDirection.LEFT;
                        }

                        // The text colour follows the box colour so labels stay readable: white on
                        // red, black otherwise.
                        if (GetAlignmentColorForVehicle(ev) == Color.Red)
                        {
                            _speedBrush = Color.White;
                        }
                        else
                        {
                            _speedBrush = Color.Black;
                        }
                        if (ev.CurrentRect.Width > 0)
                        {
                            if (ev.CurrentRect.Height > 0)
                            {
                                // The buffer chosen must match the half of the screen that OnPaint
                                // later copies for that direction, or the box will not appear.
                                if (direction == LaneDirection.LEFT)
                                {
                                    BaseGlobals.FillRectangle(lg, GetAlignmentColorForVehicle(ev), ev.CurrentRect, false);
                                }
                                else
                                {
                                    BaseGlobals.FillRectangle(rg, GetAlignmentColorForVehicle(ev), ev.CurrentRect, false);
                                }
                                string eventString = "";
                                if (VehicleChar == ' ')
                                    eventString = "";
                                else if (VehicleChar == SSMHDStrings.STR("Speed")[0])
                                {
                                    if (ev.ValidSpeed)
                                        eventString = ev.Speed.ToString();
                                }
                                else if (VehicleChar == SSMHDStrings.STR("Length")[0])
                                {
                                    eventString = ev.Length.ToString();
                                    if (HDDriver.IsMetric || HDDriver.UseUKMeasurement)
                                    {
                                        eventString = ev.LengthFloat.ToString("0");
                                    }
                                }
                                else if (VehicleChar == SSMHDStrings.STR("Class")[0])
                                    eventString = ev.Class.ToString();
                                else if (VehicleChar == SSMHDStrings.STR("Alignment")[0] && LaneSetupJobConstants.DEBUG_ALIGNMENT)
                                    eventString = ((int)ev.Centroid).ToString();
                                if (eventString.Length > 0)
                                {
                                    // Text is measured with the left buffer's Graphics; both
                                    // buffers have the same size, so the measurement holds for
                                    // either one.
                                    SizeF eventStringSize = lg.MeasureString(eventString, _font);
                                    // Left of the beam, the label is centred within DisplayLength
                                    // from the box's left edge. It is drawn only if it starts at
                                    // or left of x 116, on the left side.
                                    if (ev.CurrentRect.X < 116)
                                    {
                                        // Adding 0.5 before truncating rounds to the nearest pixel
                                        // for non-negative values. For example, a DisplayLength of
                                        // 30 and text width 15 gives 8.
                                        int x = (int)(((ev.DisplayLength - eventStringSize.Width) / 2) + 0.5);
                                        x = ev.CurrentRect.X + x;
                                        if (x <= 116)
                                        {
                                            if (direction == LaneDirection.LEFT)
                                            {
                                                BaseGlobals.DrawString(lg, eventString, _font, _speedBrush, x,
                                                    ev.CurrentRect.Y - 1, false);
                                            }
                                            else
                                            {
                                                BaseGlobals.DrawString(rg, eventString, _font, _speedBrush, x,
                                                    ev.CurrentRect.Y - 1, false);
                                            }
                                        }
                                    }
                                    else if (ev.CurrentRect.X > 117)
                                    {
                                        int x = (int)(((ev.DisplayLength - eventStringSize.Width) / 2) + 0.5);
                                        x = ev.CurrentRect.Right + x - ev.DisplayLength;
                                        if (x + eventStringSize.Width > 117)
                                        {
                                            if (direction == LaneDirection.LEFT)
                                            {
                                                BaseGlobals.DrawString(lg, eventString, _font, _speedBrush, x, ev.CurrentRect.Y - 1, false);
                                            }
                                            else
                                            {
                                                BaseGlobals.DrawString(rg, eventString, _font, _speedBrush, x, ev.CurrentRect.Y - 1, false);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        public void DrawLaneDirections(ref Graphics g)
        {
            if (_showLaneDirections && RoadwayLaneList.Count > 0)
            {
                for (int i = 0; i < _roadwayLaneList.Count; i++)
                {
                    HDLane lane = _roadwayLaneList.GetLane(i);
                    if ((lane.State != LaneState.LANE_WORKING) && (lane.State != LaneState.LANE_MASK))
                    {
                        // Arrows are drawn only on lanes more than 7 bins wide, which leaves room
                        // for the image.
                        if (lane.FarBin - lane.NearBin > 7)
                        {
                            int tmpFarBin = 249 - lane.FarBin;
                            int tmpNearBin = 249 - lane.NearBin;
                            // Centres the arrow on the lane's middle row, then moves it up 4. For
                            // example, far bin 150 and near bin 130 give rows 99 and 119, a middle
                            // of 109, and y 105 before scaling.
                            int y = BaseGlobals.MultiAdjust(tmpFarBin + (int)(((tmpNearBin - tmpFarBin) / 2f) + 0.5f) - 4);
                            // The destination size is the whole control, with a source rectangle
                            // of the same size, so the image is drawn unscaled and clipped at its
                            // own edge.
                            Rectangle destRect = new Rectangle(0, 0, Bounds.Width, Bounds.Height);
                            ImageAttributes attr = new ImageAttributes();
                            attr.SetColorKey(Color.FromArgb(128, 0, 0), Color.FromArgb(128, 0, 0));
                            if (lane.Direction == LaneDirection.LEFT)
                            {
                                // Left arrows sit just right of the beam at logical x 119, two-way
                                // arrows at 100, and right arrows at 105.
                                destRect = new Rectangle(BaseGlobals.MultiAdjust(119), y, Bounds.Width, Bounds.Height);
                                g.DrawImage(_leftDirArw, destRect, 0, 0, destRect.Width, destRect.Height, GraphicsUnit.Pixel, attr);
                            }
                            else if (lane.Direction == LaneDirection.BIDIRECTIONAL)
                            {
                                destRect = new Rectangle(BaseGlobals.MultiAdjust(100), y, Bounds.Width, Bounds.Height);
                            	g.DrawImage(_biDirArw, destRect, 0, 0, destRect.Width, destRect.Height, GraphicsUnit.Pixel, attr);
                            }
                            else
                            {
                                destRect = new Rectangle(BaseGlobals.MultiAdjust(105), y, Bounds.Width, Bounds.Height);
                                g.DrawImage(_rightDirArw, destRect, 0, 0, destRect.Width, destRect.Height, GraphicsUnit.Pixel, attr);
                            }                        
                        }
                    }
                }
            }
        }

        public void DrawLaneNames(ref Graphics g)
        {
            if (_showLaneNames && RoadwayLaneList.Count > 0)
            {
                // Default names are refreshed on the roadway list before drawing, so newly added
                // lanes show numbered names.
                _roadwayLaneList.RenameDefaultLaneNames();
                Font tmpFont = new Font("Tahoma", 7, FontStyle.Bold);
                // The colour carries over from the previous lane when a lane's state matches none
                // of the cases below; the first such lane gets black.
                Color color = Color.Black;
                for (int i = 0; i < _roadwayLaneList.Count; i++)
                {
                    HDLane lane = _roadwayLaneList.GetLane(i);
                    if ((lane.State != LaneState.LANE_WORKING) && (lane.State != LaneState.LANE_MASK))
                    {
                        // Names use the same 7-bin minimum width as the arrows. Narrower lanes get
                        // no label.
                        if (lane.FarBin - lane.NearBin > 7)
                        {
                            if ((lane.State == LaneState.LANE_MANUAL) || (lane.State == LaneState.LANE_AUTO) || (lane.State == LaneState.LANE_WORKING))
                            {
                                color = Color.White;
                            }
                            else if ((lane.State == LaneState.LANE_AUTOBI))
                            {
                                color = Color.Black;
                            }
                            int tmpFarBin = 249 - lane.FarBin;
                            int tmpNearBin = 249 - lane.NearBin;
                            int mid = tmpFarBin + (int)(((tmpNearBin - tmpFarBin) / 2f) + 0.5f);
                            // Half the text height, rounded, is taken from the middle row so the
                            // name is centred vertically in the lane.
                            int y = (int)((g.MeasureString(lane.Description, tmpFont).Height / 2) + 0.5);
                            int posY = mid - y;
                            int posX = 26;
                            if (lane.Direction == LaneDirection.LEFT)
                            {
                                // Names of left-moving lanes are right-aligned to logical x 204;
                                // all others start at x 26.
                                posX = 204 - (int)g.MeasureString(lane.Description, tmpFont).Width;
                            }
                            // Trailing NUL characters are trimmed before drawing, but the width
                            // above was measured on the untrimmed text.
                            string name = lane.Description.Trim('\0');
							BaseGlobals.DrawString(g, name, tmpFont, color, posX, posY, false);
                        }
                    }
                }
            }
        }

        public void DrawBeamBlinders(ref Graphics g)
        {
            // Blinders are drawn only when the licence limits the beam width and the flag is on.
            if (!License.Instance.FullBeamwidthAllowed && _showBeamBlinders)
            {
                Color color = Color.DarkGray;
                // Greys out rows above the beam's far edge. For example, offset 20 and width 150
                // make rows 0 to 78 grey; the lower fill below starts at row 229.
                BaseGlobals.FillRectangle(g, color, new Rectangle(0, 0, 240, 249 - (_beamOffset + _beamWidth)), false);
                BaseGlobals.FillRectangle(g, color, new Rectangle(0, 249 - _beamOffset, 240, 249), false);

                BaseGlobals.FillRectangle(g, Color.Gray, new Rectangle(0, 249 - _beamOffset, 240, 1), false);
                BaseGlobals.FillRectangle(g, Color.Gray, new Rectangle(0,249-(_beamOffset+_beamWidth),249,1), false);
                // Row of the beam's near edge. The small bevelled figure drawn below sits at
                // logical x 181 to 199, centred on this row.
                int y = 249 - _beamOffset;
                BaseGlobals.FillRectangle(g, Color.Gray, new Rectangle(183,y - 7,15,8), false);
                BaseGlobals.FillRectangle(g, Color.Gray, new Rectangle(182, y - 6, 17, 7), false);
                BaseGlobals.DrawLine(g, Color.Gray, 181, y - 1, 199, y - 1, false);
                BaseGlobals.DrawLine(g, Color.DarkGray, 182, y - 1,198, y - 1, false);
                BaseGlobals.DrawLine(g, Color.DarkGray, 181, y, 199, y, false);
                BaseGlobals.FillRectangle(g, Color.DarkGray, new Rectangle(183, y - 6,15,8), false);
                BaseGlobals.DrawLine(g, Color.Gray, 186, y - 4, 194, y - 4, false);
                BaseGlobals.DrawLine(g, Color.Gray, 186, y - 4, 194, y - 4, false);

                BaseGlobals.DrawLine(g, Color.LightGray, 186, y - 3, 194, y - 3, false);
                BaseGlobals.DrawLine(g, Color.Gray, 186, y - 2, 194, y - 2, false);
                BaseGlobals.DrawLine(g, Color.LightGray, 186, y - 1, 194, y - 1, false);

                // Called during each paint in which blinders are drawn, not only when they change,
                // so handlers run often.
                if (RoadwayBlinderDraw != null)
                {
                    RoadwayBlinderDraw(this, "drawBlinders");
                }
            }
        }

        public void DrawRoadwayCfg(ref Graphics g)
        {
            // Starts from a blank background, so any lane missing from the list simply disappears.
            g.Clear(BackColor);
            if (_roadwayLaneList != null)
            {
                Color laneColor;
                laneColor = BackColor;
                for (int i = 0; i < _roadwayLaneList.Count; i++)
                {
                    HDLane lane = _roadwayLaneList.GetLane(i);
                    // Mask lanes are not drawn; the cleared background stands in for them.
                    if (lane.State != LaneState.LANE_MASK)
                    {
                        int farBin = 249 - lane.FarBin;
                        int nearBin = 249 - lane.NearBin;
                        // The fill height is the lane's width in bins, starting at its far edge's
                        // row, so it runs down toward the near edge.
                        int bins = lane.WidthAsBins;
                        switch (lane.State)
                        {
                            case LaneState.LANE_AUTO:
                                laneColor = Color.Black;
                                break;
                            case LaneState.LANE_AUTOBI:
                                laneColor = Color.FromArgb(192, 192, 192);
                                break;
                            case LaneState.LANE_WORKING:
                                laneColor = Color.Red;
                                break;
                            case LaneState.LANE_MANUAL:
                                laneColor = Color.FromArgb(16, 119, 137);
                                break;
                            case LaneState.LANE_MASK:
                                laneColor = BackColor;
                                break;
                        }
                        BaseGlobals.FillRectangle(g, laneColor, new Rectangle(0, farBin, 240, bins), false);
                        // Working lanes get no white edge lines, so adjoining working areas look
                        // like one red block.
                        if (!(lane.State == LaneState.LANE_WORKING))
                        {
                            BaseGlobals.FillRectangle(g, Color.White, new Rectangle(0, farBin, 240, 1), false);
                            BaseGlobals.FillRectangle(g, Color.White, new Rectangle(0, nearBin, 240, 1), false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Redraws only the band of rows y to y + h. Runs of mask bins are painted with the
        /// background first, then every lane crossing the band is painted over them.
        /// </summary>
        public void DrawRoadwayCfg(ref Graphics g, int x, int y, int w, int h)
        {
            if (_roadwayLaneList != null)
            {
                Color laneColor;
                laneColor = Color.Fuchsia;
                int max = -1;
                int min = -1;
                // Walks the rows from top to bottom, tracking a run of mask bins. max is the first
                // bin of the run and min the latest.
                for (int i = y; i < y + h; i++)
                {
                    int binValue = 249 - i;
                    if (_roadwayLaneList.GetLaneTypeAtBin(binValue) == LaneState.LANE_MASK)
                    {
                        if (max < 0)
                        {
                            max = min = binValue;
                        }
                        else
                        {
                            min = binValue;
                        }
                    }
                    else if (max >= 0)
                    {
                        // The run ended, so its rows are filled. The height max - min leaves out
                        // the run's last row.
                        BaseGlobals.FillRectangle(g, BackColor, new Rectangle(x, 249 - max, w, max - min), false);
                        max = min = -1;
                    }
                }
                // Fills a run that reaches the end of the band. A run whose first bin is 0 is
                // skipped by this check.
                if (max > 0)
                {
                    BaseGlobals.FillRectangle(g, BackColor, new Rectangle(x, 249 - max, w, max - min), false);
                }

                for (int i = 0; i < _roadwayLaneList.Count; i++)
                {
                    HDLane lane = _roadwayLaneList.GetLane(i);
                    int farBin = 249 - lane.FarBin;
                    int nearBin = 249 - lane.NearBin;
                    // A lane crosses the band when its far edge or its near edge is inside it, or
                    // when the lane covers the whole band.
                    if ((farBin >= y && farBin <= y + h) || (nearBin >= y && nearBin <= y + h)
                        || (farBin <= y && nearBin >= y + h))
                    {
                        int farBin1 = 249 - lane.FarBin;
                        int nearBin1 = 249 - lane.NearBin;
                        int bins = lane.WidthAsBins;
                        switch (lane.State)
                        {
                            case LaneState.LANE_AUTO:
                                laneColor = Color.Black;
                                break;
                            case LaneState.LANE_AUTOBI:
                                laneColor = Color.FromArgb(192, 192, 192);
                                break;
                            case LaneState.LANE_WORKING:
                                laneColor = Color.Red;
                                break;
                            case LaneState.LANE_MANUAL:
                                laneColor = Color.FromArgb(16, 119, 137);
                                break;
                            case LaneState.LANE_MASK:
                                laneColor = BackColor;
                                break;
                        }
                        // Fills across the given width only, at the band's x position, but at the
                        // lane's full height, so the fill can extend past the band.
                        BaseGlobals.FillRectangle(g, laneColor, new Rectangle(x, farBin1, w, bins), false);
                        if (lane.State != LaneState.LANE_WORKING)
                        {
                            BaseGlobals.FillRectangle(g, Color.White, new Rectangle(x, farBin1, w, 1), false);
                            BaseGlobals.FillRectangle(g, Color.White, new Rectangle(x, nearBin1, w, 1), false);
                        }
                    }
                }
            }
            else
            {
                BaseGlobals.FillRectangle(g, BackColor, new Rectangle(x, y, w, h), false);
            }
        }
        #endregion

        #region Miscellaneous Methods
        /// <summary>
        /// Snapshots the working list into the undo list before adding, so UndoLastChange restores
        /// the state before the add. The resolve flag is passed on to AddLane unchanged.
        /// </summary>
        public void AddNewLane(HDLane lane, bool resolve)
        {
            _undoLaneList.CopyList(_workingLaneList);
            _workingLaneList.AddLane(lane, resolve);
            UpdateRoadway(false);
        }
        public void ClearClickMark()
        {
            // The current mark becomes the one to erase; both marks are reset to "none"
            // afterwards.
            _prevClickMark = _curClickMark;
            if (_prevClickMark.X != -100 && _prevClickMark.Y != -100)
            {
                Graphics g = Graphics.FromImage(_bitmap);
                int size = BaseGlobals.MultiAdjust(13);
                // The erase area is 2 pixels taller above and below the icon, using the stored
                // pixel position without unscaling.
                Rectangle rt = new Rectangle(_prevClickMark.X, _prevClickMark.Y - 2, size, size + 4);
                BaseGlobals.FillRectangle(g, _backBrush, rt, false);
                g.Dispose();
                Invalidate(rt);
                _prevClickMark.X = -100;
                _prevClickMark.Y = -100;
            }
            _curClickMark.X = -100;
            _curClickMark.Y = -100;
        }
        /// <summary>
        /// Replaces the working lanes with list's lanes after an undo snapshot. CaptureAutoLanes is
        /// then called on the new list before the roadway is rebuilt.
        /// </summary>
        public void CopyEntireRoadway(LaneList list)
        {
            _undoLaneList.CopyList(_workingLaneList);
            _workingLaneList.CopyList(list);
            _workingLaneList.CaptureAutoLanes();
            UpdateRoadway(false);
        }
        public void SavedLaneListAdd(HDLane lane)
        {
            if (_savedLaneList == null)
            {
                _savedLaneList = new LaneList();
            }
            // A null lane is ignored. Default names are refreshed after each add, and nothing is
            // repainted.
            if (lane != null)
            {
                _savedLaneList.AddLane(lane, true);
                _savedLaneList.RenameDefaultLaneNames();
            }
        }
        public void WorkingLaneListAdd(HDLane lane)
        {
            if (_workingLaneList == null)
            {
                _workingLaneList = new LaneList();
            }
            if (lane != null)
            {
                _workingLaneList.AddLane(lane, true);
                _workingLaneList.RenameDefaultLaneNames();
                // While the undo list is still being built, each lane is mirrored into it, so an
                // undo right after loading does not empty the roadway.
                if (!UndoLaneListCreated)
                {
                    _undoLaneList.AddLane(lane, true);
                    _undoLaneList.RenameDefaultLaneNames();
                }
            }
            UpdateRoadway(false);
        }
        /// <summary>
        /// Commits the lane being edited. Mask and manual lanes are dropped instead of added, and
        /// the roadway is rebuilt before _modifiedLane is cleared.
        /// </summary>
        public void DeselectLane()
        {
            if (_modifiedLane != null)
            {
                if (_modifiedLane.State != LaneState.LANE_MASK && _modifiedLane.State != LaneState.LANE_MANUAL)
                {
                    _workingLaneList.AddLane(_modifiedLane, true);
                }
                _preserveRoadwayList = false;
                UpdateRoadway(false);
                _modifiedLane = null;
                // Only a real change is recorded for undo. If the result matches the snapshot from
                // SelectLane, the earlier undo state is kept.
                if (!AreListsEqual(_workingLaneList, _tmpUndoList))
                {
                    _undoLaneList.CopyList(_tmpUndoList);
                }
                _tmpUndoList = null;
            }
        }
        /// <summary>
        /// Compares lanes position by position on state, bins, ranges, description and direction.
        /// The same lanes in a different order count as different, and a null list always gives
        /// false.
        /// </summary>
        private bool AreListsEqual(LaneList list1, LaneList list2)
        {
            if (list1 != null && list2 != null)
            {
                if (list1.Count != list2.Count)
                {
                    return false;
                }
                for (int i = 0; i < list2.Count; i++)
                {
                    HDLane lane2 = list2.GetLane(i);
                    HDLane lane1 = list1.GetLane(i);
                    if (lane2.State != lane1.State || lane2.FarBin != lane1.FarBin || lane2.FarRange != lane1.FarRange ||
                        lane2.Description != lane1.Description || lane2.NearBin != lane1.NearBin ||
                        lane2.NearRange != lane1.NearRange || lane2.Direction != lane1.Direction)
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }
        public void EmptyAutoLaneList()
        {
            // Empties the existing auto list in place and then repaints only the changed rows.
            _autoLaneList.EmptyList();
            UpdateRoadway(false);
        }
        public void EmptyRoadwayLaneList()
        {
            // UpdateRoadway rebuilds the roadway list right after this, so it only stays empty if
            // no auto or working lanes exist.
            _roadwayLaneList.EmptyList();
            UpdateRoadway(false);
        }
        public void EraseRoadwayCtrl()
        {
            // Drops the lane being edited and clears all working lanes, with an undo snapshot
            // taken first.
            _modifiedLane = null;
            _undoLaneList.CopyList(_workingLaneList);
            _workingLaneList.EmptyList();
            UpdateRoadway(false);
        }
        /// <summary>
        /// laneNum counts only LANE_AUTO lanes, in list order, starting at 0. For example, laneNum
        /// 1 gives the second auto lane's direction. If there are not enough auto lanes, the result
        /// is RIGHT.
        /// </summary>
        public LaneDirection GetActiveLaneDirection(int laneNum)
        {
            int digit = 0;
            HDLane lane;
            for (int i = 0; i < _roadwayLaneList.Count; i++)
            {
                lane = _roadwayLaneList.GetLane(i);
                if (lane != null && lane.State == LaneState.LANE_AUTO)
                {
                    if (digit == laneNum)
                    {
                        return lane.Direction;
                    }
                    digit++;
                }
            }
            return LaneDirection.RIGHT;
        }
        /// <summary>
        /// Replaces every lane list with a new empty one and discards previous contents and undo
        /// state. The undo and last-invalidated lists are created only here.
        /// </summary>
        public void InitializeLaneLists()
        {
            _autoLaneList = new LaneList();
            _savedLaneList = new LaneList();
            _workingLaneList = new LaneList();
            _undoLaneList = new LaneList();
            _roadwayLaneList = new LaneList();
            _lastInvalidatedList = new LaneList();
        }
        public void InvalidateRoadwayCfg()
        {
            bool invalidated = false;
            // Compares the bin types of all 250 bins with those from the last call, from the top
            // bin (249) down to 0, and invalidates each run of changed bins.
            BinType[] lastBins = _lastInvalidatedList.GetBinTypeArr();
            BinType[] bins = _roadwayLaneList.GetBinTypeArr();
            int max = -1;
            int min = -1;

            for (int i = 249; i >= 0; i--)
            {
                if (bins[i] != lastBins[i])
                {
                    if (max < 0)
                    {
                        max = min = i;
                    }
                    else
                    {
                        min = i;
                    }
                    // A run that is still open at bin 0 is invalidated here, because no unchanged
                    // bin follows to close it.
                    if (i == 0)
                    {
                        Rectangle rt = new Rectangle(0, 249 - max, Width, max - min + 2);
                        invalidated = true;
                        Invalidate(BaseGlobals.MultiAdjust(rt));
                        max = min = -1;
                    }
                    // Writes into the array taken from the previous list. The arrays are only used
                    // within this call, and the list itself is recopied at the end.
                    lastBins[i] = bins[i];
                }
                else if (max >= 0)
                {
                    // Pads the run by 2 rows above and 3 below. For example, changed bins 120 to
                    // 110 give y 127 and height 15, which covers rows 129 to 139 with margin.
                    Rectangle rt = new Rectangle(0, 249 - (max + 2), Width, max - min + 5);
                    invalidated = true;
                    Invalidate(BaseGlobals.MultiAdjust(rt));
                    max = min = -1;
                }
            }

            ListNamesStruct[] lastNames = _lastInvalidatedList.GetNamesStructArr();
            ListNamesStruct[] names = _roadwayLaneList.GetNamesStructArr();
            // Any name added, removed, renamed or moved invalidates the whole control, because the
            // change is checked in both directions.
            for (int i = 0; i < lastNames.Length; i++)
            {
                bool found = false;
                ListNamesStruct lastName = lastNames[i];
                for (int j = 0; j < names.Length; j++)
                {
                    ListNamesStruct name = names[j];
                    if (lastName._name == name._name && lastName._rect == name._rect)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    invalidated = true;
                    // Widens only the local copy's rectangle; the whole control is invalidated
                    // regardless.
                    lastName._rect.Width += 8;
                    Invalidate();
                }
            }

            for (int i = 0; i < names.Length; i++)
            {
                bool found = false;
                ListNamesStruct name = names[i];
                for (int j = 0; j < lastNames.Length; j++)
                {
                    ListNamesStruct lastName = lastNames[j];
                    if (name._name == lastName._name && name._rect == lastName._rect)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    invalidated = true;
                    name._rect.Width += 8;
                    Invalidate();
                }
            }

            ListDirectionStruct[] lastDirections = _lastInvalidatedList.GetDirectionStructArr();
            ListDirectionStruct[] directions = _roadwayLaneList.GetDirectionStructArr();
            for (int i = 0; i < lastDirections.Length; i++)
            {
                bool found = false;
                ListDirectionStruct lastDirection = lastDirections[i];
                for (int j = 0; j < directions.Length; j++)
                {
                    ListDirectionStruct direction = directions[j];
                    if (lastDirection._direction == direction._direction && lastDirection._rect == direction._rect)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    invalidated = true;
                    // Direction arrows that disappeared or moved repaint only their own old
                    // rectangle, scaled to pixels.
                    Invalidate(BaseGlobals.MultiAdjust(lastDirection._rect));
                }
            }

            for (int i = 0; i < directions.Length; i++)
            {
                bool found = false;
                ListDirectionStruct direction = directions[i];
                for (int j = 0; j < lastDirections.Length; j++)
                {
                    ListDirectionStruct lastDirection = lastDirections[j];
                    if (direction._direction == lastDirection._direction && direction._rect == lastDirection._rect)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    invalidated = true;
                    Invalidate(BaseGlobals.MultiAdjust(direction._rect));
                }
            }

            if (invalidated)
            {
                // Update paints the invalidated areas at once instead of waiting for the next
                // message-loop paint.
                Update();
            }
            // The current layout becomes the base for the next comparison.
            _lastInvalidatedList.CopyList(_roadwayLaneList);
        }
        public bool LoadFromFile(ref System.IO.StreamReader sr)
        {
            LaneList newList = new LaneList();
            // If reading fails, the lists are left as they were and false is returned.
            if (newList.StreamIn(ref sr))
            {
                //  Change to capture lanes from file so that we can create an accurate
                //  undo (capture all moves, not just a single move).
                _undoLaneList = _workingLaneList;
                _workingLaneList = newList;
                UpdateRoadway(false);
                return true;
            }
            return false;
        }
        public int MapVehToLane(VehEvent veh)
        {
            int range = veh.Range;
            for (int i = 0; i < _roadwayLaneList.Count; i++)
            {
                HDLane lane = _roadwayLaneList.GetLane(i);
                // Maps a vehicle to the first lane whose bins include its range, and returns that
                // lane's centre bin. For example, near bin 40 and width 12 give 46. Outside every
                // lane the raw range is returned.
                if (veh.Range >= lane.NearBin && veh.Range <= lane.FarBin)
                {
                    range = lane.NearBin + lane.WidthAsBins / 2;
                    break;
                }
            }
            return range;
        }
        public void SaveToFile(ref System.IO.StreamWriter sw)
        {
            // Only working lanes are written; auto lanes and the lane being modified are not
            // saved.
            _workingLaneList.StreamOut(ref sw);
        }
        public void SelectLane(HDLane lane)
        {
            // Takes the undo snapshot first. Assigning ModifiedLane then rebuilds the roadway, and
            // the flag makes the selected lane's original copy leave the working list.
            _preserveRoadwayList = true;
            _tmpUndoList = new LaneList();
            _tmpUndoList.CopyList(_workingLaneList);
            ModifiedLane = lane;
        }
        public void UndoLastChange()
        {
            // Swaps the working and undo lists, so a second undo restores the change that was
            // undone.
            LaneList tmp = _workingLaneList;
            if (_undoLaneList != null)
            {
                _workingLaneList = _undoLaneList;
                _undoLaneList = tmp;
            }
            _modifiedLane = null;
            UpdateRoadway(false);
        }
        private void UpdateRoadway(bool all)
        {
            // Removes the working lane at the modified lane's bins once, so a selected lane is not
            // shown twice while it is edited.
            if (_preserveRoadwayList)
            {
                _preserveRoadwayList = false;
                _workingLaneList.RemoveLane(_modifiedLane.NearBin, _modifiedLane.FarBin);
            }
            // Rebuild order: auto lanes first, then working lanes, then the lane being edited.
            // Each AddLane is called with resolve set to true.
            _roadwayLaneList.EmptyList();
            if (!_autoLanesHidden)
            {
                _roadwayLaneList.CopyList(_autoLaneList);
            }
            for (int i = 0; i < _workingLaneList.Count; i++)
            {
                _roadwayLaneList.AddLane(_workingLaneList.GetLane(i), true);
            }
            if (_modifiedLane != null)
            {
                if (_modifiedLane.State != LaneState.LANE_MASK && _modifiedLane.State != LaneState.LANE_MANUAL)
                {
                    _roadwayLaneList.AddLane(_modifiedLane, true);
                }
            }
            // true forces a full synchronous repaint; false repaints only what changed since the
            // last call.
            if (all)
            {
                Refresh();
            }
            else
            {
                InvalidateRoadwayCfg();
            }
        }
        public void UpdateVehicleArrays()
        {
            if (_eventlist.Count > 0)
            {
                for (int i = 0; i < _eventlist.Count; i++)
                {
                    VehEvent ev = _eventlist.GetEvent(i);
                    // Events with a system age of 0 or less keep their previous rectangle.
                    int systemAge = _eventlist.GetEventSystemAge(i);
                    if (systemAge > 0)
                    {
                        int mph = ev.Speed;
                        // In metric mode the speed is converted from km/h to mph (× 0.62137)
                        // because the distance formula below uses feet per mile.
                        if (HDDriver.IsMetric)
                        {
                            mph = (int)(ev.Speed * 0.62137f);
                        }
                        // A vehicle without a positive speed is drawn as if moving at 75 mph, so
                        // it still leaves the beam.
                        if (mph <= 0)
                        {
                            mph = 75;
                        }
                        // Converts mph to feet per millisecond (5280 / 3,600,000) and multiplies
                        // by the age. For example, 60 mph at an age of 1000 gives 88.5, which
                        // becomes 88 pixels from the beam.
                        long x = (long)(((mph * 5280f) / 3600000f) * systemAge + 0.5f);
                        string eventString = "";
                        if (VehicleChar == ' ')
                            eventString = "";
                        else if (VehicleChar == SSMHDStrings.STR("Speed")[0])
                        {
                            if (ev.ValidSpeed)
                                eventString = ev.Speed.ToString();
                        }
                        else if (VehicleChar == SSMHDStrings.STR("Length")[0])
                        {
                            eventString = ev.Length.ToString();
                            if (HDDriver.IsMetric || HDDriver.UseUKMeasurement)
                            {
                                eventString = ev.LengthFloat.ToString("0");
                            }
                        }
                        else if (VehicleChar == SSMHDStrings.STR("Class")[0])
                            eventString = ev.Class.ToString();
                        else if (VehicleChar == SSMHDStrings.STR("Alignment")[0] && LaneSetupJobConstants.DEBUG_ALIGNMENT)
                            eventString = ((int)ev.Centroid).ToString();


                        if (eventString.Length > 0)
                        {
                            using (Graphics mg = CreateGraphics())
                            {
                                SizeF eventStringSize = mg.MeasureString(eventString, _font);
                                // Lengthens the box when the label plus 2 pixels would not fit.
                                // DisplayLength is never shortened here.
                                if (eventStringSize.Width + 2 > ev.DisplayLength)
                                {
                                    ev.DisplayLength = (int)eventStringSize.Width + 2;
                                }
                            }
                        }

                        int speed = (int)x;
                        int speedWidth = ev.DisplayLength;
                        LaneDirection direction = GetActiveLaneDirection(ev.Lane);
                        // Events default to moving right when their lane has no direction.
                        if (direction == LaneDirection.NONE)
                        {
                            direction = LaneDirection.RIGHT;
                        }
                        if (_useLaneDirection)
                        {
                            // With lane directions in use, a two-way lane places the event by its
                            // own Direction. A one-way lane is flipped whenever Direction is not
                            // 0.
                            if (direction == LaneDirection.BIDIRECTIONAL)
                            {
                                direction = LaneDirection.RIGHT;
                                if (ev.Direction != 0)
                                {
                                    direction = LaneDirection.LEFT;
                                }
                            }
                            // traveling away from and toward the sensor
                            else if (ev.Direction != 0)
                            {
                                direction = (direction == LaneDirection.RIGHT)
                                                ? LaneDirection.LEFT : LaneDirection.RIGHT;
                            }
                        }
                        else
                        {
                            // Without lane directions, Direction 1 means left, 0 means right and 2
                            // means both ways. Other values keep the lane's direction.
                            if (ev.Direction == 1)
                            {
                                direction = LaneDirection.LEFT;
                            }
                            else if (ev.Direction == 0)
                            {
                                direction = LaneDirection.RIGHT;
                            }
                            else if (ev.Direction == 2)
                            {
                                direction = LaneDirection.BIDIRECTIONAL;
                            }
                        }

                        if (direction == LaneDirection.RIGHT || direction == LaneDirection.BIDIRECTIONAL)
                        {
                            // Right-moving boxes start just left of the beam and slide right. For
                            // example, width 20 and distance 5 give x 103, which is clipped to
                            // start at 118 with width 5.
                            speed = 118 - speedWidth + speed;
                            if (speed < 118)
                            {
                                speedWidth = speed + speedWidth - 118;
                                speed = 118;
                            }
                            // The right edge is clipped at logical x 284.
                            if (speed + speedWidth > 284)
                            {
                                speedWidth = 284 - speed;
                            }
                        }
                        if (direction == LaneDirection.LEFT)
                        {
                            // Left-moving boxes start at x 116 minus the distance. For example,
                            // distance 5 gives 111, and with width 20 the box is cut to width 6 so
                            // it ends at the beam.
                            speed = 116 - speed;
                            if (speed + speedWidth >= 116)
                            {
                                speedWidth = 116 - speed + 1;
                            }
                        }
                        int speedHeight = 9;
                        int y = ev.Range;

                        if (DrawInLanes)
                        {
                            y = MapVehToLane(ev);
                            // A negative mapped range places the box at bin 245.
                            if (y < 0)
                            {
                                y = 245;
                            }
                        }
                        // The box is 9 rows tall and starts 4 rows above the bin's row, so it is
                        // centred on the bin. For example, range 100 gives rows 145 to 153 around
                        // row 149.
                        y = 249 - (y + 4);
                        // A box that has not yet come out of the beam is kept at width 0, and the
                        // drawing code skips it.
                        if (speedWidth < 0)
                        {
                            speedWidth = 0;
                        }
                        ev.CurrentRect = new Rectangle(speed, y, speedWidth, speedHeight);
                    }
                }
            } //if eventlist not empty
        }
        public void UpdateVehicleEvents()
        {
            UpdateVehicleArrays();
            bool flag = false;
            // The flag becomes true if the first event is not null. Any non-empty list that starts
            // with a real event causes a full invalidate.
            for (int i = 0; i < _eventlist.Count; i++)
            {
                if (_eventlist.GetEvent(i) == null)
                {
                    break;
                }
                flag = true;
            }
            if (flag)
            {
                Invalidate();
            }
        }

        public bool LanesExistOutsideTheBeam()
        {
            for (int i = 0; i < _workingLaneList.Count; i++)
            {
                HDLane lane = _workingLaneList.GetLane(i);
                // Uses the lane's midpoint. Metric and UK ranges are truncated to whole metres
                // before converting to feet, so that they can be compared with the beam, which is
                // kept in feet.
                int m = (int)((lane.FarRange + lane.NearRange) / 2.0);
                if (HDDriver.IsMetric || HDDriver.UseUKMeasurement)
                {
                    m = (int)(m * 3.2808399);
                }
                if (m < _beamOffset || m > _beamOffset + _beamWidth)
                {
                    return true;
                }
            }
            return false;
        }

        public int ActiveLanesOutsideBeam()
        {
            int activeLanesOutsideBeam = 0;
            // With the full beam width allowed, no lane counts as outside and the result is 0.
            if (!License.Instance.FullBeamwidthAllowed)
            {
                for (int i = 0; i < _roadwayLaneList.Count; i++)
                {
                    HDLane lane = _roadwayLaneList.GetLane(i);
                    // Only auto and manual lanes in the merged list are counted; working and mask
                    // lanes are ignored.
                    if (lane.State == LaneState.LANE_AUTO || lane.State == LaneState.LANE_MANUAL)
                    {
                        int m = (int)((lane.FarRange + lane.NearRange) / 2.0);
                        if (HDDriver.IsMetric || HDDriver.UseUKMeasurement)
                        {
                            m = (int)(m * 3.2808399);
                        }
                        if (m < _beamOffset || m > _beamOffset + _beamWidth)
                        {
                            activeLanesOutsideBeam++;
                        }
                    }
                }
            }
            return activeLanesOutsideBeam;
        }

        public void RemoveLanesOutsideTheBeam()
        {
            // Walks backward so that removing a lane does not shift lanes that have not been
            // checked yet. The same midpoint test is used for the working, roadway and auto lists.
            for (int i = _workingLaneList.Count - 1; i >= 0; i--)
            {
                HDLane lane = _workingLaneList.GetLane(i);
                int m = (int)((lane.FarRange + lane.NearRange) / 2.0);
                if (HDDriver.IsMetric || HDDriver.UseUKMeasurement)
                {
                    m = (int)(m * 3.2808399);
                }
                if (m < _beamOffset || m > _beamOffset + _beamWidth)
                {
                    _workingLaneList.RemoveLane(i);
                }
            }

            for (int i = _roadwayLaneList.Count - 1; i >= 0; i--)
            {
                HDLane lane = _roadwayLaneList.GetLane(i);
                int m = (int)((lane.FarRange + lane.NearRange) / 2.0);
                if (HDDriver.IsMetric || HDDriver.UseUKMeasurement)
                {
                    m = (int)(m * 3.2808399);
                }
                if (m < _beamOffset || m > _beamOffset + _beamWidth)
                {
                    _roadwayLaneList.RemoveLane(i);
                }
            }

            for (int i = _autoLaneList.Count - 1; i >= 0; i--)
            {
                HDLane lane = _autoLaneList.GetLane(i);
                int m = (int)((lane.FarRange + lane.NearRange) / 2.0);
                if (HDDriver.IsMetric || HDDriver.UseUKMeasurement)
                {
                    m = (int)(m * 3.2808399);
                }
                if (m < _beamOffset || m > _beamOffset + _beamWidth)
                {
                    _autoLaneList.RemoveLane(i);
                }
            }
        }

        /// <summary>
        /// Joins working (excluded) areas in the merged roadway list whose edges touch, so that
        /// several neighbouring areas become one lane.
        /// </summary>
        private void MergeAdjacentExcludedAreas()
        {
            var lanes = new ArrayList();
            int origCount;
            HDLane maskLane;
            for (int i = 0; i < _roadwayLaneList.Count; i++)
            {
                maskLane = _roadwayLaneList.GetLane(i);
                if (maskLane.State == LaneState.LANE_WORKING)
                {
                    lanes.Add(maskLane);
                }
            }
            origCount = lanes.Count;

            bool hadChanges;
            do
            {
                hadChanges = false;
                // After any merge both loops stop and the scan starts again from the beginning,
                // until a full pass finds no touching pair.
                for (int i = 0; i < lanes.Count; i++)
                {
                    var left = (HDLane)lanes[i];
                    for (int j = i + 1; j < lanes.Count; j++)
                    {
                        var right = (HDLane)lanes[j];
                        // Lanes touch when one's far bin equals the other's near bin. For example,
                        // 10 to 20 and 20 to 30 become one lane whose range runs to the second
                        // lane's far range.
                        if (left.FarBin == right.NearBin)
                        {
                            left.FarRange = right.FarRange;
                            hadChanges = true;
                        }
                        else if (right.FarBin == left.NearBin)
                        {
                            left.NearRange = right.NearRange;
                            hadChanges = true;
                        }
                        if (hadChanges)
                        {
                            // Inserting left again at i and removing the old copy at i + 1 leaves
                            // the list as it was. The following RemoveAt(j) then deletes the
                            // absorbed lane, whose index is unchanged.
                            lanes.Insert(i, left);
                            lanes.RemoveAt(i + 1);
                            lanes.RemoveAt(j);
                            break;
                        }
                    }
                    if (hadChanges)
                    {
                        break;
                    }
                }
            } while (hadChanges);

            // Working lanes are removed from the roadway list only if at least one merge happened.
            if (lanes.Count < origCount)
            {
                for (int i = 0; i < _roadwayLaneList.Count; i++)
                {
                    if (_roadwayLaneList.GetLane(i).State == LaneState.LANE_WORKING)
                    {
                        _roadwayLaneList.RemoveLane(i--);
                    }
                }
            }

            for (int i = 0; i < lanes.Count; i++)
            {
                // The merged lanes are added back without resolving.
                _roadwayLaneList.AddLane((HDLane)lanes[i], false);
            }
        }

        #endregion

        #endregion
    }
}
