/*
 * Shows a small dialog with the connection's status, device ID, speed and connected time, plus a
 * failure count, a failure rate and a View Error Log link once the protocol driver reports errors.
 * The constructor seeds the displayed values from the shared CommJob._connectionInfo record and
 * picks a short or long height from the driver's error count. An 800 ms timer then calls
 * RefreshStatusDlg, which recomputes each value, writes most of them back into that shared record
 * and invalidates only the label whose text changed. OnPaintBackground draws every label into the
 * base class bitmap. The button raises ButtonClick with the status and closes the dialog, and the
 * log link writes HDerrors.log and opens it.
 */
using System;
using System.Text;
using System.Drawing;
using System.Windows.Forms;

using LorvoRa;
using Time = LorvoRa.Time;

using WxCommunication;
using HDProtocol;

namespace SSMHDCommunication
{
	public class CommStatusDlg : BaseDlgBox
	{
		// Type Declarations
		public delegate void CommStatusDlgEvent(Object sender, CommStatus status);

		// Events
		public event CommStatusDlgEvent ButtonClick;

		// Member Variables
		private System.Drawing.Font _font;
		/// <summary>
		/// _deviceIdStr, _speedStr and _durationStr hold the values last shown, so RefreshStatusDlg
		/// can compare them with freshly computed ones and repaint only what differs.
		/// </summary>
		private string _deviceIdStr;
		private string _speedStr;
		private string _durationStr;
		/// <summary>
		/// Set when a left press lands on the View Error Log label. OnMouseUp opens the log only if
		/// this is set and the release is also inside the label, and then clears it.
		/// </summary>
		private bool _viewLogDwn = false;

		private CALDAVIOBaseButton _disconnectBtn;
        /// <summary>
        /// Created by DisplayErrorLog only when the full framework on Windows NT is not in use.
        /// Each call builds a new viewer and replaces this reference.
        /// </summary>
        private LorvoRa.FileViewerForm _fileViewerForm;


		private CALDAVIOBaseLabel _statusLbl;
		private CALDAVIOBaseLabel _statusStrLbl;
		private CALDAVIOBaseLabel _deviceLbl;
		private CALDAVIOBaseLabel _deviceStrLbl;
		private CALDAVIOBaseLabel _speedLbl;
		private CALDAVIOBaseLabel _speedStrLbl;
		private CALDAVIOBaseLabel _durationLbl;
		private CALDAVIOBaseLabel _durationStrLbl;
		private CALDAVIOBaseLabel _failuresLbl;
		private CALDAVIOBaseLabel _countLbl;
		private CALDAVIOBaseLabel _rateLbl;
		private CALDAVIOBaseLabel _viewLogLbl;

		private System.Windows.Forms.Timer _timer;

		/// <summary>
		/// The short height (126 before scaling) ends above the failure rows, which start at y=123,
		/// and above the log link at y=168. The long height (194) takes them all in.
		/// </summary>
		private int _shortHeight;
		private int _longHeight;

		// Dll imports
		[System.Runtime.InteropServices.DllImport("msvcrt.dll",EntryPoint="_spawnl")]
		static extern int SpawnApp(int mode, string cmdname, string app,string arg1,string none);

		/// <summary>
		/// DisplayErrorLog passes a 256-character buffer, which this fills with the Windows
		/// directory path.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("kernel32.dll",SetLastError=true)]
		static extern int GetWindowsDirectory(System.Text.StringBuilder sb,int maxSize);


		#region Constructors and Overridden Methods
        /// <summary>
        /// Reads the shared connection record once to seed the shown strings. After that, only
        /// RefreshStatusDlg changes them.
        /// </summary>
        public CommStatusDlg(Form parent)
		{
			this.Title = SSMHDLanguage.SSMHDStrings.STR("Connection Info");
			this.ShowTitleBar = true;

			// Check if we need to reset our failures
			// You don't reset them when they happen because you may need to view the
			// log, where they are stored.
			CommJob._connectionInfo._failRate = 0.0f;
			// Because these start at zero, the first RefreshStatusDlg sees a difference whenever
			// the driver already has errors, so the Count and Rate labels are repainted from fresh
			// driver values.
			CommJob._connectionInfo._failCnt = 0;

			_deviceIdStr = CommJob._connectionInfo._deviceId;
			_speedStr = CommJob._connectionInfo._speed;
			// CalculateDuration gives 00:00:00 when no connect timestamp is recorded.
			_durationStr = this.CalculateDuration();

			_font = new Font("Tahoma", 8.0f, FontStyle.Bold);

            // Create dialog box
            this.Width = BaseGlobals.MultiAdjust(184,true,true);
            _shortHeight = BaseGlobals.MultiAdjust(126,true,true);
            _longHeight = BaseGlobals.MultiAdjust(194,true,true);

			// For example, with 3 driver errors the dialog opens at the long height, so the Count
			// and Rate rows are visible before the first timer tick.
			if( HDProtocol.HDDriver.Errors.ErrorCount > 0)
				this.Height = _longHeight;
			else
				this.Height = _shortHeight;

			// Dragging is turned off until we figure out
			// how to close the dialog box when the main
			// window is closed
			this.DragAbility = BaseDlgBox.DragState.NONE;
            _viewLogDwn = false;
            _fileViewerForm = null;


            // Create the labels
            _statusLbl = new CALDAVIOBaseLabel(new Rectangle(5,23,72,14), false);
			// Caption labels sit at x=5 with width 72 and are left-aligned. Value labels sit at
			// x=80 with width 80 and are right-aligned. Rows are 15 pixels apart starting at y=23.
			_statusLbl.TextFont = _font;
			_statusLbl.TextColor = Color.Black;
			_statusLbl.Text = SSMHDLanguage.SSMHDStrings.STR("Status:  ");
			_statusLbl.TextAlign = CALDAVIOBaseLabel.Alignment.MIDLEFT;
			this.AddLabel(_statusLbl);
			
			_statusStrLbl = new CALDAVIOBaseLabel(new Rectangle(80,23,80,14), false);
			_statusStrLbl.TextFont = _font;
			_statusStrLbl.TextColor = Color.Black;
			// OnPaintBackground assigns this text again on every paint, so it tracks the shared
			// status.
			_statusStrLbl.Text = StatusString;
			_statusStrLbl.TextAlign = CALDAVIOBaseLabel.Alignment.TOPRIGHT;
			this.AddLabel(_statusStrLbl);

			_deviceLbl = new CALDAVIOBaseLabel(new Rectangle(5,38,72,14), false);
			_deviceLbl.TextFont = _font;
			_deviceLbl.TextColor = Color.Black;
			_deviceLbl.Text = SSMHDLanguage.SSMHDStrings.STR("Device:  ");
			_deviceLbl.TextAlign = CALDAVIOBaseLabel.Alignment.MIDLEFT;
			this.AddLabel(_deviceLbl);
			
			_deviceStrLbl = new CALDAVIOBaseLabel(new Rectangle(80,38,80,14), false);
			_deviceStrLbl.TextFont = _font;
			_deviceStrLbl.TextColor = Color.Black;
			_deviceStrLbl.Text = _deviceIdStr;
			_deviceStrLbl.TextAlign = CALDAVIOBaseLabel.Alignment.TOPRIGHT;
			this.AddLabel(_deviceStrLbl);

			_speedLbl = new CALDAVIOBaseLabel(new Rectangle(5,53,72,14), false);
			_speedLbl.TextFont = _font;
			_speedLbl.TextColor = Color.Black;
			_speedLbl.Text = SSMHDLanguage.SSMHDStrings.STR("Speed") + ":";
			_speedLbl.TextAlign = CALDAVIOBaseLabel.Alignment.MIDLEFT;
			this.AddLabel(_speedLbl);
			
			_speedStrLbl = new CALDAVIOBaseLabel(new Rectangle(80,53,80,14), false);
			_speedStrLbl.TextFont = _font;
			_speedStrLbl.TextColor = Color.Black;
			_speedStrLbl.Text = _speedStr;
			_speedStrLbl.TextAlign = CALDAVIOBaseLabel.Alignment.TOPRIGHT;
			this.AddLabel(_speedStrLbl);

			_durationLbl = new CALDAVIOBaseLabel(new Rectangle(5,68,72,14), false);
			_durationLbl.TextFont = _font;
			_durationLbl.TextColor = Color.Black;
			_durationLbl.Text = SSMHDLanguage.SSMHDStrings.STR("Duration:  ");
			_durationLbl.TextAlign = CALDAVIOBaseLabel.Alignment.MIDLEFT;
			this.AddLabel(_durationLbl);
			
			_durationStrLbl = new CALDAVIOBaseLabel(new Rectangle(80,68,80,14), false);
			_durationStrLbl.TextFont = _font;
			_durationStrLbl.TextColor = Color.Black;
			_durationStrLbl.Text = _durationStr;
			_durationStrLbl.TextAlign = CALDAVIOBaseLabel.Alignment.TOPRIGHT;
			this.AddLabel(_durationStrLbl);

			_failuresLbl = new CALDAVIOBaseLabel(new Rectangle(23,123,150,14), false);
			_failuresLbl.TextFont = _font;
			_failuresLbl.TextColor = Color.Black;
			_failuresLbl.Text = SSMHDLanguage.SSMHDStrings.STR("Failures:  ");
			_failuresLbl.TextAlign = CALDAVIOBaseLabel.Alignment.TOPRIGHT;
			this.AddLabel(_failuresLbl);

			// OnPaintBackground appends the numbers to the Count and Rate captions, replacing the
			// text set here on the first paint.
			_countLbl = new CALDAVIOBaseLabel(new Rectangle(51,138,125,14), false);
			_countLbl.TextFont = _font;
			_countLbl.TextColor = Color.Black;
			_countLbl.Text = SSMHDLanguage.SSMHDStrings.STR("Count:  ");
			_countLbl.TextAlign = CALDAVIOBaseLabel.Alignment.TOPRIGHT;
			this.AddLabel(_countLbl);

			_rateLbl = new CALDAVIOBaseLabel(new Rectangle(51,153,125,14), false);
			_rateLbl.TextFont = _font;
			_rateLbl.TextColor = Color.Black;
			_rateLbl.Text = SSMHDLanguage.SSMHDStrings.STR("Rate:  ");
			_rateLbl.TextAlign = CALDAVIOBaseLabel.Alignment.TOPRIGHT;
			this.AddLabel(_rateLbl);

			Font errorLogFont = new Font("Tahoma", 8.0f, FontStyle.Bold | FontStyle.Underline);
			// Underlined to read as a link. OnMouseDown and OnMouseUp use its drawn rectangle as
			// the click target.
			_viewLogLbl = new CALDAVIOBaseLabel(new Rectangle(10,168,166,14), false);
			_viewLogLbl.TextFont = errorLogFont;
			_viewLogLbl.TextColor = Color.Black;
			_viewLogLbl.Text = SSMHDLanguage.SSMHDStrings.STR("View Error Log ");
			_viewLogLbl.TextAlign = CALDAVIOBaseLabel.Alignment.MIDDLECENTER;
			this.AddLabel(_viewLogLbl);

			_disconnectBtn = new CALDAVIOBaseButton();
            _disconnectBtn.MaxWidth = BaseGlobals.MultiAdjust(170, true, true);
			_disconnectBtn.GrowDirection = CALDAVIOBaseButton.Grow.LEFT;
			_disconnectBtn.BackColor = System.Drawing.Color.LightGray;
            _disconnectBtn.Font = BaseGlobals.MultiAdjust("Tahoma", 8, FontStyle.Bold, true, true); ;
            _disconnectBtn.Bounds = BaseGlobals.MultiAdjust(29, 91, 126, 22, true, true, false);
			// The caption follows the status: Cancel while connecting, and CONNECT when
			// disconnected.
			_disconnectBtn.Text = this.ButtonString;

			// The button is disabled until we figure out how
			// to cancel communication
			if(CommJob._connectionInfo._status == CommStatus.canceling)
				_disconnectBtn.Enabled = false;

			_disconnectBtn.Click += new System.EventHandler(this.DisconnectBtnClick);
			this.Controls.Add(_disconnectBtn);

			this.BringToFront();

			_timer = new System.Windows.Forms.Timer();
			// The dialog refreshes about every 0.8 s while it is open. KillTimer stops the timer
			// on dispose, and every close (its buttons, its title bar X) stops it too, so that no
			// tick reaches a dialog without a parent.
			_timer.Interval = 800;
			_timer.Tick += new System.EventHandler(this.TimerTick);
			_timer.Enabled = true;

			this.Disposed += new System.EventHandler(this.KillTimer);
			this.DlgBoxEventNotice += delegate { _timer.Enabled = false; };
		}
		#endregion

		#region Private Methods
        
		/// <summary>
		/// An unknown status falls back to the same text as disconnected.
		/// </summary>
		public string StatusString
		{
			get
			{
				switch(CommJob._connectionInfo._status)
				{
					case CommStatus.connected:
						return SSMHDLanguage.SSMHDStrings.STR("connected");
					
					case CommStatus.connecting:
						return SSMHDLanguage.SSMHDStrings.STR("connecting");
					
					case CommStatus.disconnected:
						return SSMHDLanguage.SSMHDStrings.STR("disconnected");
					
					case CommStatus.noresponse:
						return SSMHDLanguage.SSMHDStrings.STR("no response");

                    case CommStatus.canceling:
                        return SSMHDLanguage.SSMHDStrings.STR("Cancelling");

                    default:
                        return SSMHDLanguage.SSMHDStrings.STR("disconnected");
				}
			}
		}

		/// <summary>
		/// Connecting and canceling both show Cancel, and noresponse and unknown values show
		/// DISCONNECT, so the caption alone cannot tell those states apart. DisconnectBtnClick
		/// reads the status itself.
		/// </summary>
		public string ButtonString
		{
			get
			{
				switch(CommJob._connectionInfo._status)
				{
					case CommStatus.connected:
						return SSMHDLanguage.SSMHDStrings.STR("DISCONNECT");
					
					case CommStatus.connecting:
						return SSMHDLanguage.SSMHDStrings.STR("Cancel");
					
					case CommStatus.disconnected:
						return SSMHDLanguage.SSMHDStrings.STR("CONNECT");
					
					case CommStatus.noresponse:
						return SSMHDLanguage.SSMHDStrings.STR("DISCONNECT");

					case CommStatus.canceling:
						return SSMHDLanguage.SSMHDStrings.STR("Cancel");

					default:
						return SSMHDLanguage.SSMHDStrings.STR("DISCONNECT");
				}
			}
		}

		/// <summary>
		/// Renders into the base class's _bitmap rather than e.Graphics, reusing e.ClipRectangle.
		/// Value labels take their text from the stored strings and shared counters here, so a
		/// repaint after an Invalidate in RefreshStatusDlg shows the new values. The Graphics is
		/// created per paint and disposed at the end.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			Graphics gfx = Graphics.FromImage(_bitmap);
			base.OnPaintBackground(new PaintEventArgs(gfx, e.ClipRectangle));

			_statusLbl.OnDraw(gfx, false);

			_statusStrLbl.Text = StatusString;
			_statusStrLbl.OnDraw(gfx, false);

			_deviceLbl.OnDraw(gfx, false);

			_deviceStrLbl.Text = _deviceIdStr;
			_deviceStrLbl.OnDraw(gfx, false);

			_speedLbl.OnDraw(gfx, false);

			_speedStrLbl.Text = _speedStr;
			_speedStrLbl.OnDraw(gfx, false);

			_durationLbl.OnDraw(gfx, false);

			_durationStrLbl.Text = _durationStr;
			_durationStrLbl.OnDraw(gfx, false);

			_failuresLbl.OnDraw(gfx, false);

			// Shows the failure count that RefreshStatusDlg last copied from the driver.
			_countLbl.Text = SSMHDLanguage.SSMHDStrings.STR("Count:  ") + CommJob._connectionInfo._failCnt.ToString();
			_countLbl.OnDraw(gfx, false);

			// Format P renders the fraction as a percentage: 0.025 shows as 2.50 with a percent
			// sign placed by the current culture.
			_rateLbl.Text = SSMHDLanguage.SSMHDStrings.STR("Rate:  ") + CommJob._connectionInfo._failRate.ToString("P");
			_rateLbl.OnDraw(gfx, false);

			_viewLogLbl.OnDraw(gfx, false);

			gfx.Dispose();
		}

		/// <summary>
		/// Subtracts the recorded connect timestamp's Ticks from those of a new Timestamp. Only the
		/// Hours, Minutes and Seconds parts are formatted, so whole days drop out: 1 day 2 h 3 min
		/// 4 s shows as 02:03:04.
		/// </summary>
		private string CalculateDuration()
		{
			TimeSpan ts = new TimeSpan(0);

			if(CommJob._connectionInfo._connectedTimestamp != null)
			{
				Time.Timestamp startTime;
				Time.Timestamp curTime;
			
				startTime = CommJob._connectionInfo._connectedTimestamp;
				curTime = new Time.Timestamp();

				ts = new TimeSpan(curTime.Ticks - startTime.Ticks);
			}

            return String.Format("{0:00}:{1:00}:{2:00}", ts.Hours, ts.Minutes, ts.Seconds);
		}

		/// <summary>
		/// Runs on every timer tick. It recomputes each displayed value and compares it with what
		/// is shown. A changed value is stored into the shared record, only that label's rectangle
		/// is invalidated, and if anything changed, Update repaints at once.
		/// </summary>
		public void RefreshStatusDlg()
		{
			bool update = false;


			// Check to see if we need to resize
			int errors = HDProtocol.HDDriver.Errors.ErrorCount;
			// Errors as a share of all messages: 3 errors in 120 messages gives 0.025.
			float errorRate = (float)errors / (float)HDProtocol.HDDriver.Errors.TotalMessages;

			if(HDProtocol.HDDriver.Errors.ErrorCount > 0)
			{
				// When the first error arrives, the height goes from short to long and the parent
				// follows. The whole dialog is then invalidated so the newly exposed failure rows
				// get drawn.
				if(this.Height != _longHeight)
				{
					this.Height = _longHeight;
					this.Parent.Height = this.Height;
					this.Invalidate(); // Need to draw the border in the entire dialog
				}
			}
			else
			{
				if(this.Height != _shortHeight)
				{
					this.Height = _shortHeight;
					this.Parent.Height = this.Height;
					this.Invalidate(); // Need to draw the border in the entire dialog
				}
			}

			// Check for update on county label
			if(errors != CommJob._connectionInfo._failCnt)
			{
				CommJob._connectionInfo._failCnt = errors;
				// The label's text rectangle is passed through MultiAdjust, like the dialog's own
				// sizes, so just that strip is repainted.
				this.Invalidate(_countLbl.TextRect.MultiAdjust(true,true,false));
				update = true;
			}

			// Check for update on rate label
			if(errorRate != CommJob._connectionInfo._failRate)
			{
				CommJob._connectionInfo._failRate = errorRate;
				this.Invalidate(_rateLbl.TextRect.MultiAdjust(true,true,false));
				update = true;
			}
			
			// Update the device field
			string idString = "";

			// Check for Virtual
			if (HDProtocol.HDDriver.WxCommSettings._portType == CommType.VIRTUAL)
				_deviceIdStr = CommJob._connectionInfo._deviceId;
			else
			{
				// Calculating this every timer tick might be overkill - sometimes you
				// have to make sure everything in the application stays synchronous -
				// but I'd rather pay the penalty now for having a potentally changing/transient
				// value, than deal with messy bugs or issues with changing formats later.
				idString = HDDriver.DestNet.ToString();
				// Builds NNN/NNNNN from the destination net and ID: net 7 and ID 42 give
				// 007/00042. PadLeft never shortens longer numbers.
				idString = idString.PadLeft(3,'0') + "/";
				string tmpID = HDDriver.DestID.ToString();
				tmpID = tmpID.PadLeft(5,'0');
				idString += tmpID;
                CommJob._connectionInfo._deviceId = idString;
			}

			// For a virtual port, _deviceIdStr was just set from the record, so this branch only
			// triggers when the rebuilt non-virtual ID differs from the one shown.
			if(_deviceIdStr != CommJob._connectionInfo._deviceId)
			{
				_deviceIdStr = CommJob._connectionInfo._deviceId;
				this.Invalidate(_deviceStrLbl.TextRect.MultiAdjust(true,true,false));
				update = true;
			}

			// Update the speed field
			if( HDDriver.WxCommSettings._portType == CommType.NETWORK)
			{
				// idString is reused here to hold the speed text.
				idString = SSMHDLanguage.SSMHDStrings.STR("network");
			}
			else if (HDDriver.WxCommSettings._portType == CommType.VIRTUAL)
			{
				idString = SSMHDLanguage.SSMHDStrings.STR("virtual");
			}
			else
			{
				WxCommPort.WxCommSettingsStruct tmpSettings = HDDriver.WxCommSettings;

				// A serial port shows the baud as an integer followed by the translated unit, for
				// example 9600 and then bps.
				idString = ((int) tmpSettings._portBaud).ToString();
				// The baud value is the plain rate, so the translated unit appears only once.
				idString = idString.Replace("bps","");
				idString = idString + " " + SSMHDLanguage.SSMHDStrings.STR("bps");
			}
			
			// Written on every tick even when unchanged. The shown string is replaced only when it
			// differs.
			CommJob._connectionInfo._speed = idString;

			if(_speedStr != CommJob._connectionInfo._speed)
			{
				_speedStr = CommJob._connectionInfo._speed;
				this.Invalidate(_speedStrLbl.TextRect.MultiAdjust(true,true,false));
				update = true;
			}

			// Update the status
			if(_statusStrLbl.Text != this.StatusString)
			{
				this.Invalidate(_statusStrLbl.TextRect.MultiAdjust(true,true,false));
				update = true;
			}

			// Update button status
			if(_disconnectBtn.Text != this.ButtonString)
			{
				_disconnectBtn.Text = this.ButtonString;
				_disconnectBtn.Invalidate();
			}

			// Turn the button off if we're canceling, as we can't figure out
			// how to cancel communication
			if(CommJob._connectionInfo._status == CommStatus.canceling)
			{
				// Enabled is toggled only on a real change, so the button is not invalidated on
				// every tick.
				if(_disconnectBtn.Enabled == true)
				{
					_disconnectBtn.Enabled = false;
					_disconnectBtn.Invalidate();
				}
			}
			else if(_disconnectBtn.Enabled == false)
			{
				_disconnectBtn.Enabled = true;
				_disconnectBtn.Invalidate();
			}

			// Duration advances only while connected. In other states the last shown value stays.
			if(CommJob._connectionInfo._status == CommStatus.connected)
			{
		
				// Update the duration
				if(_durationStr != CalculateDuration())
				{
					// Calculate the minimal rect
					string prev = _durationStr;
					_durationStr = this.CalculateDuration();

					// Compares the old and new strings character by character, and each differing
					// position invalidates the duration label's rectangle. For example, 00:01:09
					// to 00:01:10 differs at two positions.
					for(int j=0; j<prev.Length && j<_durationStr.Length; j++)
					{
						if(prev[j] != _durationStr[j])
						{
							this.Invalidate(_durationStrLbl.TextRect.MultiAdjust(true,true,false));
						}
					}

					update = true;
				}
			}

			
			// Update paints the invalidated areas immediately instead of waiting for the message
			// queue.
			if(update == true)
				this.Update();
		}

		/// <summary>
		/// Hit-tests against the label's draw rectangle, measured with a temporary Graphics. A left
		/// press inside turns the link red and arms _viewLogDwn.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown (e);

			Point mousePoint = new Point(e.X, e.Y);

			Graphics gfx = this.CreateGraphics();

			// Check to see if the user clicked View Error Log
			Rectangle viewLogRect;
			viewLogRect = _viewLogLbl.GetDrawRect(gfx, false);
			gfx.Dispose();

			if (e.Button == MouseButtons.Left && viewLogRect.Contains(mousePoint))
			{
				_viewLogDwn = true;
				_viewLogLbl.TextColor = Color.Red;
				this.Invalidate(viewLogRect);
			}
		}


		/// <summary>
		/// Always restores black and clears _viewLogDwn. The log opens only when both the press and
		/// the release were left-button clicks inside the label.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp (e);

			if (_viewLogDwn)
			{
				Point mousePoint = new Point(e.X, e.Y);

				Graphics gfx = this.CreateGraphics();

				Rectangle viewLogRect;
				viewLogRect = _viewLogLbl.GetDrawRect(gfx, false);
				gfx.Dispose();
			
				_viewLogLbl.TextColor = Color.Black;
				this.Invalidate(viewLogRect);

				if (e.Button == MouseButtons.Left && viewLogRect.Contains(mousePoint))
				{
                    // The file is rewritten before each display, so it holds the driver's current
                    // entries.
                    this.BuildErrorLog();
                    this.DisplayErrorLog();
				}
			}
			_viewLogDwn = false;
		}

        /// <summary>
        /// Overwrites HDerrors.log in the current directory with a header, then the router error
        /// log entries from index NumEntries-1 down to 0, so the highest index comes first. With no
        /// entries, only the header is written.
        /// </summary>
        public void BuildErrorLog()
        {
            // Open up a file
            System.IO.StreamWriter sw = new System.IO.StreamWriter("HDerrors.log", false);
            sw.WriteLine();
            sw.WriteLine("--------------------------------------------------------------------------------------------------------------");
            sw.WriteLine("   " + SSMHDLanguage.SSMHDStrings.STR("YYYY-MM-DD HH:MM:SS:MMM") + "   /   " + SSMHDLanguage.SSMHDStrings.STR("Code") + "  /   " + SSMHDLanguage.SSMHDStrings.STR("ID") + "    /     " + SSMHDLanguage.SSMHDStrings.STR("Explanation"));
            sw.WriteLine("--------------------------------------------------------------------------------------------------------------");

            for (int i = HDDriver.RouterErrorLog.NumEntries - 1; i >= 0; i--)
            {
                string str = HDDriver.RouterErrorLog.GetEntry(i);
                sw.WriteLine(str);
            }

            sw.Close();
        }

        /// <summary>
        /// Only when a handler is attached does a connecting status become canceling before the
        /// event fires, so the handler receives canceling. The dialog closes whether or not anyone
        /// listens.
        /// </summary>
        public void DisconnectBtnClick(Object sender, EventArgs e)
		{
			Cursor.Current = Cursors.WaitCursor;
			
			if(this.ButtonClick != null)
			{
				if(CommJob._connectionInfo._status == CommStatus.connecting)
					CommJob._connectionInfo._status = CommStatus.canceling;

				this.ButtonClick(this, CommJob._connectionInfo._status);
			}

			_timer.Enabled = false;

			this.Close();

			Cursor.Current = Cursors.Default;
		}


        public void DisplayErrorLog()
        {
            // On the full framework under Windows, Notepad is started from the Windows directory through _spawnl
            // with mode 1. Otherwise the built-in file viewer shows the same relative file.
            if (BaseGlobals.FullFramework && Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                // Notepad gets the relative file name and inherits this process's current
                // directory, so it opens the same file that BuildErrorLog wrote.
                StringBuilder sb = new StringBuilder(256);
                GetWindowsDirectory(sb, 256);
                SpawnApp(1, sb.ToString() + "\\Notepad.exe", "Notepad.exe", "HDerrors.log", null);
            }
            else
            {
                Form form = null;

                // A null owner form is passed by ref. Show is non-modal, so this method returns
                // while the viewer stays open.
                _fileViewerForm = new FileViewerForm(ref form, new Point(0, 0), false, false, false, "HDerrors.log");

                _fileViewerForm.Text = SSMHDLanguage.SSMHDStrings.STR("Communication Error Log");
                _fileViewerForm.Show();
                _fileViewerForm.BringToFront();
            }
        }

        /// <summary>
        /// Guarded against null because it runs from the Disposed event.
        /// </summary>
        private void KillTimer(Object sender, EventArgs e)
		{
			if(_timer != null)
				_timer.Enabled = false;
		}

		/// <summary>
		/// A Windows Forms timer ticks on the UI thread, so RefreshStatusDlg can touch controls
		/// directly.
		/// </summary>
		private void TimerTick(Object sender, EventArgs e)
		{
			this.RefreshStatusDlg();
		}
		#endregion

    }
}
