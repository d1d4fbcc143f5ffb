/*
 * Shows and edits how the sensor stores interval data, reports how full that storage is, and lets
 * the user erase it. The constructor builds the controls and calls FetchModeConfig to read the
 * storage mode. If that read fails it sets LoadFailure and returns before the timer exists.
 * Otherwise it reads the data interval, sets the timer period from it, fetches storage figures
 * once, and starts the timer. Each tick either clears stored data (after an eraser confirmation)
 * or refreshes the figures. The switch and checkbox write the mode back through StoreModeConfig,
 * which reuses the payload read by FetchModeConfig. PushPanel and StoragePanel are separate
 * clickable tiles that paint through an off-screen bitmap.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using HDProtocol;
using LorvoRa;
using SSMHDLanguage;

namespace SSMHDJobs
{
	public sealed class DataStorageForm : BaseGroupForm
	{
		#region Member Variables

		/// <summary>
		/// Turns storing on or off; both its on and off events go to StorageStateSwitched, which
		/// reads SwitchState to tell them apart.
		/// </summary>
		private readonly OnOffSwitch                     _onOffSwitch;
		/// <summary>
		/// The stop-when-full choice; it is enabled only while the switch is on.
		/// </summary>
		private readonly CALDAVIOBaseCheckBox                 _fullCheckBox;
		private readonly Bitmap                          _eraserImage;
		/// <summary>
		/// The eraser's hit and draw area in form pixels; its size comes from the loaded bitmap, so
		/// clicks match the drawn image.
		/// </summary>
		private          Rectangle                       _eraserRect;
		/// <summary>
		/// True from a left press inside the eraser until the next mouse up; while true, OnPaint
		/// fills the eraser area with the highlight colour.
		/// </summary>
		private          bool                            _eraserPressed;
		/// <summary>
		/// Text drawn beside the Oldest label; while it contains "00/00/00",
		/// FetchStorageInformation treats the oldest date as unknown and reads it again.
		/// </summary>
		private          string                          _oldestString;
		private          string                          _newestString;
		private          string                          _totalString;
		private          string                          _remainingString;
		private readonly ProgressCtrl                    _progressCtrl;
		private readonly Timer                           _timer;
		/// <summary>
		/// Set once the user confirms erasing; the next TimerTick consumes it and resets it.
		/// </summary>
		private          bool                            _deleteStorage;
		private readonly CALDAVIOBaseButton                   _closeBtn;
		/// <summary>
		/// The last successful mode read; StoreModeConfig starts its write request from this
		/// response's payload and does nothing while the field is null.
		/// </summary>
		private          DataConfigurationMsg            _intervalConfigMsg;
		private readonly CALDAVIOBaseLabel                    _deleteLbl;
		private readonly CALDAVIOBaseLabel                    _onOffLbl;
		private readonly CALDAVIOBaseLabel                    _oldestLbl;
		private readonly CALDAVIOBaseLabel                    _newestLbl;
		private readonly CALDAVIOBaseLabel                    _spaceLbl;
		private readonly CALDAVIOBaseLabel                    _totalLbl;
		private readonly CALDAVIOBaseLabel                    _remainingLbl;
		/// <summary>
		/// Data interval in seconds from the sensor; -1 means unknown and makes
		/// FetchStorageInformation read it again, and it multiplies capacity into recording time.
		/// </summary>
		private          int                             _interval;
		public           PortalsPanel                    Portals;

		#endregion

		#region Constructors

		public DataStorageForm(ref Form parent, Point pos, bool startIcon, bool taskbar, bool sip) :
			base(ref parent, pos, startIcon, taskbar, sip)
		{
			ShowTitleBar = true;
			UseBackgroundImageInBoxes = true;
			BorderColor = Color.FromArgb(0x55, 0x55, 0x55);

			Text = SSMHDStrings.STR("Storage");

			Assembly myAssembly = Assembly.GetExecutingAssembly();
			Icon = new Icon(myAssembly.GetManifestResourceStream(@"SSMHDJobs.DataJob.Graphics.dataStorage.ico"));

			_iconCE = new Icon(myAssembly.GetManifestResourceStream(@"SSMHDJobs.DataJob.Graphics.dataStorageT.ico"),
				BaseGlobals.MultiAdjust(16, true, true), BaseGlobals.MultiAdjust(16, true, true));

			// Picks the eraser bitmap for the zoom level: ZoomFactor 1, 2 or 3 selects index 0, 1
			// or 2, that is the S, M or L resource.
			int                nWidth     = (int) BaseGlobals.ZoomFactor - 1;
			ArrayList resourcelist = new ArrayList();
			resourcelist.Add(@"SSMHDJobs.DataJob.Graphics.eraserS.png");
			resourcelist.Add(@"SSMHDJobs.DataJob.Graphics.eraserM.png");
			resourcelist.Add(@"SSMHDJobs.DataJob.Graphics.eraserL.png");
			Stream is1 = myAssembly.GetManifestResourceStream((string) resourcelist[nWidth]);
			_eraserImage   = new Bitmap(is1);
			_eraserPressed = false;

			// The eraser sits at design point (20, 237), scaled and shifted by the reference point
			// like the other controls.
			Point refpt = BaseGlobals.MultiAdjust(BaseGlobals.ReferencePt, true, true, false);
			_eraserRect = new Rectangle(BaseGlobals.MultiAdjust(20, true, true) + refpt.X,
				BaseGlobals.MultiAdjust(237, true, true) + refpt.Y, _eraserImage.Width,
				_eraserImage.Height);

			var boldFont    = new Font("Tahoma", 8.0f, FontStyle.Bold);
			var regularFont = new Font("Tahoma", 8.0f, FontStyle.Regular);

			// Design-unit boxes for the three areas: the switch and checkbox, the storage figures,
			// and the eraser row.
			GroupBoxes = new[]
			{
				new Rectangle(9, 8, 215, 67),
				new Rectangle(9, 83, 215, 139),
				new Rectangle(9, 231, 215, 34)
			};

			GroupColors = new[] {Color.Black, Color.Black, Color.Black, Color.Black};

			_onOffSwitch = new OnOffSwitch(1)
			{
				Bounds = BaseGlobals.MultiAdjust(new Rectangle(22, 18, 49, 20), true, true, true),
				TextBounds = new Rectangle(22 + BaseGlobals.ReferencePt.X, 33 + BaseGlobals.ReferencePt.Y, 49, 20),
				BackColor = Color.Black
			};
			_onOffSwitch.SwitchedOn  += StorageStateSwitched;
			_onOffSwitch.SwitchedOff += StorageStateSwitched;
			_onOffSwitch.LabelMouseDown +=LabelMouseDown;
			_onOffSwitch.LabelMouseUp   +=LabelMouseUp;

			AddLabel(_onOffSwitch.Label);

			_onOffLbl = new CALDAVIOBaseLabel(new Rectangle(70, 21, 150, 14))
			{
				TextFont = regularFont,
				TextColor = Color.White,
				Text = "",
				TextAlign = CALDAVIOBaseLabel.Alignment.BackwardCenter
			};
			AddLabel(_onOffLbl);

			// Starts enabled only if the switch is already on; FetchModeConfig sets the real state
			// from the sensor afterwards.
			_fullCheckBox = new CALDAVIOBaseCheckBox( 2 )
			{
				Bounds = BaseGlobals.MultiAdjust(40, 45, 160, 16, true, true, true),
				TextBounds = new Rectangle(40 + BaseGlobals.ReferencePt.X, 50 + BaseGlobals.ReferencePt.Y, 160, 16),
				BackColor = Color.Black,
				ForeColor = Color.White,
				Text = SSMHDStrings.STR("Stop when FULL"),
				Font = boldFont,
				Enabled = _onOffSwitch.SwitchState
			};
			_fullCheckBox.CheckStateChanged += CheckBoxClicked;
			AddLabel(_fullCheckBox.Label);

			// All-zero placeholders shown until the first successful fetch; the oldest one also
			// acts as the "not yet read" marker.
			_oldestString = "00/00/00 00:00:00";
			_newestString = "00/00/00 00:00:00";
			_totalString = "00:00:00:00:00";
			_remainingString = "00:00:00:00:00";

			_oldestLbl = new CALDAVIOBaseLabel(new Rectangle(7, 97, 84, 14))
			{
				TextFont = boldFont,
				TextColor = Color.White,
				Text = SSMHDStrings.STR("Oldest"),
				TextAlign = CALDAVIOBaseLabel.Alignment.ForwardCenter
			};
			AddLabel(_oldestLbl);

			_newestLbl = new CALDAVIOBaseLabel(new Rectangle(7, 117, 84, 14))
			{
				TextFont = boldFont,
				TextColor = Color.White,
				Text = SSMHDStrings.STR("Newest"),
				TextAlign = CALDAVIOBaseLabel.Alignment.ForwardCenter
			};
			AddLabel(_newestLbl);

			_totalLbl = new CALDAVIOBaseLabel(new Rectangle(7, 145, 92, 14))
			{
				TextFont = boldFont,
				TextColor = Color.White,
				Text = SSMHDStrings.STR("Total"),
				TextAlign = CALDAVIOBaseLabel.Alignment.ForwardCenter
			};
			AddLabel(_totalLbl);

			_remainingLbl = new CALDAVIOBaseLabel(new Rectangle(7, 165, 92, 14))
			{
				TextFont = boldFont,
				TextColor = Color.White,
				Text = SSMHDStrings.STR("Remaining"),
				TextAlign = CALDAVIOBaseLabel.Alignment.ForwardCenter
			};
			AddLabel(_remainingLbl);

			// On the full framework the bar is moved down 4 design units.
			_progressCtrl = new ProgressCtrl
			{
				Location =
					BaseGlobals.MultiAdjust(new Point(17, 186 + (BaseGlobals.FullFramework ? 4 : 0)), true,
						true, true), Width = BaseGlobals.MultiAdjust(198, true, true),
				Percentage = 0, Visible = true
			};
			Controls.Add(this._progressCtrl);

			_spaceLbl = new CALDAVIOBaseLabel(new Rectangle(12, 205, 209, 14))
			{
				TextFont = new Font("Tahoma", 7.0f, FontStyle.Regular),
				TextColor = Color.White,
				Text = SSMHDStrings.STR("(storage space is "),
				TextAlign = CALDAVIOBaseLabel.Alignment.LeftEdge
			};
			AddLabel(_spaceLbl);

			_deleteLbl = new CALDAVIOBaseLabel(new Rectangle(66, 242, 155, 14))
			{
				TextFont = regularFont,
				TextColor = Color.White,
				Text = SSMHDStrings.STR("(tap eraser to clear storage)"),
				TextAlign = CALDAVIOBaseLabel.Alignment.BackwardCenter
			};
			AddLabel(_deleteLbl);

			Controls.Add(this._fullCheckBox);
			Controls.Add(this._onOffSwitch);

			_closeBtn	 = new CALDAVIOBaseButton();
			Font btnFont = BaseGlobals.MultiAdjust(new Font("Tahoma", 8.0f, FontStyle.Bold), true, true);
			_closeBtn.MaxWidth	 = BaseGlobals.MultiAdjust(200, true, true);
			_closeBtn.GrowDirection = CALDAVIOBaseButton.Grow.LeftRight;
			_closeBtn.Text			 = SSMHDStrings.STR("Close");
			_closeBtn.Font			 = btnFont;
			_closeBtn.Bounds			 = BaseGlobals.MultiAdjust(new Rectangle(3, 276, 54, 17), true, true, true);
			_closeBtn.BackColor		 = Color.LightGray;
			_closeBtn.Click			 += CloseBtnClick;
			Controls.Add(_closeBtn);

			Portals = new PortalsPanel(new Rectangle(81, 299, 79, 13));
			Portals.AddPortal("Portal3", new Point(2, 2), false);
			Portals.AddPortal("Portal10", new Point(18, 2), false);
			Portals.AddPortal("Portal4", new Point(34, 2), true);
			Portals.AddPortal("Portal5", new Point(50, 2), false);
			Portals.AddPortal("Portal6", new Point(66, 2), false);
			this.Controls.Add(Portals);

			_deleteStorage = false;

			// The mode must be read before anything else. On failure the constructor stops here,
			// so _timer stays null, which Dispose allows for.
			if (!FetchModeConfig())
			{
				var rect = new Rectangle(ActualLocation.X, ActualLocation.Y, Width, Height);
				var dlg  = new MessageDlg(SSMHDStrings.STR("Failed to retrieve storage messages!"), 4,
					true, rect, 0, 180, 100) {Text = SSMHDStrings.STR("Query Failed!"), Icon = this.IconCE };
				Cursor.Current = Cursors.Default;
				dlg.ShowDialog();
				LoadFailure = true;
				return;
			}

			_timer = new Timer();

			// The interval is in seconds, so 60 gives a 60000 ms poll. A failed read returns -1
			// and the poll falls back to 30 seconds.
			_interval = FetchIntervalConfig();

			if (_interval < 0)
			{
				_timer.Interval = 30000;
			}
			else
			{
				_timer.Interval = _interval * 1000;
			}

			_timer.Tick     += TimerTick;

			// Fetches once before the timer starts, so the form opens with real figures rather
			// than placeholders.
			FetchStorageInformation();
			
			_timer.Enabled = true;
		}

		protected override void Dispose(bool disposing)
		{
			// The timer is stopped before base disposal so no tick fires against controls being
			// torn down.
			if (_timer != null)
				_timer.Enabled = false;
			base.Dispose(disposing);
		}

		private void CloseBtnClick(object sender, EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// True when the first mode read in the constructor failed.
		/// </summary>
		public bool LoadFailure { get; set; }

		#endregion

		#region MEthods

		// ---------------------------------------------------------------------
		//	TimerTick
		// ---------------------------------------------------------------------
		private void TimerTick( object sender, EventArgs e )
		{
			// The timer is off during the blocking exchange so ticks cannot stack up. A pending
			// erase takes priority over a refresh.
			_timer.Enabled = false;

			if (_deleteStorage)
			{
				_deleteStorage = false;

				ClearIntervalData();
			}
			else
			{
				FetchStorageInformation();
			}

			_timer.Enabled = true;
		}

		// ---------------------------------------------------------------------
		//	OnPaint
		// ---------------------------------------------------------------------
		protected override void OnPaint( PaintEventArgs e )
		{
			// Paints into the off-screen _bitmap that OnPaintBackground created, then copies the
			// whole bitmap to the screen in one step.
			var graphics    = Graphics.FromImage( _bitmap );
			var g       = new PaintEventArgs( graphics, e.ClipRectangle );

			var boldFont = new Font("Tahoma", 8.0f, FontStyle.Bold);

			base.OnPaint( g );

			// The status text and the percentage text are rebuilt at paint time, so invalidating
			// these areas is enough to update them.
			_onOffLbl.Text = SSMHDStrings.STR(_onOffSwitch.SwitchState ? "(sensor IS storing data)" : "(sensor IS NOT storing data)");
			_deleteLbl.OnDraw(graphics, true);
			_onOffLbl.OnDraw(graphics, true);

			_oldestLbl.OnDraw(graphics, true);
			BaseGlobals.DrawString(graphics, _oldestString, boldFont, Color.White, 100, 97, true);
			BaseGlobals.DrawString(graphics, _newestString, boldFont, Color.White, 100, 117, true);
			BaseGlobals.DrawString(graphics, _totalString, boldFont, Color.White, 112, 145, true);
			BaseGlobals.DrawString(graphics, _remainingString, boldFont, Color.White, 112, 165, true);

			// Gold frames around the four value fields; their coordinates match the DrawString
			// positions above.
			BaseGlobals.DrawRectangle(graphics, CALDAVIOColors._ObdelinGold, 95, 96, 119, 16, true);
			BaseGlobals.DrawRectangle(graphics, CALDAVIOColors._ObdelinGold, 95, 116, 119, 16, true);
			BaseGlobals.DrawRectangle(graphics, CALDAVIOColors._ObdelinGold, 105, 144, 100, 16, true);
			BaseGlobals.DrawRectangle(graphics, CALDAVIOColors._ObdelinGold, 105, 164, 100, 16, true);

			_newestLbl.OnDraw(graphics, true);
			_spaceLbl.Text = SSMHDStrings.STR("(storage space is ") + _progressCtrl.Percentage + SSMHDStrings.STR("% full)");
			_spaceLbl.OnDraw(graphics, true);
			_totalLbl.OnDraw(graphics, true);
			_remainingLbl.OnDraw(graphics, true);

			// The highlight is filled before the image is drawn, so it shows through the image's
			// transparent pixels.
			if (_eraserPressed)
			{
				graphics.FillRectangle(new SolidBrush(Color.FromArgb(234, 171, 0)), _eraserRect);
			}

			var imageAttr = new ImageAttributes();
			// Pixels of exactly this colour in the eraser bitmap are skipped, leaving the
			// background or highlight visible.
			imageAttr.SetColorKey(Color.FromArgb(128, 0, 0), Color.FromArgb(128, 0, 0));
			graphics.DrawImage(_eraserImage, _eraserRect, 0, 0, _eraserRect.Width, _eraserRect.Height,
				GraphicsUnit.Pixel, imageAttr);

			graphics.Dispose();

			e.Graphics.DrawImage(_bitmap, 0, 0);
		}

		// ---------------------------------------------------------------------
		//	OnPaintBackground
		// ---------------------------------------------------------------------
		protected override void OnPaintBackground( PaintEventArgs e )
		{
			// The buffer is created at the form's current size on the first background paint and
			// reused after that.
			if (_bitmap == null)
				_bitmap = new Bitmap(Width, Height);

			var graphics = Graphics.FromImage(this._bitmap);
			var g = new PaintEventArgs(graphics, e.ClipRectangle);

			base.OnPaintBackground(g);
			graphics.Dispose();
		}

		// ---------------------------------------------------------------------
		//	OnMouseDown
		// ---------------------------------------------------------------------
		protected override void OnMouseDown( MouseEventArgs e )
		{
			if (e.Button == MouseButtons.Left)
			{
				// Only a left press inside the eraser arms it, and only the eraser area is
				// repainted.
				if (!_eraserPressed && _eraserRect.Contains(new Point(e.X, e.Y)))
				{
					_eraserPressed = true;

					Invalidate(_eraserRect);
				}
			}

			base.OnMouseDown(e);
		}

		// ---------------------------------------------------------------------
		//	OnMouseUp
		// ---------------------------------------------------------------------
		protected override void OnMouseUp( MouseEventArgs e )
		{
			// Releasing anywhere clears the highlight, but only a release inside the eraser asks
			// for confirmation.
			if (_eraserPressed)
			{
				_eraserPressed = false;

				Invalidate(_eraserRect);

				if (_eraserRect.Contains(new Point(e.X, e.Y)))
				{
					var rect = new Rectangle(ActualLocation.X, ActualLocation.Y, Width, Height);
					var dlg  = new MessageDlg(SSMHDStrings.STR("All interval data will be deleted and cannot be recovered. Continue?"), 3, true, rect) {Text = SSMHDStrings.STR("Warning!"), Icon = Icon };

					if (dlg.ShowDialog() == DialogResult.Yes)
					{
						dlg.Dispose();
						// Marks the erase for the next tick and shortens the period to 200 ms so
						// it runs almost at once. The restored period is set later when
						// FetchStorageInformation re-reads the interval.
						_deleteStorage = true;

						_timer.Interval = 200;
					}
				}
			}

			base.OnMouseUp(e);
		}

		// ---------------------------------------------------------------------
		//	FetchModeConfig
		// ---------------------------------------------------------------------
		private bool FetchModeConfig()
		{
			// Repaints before the blocking request so the form is drawn while the wait cursor
			// shows.
			Refresh();

			Cursor.Current = Cursors.WaitCursor;

			_intervalConfigMsg = new DataConfigurationMsg( HDMsg.AccessType.Read );

			_intervalConfigMsg.Communicate();

			Cursor.Current = Cursors.Default;

			if (_intervalConfigMsg.ValidResponse)
			{
				// Disabled means switch off and checkbox unavailable. Any other mode means switch
				// on, with the checkbox checked for every mode except WrapAround.
				if (_intervalConfigMsg.IntervalMode == DataConfigurationMsg.IntervalModeValue.Disabled)
				{
					_onOffSwitch.SwitchState = false;
					_fullCheckBox.Enabled	= false;
				}
				else
				{
					_onOffSwitch.SwitchState = true;
					_fullCheckBox.Enabled	= true;
					_fullCheckBox.Checked	= _intervalConfigMsg.IntervalMode != DataConfigurationMsg.IntervalModeValue.WrapAround;
				}

				_onOffSwitch.Invalidate();
				_fullCheckBox.Invalidate();
			}
			else
				return false;

		    return true;
		}

		// ---------------------------------------------------------------------
		//	StoreModeConfig
		// ---------------------------------------------------------------------
		private void StoreModeConfig()
		{
			if (_intervalConfigMsg == null) 
				return;

			bool ok = true;

			do
			{
				Refresh();
				Cursor.Current = Cursors.WaitCursor;

				// The write request carries the payload from the last read, so fields other than
				// access and mode are sent as last read.
				var storeMsg = new DataConfigurationMsg(HDMsg.AccessType.Write)
				{
					RequestPacket =
					{
						Payload = _intervalConfigMsg.ResponsePacket.Payload
					}
				};

				storeMsg.RequestPacket.Payload.Access = HDMsg.AccessType.Write;

				// Mapping: switch off gives Disabled; on and checked gives StopOnFull; on and
				// unchecked gives WrapAround.
				if (_onOffSwitch.SwitchState)
				{
					storeMsg.IntervalMode = _fullCheckBox.Checked
						? DataConfigurationMsg.IntervalModeValue.StopOnFull
						: DataConfigurationMsg.IntervalModeValue.WrapAround;
				}
				else
				{
					storeMsg.IntervalMode = DataConfigurationMsg.IntervalModeValue.Disabled;
				}

				storeMsg.Communicate();

				Cursor.Current = Cursors.Default;

				// On failure the error dialog offers a retry: Yes sends the write again, any other
				// answer abandons it and skips the flash save.
				if (!storeMsg.ValidResponse)
				{
					var rect = new Rectangle(ActualLocation.X, ActualLocation.Y, Width, Height);
					var dlg  = new MessageDlg(storeMsg.LastErrorString, 5, true, rect) {Text = SSMHDStrings.STR( "Error!" ), Icon = Icon };

					ok = dlg.ShowDialog() == DialogResult.Yes;
				}
				else
					break;
			} while (ok);

			if (!ok)
				return;

			// Now store the setting
			StoreConfigToFlash();
		}

		// ---------------------------------------------------------------------
		//	CheckBoxClicked
		// ---------------------------------------------------------------------
		private void CheckBoxClicked( object sender, EventArgs e )
		{
			// Every checkbox state change writes the full mode immediately.
			StoreModeConfig();
		}

		// ---------------------------------------------------------------------
		//	StorageStateSwitched
		// ---------------------------------------------------------------------
		private void StorageStateSwitched()
		{
			// Invalidates the strip holding the on/off status text so OnPaint redraws the status
			// for the new switch state.
			Invalidate(BaseGlobals.MultiAdjust(new Rectangle(70, 33, 160, 16), true, true, true));

			_fullCheckBox.Enabled = _onOffSwitch.SwitchState;

			StoreModeConfig();
		}

		// ---------------------------------------------------------------------
		//	StoreConfigToFlash
		// ---------------------------------------------------------------------
		private void StoreConfigToFlash()
		{
			Cursor.Current = Cursors.WaitCursor;

			// The save message's response is not checked, and no error is shown.
			var saveMsg     = new SaveToFlashMsg();
			saveMsg.Communicate();

			Cursor.Current = Cursors.Default;
		}

		// ---------------------------------------------------------------------
		//	ClearIntervalData
		// ---------------------------------------------------------------------
		private void ClearIntervalData()
		{
			Cursor.Current = Cursors.WaitCursor;

			// Forces the next FetchStorageInformation to re-read the interval, which also restores
			// the timer period from the 200 ms erase setting.
			_interval = -1;

			var clearMsg	 = new ClearStoredIntervalDataMsg();

			clearMsg.Communicate();

			Cursor.Current = Cursors.Default;

			if( ! clearMsg.ValidResponse )
			{
				var rect = new Rectangle(ActualLocation.X, ActualLocation.Y, Width, Height);
				var dlg  = new MessageDlg(clearMsg.LastErrorString, 4, true, rect) {Text = SSMHDStrings.STR( "Error!" ), Icon = Icon };
				dlg.ShowDialog();
			}
			else
			{
				// Restores the marker so the new oldest entry is read on the following fetch.
				_oldestString = "00/00/00 00:00:00";

				FetchStorageInformation();
			}

			// Redraws the whole form after both success and failure, so the error dialog's area is
			// repainted too.
			Invalidate();
		}
		// ---------------------------------------------------------------------
		//	LabelMouseDown
		// ---------------------------------------------------------------------
		private void LabelMouseDown( MouseEventArgs e, int uId )
		{
			// Passes the switch or checkbox label's press to the shared label collection, tagged
			// with that control's id.
			_labels.LabelMouseDown(e, uId);
		}

		// ---------------------------------------------------------------------
		//	LabelMouseUp
		// ---------------------------------------------------------------------
		private void LabelMouseUp( MouseEventArgs e, int uId )
		{
			_labels.LabelMouseUp(e, uId);
		}

		// ---------------------------------------------------------------------
		//	FetchIntervalConfig
		// ---------------------------------------------------------------------
		private int FetchIntervalConfig()
		{
			// A separate read of the configuration, used only for DataInterval. It returns -1 when
			// the response is invalid.
			Cursor.Current = Cursors.WaitCursor;

			var intervalConfigMsg = new DataConfigurationMsg(HDMsg.AccessType.Read);

			intervalConfigMsg.Communicate();

			Cursor.Current = Cursors.Default;

			if( intervalConfigMsg.ValidResponse )
			{
				return intervalConfigMsg.DataInterval;
			}

			return -1;
		}

		// ---------------------------------------------------------------------
		//	FetchStorageInformation
		// ---------------------------------------------------------------------
		private void FetchStorageInformation()
		{
			// An unknown interval is re-read, and the timer period is reset from it with the same
			// 30-second fallback the constructor uses.
			if( _interval == -1 )
			{
				_interval = FetchIntervalConfig();

				if (_interval < 0)
				{
					_timer.Interval = 30000;
				}
				else
				{
					_timer.Interval = _interval * 1000;
				}
			}

			var storageMsg	 = new GetIntervalStorageMsg();
			storageMsg.Communicate();

			// An invalid response leaves every displayed value and the progress bar unchanged.
			if( storageMsg.ValidResponse )
			{
				try
				{
					// The oldest date is taken only while the marker is present. If the first
					// entry formats with the date 01/01/99, the last entry's timestamp is used
					// instead.
					if( _oldestString.Contains( "00/00/00" )) 
					{
						_oldestString = FormatDate( storageMsg.FirstEntryTimestamp );
					}

					if( _oldestString.Contains( "01/01/99" ))
					{
						_oldestString = FormatDate( storageMsg.LastEntryTimestamp );
					}
				}
				catch (Exception)
				{

				}

				try
				{
					_newestString = FormatDate(storageMsg.LastEntryTimestamp);
				}
				catch (Exception)
				{
				
				}
				// Each count is widened to long before it is multiplied by the interval, and the
				// product is formatted as seconds. For example, 10000 × 60 = 600000 s, shown as
				// "00:06:22:40:00".
				_totalString	 = FormatStorage((long)storageMsg.Capacity * _interval);
				_remainingString = FormatStorage((long)storageMsg.Available * _interval);

				_progressCtrl.Percentage = storageMsg.PercentUsed;
				_progressCtrl.Invalidate();

				// Only the storage-figures box is repainted; it covers the value texts and the
				// percentage line.
				Invalidate(BaseGlobals.MultiAdjust(new Rectangle(9, 83, 215, 139), true, true, true));
			}
		}

		// ---------------------------------------------------------------------
		//	FormatDate
		// ---------------------------------------------------------------------
		private string FormatDate( LorvoRa.Time.Timestamp time )
		{
			string year = time.Year.ToString( CultureInfo.InvariantCulture );
			// Keeps the year digits after the first two, so 2024 becomes 24; a year of two digits
			// or fewer is used as is.
			int yearShort = year.Length > 2 ? int.Parse( year.Substring( 2 )) : time.Year;

			// Produces MM/dd/yy HH:mm:ss with two-digit fields, matching the all-zero placeholder
			// layout.
			string str = $"{time.Month:00}/{time.Day:00}/{yearShort:00} {time.Hour:00}:{time.Minute:00}:{time.Second:00}";

			return str;
		}
		// ---------------------------------------------------------------------
		//	FormatStorage
		// ---------------------------------------------------------------------
		private string FormatStorage( long seconds )
		{
			// 259200000 s is 100 months of 30 days. Clamping one second below keeps the month
			// field at two digits, so the largest output is "99:29:23:59:59".
			if( seconds >= 259200000 )
			{
				seconds = 259199999;
			}

			long months = 0;
			long days	 = 0;
			long hours	 = 0;
			long minutes = 0;

			// A month counts as 30 days (2592000 s). Each step takes the whole units and leaves
			// the remainder for the next smaller unit.
			months	 = seconds / 2592000;
			seconds -= months * 2592000;

			days		 = seconds / 86400;
			seconds -= days * 86400;

			hours		 = seconds / 3600;
			seconds -= hours * 3600;

			minutes	 = seconds / 60;
			seconds -= minutes * 60;

			string str = $"{months:00}:{days:00}:{hours:00}:{minutes:00}:{seconds:00}";

			return str;
		}

		#endregion
	}

	/// <summary>
	/// A clickable 124×45 tile labelled "Push", with a zoom-dependent image chosen from three
	/// sizes.
	/// </summary>
	public class PushPanel : TextImagePanel
	{
		public PushPanel()
		{
			Rect = new Rectangle(43, 207, 124, 45);
			BorderWidth = 1;
			BorderColorEnabled = Color.FromArgb(0x55, 0x55, 0x55);
			CropBackgroundImage = true;
			BackgroundImageEnabled = BackgroundImageType.Enabled;
			ShowBackgroundImage = true;
			BackgroundFillMouseDown = Color.FromArgb(234, 171, 0);
			Clickable = true;

			StringPanelItem item = new StringPanelItem(
				new CALDAVIOBaseLabel
				{
					Text = SSMHDStrings.STR("Push"),
					TextFont = new Font("Tahoma", 8.0f, FontStyle.Bold),
					TextRect = new Rectangle(2, 30, 120, 16),
					ShowDots = true,
					TextAlign = CALDAVIOBaseLabel.Alignment.LeftEdge
				},
				Color.White,
				Color.White,
				Color.Black);
			AddString(item);

			ArrayList imageList = new ArrayList();
			imageList.Add(@"SSMHDJobs.DataJob.Graphics.PushS.png");
			imageList.Add(@"SSMHDJobs.DataJob.Graphics.PushM.png");
			imageList.Add(@"SSMHDJobs.DataJob.Graphics.PushL.png");

			ImagePanelItem image = new ImagePanelItem("Push", new CALDAVIOBaseImage(imageList), new Point(30, 1));
			AddImage(image);


		}

		/// <summary>
		/// Left empty because OnPaint draws the background itself into the off-screen bitmap.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics graphics = Graphics.FromImage(_bitmap);
			PaintEventArgs g = new PaintEventArgs(graphics, e.ClipRectangle);

			// Background and content are both drawn into _bitmap; then only the clipped area is
			// copied to the screen, at the same position.
			base.OnPaintBackground(g);
			base.OnPaint(g);

			e.Graphics.DrawImage(_bitmap, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle, GraphicsUnit.Pixel);
			graphics.Dispose();
		}
	}

	/// <summary>
	/// A clickable 124×45 tile labelled "Storage", built the same way as PushPanel but with its own
	/// position and images.
	/// </summary>
	public class StoragePanel : TextImagePanel
	{
		public StoragePanel()
		{
			Rect = new Rectangle(39, 110, 124, 45);
			BorderWidth = 1;
			BorderColorEnabled = Color.FromArgb(0x55, 0x55, 0x55);
			CropBackgroundImage = true;
			BackgroundImageEnabled = BackgroundImageType.Enabled;
			ShowBackgroundImage = true;
			BackgroundFillMouseDown = Color.FromArgb(234, 171, 0);
			Clickable = true;

			StringPanelItem item = new StringPanelItem(
				new CALDAVIOBaseLabel
				{
					Text = SSMHDStrings.STR("Storage"),
					TextFont = new Font("Tahoma", 8.0f, FontStyle.Bold),
					TextRect = new Rectangle(2, 30, 120, 16),
					ShowDots = true,
					TextAlign = CALDAVIOBaseLabel.Alignment.LeftEdge
				},
				Color.White,
				Color.White,
				Color.Black);
			AddString(item);

			ArrayList imageList = new ArrayList();
			imageList.Add(@"SSMHDJobs.DataJob.Graphics.StorageS.png");
			imageList.Add(@"SSMHDJobs.DataJob.Graphics.StorageM.png");
			imageList.Add(@"SSMHDJobs.DataJob.Graphics.StorageL.png");

			ImagePanelItem image = new ImagePanelItem("Storage", new CALDAVIOBaseImage(imageList), new Point(38, 1));
			AddImage(image);
		}

		/// <summary>
		/// Left empty for the same reason as in PushPanel: the background is drawn inside OnPaint.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics graphics = Graphics.FromImage(_bitmap);
			PaintEventArgs g = new PaintEventArgs(graphics, e.ClipRectangle);

			// As in PushPanel, both layers are drawn off-screen and only the clip area is copied
			// out.
			base.OnPaintBackground(g);
			base.OnPaint(g);

			e.Graphics.DrawImage(_bitmap, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle, GraphicsUnit.Pixel);
			graphics.Dispose();
		}
	}
}
