using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using LorvoRa;
using HDProtocol;
using SSMHDCommunication;
using SSMHDLanguage;

namespace SSMHDJobs
{
	/// <summary>
	/// Lane setup screen. A background thread polls the sensor and parks results in fields, and a
	/// UI timer applies them to the roadway control and both sidebars. Closing always goes through
	/// the save-changes check unless CloseTheThing is already set.
	/// </summary>
	public class LaneConfigForm:BaseForm
	{
		#region +++  Members  +++

		/// <summary>
		/// Upper bound on the vehicle events kept for the centroid and recent-vehicle displays; the
		/// list is trimmed after each sort.
		/// </summary>
		private const int MAX_RECENT = 500;
		private const uint HKEY_CURRENT_USER = 0x80000001;
		private LastCfgView _viewPrefs;
		
		private CALDAVIOBaseButton _okButton;
		private CALDAVIOBaseButton _cancelButton;
		
		private Thread _dataThread;	// Gathers data from the sensor to update histogram and vehicles
		/// <summary>
		/// Set by TerminateThreads and polled once per loop by FetchDataThread, which then exits.
		/// </summary>
		private bool _killThreads;	// Terminate thread flag
		/// <summary>
		/// Starts true and is set false just before a data thread starts. The thread sets it true
		/// on exit, and TerminateThreads waits for that.
		/// </summary>
		private bool _dataThreadKilled;	// Gathering data flag set to stop
	
		private bool _loaded;
		// sub-windows and menus
		private LaneSetupSidebar _leftSidebar;
		private LaneSetupSidebar _rightSidebar;
		private SidebarClickPopup _sidebarPopup;		private SidebarMenu _sidebarMenu;		private RoadwayCtrl _roadwayCtrl;
		private RoadwayClickPopup _roadwayPopup;
		private VehModeCtrl _vehModeCtrl;
		private VehModeMenu _vehModeMenu;		private ToolsCtrl _toolsCtrl;
		private Orientation _orientation;
		private Orientation _originalOrientation;
		private OkCancelDlg _okCancelDlg;
		private SetupToolsDlg _toolsDlg;
		private OptionsDlg _optionsDlg;
		private RestartCfgDlg _restartCfgDlg;
		
		private bool _gotWidth;
		private bool _dragging;
		private bool _drawRoadwayBlinders;
		private bool _enableClass;
		/// <summary>
		/// Beam offset read from the sensor at startup. OK compares against it to tell whether the
		/// beam window was moved.
		/// </summary>
		private int _configuredBeamOffset;
		private bool _limitedBeam;
		/// <summary>
		/// Range of the latest accepted vehicle; the timer adds it as a track to both sidebars and
		/// resets it to 0.
		/// </summary>
		private int _newTracksRange;
		private int[] _peaksBinArr;
		private int[] _peaksSizeArr;
		/// <summary>
		/// Filled by FetchSavedLanes and consumed then nulled by Initialize.
		/// </summary>
		private ArrayList _savedLanesFetchList;
		private List<VehEvent> _recentVehEvents = new List<VehEvent>();
		private GeneralConfigurationMsg _generalCfgMsg;
		
		private HideShowButton _hideShowBtn;

		// Controls the top (start) of the aggregation- regarding beam occlusion
		private int _windowBaseLine;
		/// <summary>
		/// Baseline at the moment a drag started. During a drag the new baseline is this value plus
		/// the bin distance moved since _draggingStartPoint.
		/// </summary>
		private int _windowBaseLineReference;
		private int _draggingStartPoint;
		/// <summary>
		/// Beam offset and width restored by Undo. UndoLastConfigChange swaps them with the current
		/// values, so a second undo redoes.
		/// </summary>
		private int _undoBeamOffset;
		private int _undoBeamWidth;
		
		private CALDAVIOBaseLabel _sensorLbl;
		public System.Windows.Forms.Timer _updateTimer;
		/// <summary>
		/// Written by the data thread and drained by UpdateTimerTick on the UI thread.
		/// </summary>
		private ArrayList _eventMsgArr;
		private AutoCfgMsg _autoCfgMsg;
		private GetHistogramDataMsg _peaksMsg;

		public PortalsPanel _portals;	// At bottom corner. Holds OK and Exit
		private CALDAVIOBaseLabel _unitsLbl;

		#endregion  --- Members ---



		#region +++  Construction / Destruction  +++

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="parent"></param>
		/// <param name="pos">position to appear at (upper-left corner)</param>
		/// <param name="startIcon">true means display this form as an icon (app first appears as an icon on the desktop or control bar)</param>
		/// <param name="taskbar">true means display icon with label on control bar</param>
		/// <param name="sip">displays in Software Input Panel if true</param>
		public LaneConfigForm(ref Form parent, Point pos, bool startIcon, bool taskbar, bool sip):base(ref parent,pos,startIcon,taskbar,sip)
		{
			ShowTitleBar = true;
			// Defaults used when the registry has no usable value; FetchPrefsFromRegistry
			// overwrites only what it can read.
			_viewPrefs = new LastCfgView(0, 0, true, false, SSMHDStrings.STR("Speed")[0], true, true, true, true);
			FetchPrefsFromRegistry();
			// Set icons
			Assembly assembly = Assembly.GetExecutingAssembly();
			Icon = new System.Drawing.Icon(assembly.GetManifestResourceStream("SSMHDJobs.LanesJob.Graphics.config.ico"));
			_iconCE = new System.Drawing.Icon(assembly.GetManifestResourceStream("SSMHDJobs.LanesJob.Graphics.config.ico"), BaseGlobals.MultiAdjust(16, true, true), BaseGlobals.MultiAdjust(16, true, true));

			// Creat form properties
			Text = SSMHDStrings.STR("Configuration");
			BackColor = Color.FromArgb(228, 211, 129);
			Font font = BaseGlobals.MultiAdjust(new Font("Tahoma", 8.0f, FontStyle.Bold), true, true);
			_dragging = false;

			//buttons
			_okButton = new CALDAVIOBaseButton();
			_cancelButton = new CALDAVIOBaseButton();
			
			_okButton.MaxWidth = BaseGlobals.MultiAdjust(100, true, true);
			_okButton.GrowDirection = CALDAVIOBaseButton.Grow.right;
			_okButton.Bounds = BaseGlobals.MultiAdjust(3, 275 , 57, 18, true, true, true);
			_okButton.BackColor = Color.LightGray;
			_okButton.Text = SSMHDStrings.STR("OK");
			_okButton.Font = font;
			_okButton.Click += new EventHandler(OkCancelButtonClick);

			_cancelButton.MaxWidth = BaseGlobals.MultiAdjust(100, true, true);
			_cancelButton.GrowDirection = CALDAVIOBaseButton.Grow.left;
			_cancelButton.Bounds = BaseGlobals.MultiAdjust(176, 275 , 57, 18, true, true, true);
			_cancelButton.BackColor = Color.LightGray;
			_cancelButton.Text = SSMHDStrings.STR("Cancel");
			_cancelButton.Font = font;
			_cancelButton.Click += new EventHandler(OkCancelButtonClick);
			// 
			_portals = new PortalsPanel(new Rectangle(104, 300, 35, 13));
			_portals.ShowBackgroundImage = false;
			_portals.BackgroundFillEnabled = this.BackColor;
			_portals.AddPortal("Portal1", new Point(2,2), true);
			_portals.AddPortal("Portal2", new Point(21,2), false);
			Controls.Add(_portals);

			//side bars
			_leftSidebar = new LaneSetupSidebar();
			_leftSidebar.BackColor = this.BackColor;
			_leftSidebar.CurrentWindow = (LaneSetupSidebar.ConfigContent)_viewPrefs._leftSidebar;
			_leftSidebar.SideBarLocation = BaseGlobals.MultiAdjust(new Point(-1, 0), true, true, true);
			_leftSidebar.SideBarWidth = BaseGlobals.MultiAdjust(25, true, true);
			_leftSidebar.SideBarHeight = BaseGlobals.MultiAdjust(252, true, true);
			_leftSidebar.SideBarMouseUp += SideBarClick;
			_leftSidebar.SideBarWindowChanged += LeftSideBarWindowSwitched;
			_leftSidebar.OpenSidebarMenu += SidebarMenuPopup;
			_leftSidebar.MouseDown +=SidebarMouseDown;
			_leftSidebar.ParentActualBounds = ActualBounds;
			_leftSidebar.MouseMove += SidebarMouseMove;
			_leftSidebar.MouseUp += SidebarMouseUp;
			_leftSidebar.ShowAlignment = _viewPrefs._showAlignment;

			//right sidebar
			_rightSidebar = new LaneSetupSidebar();
			_rightSidebar.BackColor = this.BackColor;
			_rightSidebar.LeftSide = false;
			_rightSidebar.SideBarLocation = BaseGlobals.MultiAdjust(new Point(210, 0), true, true, true);
			_rightSidebar.SideBarWidth = BaseGlobals.MultiAdjust(25, true, true);
			_rightSidebar.SideBarHeight = BaseGlobals.MultiAdjust(252, true, true);
			_rightSidebar.CurrentWindow = (LaneSetupSidebar.ConfigContent)_viewPrefs._rightSidebar;
			_rightSidebar.SideBarMouseUp += SideBarClick;
			_rightSidebar.SideBarWindowChanged += RightSideBarWindowSwitched;
			_rightSidebar.OpenSidebarMenu += SidebarMenuPopup;
			_rightSidebar.ParentActualBounds = ActualBounds;
			_rightSidebar.MouseDown += SidebarMouseDown;
			_rightSidebar.MouseMove += SidebarMouseMove;
			_rightSidebar.MouseUp += SidebarMouseUp;
			_rightSidebar.ShowAlignment = _viewPrefs._showAlignment;

			//middle control
			//roadway
			_roadwayCtrl = new RoadwayCtrl();
			_roadwayCtrl.InitializeLaneLists();
			_roadwayCtrl.Location = BaseGlobals.MultiAdjust(new Point(-1, 1), true, true, true);
			_roadwayCtrl.Size = new Size(BaseGlobals.MultiAdjust(Width - 4, true, true), BaseGlobals.MultiAdjust(250, true, true));
			_roadwayCtrl.MouseDown += RoadwayCtrlMouseDown;
			_roadwayCtrl.RoadwayMouseUp += RoadwayCtrlMouseUp;
			_roadwayCtrl.RoadwayBlinderDraw += RoadwayCtrlBlindersDraw;
			_roadwayCtrl.DrawInLanes = _viewPrefs._drawInLanes;
			_roadwayCtrl.VehicleChar = _viewPrefs._vehChar;
			_roadwayCtrl.HideInvalidSpeeds = true;
			_roadwayCtrl.AutoLanesHidden = _viewPrefs._autoLanesHidden;
			_roadwayCtrl.ShowLaneNames = _viewPrefs._showNames;
			_roadwayCtrl.ShowLaneDirections = _viewPrefs._showDirection;
			_roadwayCtrl.ShowAlignment = _viewPrefs._showAlignment;
			_roadwayCtrl.RoadwayCompassClick += RoadwayCompassClicked;
			_roadwayCtrl.MouseMove += RoadwayMouseMove;
			_roadwayCtrl.MouseUp += RoadwayMouseUp;
			// Full beam: offset 0, width 250 bins. Initialize narrows this on limited-beam
			// sensors.
			_roadwayCtrl.BeamOffset = _undoBeamOffset = 0;
			_roadwayCtrl.BeamWidth = _undoBeamWidth = 250;
			WindowBaseLine = 0;
			_windowBaseLineReference = 0;
			_draggingStartPoint = 0;

			//vehicle mode control
			_orientation = _originalOrientation = 0;	// North
			_vehModeCtrl = new VehModeCtrl(_viewPrefs._vehChar);
			_vehModeCtrl.Location = BaseGlobals.MultiAdjust(new Point(27, 254), true, true, true);
			_vehModeCtrl.VehModeClicked += VehModeMenuPopup;

			//tools control
			_toolsCtrl = new ToolsCtrl();
			_toolsCtrl.Location = BaseGlobals.MultiAdjust(new Point(165, 253), true, true, true);
			_toolsCtrl.ToolsClicked += ToolsButtonClicked;
			_roadwayCtrl.ShowCompass = _viewPrefs._showCompass;

			//utilities
			_hideShowBtn = new HideShowButton();
			_hideShowBtn.Location = BaseGlobals.MultiAdjust(new Point(187, 253), true, true, true);
			_hideShowBtn.HideShowButtonClick += HideShowButtonClicked;
			
			_configuredBeamOffset = 0;
			_newTracksRange = 0;

			Font sensorFont = new Font("Tahoma", 8, FontStyle.Bold);
			_sensorLbl = new CALDAVIOBaseLabel(new Rectangle(71, 255, 93, 14));
			_sensorLbl.TextFont = sensorFont;
			_sensorLbl.TextColor = Color.Black;
			_sensorLbl.Text = SSMHDStrings.STR("sensor");
			_sensorLbl.TextAlign = CALDAVIOBaseLabel.Alignment.right;

			// Stays true until a data thread is started, so nothing waits on a thread that never
			// ran.
			_dataThreadKilled = true;
			LoadFailure = false;
			Cursor.Current = Cursors.WaitCursor;
			// Initialize talks to the sensor. On failure no thread or timer is created, and
			// LoadFailure tells TerminateThreads to skip them.
			if (Initialize())
			{
				_eventMsgArr = new ArrayList();
				Cursor.Current = Cursors.Default;
				string lengthUnits = "ft";
				string speedUnits = "mph";
				if (HDDriver.IsMetric || HDDriver.UseUKMeasurement)
				{
					lengthUnits = "m";
				}

				if (HDDriver.IsMetric)
				{
					speedUnits = "kph";
				}

				Font unitsFont = new Font("Tahoma", 7, FontStyle.Regular);
				_unitsLbl = new CALDAVIOBaseLabel(new Rectangle(63, 251, 40, 20));
				_unitsLbl.TextFont = unitsFont;
				_unitsLbl.TextColor = Color.Black;
				_unitsLbl.Text = string.Concat(lengthUnits, "/", speedUnits);
				_unitsLbl.TextAlign = CALDAVIOBaseLabel.Alignment.right;

				// Both flags must be reset before Start, or the new thread could exit on its first
				// pass.
				_dataThreadKilled = false;
				_killThreads = false;
				_dataThread = new Thread(new ThreadStart(FetchDataThread));
				_dataThread.Start();
				// Set up to handle UI data update
				_updateTimer = new System.Windows.Forms.Timer();
				// UI refresh period in ms: 10 on the full framework, 30 otherwise. The data thread
				// itself polls every 70 ms.
				if (BaseGlobals.FullFramework)
				{
					_updateTimer.Interval = 10;
				}
				else
				{
					_updateTimer.Interval = 30;
				}
				_updateTimer.Tick += new EventHandler(UpdateTimerTick);
				_updateTimer.Enabled = true;
			}
			else
			{
				Rectangle rect = new Rectangle(ActualLocation.X, ActualLocation.Y, Width, Height);
				MessageDlg dlg = new MessageDlg(SSMHDStrings.STR("Failed to retrieve lane configuration!"), MessageDlg.MessageDlgButtons.ok, true, rect, 0, 180, 100);
				dlg.Text = SSMHDStrings.STR("Query Failed!");
				dlg.Icon = IconCE;
				Cursor.Current = Cursors.Default;
				dlg.ShowDialog();
				LoadFailure = true;
			}
		}

		/// <summary>
		/// Closing this form
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			// Threads stop before popups close and prefs are saved, so no sensor poll or timer
			// tick runs against a half-disposed form.
			Hide();
			TerminateThreads(100);
			if (_vehModeMenu != null) _vehModeMenu.Close();
			if (_sidebarMenu != null) _sidebarMenu.Close();
			if (_sidebarPopup != null) _sidebarPopup.Close();
			if (_roadwayPopup != null) RoadwayPopupClosed();
			if (_okCancelDlg != null) _okCancelDlg.Close();
			if (_toolsDlg != null) _toolsDlg.Close();
			if (_optionsDlg != null) _optionsDlg.Close();
			if (_restartCfgDlg != null) _restartCfgDlg.Close();

			// Saved on every dispose, including after a load failure.
			SavePrefsToRegistry();
			_dataThread = null;
			base.Dispose(disposing);
		}
		#endregion  --- Construction / Destruction ---

		#region +++  Properties  +++

		/// <summary>
		/// property to ensure exit happens cleanly
		/// </summary>
		public bool LoadFailure
		{
			get; set;
		}

		/// <summary>
		/// Controls the top (start) of the aggregation- regarding beam occlusion
		/// </summary>
		public int WindowBaseLine  //0 - 26
		{
			get
			{
				return _windowBaseLine;
			}
			set
			{
				if (value < 0)
				{
					_windowBaseLine = 0;
				}
				else if (value > 26)
				{
					_windowBaseLine = 26;
				}
				else
					_windowBaseLine = value;
			}
		}

		/// <summary>
		/// property to do OK/Cancel operations and still have form open
		/// </summary>
		public bool SkipClose
		{
			get; set;
		}

		/// <summary>
		/// property to ensure exit happens cleanly
		/// </summary>
		public bool CloseTheThing
		{
			get; set;
		}


		// Count how many active lanes will be saved,
		// minus the number of lanes that can't beseen, if
		// the sensor is configured to be limited to a specific beam width
		public bool ActiveLanesExceedMaxAllowed()
		{
			if (_roadwayCtrl.ActiveLanesVisible + _roadwayCtrl.AutoLanesVisible - _roadwayCtrl.ActiveLanesOutsideBeam()
				> SSMHDCommunication.License.Instance.MaxLanesAllowed)
				return true;

			return false;
		}

		#endregion  --- Properties ---

		#region +++  Methods  +++

		// Used for limited beams, where the top of the sensor's default field of view
		// is occluded. The Beamwidth and BeamOffset can still be adjusted using the slider
		// in the left sidebar, but those adjustments are dependent on the configured beam
		// offset, because of that occlusion.
		public static int CalculateBeamWidth(int offset)
		{
			int width = (int)((offset * 9.429) - 11.1429);
			if (width < 50)
			{
				width = 50;
			}

			if (width + offset > 250)
			{
				width = 250 - offset;
			}

			return width;
		}
		/// <summary>
		/// Called from LeftSideBar when "copy entire" is clicked.
		/// </summary>
		private void CopyEntireSidebar(LaneList list)
		{
			_roadwayCtrl.CopyEntireRoadway(list);
			// A null argument only closes popups and clears click marks; the base mouse handler is
			// skipped.
			OnMouseDown(null);
		}
		/// <summary>
		/// Called from LeftSideBar when "copy" is clicked.
		/// </summary>
		private void CopyLaneFromSidebar(HDLane lane)
		{
			// A lane in its colour-cycling state is copied as inactive.
			if (lane.State == LaneState.colorCycing) lane.State = LaneState.inactive;
			_roadwayCtrl.AddNewLane(lane,true);
			OnMouseDown(null);
		}

		private void ShowLaneAlignment(bool showAlignment)
		{
			_leftSidebar.ShowAlignment = showAlignment;
			_rightSidebar.ShowAlignment = showAlignment;
			_leftSidebar.Invalidate();
			_rightSidebar.Invalidate();
			OnMouseDown(null);
		}
		
		/// <summary>
		/// Draws the section that represents the sensor
		/// </summary>
		/// <param name="g"></param>
		private void DrawSensor(Graphics g)
		{
			// Nothing is drawn while minimized.
			if (_minimized) return;
			Font font = new Font("Tahoma", 8.0f, FontStyle.Bold);
			// Grey grip bar at top of sensor bar, that appears when on a limited beam layout
			if (_drawRoadwayBlinders)
			{
				BaseGlobals.FillRectangle(g, Color.FromArgb(169, 169, 169), 0, 250, 235, 3, true);
				BaseGlobals.DrawLine(g, Color.FromArgb(128, 128, 128), 0, 252, 235, 251, true);
			}

			// Draw a white rectangle with a black border in the lower middle sensor graphic
			BaseGlobals.FillRectangle(g, Color.Black, 111, 251, 11, 6, true);
			BaseGlobals.FillRectangle(g, Color.White, 112, 252, 9, 4, true);

			// Draw the label
			_sensorLbl.OnDraw(g, true);

		}

		/// <summary>
		/// Removes everything in the area of the roadway control
		/// </summary>
		private void EraseEditArea()
		{
			if (_roadwayPopup != null) RoadwayPopupClosed();
			_roadwayCtrl.EraseRoadwayCtrl();
		}

		/// <summary>
		/// Succeeds only if both the auto lanes and the histogram peaks are read. Auto lanes are
		/// applied even when the histogram read then fails.
		/// </summary>
		private bool FetchAutoCfg()
		{
			AutoCfgMsg msg = new AutoCfgMsg(HDMsg.AccessType.Read);	// by defualt, AccessType is Read
			// send it to the sensor
			if (msg.Communicate())
			{
				UpdateAutoLanes(msg);
				GetHistogramDataMsg msgHisto = new GetHistogramDataMsg();
				if (msgHisto.Communicate())
				{
					UpdatePeaks(msgHisto);
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// A valid reply counts as success even with no class boundaries; in that case
		/// classification simply stays disabled.
		/// </summary>
		private bool FetchClassConfig()
		{
			ClassificationConfigMsg msgClassConfig = new ClassificationConfigMsg(HDMsg.AccessType.Read);
			msgClassConfig.Communicate();
			if (msgClassConfig.ValidResponse == true)
			{
				if(msgClassConfig.BoundaryCount > 0)
				{
					_enableClass = true;
					if (_viewPrefs._vehChar == SSMHDStrings.STR("Class")[0] && _enableClass == false)
					{
						_viewPrefs._vehChar = SSMHDStrings.STR("Speed")[0];
					}
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// Fetch detected events from sensor and pass them off to update display
		/// Runs as a separete thread, multiple instances can be running in parallel.
		/// </summary>
		private void FetchDataThread()
		{
			int period = 500 * 5;
			int timePerMsg = 70;    //Get events froum the sensor queue every 70ms (too fast and we miss some)

            // 2500 / 70 + 1 = 36, and 36 * 70 = 2520 > 2500. The first pass therefore fetches auto
            // lanes and peaks at once; after that, every 36 passes (about 2.5 s plus communication
            // time).
            int slotsbetweencycles = (period / timePerMsg) + 1;   // live mode refresh rate. (# of ticks per cycle)

			bool eventsBuffCleared = false;
			// periodically read events and peaks in bin arrangement
			Object[] msgArr = new Object[3];
			while (true)
			{
				// Terminate when requested
				if (_killThreads == true)
				{
					break;
				}

				// Ensure that event buffers are clear before requesting events
				if (!eventsBuffCleared)
				{
					ClearEventBufferDataMsg msgClr = new ClearEventBufferDataMsg();
					if (msgClr.Communicate())
					{
						eventsBuffCleared = true;
					}
				}

				else
				{
					GetEventsMsg eventMsg = new GetEventsMsg();
					if (eventMsg.Communicate() == true)
					{
						if (eventMsg.ValidEvent)
						{
							msgArr[0] = eventMsg;
						}
					}
				}

				if ((slotsbetweencycles * timePerMsg) > period)
				{
					
					slotsbetweencycles = 0;
					AutoCfgMsg s = new AutoCfgMsg(HDMsg.AccessType.Read);
					if (s.Communicate())
					{
						msgArr[1] = s;
					}

					GetHistogramDataMsg p = new GetHistogramDataMsg();
					if (p.Communicate())
					{
						msgArr[2] = p;
					}
				}

				slotsbetweencycles++;

				if (msgArr[0] != null)
				{
					_eventMsgArr.Add(msgArr[0]);
				}

				// These two fields are overwritten on every pass. They hold a message only on
				// passes that fetched one, and null otherwise.
				_autoCfgMsg = (AutoCfgMsg)msgArr[1];
				_peaksMsg = (GetHistogramDataMsg)msgArr[2];
				// Clears the slots so a message is never handed over twice.
				msgArr[0] = msgArr[1] = msgArr[2] = null;

				// Wait 70 ms before polling the sensor again
				Thread.Sleep(timePerMsg);
			}

			// Signals TerminateThreads that the loop has ended.
			_dataThreadKilled = true;
		}

		/// <summary>
		/// Retrieves a portion of information pertaining to the lane configuration.
		/// This function specifically receives the orientation of the lanes.
		/// </summary>
		/// <returns></returns>
		private bool FetchGeneralCfg()
		{
			try
			{
				_generalCfgMsg = new GeneralConfigurationMsg(HDMsg.AccessType.Read);
				if (_generalCfgMsg.Communicate())
				{
					if (_generalCfgMsg.Orientation == "NN")
					{
						_orientation = Orientation.north;
					}
					if (_generalCfgMsg.Orientation == "EE")
					{
						_orientation = Orientation.east;
					}
					if (_generalCfgMsg.Orientation == "SS")
					{
						_orientation = Orientation.south;
					}
					if (_generalCfgMsg.Orientation == "WW")
					{
						_orientation = Orientation.west;
					}

					// Baseline for detecting a compass change on OK.
					_originalOrientation = _orientation;

					return true;
				}
			}
			catch { }

			return false;
		}

		/// <summary>
		/// Fetches necessary data that is used for multiple features,
		/// not including live sensor data that's constantly updated.
		/// The data that's fetched from this function--such as the Detection Zone
		/// angle and the lanes configured on the sensor, is only fetched once, for
		/// the Roadway panel's initial configuration.
		/// </summary>
		/// <returns></returns>
		private bool FetchInitialData()
		{
			bool gotCfg = false;
			bool gotAutos = false;
			bool gotSaved = false;
			bool gotClass = false;
			int tries = 2;
			// just in case things need to be fetched multiple times (mostly in emulation).
			while (tries-- >= 0)
			{
				// Determine whether the sensor is on a limited-beam unit. The beam width
				// changes depending on the top offset of the beam when it's limited.
				if (_gotWidth == false)
				{
					_gotWidth = IsBeamLimited();
				}
				if (gotCfg == false)
				{
					gotCfg = FetchGeneralCfg();		// Detection Zone angle, to initialize the compass and the top bar
				}
				if (gotAutos == false)
				{
					gotAutos = FetchAutoCfg();		// Automatic lanes, to show automatic updates and check their active status
				}
				if (gotSaved == false)
				{
					gotSaved = FetchSavedLanes();	// Saved Lanes
				}
				if (gotClass == false)
				{
					gotClass = FetchClassConfig();
				}
				if (_gotWidth && gotCfg && gotAutos && gotSaved == true && gotClass == true)
				{
					return true;
				}

			}

			return false;
		}

		/// <summary>
		/// A missing or failed value is read as -1, or as an unmatched string, which keeps the
		/// default.
		/// </summary>
		private void FetchPrefsFromRegistry()
		{
			BaseRegistry reg = new BaseRegistry(BaseGlobals.FullFramework);
			int window1 = reg.GetInt(HKEY_CURRENT_USER, "Software\\OBDELIN\\SS125\\LaneCfg", "LSidebar");
			int window2 = reg.GetInt(HKEY_CURRENT_USER, "Software\\OBDELIN\\SS125\\LaneCfg", "RSidebar");

			int showCompass = reg.GetInt(HKEY_CURRENT_USER, "Software\\OBDELIN\\SS125\\LaneCfg", "ShowCompass");
			int inLane = reg.GetInt(HKEY_CURRENT_USER, "Software\\OBDELIN\\SS125\\LaneCfg", "DrawInLanes");
			string vehChar = reg.GetString(HKEY_CURRENT_USER, "Software\\OBDELIN\\SS125\\LaneCfg", "VehChar");
			int autoHidden = reg.GetInt(HKEY_CURRENT_USER, "Software\\OBDELIN\\SS125\\LaneCfg", "AutoLanesHidden");
			int showNames = reg.GetInt(HKEY_CURRENT_USER, "Software\\OBDELIN\\SS125\\LaneCfg", "ShowNames");
			int showDirection = reg.GetInt(HKEY_CURRENT_USER, "Software\\OBDELIN\\SS125\\LaneCfg", "ShowDirection");
			int showAlignment = reg.GetInt(HKEY_CURRENT_USER, "Software\\OBDELIN\\SS125\\LaneCfg", "ShowAlignment");
			//-1 indicates failure to query registry and only return if successfull
			if (window1 >= 0 && window1 <= 6) _viewPrefs._leftSidebar = window1;
			if (window2 >= 0 && window2 <= 6) _viewPrefs._rightSidebar = window2;

			// Compass, alignment, in-lane drawing and hidden auto lanes are on only when stored as
			// 1. Names and direction are on unless stored as 0, so they default to on when
			// missing.
			_viewPrefs._showCompass = showCompass == 1 ? true : false;
			_viewPrefs._showAlignment = showAlignment == 1 ? true : false;
			_viewPrefs._showNames = showNames == 0 ? false : true;
			_viewPrefs._showDirection = showDirection == 0 ? false : true;
			_viewPrefs._drawInLanes = inLane == 1 ? true : false;

			if (vehChar == SSMHDStrings.STR("None"))
			{ 
				_viewPrefs._vehChar = (char)32;
			}
			else if (vehChar == SSMHDStrings.STR("Speed"))
			{
				_viewPrefs._vehChar = SSMHDStrings.STR("Speed")[0];
			}
			else if (vehChar == SSMHDStrings.STR("Length"))
			{
				_viewPrefs._vehChar = SSMHDStrings.STR("Length")[0];
			}
			else if (vehChar == SSMHDStrings.STR("Class"))
			{
				_viewPrefs._vehChar = SSMHDStrings.STR("Class")[0];
			}
			else if (vehChar == SSMHDStrings.STR("Alignment"))
			{
				// Alignment mode is restored only when DEBUG_ALIGNMENT is set; otherwise the
				// default mode stays.
				if (LaneSetupJobConstants.DEBUG_ALIGNMENT == true)
				{
					_viewPrefs._vehChar = SSMHDStrings.STR("Alignment")[0];
				}
			}

			_viewPrefs._autoLanesHidden = autoHidden == 1 ? true : false;
		}

		private bool FetchSavedLanes()
		{
			int numLanes = 0;
			ArrayList arr = new ArrayList();

			//Legacy Sensor
			if (HDDriver.IsLegacy)
			{
				SavedCfgMsg msgSaved = new SavedCfgMsg(HDMsg.AccessType.Read);
				if (msgSaved.Communicate())
				{
					LaneInformationMsg msgLaneInfo = new LaneInformationMsg(HDMsg.AccessType.Read);
					if (msgLaneInfo.Communicate())
					{
						RadarTuningMsg msgRadarTun = new RadarTuningMsg(HDMsg.AccessType.Read);
						if (msgRadarTun.Communicate())
						{
							RadarTuningMsg2 msgRadarTun2 = new RadarTuningMsg2(HDMsg.AccessType.Read);
							if (msgRadarTun2.Communicate())
							{
								ApproachInformationMsg msgApproachInfo = new ApproachInformationMsg(HDMsg.AccessType.Read);
								if (msgApproachInfo.Communicate())
								{
									numLanes = msgSaved.NumLanes;
									for (int i = 0; i < numLanes; i++)
									{
										HDLane lane = new HDLane();
										lane.NearRange = msgSaved.LanesArr[i]._nearRange;
										lane.FarRange = msgSaved.LanesArr[i]._farRange;
										lane.State = msgSaved.LanesArr[i]._state;
										lane.Direction = msgSaved.LanesArr[i]._direction;
										lane.Description = msgLaneInfo.Lanes[i].Description;
										lane.TuningParams.ThresholdMultiplier = msgRadarTun.TuningParams[i].ThresholdMultiplier;
										lane.TuningParams.VolumeMultiplier = msgRadarTun.TuningParams[i].VolumeMultiplier;
										lane.TuningParams.SpeedMultiplier = msgRadarTun.TuningParams[i].SpeedMultiplier;
										lane.TuningParams.MinGapMultiplier = msgRadarTun.TuningParams[i].MinGapMultiplier;
										lane.TuningParams.DirectionProtection = msgRadarTun2.TuningParams[i];
										// Marks the lane as belonging to approach j when approach
										// j lists lane index i. At most four approaches are
										// checked.
										for (int j = 0; j < 4; j++)
										{
											if (msgApproachInfo.Approaches != null && j < msgApproachInfo.Approaches.Length)
											{
												for (int k = 0; k < msgApproachInfo.Approaches[j].Lanes.Length; k++)
												{
													if (msgApproachInfo.Approaches[j].Lanes[k] == i)
													{
														lane.Approaches[j] = true;
													}
												}
											}
										}

										arr.Add(lane);
									}
									_savedLanesFetchList = arr;
									return true;
								}
							}
						}
					}
				}
			}

			//Smartsensor HD and Tracker
			else
			{
				SavedLaneMsg msg = new SavedLaneMsg(0, HDMsg.AccessType.read);
				if (msg.Communicate())
				{
					numLanes = msg.NumConfiguredLanes;
					if (numLanes == 0)
					{
						//empty file
						return true;
					}

					int i;
					for (i = 0; i < numLanes; i++)
					{
						msg = new SavedLaneMsg((byte)i, HDMsg.AccessType.read);
						if (!msg.Communicate())
						{
							break;
						}
						arr.Add(msg.Lane);
					}

					// Only a complete read is kept; if any per-lane request fails, the lanes
					// fetched so far are dropped.
					if (i == numLanes)
					{
						_savedLanesFetchList = arr;
						return true;
					}
				}
			}

			return false;
		}

		private void HideShowAutoLanes()
		{
			_roadwayCtrl.AutoLanesHidden = !_roadwayCtrl.AutoLanesHidden;
		}

		/// <summary>
		/// Perform initial downloads of lanes, start other data-fetching tasks
		/// </summary>
		private bool Initialize()
		{
			if (FetchInitialData())
			{
				_roadwayCtrl.Compass = _orientation;
				if (_savedLanesFetchList != null)
				{
					// Undo capture is held off while the startup lanes are added, so loading them
					// does not become an undoable change.
					_roadwayCtrl.UndoLaneListCreated = false;
					for (int i = 0; i < _savedLanesFetchList.Count; i++)
					{
						_roadwayCtrl.WorkingLaneListAdd((HDLane)_savedLanesFetchList[i]);
						_roadwayCtrl.SavedLaneListAdd((HDLane)_savedLanesFetchList[i]);
						_rightSidebar.SavedLaneList.AddLane((HDLane)_savedLanesFetchList[i], true);
						_leftSidebar.SavedLaneList.AddLane((HDLane)_savedLanesFetchList[i], true);
					}
					_roadwayCtrl.UndoLaneListCreated = true;
					_savedLanesFetchList = null;
				}

				// Draw the beam blinders on the configure window if
				// the sensor is limited to a specific beam width.
				if (_limitedBeam == true)
				{
					_roadwayCtrl.ShowBeamBlinders = true;
					_leftSidebar.SliderPosition = _rightSidebar.SliderPosition = new Point(0, _configuredBeamOffset);
					_roadwayCtrl.BeamOffset = _undoBeamOffset = _configuredBeamOffset;
					_roadwayCtrl.BeamWidth = _undoBeamWidth = CalculateBeamWidth(_configuredBeamOffset);
					WindowBaseLine = _configuredBeamOffset;
				}

				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Returns true at once for full-beam licences. For limited ones it returns true only after
		/// the sensor's beam offset is read.
		/// </summary>
		private bool IsBeamLimited()
		{
			_limitedBeam = false;
			if (SSMHDCommunication.License.Instance.FullBeamwidthAllowed == false)
			{
				_limitedBeam = true;
				LimitBeamAreaReadMsg msgLimit = new LimitBeamAreaReadMsg();
				if (!msgLimit.Communicate())
				{
					return false;
				}
				_configuredBeamOffset = (int)msgLimit.BeamOffset;
			}

			return true;
		}

		/// <summary>
		/// Clears events and automatic lanes, and optionally the stored configuration.
		/// </summary>
		/// <param name="all">true to clear stored config also</param>
		private void InitializeConfiguration(bool all)
		{
			//Clear all events off the screen.
			_roadwayCtrl._eventlist.EmptyList();

			//Clear vehicle array
			_roadwayCtrl.EmptyAutoLaneList();
			_rightSidebar.EmptyAutoLaneList();
			_leftSidebar.EmptyAutoLaneList();

			if (all == true)
			{
				_leftSidebar.EmptySavedLaneList();
				_rightSidebar.EmptySavedLaneList();
				_roadwayCtrl.EmptyRoadwayLaneList();
				_gotWidth = false;
			}

			//repaint
			_leftSidebar.Invalidate();
			_rightSidebar.Invalidate();
			_roadwayCtrl.UpdateVehicleArrays();
			_roadwayCtrl.UpdateVehicleEvents();
			_roadwayCtrl.Invalidate();
		}


		/// <summary>
		/// Left sidebar view switched 1-6
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="windowNum"></param>
		private void LeftSideBarWindowSwitched(object sender, int windowNum)
		{
			OnMouseDown(null);
			_leftSidebar.CurrentWindow = (LaneSetupSidebar.ConfigContent)windowNum;
			_leftSidebar.Refresh();
		}

		// Lets the user pick a lane configuration file and loads it into the roadway.
		// An invalid file is reported to the user.
		private void LoadConfigFromFile()
		{
			BaseRegistry reg = new BaseRegistry(BaseGlobals.FullFramework);
			string path = reg.GetString(HKEY_CURRENT_USER,
				"Software\\OBDELIN\\SS125\\LaneCfg", "LoadCfgFile");

			// create dialog box object
			OpenFileDialog opDialog = new OpenFileDialog();
			// set appropriate properties
			opDialog.Filter = SSMHDStrings.STR("Lane Configuration Files")+" (*.cfg)|*.cfg";
			opDialog.FileName = path;
			try
			{
				opDialog.InitialDirectory = Path.GetDirectoryName(path);
			}
			catch (ArgumentException) { } // can happen
			catch (PathTooLongException) { } // shouldn't happen
			opDialog.RestoreDirectory = true;


			// show dialog box
			if (opDialog.ShowDialog() == DialogResult.OK)
			{
				StreamReader fs = new StreamReader(opDialog.FileName);

				reg.SetString(HKEY_CURRENT_USER,
					"Software\\OBDELIN\\SS125\\LaneCfg", "LoadCfgFile", opDialog.FileName);
				// A rejected file leaves an auto-closing notice (2000 ms). The reader is closed
				// either way.
				if (!_roadwayCtrl.LoadFromFile(ref fs))
				{
					MessageDlg dlg = new MessageDlg(SSMHDStrings.STR("Invalid config file!"), MessageDlg.MessageDlgButtons.none, true, ActualBounds, 2000, 130, 75);
					dlg.Text = SSMHDStrings.STR("Invalid!");
					dlg.Icon = Icon;
					dlg.ShowDialog();
				}
				fs.Close();
			}
		}

		/// <summary>
		/// Runs once, from the first paint.
		/// </summary>
		private void LoadControls()
		{
			// Add sidebars, calculate the proper visibility of the modes, then add 'em, too.
			Controls.Add(_leftSidebar);
			Controls.Add(_rightSidebar);

			Controls.Add(_okButton);
			Controls.Add(_cancelButton);

			Controls.Add(_vehModeCtrl);
			Controls.Add(_toolsCtrl);
			Controls.Add(_hideShowBtn);
			
			Controls.Add(_roadwayCtrl);

			_leftSidebar.Refresh();
			_rightSidebar.Refresh();
			_roadwayCtrl.Refresh();
		}

		private void HideShowButtonClicked(object sender)
		{
			OnMouseDown(null);
			_optionsDlg = new OptionsDlg(_roadwayCtrl.AutoLanesHidden,
				_viewPrefs._showNames, _viewPrefs._showDirection, 
				_viewPrefs._showCompass, _roadwayCtrl.ShowAlignment);
			_optionsDlg.DlgBoxEventNotice += PopupEventNotice;
			Point position = BaseGlobals.MultiAdjust(new Point(50, 95), true, true, true);
			_optionsDlg.OptionsClicked += new OptionsDlg.OptionsDlgEvent(OptionsToolSelected);
			
			CreatePopup(_optionsDlg, SSMHDStrings.STR("Roadway Options"), false);
			PopupLocation = new Point(ActualLocation.X + position.X, ActualLocation.Y + position.Y);
		}
		
		/// <summary>
		/// Event handler for portal OK and Cancel buttons
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void OkCancelButtonClick(object sender, System.EventArgs e)
		{
			OnMouseDown(null);      // Cancels any cofiguration setup dialogs
			int msgStyle = 1;
			bool driftExceeded = false;

			if (sender == _okButton || sender == _portals)
			{
				if (sender == _portals) 
				{
					// The portal forces the form to close once the prompt is answered.
					CloseTheThing = true;
				}
				// Check for the number of lanes configured. It cannot exceed
				// 22, for reasons documented in LaneList.cs. This shouldn't
				// happen because we disable the autodetect lanes to make room
				// if necessary, assuming that the overall auto lane area is
				// large enough to hold all the saved lanes.
				if (_roadwayCtrl.RoadwayLaneList.Count > 22)
				{
					MessageDlg msg = new MessageDlg(SSMHDStrings.STR("You cannot save more than 22 lanes and excluded areas!"),
						MessageDlg.MessageDlgButtons.ok, true, ActualBounds);
					msg.Text = SSMHDStrings.STR("Too many lanes!");
					msg.Icon = Icon;
					msg.ShowDialog();
					return;
				}


				// Check for the number activated, excluding any that can't
				// be seen because of the sensor limitations in beam width.
				msgStyle = 0;
				if (ActiveLanesExceedMaxAllowed() == true)
				{
					string msgStr = SSMHDStrings.STR("You cannot save more than 22 active lanes!");
					if (SSMHDCommunication.License.Instance.MaxLanesAllowed != 22)
					{
						// The message text carries 22; the licensed limit is substituted when it
						// differs.
						msgStr = msgStr.Replace("22", SSMHDCommunication.License.Instance.MaxLanesAllowed.ToString());
					}

					MessageDlg msg = new MessageDlg(msgStr,
						MessageDlg.MessageDlgButtons.ok, true, ActualBounds);
					msg.Text = SSMHDStrings.STR("Too many lanes!");
					msg.Icon = Icon;
					msg.ShowDialog();
					return;
				}

				// Check for the sensor drift exceeded flag, 
				// so the tech can be warned that the sensor is extremely misaligned.
				if (_roadwayCtrl.IsExtremelyMisaligned == true)
				{
					MessageDlg msg = new MessageDlg(SSMHDStrings.STR("Sensor is not well-aligned! Save the configuration anyway?"),
						MessageDlg.MessageDlgButtons.yesno, true, ActualBounds);
					msg.Text = SSMHDStrings.STR("Sensor not aligned!");
					msg.Icon = Icon;

					if (DialogResult.Yes != msg.ShowDialog())
					{
						return;
					}
					else
					{
						// After the user confirms the misalignment, the save runs without the
						// usual prompt.
						driftExceeded = true;
					}
				}
			}


			// Check to see if any changes have been made, before remaking the auto/saved lanes.
			bool changed = false;
			bool compassChanged = false;

			// The beam counts as changed only when its offset differs from the one read at
			// startup; a width-only change is not compared.
			bool beamsChanged = !(_roadwayCtrl.BeamOffset == _configuredBeamOffset);
			// Entries are compared pairwise by index against the saved list. A null saved entry
			// also counts as a change.
			if (_roadwayCtrl.RoadwayLaneList.Count != _leftSidebar.SavedLaneList.Count)
			{
				changed = true;
			}
			else
			{
				// go through saved list and verify no changes from the
				// current LaneList
				for (int i = 0; i < _roadwayCtrl.SavedLaneList.Count; i++)
				{
					HDLane saved = _roadwayCtrl.SavedLaneList.GetLane(i);
					if (saved != null)
					{
						HDLane current = _roadwayCtrl.RoadwayLaneList.GetLane(i);

						if (saved.Compare(current))
						{
							continue;
						}    // end if it's the same, continue

						changed = true;

						break;
					}    // end if something is there

					changed = true;

					break;
				}    // end of list (or until change is detected)
			}    // end create user-change flag or skip

			// check whether the compass was changed as well
			if (_orientation != _originalOrientation)
			{
				compassChanged = true;
			}

			// With nothing changed the form closes without asking. SkipClose keeps it open, and a
			// null sender means OnClosing is already closing it.
			if (changed == false && compassChanged == false && !beamsChanged)
			{
				CloseTheThing = true;
				if(sender != null && SkipClose == false)
				{
					Close();
				}
			}
			else
			{
				if (driftExceeded)
				{
					_okCancelDlg = new OkCancelDlg(0);
					OkCancelDlgBtnClicked(_okCancelDlg, true);
				}
				else
				{
					_okCancelDlg = new OkCancelDlg(msgStyle);
					_okCancelDlg.Location = BaseGlobals.MultiAdjust(new Point(46, 88), true, true, true);
					CreatePopup(_okCancelDlg, SSMHDStrings.STR("Save changes?"), true);
					// Applies the prompt's result right away, using the dialog object created
					// above.
					OkCancelDlgBtnClicked(null, _okCancelDlg.Result);
				}
			}
		}


		/// <summary>
		/// Saves the configuration to the sensor when confirmed and closes the form,
		/// or offers to try again when saving fails.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="result"></param>
		private void OkCancelDlgBtnClicked(object sender, bool result)
		{
			if (result == true)
			{
				if (_okCancelDlg.Style == 0 || _okCancelDlg.Style == 3)
				{
					// switch to prompt to save file
					_okCancelDlg.Style = 2;
					Cursor.Current = Cursors.WaitCursor;
					TerminateThreads(10);
					SaveGeneralCfg();
					SaveBeamWidth();
					_roadwayCtrl.RemoveLanesOutsideTheBeam();
					if (_roadwayCtrl.RoadwayLaneList.SaveList() == true)
					{
						CloseTheThing = true;
						if (SkipClose == false)
						{
							Close();
						}
						Cursor.Current = Cursors.Default;
						return;
					}

					//on failure restart threads
					StartDataThread();

					_okCancelDlg = new OkCancelDlg(3);
					_okCancelDlg.ButtonClicked += OkCancelDlgBtnClicked;
					_okCancelDlg.Location = BaseGlobals.MultiAdjust(new Point(46, 88), true, true, true);
					CreatePopup(_okCancelDlg, SSMHDStrings.STR("Try again?"), true);
					Cursor.Current = Cursors.Default;
				}
				else
				{
					CloseTheThing = true;
					if (SkipClose == false)
					{
						Close();
					}
					Cursor.Current = Cursors.Default;
				}

			}
			else
			{
				Cursor.Current = Cursors.Default;
				BringToFront();
			}
		}

		/// <summary>
		/// Closes any open popups and clears click marks.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (_vehModeMenu != null)
			{
				_vehModeMenu.Close();
			}
			if (_sidebarMenu != null)
			{
				_sidebarMenu.Close();
			}
			if (_sidebarPopup != null)
			{
				_sidebarPopup.Close();
			}
			if (_roadwayPopup != null)
			{
				RoadwayPopupClosed();
			}
			if (_okCancelDlg != null)
			{
				_okCancelDlg.Close();
			}
			if (_toolsDlg != null)
			{
				_toolsDlg.Close();
			}
			if (_optionsDlg != null)
			{
				_optionsDlg.Close();
			}
			if (_restartCfgDlg != null)
			{
				_restartCfgDlg.Close();
			}

			if (_roadwayCtrl != null)
			{
				_roadwayCtrl.ClearClickMark();
			}
			if (_leftSidebar != null && _leftSidebar.CurrentWindow > 0)
			{
				_leftSidebar.ClearClickMark();
			}
			if (_rightSidebar != null && _rightSidebar.CurrentWindow > 0)
			{
				_rightSidebar.ClearClickMark();
			}
			//base class function
			if (e != null) base.OnMouseDown(e);
		}


		/// <summary>
		/// Asks to save changes before closing; cancels the close if not done.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnClosing(CancelEventArgs e)
		{
			if (CloseTheThing == false)
			{
				OkCancelButtonClick(null, null);
			}

			if (CloseTheThing)
			{
				base.OnClosing(e);
			}
			else
			{
				e.Cancel = true;
			}
		}

		/// <summary>
		/// Block the clear background that is done in base class
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPaintBackground(PaintEventArgs e)
		{

		}

		/// <summary>
		/// Paints the form to an image, then draws that image to the screen.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPaint(PaintEventArgs e)
		{
			// Everything is drawn into _bitmap, then copied to the screen for the clip rectangle
			// only.
			Graphics g = Graphics.FromImage(_bitmap);
			PaintEventArgs args = new PaintEventArgs(g, e.ClipRectangle);

			// have to do this to get base class to independently draw background
			// which cant happen here since we don't draw to the screen directly
			// but to an image which is painted with base class OnPaint()
			UseBackgroundImage = false;
			base.OnPaintBackground(args);

			DrawSensor(g);
			_unitsLbl.OnDraw(g, true);

			// Child controls are added on the first paint rather than in the constructor.
			if (_loaded == false)
			{
				_loaded = true;
				LoadControls();
			}
			base.OnPaint(args);
			e.Graphics.DrawImage(_bitmap, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle, GraphicsUnit.Pixel);
			g.Dispose();
		}

		/// <summary>
		/// Handle when one of the pop-up menu options is selected.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="result"></param>
		private void OptionsToolSelected(object sender, int result)
		{
			_optionsDlg.Close();
			BringToFront();
			// Option indexes as sent by OptionsDlg.
			const int Hide = 0, Names = 1, Direction = 2, Compass = 3, Align = 4;
			switch (result)
			{
				case Hide:
					HideShowAutoLanes();
					break;
				case Names:
					_roadwayCtrl.ShowLaneNames = !_viewPrefs._showNames;
					_viewPrefs._showNames = !_viewPrefs._showNames;
					break;
				case Direction:
					_roadwayCtrl.ShowLaneDirections = !_viewPrefs._showDirection;
					_viewPrefs._showDirection = !_viewPrefs._showDirection;
					break;
				case Compass:
					_roadwayCtrl.ShowCompass = !_viewPrefs._showCompass;
					_viewPrefs._showCompass = !_viewPrefs._showCompass;
					break;
				case Align:
					_roadwayCtrl.ShowAlignment = !_roadwayCtrl.ShowAlignment;
					// Turning alignment off also turns it off in both sidebars; turning it on
					// leaves the sidebars as they are.
					if (!_roadwayCtrl.ShowAlignment)
					{
						_leftSidebar.ShowAlignment = false;
						_rightSidebar.ShowAlignment = false;
					}
					_leftSidebar.Refresh();
					_rightSidebar.Refresh();
					_roadwayCtrl.Refresh();
					break;
			}
		}

		/// <summary>
		/// Handlers dialog/msg box signaling that it's closed so we can refocus our own window.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="result"></param>
		private void PopupClosed(object sender, BaseDlgBox.DlgBoxResult result)
		{
			// A click outside the popup also closes any other popups.
			if (result == BaseDlgBox.DlgBoxResult.noaction) //click outside of cleared popup
				OnMouseDown(null);

			BringToFront();
		}
		
		/// <summary>
		/// Handlers dialog/msg box where updated info and/or a seperate action has occured
		/// but the box does not need to be closed
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="result"></param>
		private void PopupEventNotice(object sender, BaseDlgBox.DlgBoxResult result)
		{
			BringToFront();
		}

		/// <summary>
		/// Reset the detection zone to show blank histogram, no vehicles.
		/// </summary>
		private void ResetAlignment()
		{
			_recentVehEvents.Clear();
			_leftSidebar.UpdateCentroidArray(null, false);
			_rightSidebar.UpdateCentroidArray(null, false);
			_roadwayCtrl.UpdateRecentVehicles(null);
			_leftSidebar.Refresh();
			_rightSidebar.Refresh();
			_roadwayCtrl.Refresh();
		}

		/// <summary>
		/// Restarts auto-configuration on the sensor and clears tracks and peaks.
		/// </summary>
		private bool RestartAutoConfiguration()
		{
			AutoConfigResetMsg msg = new AutoConfigResetMsg();

			if (msg.Communicate() == true)
			{
				_leftSidebar.ClearTracks();
				_rightSidebar.ClearTracks();
				if (_peaksBinArr != null)
				{
					_peaksBinArr = null;
				}
				if (_peaksSizeArr != null)
				{
					_peaksSizeArr = null;
				}
				_leftSidebar.ClearPeaks();
				_rightSidebar.ClearPeaks();
				_roadwayCtrl.Invalidate();

				ResetAlignment();
				return true;
			}
			else
			{
				return false;
			}

		}

		/// <summary>
		/// Handles the answer of the restart auto-configuration dialog.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="result"></param>
		private void RestartCfgResult(object sender, bool result)
		{
			if (result == true)
			{
				//Restart autoconfiguration.
				if (_restartCfgDlg.Style == 0 || _restartCfgDlg.Style == 2)
				{
					_restartCfgDlg.Style = 1;
					Cursor.Current = Cursors.WaitCursor;
					if (RestartAutoConfiguration() == false)
					{
						_restartCfgDlg.Style = 2;
						return;
					}
					InitializeConfiguration(false);
					Cursor.Current = Cursors.Default;
				}
				ResetAlignment();
				//doesn't exit config
			}

			_restartCfgDlg.Hide();
		}

		/// <summary>
		/// Right sidebar view switched 1-6
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="windowNum"></param>
		private void RightSideBarWindowSwitched(object sender, int windowNum)
		{
			OnMouseDown(null);
			_rightSidebar.CurrentWindow = (LaneSetupSidebar.ConfigContent)windowNum;
			_rightSidebar.Refresh();
		}
		
		/// <summary>
		/// Draws the beam blinders when the roadway control asks for it.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="instruction"></param>
		private void RoadwayCtrlBlindersDraw(object sender, string instruction)
		{
			// Only do this if it's a limited width, so the configure window can show these
			if (instruction == "drawBlinders")
			{
				_drawRoadwayBlinders = true;
				Invalidate(BaseGlobals.MultiAdjust(0, 249, 235, 5, true, true, true));
			}
		}
		
		/// <summary>
		/// Starts dragging the beam window on limited-beam sensors.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void RoadwayCtrlMouseDown(object sender, MouseEventArgs e)
		{
			if (SSMHDCommunication.License.Instance.FullBeamwidthAllowed == false && _gotWidth == true)
			{
				_roadwayCtrl.DrawRoadwayGrip = true;
				// Converts pixel y to a bin, with 250 at the top. For example, with DPI times zoom
				// at 2, e.Y = 100 gives 250 - 50 = 200.
				int selectBin = 250 - (int)(e.Y / (BaseGlobals.DpiFactor * BaseGlobals.ZoomFactor));

				if (selectBin < WindowBaseLine)
				{
					_draggingStartPoint = selectBin;
					_windowBaseLineReference = WindowBaseLine;
					_dragging = true;

					if (WindowBaseLine < 10)
					{
						_roadwayCtrl.DrawRoadwayGrip = true;
						_roadwayCtrl.Invalidate();
					}
				}

				int scaledBeamGripX = BaseGlobals.MultiAdjust(1, true, false);
				int adjustedBeamGripX = e.X / scaledBeamGripX;
				if (_roadwayCtrl.DrawRoadwayGrip && adjustedBeamGripX >= 182 && adjustedBeamGripX <= 199 && selectBin < (WindowBaseLine + 8))
				{
					_draggingStartPoint = selectBin;
					_windowBaseLineReference = WindowBaseLine;
					_dragging = true;
				}

				if (selectBin > (WindowBaseLine + CalculateBeamWidth(WindowBaseLine)))
				{
					_roadwayCtrl.DrawRoadwayGrip = true;
					_roadwayCtrl.Invalidate();
				}

				// Remembers the beam before the drag, so undo can restore it.
				if (_dragging == true)
				{
					_undoBeamOffset = _roadwayCtrl.BeamOffset;
					_undoBeamWidth = _roadwayCtrl.BeamWidth;
				}
			}
			OnMouseDown(e);
		}


		private void RoadwayMouseMove(object sender, MouseEventArgs e)
		{
			if (_dragging == true)
			{
				// The baseline follows the pointer by the bins moved since the press; the setter
				// clamps it to 0..26.
				int selectBin = 250 - (int)(e.Y / (BaseGlobals.DpiFactor * BaseGlobals.ZoomFactor));
				int windowOffset = selectBin - _draggingStartPoint;
				WindowBaseLine = _windowBaseLineReference + windowOffset;

				_rightSidebar.SliderPosition = _leftSidebar.SliderPosition = new Point(_rightSidebar.SliderPosition.X, WindowBaseLine);
				_roadwayCtrl.BeamOffset = WindowBaseLine;
				_roadwayCtrl.BeamWidth = CalculateBeamWidth(WindowBaseLine);

				if (_rightSidebar.CurrentWindow == LaneSetupSidebar.ConfigContent.slider)
				{
					_rightSidebar.Invalidate();
				}
				if (_leftSidebar.CurrentWindow == LaneSetupSidebar.ConfigContent.slider)
				{
					_leftSidebar.Invalidate();
				}

				_roadwayCtrl.Invalidate();
			}
		}

		private void RoadwayMouseUp(object sender, MouseEventArgs e)
		{
			_dragging = false;
			_roadwayCtrl.Invalidate();
		}
		
		/// <summary>
		/// Closing or applying one of the popup menu edit/delete options.
		/// </summary>
		/// <param name="lane">the lane that has been edited, or null if options dialog</param>
		private void RoadwayPopupHandler(HDLane lane)
		{
			if (_roadwayPopup == null) return;
			_undoBeamOffset = _roadwayCtrl.BeamOffset;
			_undoBeamWidth = _roadwayCtrl.BeamWidth;
			_roadwayCtrl.ModifiedLane = _roadwayPopup.CurrentLane;
			if (_roadwayPopup.AutoLanesHidden != _roadwayCtrl.AutoLanesHidden)
			{
				_roadwayCtrl.AutoLanesHidden = _roadwayPopup.AutoLanesHidden;
			}

		}

		/// <summary>
		/// Opens the roadway popup for the clicked bin and lane.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="binSelected"></param>
		/// <param name="lanes"></param>
		/// <param name="lane"></param>
		private void RoadwayCtrlMouseUp(object sender, int binSelected, LaneList lanes, HDLane lane)
		{
			if (SSMHDCommunication.License.Instance.FullBeamwidthAllowed == false)
			{
				if (_dragging == true)
				{
					_dragging = false;
					_roadwayCtrl.ClearClickMark();
					return;
				}

				if (binSelected < _roadwayCtrl.BeamOffset ||
							binSelected > (_roadwayCtrl.BeamOffset + _roadwayCtrl.BeamWidth))
				{
					_roadwayCtrl.ClearClickMark();
					return;
				}
			}

			_roadwayPopup = new RoadwayClickPopup(lane, binSelected);
			_roadwayPopup.AutoLanesHidden = _roadwayCtrl.AutoLanesHidden;
			_roadwayCtrl.SelectLane(lane);
			
			// Clicks below bin 105 put the popup above the click. Active and inactive lanes are
			// shifted 142 units up, other states 135; higher clicks put it 15 below.
			int yLoc = 250 - binSelected;
			if (binSelected < 105)
			{
				if (lane.State == LaneState.active || lane.State == LaneState.inactive)
				{
					yLoc = yLoc - 142;
				}
				else
				{
					yLoc = yLoc - 135;
				}
			}
			else
			{
				yLoc = yLoc + 15;
			}

			_roadwayPopup.PopupChanged += RoadwayPopupHandler;
			_roadwayPopup.DlgBoxEventNotice += PopupClosed;
			Point position = BaseGlobals.MultiAdjust(39, yLoc, true, true, true);
			CreatePopup(_roadwayPopup, SSMHDStrings.STR("Modify Roadway"), false);
			// Hidden while it moves, so it does not flash at its default location.
			PopupVisible = false;
			PopupLocation = new Point(ActualLocation.X + position.X, ActualLocation.Y + position.Y);
			PopupVisible = true;
			_roadwayPopup.BringToFront();
			
		}

		private void RoadwayPopupClosed()
		{
			_roadwayCtrl.DeselectLane();
			// The popup is closed and released only on the full framework; elsewhere the reference
			// is kept.
			if (BaseGlobals.FullFramework == true)
			{
				_roadwayPopup.Close();
				_roadwayPopup =  null;
			}
			BringToFront();
		}

		/// <summary>
		/// Handles updating all widgets with the new compass setting.
		/// </summary>
		/// <param name="orientation"></param>
		private void RoadwayCompassClicked(Orientation orientation)
		{
			_orientation = orientation;
		}

		/// <summary>
		/// For limited-beam sensors, save the beam width to the sensor.
		/// </summary>
		private void SaveBeamWidth()
		{
			// Only limited-beam licences store a beam window; the result is not checked.
			if (SSMHDCommunication.License.Instance.FullBeamwidthAllowed == false)
			{
				LimitBeamAreaWriteMsg msg = new LimitBeamAreaWriteMsg();
				msg.BeamOffset = _roadwayCtrl.BeamOffset;
				msg.BeamWidth = _roadwayCtrl.BeamWidth;
				msg.Communicate();
			}
		}

		/// <summary>
		/// Lets the user pick a file and saves the roadway configuration to it.
		/// </summary>
		private void SaveConfigToFile()
		{
			BaseRegistry reg = new BaseRegistry(BaseGlobals.FullFramework);
			string path = reg.GetString(HKEY_CURRENT_USER,
				"Software\\OBDELIN\\SS125\\LaneCfg", "LoadCfgFile");

			// create dialog box object
			SaveFileDialog saveDialog = new SaveFileDialog();
			// set appropriate properties
			saveDialog.Filter = SSMHDStrings.STR("Lane Configuration Files") + " (*.cfg)|*.cfg";
			saveDialog.FileName = path;
			try
			{
				saveDialog.InitialDirectory = Path.GetDirectoryName(path);
			}
			catch (ArgumentException) { } // can happen
			catch (PathTooLongException) { } // shouldn't happen
			saveDialog.RestoreDirectory = true;

			// show dialog box
			if (saveDialog.ShowDialog() == DialogResult.OK)
			{
				// Overwrites any existing file. The chosen path is stored under "SaveCfgFile",
				// while the dialog starts from "LoadCfgFile".
				StreamWriter fs = null;
				try
				{
					fs = new StreamWriter(saveDialog.FileName, false);

					reg.SetString(HKEY_CURRENT_USER,
						"Software\\OBDELIN\\SS125\\LaneCfg", "SaveCfgFile", saveDialog.FileName);
					_roadwayCtrl.SaveToFile(ref fs);
				}
				catch (UnauthorizedAccessException)
				{	// access violation
					Rectangle rect = new Rectangle(ActualLocation.X, ActualLocation.Y, Width, Height);
					MessageDlg dlg = new MessageDlg(SSMHDStrings.STR("Failed to save. Access violation."), MessageDlg.MessageDlgButtons.ok, true, rect);
					dlg.Text = SSMHDStrings.STR("Failed!");
					dlg.Icon = Icon;
					dlg.ShowDialog();
				}
				if (fs != null) fs.Close();
			}
		}

		/// <summary>
		/// Saves the detection zone angle to the sensor.
		/// </summary>
		/// <returns></returns>
		private bool SaveGeneralCfg()
		{
			_generalCfgMsg = new GeneralConfigurationMsg(HDMsg.AccessType.Read);
			if (_generalCfgMsg.Communicate() && _generalCfgMsg.ValidResponse == true)
			{
				_generalCfgMsg.RequestPacket.Payload.Access = HDMsg.AccessType.Write;
				_generalCfgMsg.RequestPacket.Payload.Data = _generalCfgMsg.ResponsePacket.Payload.Data;
				if (_roadwayCtrl.Compass == Orientation.north)
				{
					_generalCfgMsg.Orientation = "NN";
				}
				else if (_roadwayCtrl.Compass == Orientation.east)
				{
					_generalCfgMsg.Orientation = "EE";
				}
				else if (_roadwayCtrl.Compass == Orientation.south)
				{
					_generalCfgMsg.Orientation = "SS";
				}
				else if (_roadwayCtrl.Compass == Orientation.west)
				{
					_generalCfgMsg.Orientation = "WW";
				}

				return _generalCfgMsg.Communicate();
			}

			return false;
		}

		private void SavePrefsToRegistry()
		{
			BaseRegistry reg = new BaseRegistry(BaseGlobals.FullFramework);
			
			string vehChar = SSMHDStrings.STR("None");
			if (_roadwayCtrl != null)
			{
				// The mode character is compared against the first letter of each mode name; a
				// later match overwrites an earlier one.
				if (_roadwayCtrl.VehicleChar == (char)32)
				{
					vehChar = SSMHDStrings.STR("None");
				}
				if (_roadwayCtrl.VehicleChar == SSMHDStrings.STR("Speed")[0])
				{
					vehChar = SSMHDStrings.STR("Speed");
				}
				if (_roadwayCtrl.VehicleChar == SSMHDStrings.STR("Length")[0])
				{
					vehChar = SSMHDStrings.STR("Length");
				}
				if (_roadwayCtrl.VehicleChar == SSMHDStrings.STR("Class")[0])
				{
					vehChar = SSMHDStrings.STR("Class");
				}
				if (_roadwayCtrl.VehicleChar == SSMHDStrings.STR("Alignment")[0])
				{
					vehChar = SSMHDStrings.STR("Alignment");
				}
			}
			
			reg.SetInt(HKEY_CURRENT_USER, "Software\\OBDELIN\\SS125\\LaneCfg", "LSidebar", _leftSidebar != null ? (int)_leftSidebar.CurrentWindow : 0);
			reg.SetInt(HKEY_CURRENT_USER, "Software\\OBDELIN\\SS125\\LaneCfg", "RSidebar", _rightSidebar != null ? (int)_rightSidebar.CurrentWindow : 0);
			reg.SetString(HKEY_CURRENT_USER, "Software\\OBDELIN\\SS125\\LaneCfg", "VehChar", vehChar);
			
			reg.SetInt(HKEY_CURRENT_USER, "Software\\OBDELIN\\SS125\\LaneCfg", "ShowNames", (_viewPrefs._showNames) ? 1 : 0);
			reg.SetInt(HKEY_CURRENT_USER, "Software\\OBDELIN\\SS125\\LaneCfg", "ShowDirection", (_viewPrefs._showDirection) ? 1 : 0);
			if (_roadwayCtrl != null)
			{
				reg.SetInt(HKEY_CURRENT_USER, "Software\\OBDELIN\\SS125\\LaneCfg", "ShowCompass", (_roadwayCtrl.ShowCompass) ? 1 : 0);
				reg.SetInt(HKEY_CURRENT_USER, "Software\\OBDELIN\\SS125\\LaneCfg", "DrawInLanes", (_roadwayCtrl.DrawInLanes) ? 1 : 0);
				reg.SetInt(HKEY_CURRENT_USER, "Software\\OBDELIN\\SS125\\LaneCfg", "AutoLanesHidden", (_roadwayCtrl.AutoLanesHidden) ? 1 : 0);
				reg.SetInt(HKEY_CURRENT_USER, "Software\\OBDELIN\\SS125\\LaneCfg", "ShowAlignment", (_roadwayCtrl.ShowAlignment) ? 1 : 0);
			}
		}

		/// <summary>
		/// Handle when one of the pop-up menu options is selected.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="result"></param>
		private void SetupToolSelected(object sender, int result)
		{
			_toolsDlg.Close();
			BringToFront();
			// Tool indexes as sent by SetupToolsDlg.
			const int Undo = 0, Erase = 1, Save = 2, Load = 3, Reset = 4, Clear = 5;
			switch (result)
			{
				case Undo:
					UndoLastConfigChange();
					break;
				case Erase:
					EraseEditArea();
					break;
				case Save:
					SaveConfigToFile();
					break;
				case Load:
					LoadConfigFromFile();
					break;
				case Reset:
					_restartCfgDlg = new RestartCfgDlg(0, 0);
					_restartCfgDlg.YesNoClicked += RestartCfgResult;
					_restartCfgDlg.Location = BaseGlobals.MultiAdjust(new Point(46, 148), true, true, true);
					// This dialog is hosted as a child control rather than a popup;
					// RestartCfgResult hides it.
					Controls.Add(_restartCfgDlg);
					_restartCfgDlg.BringToFront();
					break;
				case Clear:
					ResetAlignment();
					break;
			}
		}

		private void SidebarMenuPopup(object sender, int window)
		{
			_sidebarMenu = new SidebarMenu();
			Point position;
			if (sender == _leftSidebar)
			{
				_sidebarMenu.CurrentWindow = (int)_leftSidebar.CurrentWindow;
				_sidebarMenu.LeftSide = true;
				_sidebarMenu.SidebarWindowChanged += LeftSideBarWindowSwitched;
				position = BaseGlobals.MultiAdjust(new Point(14, 126), true, true, true);
			}
			else
			{
				_sidebarMenu.CurrentWindow = (int)_rightSidebar.CurrentWindow;
				_sidebarMenu.LeftSide = false;
				_sidebarMenu.SidebarWindowChanged += RightSideBarWindowSwitched;
				position = BaseGlobals.MultiAdjust(new Point(104, 126), true, true, true);
			}
			CreatePopup(_sidebarMenu, SSMHDStrings.STR("Sidebar Menu"), false);
			PopupLocation = new Point(ActualLocation.X + position.X, ActualLocation.Y + position.Y);
		}

		/// <summary>
		/// Opens the sidebar popup for the clicked bin.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="window"></param>
		/// <param name="bin"></param>
		private void SideBarClick(object sender, int window, int bin)
		{
			int leftright = 0;
			if (sender == _rightSidebar)
			{
				leftright = 1;
			}
			
			if (_sidebarPopup != null)
			{
				_sidebarPopup.Dispose();
				_sidebarPopup = null;
			}

			// Only views 1 and 2 have a click popup.
			if (window == 1 || window == 2)
			{
				// Lane Peaks / Detected Lanes
				if (window == 1)
				{
					_sidebarPopup = new SidebarClickPopup(leftright, window, _roadwayCtrl.RoadwayLaneList, _rightSidebar.AutoLaneList, bin, _roadwayCtrl.ShowAlignment, _leftSidebar.ShowAlignment);
					_sidebarPopup.DlgBoxEventNotice += PopupClosed;
				}
				else // Saved Lanes
				{
					_sidebarPopup = new SidebarClickPopup(leftright, window, _roadwayCtrl.RoadwayLaneList, _rightSidebar.SavedLaneList, bin, _roadwayCtrl.ShowAlignment, _leftSidebar.ShowAlignment);
					_sidebarPopup.DlgBoxEventNotice += PopupClosed;
				}

				_sidebarPopup.CopyEntireCfg += CopyEntireSidebar;
				_sidebarPopup.CopyLane += CopyLaneFromSidebar;
				_sidebarPopup.ShowLaneAlignment += ShowLaneAlignment;
				int yLoc = 53;
				if (_sidebarPopup.LaneSelected.State == LaneState.alignmentInvalid || _sidebarPopup.LaneSelected.State == LaneState.alignmentCalculating)
				{ 
					yLoc += 5;
				}
				_sidebarPopup.Location = BaseGlobals.MultiAdjust(new Point(39, yLoc), true, true, true);
				CreatePopup(_sidebarPopup, SSMHDStrings.STR("Sidebar Options"), false);
			}
		}

		private void SidebarMouseDown(object sender, MouseEventArgs e)
		{
			LaneSetupSidebar sideBarClicked = (LaneSetupSidebar)sender;
			LaneSetupSidebar otherSider = sideBarClicked.LeftSide ? _rightSidebar : _leftSidebar;


			// Only the slider view, after the beam limit is read, reacts. Presses outside bins
			// 0..75 are ignored.
			if (sideBarClicked.CurrentWindow == LaneSetupSidebar.ConfigContent.slider && _gotWidth == true)
			{
				int selectBin = 250 - (int)(e.Y / (BaseGlobals.DpiFactor * BaseGlobals.ZoomFactor));
				if (selectBin > 75 || selectBin < 0)
				{
					return;
				}

				bool changeDisplayed = false;
				// A press outside the current slider jumps the beam there. Either way a drag
				// starts, and undo points at the resulting window.
				if (selectBin < WindowBaseLine || selectBin > WindowBaseLine + sideBarClicked.SliderLength)
				{
					WindowBaseLine = selectBin;
					sideBarClicked.SliderPosition = new Point(0, WindowBaseLine);
					otherSider.SliderPosition = new Point(0, WindowBaseLine);
					_roadwayCtrl.BeamOffset = WindowBaseLine;
					_roadwayCtrl.BeamWidth = CalculateBeamWidth(WindowBaseLine);

					changeDisplayed = true;
				}

				_draggingStartPoint = selectBin;
				_windowBaseLineReference = WindowBaseLine;
				_dragging = true;
				_undoBeamOffset = WindowBaseLine;
				_undoBeamWidth = CalculateBeamWidth(WindowBaseLine);

				if (changeDisplayed)
				{
					sideBarClicked.Invalidate();
					if (otherSider.CurrentWindow == LaneSetupSidebar.ConfigContent.slider)
					{
						otherSider.Invalidate();
					}
					_roadwayCtrl.Invalidate();
				}
			}

			OnMouseDown(e);
		}

		private void SidebarMouseMove(object sender, MouseEventArgs e)
		{
			if (_dragging == true)
			{
				int selectBin = 250 - (int)(e.Y / (BaseGlobals.DpiFactor * BaseGlobals.ZoomFactor));
				int windowOffset = selectBin - _draggingStartPoint;
				WindowBaseLine = _windowBaseLineReference + windowOffset;

				LaneSetupSidebar sideBarClicked = (LaneSetupSidebar)sender;
				LaneSetupSidebar otherSider = sideBarClicked.LeftSide ? _rightSidebar : _leftSidebar;

				sideBarClicked.SliderPosition = otherSider.SliderPosition = new Point(sideBarClicked.SliderPosition.X, WindowBaseLine);
				_roadwayCtrl.BeamOffset = WindowBaseLine;
				_roadwayCtrl.BeamWidth = CalculateBeamWidth(WindowBaseLine);

				sideBarClicked.Invalidate();
				if (otherSider.CurrentWindow == LaneSetupSidebar.ConfigContent.slider)
				{
					otherSider.Invalidate();
				}

				_roadwayCtrl.Invalidate();
			}
		}

		private void SidebarMouseUp(object sender, MouseEventArgs e)
		{
			_dragging = false;
			_roadwayCtrl.Invalidate();

		}

		/// <summary>
		/// Handle starting the update thread. (Efficient handling of resource usage when not needed.)
		/// </summary>
		private void StartDataThread()
		{
			_dataThreadKilled = false;
			_killThreads = false;
			_dataThread = new Thread(new ThreadStart(FetchDataThread));
			_dataThread.Start();
			_updateTimer.Enabled = true;
		}

		/// <summary>
		/// Handle stoppnig the update thread. (Efficient handling of resource usage when not needed.)
		/// </summary>
		public void TerminateThreads(int sleep)
		{
			if (LoadFailure)
			{
				return;
			}
			
			_killThreads = true;
			_updateTimer.Enabled = false;
			// wait for the data thread to stop
			while (true)
			{
				if (_dataThreadKilled)
				{
					break;
				}

				Thread.Sleep(sleep);
			}
		}

		/// <summary>
		/// Respond to user interactions with the Tools portal.
		/// </summary>
		/// <param name="sender"></param>
		private void ToolsButtonClicked(object sender)
		{
			OnMouseDown(null);
			_toolsDlg = new SetupToolsDlg(_roadwayCtrl.AutoLanesHidden);
			_toolsDlg.DlgBoxEventNotice += PopupEventNotice;
			Point p, position = _toolsDlg.Location = p = BaseGlobals.MultiAdjust(new Point(42, 65), true, true, true);
			_toolsDlg.ToolsClicked += SetupToolSelected;
			CreatePopup(_toolsDlg, SSMHDStrings.STR("Config Tools"), false);
			p = ActualLocation;
			PopupLocation = new Point(p.X + position.X, p.Y + position.Y);
		}

		/// <summary>
		/// Handle when 'undo' button is clicked.
		/// </summary>
		private void UndoLastConfigChange()
		{
			if (_undoBeamOffset != _roadwayCtrl.BeamOffset || _undoBeamWidth != _roadwayCtrl.BeamWidth)
			{
				int tmpBeamOffset = _undoBeamOffset;
				int tmpBeamWidth = _undoBeamWidth;
				_undoBeamOffset = _roadwayCtrl.BeamOffset; 
				_undoBeamWidth = _roadwayCtrl.BeamWidth;
				_roadwayCtrl.BeamOffset = tmpBeamOffset;
				_roadwayCtrl.BeamWidth = tmpBeamWidth;
				WindowBaseLine = _roadwayCtrl.BeamOffset;
				
				_rightSidebar.SliderPosition = new Point(0, WindowBaseLine);
				if (_rightSidebar.CurrentWindow == LaneSetupSidebar.ConfigContent.slider)
				{
					_rightSidebar.Invalidate();
				}

				_leftSidebar.SliderPosition = new Point(0, WindowBaseLine);
				if (_leftSidebar.CurrentWindow == LaneSetupSidebar.ConfigContent.slider)
				{
					_leftSidebar.Invalidate();
				}

				_roadwayCtrl.Invalidate();
			}
			else
			{
				_roadwayCtrl.UndoLastChange();
			}
		}

		/// <summary>
		/// Replaces the automatic lanes with those from the sensor.
		/// </summary>
		/// <param name="msg"></param>
		private void UpdateAutoLanes(AutoCfgMsg msg)
		{
			if (msg == null) return;
			// copy these variables so we don't have to lock while updating the sidebars
			LaneList lanesCopyTmp = new LaneList();

			LaneStruct[] arrTmp = msg.LanesArr;
			if (arrTmp != null)
			{
				if (arrTmp.Length > 0)
				{
					for (int i = 0; i < arrTmp.Length; i++)
					{
						HDLane lane = new HDLane();
						LaneStruct l = arrTmp[i];
						lane.State = l._state;
						lane.Direction = l._direction;
						// A lane straddling the display limit is cut at it: 75.9 for metric or UK
						// units, otherwise 249. For example, near 70 and far 80 in metric becomes
						// 70 to 75.9.
						if ((HDDriver.IsMetric || HDDriver.UseUKMeasurement) && l._nearRange < 75.9 && l._farRange > 75.9)
						{
							l._farRange = 75.9;
						}
						else if (l._nearRange < 249 && l._farRange > 249)
						{
							l._farRange = 249;
						}

						lane.NearRange = l._nearRange;
						lane.FarRange = l._farRange;
						lanesCopyTmp.AddLane(lane, true);
					}

					lanesCopyTmp.RenameDefaultLaneNames();
				}
			}

			//Replace lane objects in sidebars and roadway control
			_roadwayCtrl.AutoLaneList = lanesCopyTmp;
			_rightSidebar.AutoLaneList = lanesCopyTmp;
			_leftSidebar.AutoLaneList = lanesCopyTmp;			
		}

		/// <summary>
		/// Copies the lane peaks from the sensor to the sidebars.
		/// </summary>
		/// <param name="msg"></param>
		private void UpdatePeaks(GetHistogramDataMsg msg)
		{
			if (msg == null) return;
			// Fixed at 32 entries. CopyTo throws if the sensor arrays are longer, and the
			// sidebars' arrays must hold at least 32.
			_peaksBinArr = new int[32];
			_peaksSizeArr = new int[32];
			msg.PeaksBinArr.CopyTo(_peaksBinArr, 0);
			msg.PeaksSizeArr.CopyTo(_peaksSizeArr, 0);
			// Copy them for local use, to avoid having to lock
			if (_peaksSizeArr != null || _peaksBinArr != null)
			{
				if (_peaksBinArr != null) 
				{
					_peaksBinArr.CopyTo(_leftSidebar.PeaksBinArr, 0);
					_peaksBinArr.CopyTo(_rightSidebar.PeaksBinArr, 0);
				}
				if (_peaksSizeArr != null)
				{
					_peaksSizeArr.CopyTo(_leftSidebar.PeaksSizeArr, 0);
					_peaksSizeArr.CopyTo(_rightSidebar.PeaksSizeArr, 0);
				}

				if (_rightSidebar.CurrentWindow == LaneSetupSidebar.ConfigContent.centers)
				{
					_rightSidebar.Invalidate();
				}
				if (_leftSidebar.CurrentWindow == LaneSetupSidebar.ConfigContent.centers)
				{
					_leftSidebar.Invalidate();
				}
			}
		}

		/// <summary>
		/// Applies the data gathered by the data thread to the display.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void UpdateTimerTick(object sender, EventArgs e)
		{
			UpdateAutoLanes(_autoCfgMsg);
			UpdatePeaks(_peaksMsg);

			if (_newTracksRange > 0)
			{
				_rightSidebar.AddTracks(_newTracksRange);
				_leftSidebar.AddTracks(_newTracksRange);
				_newTracksRange = 0;
			}

			for (int i = 0; i < _eventMsgArr.Count; i++)
			{
				UpdateVehicleList((GetEventsMsg)_eventMsgArr[i]);

			}
			_autoCfgMsg = null;
			_peaksMsg = null;
			_eventMsgArr.Clear();

			_roadwayCtrl.UpdateVehicleEvents();

		}

		/// <summary>
		/// Add new events from the most recent fetch, which are stored in
		/// the GetEventsMsg object.
		/// </summary>
		/// <param name="msg"></param>
		private void UpdateVehicleList(GetEventsMsg msg)
		{
			if (msg == null) return;

			// update these vehicles one-at-a-time or a vehicle list returned from current sensor
			// stop showing vehicles
			_roadwayCtrl._eventlist.RemoveOldEvents();
			VehEvent newVeh = new VehEvent(msg);
			// Events with zero length, range or speed are not shown or counted.
			if (newVeh != null && newVeh.Length != 0 && newVeh.Range != 0 && newVeh.Speed != 0)
			{
				_newTracksRange = newVeh.Range;
				// Bin lookup uses range + 4 and only bins 1 to 249; anything else is treated as
				// empty.
				int bin = newVeh.Range + 4;
				BinType status = BinType.empty;
				if (bin > 0 && bin < 250)
				{
					status = _roadwayCtrl.RoadwayLaneList.GetBinTypeArr()[bin];
				}
				// should not be excluded type then (also taken care of inside EventList as well)
				if (status != BinType.excluded)
				{
					// should not be lane type if user wants all vehicles and not just in lane vehicles
					if (status != BinType.lane || _roadwayCtrl.DrawInLanes == false)
					{
						_roadwayCtrl._eventlist.AddNewEvent(newVeh);
					}
				}

				_recentVehEvents.Add(newVeh);
				_recentVehEvents.Sort((VehEvent e1, VehEvent e2) =>
				{
					return e1.SensorTimestamp.CompareTimestamp(e2.SensorTimestamp);
				});
				// After sorting by sensor timestamp, only the last (newest) MAX_RECENT entries are kept.
				if (_recentVehEvents.Count > MAX_RECENT)
				{
					_recentVehEvents.RemoveRange(0, _recentVehEvents.Count - MAX_RECENT);
				}

				_leftSidebar.UpdateCentroidArray(_recentVehEvents, false);
				_rightSidebar.UpdateCentroidArray(_recentVehEvents, false);
				_roadwayCtrl.UpdateRecentVehicles(_recentVehEvents);
			}
		}

		/// <summary>
		/// Applies the vehicle display mode chosen in the vehicle mode menu.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="where"></param>
		/// <param name="what"></param>
		private void VehicleModeSelected(object sender, int where, int what)
		{
			OnMouseDown(null);
			// 0 = vehchar, 1 = display
			if (where == 0)
			{
				// note vehicles in lanes is overriden if 'none' is SelectedLane
				// (which it is by default, due to monitoring widget)
				_roadwayCtrl.DrawInLanes = false;
				_viewPrefs._drawInLanes = false;
			}
			else if (where == 1)
			{
				_roadwayCtrl.DrawInLanes = true;
				_viewPrefs._drawInLanes = true;
			}

			// -1 = none, 2 = speed, 3 = length, 4 = class, 5 = alignment
			switch (what)
			{
				case -1:
					_vehModeCtrl.ModeChar = (char)32;
					_roadwayCtrl.VehicleChar = (char)32;
					_viewPrefs._vehChar = (char)32;
					break;
				case 2:
					_vehModeCtrl.ModeChar = SSMHDStrings.STR("Speed")[0];
					_roadwayCtrl.VehicleChar = SSMHDStrings.STR("Speed")[0];
					_viewPrefs._vehChar = SSMHDStrings.STR("Speed")[0];
					break;
				case 3:
					_vehModeCtrl.ModeChar = SSMHDStrings.STR("Length")[0];
					_roadwayCtrl.VehicleChar = SSMHDStrings.STR("Length")[0];
					_viewPrefs._vehChar = SSMHDStrings.STR("Length")[0];
					break;
				case 4:
					_vehModeCtrl.ModeChar = SSMHDStrings.STR("Class")[0];
					_roadwayCtrl.VehicleChar = SSMHDStrings.STR("Class")[0];
					_viewPrefs._vehChar = SSMHDStrings.STR("Class")[0];
					break;
				case 5:
					// Not for field use
					if (LaneSetupJobConstants.DEBUG_ALIGNMENT == true)
					{
						_vehModeCtrl.ModeChar = SSMHDStrings.STR("Alignment")[0];
						_roadwayCtrl.VehicleChar = SSMHDStrings.STR("Alignment")[0];
						_viewPrefs._vehChar = SSMHDStrings.STR("Alignment")[0];
					}
					break;
			}
		}


		/// <summary>
		/// Opens the vehicle mode menu.
		/// </summary>
		/// <param name="sender"></param>
		private void VehModeMenuPopup(object sender)
		{
			_vehModeMenu = new VehModeMenu(_viewPrefs._drawInLanes, _viewPrefs._vehChar, _enableClass);
			_vehModeMenu.DlgBoxEventNotice += PopupEventNotice;
			Point position = BaseGlobals.MultiAdjust(new Point(44, 94), true, true, true);
			_vehModeMenu.VehModeSelected += VehicleModeSelected;
			CreatePopup(_vehModeMenu, SSMHDStrings.STR("Vehicle Mode"), false);
			PopupLocation = new Point(ActualLocation.X + position.X, ActualLocation.Y + position.Y);
		}
		#endregion  --- Methods ---
	}
}
