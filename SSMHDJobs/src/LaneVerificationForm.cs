using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using LorvoRa;
using HDProtocol;
using SSMHDCommunication;
using SSMHDLanguage;

namespace SSMHDJobs
{
	/// <summary>
	/// Lane verification screen. The sensor's saved lanes are drawn on the roadway with the vehicles
	/// it reports live; each sidebar shows per-lane presence or the per-lane value its menu chooses
	/// (volume, speed or a class count). A background thread polls the sensor and parks results in
	/// fields, and a UI timer applies them. Vehicles can be logged to a file while the screen is open.
	/// </summary>
	public class LaneVerificationForm : BaseForm
	{
		#region +++  Members  +++

		private const uint HKEY_CURRENT_USER = 0x80000001;
		private const string REG_PATH = "Software\\OBDELIN\\SS125\\LaneVerify";
		/// <summary>
		/// Sidebar windows, as VerificationSidebarMenu numbers them: hidden, presence, volume, speed,
		/// class 1 to class 8.
		/// </summary>
		private const int NUM_WINDOWS = 12;
		/// <summary>
		/// CurrentLaneDataMsg carries four class counts.
		/// </summary>
		private const int MAX_CLASSES = 4;

		private LastCfgView _viewPrefs;

		private Thread _dataThread;
		private bool _killThread;
		/// <summary>
		/// Starts true and is set false just before the data thread starts. The thread sets it true
		/// on exit, and TerminateDataThread waits for that.
		/// </summary>
		private bool _dataThreadKilled;
		private bool _loaded;

		private VerificationSidebar _leftSidebar;
		private VerificationSidebar _rightSidebar;
		private VerificationSidebarMenu _sidebarMenu;
		private RoadwayCtrl _roadwayCtrl;
		private VehModeCtrl _vehModeCtrl;
		private VerificationVehModeMenu _vehModeMenu;
		private CALDAVIOBaseButton _logButton;
		private CALDAVIOBaseLabel _sensorLbl;
		private CALDAVIOBaseLabel _unitsLbl;
		public System.Windows.Forms.Timer _updateTimer;
		public PortalsPanel _portals;	// At bottom corner

		/// <summary>
		/// Active lanes in range order; the sensor numbers its lanes by this order.
		/// </summary>
		private LaneList _activeLanes;
		private int _numClasses;

		/// <summary>
		/// Written by the data thread (under _dataLock) and drained by UpdateTimerTick.
		/// </summary>
		private readonly object _dataLock = new object();
		private ArrayList _eventMsgArr;
		private byte[] _presenceArr;
		private int[] _volumeArr;
		private int[] _speedArr;
		private int[][] _classArr;
		private bool _newLaneData;

		private StreamWriter _logWriter;

		#endregion  --- Members ---

		#region +++  Construction / Destruction  +++

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="parent"></param>
		/// <param name="pos">position to appear at (upper-left corner)</param>
		/// <param name="startIcon">true means display this form as an icon</param>
		/// <param name="taskbar">true means display icon with label on control bar</param>
		/// <param name="sip">displays in Software Input Panel if true</param>
		public LaneVerificationForm(ref Form parent, Point pos, bool startIcon, bool taskbar, bool sip) : base(ref parent, pos, startIcon, taskbar, sip)
		{
			ShowTitleBar = true;
			_viewPrefs = new LastCfgView(1, 2, false, false, SSMHDStrings.STR("Speed")[0], true, true, true, false);
			FetchPrefsFromRegistry();

			Assembly assembly = Assembly.GetExecutingAssembly();
			Icon = new System.Drawing.Icon(assembly.GetManifestResourceStream("SSMHDJobs.LanesJob.Graphics.verify.ico"));
			_iconCE = new System.Drawing.Icon(assembly.GetManifestResourceStream("SSMHDJobs.LanesJob.Graphics.verify.ico"), BaseGlobals.MultiAdjust(16, true, true), BaseGlobals.MultiAdjust(16, true, true));

			Text = SSMHDStrings.STR("Verification");
			BackColor = Color.FromArgb(228, 211, 129);
			Font font = BaseGlobals.MultiAdjust(new Font("Tahoma", 8.0f, FontStyle.Bold), true, true);

			_logButton = new CALDAVIOBaseButton();
			_logButton.MaxWidth = BaseGlobals.MultiAdjust(100, true, true);
			_logButton.GrowDirection = CALDAVIOBaseButton.Grow.right;
			_logButton.Bounds = BaseGlobals.MultiAdjust(3, 275, 57, 18, true, true, true);
			_logButton.BackColor = Color.LightGray;
			_logButton.Text = SSMHDStrings.STR("Log");
			_logButton.Font = font;
			_logButton.Click += new EventHandler(LogButtonClick);

			_portals = new PortalsPanel(new Rectangle(104, 300, 35, 13));
			_portals.ShowBackgroundImage = false;
			_portals.BackgroundFillEnabled = this.BackColor;
			_portals.AddPortal("Portal1", new Point(2, 2), false);
			_portals.AddPortal("Portal2", new Point(21, 2), true);
			Controls.Add(_portals);

			string[] labels = new string[NUM_WINDOWS];
			labels[0] = SSMHDStrings.STR("Hidden");
			labels[1] = SSMHDStrings.STR("Presence");
			labels[2] = SSMHDStrings.STR("Volume");
			labels[3] = SSMHDStrings.STR("Speed");
			for (int i = 4; i < NUM_WINDOWS; i++)
			{
				labels[i] = SSMHDStrings.STR("Class") + " " + (i - 3).ToString();
			}

			_leftSidebar = new VerificationSidebar(NUM_WINDOWS, labels);
			_leftSidebar.CurrentWindow = _viewPrefs._leftSidebar;
			_leftSidebar.SideBarLocation = BaseGlobals.MultiAdjust(new Point(-1, 0), true, true, true);
			_leftSidebar.SideBarWidth = BaseGlobals.MultiAdjust(25, true, true);
			_leftSidebar.SideBarHeight = BaseGlobals.MultiAdjust(252, true, true);
			_leftSidebar.ParentActualBounds = ActualBounds;
			_leftSidebar.SideBarWindowChanged += SideBarWindowSwitched;
			_leftSidebar.OpenSidebarMenu += SidebarMenuPopup;
			_leftSidebar.MouseDown += SidebarMouseDown;

			_rightSidebar = new VerificationSidebar(NUM_WINDOWS, labels);
			_rightSidebar.LeftSide = false;
			_rightSidebar.CurrentWindow = _viewPrefs._rightSidebar;
			_rightSidebar.SideBarLocation = BaseGlobals.MultiAdjust(new Point(210, 0), true, true, true);
			_rightSidebar.SideBarWidth = BaseGlobals.MultiAdjust(25, true, true);
			_rightSidebar.SideBarHeight = BaseGlobals.MultiAdjust(252, true, true);
			_rightSidebar.ParentActualBounds = ActualBounds;
			_rightSidebar.SideBarWindowChanged += SideBarWindowSwitched;
			_rightSidebar.OpenSidebarMenu += SidebarMenuPopup;
			_rightSidebar.MouseDown += SidebarMouseDown;

			_roadwayCtrl = new RoadwayCtrl();
			_roadwayCtrl.InitializeLaneLists();
			_roadwayCtrl.Location = BaseGlobals.MultiAdjust(new Point(-1, 1), true, true, true);
			_roadwayCtrl.Size = new Size(BaseGlobals.MultiAdjust(Width - 4, true, true), BaseGlobals.MultiAdjust(250, true, true));
			_roadwayCtrl.UseClickMarks = false;
			_roadwayCtrl.AutoLanesHidden = true;
			_roadwayCtrl.DrawInLanes = false;
			_roadwayCtrl.HideInvalidSpeeds = true;
			_roadwayCtrl.VehicleChar = _viewPrefs._vehChar;
			_roadwayCtrl.ShowLaneNames = _viewPrefs._showNames;
			_roadwayCtrl.ShowLaneDirections = _viewPrefs._showDirection;
			_roadwayCtrl.MouseDown += RoadwayMouseDown;
			_roadwayCtrl.RoadwayMouseUp += RoadwayMouseUp;

			_vehModeCtrl = new VehModeCtrl(_viewPrefs._vehChar);
			_vehModeCtrl.Location = BaseGlobals.MultiAdjust(new Point(27, 254), true, true, true);
			_vehModeCtrl.VehModeClicked += VehModeMenuPopup;

			Font sensorFont = new Font("Tahoma", 8, FontStyle.Bold);
			_sensorLbl = new CALDAVIOBaseLabel(new Rectangle(71, 255, 93, 14));
			_sensorLbl.TextFont = sensorFont;
			_sensorLbl.TextColor = Color.Black;
			_sensorLbl.Text = SSMHDStrings.STR("sensor");
			_sensorLbl.TextAlign = CALDAVIOBaseLabel.Alignment.right;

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
			_unitsLbl = new CALDAVIOBaseLabel(new Rectangle(63, 251, 40, 20));
			_unitsLbl.TextFont = new Font("Tahoma", 7, FontStyle.Regular);
			_unitsLbl.TextColor = Color.Black;
			_unitsLbl.Text = string.Concat(lengthUnits, "/", speedUnits);
			_unitsLbl.TextAlign = CALDAVIOBaseLabel.Alignment.right;

			_eventMsgArr = new ArrayList();
			_dataThreadKilled = true;
			LoadFailure = false;
			Cursor.Current = Cursors.WaitCursor;
			if (Initialize())
			{
				Cursor.Current = Cursors.Default;
				_updateTimer = new System.Windows.Forms.Timer();
				_updateTimer.Interval = BaseGlobals.FullFramework ? 10 : 30;
				_updateTimer.Tick += new EventHandler(UpdateTimerTick);
				StartDataThread();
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
		/// Stops the data thread and logging, closes popups and saves the view choices.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			Hide();
			TerminateDataThread(100);
			StopLogging();
			if (_vehModeMenu != null) _vehModeMenu.Close();
			if (_sidebarMenu != null) _sidebarMenu.Close();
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

		#endregion  --- Properties ---

		#region +++  Methods  +++

		/// <summary>
		/// Asks the user to switch logging off before leaving. Without logging the answer is Yes at
		/// once; a Yes from the user stops logging.
		/// </summary>
		public DialogResult NotifyLoggingToBeSwitchedOff()
		{
			if (_logWriter == null)
			{
				return DialogResult.Yes;
			}
			MessageDlg msg = new MessageDlg(SSMHDStrings.STR("Vehicles are being logged. Switch logging off?"),
				MessageDlg.MessageDlgButtons.yesno, true, ActualBounds);
			msg.Text = SSMHDStrings.STR("Logging");
			msg.Icon = Icon;
			DialogResult result = msg.ShowDialog();
			if (result == DialogResult.Yes)
			{
				StopLogging();
			}
			else
			{
				BringToFront();
			}
			return result;
		}

		/// <summary>
		/// Stops the data thread and the UI timer and waits for the thread to end.
		/// </summary>
		public void TerminateDataThread(int sleep)
		{
			if (LoadFailure)
			{
				return;
			}
			_killThread = true;
			if (_updateTimer != null)
			{
				_updateTimer.Enabled = false;
			}
			while (!_dataThreadKilled)
			{
				Thread.Sleep(sleep);
			}
		}

		/// <summary>
		/// Starts the data thread and the UI timer that applies its results.
		/// </summary>
		private void StartDataThread()
		{
			_dataThreadKilled = false;
			_killThread = false;
			_dataThread = new Thread(new ThreadStart(FetchDataThread));
			_dataThread.IsBackground = true;
			_dataThread.Start();
			_updateTimer.Enabled = true;
		}

		/// <summary>
		/// Reads the lane configuration and the class boundaries once; false if either fails.
		/// </summary>
		private bool Initialize()
		{
			bool gotLanes = false;
			bool gotClass = false;
			int tries = 2;
			while (tries-- >= 0 && !(gotLanes && gotClass))
			{
				if (!gotLanes)
				{
					gotLanes = FetchSavedLanes();
				}
				if (!gotClass)
				{
					gotClass = FetchClassConfig();
				}
			}
			if (!(gotLanes && gotClass))
			{
				return false;
			}

			int n = _activeLanes.Count;
			_presenceArr = new byte[n];
			_volumeArr = new int[n];
			_speedArr = new int[n];
			_classArr = new int[MAX_CLASSES][];
			for (int i = 0; i < MAX_CLASSES; i++)
			{
				_classArr[i] = new int[n];
			}

			// Sidebar rows: lane centres from the far lane (top) to the near lane (bottom), placed
			// so the 12-unit LED and the value text sit on the lane's centre line.
			int[] centers = new int[n];
			for (int i = 0; i < n; i++)
			{
				HDLane lane = _activeLanes.GetLane(n - 1 - i);
				int centerBin = lane.NearBin + lane.WidthAsBins / 2;
				centers[i] = (249 - centerBin) - 7;
			}
			_leftSidebar.LaneCentersArr = centers;
			_rightSidebar.LaneCentersArr = centers;
			ApplySidebarData();
			return true;
		}

		/// <summary>
		/// Reads the saved lanes into the roadway, with the tuning and approaches Lane Adjustment
		/// saves back; only active lanes report traffic, in range order.
		/// </summary>
		private bool FetchSavedLanes()
		{
			LaneList lanes = new LaneList();
			if (HDDriver.IsLegacy)
			{
				SavedCfgMsg msgSaved = new SavedCfgMsg(HDMsg.AccessType.Read);
				if (!msgSaved.Communicate())
				{
					return false;
				}
				LaneInformationMsg msgLaneInfo = new LaneInformationMsg(HDMsg.AccessType.Read);
				bool names = msgLaneInfo.Communicate();
				RadarTuningMsg msgRadarTun = new RadarTuningMsg(HDMsg.AccessType.Read);
				RadarTuningMsg2 msgRadarTun2 = new RadarTuningMsg2(HDMsg.AccessType.Read);
				ApproachInformationMsg msgApproachInfo = new ApproachInformationMsg(HDMsg.AccessType.Read);
				if (!msgRadarTun.Communicate() || !msgRadarTun2.Communicate() || !msgApproachInfo.Communicate())
				{
					return false;
				}
				for (int i = 0; i < msgSaved.NumLanes; i++)
				{
					HDLane lane = new HDLane();
					lane.NearRange = msgSaved.LanesArr[i]._nearRange;
					lane.FarRange = msgSaved.LanesArr[i]._farRange;
					lane.State = msgSaved.LanesArr[i]._state;
					lane.Direction = msgSaved.LanesArr[i]._direction;
					if (names && msgLaneInfo.Lanes != null && i < msgLaneInfo.Lanes.Length)
					{
						lane.Description = msgLaneInfo.Lanes[i].Description;
					}
					lane.TuningParams.ThresholdMultiplier = msgRadarTun.TuningParams[i].ThresholdMultiplier;
					lane.TuningParams.VolumeMultiplier = msgRadarTun.TuningParams[i].VolumeMultiplier;
					lane.TuningParams.SpeedMultiplier = msgRadarTun.TuningParams[i].SpeedMultiplier;
					lane.TuningParams.MinGapMultiplier = msgRadarTun.TuningParams[i].MinGapMultiplier;
					lane.TuningParams.DirectionProtection = msgRadarTun2.TuningParams[i];
					for (int j = 0; msgApproachInfo.Approaches != null && j < 4 && j < msgApproachInfo.Approaches.Length; j++)
					{
						lane.Approaches[j] = Array.IndexOf(msgApproachInfo.Approaches[j].Lanes, i) >= 0;
					}
					lanes.AddLane(lane, true);
				}
			}
			else
			{
				SavedLaneMsg msg = new SavedLaneMsg(0, HDMsg.AccessType.read);
				if (!msg.Communicate())
				{
					return false;
				}
				int numLanes = msg.NumConfiguredLanes;
				for (int i = 0; i < numLanes; i++)
				{
					msg = new SavedLaneMsg((byte)i, HDMsg.AccessType.read);
					if (!msg.Communicate())
					{
						return false;
					}
					lanes.AddLane(msg.Lane, true);
				}
			}
			lanes.RenameDefaultLaneNames();

			_activeLanes = new LaneList();
			for (int i = 0; i < lanes.Count; i++)
			{
				HDLane lane = lanes.GetLane(i);
				_roadwayCtrl.WorkingLaneListAdd(lane);
				if (lane.State == LaneState.active)
				{
					_activeLanes.AddLane(lane, false);
				}
			}
			return true;
		}

		/// <summary>
		/// Class rows are offered only when the sensor has class boundaries: one class more than
		/// there are boundaries, up to the counts CurrentLaneDataMsg carries.
		/// </summary>
		private bool FetchClassConfig()
		{
			ClassificationConfigMsg msg = new ClassificationConfigMsg(HDMsg.AccessType.Read);
			msg.Communicate();
			if (msg.ValidResponse)
			{
				_numClasses = (msg.BoundaryCount > 0) ? Math.Min(msg.BoundaryCount + 1, MAX_CLASSES) : 0;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Polls the sensor: live vehicles every 70 ms, presence and per-lane values about once a
		/// second.
		/// </summary>
		private void FetchDataThread()
		{
			int timePerMsg = 70;
			int period = 1000;
			int slots = period / timePerMsg;	// the first pass reads the lane values at once
			while (!_killThread)
			{
				GetActiveEventsMsg eventMsg = new GetActiveEventsMsg();
				if (eventMsg.Communicate() && eventMsg.ValidEvent)
				{
					lock (_dataLock)
					{
						_eventMsgArr.Add(eventMsg);
					}
				}

				if (++slots * timePerMsg >= period)
				{
					slots = 0;
					FetchLaneData();
				}
				Thread.Sleep(timePerMsg);
			}
			_dataThreadKilled = true;
		}

		/// <summary>
		/// Reads presence for all lanes and the current values of each active lane.
		/// </summary>
		private void FetchLaneData()
		{
			int n = _activeLanes.Count;
			byte[] presence = new byte[n];
			int[] volume = new int[n];
			int[] speed = new int[n];
			int[][] classes = new int[MAX_CLASSES][];
			for (int c = 0; c < MAX_CLASSES; c++)
			{
				classes[c] = new int[n];
			}

			GetPresenceMsg presenceMsg = new GetPresenceMsg();
			if (presenceMsg.Communicate() && presenceMsg.PresenceArr != null)
			{
				for (int i = 0; i < n && i < presenceMsg.PresenceArr.Length; i++)
				{
					presence[i] = presenceMsg.PresenceArr[i];
				}
			}

			for (int i = 0; i < n && !_killThread; i++)
			{
				CurrentLaneDataMsg laneMsg = new CurrentLaneDataMsg();
				laneMsg.Index = (byte)i;
				if (laneMsg.Communicate() && laneMsg.ValidResponse)
				{
					volume[i] = laneMsg.Volume;
					// Lanes travelled away from the sensor report a negative speed; the sidebar shows
					// the magnitude.
					speed[i] = Math.Abs(laneMsg.AveSpeed);
					int[] cls = laneMsg.Classification;
					for (int c = 0; cls != null && c < MAX_CLASSES && c < cls.Length; c++)
					{
						classes[c][i] = cls[c];
					}
				}
			}

			lock (_dataLock)
			{
				_presenceArr = presence;
				_volumeArr = volume;
				_speedArr = speed;
				_classArr = classes;
				_newLaneData = true;
			}
		}

		/// <summary>
		/// Hands each sidebar the values its window shows.
		/// </summary>
		private void ApplySidebarData()
		{
			lock (_dataLock)
			{
				_leftSidebar.PresenceArr = _presenceArr;
				_rightSidebar.PresenceArr = _presenceArr;
				_leftSidebar.DataArr = GetWindowData(_leftSidebar.CurrentWindow);
				_rightSidebar.DataArr = GetWindowData(_rightSidebar.CurrentWindow);
			}
			_leftSidebar.Invalidate();
			_rightSidebar.Invalidate();
		}

		/// <summary>
		/// Per-lane values for a sidebar window: 2 volume, 3 speed, 4 and up the class counts.
		/// Other windows get zeros, which the sidebar leaves blank.
		/// </summary>
		private int[] GetWindowData(int window)
		{
			if (window == 2) return _volumeArr;
			if (window == 3) return _speedArr;
			if (window >= 4 && window - 4 < MAX_CLASSES) return _classArr[window - 4];
			return new int[_volumeArr.Length];
		}

		/// <summary>
		/// Applies the data gathered by the data thread to the display.
		/// </summary>
		private void UpdateTimerTick(object sender, EventArgs e)
		{
			ArrayList events;
			bool newLaneData;
			lock (_dataLock)
			{
				events = new ArrayList(_eventMsgArr);
				_eventMsgArr.Clear();
				newLaneData = _newLaneData;
				_newLaneData = false;
			}

			_roadwayCtrl._eventlist.RemoveOldEvents();
			for (int i = 0; i < events.Count; i++)
			{
				VehEvent veh = new VehEvent((GetActiveEventsMsg)events[i]);
				// Events with zero length, range or speed are not shown or logged.
				if (veh.Length != 0 && veh.Range != 0 && veh.Speed != 0)
				{
					_roadwayCtrl._eventlist.AddNewEvent(veh);
					LogVehicle(veh);
				}
			}
			if (newLaneData)
			{
				ApplySidebarData();
			}
			_roadwayCtrl.UpdateVehicleEvents();
		}

		private void LogButtonClick(object sender, EventArgs e)
		{
			OnMouseDown(null);
			if (_logWriter != null)
			{
				StopLogging();
				return;
			}

			BaseRegistry reg = new BaseRegistry(BaseGlobals.FullFramework);
			string path = reg.GetString(HKEY_CURRENT_USER, REG_PATH, "LogFile");
			SaveFileDialog saveDialog = new SaveFileDialog();
			saveDialog.Filter = SSMHDStrings.STR("Vehicle Log Files") + " (*.csv)|*.csv";
			saveDialog.FileName = path;
			try
			{
				saveDialog.InitialDirectory = Path.GetDirectoryName(path);
			}
			catch (ArgumentException) { } // can happen
			catch (PathTooLongException) { } // shouldn't happen
			saveDialog.RestoreDirectory = true;
			if (saveDialog.ShowDialog() == DialogResult.OK)
			{
				reg.SetString(HKEY_CURRENT_USER, REG_PATH, "LogFile", saveDialog.FileName);
				StartLogging(saveDialog.FileName);
			}
			BringToFront();
		}

		/// <summary>
		/// Opens the log file (appending) and writes the column header to a new file.
		/// </summary>
		private bool StartLogging(string fileName)
		{
			try
			{
				bool exists = File.Exists(fileName);
				_logWriter = new StreamWriter(fileName, true);
				if (!exists)
				{
					_logWriter.WriteLine("Time,Lane,Range,Speed,Length,Class");
				}
			}
			catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
			{
				_logWriter = null;
				MessageDlg dlg = new MessageDlg(SSMHDStrings.STR("Failed to open the log file."), MessageDlg.MessageDlgButtons.ok, true, ActualBounds);
				dlg.Text = SSMHDStrings.STR("Failed!");
				dlg.Icon = Icon;
				dlg.ShowDialog();
				return false;
			}
			_logButton.Text = SSMHDStrings.STR("Stop Log");
			_logButton.Invalidate();
			return true;
		}

		private void StopLogging()
		{
			if (_logWriter != null)
			{
				_logWriter.Close();
				_logWriter = null;
			}
			if (_logButton != null)
			{
				_logButton.Text = SSMHDStrings.STR("Log");
				_logButton.Invalidate();
			}
		}

		/// <summary>
		/// One line per vehicle: sensor time, lane (1-based), range, speed, length, class.
		/// </summary>
		private void LogVehicle(VehEvent veh)
		{
			if (_logWriter == null)
			{
				return;
			}
			_logWriter.WriteLine(string.Join(",", new string[] {
				veh.SensorTimestamp.ToString(), (veh.Lane + 1).ToString(), veh.Range.ToString(),
				veh.ValidSpeed ? veh.Speed.ToString() : "", veh.Length.ToString(), veh.Class.ToString() }));
			_logWriter.Flush();
		}

		/// <summary>
		/// Runs once, from the first paint.
		/// </summary>
		private void LoadControls()
		{
			Controls.Add(_leftSidebar);
			Controls.Add(_rightSidebar);
			Controls.Add(_logButton);
			Controls.Add(_vehModeCtrl);
			Controls.Add(_roadwayCtrl);
			_leftSidebar.Refresh();
			_rightSidebar.Refresh();
			_roadwayCtrl.Refresh();
		}

		private void FetchPrefsFromRegistry()
		{
			BaseRegistry reg = new BaseRegistry(BaseGlobals.FullFramework);
			int window1 = reg.GetInt(HKEY_CURRENT_USER, REG_PATH, "LSidebar");
			int window2 = reg.GetInt(HKEY_CURRENT_USER, REG_PATH, "RSidebar");
			string vehChar = reg.GetString(HKEY_CURRENT_USER, REG_PATH, "VehChar");
			//-1 indicates failure to query registry
			if (window1 >= 0 && window1 < NUM_WINDOWS) _viewPrefs._leftSidebar = window1;
			if (window2 >= 0 && window2 < NUM_WINDOWS) _viewPrefs._rightSidebar = window2;
			if (vehChar == SSMHDStrings.STR("None"))
			{
				_viewPrefs._vehChar = (char)32;
			}
			else if (vehChar == SSMHDStrings.STR("Length"))
			{
				_viewPrefs._vehChar = SSMHDStrings.STR("Length")[0];
			}
			else if (vehChar == SSMHDStrings.STR("Class"))
			{
				_viewPrefs._vehChar = SSMHDStrings.STR("Class")[0];
			}
		}

		private void SavePrefsToRegistry()
		{
			BaseRegistry reg = new BaseRegistry(BaseGlobals.FullFramework);
			string vehChar = SSMHDStrings.STR("Speed");
			if (_roadwayCtrl != null)
			{
				if (_roadwayCtrl.VehicleChar == (char)32)
				{
					vehChar = SSMHDStrings.STR("None");
				}
				else if (_roadwayCtrl.VehicleChar == SSMHDStrings.STR("Length")[0])
				{
					vehChar = SSMHDStrings.STR("Length");
				}
				else if (_roadwayCtrl.VehicleChar == SSMHDStrings.STR("Class")[0])
				{
					vehChar = SSMHDStrings.STR("Class");
				}
			}
			reg.SetInt(HKEY_CURRENT_USER, REG_PATH, "LSidebar", _leftSidebar != null ? _leftSidebar.CurrentWindow : 1);
			reg.SetInt(HKEY_CURRENT_USER, REG_PATH, "RSidebar", _rightSidebar != null ? _rightSidebar.CurrentWindow : 2);
			reg.SetString(HKEY_CURRENT_USER, REG_PATH, "VehChar", vehChar);
		}

		/// <summary>
		/// Closes any open popups.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (_vehModeMenu != null)
			{
				_vehModeMenu.Close();
				_vehModeMenu = null;
			}
			if (_sidebarMenu != null)
			{
				_sidebarMenu.Close();
				_sidebarMenu = null;
			}
			if (e != null) base.OnMouseDown(e);
		}

		/// <summary>
		/// Closing the window while logging asks first; a No keeps the window open.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			if (NotifyLoggingToBeSwitchedOff() != DialogResult.Yes)
			{
				e.Cancel = true;
				return;
			}
			base.OnClosing(e);
		}

		/// <summary>
		/// Block the clear background that is done in base class
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		/// <summary>
		/// Paints the form to an image, then draws that image to the screen.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = Graphics.FromImage(_bitmap);
			PaintEventArgs args = new PaintEventArgs(g, e.ClipRectangle);
			UseBackgroundImage = false;
			base.OnPaintBackground(args);

			if (!_minimized)
			{
				// The sensor bar below the roadway
				BaseGlobals.FillRectangle(g, Color.Black, 111, 251, 11, 6, true);
				BaseGlobals.FillRectangle(g, Color.White, 112, 252, 9, 4, true);
				_sensorLbl.OnDraw(g, true);
				_unitsLbl.OnDraw(g, true);
			}

			if (_loaded == false)
			{
				_loaded = true;
				LoadControls();
			}
			base.OnPaint(args);
			e.Graphics.DrawImage(_bitmap, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle, GraphicsUnit.Pixel);
			g.Dispose();
		}

		private void RoadwayMouseDown(object sender, MouseEventArgs e)
		{
			OnMouseDown(e);
		}

		/// <summary>
		/// A click on a lane opens Lane Adjustment for it; a click outside the lanes passes no lane
		/// list and does nothing.
		/// </summary>
		private void RoadwayMouseUp(object sender, int binSelected, LaneList lanes, HDLane lane)
		{
			if (lanes == null)
			{
				return;
			}
			Form parent = this;
			LaneTuningPopup popup = new LaneTuningPopup(ref parent, ActualLocation, false, false, false, lanes, lane, true);
			popup.OnSave += LaneTuningSaved;
			popup.ShowDialog();
			popup.Dispose();
			BringToFront();
		}

		/// <summary>
		/// Writes the adjusted lanes to the sensor as the lane setup saves them, with the data
		/// thread stopped meanwhile, and reads them back into the roadway.
		/// </summary>
		private void LaneTuningSaved(LaneList update)
		{
			Cursor.Current = Cursors.WaitCursor;
			TerminateDataThread(10);
			if (update.SaveList())
			{
				_roadwayCtrl.InitializeLaneLists();
				FetchSavedLanes();
			}
			else
			{
				MessageDlg dlg = new MessageDlg(SSMHDStrings.STR("Save failed!"), MessageDlg.MessageDlgButtons.ok, true, ActualBounds);
				dlg.Text = SSMHDStrings.STR("Failed!");
				dlg.Icon = Icon;
				dlg.ShowDialog();
			}
			StartDataThread();
			Cursor.Current = Cursors.Default;
		}

		private void SidebarMouseDown(object sender, MouseEventArgs e)
		{
			OnMouseDown(e);
		}

		/// <summary>
		/// A sidebar switched windows, by itself or through the sidebar menu.
		/// </summary>
		private void SideBarWindowSwitched(object sender, int window)
		{
			VerificationSidebar sidebar = (sender == _rightSidebar || (sender == _sidebarMenu && !_sidebarMenu.LeftSide)) ? _rightSidebar : _leftSidebar;
			OnMouseDown(null);
			sidebar.CurrentWindow = window;
			ApplySidebarData();
			sidebar.Refresh();
		}

		private void SidebarMenuPopup(object sender, int window)
		{
			OnMouseDown(null);
			VerificationSidebar sidebar = (VerificationSidebar)sender;
			_sidebarMenu = new VerificationSidebarMenu(_numClasses);
			_sidebarMenu.CurrentWindow = sidebar.CurrentWindow;
			_sidebarMenu.LeftSide = sidebar.LeftSide;
			_sidebarMenu.SidebarWindowChanged += SideBarWindowSwitched;
			Point position = BaseGlobals.MultiAdjust(sidebar.LeftSide ? new Point(14, 20) : new Point(104, 20), true, true, true);
			CreatePopup(_sidebarMenu, SSMHDStrings.STR("Sidebar Menu"), false);
			PopupLocation = new Point(ActualLocation.X + position.X, ActualLocation.Y + position.Y);
		}

		private void VehModeMenuPopup(object sender)
		{
			OnMouseDown(null);
			_vehModeMenu = new VerificationVehModeMenu(_roadwayCtrl.VehicleChar);
			_vehModeMenu.VehModeSelected += VehicleModeSelected;
			Point position = BaseGlobals.MultiAdjust(new Point(44, 150), true, true, true);
			CreatePopup(_vehModeMenu, SSMHDStrings.STR("Vehicle Mode"), false);
			PopupLocation = new Point(ActualLocation.X + position.X, ActualLocation.Y + position.Y);
		}

		/// <summary>
		/// what: 0 speed, 1 length, 2 class, -1 nothing shown on the vehicles.
		/// </summary>
		private void VehicleModeSelected(object sender, int what)
		{
			OnMouseDown(null);
			char mode = (char)32;
			switch (what)
			{
				case 0:
					mode = SSMHDStrings.STR("Speed")[0];
					break;
				case 1:
					mode = SSMHDStrings.STR("Length")[0];
					break;
				case 2:
					mode = SSMHDStrings.STR("Class")[0];
					break;
			}
			_vehModeCtrl.ModeChar = mode;
			_roadwayCtrl.VehicleChar = mode;
			_viewPrefs._vehChar = mode;
			_roadwayCtrl.Invalidate();
		}

		#endregion  --- Methods ---
	}
}
