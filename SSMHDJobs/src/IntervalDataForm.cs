/*
 * Shows one row per lane for the sensor's latest interval and keeps it current. The constructor
 * reads lane names once and the interval data once; if that first read fails it shows an error,
 * sets LoadFailure and creates no timer, so the owner must check LoadFailure and dispose the form.
 * Otherwise a timer re-reads every REFRESH_MS. Each read refills _rows and the date label, and
 * painting draws them into _bitmap, which OnPaintBackground creates and OnPaint then copies to the
 * screen.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;
using HDProtocol;
using LorvoRa;
using SSMHDLanguage;

namespace SSMHDJobs
{
	/// <summary>
	/// Shows the sensor's latest completed interval per lane (volume, speed, occupancy, 85% speed,
	/// headway and gap), read lane by lane with IntervalDataMsg and refreshed every few seconds.
	/// </summary>
	public sealed class IntervalDataForm : BaseGroupForm
	{
		#region Member Variables

		/// <summary>
		/// Refresh period in ms; the timer restarts after each read, so five seconds pass between
		/// the end of one read and the start of the next.
		/// </summary>
		private const int              REFRESH_MS = 5000;
		/// <summary>
		/// X positions of the seven columns, in the order of the header strings and of each row's
		/// cells; both index into it, so it needs one entry per column.
		/// </summary>
		private static readonly int[]  COLUMNS_X  = { 12, 50, 72, 102, 136, 164, 198 };
		private readonly Timer         _timer;
		private readonly CALDAVIOBaseButton _closeBtn;
		private readonly CALDAVIOBaseLabel  _intervalLbl;
		/// <summary>
		/// Holds the label text from the last lane 0 reply; the label only takes it once every lane
		/// was read.
		/// </summary>
		private          string        _intervalString = "";
		/// <summary>
		/// Stays empty if the lane list read fails, so every lane then gets the "Lane n" name.
		/// </summary>
		private          string[]      _laneNames      = new string[0];
		/// <summary>
		/// One seven-string entry per lane, replaced as a whole only after a complete read.
		/// </summary>
		private readonly List<string[]> _rows          = new List<string[]>();
		public           PortalsPanel  Portals;

		#endregion

		#region Constructors

		public IntervalDataForm(ref Form parent, Point pos, bool startIcon, bool taskbar, bool sip) :
			base(ref parent, pos, startIcon, taskbar, sip)
		{
			ShowTitleBar = true;
			UseBackgroundImageInBoxes = true;
			BorderColor = Color.FromArgb(0x55, 0x55, 0x55);

			Text = SSMHDStrings.STR("Interval Data");

			Assembly myAssembly = Assembly.GetExecutingAssembly();
			Icon = new Icon(myAssembly.GetManifestResourceStream(@"SSMHDJobs.DataJob.Graphics.intervalData.ico"));
			_iconCE = new Icon(myAssembly.GetManifestResourceStream(@"SSMHDJobs.DataJob.Graphics.intervalDataT.ico"),
				BaseGlobals.MultiAdjust(16, true, true), BaseGlobals.MultiAdjust(16, true, true));

			GroupBoxes = new[] { new Rectangle(9, 8, 215, 260) };

			_intervalLbl = new CALDAVIOBaseLabel(new Rectangle(14, 14, 205, 14))
			{
				TextFont = new Font("Tahoma", 8.0f, FontStyle.Bold),
				TextColor = Color.White,
				Text = "",
				TextAlign = CALDAVIOBaseLabel.Alignment.MiddleLeft
			};
			AddLabel(_intervalLbl);

			_closeBtn = new CALDAVIOBaseButton();
			_closeBtn.MaxWidth = BaseGlobals.MultiAdjust(200, true, true);
			_closeBtn.GrowDirection = CALDAVIOBaseButton.Grow.LeftRight;
			_closeBtn.Text = SSMHDStrings.STR("Close");
			_closeBtn.Font = BaseGlobals.MultiAdjust(new Font("Tahoma", 8.0f, FontStyle.Bold), true, true);
			_closeBtn.Bounds = BaseGlobals.MultiAdjust(new Rectangle(3, 276, 54, 17), true, true, true);
			_closeBtn.BackColor = Color.LightGray;
			_closeBtn.Click += CloseBtnClick;
			Controls.Add(_closeBtn);

			Portals = new PortalsPanel(new Rectangle(81, 299, 79, 13));
			Portals.AddPortal("Portal3", new Point(2, 2), false);
			Portals.AddPortal("Portal10", new Point(18, 2), true);
			Portals.AddPortal("Portal4", new Point(34, 2), false);
			Portals.AddPortal("Portal5", new Point(50, 2), false);
			Portals.AddPortal("Portal6", new Point(66, 2), false);
			Controls.Add(Portals);

			// Lane names are read before the interval rows, which take their names from
			// _laneNames.
			Cursor.Current = Cursors.WaitCursor;
			FetchLaneNames();
			string error;
			bool fetched = FetchIntervalData(out error);
			Cursor.Current = Cursors.Default;
			if (!fetched)
			{
				var rect = new Rectangle(ActualLocation.X, ActualLocation.Y, Width, Height);
				var dlg = new MessageDlg(SSMHDStrings.STR("Failed to retrieve interval data!") + " " + error, 4,
					true, rect, 0, 180, 100) { Text = SSMHDStrings.STR("Query Failed!"), Icon = Icon };
				dlg.ShowDialog();
				LoadFailure = true;
				// Returning here leaves _timer null; Dispose checks for that.
				return;
			}

			_timer = new Timer();
			_timer.Interval = REFRESH_MS;
			_timer.Tick += TimerTick;
			_timer.Enabled = true;
		}

		protected override void Dispose(bool disposing)
		{
			// Stops ticks once the form is going away, so no read or repaint runs against a
			// disposed form.
			if (_timer != null)
				_timer.Enabled = false;
			base.Dispose(disposing);
		}

		public bool LoadFailure { get; set; }

		#endregion

		#region Methods

		private void CloseBtnClick(object sender, EventArgs e)
		{
			Close();
		}

		private void TimerTick(object sender, EventArgs e)
		{
			// Disabling and re-enabling restarts the interval, so the next tick comes REFRESH_MS
			// after this read ends.
			_timer.Enabled = false;
			string error;
			// A failed refresh is not reported; the rows and label from the last good read stay
			// shown.
			FetchIntervalData(out error);
			Invalidate();
			_timer.Enabled = true;
		}

		/// <summary>
		/// Lane names come from the active lane list; lanes it does not name show as "Lane n".
		/// </summary>
		private void FetchLaneNames()
		{
			// Legacy and current sensors take different constructor arguments for the same
			// message.
			var laneMsg = HDDriver.IsLegacy ? new ActiveLaneInformationMsg(HDMsg.AccessType.read) : new ActiveLaneInformationMsg(0, HDMsg.AccessType.read);
			if (laneMsg.Communicate() && laneMsg.Lanes != null)
			{
				_laneNames = new string[laneMsg.Lanes.Length];
				for (int i = 0; i < _laneNames.Length; i++)
					_laneNames[i] = laneMsg.Lanes[i].Description.Trim();
			}
		}

		/// <summary>
		/// Reads lane 0, which also gives the number of lanes, then each further lane. On failure
		/// the rows shown so far are kept and the sensor's error is returned.
		/// </summary>
		private bool FetchIntervalData(out string error)
		{
			error = "";
			var rows = new List<string[]>();
			string speedFormat = "F1";
			// Starts at 1 so lane 0 is always read; its reply sets the real count, e.g.
			// NumberOfLanes 3 reads lanes 0, 1 and 2.
			int lanes = 1;
			for (int lane = 0; lane < lanes; lane++)
			{
				var msg = new IntervalDataMsg(IntervalDataMsg.DataType.volatile_lane);
				msg.LaneOrApproachNum = lane;
				if (!msg.Communicate())
				{
					error = msg.LastErrorString;
					return false;
				}

				if (lane == 0)
				{
					lanes = msg.NumberOfLanes;
					LorvoRa.Time.Timestamp ts = msg.Timestamp;
					_intervalString = ts.RegionalShortDateString() + "  " + ts.RegionalTimeString() + "  (" + msg.IntervalDuration + " s)";
					// With no lanes the loop ends with no rows; the successful return then empties
					// _rows and OnPaint shows "No lanes are configured!".
					if (lanes == 0)
						break;
				}

				// Lane index 2 with no stored or a blank name becomes "Lane 3".
				string name = (lane < _laneNames.Length && _laneNames[lane] != "") ? _laneNames[lane] : SSMHDStrings.STR("Lane") + " " + (lane + 1);
				// Cell order must match the headers in OnPaint; every decimal value gets one
				// decimal place in the current culture.
				rows.Add(new[]
				{
					name,
					msg.Volume.ToString(CultureInfo.CurrentCulture),
					msg.AveSpeed_F.ToString(speedFormat, CultureInfo.CurrentCulture),
					msg.AveOccupancy_F.ToString(speedFormat, CultureInfo.CurrentCulture),
					msg.Speed85p_F.ToString(speedFormat, CultureInfo.CurrentCulture),
					msg.Headway.ToString(speedFormat, CultureInfo.CurrentCulture),
					msg.Gap.ToString(speedFormat, CultureInfo.CurrentCulture)
				});
			}

			// Rows are gathered in a local list so a failure partway leaves the shown rows
			// untouched.
			_rows.Clear();
			_rows.AddRange(rows);
			_intervalLbl.Text = _intervalString;
			return true;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// Everything is drawn into _bitmap, which OnPaintBackground has created, and copied to
			// the screen at the end.
			var graphics = Graphics.FromImage(_bitmap);
			var g = new PaintEventArgs(graphics, e.ClipRectangle);
			base.OnPaint(g);

			var boldFont = new Font("Tahoma", 7.0f, FontStyle.Bold);
			var regularFont = new Font("Tahoma", 7.0f, FontStyle.Regular);
			// Read on every paint, so the speed header follows the current unit setting.
			string units = HDDriver.IsMetric ? "kph" : "mph";
			string[] headers =
			{
				SSMHDStrings.STR("Lane"), SSMHDStrings.STR("Vol"), units, SSMHDStrings.STR("Occ%"),
				"85%", SSMHDStrings.STR("Hdwy"), SSMHDStrings.STR("Gap")
			};

			_intervalLbl.OnDraw(graphics, true);
			for (int c = 0; c < headers.Length; c++)
				BaseGlobals.DrawString(graphics, headers[c], boldFont, CALDAVIOColors._ObdelinGold, COLUMNS_X[c], 36, true);

			// Rows start at y 52, 14 apart, and stop before y 260, so at most 15 rows (0 to 14)
			// are drawn.
			if (_rows.Count == 0)
				BaseGlobals.DrawString(graphics, SSMHDStrings.STR("No lanes are configured!"), regularFont, Color.White, COLUMNS_X[0], 52, true);

			// Rows below the group box are not drawn.
			for (int r = 0; r < _rows.Count && 52 + r * 14 < 260; r++)
				for (int c = 0; c < _rows[r].Length; c++)
					BaseGlobals.DrawString(graphics, _rows[r][c], regularFont, Color.White, COLUMNS_X[c], 52 + r * 14, true);

			// Fonts and the bitmap's Graphics are created per paint and released here before the
			// bitmap is shown.
			boldFont.Dispose();
			regularFont.Dispose();
			graphics.Dispose();
			e.Graphics.DrawImage(_bitmap, 0, 0);
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			// The bitmap is made once, at the form's size at the first background paint.
			if (_bitmap == null)
				_bitmap = new Bitmap(Width, Height);

			var graphics = Graphics.FromImage(_bitmap);
			var g = new PaintEventArgs(graphics, e.ClipRectangle);
			// The base background goes into the bitmap rather than the screen, so OnPaint can draw
			// text over it and show both in one copy.
			base.OnPaintBackground(g);
			graphics.Dispose();
		}

		#endregion
	}
}
