/*
 * Compares the firmware builds embedded as resources in this assembly (DSP, algorithm, FPGA, FPAA
 * and an alternate FPAA) with the versions the connected sensor reports, and uploads the embedded
 * builds to the sensor when they differ. CheckCompatibility fills two parallel string arrays
 * through QueryCALDAVIOVersion and FetchSensorVersion, sets one upload flag per differing
 * component and returns the status that drives the panel's message and buttons. Installing starts
 * FirmwareInstallThread, which uploads the flagged components in DSP, FPGA, FPAA order, while a 30
 * ms UI timer polls _status and _installProgress to repaint the panel and progress bar and to show
 * dialogs. The worker and UI threads share _status, _installProgress and two kill flags through
 * _installMutex, and TerminateInstall blocks until the worker reports it has finished. Painting is
 * double-buffered through _bitmap, and PanelPaint picks the message, icon and button layout from
 * the current status on each panel repaint.
 */
using System;
using System.Reflection;
using System.IO;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Threading;
using System.ComponentModel;
using System.Windows.Forms;
using LorvoRa;
using HDProtocol;
using SSMHDLanguage;
using Timer = System.Windows.Forms.Timer;

namespace SSMHDCommunication
{
	public class VersionControlForm : BaseForm
	{
		public enum CompatibilityStatus
		{
			/// <summary>
			/// incompatible and updateAvailable are both 0, so they are one value, and a switch
			/// case on incompatible also matches updateAvailable.
			/// </summary>
			incompatible=0, updateAvailable=0,
			compatible,
			upgradeDsp,
			upgradeFpga,
			upgradeFpaa,
			reset,
			query,
			dspSuccess,
			fpgaSuccess,
			fpaaSucess,
			upgradeSuccess,
			failure,
			dspFileError,
			fpaaFileError,
			fpgaFileError,
		}
	
		private Button _recheckBtn;
		private CALDAVIOBaseButton _detailsBtn;
		private Button _installBtn;
		private CALDAVIOBaseButton _cancelBtn;
		private CALDAVIOBaseButton _closeBtn;
		private Panel _panel;
		private CALDAVIOBaseLabel _softwareLbl;
		private CALDAVIOBaseLabel _sensorLbl;			// "Sensor"
		private CALDAVIOBaseLabel _digitalLbl;			// "DSP"
		private CALDAVIOBaseLabel _algorithmLbl;			// "Algorithm"
		private CALDAVIOBaseLabel _fpgaLbl;				// "FPGA"
		private CALDAVIOBaseLabel _fpaaLbl;				// "FPAA"
		private ProgressCtrl _progressCtrl;
		/// <summary>
		/// Percentage from 0 to 100. UploadProgressHandler writes it, and so does TimerTick during
		/// the FPAA stage. RefreshGraphics reads it. All of these access it under _installMutex.
		/// </summary>
		private int _installProgress;
		/// <summary>
		/// Written by both the worker thread and the UI thread; TimerTick and RefreshGraphics read
		/// it under _installMutex.
		/// </summary>
		private CompatibilityStatus _status;
		/// <summary>
		/// Last status RefreshGraphics acted on; when _status differs from it, the panel is
		/// repainted and the progress bar restarts at 0.
		/// </summary>
		private CompatibilityStatus _prevStatus;
		private Label _messageLbl;
		private Icon _sensorPdaIcon;
		private Icon _redXIcon;
		private Icon _questionIcon;
		private Icon _uploadSwishIcon;
		Thread _firmwareInstallThread;
		/// <summary>
		/// Guards _status, _installProgress and the two kill flags where the worker thread and the
		/// UI thread meet.
		/// </summary>
		Mutex _installMutex;
		/// <summary>
		/// Stop handshake: TerminateInstall sets _killInstallThread, the worker checks it only
		/// between upload stages, and it sets _installThreadKilled when it finishes. Both start
		/// true, so TerminateInstall returns at once when no install has been started.
		/// </summary>
		bool _killInstallThread;
		bool _installThreadKilled;
		/// <summary>
		/// Set by CheckCompatibility for each differing component and read by the worker to decide
		/// which stages run.
		/// </summary>
		bool _doDspUpload;
		bool _doFpgaUpload;
		bool _doFpaaUpload;
		/// <summary>
		/// Index 0 is DSP, 1 algorithm, 2 FPGA, 3 FPAA and 4 FPAA_NEW for the embedded builds. The
		/// sensor array holds the first four in the same order, so the details table compares them
		/// index by index.
		/// </summary>
		string[] _caldavioFieldsArr;
		string[] _sensorFieldsArr;
		/// <summary>
		/// Full manifest resource names found by QueryCALDAVIOVersion; the worker opens them for
		/// upload.
		/// </summary>
		string _dspFile;
		string _fpgaFile;
		string _fpaaFile;
		string _fpaaNewFile;
		bool _showDetails;
		/// <summary>
		/// Seconds shown while the sensor resets; ResetTimerTick increments it.
		/// </summary>
		int _resetCnt;
		Timer _resetTimer;
		Timer _timer;
		/// <summary>
		/// Set true by the comparisons in CheckCompatibility when a differing component of the
		/// embedded build parses as lower than the sensor's; the DSP comparison can also set it
		/// back to false. It turns the install prompt into a downgrade warning.
		/// </summary>
		bool _caldavioVersionOlder;
		/// <summary>
		/// When true, FormClosing treats the cancel prompt as answered Yes and skips the dialog.
		/// </summary>
		bool _overrideClose;
		/// <summary>
		/// The sensor's answer to IsNewFpaaMsg, which selects the FPAA_NEW resource. It keeps its
		/// previous value when the sensor is not asked.
		/// </summary>
		bool isNewFpaa;

		//---------------------------------------------------------------------
        public VersionControlForm(ref Form parent, Point pos, bool startIcon, bool taskbar, bool sip)
            : base(ref parent, pos, startIcon, taskbar, sip)
		{
			ShowTitleBar = true;
			
			Font font = BaseGlobals.MultiAdjust(new Font("Tahoma", 8, FontStyle.Bold), true, true);

			Text = SSMHDStrings.STR("Version Control");
			Assembly a = Assembly.GetExecutingAssembly();
			// GetManifestResourceStream returns null for a name that is not embedded, so these
			// names must match the resource paths exactly.
			Stream s = a.GetManifestResourceStream("SSMHDCommunication.graphics.versionCtrl.ico"); 
			Icon icon = new Icon(s, 32, 32);
			this.Icon = icon;
			s = a.GetManifestResourceStream("SSMHDCommunication.graphics.versionCtrlT.ico"); 
			this.IconCE = new Icon(s, BaseGlobals.MultiAdjust(16, true, true), BaseGlobals.MultiAdjust(16, true, true));
			
			s = a.GetManifestResourceStream("SSMHDCommunication.graphics.compatibility.ico"); 
			_sensorPdaIcon = new Icon(s, 48, 48);
			s = a.GetManifestResourceStream("SSMHDCommunication.graphics.uploadSwish.ico"); 
			_uploadSwishIcon = new Icon(s, 32, 32);
			s = a.GetManifestResourceStream("SSMHDCommunication.graphics.redX.ico"); 
			_redXIcon = new Icon(s, 32, 32);
			s = a.GetManifestResourceStream("SSMHDCommunication.graphics.question.ico"); 
			_questionIcon = new Icon(s, 32, 32);
			
			BackColor = CALDAVIOColors._FormBackground;

			_panel = new Panel();
			_panel.BackColor = Color.White;
			_panel.Enabled = true;
			_panel.Bounds = BaseGlobals.MultiAdjust(11, 11, 212, 125, true, true, true);
			_panel.Visible = true;
			_panel.Paint += new PaintEventHandler(this.PanelPaint);

			_messageLbl = new Label();
			_messageLbl.Enabled = true;
			_messageLbl.Font = font;
			_messageLbl.Bounds = BaseGlobals.MultiAdjust(64, 10, 140, 68, true, true, false);
			_messageLbl.Text = "";
			_messageLbl.TextAlign = ContentAlignment.TopCenter;
			_messageLbl.Visible = true;

			_recheckBtn = new Button();
			_recheckBtn.Text = SSMHDStrings.STR("Recheck");
			_recheckBtn.Font = font;
			_recheckBtn.Bounds = BaseGlobals.MultiAdjust(6, 100, 62, 20, true, true, false);
			_recheckBtn.BackColor = Color.LightGray;
			_recheckBtn.Click += new EventHandler(this.RecheckBtnClick);

			_installBtn = new Button();
			_installBtn.Text = SSMHDStrings.STR("INSTALL UPGRADE");
			_installBtn.Font = font;
			_installBtn.Bounds = BaseGlobals.MultiAdjust(74, 100, 132, 20, true, true, false);
			_installBtn.BackColor = Color.LightGray;
			_installBtn.Click += new EventHandler(this.InstallBtnClick);

			_detailsBtn = new CALDAVIOBaseButton();
			_detailsBtn.MaxWidth = BaseGlobals.MultiAdjust(200, true, true);
			_detailsBtn.GrowDirection	= CALDAVIOBaseButton.Grow.LeftToRight;
			_detailsBtn.Text = SSMHDStrings.STR("Details >>");
			_detailsBtn.Font = font;
			_detailsBtn.Bounds = BaseGlobals.MultiAdjust(147, 146, 78, 20, true, true, true);
			_detailsBtn.BackColor = Color.LightGray;
			_detailsBtn.Click += new EventHandler(this.DetailsBtnClick);

			_cancelBtn = new CALDAVIOBaseButton();
			_cancelBtn.MaxWidth = BaseGlobals.MultiAdjust(150, true, true);
			_cancelBtn.GrowDirection	= CALDAVIOBaseButton.Grow.RightToLeft;
			_cancelBtn.Text = SSMHDStrings.STR("Cancel");
			_cancelBtn.Font = font;
			_cancelBtn.Bounds = BaseGlobals.MultiAdjust(70, 100, 70, 20, true, true, false);
			_cancelBtn.BackColor = Color.LightGray;
			_cancelBtn.Click += new EventHandler(this.CancelBtnClick);
			// Cancel starts hidden; PanelPaint shows it only in the three upgrade states.
			_cancelBtn.Visible = false;

			_closeBtn = new CALDAVIOBaseButton();
			_closeBtn.MaxWidth = BaseGlobals.MultiAdjust(200, true, true);
			_closeBtn.GrowDirection	= CALDAVIOBaseButton.Grow.Down;
			_closeBtn.Text = SSMHDStrings.STR("Close");
			_closeBtn.Font = font;
			_closeBtn.Bounds = BaseGlobals.MultiAdjust(3, 276, 52, 17, true, true, true);
			_closeBtn.BackColor = Color.LightGray;
			_closeBtn.Click += new EventHandler(this.CloseBtnClick);

			_progressCtrl = new ProgressCtrl();
			_progressCtrl.Percentage = 0;
			_progressCtrl.Bounds = BaseGlobals.MultiAdjust(9, 142, 216, 30, true, true, true);
			_progressCtrl.Visible = false;

			// These four controls are children of _panel, so their bounds are relative to the
			// panel and not to the form.
			_panel.Controls.Add(_messageLbl);
			_panel.Controls.Add(_recheckBtn);
			_panel.Controls.Add(_installBtn);
			_panel.Controls.Add(_cancelBtn);
			
			Controls.Add(_panel);
			Controls.Add(_progressCtrl);
			Controls.Add(_detailsBtn);
			Controls.Add(_closeBtn);

			// The Closing handler can veto a close during an upgrade, a reset or a query.
			Closing += new CancelEventHandler(this.FormClosing);

			_showDetails = false;
			// The arrays must exist before CheckCompatibility runs on the next lines, because it
			// writes into them.
			_caldavioFieldsArr = new string[5];
			_sensorFieldsArr = new string[4];
			// _prevStatus starts as compatible. If the first check also returns compatible,
			// RefreshGraphics sees no change until the status moves.
			_prevStatus = CompatibilityStatus.compatible;
			// The sensor is queried synchronously while the form is built, so the form opens
			// already showing a result.
			_status = CheckCompatibility();
			_killInstallThread = true;
			_installThreadKilled = true;
			_installProgress = 0;
			_resetCnt = 0;
			_installMutex = new Mutex();

			// The detail labels use these rectangles unscaled. They match the cells OnPaint fills;
			// for example, _fpaaLbl at y 238 is row 3 (190 + 3 * 16).
			font	= new Font("Tahoma", 8, FontStyle.Bold);
			_softwareLbl				= new CALDAVIOBaseLabel(new Rectangle(81, 174, 71, 15));
			_softwareLbl.TextFont		= font;
			_softwareLbl.TextColor		= Color.Black;
			_softwareLbl.Text			= SSMHDStrings.STR("SSMHD");
			_softwareLbl.TextAlign		= CALDAVIOBaseLabel.Alignment.Center;
			AddLabel(_softwareLbl);

			_sensorLbl					= new CALDAVIOBaseLabel(new Rectangle(153, 174, 71, 15));
			_sensorLbl.TextFont			= font;
			_sensorLbl.TextColor		= Color.Black;
			_sensorLbl.Text				= SSMHDStrings.STR("Sensor");
			_sensorLbl.TextAlign		= CALDAVIOBaseLabel.Alignment.Center;
			AddLabel(_sensorLbl);

			_digitalLbl					= new CALDAVIOBaseLabel(new Rectangle(11, 190, 69, 15));
			_digitalLbl.TextFont		= font;
			_digitalLbl.TextColor		= Color.Black;
			_digitalLbl.Text			= SSMHDStrings.STR("Digital");
			_digitalLbl.TextAlign		= CALDAVIOBaseLabel.Alignment.Center;
			AddLabel(_digitalLbl);

			_algorithmLbl				= new CALDAVIOBaseLabel(new Rectangle(11, 206, 69, 15));
			_algorithmLbl.TextFont		= font;
			_algorithmLbl.TextColor		= Color.Black;
			_algorithmLbl.Text			= SSMHDStrings.STR("Algorithm");
			_algorithmLbl.TextAlign		= CALDAVIOBaseLabel.Alignment.Center;
			AddLabel(_algorithmLbl);

			_fpgaLbl					= new CALDAVIOBaseLabel(new Rectangle(11, 222, 69, 15));
			_fpgaLbl.TextFont			= font;
			_fpgaLbl.TextColor			= Color.Black;
			_fpgaLbl.Text				= SSMHDStrings.STR("FPGA");
			_fpgaLbl.TextAlign			= CALDAVIOBaseLabel.Alignment.Center;
			AddLabel(_fpgaLbl);

			_fpaaLbl					= new CALDAVIOBaseLabel(new Rectangle(11, 238, 69, 15));
			_fpaaLbl.TextFont			= font;
			_fpaaLbl.TextColor			= Color.Black;
			_fpaaLbl.Text				= SSMHDStrings.STR("FPAA");
			_fpaaLbl.TextAlign			= CALDAVIOBaseLabel.Alignment.Center;
			AddLabel(_fpaaLbl);
			
			_overrideClose				= false;
		}

		protected override void Dispose( bool disposing )
		{
 			base.Dispose(disposing);
		}

		/// <summary>
		/// Read without taking _installMutex.
		/// </summary>
		public CompatibilityStatus Status
		{
			get
			{
				return _status;
			}
		}

		//---------------------------------------------------------------------
		CompatibilityStatus CheckCompatibility()
		{
			CompatibilityStatus status = CompatibilityStatus.compatible;		// assume compatible
			
			try
			{
				// Clearing the fields first means a failed query leaves empty strings, which the
				// details table shows as blank cells.
				for(int i = 0; i < 4; i++)
				{
					_sensorFieldsArr[i] =_caldavioFieldsArr[i] = "";
				}
				_caldavioFieldsArr[4] = "";
				_caldavioVersionOlder = false;
				_doDspUpload = false;
				_doFpgaUpload = false;
				_doFpaaUpload = false;

				QueryCALDAVIOVersion();

				if (FetchSensorVersion())
				{
					HDDriver.IsLegacy = false;
					// A sensor DSP revision starting with "1" marks the driver legacy. If the DSP
					// fields differ, the DSP comparison below sets this flag again.
					if (_sensorFieldsArr[0].StartsWith("1"))	// See if is legacy
					{
						HDDriver.IsLegacy = true;
					}

					// Only indexes 0 to 3 are compared; index 4 is used only as the FPAA
					// alternative.
					for(int i = 0; i < 4; i++)
					{
						if (_sensorFieldsArr[i] != _caldavioFieldsArr[i])
						{
							// DSP and algorithm mismatches both flag the DSP upload, because
							// QueryCALDAVIOVersion derives both fields from the same DSP resource
							// name.
							switch(i)
							{
								case 0:
									_doDspUpload = true;
									break;
								case 1:
									_doDspUpload = true;
									break;
								case 2:	
									_doFpgaUpload = true;
									break;
								case 3:
									// The sensor may report the FPAA_NEW build instead of the
									// standard FPAA build. If it matches that, the displayed CALDAVIO
									// FPAA field is replaced so the details table shows no
									// mismatch, and no FPAA upload is flagged.
									if (_sensorFieldsArr[i] == _caldavioFieldsArr[4])
									{
										_caldavioFieldsArr[3] = _caldavioFieldsArr[4];
										// continue skips both the incompatible assignment and the
										// age comparison, so this field alone leaves the status
										// compatible.
										continue;
									}
									else
									{
										_doFpaaUpload = true;
									}
									break;
							}

							status = CompatibilityStatus.incompatible;

							// These parsed parts only feed _caldavioVersionOlder; they do not
							// change the status or the upload flags.
							int caldavioMajor = 0;
							int sensorMajor = 0;
							int caldavioMinor = 0;
							int caldavioBugfix1 = 0;
							int caldavioBugfix2 = 0;
							int sensorMinor = 0;
							int sensorBugfix1 = 0;
							int sensorBugfix2 = 0;

							if (i == 0)	// If DSP code
							{
								// The length guards leave a part at 0 for short strings, so an
								// empty field compares as lower than any parsed value.
								if (_caldavioFieldsArr[i].Length > 4)
								{
									// Digits are read in base 10 here. A substring with any other
									// character throws FormatException, which the catch below
									// turns into incompatible.
									caldavioMajor = Convert.ToInt16(_caldavioFieldsArr[i].Substring(0,3), 10);
								}
								if (_caldavioFieldsArr[i].Length > 7)
								{
									caldavioMinor = Convert.ToInt16(_caldavioFieldsArr[i].Substring(0,2), 10);
									caldavioBugfix1 = Convert.ToInt16(_caldavioFieldsArr[i].Substring(3,2), 10);
									caldavioBugfix2 = Convert.ToInt16(_caldavioFieldsArr[i].Substring(5,2), 10);
								}
								// The sensor DSP string ending in "0" selects the parse layout
								// that matches the CALDAVIO field. Other strings use the offsets and
								// hex bugfix digit below.
								if (_sensorFieldsArr[0].EndsWith("0"))
								{
									if (_sensorFieldsArr[i].Length > 4)
									{
										sensorMajor = Convert.ToInt16(_sensorFieldsArr[i].Substring(0,3), 10);
									}

									if (_sensorFieldsArr[i].Length > 7)
									{
										sensorMinor = Convert.ToInt16(_sensorFieldsArr[i].Substring(0,2), 10);
										sensorBugfix1 = Convert.ToInt16(_sensorFieldsArr[i].Substring(3,2), 10);
										sensorBugfix2 = Convert.ToInt16(_sensorFieldsArr[i].Substring(5,2), 10);
									}
								}
								else
								{
									// In this layout the major is the first two characters, the
									// minor sits at 3 to 4, bugfix1 is one hex digit at 5 and
									// bugfix2 sits at 6 to 7. For example, "12345678" gives major
									// 12, minor 45, bugfix1 6 and bugfix2 78.
									if (_sensorFieldsArr[i].Length > 2)
									{
										sensorMajor = Convert.ToInt16(_sensorFieldsArr[i].Substring(0,2), 10);
									}

									if (_sensorFieldsArr[i].Length > 7)
									{
										sensorMinor = Convert.ToInt16(_sensorFieldsArr[i].Substring(3,2), 10);
										sensorBugfix1 = Convert.ToInt16(_sensorFieldsArr[i].Substring(5,1), 16);
										sensorBugfix2 = Convert.ToInt16(_sensorFieldsArr[i].Substring(6,2), 10);
									}
								}

								// legacy only if the CALDAVIO major is greater than the sensor major
								// and the sensor major is below 20
								HDDriver.IsLegacy = false;

								// Example: embedded major 250 against sensor major 12 marks the
								// embedded build newer, and because 12 < 20 the driver becomes
								// legacy.
								if (caldavioMajor > sensorMajor)
								{
									_caldavioVersionOlder = false;

									if (sensorMajor < 20)
									{
										HDDriver.IsLegacy = true;
									}
								}
								else if (caldavioMajor < sensorMajor)
								{
									_caldavioVersionOlder = true;
								}
								else if (caldavioMajor == sensorMajor)
								{
									// With equal majors, minor, bugfix1 and bugfix2 are compared
									// in that order. For example, 45/6/78 against 45/6/79 marks
									// the embedded build older.
									if ((caldavioMinor < sensorMinor) ||
										((caldavioMinor == sensorMinor) && (caldavioBugfix1 < sensorBugfix1)) ||
										((caldavioMinor == sensorMinor) && (caldavioBugfix1 == sensorBugfix1) && (caldavioBugfix2 < sensorBugfix2)))
									{
										_caldavioVersionOlder = true;
									}
								}
							}

							if (i == 1)	// If algorithm
							{
								// Both algorithm fields must be plain decimal text; anything else
								// throws FormatException, which the catch turns into incompatible.
								caldavioMajor = Convert.ToInt32(_caldavioFieldsArr[i], 10);

								// The sensor's algorithm is parsed and compared only when the
								// sensor DSP string ends in "0".
								if (_sensorFieldsArr[0].EndsWith("0"))
								{
									sensorMajor =  Convert.ToInt32(_sensorFieldsArr[i], 10);

									if (caldavioMajor < sensorMajor)
									{
										_caldavioVersionOlder = true;
									}
								}
							}

							// FPAA compares only minor, bugfix1 and bugfix2, at offsets 3 to 4, 5
							// (hex) and 6 to 7; the major stays 0 on both sides.
							if (i == 3)	// If FPAA
							{
								if (i == 3)
								{
									if (_caldavioFieldsArr != null)
									{
										if (_caldavioFieldsArr[i].Length > 7)
										{
											caldavioMinor = Convert.ToInt16(_caldavioFieldsArr[i].Substring(3,2), 10);
											caldavioBugfix1 = Convert.ToInt16(_caldavioFieldsArr[i].Substring(5,1), 16);
											caldavioBugfix2 = Convert.ToInt16(_caldavioFieldsArr[i].Substring(6,2), 10);
										}
									}
								
									if (_sensorFieldsArr != null)
									{
										if (_sensorFieldsArr[i].Length > 7)
										{
											sensorMinor = Convert.ToInt16(_sensorFieldsArr[i].Substring(3,2), 10);
											sensorBugfix1 = Convert.ToInt16(_sensorFieldsArr[i].Substring(5,1), 16);
											sensorBugfix2 = Convert.ToInt16(_sensorFieldsArr[i].Substring(6,2), 10);
										}
									}
								}
								
								if ((caldavioMinor < sensorMinor) ||
									((caldavioMinor == sensorMinor) && (caldavioBugfix1 < sensorBugfix1)) ||
									((caldavioMinor == sensorMinor) && (caldavioBugfix1 == sensorBugfix1) && (caldavioBugfix2 < sensorBugfix2)))
								{
									_caldavioVersionOlder = true;
								}
							}

							// FPGA reads minor at 4 to 5, bugfix1 as one hex digit at 6 and
							// bugfix2 at 7. For example, "ABCD1234" gives 12, 3 and 4.
							if (i == 2)	// If FPGA
							{
								if (_caldavioFieldsArr != null)
								{
									if (_caldavioFieldsArr[i].Length > 7)
									{
										caldavioMinor = Convert.ToInt16(_caldavioFieldsArr[i].Substring(4,2), 10);
										caldavioBugfix1 = Convert.ToInt16(_caldavioFieldsArr[i].Substring(6,1), 16);
										caldavioBugfix2 = Convert.ToInt16(_caldavioFieldsArr[i].Substring(7,1), 10);
									}
								}
								
								if (_sensorFieldsArr != null)
								{
									if (_sensorFieldsArr[i].Length > 7)
									{
										sensorMinor = Convert.ToInt16(_sensorFieldsArr[i].Substring(4,2), 10);
										sensorBugfix1 = Convert.ToInt16(_sensorFieldsArr[i].Substring(6,1), 16);
										sensorBugfix2 = Convert.ToInt16(_sensorFieldsArr[i].Substring(7,1), 10);
									}
								}
								
								if ((caldavioMinor < sensorMinor) ||
									((caldavioMinor == sensorMinor) && (caldavioBugfix1 < sensorBugfix1)) ||
									((caldavioMinor == sensorMinor) && (caldavioBugfix1 == sensorBugfix1) && (caldavioBugfix2 < sensorBugfix2)))
								{
									_caldavioVersionOlder = true;
								}
							}
						}
					}
				}
				else
				{
					// FetchSensorVersion writes the sensor fields before the FPAA-type query. If
					// only that query fails, the table shows sensor values but the result is still
					// incompatible.
					status = CompatibilityStatus.incompatible;
				}
			}
			catch(Exception)
			{
				status = CompatibilityStatus.incompatible;
			}
			return status;
		}

		/// <summary>
		/// Scans the assembly's resource names for the four firmware folders, keeps each full name
		/// for upload and cuts a version string out of the file name. If a folder holds several
		/// matches, the one seen last before the loop stops wins.
		/// </summary>
		void QueryCALDAVIOVersion()
		{
			string caldavioDSPVer = "";
			string caldavioAlgVer = "";
			string caldavioFPGAVer = "";
			string caldavioFPAAVer = "";
			string caldavioFPAANewVer = "";
			string[] resArr = Assembly.GetExecutingAssembly().GetManifestResourceNames();
			for(int i = 0; i < resArr.Length; i++)
			{
				if (resArr[i].StartsWith("SSMHDCommunication.SSHD_Firmware.DSP.SSHD_DSP"))
				{
					_dspFile = caldavioDSPVer = resArr[i];
					caldavioDSPVer = caldavioDSPVer.Replace("_Diag", "");
					// 48 characters is the 45-character matched prefix plus three more.
					caldavioDSPVer = caldavioDSPVer.Remove(0, 48);							// remove prefix
					// A '.' at index 2 is dropped, so "12.3…" and "123…" give the same digits.
					if (caldavioDSPVer.IndexOf('.') == 2)
					{
						caldavioDSPVer = caldavioDSPVer.Remove(2, 1);
					}
					// The algorithm field is cut from the same remaining name as the DSP field.
					caldavioAlgVer = caldavioDSPVer;

					// The remaining name must have 21 characters: 8 hex DSP digits, one separator,
					// 8 algorithm characters and a 4-character extension. A shorter name makes
					// Remove throw, and CheckCompatibility catches that.
					caldavioDSPVer = caldavioDSPVer.Remove(8, 13);							// remove bugfix
					caldavioAlgVer = caldavioAlgVer.Remove(0, 9);								// remove DDDDDdddd
					caldavioAlgVer = caldavioAlgVer.Remove(8, 4);								// remove extension

					// convert to the encoding the sensor reports
					UInt32 versionDSPInt = Convert.ToUInt32(caldavioDSPVer, 16);
					UInt32 highByte = versionDSPInt >> 24;
					UInt32 secondByte = (versionDSPInt & 0x000ffff0) >> 4;
					secondByte -= (0u - (secondByte >> 12)) & 0x00000600;
					highByte = (highByte << 12) | secondByte;
					versionDSPInt >>= 20;
					versionDSPInt <<= 20;
					versionDSPInt |= highByte;
					caldavioDSPVer = versionDSPInt.ToString("x8");
				}
				
				if (resArr[i].StartsWith("SSMHDCommunication.SSHD_Firmware.FPGA.SSHD_FPGA"))
				{
					_fpgaFile = caldavioFPGAVer = resArr[i];
					// 50 is the 47-character prefix plus three more. Remove(8, 4) then keeps the
					// eight characters before a 4-character extension.
					caldavioFPGAVer = caldavioFPGAVer.Remove(0, 50);			// remove prefix
					caldavioFPGAVer = caldavioFPGAVer.Remove(8, 4);			// remove extension
				}

				// This prefix does not match FPAA_NEW names, because in those names "FPAA" is
				// followed by '_' rather than '.'.
				if (resArr[i].StartsWith("SSMHDCommunication.SSHD_Firmware.FPAA.SSHD_FPAA"))
				{
					_fpaaFile = caldavioFPAAVer = resArr[i];
					caldavioFPAAVer = caldavioFPAAVer.Remove(0, 50);			// remove prefix
					caldavioFPAAVer = caldavioFPAAVer.Remove(8, 4);			// remove extension
				}

				if (resArr[i].StartsWith("SSMHDCommunication.SSHD_Firmware.FPAA_NEW.SSHD_FPAA"))
				{
					_fpaaNewFile = caldavioFPAANewVer = resArr[i];
					// 54 is the 51-character FPAA_NEW prefix plus three more.
					caldavioFPAANewVer = caldavioFPAANewVer.Remove(0, 54);			// remove prefix
					caldavioFPAANewVer = caldavioFPAANewVer.Remove(8, 4);			// remove extension
				}

				// The scan stops once all four folders are found. A folder with no match leaves ""
				// in its field, which then differs from the sensor's value.
				if ((caldavioDSPVer != "") && (caldavioFPGAVer != "") && (caldavioFPAAVer != "") && (caldavioFPAANewVer != ""))
				{
					break;
				}
			}

			_caldavioFieldsArr[0] = caldavioDSPVer;
			_caldavioFieldsArr[1] = caldavioAlgVer;
			_caldavioFieldsArr[2] = caldavioFPGAVer;
			_caldavioFieldsArr[3] = caldavioFPAAVer;
			_caldavioFieldsArr[4] = caldavioFPAANewVer;
		}

		/// <summary>
		/// Returns true only when the version message succeeds and, for sensors at or above the
		/// threshold below, the FPAA-type query also succeeds.
		/// </summary>
		bool FetchSensorVersion()
		{
			VersionInformationMsg versionMsg = new VersionInformationMsg();
			if (versionMsg.Communicate())
			{
				// The DSP revision is read as hex and stored in the driver. Non-hex text throws,
				// and CheckCompatibility catches it.
				HDDriver.SensorDigitalVersion = Convert.ToInt32(versionMsg.DSPCodeRev, 16);

				_sensorFieldsArr[0] = versionMsg.DSPCodeRev;
				_sensorFieldsArr[1] = versionMsg.AlgorithmRev;
				_sensorFieldsArr[2] = versionMsg.FPGAVersion;
				_sensorFieldsArr[3] = versionMsg.FPAAVersion;

				// Only sensors whose DSP revision, read as hex, is at least this value are asked
				// which FPAA type they carry.
				if (HDDriver.SensorDigitalVersion >= 0x42018A19)
				{
					IsNewFpaaMsg isNewFpaaMsg = new IsNewFpaaMsg();
					if (isNewFpaaMsg.Communicate())
					{
						isNewFpaa = isNewFpaaMsg.NewFpaa;
						return true;
					}

					return false;
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Draws everything into _bitmap and copies it to the screen with one DrawImage.
		/// OnPaintBackground, which runs before this, creates the bitmap when it is missing.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics offScreen = Graphics.FromImage(_bitmap);

			PaintEventArgs e2 = new PaintEventArgs(offScreen, e.ClipRectangle);

			base.OnPaint(e2);

			Font labelFont = new Font("Tahoma", 8, FontStyle.Bold);

			// A grey frame 2 pixels wider than the panel on each side: the panel is at 11,11 with
			// size 212x125, and the frame is at 9,9 with size 216x129.
			BaseGlobals.FillRectangle(offScreen, Color.FromArgb(192, 192, 192), 9, 9, 216, 129, true);
			_panel.Update();

			if (_progressCtrl.Visible)
			{
				// The percentage text sits at 108,160, the same region RefreshGraphics invalidates
				// when progress changes.
				BaseGlobals.DrawString(offScreen, _progressCtrl.Percentage + "%", labelFont, Color.White, 108, 160, true);
			}

			// draw the details if action turned on the large panel
			if (_showDetails)
			{
				Color bkColor = Color.FromArgb(211, 211, 211);
				BaseGlobals.FillRectangle(offScreen, bkColor, 11, 190, 69, 15, true);
				BaseGlobals.FillRectangle(offScreen, bkColor, 11, 206, 69, 15, true);
				BaseGlobals.FillRectangle(offScreen, bkColor, 11, 222, 69, 15, true);
				BaseGlobals.FillRectangle(offScreen, bkColor, 11, 238, 69, 15, true);

				BaseGlobals.FillRectangle(offScreen, bkColor, 81, 174, 71, 15, true);
				BaseGlobals.FillRectangle(offScreen, bkColor, 153, 174, 71, 15, true);

				_digitalLbl.OnDraw(offScreen, true);
				_algorithmLbl.OnDraw(offScreen, true);
				_fpgaLbl.OnDraw(offScreen, true);
				_fpaaLbl.OnDraw(offScreen, true);
				_softwareLbl.OnDraw(offScreen, true);
				_sensorLbl.OnDraw(offScreen, true);

				// Row i is drawn at y = 190 + 16 * i. Pairs that differ get a red fill with white
				// text. The FPAA row matches when CheckCompatibility has copied FPAA_NEW into
				// index 3.
				for(int i = 0; i < 4; i++)
				{
					Color textColor = Color.Black;
					Color multiFillColor = Color.White;

					string caldavioField = _caldavioFieldsArr[i];
					string sensorField = _sensorFieldsArr[i];

					if (caldavioField != sensorField)
					{
						textColor = Color.White;
						multiFillColor = Color.Red;
					}

					BaseGlobals.FillRectangle(offScreen, multiFillColor, 81, 190 + (i * 16), 71, 15, true);
					BaseGlobals.FillRectangle(offScreen, multiFillColor, 153, 190 + (i * 16), 71, 15, true);

					BaseGlobals.DrawString(offScreen, caldavioField, labelFont, textColor, 87, 190 + (i * 16), true);
					BaseGlobals.DrawString(offScreen, sensorField, labelFont, textColor, 159, 190 + (i * 16), true);
				}
			}

			e.Graphics.DrawImage(_bitmap, 0, 0);
			offScreen.Dispose();
		}

		/// <summary>
		/// Creates _bitmap at the form's current size on first use and clears it to BackColor
		/// before the base background painting runs into it.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			if (_bitmap == null)
			{
				_bitmap = new Bitmap(Width, Height);
			}

			Graphics offScreen = Graphics.FromImage(_bitmap);
			PaintEventArgs e2 = new PaintEventArgs(offScreen, e.ClipRectangle);
			offScreen.Clear(BackColor);

			base.OnPaintBackground(e2);
			offScreen.Dispose();
		}
		//---------------------------------------------------------------------
		private void PanelPaint(object sender, PaintEventArgs e)
		{
			Graphics gr = e.Graphics;
			
			BaseGlobals.DrawIcon(gr, _sensorPdaIcon, 5, 10, false, true);

			CompatibilityStatus status = _status;

			// A file error is painted as the stage that failed, so the panel keeps its installing
			// view while TimerTick shows the error dialog.
			if (_status == CompatibilityStatus.dspFileError)
			{
				status = CompatibilityStatus.upgradeDsp;
			}

			if (_status == CompatibilityStatus.fpgaFileError)
			{
				status = CompatibilityStatus.upgradeFpga;
			}

			if (_status == CompatibilityStatus.fpaaFileError)
			{
				status = CompatibilityStatus.upgradeFpaa;
			}

			// Statuses with no case here, such as failure, leave the message and controls as they
			// were last set.
			switch(status)
			{
				case CompatibilityStatus.incompatible:
					_messageLbl.Text = SSMHDStrings.STR("The sensor's embedded software may NOT be compatible with this version of SmartSensor Manager.");

					BaseGlobals.DrawIcon(gr, _redXIcon, 15, 20, false, true);

					_installBtn.Visible = true;
					// Recheck sits on the left beside Install here. In the compatible case Install
					// is hidden and Recheck moves to x 70.
					_recheckBtn.Bounds = BaseGlobals.MultiAdjust(6, 100, 62, 20, true, true, false);
					_recheckBtn.Visible = true;
					_cancelBtn.Visible = false;
					_closeBtn.Visible = true;
					_detailsBtn.Visible = true;
					_progressCtrl.Visible = false;

					_installBtn.Enabled = true;
					_recheckBtn.Enabled = true;
					_detailsBtn.Enabled = true;
					_closeBtn.Enabled = true;
					break;
				
				case CompatibilityStatus.compatible:
					_messageLbl.Text = SSMHDStrings.STR("The sensor's embedded software is compatible with this version of SmartSensor Manager.");
					_installBtn.Visible = false;
					_recheckBtn.Bounds = BaseGlobals.MultiAdjust(70, 100, 62, 20, true, true, false);
					_recheckBtn.Visible = true;
					_cancelBtn.Visible = false;
					_closeBtn.Visible = true;
					_detailsBtn.Visible = true;
					_progressCtrl.Visible = false;

					_installBtn.Enabled = true;
					_recheckBtn.Enabled = true;
					_detailsBtn.Enabled = true;
					_closeBtn.Enabled = true;
					break;
				
				case CompatibilityStatus.upgradeDsp:
					_messageLbl.Text = SSMHDStrings.STR("\n\nInstalling digital and algorithm software.");

					BaseGlobals.DrawIcon(gr, _uploadSwishIcon, 12, 22, false, true);

					_installBtn.Visible = false;
					_recheckBtn.Visible = false;
					_cancelBtn.Visible = true;
					_closeBtn.Visible = false;
					_detailsBtn.Visible = false;
					_progressCtrl.Visible = true;
					break;
				
				case CompatibilityStatus.upgradeFpga:
					_messageLbl.Text = SSMHDStrings.STR("\n\nInstalling FPGA software.");

					BaseGlobals.DrawIcon(gr, _uploadSwishIcon, 12, 22, false, true);

					_installBtn.Visible = false;
					_recheckBtn.Visible = false;
					_cancelBtn.Visible = true;
					_closeBtn.Visible = false;
					_detailsBtn.Visible = false;
					_progressCtrl.Visible = true;
					break;
				
				case CompatibilityStatus.upgradeFpaa:
					_messageLbl.Text = SSMHDStrings.STR("\n\nInstalling FPAA software.");

					BaseGlobals.DrawIcon(gr, _uploadSwishIcon, 12, 22, false, true);

					_installBtn.Visible = false;
					_recheckBtn.Visible = false;
					_cancelBtn.Visible = true;
					_closeBtn.Visible = false;
					_detailsBtn.Visible = false;
					_progressCtrl.Visible = true;
					break;
				
				case CompatibilityStatus.reset:
					_messageLbl.Text = SSMHDStrings.STR("\n\nResetting sensor...");
					_installBtn.Visible = false;
					_recheckBtn.Visible = false;
					_cancelBtn.Visible = false;
					_closeBtn.Visible = false;
					_detailsBtn.Visible = false;
					_progressCtrl.Visible = false;
					break;

				// query disables the buttons rather than hiding them, so their visibility stays as
				// the previous state left it.
				case CompatibilityStatus.query:
					_messageLbl.Text = SSMHDStrings.STR("\n\nQuerying sensor version information...");
					BaseGlobals.DrawIcon(gr, _questionIcon, 15, 20, false, true);
					_cancelBtn.Visible = false;
					_progressCtrl.Visible = false;
					_installBtn.Enabled = false;
					_recheckBtn.Enabled = false;
					_detailsBtn.Enabled = false;
					_closeBtn.Enabled = false;
					break;

				case CompatibilityStatus.dspSuccess:
					_messageLbl.Text = SSMHDStrings.STR("\n\nDigital and algorithm software installed!");
					_installBtn.Visible = false;
					_recheckBtn.Visible = false;
					_cancelBtn.Visible = false;
					_closeBtn.Visible = false;
					_detailsBtn.Visible = false;
					_progressCtrl.Visible = false;
					break;

				case CompatibilityStatus.fpgaSuccess:
					_messageLbl.Text = SSMHDStrings.STR("\n\nFPGA software installed!");
					_cancelBtn.Visible = false;
					_progressCtrl.Visible = false;
					_installBtn.Enabled = false;
					_recheckBtn.Enabled = false;
					_detailsBtn.Enabled = false;
					_closeBtn.Enabled = false;
					break;
				
				case CompatibilityStatus.upgradeSuccess:
					_messageLbl.Text = SSMHDStrings.STR("\n\nUpgrade completed successfully!");
					_cancelBtn.Visible = false;
					_progressCtrl.Visible = false;
					_installBtn.Enabled = false;
					_recheckBtn.Enabled = false;
					_detailsBtn.Enabled = false;
					// After success only Close stays enabled.
					_closeBtn.Enabled = true;
					break;
			}
		}

		//---------------------------------------------------------------------
		private void CancelBtnClick(object sender, EventArgs e)
		{
			// Close goes through FormClosing, which asks for confirmation during an upgrade.
			Close();
		}

		private void FormClosing(object sender, CancelEventArgs e)
		{
			if ((_status == CompatibilityStatus.upgradeDsp) ||
				(_status == CompatibilityStatus.upgradeFpga) ||
				(_status == CompatibilityStatus.upgradeFpaa))
			{
				MessageDlg msg = new MessageDlg(SSMHDStrings.STR("Do you really want to cancel upgrade?"), MessageDlg.MessageDlgButtons.YesNo, true, this.ActualBounds);
				msg.Text = "Warning!";
				msg.Icon = Icon;

				DialogResult result;
				if (_overrideClose)
				{
					result = DialogResult.Yes;
				}
				else
				{
					result = msg.ShowDialog();
				}

				if (result == DialogResult.Yes)
				{
					// Repaints before the blocking wait below.
					Update();
					Cursor.Current = Cursors.WaitCursor;

					// The driver's cancel flag is raised before TerminateInstall waits for the
					// worker to finish.
					HDDriver.CancelUpload = true;
					
					// Blocks the UI thread until the worker sets _installThreadKilled.
					TerminateInstall();

					Cursor.Current = Cursors.Default;

					// Stops the polling timer so no tick runs while the form closes.
					if (_timer != null)
					{
						_timer.Enabled = false;
						_timer.Dispose();
						_timer = null;
					}
				}
				else
				{
					e.Cancel = true;
				}
			}

			// don't allow a close when reseting
			if ((_status == CompatibilityStatus.reset) ||
				(_status == CompatibilityStatus.query))
			{
				e.Cancel = true;
			}
		}

		private void CloseBtnClick(object sender, EventArgs e)
		{
			Close();
		}

		private void InstallBtnClick(object sender, EventArgs e)
		{
			// Collapses the details table before installing; BeginInstall also resets the button
			// text.
			if (_detailsBtn.Text == SSMHDStrings.STR("<< Hide"))
			{
				DetailsBtnClick(null, null);
			}

			if (_caldavioFieldsArr[1].StartsWith("D") && !_sensorFieldsArr[1].StartsWith("D"))	// if the Alg will be Diag but the Alg is not Diag in the sensor
			{
				string message = SSMHDStrings.STR("You are about to convert the sensor firmware to a diagnostic version. Continue?");
				if (_caldavioVersionOlder)
				{
					message = SSMHDStrings.STR("You are about to downgrade and convert the sensor firmware to a diagnostic version. Continue with downgrade and conversion?");
				}
				MessageDlg msg = new MessageDlg(message, MessageDlg.MessageDlgButtons.OKCancel, true, this.ActualBounds, 0, 170, 190);
				msg.Text = SSMHDStrings.STR("Warning!");
				msg.Icon = Icon;
				msg.ShowDialog();
				// Repaints the area the dialog covered.
				Invalidate(msg.Bounds);
				Update();

				if (msg.Result == true)
				{
					BeginInstall();
				}
			}
			else if (!_caldavioFieldsArr[1].StartsWith("D") && _sensorFieldsArr[1].StartsWith("D"))	// if the alg will become not diag but it is in the sensor
			{
				if (_caldavioVersionOlder)
				{
					MessageDlg msg = new MessageDlg(SSMHDStrings.STR("You are about to downgrade the sensor firmware to an older version. Continue?"), MessageDlg.MessageDlgButtons.OKCancel, true, this.ActualBounds, 0, 170, 190);
					msg.Text = SSMHDStrings.STR("Warning!");
					msg.Icon = Icon;
					msg.ShowDialog();
					Invalidate(msg.Bounds);
					Update();

					if (msg.Result == true)
					{
						BeginInstall();
					}
				}
				else
				{
					BeginInstall();
				}
			}
			else if (_caldavioVersionOlder)	// Not converting a diag. to non - diag. and not converting from non - diag. to diag.
			{
				MessageDlg msg = new MessageDlg(SSMHDStrings.STR("You are about to downgrade the sensor firmware to an older version. Continue?"), MessageDlg.MessageDlgButtons.OKCancel, true, this.ActualBounds, 0, 170, 190);
				msg.Text = SSMHDStrings.STR("Warning!");
				msg.Icon = Icon;
				msg.ShowDialog();
				Refresh();

				if (msg.Result == true)
				{
					BeginInstall();
				}
			}
			else
			{
				BeginInstall();
			}
		}

		//---------------------------------------------------------------------
		public int CommandlineInstall()
		{
			BeginInstall();
			return 0;
		}
		
		private void BeginInstall()
		{
			// Resets progress and hides the details before the first refresh of the new install.
			_installProgress = 0;
			_detailsBtn.Text = SSMHDStrings.STR("Details >>");
			_showDetails = false;
			// Set to upgradeDsp even when no DSP upload is flagged; the worker updates it as it
			// reaches each stage.
			_status = CompatibilityStatus.upgradeDsp;
			RefreshGraphics();

			_firmwareInstallThread = new Thread(new ThreadStart(FirmwareInstallThread));
			// Both flags are cleared before Start, so the worker does not see a stale stop request
			// from an earlier install.
			_killInstallThread = false;
			_installThreadKilled = false;
			_firmwareInstallThread.Start();

			// Start the timer that monitors the upload process
			if (_timer == null)
			{
				// The timer is created once and reused across installs, so Tick is attached only
				// once.
				_timer = new Timer();
				_timer.Tick += new EventHandler(this.TimerTick);
			}

			// A 30 ms poll. TimerTick lengthens the interval after a success, and this line resets
			// it for a new install.
			_timer.Interval = 30;
			_timer.Enabled = true;
		}

		//---------------------------------------------------------------------
		private void TerminateInstall()
		{
			// Each pass takes the mutex and sets the stop flag, then keeps polling until the
			// worker marks itself finished. Because the worker checks the flag only between
			// stages, a stage in progress runs to its end first.
			while(_installThreadKilled == false)
			{
				_installMutex.WaitOne();
				if (_killInstallThread == false)
				{
					_killInstallThread = true;
				}
				else
				{
					if (_installThreadKilled == true)
					{
						_installMutex.ReleaseMutex();
						break;
					}
				}
				_installMutex.ReleaseMutex();
			}

			// Both flags are cleared so the next BeginInstall starts from a known state.
			_killInstallThread = false;
			_installThreadKilled = false;
		}

		//---------------------------------------------------------------------
		private void TimerTick(object sender, EventArgs e)
		{
			// The timer is disabled on entry so a modal dialog shown inside this handler cannot
			// let another tick run. restartTimer decides whether it resumes.
			_timer.Enabled = false;
			bool restartTimer = true;

			_installMutex.WaitOne();
			CompatibilityStatus	status	= _status;
			_installMutex.ReleaseMutex();

			// query is reached after a successful install. It triggers one recheck, and then
			// polling stops.
			if (status == CompatibilityStatus.query)
			{
				RecheckBtnClick(null, null);
				_timer.Enabled = false;
				restartTimer = false;
			}

			// While resetting, a 1-second timer counts seconds for the message. It is created once
			// and disposed when the status leaves reset.
			if (status == CompatibilityStatus.reset)
			{
				if (_resetTimer == null)
				{
					_resetTimer = new Timer();
					_resetTimer.Tick += new EventHandler(this.ResetTimerTick);
					_resetTimer.Interval = 1000;
					_resetTimer.Enabled = true;
					_resetCnt = 0;
				}
			}
			else
			{
				if (_resetTimer != null)
				{
					_resetTimer.Enabled = false;
					_resetTimer.Dispose();
					_resetTimer = null;
				}
			}

			// Because of this condition, prevResult is always false, so both dialog answers
			// restore the cancel flag to false. Command-line updates close without asking.
			if ((status == CompatibilityStatus.failure) && (HDDriver.CancelUpload == false))
			{
				restartTimer = false;
				bool prevResult = HDDriver.CancelUpload;
				HDDriver.CancelUpload = true;

				MessageDlg msg = new MessageDlg(SSMHDStrings.STR("Upgrade failed!\n  Begin again?"), MessageDlg.MessageDlgButtons.YesNo, true, this.ActualBounds);
				msg.Text = SSMHDStrings.STR("Failed!");
				msg.Icon = Icon;

				if (HDDriver.CommandLineUpdate == false)
				{
					if (msg.ShowDialog() == DialogResult.Yes)
					{
						HDDriver.CancelUpload = prevResult;
						BeginInstall();
					}
					else
					{
						HDDriver.CancelUpload = prevResult;
						Close();
					}
				}
				else
				{
					Close();
				}
			}

			// For a file error, the user acknowledges it and the form closes. FormClosing does not
			// prompt, because file errors are not upgrade states.
			if ((status == CompatibilityStatus.dspFileError) && (HDDriver.CancelUpload == false))
			{
				restartTimer = false;
				_panel.Refresh();
				MessageDlg msg = new MessageDlg(SSMHDStrings.STR("DSP File Error!"), MessageDlg.MessageDlgButtons.OK, true, this.ActualBounds);
				msg.Text = SSMHDStrings.STR("Error!");
				msg.Icon = Icon;
				msg.ShowDialog();
				Close();
			}

			if ((status == CompatibilityStatus.fpgaFileError) && (HDDriver.CancelUpload == false))
			{
				restartTimer = false;
				_panel.Refresh();
				MessageDlg msg = new MessageDlg(SSMHDStrings.STR("FPGA File Error!"), MessageDlg.MessageDlgButtons.OK, true, this.ActualBounds);
				msg.Text = SSMHDStrings.STR("Error!");
				msg.Icon = Icon;
				msg.ShowDialog();
				Close();
			}

			if ((status == CompatibilityStatus.fpaaFileError) && (HDDriver.CancelUpload == false))
			{
				restartTimer = false;
				_panel.Refresh();
				MessageDlg msg = new MessageDlg(SSMHDStrings.STR("FPAA File Error!"), MessageDlg.MessageDlgButtons.OK, true, this.ActualBounds);
				msg.Text = SSMHDStrings.STR("Error!");
				msg.Icon = Icon;
				msg.ShowDialog();
				Close();
			}

			// During the FPAA stage, progress advances one step per tick and is capped at 100,
			// about 100 ticks from 0. UploadProgressHandler may also set it.
			if (status == CompatibilityStatus.upgradeFpaa)
			{
				_installMutex.WaitOne();
				if (_installProgress < 100)
				{
					if (++_installProgress > 100)
					{
						_installProgress = 100;
					}
				}
				_installMutex.ReleaseMutex();
			}

			// Success is handled in two ticks: the first lengthens the interval, and the next
			// acts. For command-line updates the form closes about 1 s later. Otherwise the status
			// becomes query after about 4 s, and the tick 4 s after that runs the recheck.
			if (status == CompatibilityStatus.upgradeSuccess)
			{
				if (HDDriver.CommandLineUpdate == true)
				{
					if (_timer.Interval != 1000)
					{
						_timer.Interval = 1000;
					}
					else
					{
						// Close is enabled first; FormClosing does not veto upgradeSuccess.
						_closeBtn.Enabled = true;
						Close();
					}
				}
				else
				{
					if (_timer.Interval != 4000)
					{
						_timer.Interval = 4000;
					}
					else
					{
						_status = CompatibilityStatus.query;
					}
				}
			}

			RefreshGraphics();

			if (restartTimer)
			{
				_timer.Enabled = true;
			}
		}

		//---------------------------------------------------------------------
		private void ResetTimerTick(object sender, EventArgs e)
		{
			// The text is set directly. PanelPaint rewrites the message only on the next panel
			// repaint, which RefreshGraphics triggers on a status change.
			_resetCnt++;
			_messageLbl.Text = SSMHDStrings.STR("\n\nResetting sensor\n(allow 20 seconds...") + _resetCnt + ")";
		}
		
		private void RefreshGraphics()
		{
			// Takes a snapshot of status and progress under the mutex, so the repaint logic below
			// uses one consistent pair.
			_installMutex.WaitOne();
			CompatibilityStatus	status	= _status;
			int								progress	= _installProgress;
			_installMutex.ReleaseMutex();

			if (_prevStatus != status)
			{
				// A new status restarts the progress bar at 0. The panel is repainted so
				// PanelPaint applies the new message and buttons.
				_progressCtrl.Percentage = 0;
				_prevStatus = _status;
				_panel.Invalidate();
				Update();
			}

			if (_progressCtrl.Percentage != progress)
			{
				_progressCtrl.Percentage = progress;
				_progressCtrl.Invalidate();
				_progressCtrl.Update();
				// Invalidates the region where OnPaint draws the percentage text.
				Invalidate(BaseGlobals.MultiAdjust(108, 160, 35, 12, true, true, true));
				Update();
			}
		}

		private void DetailsBtnClick(object sender, EventArgs e)
		{
			// Which view is showing is read from the button's translated text, so both strings
			// must come from the same SSMHDStrings lookup.
			if (_detailsBtn.Text == SSMHDStrings.STR("Details >>"))
			{
				_detailsBtn.Text = SSMHDStrings.STR("<< Hide");
				_showDetails = true;
				// This region covers the progress area and the details table.
				Invalidate(BaseGlobals.MultiAdjust(8, 126, 220, 140, true, true, true));
			}
			else
			{
				_detailsBtn.Text = SSMHDStrings.STR("Details >>");
				_showDetails = false;
				Invalidate(BaseGlobals.MultiAdjust(8, 126, 220, 140, true, true, true));
			}
			Update();
		}

		//---------------------------------------------------------------------
		private void RecheckBtnClick(object sender, EventArgs e)
		{
			// Runs on the UI thread. It first paints the querying view with a blank table, then
			// blocks on the sensor query and a 1.5 s pause, then repaints with the result.
			Cursor.Current = Cursors.WaitCursor;

			_status = CompatibilityStatus.query;
			for(int i = 0; i < 4; i++)
			{
				_sensorFieldsArr[i] =_caldavioFieldsArr[i] = "";
			}
			_caldavioFieldsArr[4] = "";
			_panel.Invalidate(BaseGlobals.MultiAdjust(5, 11, 52, 52, true, true, false));
			Invalidate(BaseGlobals.MultiAdjust(81, 190, 144, 64, true, true, true));
			Update();

			_status = CheckCompatibility();
			Thread.Sleep(1500);

			Cursor.Current = Cursors.Default;
			_panel.Invalidate(BaseGlobals.MultiAdjust(5, 11, 52, 52, true, true, false));
			Invalidate(BaseGlobals.MultiAdjust(81, 190, 144, 64, true, true, true));
			Update();
		}
		
		private void FirmwareInstallThread()			
		{
			// Stays true while each stage succeeds. A false value skips the later stages and ends
			// in failure.
			bool maintainThread = true;
			// Pinging is suspended for the whole install and resumed at the very end.
			HDDriver.SuspendPing = true;
			Assembly thisExe = Assembly.GetExecutingAssembly();
			Stream firmwareResource;

			#region DSP UPLOAD

			// perform DSP upload
			if (_doDspUpload)
			{
				_installMutex.WaitOne();
				_status = CompatibilityStatus.upgradeDsp;
				_installMutex.ReleaseMutex();

				// This expects the CALDAVIO DSP field to hold at least 7 hex digits, as
				// QueryCALDAVIOVersion writes it, in the form major(2), one skipped digit, minor(2),
				// bugfix(2). An empty field throws here on the worker thread.
				int caldavioMajor = Convert.ToInt32(_caldavioFieldsArr[0].Substring(0,2), 16);
				int caldavioMinor = Convert.ToInt32(_caldavioFieldsArr[0].Substring(3,2), 16);
				int caldavioBugfix = Convert.ToInt32(_caldavioFieldsArr[0].Substring(5,2), 16);
				DSPCodeUploadMsg dspCodeUploadMsg = new DSPCodeUploadMsg(caldavioMajor,caldavioMinor,caldavioBugfix);

				// Sends the parsed version numbers before the file upload begins.
				dspCodeUploadMsg.Communicate();
								
				firmwareResource = thisExe.GetManifestResourceStream(_dspFile);
				DSPCodeUploadMsg dspFileUploadMsg = new DSPCodeUploadMsg(firmwareResource, firmwareResource.Length);
				// A resource the upload message cannot prepare sets the DSP file error, and
				// TimerTick reports it.
				if (!dspFileUploadMsg.IsDataReady)
				{
					_status = CompatibilityStatus.dspFileError;
					maintainThread = false;
				}
				else
				{
					dspFileUploadMsg.UploadProgress += new BaseUpgradeMsg.UploadEvent(this.UploadProgressHandler);
					// A reset reported by the upload puts the status in reset, and TimerTick then
					// starts the seconds counter.
					dspFileUploadMsg.SensorReset += new BaseUpgradeMsg.ResetEvent(this.HandleSensorResetAfterDSPUpgrade);
					dspFileUploadMsg.SensorDigitalVersion = _sensorFieldsArr[0];
					maintainThread = dspFileUploadMsg.Upload();
				}

				if (maintainThread)
				{
					_installMutex.WaitOne();
					_status = CompatibilityStatus.dspSuccess;
					_installProgress = 0;
					_installMutex.ReleaseMutex();
					// dspSuccess stays visible for 4 s before the next stage.
					Thread.Sleep(4 * 1000);
				}
			}
			#endregion

			#region FPGA UPLOAD
			
			// Check if we've been told to stop
			_installMutex.WaitOne();
			if (_killInstallThread == true)
			{
				maintainThread = false;
			}
			_installMutex.ReleaseMutex();

			// Perform FPGA upload, if desired
			if (maintainThread && _doFpgaUpload)
			{
				_installMutex.WaitOne();
				_installProgress = 0;
				_status = CompatibilityStatus.upgradeFpga;
				_installMutex.ReleaseMutex();

				firmwareResource = thisExe.GetManifestResourceStream(_fpgaFile);
				FPGAUploadMsg fpgaMsg = new FPGAUploadMsg(firmwareResource);
				if (!fpgaMsg.IsDataReady)
				{
					_status = CompatibilityStatus.fpgaFileError;
					maintainThread = false;
				}
				else
				{
					fpgaMsg.UploadProgress += new BaseUpgradeMsg.UploadEvent(this.UploadProgressHandler);
					fpgaMsg.SensorReset += new BaseUpgradeMsg.ResetEvent(this.HandleSensorResetAfterFPGAUpgrade);
					maintainThread = fpgaMsg.Upload();
				}

				if (maintainThread)
				{
					_installMutex.WaitOne();
					_status = CompatibilityStatus.fpgaSuccess;
					_installProgress = 0;
					_installMutex.ReleaseMutex();
					Thread.Sleep(4 * 1000);
				}
			}
			#endregion

			#region FPAA UPLOAD
			
			// Check if we've been told to stop
			_installMutex.WaitOne();
			if (_killInstallThread == true)
			{
				maintainThread = false;
			}
			_installMutex.ReleaseMutex();

			// Perform FPAA upload, if desired
			if (maintainThread && _doFpaaUpload)
			{
				_installMutex.WaitOne();
				_status = CompatibilityStatus.upgradeFpaa;
				_installProgress = 0;
				_installMutex.ReleaseMutex();

				// The FPAA type from the last FetchSensorVersion picks which embedded FPAA build
				// is sent.
				if (isNewFpaa)
				{
					firmwareResource = thisExe.GetManifestResourceStream(_fpaaNewFile);
				}
				else
				{
					firmwareResource = thisExe.GetManifestResourceStream(_fpaaFile);
				}

				FPAAUploadMsg fpaaMsg = new FPAAUploadMsg(firmwareResource as Stream);
				if (!fpaaMsg.IsDataReady)
				{
					_status = CompatibilityStatus.fpaaFileError;
					maintainThread = false;
				}
				else
				{
					fpaaMsg.UploadProgress += new BaseUpgradeMsg.UploadEvent(this.UploadProgressHandler);
					maintainThread = fpaaMsg.Upload();
					// The 4 s pause runs whatever the upload returned.
					Thread.Sleep(4 * 1000);
				}
			}
			#endregion

			#region SENSOR RESET MESSAGE
			// Status and _installThreadKilled change under one lock, so TerminateInstall and
			// TimerTick see both at once.
			_installMutex.WaitOne();
			if (maintainThread)
			{
				HDDriver.IsLegacy = false;

				// What we're talking about is not a legacy sensor - we know this because if it
				// were a legacy sensor, we wouldn't have (1) been able to upgrade this, and (2)
				// we wouldn't have gotten past the check when connecting to the sensor

				UpgradeBackupRestoreTool bkupRestore = new UpgradeBackupRestoreTool();

				GeneralConfigurationMsg gcmsg = new GeneralConfigurationMsg(HDMsg.AccessType.Read);
				// Up to 10 attempts to read the general configuration, stopping at the first
				// success.
				for(int i = 0; i < 10; i++)
				{
					if (gcmsg.Communicate())
					{
						break;		
					}
				}

				_status = CompatibilityStatus.upgradeSuccess;
			}
			else
			{
				_status = CompatibilityStatus.failure;
			}

			// Marks the worker as finished so TerminateInstall can return.
			_installThreadKilled = true;
			_installMutex.ReleaseMutex();

			HDDriver.SuspendPing = false;
			#endregion
		}

		private void UploadProgressHandler(int progress)
		{
			// Called from the upload message's progress event. It writes under the mutex because
			// TimerTick and RefreshGraphics read the value on the UI thread.
			_installMutex.WaitOne();
			_installProgress = progress;
			_installMutex.ReleaseMutex();
		}

		private void HandleSensorResetAfterDSPUpgrade(int delay)
		{
			// Switches to reset, so PanelPaint hides the buttons and TimerTick starts the seconds
			// counter.
			_status = CompatibilityStatus.reset;
		}

		private void HandleSensorResetAfterFPGAUpgrade(int delay)
		{
			_status = CompatibilityStatus.reset;
		}
	}
}
