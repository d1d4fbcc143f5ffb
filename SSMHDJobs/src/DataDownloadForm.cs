/*
 * Lets the user download a chosen time range of stored interval data from the device into a new
 * CSV file. At construction it asks the device for the timestamps of its oldest and newest
 * entries. While "Download all of the data" is checked, a 2-second timer wakes a background thread
 * that repeats that query under a mutex, so the displayed range follows the device. Unchecking the
 * box stops that thread and shows date and time editors whose field layout comes from the current
 * culture, with calendar popups for picking dates. Starting a download validates the range,
 * creates a uniquely named file, converts the begin and end times to device indexes, then runs a
 * modal download popup followed by a report popup.
 */
using Microsoft.Win32;
using HDProtocol;
using LorvoRa;
using LorvoRa.Time;
using SSMHDCommunication;
using SSMHDLanguage;
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace SSMHDJobs
{
	/// <summary>
	/// Lays out every control with fixed coordinates: values passed through BaseGlobals.MultiAdjust
	/// are scaled for the display, while label and drawing rectangles are given unscaled. The
	/// interactive controls are created in the constructor but only added to Controls after the
	/// first paint.
	/// </summary>
	public class DataDownloadForm : BaseGroupForm
	{
		/// <summary>
		/// Standard Win32 handle value of the predefined HKEY_CURRENT_USER key, passed to
		/// BaseRegistry for the saved settings.
		/// </summary>
		private const uint HKEY_CURRENT_USER = 0x80000001u;

		private CALDAVIOBaseButton _closeBtn;

		private CALDAVIOBaseButton _downloadBtn;

		private CALDAVIOBaseTextBox _downloadNameBox;

		private CALDAVIOBaseCheckBox _allDataCheck;

		/// <summary>
		/// Full path of the CSV made by CreateDownloadFile; it is set before the download popup
		/// receives it.
		/// </summary>
		private string _logFileName = "";

		/// <summary>
		/// True while the left button is held after a press inside _downloadsRect; OnPaint draws a
		/// goldenrod frame around the downloads icon while it is set.
		/// </summary>
		private bool _downloadsClicked;

		/// <summary>
		/// Set when the constructor's first range query fails; exposed through LoadFailure.
		/// </summary>
		private bool _loadFailure;

		/// <summary>
		/// Device timestamps of the first and last stored entries, refreshed by every successful
		/// QueryOldestAndNewestDataEntries; they bound both range validation and the calendar.
		/// </summary>
		private Timestamp _oldestIntervalTime;

		private Timestamp _newestIntervalTime;

		/// <summary>
		/// Zero-padded date and 24-hour time pieces split from TimestampToString at its first
		/// space, e.g. "03/05/24" and "14:07:09" for en-US.
		/// </summary>
		private string _oldestDateStr;

		private string _oldestTimeStr;

		private string _newestDateStr;

		private string _newestTimeStr;

		/// <summary>
		/// Device indexes matching the begin and end timestamps, filled by FetchDataIndexes and
		/// handed to the download popup.
		/// </summary>
		private int _beginIndex;

		private int _endIndex;

		/// <summary>
		/// True when the begin side shows the oldest entry and the end side the newest; false swaps
		/// them. Flipped from the context menus and saved to the registry as "True" or "False".
		/// </summary>
		private bool _beginWithOldest;

		/// <summary>
		/// Set on a left press inside the begin or end display box; OnMouseUp acts only when the
		/// release lands in the same box, then clears both.
		/// </summary>
		private bool _beginDown;

		private bool _endDown;

		private ArrayList _laneIntervalUpdate = new ArrayList();

		private ArrayList _approachIntervalUpdate = new ArrayList();

		/// <summary>
		/// Last error text from the index query, with a "WXERROR:" prefix replaced by the localized
		/// Error label.
		/// </summary>
		private string _lastMessageError;

		private CALDAVIOBaseLabel _nameLbl;

		private CALDAVIOBaseLabel _allDataLbl;

		private CALDAVIOBaseLabel _downloadsLbl;

		private CALDAVIOBaseLabel _beginLbl;

		private CALDAVIOBaseLabel _endLbl;

		/// <summary>
		/// Already-scaled hit and repaint rectangles for the downloads icon and the two read-only
		/// begin/end display boxes.
		/// </summary>
		private Rectangle _downloadsRect;

		private Rectangle _beginBoxRect;

		private Rectangle _endBoxRect;

		/// <summary>
		/// Held around the oldest/newest range queries run by the background thread and by the menu
		/// and check box handlers, so those queries do not reach the device at the same time.
		/// </summary>
		private Mutex _dataThreadMutex;

		/// <summary>
		/// Manual-reset event that the timer sets to wake FetchDataThread for one more query;
		/// created lazily in TimerTick.
		/// </summary>
		private ManualResetEvent _dataThreadEvent;

		private Thread _dataThread;

		/// <summary>
		/// Stop request for the background thread; the thread reads it only after waking from the
		/// event, so whoever sets it also sets the event.
		/// </summary>
		private bool _killDataThread;

		/// <summary>
		/// Set by the background thread as its last act; Dispose spins until it is true.
		/// </summary>
		private bool _dataThreadKilled;

		/// <summary>
		/// Culture-derived patterns built by BuildFormatStrings. The plain pair (e.g. "MM/dd/yy",
		/// "HH:mm:ss") goes to the download popup; the IncDec pair holds each field's largest value
		/// (e.g. "12/31/99", "23:59:59") and seeds the IncDecBox editors.
		/// </summary>
		private string _customDateFormat;

		private string _customTimeFormat;

		private string _customDateFormatIncDec;

		private string _customTimeFormatIncDec;

		/// <summary>
		/// Makes OnActivated select and focus the name only on the first activation.
		/// </summary>
		private bool _initialized;

		private CALDAVIOCalendarPopup _calendar;

		private IncDecBox _beginDateBox;

		private IncDecBox _beginTimeBox;

		private IncDecBox _endDateBox;

		private IncDecBox _endTimeBox;

		private System.Windows.Forms.Timer _timer;

		private CALDAVIOCalendarButton _beginCalBtn;

		private CALDAVIOCalendarButton _endCalBtn;

		/// <summary>
		/// Maps year, month and day (entries 0, 1, 2) to their field positions in the date editors;
		/// for "MM/dd/yy" it is {2, 0, 1}.
		/// </summary>
		private int[] _dateIndexArr;

		/// <summary>
		/// Which date editor receives the next calendar pick: 0 for begin, 1 for end, -1 for none.
		/// </summary>
		private int _calendarButtonClicked;

		private ContextMenu _contextMenu;

		private MenuItem _beginMenuItem;

		private MenuItem _endMenuItem;

		private DownloadsManagerForm _downloadsManagerForm;

		private DownloadReportPopup _downloadReportPopup;

		public PortalsPanel _portals;

		private CALDAVIOBaseImage _downloadImage;

		/// <summary>
		/// False until the first OnPaint, which then adds the interactive controls.
		/// </summary>
		private bool _loaded;

		private System.Windows.Forms.Form _parentForm;

		private string _failureMessage = "";

		public bool LoadFailure => _loadFailure;

		/// <summary>
		/// Rebuilt from the Timestamp on each read, to whole seconds, for the range checks and the
		/// calendar fallback.
		/// </summary>
		public DateTime OldestDateTime => new DateTime(_oldestIntervalTime.Year, _oldestIntervalTime.Month, _oldestIntervalTime.Day, _oldestIntervalTime.Hour, _oldestIntervalTime.Minute, _oldestIntervalTime.Second);

		public DateTime NewestDateTime => new DateTime(_newestIntervalTime.Year, _newestIntervalTime.Month, _newestIntervalTime.Day, _newestIntervalTime.Hour, _newestIntervalTime.Minute, _newestIntervalTime.Second);

		public string FailureMessage
		{
			get
			{
				return _failureMessage;
			}
			set
			{
				_failureMessage = value;
			}
		}

		/// <summary>
		/// Builds the controls, loads the saved settings, then queries the device once. On failure
		/// it shows a warning and sets LoadFailure without creating the timer, so no automatic
		/// refresh runs and the owner can check LoadFailure before showing the form.
		/// </summary>
		public DataDownloadForm(ref System.Windows.Forms.Form parent, Point pos, bool startIcon, bool taskbar, bool sip)
			: base(ref parent, pos, startIcon, taskbar, sip)
		{
			_parentForm = parent;
			base.TabStop = false;
			base.UseBackgroundImageInBoxes = true;
			base.BorderColor = Color.FromArgb(85, 85, 85);
			Text = SSMHDStrings.STR("Download");
			Assembly executingAssembly = Assembly.GetExecutingAssembly();
			base.Icon = new Icon(executingAssembly.GetManifestResourceStream("SSMHDJobs.DataJob.Graphics.download.ico"));
			_iconCE = new Icon(executingAssembly.GetManifestResourceStream("SSMHDJobs.DataJob.Graphics.downloadT.ico"), BaseGlobals.MultiAdjust(16, clientRes: true, graphicsScaling: true), BaseGlobals.MultiAdjust(16, clientRes: true, graphicsScaling: true));
			_beginCalBtn = new CALDAVIOCalendarButton();
			_beginCalBtn.Location = BaseGlobals.MultiAdjust(new Point(102, 124), clientRes: true, graphicsScaling: true, borderScaling: true);
			_beginCalBtn.ButtonClicked += CalendarButtonClicked;
			_beginCalBtn.Visible = false;
			_beginCalBtn.TabStop = false;
			base.Controls.Add(_beginCalBtn);
			_endCalBtn = new CALDAVIOCalendarButton();
			_endCalBtn.Location = BaseGlobals.MultiAdjust(new Point(102, 167), clientRes: true, graphicsScaling: true, borderScaling: true);
			_endCalBtn.ButtonClicked += CalendarButtonClicked;
			_endCalBtn.Visible = false;
			_endCalBtn.TabStop = false;
			base.Controls.Add(_endCalBtn);
			Font font = BaseGlobals.MultiAdjust(new Font("Tahoma", 8f, FontStyle.Bold), clientRes: true, graphicsScaling: true);
			Font font2 = BaseGlobals.MultiAdjust(new Font("Tahoma", 8f, FontStyle.Regular), clientRes: true, graphicsScaling: true);
			Font textFont = new Font("Tahoma", 8f, FontStyle.Bold);
			_downloadNameBox = new CALDAVIOBaseTextBox();
			_downloadNameBox.Bounds = BaseGlobals.MultiAdjust(21, 32, 194, 19, clientRes: true, graphicsScaling: true, borderScaling: true);
			_downloadNameBox.Font = font2;
			_downloadNameBox.KeyPress += DownloadNameBoxKeyPress;
			_downloadNameBox.KeyUp += DownloadNameBoxKeyUp;
			_downloadNameBox.TabIndex = 0;
			Size size = new Size(BaseGlobals.MultiAdjust(14, clientRes: true, graphicsScaling: true), BaseGlobals.MultiAdjust(14, clientRes: true, graphicsScaling: true));
			_allDataCheck = new CALDAVIOBaseCheckBox(1);
			_allDataCheck.BackColor = Color.Black;
			_allDataCheck.ForeColor = Color.White;
			_allDataCheck.Font = textFont;
			_allDataCheck.Bounds = BaseGlobals.MultiAdjust(27, 86, 15, 15, clientRes: true, graphicsScaling: true, borderScaling: true);
			_allDataCheck.Size = size;
			// The label's text rectangle is in unscaled units offset by BaseGlobals.ReferencePt,
			// unlike the scaled check box bounds above it.
			_allDataCheck.TextBounds = new Rectangle(27 + BaseGlobals.ReferencePt.X, 79 + BaseGlobals.ReferencePt.Y, 190, 15);
			// Starts in all-data mode, so the editors stay hidden and the read-only range is
			// painted in their place.
			_allDataCheck.Checked = true;
			_allDataCheck.CheckStateChanged += AllDataCheckClick;
			_allDataCheck.LabelMouseDown += LabelMouseDown;
			_allDataCheck.LabelMouseUp += LabelMouseUp;
			_allDataCheck.TabStop = true;
			_allDataCheck.TabIndex = 1;
			AddLabel(_allDataCheck.Label);
			_dataThreadMutex = new Mutex();
			// Builds the culture formats first; the editors must exist before
			// QueryOldestAndNewestDataEntries writes the range into them.
			CreateDateTimeBoxes();
			_downloadBtn = new CALDAVIOBaseButton();
			_downloadBtn.MaxWidth = BaseGlobals.MultiAdjust(200, clientRes: true, graphicsScaling: true);
			_downloadBtn.GrowDirection = CALDAVIOBaseButton.Grow.Left;
			_downloadBtn.Text = SSMHDStrings.STR("Start Download");
			_downloadBtn.Font = font;
			_downloadBtn.Bounds = BaseGlobals.MultiAdjust(44, 220, 142, 19, clientRes: true, graphicsScaling: true, borderScaling: true);
			_downloadBtn.BackColor = Color.LightGray;
			_downloadBtn.Click += StartDownloadClick;
			_downloadBtn.TabIndex = 4;
			_closeBtn = new CALDAVIOBaseButton();
			_closeBtn.MaxWidth = BaseGlobals.MultiAdjust(200, clientRes: true, graphicsScaling: true);
			_closeBtn.GrowDirection = CALDAVIOBaseButton.Grow.Right;
			_closeBtn.Text = SSMHDStrings.STR("Close");
			_closeBtn.Font = font;
			_closeBtn.Bounds = BaseGlobals.MultiAdjust(3, 276, 54, 17, clientRes: true, graphicsScaling: true, borderScaling: true);
			_closeBtn.BackColor = Color.LightGray;
			_closeBtn.Click += CloseBtnClick;
			_closeBtn.TabIndex = 5;
			_nameLbl = new CALDAVIOBaseLabel(new Rectangle(20, 13, 205, 16));
			_nameLbl.TextFont = textFont;
			_nameLbl.TextColor = Color.White;
			_nameLbl.Text = SSMHDStrings.STR("Name");
			_nameLbl.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleLeft;
			AddLabel(_nameLbl);
			_allDataLbl = new CALDAVIOBaseLabel(new Rectangle(45, 85, 176, 16));
			_allDataLbl.TextFont = textFont;
			_allDataLbl.TextColor = Color.White;
			_allDataLbl.Text = SSMHDStrings.STR("Download all of the data");
			_allDataLbl.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleLeft;
			_downloadsLbl = new CALDAVIOBaseLabel(new Rectangle(65, 256, 142, 14));
			_downloadsLbl.TextFont = textFont;
			_downloadsLbl.TextColor = Color.White;
			_downloadsLbl.Text = SSMHDStrings.STR("Downloads");
			_downloadsLbl.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleRight;
			AddLabel(_downloadsLbl);
			_beginLbl = new CALDAVIOBaseLabel(new Rectangle(32, 108, 65, 14));
			_beginLbl.TextFont = textFont;
			_beginLbl.TextColor = Color.White;
			_beginLbl.Text = SSMHDStrings.STR("Begin:");
			_beginLbl.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleLeft;
			_beginLbl.LabelForOjbect = CALDAVIOBaseLabel.LabelFor.Right;
			AddLabel(_beginLbl);
			_endLbl = new CALDAVIOBaseLabel(new Rectangle(32, 150, 65, 14));
			_endLbl.TextFont = textFont;
			_endLbl.TextColor = Color.White;
			_endLbl.Text = SSMHDStrings.STR("End:");
			_endLbl.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleLeft;
			_endLbl.LabelForOjbect = CALDAVIOBaseLabel.LabelFor.Right;
			AddLabel(_endLbl);
			_downloadsRect = BaseGlobals.MultiAdjust(208, 252, 16, 20, clientRes: true, graphicsScaling: true, borderScaling: true);
			_beginBoxRect = BaseGlobals.MultiAdjust(47, 124, 141, 20, clientRes: true, graphicsScaling: true, borderScaling: true);
			_endBoxRect = BaseGlobals.MultiAdjust(47, 166, 141, 20, clientRes: true, graphicsScaling: true, borderScaling: true);
			ArrayList arrayList = new ArrayList();
			arrayList.Add("SSMHDJobs.DataJob.Graphics.DownloadSmallS.png");
			arrayList.Add("SSMHDJobs.DataJob.Graphics.DownloadSmallM.png");
			arrayList.Add("SSMHDJobs.DataJob.Graphics.DownloadSmallL.png");
			arrayList.Add("SSMHDJobs.DataJob.Graphics.DownloadSmallS.png");
			arrayList.Add("SSMHDJobs.DataJob.Graphics.DownloadSmallM.png");
			arrayList.Add("SSMHDJobs.DataJob.Graphics.DownloadSmallL.png");
			_downloadImage = new CALDAVIOBaseImage(arrayList);
			// Three framed sections behind the name, range and download areas, in unscaled units.
			base.GroupBoxes = new Rectangle[3]
			{
				new Rectangle(11, 7, 213, 59),
				new Rectangle(11, 75, 213, 124),
				new Rectangle(11, 209, 213, 39)
			};
			_portals = new PortalsPanel(new Rectangle(81, 299, 79, 13));
			_portals.AddPortal("Portal3", new Point(2, 2), selected: false);
			_portals.AddPortal("Portal10", new Point(18, 2), selected: false);
			_portals.AddPortal("Portal4", new Point(34, 2), selected: false);
			_portals.AddPortal("Portal5", new Point(50, 2), selected: true);
			_portals.AddPortal("Portal6", new Point(66, 2), selected: false);
			base.ShowTitleBar = true;
			_downloadsClicked = false;
			_calendarButtonClicked = -1;
			_loadFailure = false;
			// Loads the name and the begin order before the query, because the query fills the
			// editors according to _beginWithOldest.
			DataDownloadRegistrySettings(save: false);
			if (!QueryOldestAndNewestDataEntries())
			{
				Rectangle location = new Rectangle(base.ActualLocation.X, base.ActualLocation.Y, base.Width, base.Height);
				MessageDlg messageDlg = new MessageDlg(_failureMessage, MessageDlg.Type.Warning, show: true, location, 0, 180, 120);
				messageDlg.Text = SSMHDStrings.STR("Query Failed!");
				messageDlg.Icon = base.Icon;
				System.Windows.Forms.Cursor.Current = Cursors.Default;
				messageDlg.ShowDialog();
				// The failure is only recorded; the form is still fully built.
				_loadFailure = true;
				System.Windows.Forms.Cursor.Current = Cursors.Default;
			}
			else
			{
				_timer = new System.Windows.Forms.Timer();
				_timer.Tick += TimerTick;
				// Every 2 seconds TimerTick asks the background thread for a fresh range while
				// all-data mode is on.
				_timer.Interval = 2000;
				_timer.Enabled = true;
			}
		}

		/// <summary>
		/// Stops the background thread before the form is released. A live thread that has not yet
		/// been told to stop is flagged and woken; otherwise it is counted as already gone. The
		/// loop then sleeps in 10 ms steps until the thread sets _dataThreadKilled, which it does
		/// only after leaving its wait.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (_dataThread != null && _dataThreadEvent != null && !_killDataThread)
			{
				_killDataThread = true;
				_dataThreadEvent.Set();
			}
			else
			{
				_dataThreadKilled = true;
			}
			if (_timer != null)
			{
				_timer.Enabled = false;
			}
			while (!_dataThreadKilled)
			{
				Thread.Sleep(10);
			}
			// Any open downloads manager window is closed along with this form.
			if (_downloadsManagerForm != null)
			{
				_downloadsManagerForm.Close();
			}
			_dataThreadEvent = null;
			_dataThread = null;
			base.Dispose(disposing);
		}

		/// <summary>
		/// Reads or writes two values under the current user's key. On load, an empty stored name
		/// becomes "download", and any stored order other than exactly "False" means oldest first.
		/// </summary>
		private void DataDownloadRegistrySettings(bool save)
		{
			BaseRegistry baseRegistry = new BaseRegistry(BaseGlobals.FullFramework);
			if (save)
			{
				// bool.ToString gives "True" or "False", which is the text the load path compares
				// against.
				baseRegistry.SetString(HKEY_CURRENT_USER, "Software\\OBDELIN\\SS126\\DataCollection", "LastDownloadName", _downloadNameBox.Text);
				baseRegistry.SetString(HKEY_CURRENT_USER, "Software\\OBDELIN\\SS126\\DataCollection", "BeginWithOldest", _beginWithOldest.ToString());
				return;
			}
			string @string = baseRegistry.GetString(HKEY_CURRENT_USER, "Software\\OBDELIN\\SS126\\DataCollection", "LastDownloadName");
			if (@string == "")
			{
				_downloadNameBox.Text = "download";
			}
			else
			{
				_downloadNameBox.Text = @string;
			}
			_beginWithOldest = true;
			if (baseRegistry.GetString(HKEY_CURRENT_USER, "Software\\OBDELIN\\SS126\\DataCollection", "BeginWithOldest") == "False")
			{
				_beginWithOldest = false;
			}
		}

		/// <summary>
		/// Runs on the background thread: queries under the mutex, asks for a repaint of both
		/// display boxes on success, then sleeps until the event is set. The event is reset after
		/// waking so one Set yields one query, and the stop flag is examined only after that wake.
		/// </summary>
		private void FetchDataThread()
		{
			do
			{
				_dataThreadMutex.WaitOne();
				if (QueryOldestAndNewestDataEntries())
				{
					Invalidate(_beginBoxRect);
					Invalidate(_endBoxRect);
				}
				_dataThreadMutex.ReleaseMutex();
				_dataThreadEvent.WaitOne();
				_dataThreadEvent.Reset();
			}
			while (!_killDataThread);
			_dataThreadKilled = true;
		}

		/// <summary>
		/// Timer handler on the UI thread. In all-data mode it creates the event and thread when
		/// they are missing (first use, or after AllDataCheckClick cleared them) and sets the event
		/// so the thread runs one more query. In manual mode it switches the timer off, so turning
		/// the timer on elsewhere has no lasting effect while the box is unchecked.
		/// </summary>
		private void TimerTick(object sender, EventArgs e)
		{
			if (_allDataCheck.Checked)
			{
				if (_dataThreadEvent == null)
				{
					_dataThreadEvent = new ManualResetEvent(initialState: false);
				}
				if (_dataThread == null)
				{
					_dataThread = new Thread(FetchDataThread);
					// Cleared here because a previous thread was stopped by setting this flag.
					_killDataThread = false;
					_dataThreadKilled = false;
					_dataThread.Start();
				}
				_dataThreadEvent.Set();
			}
			else
			{
				_timer.Enabled = false;
			}
		}

		/// <summary>
		/// Draws into the off-screen _bitmap prepared by OnPaintBackground and copies it to the
		/// screen in one step. The read-only begin/end text is drawn only in all-data mode; in
		/// manual mode the editors cover that area.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics graphics = Graphics.FromImage(_bitmap);
			PaintEventArgs e2 = new PaintEventArgs(graphics, e.ClipRectangle);
			base.OnPaint(e2);
			_nameLbl.OnDraw(graphics, fix: true);
			_allDataLbl.OnDraw(graphics, fix: true);
			_downloadsLbl.OnDraw(graphics, fix: true);
			_beginLbl.OnDraw(graphics, fix: true);
			_endLbl.OnDraw(graphics, fix: true);
			if (_allDataCheck.Checked)
			{
				DrawBeginAndEndBoxes(ref graphics);
			}
			if (_downloadsClicked)
			{
				graphics.DrawRectangle(new Pen(Color.Goldenrod), _downloadsRect);
			}
			_downloadImage.DrawImage(graphics, BaseGlobals.MultiAdjust(208, 253, clientRes: true, graphicsScaling: true, borderScaling: true));
			e.Graphics.DrawImage(_bitmap, 0, 0);
			graphics.Dispose();
			// Child controls are added after the first complete paint rather than in the
			// constructor.
			if (!_loaded)
			{
				_loaded = true;
				LoadControls();
			}
		}

		private void LoadControls()
		{
			_loaded = true;
			base.Controls.Add(_downloadNameBox);
			base.Controls.Add(_allDataCheck);
			base.Controls.Add(_beginDateBox);
			base.Controls.Add(_beginTimeBox);
			base.Controls.Add(_endDateBox);
			base.Controls.Add(_endTimeBox);
			base.Controls.Add(_downloadBtn);
			base.Controls.Add(_closeBtn);
			base.Controls.Add(_portals);
		}

		/// <summary>
		/// Frames and text use unscaled coordinates with graphicsScaling set, matching
		/// _beginBoxRect and _endBoxRect, which were scaled up front.
		/// </summary>
		private void DrawBeginAndEndBoxes(ref Graphics g)
		{
			Font font = new Font("Tahoma", 8f, FontStyle.Bold);
			int boxX = 47;
			int beginBoxY = 124;
			int endBoxY = 166;
			int width = 140;
			int height = 19;
			BaseGlobals.DrawRectangle(g, Color.White, boxX, beginBoxY, width, height, graphicsScaling: true);
			BaseGlobals.DrawRectangle(g, Color.White, boxX, endBoxY, width, height, graphicsScaling: true);
			string beginDate = _oldestDateStr;
			string endDate = _newestDateStr;
			string beginTime = _oldestTimeStr;
			string endTime = _newestTimeStr;
			// Newest-first order swaps both the dates and the times, so the begin box shows the
			// newest entry.
			if (!_beginWithOldest)
			{
				endDate = beginDate;
				beginDate = _newestDateStr;
				endTime = beginTime;
				beginTime = _newestTimeStr;
			}
			BaseGlobals.DrawString(g, beginDate + "      " + beginTime, font, Color.White, boxX + 10, beginBoxY + 2, graphicsScaling: true);
			BaseGlobals.DrawString(g, endDate + "      " + endTime, font, Color.White, boxX + 10, endBoxY + 2, graphicsScaling: true);
			font.Dispose();
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			Point point = new Point(e.X, e.Y);
			if (e.Button == MouseButtons.Left)
			{
				_downloadsClicked = false;
				if (_downloadsRect.Contains(point))
				{
					_downloadsClicked = true;
					// The repainted area is one pixel wider and taller because a DrawRectangle
					// outline reaches the rectangle's right and bottom edges; a 16x20 frame
					// touches x+16 and y+20.
					Invalidate(new Rectangle(_downloadsRect.X, _downloadsRect.Y, _downloadsRect.Width + 1, _downloadsRect.Height + 1));
				}
				if (_beginBoxRect.Contains(point))
				{
					_beginDown = true;
				}
				else if (_endBoxRect.Contains(point))
				{
					_endDown = true;
				}
			}
			// Right clicks show a one-item menu only over the begin or end box; ContextMenu is
			// cleared straight after, so right clicks elsewhere on the form show nothing.
			if (e.Button == MouseButtons.Right && SetupContextMenu(point))
			{
				ContextMenu.Show(this, point);
				ContextMenu = null;
			}
			base.OnMouseDown(e);
		}

		/// <summary>
		/// Completes clicks started in OnMouseDown: an action runs only when the press and the
		/// release fall in the same area.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				Point point = new Point(e.X, e.Y);
				if (_downloadsClicked)
				{
					_downloadsClicked = false;
					Invalidate(new Rectangle(_downloadsRect.X, _downloadsRect.Y, _downloadsRect.Width + 1, _downloadsRect.Height + 1));
					if (_downloadsRect.Contains(point))
					{
						// Only one manager window is kept; FormClosed clears the field when it
						// closes, so the next click creates a new one.
						if (_downloadsManagerForm != null)
						{
							_downloadsManagerForm.BringToFront();
						}
						else
						{
							System.Windows.Forms.Form parent = this;
							_downloadsManagerForm = new DownloadsManagerForm(ref parent, base.ActualLocation, startIcon: false, taskbar: false, sip: false);
							_downloadsManagerForm.Closed += FormClosed;
							_downloadsManagerForm.Show();
							_downloadsManagerForm.BringToFront();
						}
					}
				}
				// Clicking a read-only display box leaves all-data mode and then acts on the half
				// that was clicked: the date half opens the calendar and the time half focuses the
				// time editor.
				if ((_beginDown && _beginBoxRect.Contains(point)) || (_endDown && _endBoxRect.Contains(point)))
				{
					if (_allDataCheck.Checked)
					{
						_allDataCheck.Checked = false;
						// Called directly so the switch to manual mode happens at once, before the
						// calendar opens or focus moves.
						AllDataCheckClick(null, null);
						Rectangle rect = new Rectangle(_beginBoxRect.X, _beginBoxRect.Y, _beginBoxRect.Width / 2, _beginBoxRect.Height);
						// Both halves are Width / 2 wide. At a width of 141 the left half covers
						// X..X+69 and the right half X+71..X+140, so a click at X+70 only leaves
						// all-data mode.
						Rectangle rect2 = new Rectangle(_beginBoxRect.Right - _beginBoxRect.Width / 2, _beginBoxRect.Y, _beginBoxRect.Width / 2, _beginBoxRect.Height);
						Rectangle rect3 = new Rectangle(_endBoxRect.X, _endBoxRect.Y, _endBoxRect.Width / 2, _endBoxRect.Height);
						Rectangle rect4 = new Rectangle(_endBoxRect.Right - _endBoxRect.Width / 2, _endBoxRect.Y, _endBoxRect.Width / 2, _endBoxRect.Height);
						if (rect.Contains(point))
						{
							CalendarButtonClicked(_beginCalBtn);
						}
						else if (rect2.Contains(point))
						{
							_beginTimeBox.Focus();
						}
						else if (rect3.Contains(point))
						{
							CalendarButtonClicked(_endCalBtn);
						}
						else if (rect4.Contains(point))
						{
							_endTimeBox.Focus();
						}
					}
				}
				// Cleared on every left release, so a press in one box followed by a release
				// elsewhere is forgotten.
				_beginDown = (_endDown = false);
			}
			base.OnMouseUp(e);
		}

		/// <summary>
		/// Only a close of the downloads manager clears its field; other senders are ignored.
		/// </summary>
		private void FormClosed(object sender, EventArgs e)
		{
			if (sender == _downloadsManagerForm)
			{
				_downloadsManagerForm = null;
			}
		}

		/// <summary>
		/// Builds the four editors hidden; they become visible only in manual mode. The date
		/// editors are read-only and outside the tab order because dates are picked through the
		/// calendar, while the time editors take typed input and sit at tab indexes 2 and 3,
		/// between the check box and the download button.
		/// </summary>
		public void CreateDateTimeBoxes()
		{
			BuildFormatStrings();
			// The template holds each field's largest value, e.g. "12/31/99" for en-US, with a
			// trailing space added.
			_beginDateBox = new IncDecBox(_customDateFormatIncDec + " ");
			_beginDateBox.Location = BaseGlobals.MultiAdjust(new Point(34, 124), clientRes: true, graphicsScaling: true, borderScaling: true);
			_beginDateBox.Enabled = true;
			_beginDateBox.ReadOnly = true;
			_beginDateBox.TabStop = false;
			_beginDateBox.Visible = false;
			_beginDateBox.FieldMinValues = new double[3]
			{
				1.0,
				1.0,
				1.0
			};
			_beginDateBox.MouseDown += DateBoxMouseDown;
			_beginDateBox.MouseUp += DateBoxMouseUp;
			_beginTimeBox = new IncDecBox(_customTimeFormatIncDec);
			_beginTimeBox.Location = BaseGlobals.MultiAdjust(new Point(124, 124), clientRes: true, graphicsScaling: true, borderScaling: true);
			_beginTimeBox.Enabled = true;
			_beginTimeBox.DisplaySIP = true;
			_beginTimeBox.Visible = false;
			_beginTimeBox.TabIndex = 2;
			_endDateBox = new IncDecBox(_customDateFormatIncDec + " ");
			_endDateBox.Location = BaseGlobals.MultiAdjust(new Point(34, 167), clientRes: true, graphicsScaling: true, borderScaling: true);
			_endDateBox.Enabled = true;
			_endDateBox.ReadOnly = true;
			_endDateBox.Visible = false;
			_endDateBox.TabStop = false;
			_endDateBox.FieldMinValues = new double[3]
			{
				1.0,
				1.0,
				1.0
			};
			_endDateBox.MouseDown += DateBoxMouseDown;
			_endDateBox.MouseUp += DateBoxMouseUp;
			_endTimeBox = new IncDecBox(_customTimeFormatIncDec);
			_endTimeBox.Location = BaseGlobals.MultiAdjust(new Point(124, 167), clientRes: true, graphicsScaling: true, borderScaling: true);
			_endTimeBox.Enabled = true;
			_endTimeBox.DisplaySIP = true;
			_endTimeBox.Visible = false;
			_endTimeBox.TabIndex = 3;
		}

		/// <summary>
		/// A left press toggles the matching calendar button and DateBoxMouseUp toggles it back on
		/// release.
		/// </summary>
		private void DateBoxMouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				if (sender == _beginDateBox)
				{
					_beginCalBtn.ToggleState();
				}
				else if (sender == _endDateBox)
				{
					_endCalBtn.ToggleState();
				}
			}
		}

		/// <summary>
		/// A release inside the date editor opens the calendar for that editor.
		/// </summary>
		private void DateBoxMouseUp(object sender, MouseEventArgs e)
		{
			if (sender == _beginDateBox)
			{
				if (_beginDateBox.ClientRectangle.Contains(new Point(e.X, e.Y)))
				{
					CalendarButtonClicked(sender);
				}
				_beginCalBtn.ToggleState();
			}
			else if (sender == _endDateBox)
			{
				if (_endDateBox.ClientRectangle.Contains(new Point(e.X, e.Y)))
				{
					CalendarButtonClicked(sender);
				}
				_endCalBtn.ToggleState();
			}
		}

		/// <summary>
		/// Selecting the whole name on first activation lets the user type a new name at once.
		/// </summary>
		protected override void OnActivated(EventArgs e)
		{
			base.OnActivated(e);
			if (!_initialized)
			{
				_initialized = true;
				_downloadNameBox.SelectAll();
				_downloadNameBox.Focus();
			}
		}

		/// <summary>
		/// Creates the off-screen bitmap once, at the form's size, and paints the background into
		/// it; OnPaint then draws over that same bitmap.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			if (_bitmap == null)
			{
				_bitmap = new Bitmap(base.Width, base.Height);
			}
			Graphics graphics = Graphics.FromImage(_bitmap);
			PaintEventArgs e2 = new PaintEventArgs(graphics, e.ClipRectangle);
			base.OnPaintBackground(e2);
			graphics.Dispose();
		}

		/// <summary>
		/// Switches between all-data and manual mode. Turning it on hides the editors, repaints,
		/// requeries on the UI thread under the mutex, then drops the event and thread references
		/// and restarts the timer. Turning it off stops the timer, tells the thread to exit and
		/// reveals the editors, which still hold the last queried range.
		/// </summary>
		private void AllDataCheckClick(object sender, EventArgs e)
		{
			if (_allDataCheck.CheckState == CheckState.Checked)
			{
				_beginDateBox.Visible = false;
				_beginTimeBox.Visible = false;
				_endDateBox.Visible = false;
				_endTimeBox.Visible = false;
				_beginCalBtn.Visible = false;
				_endCalBtn.Visible = false;
				Invalidate(_beginBoxRect);
				Invalidate(_endBoxRect);
				// Update paints the hidden area now, before the device query that follows.
				Update();
				_dataThreadMutex.WaitOne();
				QueryOldestAndNewestDataEntries();
				_dataThreadMutex.ReleaseMutex();
				// Dropped so TimerTick creates a new event and thread on its next tick.
				_dataThreadEvent = null;
				_dataThread = null;
				_timer.Enabled = true;
				return;
			}
			_timer.Enabled = false;
			// The thread exits only after its next wake, so the event is set at once instead of
			// waiting for a tick.
			_killDataThread = true;
			if (_dataThreadEvent != null)
			{
				_dataThreadEvent.Set();
			}
			_beginCalBtn.Visible = true;
			_endCalBtn.Visible = true;
			_beginDateBox.Visible = true;
			_beginTimeBox.Visible = true;
			_endDateBox.Visible = true;
			_endTimeBox.Visible = true;
			Invalidate(_beginBoxRect);
			Invalidate(_endBoxRect);
			Update();
		}

		/// <summary>
		/// Asks the device for its first and last entry timestamps, stores them, splits them into
		/// date and time strings and fills the four editors in the current begin order. Returns
		/// false, with FailureMessage set, when the device does not answer, reports no data, or an
		/// exception occurs.
		/// </summary>
		private bool QueryOldestAndNewestDataEntries()
		{
			GetIntervalStorageMsg getIntervalStorageMsg = new GetIntervalStorageMsg();
			if (getIntervalStorageMsg.Communicate())
			{
				try
				{
					_oldestIntervalTime = getIntervalStorageMsg.FirstEntryTimestamp;
					_newestIntervalTime = getIntervalStorageMsg.LastEntryTimestamp;
					try
					{
						// A first entry dated 1 January 1999 is replaced by the last entry's
						// timestamp; any exception raised while reading the date is ignored.
						if (_oldestIntervalTime.Year == 1999 && _oldestIntervalTime.Month == 1 && _oldestIntervalTime.Day == 1)
						{
							_oldestIntervalTime = getIntervalStorageMsg.LastEntryTimestamp;
						}
					}
					catch
					{
					}
					// Both ends equal and at 1 January 1999 17:00:00 is treated as an empty store
					// and reported as "No data stored!".
					if (_oldestIntervalTime.CompareTimestamp(_newestIntervalTime) == 0 && _newestIntervalTime.MonthDayYearString() == "January 1, 1999" && _oldestIntervalTime.TimeString(twentyFourHours: true, SIP: false) == "17:00:00")
					{
						FailureMessage = SSMHDStrings.STR("No data stored!");
						return false;
					}
					// TimestampToString returns date, a space, then time; splitting at the first
					// space turns "03/05/24 14:07:09" into "03/05/24" and "14:07:09".
					string text = TimestampToString(_oldestIntervalTime);
					int num = text.IndexOf(' ');
					_oldestDateStr = text.Substring(0, num);
					_oldestTimeStr = text.Substring(num + 1, text.Length - (num + 1));
					string text2 = TimestampToString(_newestIntervalTime);
					num = text.IndexOf(' ');
					_newestDateStr = text2.Substring(0, num);
					_newestTimeStr = text2.Substring(num + 1, text2.Length - (num + 1));
					// In newest-first mode the newest entry goes to the begin editors and the
					// oldest to the end editors.
					if (_beginWithOldest)
					{
						_beginDateBox.InputString = _oldestDateStr;
						_beginTimeBox.InputString = _oldestTimeStr;
						_endDateBox.InputString = _newestDateStr;
						_endTimeBox.Text = _newestTimeStr;
					}
					else
					{
						_beginDateBox.InputString = _newestDateStr;
						_beginTimeBox.InputString = _newestTimeStr;
						_endDateBox.InputString = _oldestDateStr;
						_endTimeBox.Text = _oldestTimeStr;
					}
					return true;
				}
				catch (Exception)
				{
					FailureMessage = SSMHDStrings.STR("Failed to query dates & times due to an exception.");
				}
			}
			FailureMessage = SSMHDStrings.STR("Failed to query dates & times of oldest and newest data entries.");
			return false;
		}

		/// <summary>
		/// Derives fixed-width patterns from the culture's short date and long time patterns. Each
		/// field is widened to two letters and, in the second string, replaced by its largest
		/// value; years become two digits and 12-hour hours become 24-hour. For en-US, "M/d/yyyy
		/// h:mm:ss tt" becomes "MM/dd/yy HH:mm:ss tt" and "12/31/99 23:59:59 tt"; the substrings at
		/// the end drop the AM/PM part.
		/// </summary>
		private void BuildFormatStrings()
		{
			DateTimeFormatInfo dateTimeFormat = CultureInfo.CurrentCulture.DateTimeFormat;
			string text = dateTimeFormat.ShortDatePattern + " " + dateTimeFormat.LongTimePattern;
			string text2 = text;
			if (text.IndexOf("MM") < 0)
			{
				// Replace is case-sensitive, so the minute letters "m" are untouched by the month
				// step.
				text = text.Replace("M", "MM");
				text2 = text2.Replace("M", "12");
			}
			else
			{
				text2 = text2.Replace("MM", "12");
			}
			if (text.IndexOf("dd") < 0)
			{
				text = text.Replace("d", "dd");
				text2 = text2.Replace("d", "31");
			}
			else
			{
				text2 = text2.Replace("dd", "31");
			}
			text = text.Replace("yyyy", "yy");
			if (text2.Contains("yyyy"))
			{
				text2 = text2.Replace("yyyy", "99");
			}
			else if (text2.Contains("yy"))
			{
				text2 = text2.Replace("yy", "99");
			}
			if (text.IndexOf("HH") < 0)
			{
				text = text.Replace("H", "HH");
				text2 = text2.Replace("H", "23");
			}
			else
			{
				text2 = text2.Replace("HH", "23");
			}
			// A 12-hour "h" or "hh" is rewritten to "HH" in the pattern; a single "h" gets 23 as
			// its largest value.
			if (text.IndexOf("hh") < 0)
			{
				text = text.Replace("h", "HH");
				text2 = text2.Replace("h", "23");
			}
			else
			{
				text = text.Replace("hh", "HH");
				text2 = text2.Replace("hh", "12");
			}
			if (text.IndexOf("mm") < 0)
			{
				text = text.Replace("m", "mm");
				text2 = text2.Replace("m", "59");
			}
			else
			{
				text2 = text2.Replace("mm", "59");
			}
			if (text.IndexOf("ss") < 0)
			{
				text = text.Replace("s", "ss");
				text2 = text2.Replace("s", "59");
			}
			else
			{
				text2 = text2.Replace("ss", "59");
			}
			// The date is taken as the first 8 characters and the time as the 8 starting at index
			// 9, which fits two-letter fields joined by one-character separators.
			_customDateFormat = text.Substring(0, 8);
			_customTimeFormat = text.Substring(9, 8);
			_customDateFormatIncDec = text2.Substring(0, 8);
			_customTimeFormatIncDec = text2.Substring(9, 8);
			SetDateIndexArr();
		}

		/// <summary>
		/// Turns the offsets of "yy", "MM" and "dd" in the 8-character date pattern (0, 3 or 6)
		/// into field positions 0, 1 or 2. For "MM/dd/yy" the offsets 6, 0, 3 give {2, 0, 1}. If
		/// the three positions are not distinct or do not sum to 3, the array stays {0, 1, 2},
		/// meaning year, month, day.
		/// </summary>
		private void SetDateIndexArr()
		{
			int yearSlot = _customDateFormat.IndexOf("yy");
			int monthSlot = _customDateFormat.IndexOf("MM");
			int daySlot = _customDateFormat.IndexOf("dd");
			switch (yearSlot)
			{
			case 0:
				yearSlot = 0;
				break;
			case 3:
				yearSlot = 1;
				break;
			case 6:
				yearSlot = 2;
				break;
			}
			switch (monthSlot)
			{
			case 0:
				monthSlot = 0;
				break;
			case 3:
				monthSlot = 1;
				break;
			case 6:
				monthSlot = 2;
				break;
			}
			switch (daySlot)
			{
			case 0:
				daySlot = 0;
				break;
			case 3:
				daySlot = 1;
				break;
			case 6:
				daySlot = 2;
				break;
			}
			_dateIndexArr = new int[3]
			{
				0,
				1,
				2
			};
			if (yearSlot != monthSlot && yearSlot != daySlot && monthSlot != daySlot && yearSlot + monthSlot + daySlot == 3)
			{
				_dateIndexArr[0] = yearSlot;
				_dateIndexArr[1] = monthSlot;
				_dateIndexArr[2] = daySlot;
			}
		}

		/// <summary>
		/// Formats a timestamp with the culture's "G" pattern and reshapes it to the fixed
		/// "MM/dd/yy HH:mm:ss" form: pads month and day to two digits, cuts a four-digit year to
		/// two, forces a two-digit 24-hour hour and drops everything after the seconds. For en-US,
		/// 5 March 2024 14:07:09 goes from "3/5/2024 2:07:09 PM" to "03/05/24 14:07:09".
		/// </summary>
		private string TimestampToString(Timestamp timestamp)
		{
			DateTime dateTime = new DateTime(timestamp.Year, timestamp.Month, timestamp.Day, timestamp.Hour, timestamp.Minute, timestamp.Second);
			string text = dateTime.ToString("G", CultureInfo.CurrentCulture.DateTimeFormat);
			string dateSeparator = CultureInfo.CurrentCulture.DateTimeFormat.DateSeparator;
			string timeSeparator = CultureInfo.CurrentCulture.DateTimeFormat.TimeSeparator;
			int num = text.IndexOf(dateSeparator);
			// A separator before index 2 means a one-digit first field, so a zero is added; a
			// separator at index 4 means a leading four-digit year, whose century digits are
			// removed.
			if (num < 2)
			{
				text = text.Insert(0, "0");
			}
			else if (num == 4)
			{
				text = text.Remove(0, 2);
			}
			num = text.IndexOf(dateSeparator, 3);
			if (num < 5)
			{
				text = text.Insert(3, "0");
			}
			// A first space more than 8 characters in means a four-digit trailing year; its first
			// two digits, at index 6, are removed, so "03/05/2024" becomes "03/05/24".
			if (text.IndexOf(" ") - 5 > 3)
			{
				text = text.Remove(6, 2);
			}
			num = text.IndexOf(timeSeparator, 8);
			// The first time separator sits at index 11 only for a two-digit hour. With one digit,
			// afternoon hours replace the 12-hour digit with the 24-hour value ("2" becomes "14")
			// and other hours get a leading zero ("9" becomes "09").
			if (num != 11)
			{
				if (dateTime.Hour > 12)
				{
					text = text.Remove(9, 1);
					text = text.Insert(9, dateTime.Hour.ToString());
				}
				else
				{
					text = text.Insert(9, "0");
				}
			}
			else if (dateTime.Hour > 12 || dateTime.Hour == 0)
			{
				text = text.Remove(9, 2);
				text = text.Insert(9, dateTime.Hour.ToString("00"));
			}
			num = text.LastIndexOf(timeSeparator);
			// Anything more than two characters past the last time separator, such as " PM", is
			// cut so the string ends at the seconds.
			if (text.Length - num > 3)
			{
				text = text.Remove(num + 3, text.Length - (num + 3));
			}
			return text;
		}

		/// <summary>
		/// Chooses the local application-data downloads folder, swapping "Roaming" for "Local".
		/// When that base folder does not exist, the Downloads folder in the current folder (next to
		/// the executable on the compact framework) is used instead, where DownloadFileManager looks.
		/// </summary>
		private bool CreateDownloadFile()
		{
			string text = "";
			// The fallback folder is the current directory on the full framework; otherwise it is
			// the folder of the running module, found by cutting its path at the last backslash.
			if (BaseGlobals.FullFramework)
			{
				text = Directory.GetCurrentDirectory();
			}
			else
			{
				text = Assembly.GetExecutingAssembly().ManifestModule.FullyQualifiedName;
				int num = text.LastIndexOf("\\");
				text = text.Remove(num, text.Length - num);
			}
			string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
			if (folderPath.Contains("Roaming"))
			{
				folderPath = folderPath.Replace("Roaming", "Local");
			}
			// The Downloads subfolder is created on demand; if creating it fails, the method
			// returns false without a message.
			string path = (Directory.Exists(folderPath) ? (folderPath + "\\Obdelin\\SSMHD\\Downloads\\") : (text + "\\Downloads\\"));
			if (!Directory.Exists(path))
			{
				try
				{
					Directory.CreateDirectory(path);
				}
				catch
				{
					return false;
				}
			}
			int num2 = 1;
			string text2 = _downloadNameBox.Text;
			if (text2 == "")
			{
				Rectangle location = new Rectangle(base.ActualLocation.X, base.ActualLocation.Y, base.Width, base.Height);
				new MessageDlg(SSMHDStrings.STR("No download name!"), MessageDlg.Type.Warning, show: true, location)
				{
					Text = SSMHDStrings.STR("No name..."),
					Icon = base.Icon
				}.ShowDialog();
				return false;
			}
			_logFileName = path + text2 + ".csv";
			// An existing name gets a counter: with download.csv taken it tries download(1).csv,
			// then download(2).csv, and so on.
			while (File.Exists(_logFileName))
			{
				text2 = _downloadNameBox.Text + "(" + num2 + ")";
				_logFileName = path + text2 + ".csv";
				num2++;
			}
			try
			{
				// CreateNew throws instead of overwriting if the file has appeared in the
				// meantime; the empty file reserves the name before the download writes to it.
				File.Open(_logFileName, FileMode.CreateNew).Close();
				return true;
			}
			catch
			{
				Rectangle location2 = new Rectangle(base.ActualLocation.X, base.ActualLocation.Y, base.Width, base.Height);
				new MessageDlg(SSMHDStrings.STR("Unable to create file with file name"), MessageDlg.Type.Warning, show: true, location2)
				{
					Text = SSMHDStrings.STR("Invalid Name"),
					Icon = base.Icon
				}.ShowDialog();
				return false;
			}
		}

		/// <summary>
		/// Opens the calendar popup for the begin or end date. The popup is limited to the stored
		/// range, from midnight of the oldest entry's day to 23:59:59 of the newest entry's day,
		/// and starts on the date now in the chosen editor. _calendarButtonClicked tells
		/// CalendarDateClicked where to put the result; any other sender leaves it at -1.
		/// </summary>
		private void CalendarButtonClicked(object sender)
		{
			new Icon(Assembly.GetExecutingAssembly().GetManifestResourceStream("SSMHDJobs.DataJob.Graphics.calendar.ico"));
			DateTime date = new DateTime(_oldestIntervalTime.Year, _oldestIntervalTime.Month, _oldestIntervalTime.Day);
			DateTime oldest = new DateTime(_newestIntervalTime.Year, _newestIntervalTime.Month, _newestIntervalTime.Day, 23, 59, 59);
			DateTime newDate = default(DateTime);
			DateTime dateTime = default(DateTime);
			_calendarButtonClicked = -1;
			SSMHDStrings.STR("Select Begin Date");
			if (sender == _beginCalBtn || sender == _beginDateBox)
			{
				_beginCalBtn.Focus();
				_calendarButtonClicked = 0;
				// The editor holds a two-digit year, so 2000 is added; _dateIndexArr picks the
				// year, month and day fields in display order.
				int year = _beginDateBox.FieldValues[_dateIndexArr[0]] + 2000;
				int month = _beginDateBox.FieldValues[_dateIndexArr[1]];
				int day = _beginDateBox.FieldValues[_dateIndexArr[2]];
				newDate = new DateTime(year, month, day, _beginTimeBox.FieldValues[0], _beginTimeBox.FieldValues[1], _beginTimeBox.FieldValues[2]);
				dateTime = OldestDateTime;
				SSMHDStrings.STR("Select End Date");
			}
			else if (sender == _endCalBtn || sender == _endDateBox)
			{
				_endCalBtn.Focus();
				_calendarButtonClicked = 1;
				int year2 = _endDateBox.FieldValues[_dateIndexArr[0]] + 2000;
				int month2 = _endDateBox.FieldValues[_dateIndexArr[1]];
				int day2 = _endDateBox.FieldValues[_dateIndexArr[2]];
				newDate = new DateTime(year2, month2, day2, _endTimeBox.FieldValues[0], _endTimeBox.FieldValues[1], _endTimeBox.FieldValues[2]);
				dateTime = NewestDateTime;
				SSMHDStrings.STR("Select End Date");
			}
			try
			{
				_calendar = new CALDAVIOCalendarPopup(date, oldest, newDate);
				_calendar.DateClicked += CalendarDateClicked;
				CreatePopup(_calendar, SSMHDStrings.STR("CalendarPopup..."));
			}
			catch
			{
				_calendar = new CALDAVIOCalendarPopup(date, oldest, dateTime);
				_calendar.DateClicked += CalendarDateClicked;
				CreatePopup(_calendar, SSMHDStrings.STR("CalendarPopup..."));
			}
		}

		/// <summary>
		/// Runs a download end to end on the UI thread: validates the range, creates the file and
		/// checks it opens for appending, saves the settings, then locks the form and stops the
		/// timer while device indexes are fetched and the modal download popup runs. A report popup
		/// follows when the finished file yields metadata. The timer is restarted here only when
		/// the indexes or InitDownload fail; otherwise DownloadPopupEventNotice restarts it.
		/// </summary>
		private void StartDownloadClick(object sender, EventArgs e)
		{
			System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;
			if (!ValidateDateTimeRange())
			{
				Rectangle location = new Rectangle(base.ActualLocation.X, base.ActualLocation.Y, base.Width, base.Height);
				MessageDlg messageDlg = new MessageDlg(FailureMessage, MessageDlg.Type.Warning, show: true, location, 0, 180, 130);
				messageDlg.Text = SSMHDStrings.STR("Invalid Date & Time");
				messageDlg.Icon = base.Icon;
				System.Windows.Forms.Cursor.Current = Cursors.Default;
				messageDlg.ShowDialog();
				System.Windows.Forms.Cursor.Current = Cursors.Default;
				return;
			}
			if (!CreateDownloadFile())
			{
				System.Windows.Forms.Cursor.Current = Cursors.Default;
				return;
			}
			StreamWriter streamWriter = null;
			try
			{
				streamWriter = new StreamWriter(_logFileName, append: true);
			}
			catch
			{
				Rectangle location2 = new Rectangle(base.ActualLocation.X, base.ActualLocation.Y, base.Width, base.Height);
				new MessageDlg(SSMHDStrings.STR("Cannot open data download file!"), MessageDlg.Type.Warning, show: true, location2)
				{
					Text = SSMHDStrings.STR("Cannot open..."),
					Icon = base.Icon
				}.ShowDialog();
				System.Windows.Forms.Cursor.Current = Cursors.Default;
				return;
			}
			// The writer only proves the file can be opened for writing; it is closed before the
			// download popup writes to _logFileName.
			streamWriter.Close();
			// Settings are saved only once a file exists, so an attempt that fails earlier leaves
			// the stored name unchanged.
			DataDownloadRegistrySettings(save: true);
			_downloadBtn.Enabled = false;
			_downloadNameBox.Enabled = false;
			_allDataCheck.Enabled = false;
			_beginDateBox.Enabled = false;
			_beginTimeBox.Enabled = false;
			_endDateBox.Enabled = false;
			_endTimeBox.Enabled = false;
			_closeBtn.Enabled = false;
			// Stopping the timer means no new requery is triggered while the download runs.
			_timer.Enabled = false;
			if (FetchDataIndexes())
			{
				DataDownloadPopup dataDownloadPopup = new DataDownloadPopup(this);
				dataDownloadPopup.DlgBoxEventNotice += DownloadPopupEventNotice;
				dataDownloadPopup.Location = BaseGlobals.MultiAdjust(new Point(13, 100), clientRes: true, graphicsScaling: true, borderScaling: true);
				// Begin and end come from the editors even in all-data mode, where they hold the
				// last queried range.
				Timestamp timestamp = SetupBeginTimestamp();
				Timestamp timestamp2 = SetupEndTimestamp();
				dataDownloadPopup.LastTimestamp = timestamp;
				dataDownloadPopup.BeginTimestampString = timestamp.RegionalShortDateString() + "   " + timestamp.RegionalTimeString();
				dataDownloadPopup.EndTimestampString = timestamp2.RegionalShortDateString() + "   " + timestamp2.RegionalTimeString();
				dataDownloadPopup.BeginIndex = _beginIndex;
				dataDownloadPopup.EndIndex = _endIndex;
				dataDownloadPopup.DownloadName = _downloadNameBox.Text;
				dataDownloadPopup.Filename = _logFileName;
				dataDownloadPopup.DateFormat = _customDateFormat;
				dataDownloadPopup.TimeFormat = _customTimeFormat;
				string lastLogMessage = "";
				if (dataDownloadPopup.InitDownload(ref lastLogMessage))
				{
					System.Windows.Forms.Cursor.Current = Cursors.Default;
					// Modal, so this returns only when the download popup closes; the file is then
					// parsed for the report.
					CreatePopup(dataDownloadPopup, SSMHDStrings.STR("Downloading..."), modal: true);
					dataDownloadPopup.Dispose();
					DownloadFileParser.FilePath = _logFileName;
					DownloadFileMetadata metadata = DownloadFileParser.GetMetadata();
					if (metadata != null)
					{
						_downloadReportPopup = new DownloadReportPopup(this, metadata);
						_downloadReportPopup.DlgBoxEventNotice += DownloadReportPopupNotice;
						CreatePopup(_downloadReportPopup, SSMHDStrings.STR("Download Report"), modal: true);
						_downloadReportPopup.Dispose();
					}
				}
				else
				{
					// Re-enabled after a failure; in manual mode the first tick turns it off
					// again.
					_timer.Enabled = true;
				}
			}
			else
			{
				_timer.Enabled = true;
			}
			// Controls are unlocked on every path that got past file creation.
			_downloadBtn.Enabled = true;
			_downloadNameBox.Enabled = true;
			_allDataCheck.Enabled = true;
			_beginDateBox.Enabled = true;
			_beginTimeBox.Enabled = true;
			_endDateBox.Enabled = true;
			_endTimeBox.Enabled = true;
			_closeBtn.Enabled = true;
			System.Windows.Forms.Cursor.Current = Cursors.Default;
		}

		/// <summary>
		/// Repaints a small fixed area of the form at once when the report popup signals a scroll
		/// click or a notice.
		/// </summary>
		private void DownloadReportPopupNotice(object sender, BaseDlgBox.DlgBoxResult result)
		{
			if (sender == _downloadReportPopup && (result == BaseDlgBox.DlgBoxResult.UserScrollClick || result == BaseDlgBox.DlgBoxResult.UserNotice))
			{
				Invalidate(BaseGlobals.MultiAdjust(140, 272, 21, 15, clientRes: true, graphicsScaling: true, borderScaling: true));
				Refresh();
			}
		}

		/// <summary>
		/// Turns the begin and end timestamps into device indexes with two calls of the same
		/// message, taking NewestIndex each time. A call that fails with error text stores it and
		/// returns false; a "WXERROR:" prefix is replaced by the localized "Error: " by dropping 9
		/// characters, so "WXERROR: busy" becomes "Error: busy". A failure with empty error text
		/// carries on, and that index keeps its previous value.
		/// </summary>
		private bool FetchDataIndexes()
		{
			NonVolatileIntervalIndexesMsg nonVolatileIntervalIndexesMsg = new NonVolatileIntervalIndexesMsg();
			nonVolatileIntervalIndexesMsg.Timestamp = SetupBeginTimestamp();
			_lastMessageError = "";
			if (nonVolatileIntervalIndexesMsg.Communicate())
			{
				_beginIndex = nonVolatileIntervalIndexesMsg.NewestIndex;
			}
			else if (nonVolatileIntervalIndexesMsg.LastErrorString != "")
			{
				_lastMessageError = nonVolatileIntervalIndexesMsg.LastErrorString;
				if (_lastMessageError.StartsWith("WXERROR:"))
				{
					_lastMessageError = SSMHDStrings.STR("Error") + ": " + _lastMessageError.Substring(9);
				}
				return false;
			}
			nonVolatileIntervalIndexesMsg.Timestamp = SetupEndTimestamp();
			_lastMessageError = "";
			if (nonVolatileIntervalIndexesMsg.Communicate())
			{
				_endIndex = nonVolatileIntervalIndexesMsg.NewestIndex;
			}
			else if (nonVolatileIntervalIndexesMsg.LastErrorString != "")
			{
				_lastMessageError = nonVolatileIntervalIndexesMsg.LastErrorString;
				if (_lastMessageError.StartsWith("WXERROR:"))
				{
					_lastMessageError = SSMHDStrings.STR("Error") + ": " + _lastMessageError.Substring(9);
				}
				return false;
			}
			return true;
		}

		/// <summary>
		/// Passes the check box label's mouse events to the form's label collection.
		/// </summary>
		private void LabelMouseDown(MouseEventArgs e, int uID)
		{
			_labels.LabelMouseDown(e, uID);
		}

		private void LabelMouseUp(MouseEventArgs e, int uID)
		{
			_labels.LabelMouseUp(e, uID);
		}

		private void CloseBtnClick(object sender, EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Swallows characters that Windows forbids in file names, since the name becomes part of
		/// the CSV path.
		/// </summary>
		private void DownloadNameBoxKeyPress(object sender, KeyPressEventArgs e)
		{
			string text = "\\/:*?\"<>|";
			string text2 = "";
			text2 += e.KeyChar.ToString();
			if (text.Contains(text2))
			{
				e.Handled = true;
			}
		}

		/// <summary>
		/// Applies the same forbidden-character test to the value of each released key.
		/// </summary>
		private void DownloadNameBoxKeyUp(object sender, KeyEventArgs e)
		{
			string text = "\\/:*?\"<>|";
			string text2 = "";
			text2 += ((char)e.KeyValue).ToString();
			if (text.Contains(text2))
			{
				e.Handled = true;
			}
		}

		/// <summary>
		/// Checks that begin and end each lie within the stored range, inclusive, using the
		/// editors' two-digit-year rule. A begin later than the end is not rejected, which lets the
		/// newest-first order through. On failure, FailureMessage names the first bound broken,
		/// checked in the order begin too new, begin too old, end too new, end too old.
		/// </summary>
		private bool ValidateDateTimeRange()
		{
			int year = _beginDateBox.FieldValues[_dateIndexArr[0]] + 2000;
			int month = _beginDateBox.FieldValues[_dateIndexArr[1]];
			int day = _beginDateBox.FieldValues[_dateIndexArr[2]];
			DateTime dateTime = new DateTime(year, month, day, _beginTimeBox.FieldValues[0], _beginTimeBox.FieldValues[1], _beginTimeBox.FieldValues[2]);
			year = _endDateBox.FieldValues[_dateIndexArr[0]] + 2000;
			month = _endDateBox.FieldValues[_dateIndexArr[1]];
			day = _endDateBox.FieldValues[_dateIndexArr[2]];
			DateTime dateTime2 = new DateTime(year, month, day, _endTimeBox.FieldValues[0], _endTimeBox.FieldValues[1], _endTimeBox.FieldValues[2]);
			if (dateTime > NewestDateTime)
			{
				FailureMessage = SSMHDStrings.STR("The begin date & time selected is more recent than the most recent data stored on the sensor");
				return false;
			}
			if (dateTime < OldestDateTime)
			{
				FailureMessage = SSMHDStrings.STR("The begin date & time selected is older than the oldest data stored on the sensor");
				return false;
			}
			if (dateTime2 > NewestDateTime)
			{
				FailureMessage = SSMHDStrings.STR("The end date & time selected is more recent than the most recent data stored on the sensor");
				return false;
			}
			if (dateTime2 < OldestDateTime)
			{
				FailureMessage = SSMHDStrings.STR("The end date & time selected is older than the oldest data stored on the sensor");
				return false;
			}
			return true;
		}

		/// <summary>
		/// Writes the picked date into the target editor in display order, unpadded, separated by
		/// "/" and with a two-digit year. With _dateIndexArr {2, 0, 1}, 5 March 2024 gives
		/// "3/5/24".
		/// </summary>
		private void CalendarDateClicked(object sender, int year, int month, int day)
		{
			string text = "";
			for (int i = 0; i < 3; i++)
			{
				for (int j = 0; j < 3; j++)
				{
					// For field position i, j finds which part (0 year, 1 month, 2 day) belongs
					// there.
					if (_dateIndexArr[j] == i && j == 0)
					{
						text += (year - 2000).ToString();
						if (i < 2)
						{
							text += "/";
						}
					}
					if (_dateIndexArr[j] == i && j == 1)
					{
						text += month.ToString();
						if (i < 2)
						{
							text += "/";
						}
					}
					if (_dateIndexArr[j] == i && j == 2)
					{
						text += day.ToString();
						if (i < 2)
						{
							text += "/";
						}
					}
				}
			}
			// A target of -1 drops the picked date.
			switch (_calendarButtonClicked)
			{
			case 0:
				_beginDateBox.InputString = text;
				break;
			case 1:
				_endDateBox.InputString = text;
				break;
			}
		}

		/// <summary>
		/// Builds a one-item menu for the box under the pointer and reports whether one was made.
		/// The item offers the order not in use: over the begin box "Begin with newest data" when
		/// oldest-first, otherwise "Begin with oldest data"; over the end box "End with oldest
		/// data" when oldest-first, otherwise "End with newest data".
		/// </summary>
		private bool SetupContextMenu(Point p)
		{
			string text = SSMHDStrings.STR("Begin with oldest data");
			if (_beginBoxRect.Contains(p))
			{
				if (_beginWithOldest)
				{
					text = SSMHDStrings.STR("Begin with newest data");
				}
				_contextMenu = new ContextMenu();
				_beginMenuItem = new MenuItem();
				_beginMenuItem.Text = text;
				_beginMenuItem.Enabled = true;
				_beginMenuItem.Click += BeginMenuItemClick;
				_contextMenu.MenuItems.Add(_beginMenuItem);
			}
			else if (_endBoxRect.Contains(p))
			{
				text = SSMHDStrings.STR("End with newest data");
				if (_beginWithOldest)
				{
					text = SSMHDStrings.STR("End with oldest data");
				}
				_contextMenu = new ContextMenu();
				_endMenuItem = new MenuItem();
				_endMenuItem.Text = text;
				_endMenuItem.Enabled = true;
				_endMenuItem.Click += EndMenuItemClick;
				_contextMenu.MenuItems.Add(_endMenuItem);
			}
			else
			{
				return false;
			}
			ContextMenu = _contextMenu;
			return true;
		}

		/// <summary>
		/// Flips the order and requeries, so the editors are refilled in the new order. The timer
		/// is paused while the mutex is held and turned back on only if it was running before.
		/// </summary>
		private void BeginMenuItemClick(object sender, EventArgs e)
		{
			_beginWithOldest = !_beginWithOldest;
			Invalidate(_beginBoxRect);
			Invalidate(_endBoxRect);
			bool flag = false;
			_dataThreadMutex.WaitOne();
			if (_timer.Enabled)
			{
				_timer.Enabled = false;
				flag = true;
			}
			QueryOldestAndNewestDataEntries();
			if (flag)
			{
				_timer.Enabled = true;
			}
			_dataThreadMutex.ReleaseMutex();
		}

		/// <summary>
		/// Same action as BeginMenuItemClick, reached from the end box menu.
		/// </summary>
		private void EndMenuItemClick(object sender, EventArgs e)
		{
			_beginWithOldest = !_beginWithOldest;
			Invalidate(_beginBoxRect);
			Invalidate(_endBoxRect);
			_dataThreadMutex.WaitOne();
			bool flag = false;
			if (_timer.Enabled)
			{
				_timer.Enabled = false;
				flag = true;
			}
			QueryOldestAndNewestDataEntries();
			if (flag)
			{
				_timer.Enabled = true;
			}
			_dataThreadMutex.ReleaseMutex();
		}

		/// <summary>
		/// Builds the device timestamp from the begin editors, adding 2000 to the two-digit year;
		/// for "MM/dd/yy", date fields 3, 5, 24 and time fields 14, 7, 9 give 2024-03-05 14:07:09.
		/// </summary>
		private Timestamp SetupBeginTimestamp()
		{
			int year = 2000 + _beginDateBox.FieldValues[_dateIndexArr[0]];
			int month = _beginDateBox.FieldValues[_dateIndexArr[1]];
			int day = _beginDateBox.FieldValues[_dateIndexArr[2]];
			int hour = _beginTimeBox.FieldValues[0];
			int minute = _beginTimeBox.FieldValues[1];
			int second = _beginTimeBox.FieldValues[2];
			return new Timestamp(year, month, day, hour, minute, second, 0);
		}

		/// <summary>
		/// Same conversion as SetupBeginTimestamp, applied to the end editors.
		/// </summary>
		private Timestamp SetupEndTimestamp()
		{
			int year = 2000 + _endDateBox.FieldValues[_dateIndexArr[0]];
			int month = _endDateBox.FieldValues[_dateIndexArr[1]];
			int day = _endDateBox.FieldValues[_dateIndexArr[2]];
			int hour = _endTimeBox.FieldValues[0];
			int minute = _endTimeBox.FieldValues[1];
			int second = _endTimeBox.FieldValues[2];
			return new Timestamp(year, month, day, hour, minute, second, 0);
		}

		/// <summary>
		/// Restarts range refreshes when the download popup signals without CancelClose set.
		/// </summary>
		private void DownloadPopupEventNotice(object sender, BaseDlgBox.DlgBoxResult result)
		{
			if (!((BaseDlgBox)sender).CancelClose)
			{
				_timer.Enabled = true;
			}
		}
	}
}
