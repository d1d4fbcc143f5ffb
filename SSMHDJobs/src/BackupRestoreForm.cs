/*
 * Backs up a radar sensor's configuration to a key-value file, restores it from that file or from
 * an older semicolon-delimited text file, and resets the sensor to factory defaults, all from one
 * Windows Forms screen. A backup sends one get message per configuration area and writes named
 * keys into a LoadSaveLog. A restore reads those keys back into set messages, sends them, and
 * saves to flash only if every area succeeded. Restore steps share state: LanePrep fills
 * _restorableLaneIndices for the later lane and tuning steps, and RestoreIDConfig records the
 * addressing that RebootSensor reapplies. HDDriver.SuspendPing is held high for each transfer, and
 * both file paths are remembered in the registry between sessions.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using HDProtocol;
using WxCommunication;
using SSMHDCommunication;
using LorvoRa;
using SSMHDLanguage;

namespace SSMHDJobs
{
	/// <summary>
	/// Summary description for BackupRestoreForm.
	/// </summary>
	public class BackupRestoreForm : BaseGroupForm
	{
		#region Private Members
		/// <summary>
		/// Root key handle passed to BaseRegistry under the subkey below. The constructor reads the
		/// remembered backup and restore paths through it, and OnClosing writes them back under the
		/// same value names.
		/// </summary>
		private const uint HKeyCurrentUser = 0x80000001;
		private const string ToolsRegistryKey = "Software\\OBDELIN\\SS125\\Tools";
		//Windows controls
		private CALDAVIOBaseButton _closeBtn;
		/// <summary>
		/// Action buttons, one per group frame. Each Click handler runs its whole operation,
		/// including every sensor message, before it returns, and shows a wait cursor in the
		/// meantime.
		/// </summary>
		private CALDAVIOBaseButton _backupBtn, _restoreBtn, _factoryBtn;
		private IconButton _browseRestoreButton, _browseBackupButton;
		/// <summary>
		/// Starts false and is set by the first OnPaint, which then adds the controls. The controls
		/// are therefore attached only after the form has painted once.
		/// </summary>
		private bool _loaded;
		/// <summary>
		/// One bold font shared by the buttons and text boxes. It is scaled through
		/// BaseGlobals.MultiAdjust like the bounds below. The two labels build their own unscaled
		/// font instead.
		/// </summary>
		private System.Drawing.Font _font;
		private CALDAVIOBaseLabel _backupFileLbl, _restoreFileLbl;
        /// <summary>
        /// File dialogs kept for the form's lifetime, so a second browse starts from the previous
        /// choice. Neither dialog reads or writes a file itself; each only fills its text box.
        /// </summary>
        private SaveFileDialog _browseBackup;
        private OpenFileDialog _browseRestore;
		/// <summary>
		/// Subnet and sensor ID taken from the ID-config request header before a restore sends new
		/// IDs. RebootSensor later hands them to the communication layer. Both stay zero, the int
		/// default, until an ID restore has run in this form.
		/// </summary>
		private int _changeSubnet, _changeSensorID;
		/// <summary>
		/// File lane numbers that the current restore will send, in ascending order. LanePrep fills
		/// the list, and the lane, lane-config and radar-tuning restore steps index through it.
		/// LanePrep must therefore run before any of them in the same restore pass.
		/// </summary>
		private List<int> _restorableLaneIndices;
        /// <summary>
        /// Fixes '.' as the decimal separator for every number written to or parsed from the file.
        /// For example, 12.5 is stored as "12.50" and parses back the same whatever the device's
        /// regional settings.
        /// </summary>
        private readonly System.Globalization.NumberFormatInfo _decimalFormat = new System.Globalization.NumberFormatInfo() { NumberDecimalSeparator = "." };
		#endregion

		#region Controls
		public PortalsPanel _portals;
		/// <summary>
		/// FileVersion read from the most recent restore file. An empty value is what selects the
		/// line-based text format.
		/// </summary>
		private string _version;
		private System.Windows.Forms.TextBox _backupFileTextBox;
		private System.Windows.Forms.TextBox _restoreFileTextBox;
		#endregion

		/// <summary>
		/// Initializes Menu.
		/// </summary>
		/// <param name="parent">Form that this will be housed in.</param>
		/// <param name="pos">Position on the parent form.</param>
		/// <param name="startIcon">true if this is an icon on the start page</param>
		/// <param name="taskbar">true if this generates an entry on WinCE taskbar</param>
		public BackupRestoreForm(ref Form parent, Point pos, bool startIcon, bool taskbar, bool sip)
			: base( ref parent, pos, startIcon, taskbar, sip)
		{
            //use background image in boxes
            ShowTitleBar = true;
            // Group frames draw the background image, and the border colour is set before any
            // child widgets are created.
            UseBackgroundImageInBoxes = true;
            //set border color
            this.BorderColor = Color.FromArgb(85, 85, 85);

            System.Reflection.Assembly myAssembly;
            myAssembly = System.Reflection.Assembly.GetExecutingAssembly();
            // Form and taskbar icons come from resources embedded in this assembly. The taskbar
            // icon is requested at 16 pixels passed through MultiAdjust.
            this.Icon = new Icon(myAssembly.GetManifestResourceStream("SSMHDJobs.ToolsJob.Graphics.backupRestore.ico"));
            _iconCE = new Icon(myAssembly.GetManifestResourceStream("SSMHDJobs.ToolsJob.Graphics.backupRestoreT.ico"),
                BaseGlobals.MultiAdjust(16, true, true), BaseGlobals.MultiAdjust(16, true, true));
            this.Text = SSMHDStrings.STR("Backup-Restore");
			
			//setup font
			_font = BaseGlobals.MultiAdjust(new System.Drawing.Font("Tahoma", 8, FontStyle.Bold), true, true);

			//initialize portal panel
			_portals = new PortalsPanel(new Rectangle(95, 299, 49, 13));
			_portals.ShowBackgroundImage = true;
			_portals.AddPortal("Portal7", new Point(2, 2), true);
            _portals.AddPortal("Portal8", new Point(21, 2), false);
            _portals.AddPortal("Portal9", new Point(39, 2), false);
            this.Controls.Add(_portals);

			//initialize close button
			_closeBtn = new CALDAVIOBaseButton();
			// The close button may grow downward up to the adjusted maximum width, so longer
			// translated captions stay inside the form.
			_closeBtn.MaxWidth = BaseGlobals.MultiAdjust(200, true, true);
			_closeBtn.GrowDirection = CALDAVIOBaseButton.Grow.down;
			_closeBtn.Text = SSMHDStrings.STR("Close");
			_closeBtn.Font = _font;
			_closeBtn.Bounds = BaseGlobals.MultiAdjust(3, 276, 54, 17, true, true, true);
			_closeBtn.BackColor = Color.LightGray;
			_closeBtn.Click += new System.EventHandler(CloseBtnClick);

            // Three group frames stacked 100 units apart, in the order backup, restore, factory
            // defaults. The widgets below use matching offsets. For example, the backup label sits
            // at y 13 and the restore label at y 113, each 8 units inside its frame.
            this.GroupBoxes = new Rectangle[]
			{
                //backup
				new Rectangle(6, 5, 223, 85),
                //restore
                new Rectangle(6, 105, 223, 85),
                //factory defaults
				new Rectangle(6, 205, 223, 50)
			};
			this.GroupColors = new Color[] { Color.Black, Color.Black, Color.Black };

            // The paths saved by the previous session's OnClosing are read before the dialogs are
            // built, so each dialog and its text box can start from them.
            BaseRegistry reg = new BaseRegistry(BaseGlobals.FullFramework);
            string backupFile = reg.GetString(HKeyCurrentUser, ToolsRegistryKey, "BackupFile");
            string restoreFile = reg.GetString(HKeyCurrentUser, ToolsRegistryKey, "RestoreFile");
			
            _browseBackup = new SaveFileDialog();
            _browseBackup.Filter = SSMHDStrings.STR("CALDAVIO Configuration Files") + " (*.ssc)|*.ssc";
            _browseBackup.FileName = backupFile;
			// Path.GetDirectoryName throws for malformed or over-long paths. Those exceptions are
			// swallowed, so the dialog keeps its default starting folder instead of failing the
			// form's construction.
			try
			{
                _browseBackup.InitialDirectory = Path.GetDirectoryName(backupFile);
			}
			catch(ArgumentException){}
			catch(PathTooLongException){}
            // RestoreDirectory puts the process's current directory back after the dialog closes,
            // so browsing does not change how relative paths resolve elsewhere.
            _browseBackup.RestoreDirectory = true;

            //get the close folder icon
            myAssembly = System.Reflection.Assembly.Load("LorvoRa");
            // The folder icon is loaded from another assembly's resources. The single Icon array
            // built here is shared by both browse buttons.
            Stream s = myAssembly.GetManifestResourceStream("LorvoRa.graphics.closeFolderT.ico");
            Icon[] buttonIcon = new Icon[1]
            {
                new Icon(s, BaseGlobals.MultiAdjust(16, true, true), BaseGlobals.MultiAdjust(16, true, true))
            };

            // Layout constants. Each text box is width (180) wide and size (17) tall. Each browse
            // button sits just right of its box at x 18 + 180 + 4 = 202 and is size - yOffset = 13
            // tall.
            int size = 17;
            int width = 180;
            int yOffset = 4;

			//initialize _browseBackupButton
			_browseBackupButton = new IconButton(buttonIcon, null); 
			// Placed at the backup text box's y of 28, so the icon lines up with the path it
			// edits.
			_browseBackupButton.Bounds = BaseGlobals.MultiAdjust((18 + width + yOffset), 28, size, (size - yOffset), true, true, true);
			_browseBackupButton.BackColor = Color.Transparent;
			_browseBackupButton.HighlightColor = Color.Transparent;
			_browseBackupButton.ShowBorder = false;
			_browseBackupButton.ScaleIcon = false;
			_browseBackupButton.Click += new EventHandler(BrowseBackupBtnClick);

			//initialize _backupFileTextBox
			_backupFileTextBox = new System.Windows.Forms.TextBox();
			_backupFileTextBox.Font = _font;
			_backupFileTextBox.Bounds = BaseGlobals.MultiAdjust(18, 28, width, size, true, true, true);
			// The text box starts with the remembered path. From here on the text box, not the
			// dialog, is the source of the path: backup reads it, and OnClosing saves it.
			_backupFileTextBox.Text = _browseBackup.FileName;

            _browseRestore = new OpenFileDialog();
            _browseRestore.Filter = SSMHDStrings.STR("CALDAVIO Configuration Files") + " (*.ssc)|*.ssc";
            _browseRestore.FileName = restoreFile;
			try
			{
                _browseRestore.InitialDirectory = Path.GetDirectoryName(restoreFile);
			}
			catch(ArgumentException){}
			catch(PathTooLongException){}
            _browseRestore.RestoreDirectory = true;

			//initialize _browseRestoreButton
			_browseRestoreButton = new IconButton(buttonIcon, null); 
			// Same geometry as the backup browse button, moved to the restore row at y 129.
			_browseRestoreButton.Bounds = BaseGlobals.MultiAdjust((18 + width + yOffset), 129, size, (size - yOffset), true, true, true);
			_browseRestoreButton.BackColor = Color.Transparent;
			_browseRestoreButton.HighlightColor = Color.Transparent;
			_browseRestoreButton.ShowBorder = false;
			_browseRestoreButton.ScaleIcon = false;
			_browseRestoreButton.Click += new EventHandler(BrowseRestoreBtnClick);

			//initialize _restoreFileTextBox
			_restoreFileTextBox = new System.Windows.Forms.TextBox();
			_restoreFileTextBox.Font = _font;
			_restoreFileTextBox.Bounds = BaseGlobals.MultiAdjust(18, 129, width, size, true, true, true);
			// The restore text box likewise starts from the remembered restore path and is what
			// RestoreBtnClick reads, so a hand-typed path works without browsing.
			_restoreFileTextBox.Text = _browseRestore.FileName;

			//initialize save to file Button
			_backupBtn = new CALDAVIOBaseButton();
			_backupBtn.MaxWidth = BaseGlobals.MultiAdjust(200, true, true);
			_backupBtn.GrowDirection = CALDAVIOBaseButton.Grow.both;
			_backupBtn.Text = SSMHDStrings.STR("Back-up Sensor Setup");
			_backupBtn.Font = _font;
			// All three action buttons share x 33 and width 171, centred in their frames. Only y
			// changes: 61, 161 and 222.
			_backupBtn.Bounds = BaseGlobals.MultiAdjust(33, 61, 171, 20, true, true, true);
			_backupBtn.BackColor = Color.LightGray;
			_backupBtn.Click += new EventHandler(BackupBtnClick);

			//initialize load from flash Button
			_restoreBtn = new CALDAVIOBaseButton();
			_restoreBtn.MaxWidth = BaseGlobals.MultiAdjust(200, true, true);
			_restoreBtn.GrowDirection = CALDAVIOBaseButton.Grow.both;
			_restoreBtn.Text = SSMHDStrings.STR("Restore Sensor Setup");
			_restoreBtn.Font = _font;
			_restoreBtn.Bounds = BaseGlobals.MultiAdjust(33, 161, 171, 20, true, true, true);
			_restoreBtn.BackColor = Color.LightGray;
			_restoreBtn.Click += new EventHandler(RestoreBtnClick);

			//initialize factory defaults Button
			_factoryBtn = new CALDAVIOBaseButton();
			_factoryBtn.MaxWidth = BaseGlobals.MultiAdjust(200, true, true);
			_factoryBtn.GrowDirection = CALDAVIOBaseButton.Grow.both;
			_factoryBtn.Text = SSMHDStrings.STR("Restore Factory Setup");
			_factoryBtn.Font = _font;
			_factoryBtn.Bounds = BaseGlobals.MultiAdjust(33, 222, 171, 20, true, true, true);
			_factoryBtn.BackColor = Color.LightGray;
			_factoryBtn.Click += new EventHandler(FactoryBtnClick);

			//initialize backup file label
			_backupFileLbl = new CALDAVIOBaseLabel(new Rectangle(15, 13, 210, 16));
			// The labels are not child controls. OnPaint draws them into the off-screen bitmap, so
			// they use their own unscaled font and a rectangle in form coordinates.
			_backupFileLbl.TextFont = new System.Drawing.Font("Tahoma", 8, FontStyle.Bold);
			_backupFileLbl.TextColor = Color.White;
			_backupFileLbl.Text = SSMHDStrings.STR("Backup File");

			//initialize restore file label
			_restoreFileLbl = new CALDAVIOBaseLabel(new Rectangle(15, 113, 210, 16));
			_restoreFileLbl.TextFont = new System.Drawing.Font("Tahoma", 8, FontStyle.Bold);
			_restoreFileLbl.TextColor = Color.White;
			_restoreFileLbl.Text = SSMHDStrings.STR("Restore File");

			// Created empty here. Its contents only mean something after LanePrep has run during a
			// restore.
			_restorableLaneIndices = new List<int>();

			// Defers adding the controls until the first paint; see OnPaint.
			_loaded = false;
		}
		public bool LoadFailure
		{
			get;
			set;
		}
		/// <summary>
		/// Closes the menu
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void CloseBtnClick(System.Object sender,System.EventArgs e)
		{
			// Close raises OnClosing, which saves both paths to the registry before the base form
			// closes.
			this.Close();
		}
		private void LoadControls()
		{
			// Labels go through AddLabel rather than Controls because OnPaint draws them itself.
			// Everything else becomes a real child control. Called once, from the first OnPaint.
			AddLabel(_backupFileLbl);
			AddLabel(_restoreFileLbl);

			Controls.Add(_closeBtn);
			Controls.Add(_backupFileTextBox);
			Controls.Add(_browseBackupButton);
			Controls.Add(_restoreFileTextBox);
			Controls.Add(_browseRestoreButton);
			Controls.Add(_backupBtn);
			Controls.Add(_restoreBtn);
			Controls.Add(_factoryBtn);
		}
		/// <summary>
		/// no background painted
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}
		/// <summary>
		/// Draws the screen
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
		{
			// The base background and content are painted into the shared _bitmap rather than onto
			// the screen. The labels are drawn over that, and only the clip rectangle is copied to
			// the screen, in a single DrawImage call. The empty OnPaintBackground override leaves
			// nothing else to erase the screen separately.
			System.Drawing.Graphics bg = System.Drawing.Graphics.FromImage(_bitmap);
			System.Windows.Forms.PaintEventArgs bitmapArgs = new PaintEventArgs(bg, e.ClipRectangle);
			base.OnPaintBackground(bitmapArgs);
			base.OnPaint(bitmapArgs);

			_backupFileLbl.OnDraw(bg, true);
			_restoreFileLbl.OnDraw(bg, true);

			// Source and destination use the same clip rectangle, so the copy is one to one. For
			// example, a clip at (10,20) of size 50x30 copies that 50x30 area of the bitmap to
			// (10,20) on screen.
			e.Graphics.DrawImage(_bitmap, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle, System.Drawing.GraphicsUnit.Pixel);

			// Controls are added only after one frame has been drawn into the bitmap, and _loaded
			// makes this happen only once.
			if (!_loaded)
			{
				_loaded = true;
				LoadControls();
			}
		}
		/// <summary>
		/// save the settings
		/// </summary>
		/// <param name="e"></param>
		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
            // Saves whatever the text boxes hold, typed or browsed, under the same key and value
            // names the constructor reads. The next session therefore opens with these paths.
            BaseRegistry reg = new BaseRegistry(BaseGlobals.FullFramework);
            reg.SetString(HKeyCurrentUser, ToolsRegistryKey, "BackupFile", _backupFileTextBox.Text);
            reg.SetString(HKeyCurrentUser, ToolsRegistryKey, "RestoreFile", _restoreFileTextBox.Text);
			base.OnClosing (e);
		}
		/// <summary>
		/// Save the settings to a specified file
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void BackupBtnClick(System.Object sender,System.EventArgs e)
		{
            // An empty path is rejected with a prompt, and no file is opened and no sensor message
            // sent.
            if (_backupFileTextBox.Text.Length > 0)
            {
                LoadSaveLog save = null;
                //Create back up file...
                try
                {
                    // The log is opened in "write" mode before anything else. An unusable path
                    // then fails before pings are suspended or the sensor is queried.
                    save = new LoadSaveLog(_backupFileTextBox.Text, "write");
                }
                catch
                {
                    MessageDlg msg = new MessageDlg(SSMHDStrings.STR("Cannot open the back-up file!"), MessageDlgButtons.Ok, true,
                        new Rectangle(ActualLocation.X, ActualLocation.Y, Width, Height));
                    msg.Text = SSMHDStrings.STR("Cannot open...");
                    msg.Icon = Icon;
                    msg.ShowDialog();
                    return;
                }
                Cursor.Current = Cursors.WaitCursor;

                // Pings are suspended for the whole transfer. Both the normal path and the catch
                // below fall through to the reset, so it is lowered again however the backup ends.
                HDDriver.SuspendPing = true;

                bool success = true;

                //save all of the information to a file, return false if error during backup
                try
                {
                    // The file is saved only after every section has been read. A false result
                    // from BackupSensorSettings, which has already shown its own dialog, skips
                    // SaveFile.
                    success = BackupSensorSettings(ref save);
                    if (success)
                    {
                        success = save.SaveFile();
                    }
                }
                catch
                {
                    // Any exception thrown by a section query or by SaveFile lands here and marks
                    // the backup failed. The later success dialog is then skipped.
                    Cursor.Current = Cursors.Default;
                    MessageDlg msg = new MessageDlg(SSMHDStrings.STR("Error writing backup file."), MessageDlgButtons.Ok, true,
                        new Rectangle(ActualLocation.X, ActualLocation.Y, Width, Height));
                    msg.Text = SSMHDStrings.STR("Error!");
                    msg.Icon = Icon;
                    msg.ShowDialog();
                    success = false;
                }

                // Reset on every path out of the try above, before any success dialog is shown.
                HDDriver.SuspendPing = false;

                Cursor.Current = Cursors.Default;
                if (success)
                {
                    // Only a fully read and saved backup reaches this button-less confirmation.
                    // Failures have already been reported by their own Ok dialogs.
                    MessageDlg msg = new MessageDlg(SSMHDStrings.STR("Back-up successful!"), MessageDlgButtons.NoButtons, true,
                        new Rectangle(ActualLocation.X, ActualLocation.Y, Width, Height), 2500, 100, 77);
                    msg.Text = SSMHDStrings.STR("Success!");
                    msg.Icon = Icon;
                    msg.ShowDialog();
                }
            }
            else
            {
                Cursor.Current = Cursors.Default;
                MessageDlg msg = new MessageDlg(SSMHDStrings.STR("Select a back-up file."), MessageDlgButtons.Ok, true,
                    new Rectangle(ActualLocation.X, ActualLocation.Y, Width, Height));
                msg.Text = SSMHDStrings.STR("Select...");
                msg.Icon = Icon;
                msg.ShowDialog();
            }
		}
		/// <summary>
		/// Back up the complete sensor configuration to a save log
		/// </summary>
		/// <param name="save">CaldavioLog class in which to store the sensor configuration</param>
		/// <returns>true if successful, false otherwise</returns>
		private bool BackupSensorSettings(ref LoadSaveLog save)
		{
            // Stamps the file with the last entry of HDDriver.CompatibleVersions. A restore
            // accepts a stamp equal to any entry, so this file stays restorable while that entry
            // remains in the list.
            save.SetStringData("FileVersion", HDDriver.CompatibleVersions[HDDriver.CompatibleVersions.Length - 1]);

			bool success = true;
            // The || chain short-circuits. The first section that returns false stops the backup,
            // later sections are not queried, and one generic failure dialog is shown. Order also
            // shapes the file: on non-legacy drivers BackupLaneInfo writes the per-lane
            // RadarTuning keys, and BackupRadarTuning adds none.
            if (!BackupGeneralConfig(ref save) ||
				!BackupIDConfig(ref save) ||
				!BackupLaneInfo(ref save) ||
				!BackupApproachInfo(ref save) ||
				!BackupDataConfig(ref save) ||
				!BackupUARTConfig(ref save) ||
				!BackupClassConfig(ref save) ||
                !BackupBroadcastOnOff(ref save) ||
				!BackupPushEnableDisable(ref save) ||
				!BackupCommunicationProtocol(ref save) ||
				!BackupRadarChannel(ref save) ||
				!BackupRadarTuning(ref save) ||
				!BackupDAQConfig(ref save) ||
				!BackupSpeedBinConfig(ref save) ||
				!BackupDirectionBinConfig(ref save) ||
				!BackupZeroVolZeroSpdConfig(ref save) ||
				!BackupMaxVehicleLengthConfig(ref save))
			{
				Cursor.Current = Cursors.Default;
				MessageDlg msg = new MessageDlg(SSMHDStrings.STR("Failed to backup configuration to file"), MessageDlgButtons.Ok, true,
					new Rectangle(ActualLocation.X, ActualLocation.Y, Width, Height));
				msg.Text = SSMHDStrings.STR("Failed!");
				msg.Icon = Icon;
				msg.ShowDialog();
				success = false;
			}
			return success;
		}
		/// <summary>
		/// Loads a file in RSS2 or SSC file format.  If the file is determined to be in the
		/// older RSS2 file format, the RSS2:// protocol messages will be used to send the configuration
		/// from the file to the radar.  Otherwise, if it is a SSC file, the newer binary
		/// protocol messages will be used to send the configuration from the file to the radar.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void RestoreBtnClick(System.Object sender,System.EventArgs e)
		{
			// An empty restore path shows the invalid-file dialog without opening anything or
			// touching the sensor.
			if (_restoreFileTextBox.Text.Length > 0)
			{
				LoadSaveLog load = null;
				StreamReader sr = null;
                // category is passed by reference to every read in this restore, both to decide
                // the format and to read each section, so one variable follows the whole pass.
                bool category = true;
                bool compatibleVersion = false;

				//try to determine the file type...
                try
                {
                    // Reading FileVersion decides the format. A value listed in CompatibleVersions
                    // selects the key-value path. An empty value selects the line-based text path.
                    // Any other value matches neither branch below and ends in the invalid-file
                    // dialog.
                    load = new LoadSaveLog(_restoreFileTextBox.Text, "read");

                    _version = load.GetStringData("FileVersion", ref category);

                    // A linear scan for an exact string match against every accepted version. The
                    // first hit ends it.
                    for (int i = 0; i < HDDriver.CompatibleVersions.Length; i++)
                    {
                        if (_version == HDDriver.CompatibleVersions[i])
                        {
                            compatibleVersion = true;
                            break;
                        }
                    }

                    if (_version == "")
					{
						load = null;
						// The log is dropped and the same path reopened as a plain StreamReader.
						// An exception here, like one from the log open above, is reported as an
						// unopenable file, and the method returns before pings are suspended.
						sr = new StreamReader(_restoreFileTextBox.Text);
					}
				}
				catch
				{
                    MessageDlg msg = new MessageDlg(SSMHDStrings.STR("Cannot open restore file!"), MessageDlgButtons.Ok, true,
                        new Rectangle(ActualLocation.X, ActualLocation.Y, Width, Height));
                    msg.Text = SSMHDStrings.STR("Cannot open...");
                    msg.Icon = Icon;
                    msg.ShowDialog();
                    return;
				}

                // The wait cursor and ping suspension start only once a file has been opened
                // successfully.
                Cursor.Current = Cursors.WaitCursor;

                HDDriver.SuspendPing = true;

				//Read in the file, restoring to drivers...
				//Try restoring the file
				try
				{
                    // Every section is attempted even after an earlier one fails. The && success
                    // guard only makes the first failure call RestoreFailure, so the reboot offer
                    // appears once and later failures are silent. Order matters: RestoreIDConfig
                    // changes the addressing that every later message uses. On legacy drivers
                    // RestoreLaneConfig fills _restorableLaneIndices for RestoreLaneInfo and
                    // RestoreRadarTuning.
                    if (compatibleVersion)
                    {
                        bool success = true;
                        // Because the call sits on the left of &&, it always runs, and success
                        // only decides whether this failure is the one reported.
                        if (!RestoreGeneralConfig(ref load, ref category) && success)
                        {
                            success = false;
                            RestoreFailure("General Config");
                        }
                        if (!RestoreIDConfig(ref load, ref category) && success)
                        {
                            success = false;
                            RestoreFailure("ID Config");
                        }
                        if (!RestoreLaneConfig(ref load, ref category) && success)
                        {
                            success = false;
                            RestoreFailure("Lane Config");
                        }
                        if (!RestoreLaneInfo(ref load, ref category) && success)
                        {
                            success = false;
                            RestoreFailure("Lane Info");
                        }
                        if (!RestoreApproachInfo(ref load, ref category) && success)
                        {
                            success = false;
                            RestoreFailure("Approach Info");
                        }
                        if (!RestoreDataConfig(ref load, ref category) && success)
                        {
                            success = false;
                            RestoreFailure("Data Config");
                        }
                        if (!RestoreUARTConfig(ref load, ref category) && success)
                        {
                            success = false;
                            RestoreFailure("UART Config");
                        }
                        if (!RestoreClassConfig(ref load, ref category) && success)
                        {
                            success = false;
                            RestoreFailure("Class Config");
                        }
                        if (!RestoreBroadcastOnOff(ref load, ref category) && success)
                        {
                            success = false;
                            RestoreFailure("Broadcast On/Off");
                        }
                        if (!RestorePushEnableDisable(ref load, ref category) && success)
                        {
                            success = false;
                            RestoreFailure("Push Enable/Disable");
                        }
                        if (!RestoreCommunicationProtocol(ref load, ref category) && success)
                        {
                            success = false;
                            RestoreFailure("Communication Protocol");
                        }
                        if (!RestoreRadarChannel(ref load, ref category) && success)
                        {
                            success = false;
                            RestoreFailure("Radar Channel");
                        }
                        if (!RestoreRadarTuning(ref load, ref category) && success)
                        {
                            success = false;
                            RestoreFailure("Radar Tuning");
                        }
                        if (!RestoreDAQConfig(ref load, ref category) && success)
                        {
                            success = false;
                            RestoreFailure("DAQ Config");
                        }
                        if (!RestoreSpeedBinConfig(ref load, ref category) && success)
                        {
                            success = false;
                            RestoreFailure("Speed-Bin Config");
                        }
                        if (!RestoreDirectionBinConfig(ref load, ref category) && success)
                        {
                            success = false;
                            RestoreFailure("Direction-Bin Config");
                        }
                        if (!RestoreZeroVolumeZeroSpeedConfig(ref load, ref category) && success)
                        {
                            success = false;
                            RestoreFailure("Zero-Volume Zero-Speed Config");
                        }
                        if (!RestoreMaxVehicleLengthConfig(ref load, ref category) && success)
                        {
                            success = false;
                            RestoreFailure("Max-Vehicle-Length Config");
                        }

                        // The configuration is saved to flash only when every section succeeded.
                        // After any failure nothing is saved, and the reboot offered by
                        // RestoreFailure is the way back to the previous settings.
                        if (success)
                        {
                            SaveConfigToFlash();
                            Cursor.Current = Cursors.Default;
                            MessageDlg msg = new MessageDlg(SSMHDStrings.STR("Restore successfull!"), MessageDlgButtons.NoButtons, true,
                                new Rectangle(ActualLocation.X, ActualLocation.Y, Width, Height), 2500, 100, 75);
                            msg.Text = SSMHDStrings.STR("Success!");
                            msg.Icon = Icon;
                            msg.ShowDialog();
                        }
                    }
                    else if (sr != null && sr.ReadLine() == "Sensor Config")
                    {
                        // A file that ends early makes ReadLine return null. Split then throws
                        // outside the per-field try blocks, and the outer catch reports the file
                        // as invalid.
                        if (!RestoreGeneralConfig(ref sr) ||
                            !RestoreIDConfig(ref sr) ||
                            !RestoreLaneConfig(ref sr) ||
                            !RestoreLaneInfo(ref sr) ||
                            !RestoreApproachInfo(ref sr) ||
                            !RestoreDataConfig(ref sr) ||
                            !RestoreUARTConfig(ref sr) ||
                            !RestoreClassConfig(ref sr) ||
                            !RestoreBroadcastOnOff(ref sr) ||
                            !RestorePushEnableDisable(ref sr) ||
                            !RestoreCommunicationProtocol(ref sr) ||
                            !RestoreRadarChannel(ref sr) ||
                            !RestoreRadarTuning(ref sr) ||
                            !RestoreDAQConfig(ref sr) ||
                            !RestoreSpeedBinConfig(ref sr) ||
                            !RestoreDirectionBinConfig(ref sr) ||
                            !RestoreZeroVolumeZeroSpeedConfig(ref sr))
                        {
                            Cursor.Current = Cursors.Default;
                            // One combined failure dialog for the text path. It offers the same
                            // reboot choice as RestoreFailure but does not name the section.
                            MessageDlg msg = new MessageDlg(SSMHDStrings.STR("Restore failed!  Reboot to revert to previous settings?"), MessageDlgButtons.ConfirmDeny, true,
                            new Rectangle(ActualLocation.X, ActualLocation.Y, Width, Height));
                            msg.Text = SSMHDStrings.STR("Failed!");
                            msg.Icon = Icon;
                            msg.ShowDialog();

                            if (msg.Result)
                            {
                                RebootSensor();
                            }
                        }
                        else
                        {
                            // Same success handling as the key-value path: save to flash, then a
                            // button-less confirmation.
                            SaveConfigToFlash();
                            Cursor.Current = Cursors.Default;
                            MessageDlg msg = new MessageDlg(SSMHDStrings.STR("Restore successfull!"), MessageDlgButtons.NoButtons, true,
                                new Rectangle(ActualLocation.X, ActualLocation.Y, Width, Height), 2500, 100, 75);
                            msg.Text = SSMHDStrings.STR("Success!");
                            msg.Icon = Icon;
                            msg.ShowDialog();
                        }
                    }
                    else
                    {
                        // Reached when FileVersion is non-empty but not in the compatible list, or
                        // when the text file's first line is not the expected header.
                        Cursor.Current = Cursors.Default;
                        MessageDlg msg = new MessageDlg(SSMHDStrings.STR("Invalid sensor config file"), MessageDlgButtons.Ok, true,
                            new Rectangle(ActualLocation.X, ActualLocation.Y, Width, Height));
                        msg.Text = SSMHDStrings.STR("Invalid!");
                        msg.Icon = Icon;
                        msg.ShowDialog();
                    }
				}
				catch
				{
					// Exceptions escaping a section land here, for example a text line missing.
					// Sections already sent are not rolled back, and nothing is saved to flash.
					Cursor.Current = Cursors.Default;
					MessageDlg msg = new MessageDlg(SSMHDStrings.STR("Invalid sensor config file"), MessageDlgButtons.Ok, true,
                        new Rectangle(ActualLocation.X, ActualLocation.Y, Width, Height));
					msg.Text = SSMHDStrings.STR("Invalid!");
					msg.Icon = Icon;
					msg.ShowDialog();
				}
                // sr is null whenever the key-value path was taken. The empty catch absorbs the
                // NullReferenceException that Close raises then.
                try
                {
                    sr.Close();
                }
                catch { }


				// Pings resume only after the reader is closed, and this point is reached on every
				// path that got past the file open.
				HDDriver.SuspendPing = false;

                Cursor.Current = Cursors.Default;
            }
            else
			{
                Cursor.Current = Cursors.Default;
				//error message box...
                MessageDlg msg = new MessageDlg(SSMHDStrings.STR("Invalid sensor config file"), MessageDlgButtons.Ok, true,
                    new Rectangle(ActualLocation.X, ActualLocation.Y, Width, Height));
				msg.Text = SSMHDStrings.STR("Invalid!");
				msg.Icon = Icon;
				msg.ShowDialog();
			}
		}
        /// <summary>
        /// Show an error status message along with a dialog asking to reboot if the restore fails.
        /// </summary>
        /// <param name="failureMessage">The name of the failed section</param>
        private void RestoreFailure(string failureMessage)
        {
            // The message is formatted before the localized lookup, so the lookup sees the full
            // text with the section name inside, for example "Restore failed! (Lane Info) Reboot
            // to revert to previous settings?".
            Cursor.Current = Cursors.Default;
            MessageDlg msg = new MessageDlg(SSMHDStrings.STR(String.Format("Restore failed! ({0}) Reboot to revert to previous settings?", failureMessage)),
                MessageDlgButtons.ConfirmDeny, true, new Rectangle(ActualLocation.X, ActualLocation.Y, Width, Height));
            msg.Text = SSMHDStrings.STR("Failed!");
            msg.Icon = Icon;
            msg.ShowDialog();

            // Choosing to reboot sends the reboot message. RebootSensor then reapplies the
            // addressing captured by the ID restore.
            if (msg.Result)
            {
                RebootSensor();
            }
        }
		/// <summary>
		/// Works out which file lanes can be restored on this sensor. It starts with every lane
		/// from 0 to Lanes.Count-1. It then drops lanes whose centre lies outside the licensed beam
		/// when full beam width is not allowed. Finally it drops active lanes from the end until
		/// the file's active count fits the licensed maximum. Parse errors propagate to the caller,
		/// which treats them as a failed section.
		/// </summary>
		private void LanePrep(ref LoadSaveLog load, ref bool category)
		{
			_restorableLaneIndices.Clear();
			// Lanes.Active is taken from the file as written at backup time and is not recounted
			// after the beam filter below.
			int activeLaneCount = int.Parse(load.GetStringData("Lanes.Active", ref category));
			int laneCount = int.Parse(load.GetStringData("Lanes.Count", ref category));

			for (int i = 0; i < laneCount; i++)
			{
				_restorableLaneIndices.Add(i);
			}

			// Without the full-beam licence, the beam defaults to offset 0 and width 250 when the
			// sensor does not answer. Otherwise the width is derived from the sensor's reported
			// offset by LaneConfigForm.CalculateBeamWidth.
			if (!License.Instance.FullBeamwidthAllowed)
			{
				LimitBeamAreaReadMsg limitMsg = new LimitBeamAreaReadMsg();
				int offset = 0, width = 250;
				if (limitMsg.Communicate())
				{
					offset = (int)limitMsg.BeamOffset;
					width = LaneConfigForm.CalculateBeamWidth(offset);
				}
				// Lanes are checked from last to first so that RemoveAt(i) never shifts an entry
				// not yet visited. Because the list still holds 0 to laneCount-1 here, position i
				// is lane i. Example: near 10.00 and far 15.50 give a centre of 25.5 / 2 = 12.75,
				// truncated to 12, which is kept for offset 0 and width 250. A centre of 260 would
				// be removed.
				for (int i = laneCount - 1; i >= 0; i--)
				{
					double nearBoundary = double.Parse(load.GetStringData("Lane" + i + ".NearRange", ref category), _decimalFormat);
					double farBoundary = double.Parse(load.GetStringData("Lane" + i + ".FarRange", ref category), _decimalFormat);
					int laneCenter = (int)((nearBoundary + farBoundary) / 2);
					if (laneCenter < offset || laneCenter > offset + width)
					{
						_restorableLaneIndices.RemoveAt(i);
					}
				}
			}
			// Trims from the highest remaining lane downward and removes only lanes whose stored
			// State is 0, which the restore steps map to active, until the count fits
			// MaxLanesAllowed. Example: 5 active with a limit of 4 removes the last active lane
			// and then stops. Inactive and exclusion lanes are never dropped here.
			for (int i = _restorableLaneIndices.Count - 1; i >= 0; i--)
			{
				if (activeLaneCount <= License.Instance.MaxLanesAllowed)
				{
					break;
				}
				// k is the file's lane number. i is only its position in the filtered list, so the
				// two differ once any lane has been removed.
				int k = _restorableLaneIndices[i];
				if (int.Parse(load.GetStringData("Lane" + k + ".State", ref category)) == 0)
				{
					_restorableLaneIndices.RemoveAt(i);
					activeLaneCount--;
				}
			}
		}
		/// <summary>
		/// Sends a message to the radar, instructing it to reboot itself.  
		/// Additionally, if the subnet or ID has been changed, this method will change  
		/// the HDDriver to use that subnet or ID so that communication will be maintained.
		/// </summary>
		private void RebootSensor()
		{
			// Sends the reboot request. The dialog appears only when the sensor acknowledged it,
			// but the addressing below is reapplied either way.
			RebootSensorMsg msg = new RebootSensorMsg();
			msg.Communicate();

			if(msg.ValidResponse)
			{
                MessageDlg reboot = new MessageDlg(SSMHDStrings.STR("Sensor rebooting..."), MessageDlgButtons.NoButtons, true,
                    new Rectangle(ActualLocation.X, ActualLocation.Y, Width, Height), 5000, 100, 75);
				reboot.Text = SSMHDStrings.STR("Rebooting...");
				reboot.Icon = Icon;
				reboot.ShowDialog();
			}

			// Hands the driver the subnet and ID captured before the ID restore sent new values.
			// Both are zero if no ID restore ran in this form.
			msg.ChangeCommSubnet = _changeSubnet;
			msg.ChangeCommID = _changeSensorID;
		}
		#region Backup Module
		#region GeneralConfig
		/// <summary>
		/// Retrieves the sensor's GeneralConfig and stores it in <paramref name="save"/>.
		/// </summary>
		/// <param name="save">Log for saving the GeneralConfigurationMsg</param>
		/// <returns>true if the radar replies to the query, false otherwise</returns>
		private bool BackupGeneralConfig(ref LoadSaveLog save)
		{
			// True only when the sensor answers with a valid response. The four text fields are
			// stored with NUL characters trimmed from both ends.
			GeneralConfigurationMsg gc = new GeneralConfigurationMsg(HDMsg.AccessType.get);
			if (gc.Communicate() && gc.ValidResponse)
			{
				save.SetStringData("Description", gc.Description.Trim('\0'));
				save.SetStringData("Location", gc.Location.Trim('\0'));
				save.SetStringData("Orientation", gc.Orientation.Trim('\0'));
				save.SetStringData("SerialNumber", gc.SerialNumber.Trim('\0'));
				// Units byte 1 is stored as "Metric", 2 as "UK", and any other value as "English".
				// RestoreGeneralConfig maps these names back.
				string unit = "English";
				if (gc.Units == 1)
					unit = "Metric";
				else if (gc.Units == 2)
					unit = "UK";
				save.SetStringData("Units", unit);

				return true;
			}
			else
				return false;
		}
		private bool RestoreGeneralConfig(ref LoadSaveLog load, ref bool category)
		{
            // The current configuration is fetched first and its payload copied into the set
            // request. Any field not assigned below, such as the serial number, therefore goes
            // back with the sensor's current bytes. If the fetch fails, nothing is sent and the
            // section fails.
            GeneralConfigurationMsg get = new GeneralConfigurationMsg(HDMsg.AccessType.get);
            if (get.Communicate())
            {
                GeneralConfigurationMsg gc = new GeneralConfigurationMsg(HDMsg.AccessType.set);
                gc.RequestPacket.Payload.Data = get.ResponsePacket.Payload.Data;
                try
                {
                    gc.Description = load.GetStringData("Description", ref category);
                    gc.Location = load.GetStringData("Location", ref category);
                    gc.Orientation = load.GetStringData("Orientation", ref category);
                    // English is assigned first, so any Units string other than "Metric" or "UK"
                    // restores as English. "UK" is sent as the enum's Reserved value.
                    gc.Units = (byte)GeneralConfigurationMsg.Unit.English;
                    string unit = load.GetStringData("Units", ref category);
                    if (unit == "Metric")
                        gc.Units = (byte)GeneralConfigurationMsg.Unit.Metric;
                    else if (unit == "UK")
                        gc.Units = (byte)GeneralConfigurationMsg.Unit.Reserved;
                }
                catch
                {
                    return false;
                }
                // Success requires both delivery and a valid reply to the set. A read error inside
                // the try above has already returned false without sending.
                if (gc.Communicate() && gc.ValidResponse)
                {
                    return true;
                }
            }
            return false;
		}
		/// <summary>
		/// Handles one section of the legacy text format. A line of decimal byte values separated
		/// by ';' becomes the raw payload of a set message, and its last field is always discarded.
		/// Example: "5;0;12;" splits into four fields, the empty last one is dropped, and the
		/// payload is {5, 0, 12}. Each value is cast to byte, so 300 would be sent as 44. The other
		/// Restore…(ref StreamReader) methods parse their lines the same way.
		/// </summary>
		private bool RestoreGeneralConfig(ref StreamReader sr)
		{
			GeneralConfigurationMsg msg = new GeneralConfigurationMsg(HDMsg.AccessType.set);

			string[] dataStrings = sr.ReadLine().Split(';');
			byte[] data = new byte[dataStrings.Length - 1];
			for(int i = 0; i < dataStrings.Length - 1; i++)
			{
				try
				{
					data[i] = (byte)int.Parse(dataStrings[i]);
				}
				catch(Exception)
				{ return false; }
			}
			// The whole payload is replaced with the parsed bytes, so the line must already be in
			// the message's wire layout.
			msg.RequestPacket.Payload.Data = data;

			if(msg.Communicate() && msg.ValidResponse)
			{
				return true;
			}

			return false;
		}
		#endregion
		#region IDConfig
		/// <summary>
		/// Backs up the sensor's ID config and stores it in <paramref name="save"/>
		/// </summary>
        /// <param name="save">The LoadSaveLog to which the sensor's current ID configuration will be saved.</param>
		/// <returns>true if the radar responds to ID Config requests, false otherwise</returns>
		private bool BackupIDConfig(ref LoadSaveLog save)
		{
			IDConfigurationMsg id = new IDConfigurationMsg(HDMsg.AccessType.get);
			if (id.Communicate() && id.ValidResponse)
			{
				// All four ID fields are stored as decimal text and parsed back with int.Parse on
				// restore.
				save.SetStringData("ID", id.SensorID.ToString());
				save.SetStringData("SubnetID", id.SubnetID.ToString());
				save.SetStringData("RTMSID", id.RTMSID.ToString());
				save.SetStringData("SlotSelect", id.SlotSelect.ToString());
				return true;
			}
			else
				return false;
		}
		/// <summary>
		/// Restores the sensor ID config from <paramref name="load"/> and writes it to the sensor.
		/// </summary>
		/// <param name="load"></param>
		/// <param name="category"></param>
		/// <returns></returns>
		private bool RestoreIDConfig(ref LoadSaveLog load, ref bool category)
		{
			IDConfigurationMsg id = new IDConfigurationMsg(HDMsg.AccessType.set);
			try
			{
				// Every ID is parsed before anything is sent, so a bad value fails the section
				// without touching the sensor.
				id.SensorID = int.Parse(load.GetStringData("ID", ref category));
				id.SubnetID = int.Parse(load.GetStringData("SubnetID", ref category));
				id.RTMSID = int.Parse(load.GetStringData("RTMSID", ref category));
				id.SlotSelect = int.Parse(load.GetStringData("SlotSelect", ref category));
			}
			catch
			{ return false; }
			//to allow communication with new subnet ID
			_changeSubnet = id.RequestPacket.Header.DestNet;
			_changeSensorID = id.RequestPacket.Header.DestID;
			if (id.Communicate() && id.ValidResponse)
			{
				//copy our submitted ID configuration into the response packet to force a communication
				//response packet filter update, and thereby avoid a ResponseNotFound exception when we 
				//restore any message after changing the subnet/id configuration
				id.ResponsePacket.Payload.Data = id.RequestPacket.Payload.Data;

				//explicitly change the subnet ID and Sensor ID used when communicating with this sensor as
				//this is the only time that we change the ID config and do not reset the sensor when it is finished.
				//This allows the filter set to be updated properly
				id.ChangeCommSubnet = id.SubnetID;
				id.ChangeCommID = id.SensorID;
				return true;
			}
			else
				return false;
		}
		private bool RestoreIDConfig(ref StreamReader sr)
		{
			IDConfigurationMsg msg = new IDConfigurationMsg(HDMsg.AccessType.set);

			// Same line parsing as RestoreGeneralConfig(ref sr). The current addressing is
			// captured before the payload is replaced, and after a valid reply the new SubnetID
			// and SensorID are read back from the message and applied.
			string[] dataStrings = sr.ReadLine().Split(';');
			byte[] data = new byte[dataStrings.Length - 1];
			for(int i = 0; i < dataStrings.Length - 1; i++)
			{
				try
				{
					data[i] = (byte)int.Parse(dataStrings[i]);
				}
				catch(Exception)
				{ return false; }
			}
			//to allow communication with new subnet ID
			_changeSubnet = msg.RequestPacket.Header.DestNet;
			_changeSensorID = msg.RequestPacket.Header.DestID;
			msg.RequestPacket.Payload.Data = data;
			if(msg.Communicate() && msg.ValidResponse)
			{
				//copy our submitted ID configuration into the response packet to force update
				//of the communication messages response filter
				msg.ResponsePacket.Payload.Data = data;

				//explicitly change the subnet ID and Sensor ID used when communicating with this sensor as
				//this is the only time that we change the ID config and do not reset the sensor when it is finished
				msg.ChangeCommSubnet = msg.SubnetID;
				msg.ChangeCommID = msg.SensorID;
				return true;
			}
			return false;
		}
		#endregion
		#region LaneInformation
		/// <summary>
		/// Backs up the sensor's Lane Configuration and stores it in <paramref name="save"/>.
		/// </summary>
        /// <param name="save">Log in ehich to store the sensor's Lane Configuration</param>
		/// <returns>true if the radar responds to a lane information request, false otherwise</returns>
		private bool BackupLaneInfo(ref LoadSaveLog save)
		{
			// The layout depends on the driver. On legacy drivers, LaneInformationMsg supplies
			// names, directions and states, SavedCfgMsg supplies ranges, and both must answer.
			// Otherwise each lane is fetched by index with SavedLaneMsg, which also carries the
			// per-lane tuning, the approach bitmap and direction protection.
			if (HDDriver.IsLegacy)
			{
				LaneInformationMsg li = new LaneInformationMsg(HDMsg.AccessType.get);
				SavedCfgMsg sm = new SavedCfgMsg(HDMsg.AccessType.get);
				if (li.Communicate() && li.ValidResponse && sm.Communicate() && sm.ValidResponse)
				{
					save.SetStringData("Lanes.Configured", li.ConfiguredLanes.ToString());
					save.SetStringData("Lanes.Active", li.ActiveLanes.ToString());
					save.SetStringData("Lanes.Count", li.LaneCount.ToString());
					// Lane count, descriptions and states come from the lane-information reply,
					// while ranges are indexed in SavedCfgMsg.LanesArr by the same i.
					for (int i = 0; i < li.LaneCount; i++)
					{
						save.SetStringData("Lane" + i + ".Description", li.Lanes[i].Description.Trim('\0'));
						save.SetStringData("Lane" + i + ".Direction", li.Lanes[i].Direction.ToString());
						save.SetStringData("Lane" + i + ".State", li.Lanes[i].State.ToString());
						save.SetStringData("Lane" + i + ".NearRange", sm.LanesArr[i]._nearRange.ToString("0.00", _decimalFormat));
						save.SetStringData("Lane" + i + ".FarRange", sm.LanesArr[i]._farRange.ToString("0.00", _decimalFormat));
					}
					return true;
				}
			}
			else
			{
				// Lane 0 is queried first only to learn how many lanes are configured. Every lane,
				// including 0, is then queried again by index, and any unanswered lane fails the
				// whole backup.
				SavedLaneMsg slm = new SavedLaneMsg(0, HDMsg.AccessType.get);
				if (slm.Communicate() && slm.ValidResponse)
				{
					int laneCount = slm.NumConfiguredLanes;
					int activeLaneCount = 0;
					// Directions are written as single letters: left is 'L', both is 'B', and
					// anything else is 'R'. The restore steps map the same letters back.
					char laneDirection = 'R';
					save.SetStringData("Lanes.Configured", laneCount.ToString());
					save.SetStringData("Lanes.Count", laneCount.ToString());

					for (int i = 0; i < laneCount; i++)
					{
						slm = new SavedLaneMsg((byte)i, HDMsg.AccessType.get);
						if (slm.Communicate() && slm.ValidResponse)
						{
							if (slm.State == LaneState.active)
							{
								activeLaneCount++;
							}
							save.SetStringData("Lane" + i + ".Description", slm.Description.Trim('\0'));
							switch (slm.Direction)
							{
								case LaneDirection.LeftDirFrSide:
									laneDirection = 'L';
									break;
								case LaneDirection.BothDir:
									laneDirection = 'B';
									break;
								default:
									laneDirection = 'R';
									break;
							}
							save.SetStringData("Lane" + i + ".Direction", laneDirection.ToString());
							// State is stored as the enum's integer value. The restore steps read
							// 0 as active, 1 as inactive and 2 as exclusion.
							save.SetStringData("Lane" + i + ".State", ((int)slm.State).ToString());
							save.SetStringData("Lane" + i + ".NearRange", slm.NearBoundary.ToString("0.00", _decimalFormat));
							save.SetStringData("Lane" + i + ".FarRange", slm.FarBoundary.ToString("0.00", _decimalFormat));
							save.SetStringData("RadarTuning.Lane" + i + ".DefaultLoopSizeFactor", slm.DefaultLoopSizeAddFactor.ToString("0.00", _decimalFormat));
							save.SetStringData("RadarTuning.Lane" + i + ".SpeedMultiplier", slm.SpeedMultiplier.ToString("0.00", _decimalFormat));
							save.SetStringData("RadarTuning.Lane" + i + ".ThresholdMultiplier", slm.ThresholdMultiplier.ToString("0.00", _decimalFormat));
							save.SetStringData("RadarTuning.Lane" + i + ".VolumeMultiplier", slm.VolumeMultiplier.ToString("0.00", _decimalFormat));
							save.SetStringData("RadarTuning.Lane" + i + ".MinGapMultiplier", slm.MinGapMultiplier.ToString("0.00", _decimalFormat));
							save.SetStringData("RadarTuning.Lane" + i + ".DirectionProtection", slm.DirectionProtection.ToString());
							// The approach bitmap is stored as the byte's decimal value.
							// RestoreLaneInfo unpacks it bit by bit.
							save.SetStringData("Lane" + i + ".ApproachesBitmap", slm.ApproachesBitmap.ToString());
						}
						else
						{
							return false;
						}
					}
					// Written after the loop because the active count comes from counting lanes
					// whose State is active.
					save.SetStringData("Lanes.Active", activeLaneCount.ToString());
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Check to see if the the lane name needs to be restored to previous settings
		/// </summary>
        /// <param name="name">String lane description</param>
		/// <returns></returns>
		public bool IsDefaultName(string name)
		{
			string defaultName = "NO_NAMESDEFAULTDDEFAULTLANE_01\0LANE_02\0LANE_03\0LANE_04\0LANE_05\0LANE_06\0LANE_07\0LANE_08\0LANE_09\0LANE_10\0"
							   + "LANE_11\0LANE_12\0LANE_13\0LANE_14\0LANE_15\0LANE_16\0LANE_17\0LANE_18\0LANE_19\0LANE_20\0LANE_21\0LANE_22\0LANE_??\0";
			// IndexOf searches this whole concatenated string for a substring. A fragment such as
			// "LANE_0" therefore counts as default, just like a complete entry such as "LANE_07".
			if (defaultName.IndexOf(name) >= 0 || defaultName == "")
				return true;
			else
				return false;
		}
		/// <summary>
		/// Rename default lane names to appropriate names
		/// </summary>
		/// <param name="name">String lane description</param>
		/// <param name="index">Integer index of the new name</param>
		/// <param name="state">Int number for lane states</param>
		public void RenameDefaultLaneNames(ref string name, ref int index, int state)
		{
			LaneState laneState;
			// Same numeric mapping as the restore steps: 0 is active, 1 inactive, 2 exclusion, and
			// anything else invalid.
			switch (state)
			{
				case 0:
					laneState = LaneState.active;
					break;
				case 1:
					laneState = LaneState.inactive;
					break;
				case 2:
					laneState = LaneState.exclusion;
					break;
				default:
					laneState = LaneState.invalid;
					break;
			}
			// Default-named active or inactive lanes are renumbered consecutively from the
			// caller's counter, which is incremented first: 0 gives "LANE_01" and 9 gives
			// "LANE_10". An exclusion lane is always renamed to the localized "EXCLUDED", whatever
			// its name. A default-named lane in the invalid state keeps its name.
			if (IsDefaultName(name))
			{
				if (laneState == LaneState.active || laneState == LaneState.inactive)
				{
					index++;
					string prefix = "LANE_";
					if (index < 10)
						prefix += "0";
					prefix += index.ToString();
					name = prefix;
					return;
				}
			}
			if (laneState == LaneState.exclusion)
				name = SSMHDStrings.STR("EXCLUDED");
		}
		/// <summary>
		/// On legacy drivers this relies on _restorableLaneIndices having been filled by
		/// RestoreLaneConfig earlier in the same pass. It sends the kept lanes in one
		/// LaneInformationMsg, renumbered from 0. Otherwise it runs LanePrep itself and sends each
		/// lane in its own message.
		/// </summary>
		private bool RestoreLaneInfo(ref LoadSaveLog load, ref bool category)
		{
			if (HDDriver.IsLegacy)
			{
				LaneInformationMsg li = new LaneInformationMsg(HDMsg.AccessType.set);
				try
				{
					// The array holds only the kept lanes, so file lane k lands at position i of
					// the list, not at index k.
					LaneInformation[] lis = new LaneInformation[_restorableLaneIndices.Count];
					int activeLaneCount = 0;
					int indexCounter = 0;

					for (int i = 0; i < _restorableLaneIndices.Count; i++)
					{
						lis[i] = new LaneInformation();
						lis[i].Direction = load.GetStringData("Lane" + _restorableLaneIndices[i] + ".Direction", ref category)[0];
						lis[i].State = int.Parse(load.GetStringData("Lane" + _restorableLaneIndices[i] + ".State", ref category));
						string temp = load.GetStringData("Lane" + _restorableLaneIndices[i] + ".Description", ref category);
						// indexCounter is shared across the loop, so only renamed lanes consume
						// numbers. Example: default names on file lanes 0 and 2 around a
						// custom-named lane 1 come out as LANE_01, the custom name, then LANE_02.
						RenameDefaultLaneNames(ref temp, ref indexCounter, lis[i].State);
						lis[i].Description = temp;
						// The active count is recomputed from the kept lanes instead of taken from
						// Lanes.Active, so it matches what is actually sent.
						if (lis[i].State == 0)
						{
							activeLaneCount++;
						}
					}
					// Lane counts are cast to byte and equal the number of lanes LanePrep kept.
					li.LaneCount = (byte)_restorableLaneIndices.Count;
					li.ConfiguredLanes = (byte)_restorableLaneIndices.Count;
					li.ActiveLanes = (byte)activeLaneCount;
					li.Lanes = lis;
				}
				catch
				{
					return false;
				}
				if (li.Communicate() && li.ValidResponse)
				{
					return true;
				}
			}
			else
			{
				try
				{
					LanePrep(ref load, ref category);

					int loopEnd = _restorableLaneIndices.Count;
					for (int i = 0; i < loopEnd; i++)
					{
						// Each lane is rebuilt from its file keys. A Direction letter other than
						// L, R or B leaves HDLane's default direction in place.
						HDLane lane = new HDLane();
						lane.Description = load.GetStringData("Lane" + _restorableLaneIndices[i] + ".Description", ref category);
						int state = int.Parse(load.GetStringData("Lane" + _restorableLaneIndices[i] + ".State", ref category));
						switch (state)
						{
							case 0:
								lane.State = LaneState.active;
								break;
							case 1:
								lane.State = LaneState.inactive;
								break;
							case 2:
								lane.State = LaneState.exclusion;
								break;
							default:
								lane.State = LaneState.invalid;
								break;
						}
						// Ranges and multipliers are parsed with the '.' format they were written
						// in. A bad number throws to the outer catch and fails the section.
						lane.NearRange = double.Parse(load.GetStringData("Lane" + _restorableLaneIndices[i] + ".NearRange", ref category), _decimalFormat);
						lane.FarRange = double.Parse(load.GetStringData("Lane" + _restorableLaneIndices[i] + ".FarRange", ref category), _decimalFormat);
						char temp = load.GetStringData("Lane" + _restorableLaneIndices[i] + ".Direction", ref category)[0];
						if (temp == 'L')
							lane.Direction = LaneDirection.LeftDirFrSide;
						else if (temp == 'R')
							lane.Direction = LaneDirection.RightDirFrSide;
						else if (temp == 'B')
							lane.Direction = LaneDirection.BothDir;
						lane.DefaultLoopSizeFactor = float.Parse(load.GetStringData("RadarTuning.Lane" + _restorableLaneIndices[i] + ".DefaultLoopSizeFactor", ref category), _decimalFormat);
						lane.MinGapMultiplier = float.Parse(load.GetStringData("RadarTuning.Lane" + _restorableLaneIndices[i] + ".MinGapMultiplier", ref category), _decimalFormat);
						lane.SpeedMultiplier = float.Parse(load.GetStringData("RadarTuning.Lane" + _restorableLaneIndices[i] + ".SpeedMultiplier", ref category), _decimalFormat);
						lane.ThresholdMultiplier = float.Parse(load.GetStringData("RadarTuning.Lane" + _restorableLaneIndices[i] + ".ThresholdMultiplier", ref category), _decimalFormat);
						lane.VolumeMultiplier = float.Parse(load.GetStringData("RadarTuning.Lane" + _restorableLaneIndices[i] + ".VolumeMultiplier", ref category), _decimalFormat);

						// Direction protection and the approach bitmap have their own try, so a
						// file without these keys still restores the lane with HDLane's defaults.
						// Bit j of the bitmap sets approach j: a stored 5 (binary 101) enables
						// approaches 0 and 2 and clears the rest.
						try
						{
							lane.DirectionProtection = bool.Parse(load.GetStringData("RadarTuning.Lane" + _restorableLaneIndices[i] + ".DirectionProtection", ref category));

							byte approachesBitfield = byte.Parse(load.GetStringData("Lane" + _restorableLaneIndices[i] + ".ApproachesBitmap", ref category));
							for (int j = 0; j < lane.Approaches.Length; j++)
							{
								lane.Approaches[j] = false;
								if ((approachesBitfield & (1 << j)) > 0)
								{
									lane.Approaches[j] = true;
								}
							}
						}
						catch
						{ }
						// The sensor's lane table is cleared once, just before the first lane is
						// sent. A filtered list with no lanes sends nothing, not even the clear.
						if (i == 0)//this is the first lane being written with this restore
						{
							//clear the lane configuration before the first lane is written
							new ClearLaneConfigMsg(true, 0, 0).Communicate();
						}
						// Every lane goes out through a SavedLaneMsg constructed with index 0. The
						// first lane that fails to communicate ends the section with false.
						if (!new SavedLaneMsg(0, lane, HDMsg.AccessType.set).Communicate())
							return false;
					}
				}
				catch
				{
					return false;
				}
				// On non-legacy drivers this returns true once every kept lane has been sent,
				// including when LanePrep kept none.
				return true;
			}
			return false;
		}
		private bool RestoreLaneInfo(ref StreamReader sr)
		{
			// Text format: the whole lane-information payload comes from a single line parsed like
			// the other sections.
			LaneInformationMsg msg = new LaneInformationMsg(HDMsg.AccessType.set);

			string[] dataStrings = sr.ReadLine().Split(';');
			byte[] data = new byte[dataStrings.Length - 1];
			for(int i = 0; i < dataStrings.Length - 1; i++)
			{
				try
				{
					data[i] = (byte)int.Parse(dataStrings[i]);
				}
				catch(Exception)
				{ return false; }
			}
			msg.RequestPacket.Payload.Data = data;

			if (msg.Communicate() && msg.ValidResponse)
			{
				return true;
			}

			return false;
		}
		#endregion
		#region ApproachInformation
		private bool BackupApproachInfo(ref LoadSaveLog save)
		{
			// Groups are stored with their lane lists. Group{i}.Lane.Count tells the restore how
			// many Group{i}.Lane{j} keys to read.
			ApproachInformationMsg ai = new ApproachInformationMsg(HDMsg.AccessType.get);
			if (ai.Communicate() && ai.ValidResponse)
			{
				save.SetStringData("Groups.Count", ai.NumConfiguredApproaches.ToString());
				for (int i = 0; i < ai.NumConfiguredApproaches; i++)
				{
					save.SetStringData("Group" + i + ".Description", ai.Approaches[i].Description.Trim('\0'));
					save.SetStringData("Group" + i + ".Direction", ai.Approaches[i].Direction.ToString());
					save.SetStringData("Group" + i + ".Lane.Count", ai.Approaches[i].Lanes.Length.ToString());
					for (int j = 0; j < ai.Approaches[i].Lanes.Length; j++)
					{
						save.SetStringData("Group" + i + ".Lane" + j, ai.Approaches[i].Lanes[j].ToString());
					}
				}
				return true;
			}
			else
				return false;
		}
		private bool RestoreApproachInfo(ref LoadSaveLog load, ref bool category)
		{
			// Without the approaches licence the section is skipped and reported as successful, so
			// it never blocks a restore.
			if (!License.Instance.ApproachesAllowed)
			{
				return true;
			}
			ApproachInformationMsg ai = new ApproachInformationMsg(HDMsg.AccessType.set);
			try
			{
				int numAppr = int.Parse(load.GetStringData("Groups.Count", ref category));
				// The count is cast to byte for the message. Lane numbers inside each group are
				// sent as stored, not renumbered by LanePrep.
				ai.NumApproachesInMsg = (byte)numAppr;
				ApproachInformation[] aArr = new ApproachInformation[numAppr];
				for (int i = 0; i < aArr.Length; i++)
				{
					aArr[i] = new ApproachInformation();
					aArr[i].Description = load.GetStringData("Group" + i + ".Description", ref category);
					aArr[i].Direction = load.GetStringData("Group" + i + ".Direction", ref category)[0];
					// Each group's lane array is sized from its own stored count, so groups may
					// list different numbers of lanes.
					int[] lArr = new int[int.Parse(load.GetStringData("Group" + i + ".Lane.Count", ref category))];
					for (int j = 0; j < lArr.Length; j++)
					{
						lArr[j] = int.Parse(load.GetStringData("Group" + i + ".Lane" + j, ref category));
					}
					aArr[i].Lanes = lArr;
				}
				ai.Approaches = aArr;
				ai.NumConfiguredApproaches = (byte)aArr.Length;
			}
			catch
			{
				return false;
			}
			if (ai.Communicate() && ai.ValidResponse)
			{
				return true;
			}
			return false;
		}
		private bool RestoreApproachInfo(ref StreamReader sr)
		{
			ApproachInformationMsg msg = new ApproachInformationMsg(HDMsg.AccessType.set);

			string[] dataStrings = sr.ReadLine().Split(';');
			byte[] data = new byte[dataStrings.Length - 1];
			for(int i = 0; i < dataStrings.Length - 1; i++)
			{
				try
				{
					data[i] = (byte)int.Parse(dataStrings[i]);
				}
				catch(Exception)
				{ return false; }
			}
			msg.RequestPacket.Payload.Data = data;
			if(msg.Communicate() && msg.ValidResponse)
			{
				return true;
			}

			return false;
		}
		#endregion
		#region DataConfiguration
		/// <summary>
		/// Push configurations are saved as enum names plus return IDs. Loop separation and size go
		/// through FormatFeet, so the file holds a decimal number rather than the packed message
		/// value.
		/// </summary>
		private bool BackupDataConfig(ref LoadSaveLog save)
		{
			DataConfigurationMsg dc = new DataConfigurationMsg(HDMsg.AccessType.get);
			if (dc.Communicate() && dc.ValidResponse)
			{
				save.SetStringData("DataInterval", dc.DataInterval.ToString());
				save.SetStringData("IntervalMode", dc.IntervalMode.ToString());
				//event push config
				save.SetStringData("EventPushCfg.DataFormat", dc.EventPushCFG.DataFormat.ToString());
				save.SetStringData("EventPushCfg.OutputPort", dc.EventPushCFG.OutputPort.ToString());
				// PushEnabled goes through a SetStringData overload that accepts it directly.
				// RestoreDataConfig reads it back with GetBoolData.
				save.SetStringData("EventPushCfg.PushEnabled", dc.EventPushCFG.PushEnabled);
				save.SetStringData("EventPushCfg.PushReturnID", dc.EventPushCFG.PushReturnId.Id.ToString());
				save.SetStringData("EventPushCfg.PushReturnSubnetID", dc.EventPushCFG.PushReturnId.Subnet.ToString());
				//internal push config
				save.SetStringData("IntervalPushCfg.DataFormat", dc.IntervalPushCFG.DataFormat.ToString());
				save.SetStringData("IntervalPushCfg.OutputPort", dc.IntervalPushCFG.OutputPort.ToString());
				save.SetStringData("IntervalPushCfg.PushEnabled", dc.IntervalPushCFG.PushEnabled);
				save.SetStringData("IntervalPushCfg.PushReturnID", dc.IntervalPushCFG.PushReturnId.Id.ToString());
				save.SetStringData("IntervalPushCfg.PushReturnSubnetID", dc.IntervalPushCFG.PushReturnId.Subnet.ToString());
				//presence push config
				save.SetStringData("PresencePushCFG.DataFormat", dc.PresencePushCFG.DataFormat.ToString());
				save.SetStringData("PresencePushCFG.OutputPort", dc.PresencePushCFG.OutputPort.ToString());
				save.SetStringData("PresencePushCFG.PushEnabled", dc.PresencePushCFG.PushEnabled);
				save.SetStringData("PresencePushCFG.PushReturnID", dc.PresencePushCFG.PushReturnId.Id.ToString());
				save.SetStringData("PresencePushCFG.PushReturnSubnetID", dc.PresencePushCFG.PushReturnId.Subnet.ToString());
				//loop separation and size
				save.SetStringData("LoopSeparation", FormatFeet(dc.LoopSeparation));
				save.SetStringData("LoopSize", FormatFeet(dc.LoopSize));
				return true;
			}
			else
				return false;
		}
		/// <summary>
		/// Decodes an 8.8 fixed-point value: the high byte is the whole part and the low byte
		/// counts 256ths. Example: 2688 (0x0A80) gives 10 + 128 / 256 = 10.5, written as "10.5"
		/// with one decimal place. Bits above the low 16 are ignored.
		/// </summary>
		public string FormatFeet(int size)
		{
			string temp = "";
			float feet = (float)((size & 0xFF00) >> 8);
			feet += (float)(size & 0xFF) / 256.0f;
			temp = feet.ToString("0.0", _decimalFormat);
			return temp;
		}
		/// <summary>
		/// Packs feet and inches into 8.8 fixed point, converting inches to 256ths of a foot and
		/// adding 1. Example: 6 ft 6 in gives (6 &lt;&lt; 8) + (int)(6 * 256.0 / 12) + 1 = 1536 +
		/// 128 + 1 = 1665.
		/// </summary>
		public int FormatForMsg(int feet, int inches)
		{
			int value = (feet << 8) + ((int)(inches * 256.0 / 12) + 1);
			return value;
		}
		/// <summary>
		/// Inverse of FormatFeet: the whole part goes to the high byte and the fraction is rounded
		/// to the nearest 256th. Example: 10.5 gives 10 &lt;&lt; 8 = 2560 plus (int)(0.5 * 256 +
		/// 0.5) = 128, so 2688, which FormatFeet turns back into "10.5". A fraction that rounds to
		/// 256, such as .999, carries one into the whole part.
		/// </summary>
		private int FormatForMsg(double meters)
		{
			int feet = (int)meters;
			int inches = (int)((meters - feet) * 256 + 0.5);
			feet <<= 8;
			feet += inches;
			return feet;
		}
		private bool RestoreDataConfig(ref LoadSaveLog load, ref bool category)
		{
			DataConfigurationMsg dc = new DataConfigurationMsg(HDMsg.AccessType.set);
            // The request starts from a new zeroed 25-byte payload. Unlike the general config
            // restore, nothing is fetched from the sensor first.
            dc.RequestPacket.Payload.Data = new byte[25];
			try
			{
				//internval
				dc.DataInterval = int.Parse(load.GetStringData("DataInterval", ref category));
				// Enum.Parse with ignoreCase accepts the names BackupDataConfig wrote with
				// ToString. An unknown name throws, and the section fails before anything is sent.
				dc.IntervalMode = (DataConfigurationMsg.IntervalModeValue)Enum.Parse(typeof(DataConfigurationMsg.IntervalModeValue), load.GetStringData("IntervalMode", ref category), true);
				//event push config
				DataPushConfiguration ge = new DataPushConfiguration();
				ge.DataFormat = (DataPushConfiguration.format)Enum.Parse(typeof(DataPushConfiguration.format), load.GetStringData("EventPushCfg.DataFormat", ref category), true);
				ge.OutputPort = (DataPushConfiguration.port)Enum.Parse(typeof(DataPushConfiguration.port), load.GetStringData("EventPushCfg.OutputPort", ref category), true);
				ge.PushEnabled = load.GetBoolData("EventPushCfg.PushEnabled", ref category);
				ge.PushReturnId.Id = int.Parse(load.GetStringData("EventPushCfg.PushReturnID", ref category));
				ge.PushReturnId.Subnet = (byte)int.Parse(load.GetStringData("EventPushCfg.PushReturnSubnetID", ref category));
				dc.EventPushCFG = ge;
				//internal push config
				DataPushConfiguration gi = new DataPushConfiguration();
				gi.DataFormat = (DataPushConfiguration.format)Enum.Parse(typeof(DataPushConfiguration.format), load.GetStringData("IntervalPushCfg.DataFormat", ref category), true);
				gi.OutputPort = (DataPushConfiguration.port)Enum.Parse(typeof(DataPushConfiguration.port), load.GetStringData("IntervalPushCfg.OutputPort", ref category), true);
				gi.PushEnabled = load.GetBoolData("IntervalPushCfg.PushEnabled", ref category);
				gi.PushReturnId.Id = int.Parse(load.GetStringData("IntervalPushCfg.PushReturnID", ref category));
				gi.PushReturnId.Subnet = (byte)int.Parse(load.GetStringData("IntervalPushCfg.PushReturnSubnetID", ref category));
				dc.IntervalPushCFG = gi;
				//presence push config
				DataPushConfiguration gp = new DataPushConfiguration();
				gp.DataFormat = (DataPushConfiguration.format)Enum.Parse(typeof(DataPushConfiguration.format), load.GetStringData("PresencePushCFG.DataFormat", ref category), true);
				gp.OutputPort = (DataPushConfiguration.port)Enum.Parse(typeof(DataPushConfiguration.port), load.GetStringData("PresencePushCFG.OutputPort", ref category), true);
				gp.PushEnabled = load.GetBoolData("PresencePushCFG.PushEnabled", ref category);
				gp.PushReturnId.Id = int.Parse(load.GetStringData("PresencePushCFG.PushReturnID", ref category));
				gp.PushReturnId.Subnet = (byte)int.Parse(load.GetStringData("PresencePushCFG.PushReturnSubnetID", ref category));
				dc.PresencePushCFG = gp;
				//loop sizes and spacing
				double tempSep = double.Parse(load.GetStringData("LoopSeparation", ref category), _decimalFormat);
				double tempSize = double.Parse(load.GetStringData("LoopSize", ref category), _decimalFormat);
				dc.LoopSeparation = FormatForMsg(tempSep);
				dc.LoopSize = FormatForMsg(tempSize);
			}
			catch
			{
				return false;
			}
			// The message goes out only after every field has parsed, and success also requires a
			// valid reply.
			if (dc.Communicate() && dc.ValidResponse)
			{
				return true;
			}
			return false;
		}
		private bool RestoreDataConfig(ref StreamReader sr)
		{
			DataConfigurationMsg msg = new DataConfigurationMsg(HDMsg.AccessType.set);

			string[] dataStrings = sr.ReadLine().Split(';');
			byte[] data = new byte[dataStrings.Length - 1];
			for(int i = 0; i < dataStrings.Length - 1; i++)
			{
				try
				{
					data[i] = (byte)int.Parse(dataStrings[i]);
				}
				catch(Exception)
				{ return false; }
			}
			msg.RequestPacket.Payload.Data = data;
			if(msg.Communicate() && msg.ValidResponse)
			{
				return true;
			}

			return false;
		}
		#endregion
		#region DAQConfiguration
		private bool BackupDAQConfig(ref LoadSaveLog save)
		{
			DAQConfigMsg msg = new DAQConfigMsg(HDMsg.AccessType.get);
			if (msg.Communicate() && msg.ValidResponse)
			{
				// The DAQ mode is stored as its integer and sent back through the ConfigMode
				// setter.
				save.SetStringData("DAQ.ConfigMode", msg.ConfigMode.ToString());
				return true;
			}
			return false;
		}
		private bool RestoreDAQConfig(ref LoadSaveLog load, ref bool category)
		{
			DAQConfigMsg msg = new DAQConfigMsg(HDMsg.AccessType.set);
			try
			{
                // A two-byte payload is in place before ConfigMode is assigned into the request.
                msg.RequestPacket.Payload.Data = new byte[2];
				msg.ConfigMode = int.Parse(load.GetStringData("DAQ.ConfigMode", ref category));
			}
			catch
			{
				return false;
			}
			if (msg.Communicate() && msg.ValidResponse)
			{
				return true;
			}
			return false;
		}
		private bool RestoreDAQConfig(ref StreamReader sr)
		{
			DAQConfigMsg msg = new DAQConfigMsg(HDMsg.AccessType.set);

			string[] dataStrings = sr.ReadLine().Split(';');
			byte[] data = new byte[dataStrings.Length - 1];
			for(int i = 0; i < dataStrings.Length - 1; i++)
			{
				try
				{
					data[i] = (byte)int.Parse(dataStrings[i]);
				}
				catch(Exception)
				{ return false; }
			}
			msg.RequestPacket.Payload.Data = data;
			if(msg.Communicate() && msg.ValidResponse)
			{
				return true;
			}

			return false;
		}
		#endregion
		#region UARTConfiguration
		/// <summary>
		/// Each baud rate is stored as the integer the message reports. RestoreUARTConfig treats
		/// values 3 to 7 as codes when deciding whether the host's own port must change.
		/// </summary>
		private bool BackupUARTConfig(ref LoadSaveLog save)
		{
			UARTConfigurationMsg msg = new UARTConfigurationMsg(HDMsg.AccessType.get);
			if (msg.Communicate() && msg.ValidResponse)
			{
				save.SetStringData("RS232.HWHandshake", msg.RS232HWHandshake.ToString());
				save.SetStringData("RS232.BaudRate", msg.UART1BaudRate.ToString());
				save.SetStringData("RS232.TurnAroundTime", msg.UART1TurnAroundTime.ToString());

				save.SetStringData("RS485.Termination", msg.RS485Termination.ToString());
				save.SetStringData("RS485.BaudRate", msg.UART0BaudRate.ToString());
				save.SetStringData("RS485.TurnAroundTime", msg.UART0TurnAroundTime.ToString());

				save.SetStringData("ExpansionPort0.HWHandshake", msg.ExpPort0HWHandshake.ToString());
				save.SetStringData("ExpansionPort0.Termination", msg.ExpPort0Termination.ToString());
				save.SetStringData("ExpansionPort0.BaudRate", msg.UART2BaudRate.ToString());
				save.SetStringData("ExpansionPort0.TurnAroundTime", msg.UART2TurnAroundTime.ToString());

				save.SetStringData("ExpansionPort1.HWHandshake", msg.ExpPort1HWHandshake.ToString());
				save.SetStringData("ExpansionPort1.Termination", msg.ExpPort1Termination.ToString());
				save.SetStringData("ExpansionPort1.BaudRate", msg.UART3BaudRate.ToString());
				save.SetStringData("ExpansionPort1.TurnAroundTime", msg.UART3TurnAroundTime.ToString());
				return true;
			}
			else
				return false;
		}
		private bool RestoreUARTConfig(ref LoadSaveLog load, ref bool category)
		{
			UARTConfigurationMsg msg = new UARTConfigurationMsg(HDMsg.AccessType.set);
            // A new zeroed 18-byte payload, as with the data configuration restore.
            msg.RequestPacket.Payload.Data = new byte[18];
			// Both host-side rates default to 9600, which is also what any stored code outside 3
			// to 7 leaves them at.
			SerialComm.Baud rs485Baud = SerialComm.Baud.S9600, rs232Baud = SerialComm.Baud.S9600;
			try
			{
				int tempRS232 = 0, tempRS485 = 0;
				msg.RS232HWHandshake = int.Parse(load.GetStringData("RS232.HWHandshake", ref category));
				// The stored value is assigned to the message and also kept in tempRS232 for the
				// host-side mapping below; the RS485 line does the same with tempRS485.
				msg.UART1BaudRate = tempRS232 = int.Parse(load.GetStringData("RS232.BaudRate", ref category));
				msg.UART1TurnAroundTime = int.Parse(load.GetStringData("RS232.TurnAroundTime", ref category));
				msg.RS485Termination = int.Parse(load.GetStringData("RS485.Termination", ref category));
				msg.UART0BaudRate = tempRS485 = int.Parse(load.GetStringData("RS485.BaudRate", ref category));
				msg.UART0TurnAroundTime = int.Parse(load.GetStringData("RS485.TurnAroundTime", ref category));
				msg.ExpPort0HWHandshake = int.Parse(load.GetStringData("ExpansionPort0.HWHandshake", ref category));
				msg.ExpPort0Termination = int.Parse(load.GetStringData("ExpansionPort0.Termination", ref category));
				msg.UART2BaudRate = int.Parse(load.GetStringData("ExpansionPort0.BaudRate", ref category));
				msg.UART2TurnAroundTime = int.Parse(load.GetStringData("ExpansionPort0.TurnAroundTime", ref category));
				msg.ExpPort1HWHandshake = int.Parse(load.GetStringData("ExpansionPort1.HWHandshake", ref category));
				msg.ExpPort1Termination = int.Parse(load.GetStringData("ExpansionPort1.Termination", ref category));
				msg.UART3BaudRate = int.Parse(load.GetStringData("ExpansionPort1.BaudRate", ref category));
				msg.UART3TurnAroundTime = int.Parse(load.GetStringData("ExpansionPort1.TurnAroundTime", ref category));
				// Maps codes to host rates: 3 is 115200, 4 is 57600, 5 is 38400, 6 is 19200, 7 is
				// 9600. Example: an RS485 code of 4 selects 57600.
				switch (tempRS485)
				{
					case 3:
						rs485Baud = SerialComm.Baud.S115200;
						break;
					case 4:
						rs485Baud = SerialComm.Baud.S57600;
						break;
					case 5:
						rs485Baud = SerialComm.Baud.S38400;
						break;
					case 6:
						rs485Baud = SerialComm.Baud.S19200;
						break;
					case 7:
						rs485Baud = SerialComm.Baud.S9600;
						break;
				}
				switch (tempRS232)
				{
					case 3:
						rs232Baud = SerialComm.Baud.S115200;
						break;
					case 4:
						rs232Baud = SerialComm.Baud.S57600;
						break;
					case 5:
						rs232Baud = SerialComm.Baud.S38400;
						break;
					case 6:
						rs232Baud = SerialComm.Baud.S19200;
						break;
					case 7:
						rs232Baud = SerialComm.Baud.S9600;
						break;
				}
			}
			catch
			{
				return false;
			}

			// Asks which port the host is talking through before the new settings go out. If the
			// query fails, msgText stays empty and no host baud change is made.
			UARTIDMsg idmsg = new UARTIDMsg();
			string msgText = "";
			if (idmsg.Communicate())
			{
				msgText = idmsg.CurrentID;
			}

			// After the sensor accepts the new settings, the host follows on the port it uses.
			// Example: connected over RS485 at 9600 with a stored code of 3, HDDriver switches to
			// 115200 so later messages still reach the sensor.
			if (msg.Communicate() && msg.ValidResponse)
			{
				//If the file writes a different baud to the communicating port's current id
				//Adjust the baudrate to avoid comm failure after config load
				if (msgText == "RS485" && HDDriver._port.PortBaud != rs485Baud)
				{
					HDDriver.AdjustSerialBaudrate(rs485Baud);
				}
				else if (msgText == "RS232" && HDDriver._port.PortBaud != rs232Baud)
				{
					HDDriver.AdjustSerialBaudrate(rs232Baud);
				}
				return true;
			}
			return false;
		}
		private bool RestoreUARTConfig(ref StreamReader sr)
		{
			UARTConfigurationMsg msg = new UARTConfigurationMsg(HDMsg.AccessType.set);

			string[] dataStrings = sr.ReadLine().Split(';');
			byte[] data = new byte[dataStrings.Length - 1];
			for(int i = 0; i < dataStrings.Length - 1; i++)
			{
				try
				{
					data[i] = (byte)int.Parse(dataStrings[i]);
				}
				catch(Exception)
				{ return false; }
			}
			msg.RequestPacket.Payload.Data = data;
			if(msg.Communicate() && msg.ValidResponse)
			{
				return true;
			}

			return false;
		}
		#endregion
		#region LaneConfiguration
		/// <summary>
		/// On legacy drivers this runs LanePrep and sends the kept lanes' states, ranges and
		/// directions in one SavedCfgMsg, renumbered from 0. On other drivers it returns true
		/// without sending, and ranges go out with RestoreLaneInfo instead.
		/// </summary>
		private bool RestoreLaneConfig(ref LoadSaveLog load, ref bool category)
		{
			if (HDDriver.IsLegacy)
			{
				SavedCfgMsg cfg = new SavedCfgMsg(HDMsg.AccessType.set);
				try
				{
					LanePrep(ref load, ref category);
					LaneStruct[] ls = new LaneStruct[_restorableLaneIndices.Count];
					for (int i = 0; i < ls.Length; i++)
					{
						ls[i] = new LaneStruct();
						int state = int.Parse(load.GetStringData("Lane" + _restorableLaneIndices[i] + ".State", ref category));
						switch (state)
						{
							case 0:
								ls[i]._state = LaneState.active;
								break;
							case 1:
								ls[i]._state = LaneState.inactive;
								break;
							case 2:
								ls[i]._state = LaneState.exclusion;
								break;
							default:
								ls[i]._state = LaneState.invalid;
								break;
						}
						// Ranges parse with the '.' format used at backup, so "12.50" reads as
						// 12.5 on any device culture.
						ls[i]._nearRange = double.Parse(load.GetStringData("Lane" + _restorableLaneIndices[i] + ".NearRange", ref category), _decimalFormat);
						ls[i]._farRange = double.Parse(load.GetStringData("Lane" + _restorableLaneIndices[i] + ".FarRange", ref category), _decimalFormat);
						char temp = load.GetStringData("Lane" + _restorableLaneIndices[i] + ".Direction", ref category)[0];
						if (temp == 'L')
							ls[i]._direction = LaneDirection.LeftDirFrSide;
						else if (temp == 'R')
							ls[i]._direction = LaneDirection.RightDirFrSide;
						else if (temp == 'B')
							ls[i]._direction = LaneDirection.BothDir;
					}
					cfg.LanesArr = ls;
				}
				catch
				{
					return false;
				}
				if (cfg.Communicate() && cfg.ValidResponse)
				{
					return true;
				}
				return false;
			}
			else
			{
				return true;
			}
		}
		/// <summary>
		/// On non-legacy drivers this returns true without reading a line from the file.
		/// </summary>
		private bool RestoreLaneConfig(ref StreamReader sr)
		{
			if (HDDriver.IsLegacy)
			{
				SavedCfgMsg msg = new SavedCfgMsg(HDMsg.AccessType.set);

				string[] dataStrings = sr.ReadLine().Split(';');
				byte[] data = new byte[dataStrings.Length - 1];
				for (int i = 0; i < dataStrings.Length - 1; i++)
				{
					try
					{
						data[i] = (byte)int.Parse(dataStrings[i]);
					}
					catch (Exception)
					{ return false; }
				}
				msg.RequestPacket.Payload.Data = data;

				if (msg.Communicate() && msg.ValidResponse)
				{
					return true;
				}

				return false;
			}
			else
			{
				return true;
			}
		}
		#endregion
		#region ClassificationConfiguration
		/// <summary>
		/// Only delivery is checked here, not ValidResponse. Each bound is stored with two
		/// decimals.
		/// </summary>
		private bool BackupClassConfig(ref LoadSaveLog save)
		{
			ClassificationConfigMsg cc = new ClassificationConfigMsg(HDMsg.AccessType.get);
			if (cc.Communicate())
			{
				save.SetStringData("Classification.Count", cc.BoundaryCount.ToString());
				for (int i = 0; i < cc.BoundaryCount; i++)
				{
					save.SetStringData("Class" + i + ".UpperBound", cc.ClassificationBoundaries[i].ToString("0.00", _decimalFormat));
				}
				return true;
			}
			else
				return false;
		}
		private bool RestoreClassConfig(ref LoadSaveLog load, ref bool category)
		{
			ClassificationConfigMsg cc = new ClassificationConfigMsg(HDMsg.AccessType.set);
			try
			{
				int temp = int.Parse(load.GetStringData("Classification.Count", ref category));
				// The count sent is capped at MaxClassBinsAllowed, while every stored bound is
				// still parsed into the array. Example: 6 stored bounds with a limit of 4 sends
				// BoundaryCount 4 together with a six-element array.
				cc.BoundaryCount = temp > License.Instance.MaxClassBinsAllowed ? License.Instance.MaxClassBinsAllowed : temp;
				float[] ubounds = new float[temp];
				for (int i = 0; i < ubounds.Length; i++)
				{
					ubounds[i] = float.Parse(load.GetStringData("Class" + i + ".UpperBound", ref category), _decimalFormat);
				}
				cc.ClassificationBoundaries = ubounds;
			}
			catch
			{
				return false;
			}
			if (cc.Communicate() && cc.ValidResponse)
			{
				return true;
			}
			return false;
		}
		private bool RestoreClassConfig(ref StreamReader sr)
		{
			ClassificationConfigMsg msg = new ClassificationConfigMsg(HDMsg.AccessType.set);

			string[] dataStrings = sr.ReadLine().Split(';');
			byte[] data = new byte[dataStrings.Length - 1];
			for(int i = 0; i < dataStrings.Length - 1; i++)
			{
				try
				{
					data[i] = (byte)int.Parse(dataStrings[i]);
				}
				catch(Exception)
				{ return false; }
			}
			// Two payload bytes per boundary, so 6 bytes give 3 boundaries. With fewer than 2
			// bytes the count is 0 and the payload stays as the message built it.
			msg.BoundaryCount = data.Length / 2;
			if(data.Length >= 2)
			{
				msg.RequestPacket.Payload.Data = data;
			}

			if(msg.Communicate() && msg.ValidResponse)
			{
				return true;
			}

			return false;
		}
		#endregion
		#region Speed Bin Config
		private bool BackupSpeedBinConfig(ref LoadSaveLog save)
		{
			AdvancedSpeedClassificationConfigMsg msg = new AdvancedSpeedClassificationConfigMsg(HDMsg.AccessType.get);
			if (msg.Communicate())
			{
				save.SetStringData("SpeedBin.Count", msg.BoundaryCount.ToString());
				// Both the reported count and the array length bound the loop. If the count
				// exceeds the array, only the available entries are written, while SpeedBin.Count
				// still records the reported count.
				for (int i = 0; i < msg.BoundaryCount && i < msg.SpeedBoundaries.Length; i++)
				{
					save.SetStringData("SpeedBin" + i + ".UpperBound", msg.SpeedBoundaries[i].ToString("0.00", _decimalFormat));
				}
				return true;
			}
			return false;
		}
		private bool RestoreSpeedBinConfig(ref LoadSaveLog load, ref bool category)
		{
			AdvancedSpeedClassificationConfigMsg msg = new AdvancedSpeedClassificationConfigMsg(HDMsg.AccessType.set);
			try
			{
				int count = int.Parse(load.GetStringData("SpeedBin.Count", ref category));
				// A file with more bins than the licence allows sends an empty boundary list and
				// leaves BoundaryCount at the message's default. Otherwise the count and bounds go
				// out as stored.
				if(count > License.Instance.SpeedBinsAllowed)
				{
					msg.SpeedBoundaries = new float[0];
				}
				else
				{
					msg.BoundaryCount = count;
					float[] ubounds = new float[count];
					for (int i = 0; i < count; i++)
					{
						ubounds[i] = float.Parse(load.GetStringData("SpeedBin" + i + ".UpperBound", ref category), _decimalFormat);
					}
					msg.SpeedBoundaries = ubounds;
				}
			}
			catch
			{
				return false;
			}
			if (msg.Communicate() && msg.ValidResponse)
			{
				return true;
			}
			return false;
		}
		private bool RestoreSpeedBinConfig(ref StreamReader sr)
		{
			// The text path uses SpeedClassificationConfigMsg rather than the Advanced message
			// used by the key-value path. Its payload follows the same two-bytes-per-boundary rule
			// as the class config.
			SpeedClassificationConfigMsg msg = new SpeedClassificationConfigMsg(HDMsg.AccessType.set);

			string[] dataStrings = sr.ReadLine().Split(';');
			byte[] data = new byte[dataStrings.Length - 1];
			for(int i = 0; i < dataStrings.Length - 1; i++)
			{
				try
				{
					data[i] = (byte)int.Parse(dataStrings[i]);
				}
				catch(Exception)
				{ return false; }
			}
			msg.BoundaryCount = data.Length / 2;
			if(data.Length >= 2)
			{
				msg.RequestPacket.Payload.Data = data;
			}

			if(msg.Communicate() && msg.ValidResponse)
			{
				return true;
			}

			return false;
		}
		#endregion
		#region Direction Bin Config
		private bool BackupDirectionBinConfig(ref LoadSaveLog save)
		{
			DirectionClassificationConfigMsg msg = new DirectionClassificationConfigMsg(HDMsg.AccessType.get);
			if (msg.Communicate())
			{
				// Only delivery decides success here. The flag goes through the same SetStringData
				// overload used for other booleans.
				save.SetStringData("DirectionBins.Enabled", msg.Enabled);
				return true;
			}
			return false;
		}
		/// <summary>
		/// Never fails. An unanswered query stores false, so every backup file carries this key.
		/// </summary>
		private bool BackupZeroVolZeroSpdConfig(ref LoadSaveLog save)
		{
			ZeroVolZeroSpeedConfigMsg msg = new ZeroVolZeroSpeedConfigMsg(HDMsg.AccessType.get);
			if (msg.Communicate())
			{
				save.SetStringData("ZeroVolumeZeroSpeed.Enabled", msg.Enabled);
			}
			else
			{
				save.SetStringData("ZeroVolumeZeroSpeed.Enabled", false);
			}
			return true;
		}
		/// <summary>
		/// Never fails. An unanswered query stores the text FormatFeet makes from 255 instead of
		/// the sensor's value.
		/// </summary>
		private bool BackupMaxVehicleLengthConfig(ref LoadSaveLog save)
		{
			MaxVehicleLengthMsg msg = new MaxVehicleLengthMsg(HDMsg.AccessType.get);
			if (msg.Communicate())
			{
				save.SetStringData("MaxVehicleLength", FormatFeet(msg.MaxVehicleLength));
			}
			else
			{
				save.SetStringData("MaxVehicleLength", FormatFeet(255));
			}
			return true;
		}
		private bool RestoreDirectionBinConfig(ref LoadSaveLog load, ref bool category)
		{
			DirectionClassificationConfigMsg msg = new DirectionClassificationConfigMsg(HDMsg.AccessType.set);
			// Without the direction-bins licence the section is skipped and counted as successful,
			// and the message built above is not sent.
			if (!License.Instance.DirectionBinsAllowed)
			{
				return true;
			}
			try
			{
				msg.Enabled = load.GetBoolData("DirectionBins.Enabled", ref category);
			}
			catch
			{
				return false;
			}
			if (msg.Communicate() && msg.ValidResponse)
			{
				return true;
			}
			return false;
		}
		private bool RestoreDirectionBinConfig(ref StreamReader sr)
		{
			DirectionClassificationConfigMsg msg = new DirectionClassificationConfigMsg(HDMsg.AccessType.set);

			string[] dataStrings = sr.ReadLine().Split(';');
			byte[] data = new byte[dataStrings.Length - 1];
			for(int i = 0; i < dataStrings.Length - 1; i++)
			{
				try
				{
					data[i] = (byte)int.Parse(dataStrings[i]);
				}
				catch(Exception)
				{ return false; }
			}
			msg.RequestPacket.Payload.Data = data;

			if(msg.Communicate() && msg.ValidResponse)
			{
				return true;
			}

			return false;
		}
		#endregion
		#region Zero-Volume Zero-Speed Config
		private bool RestoreZeroVolumeZeroSpeedConfig(ref LoadSaveLog load, ref bool category)
		{
			ZeroVolZeroSpeedConfigMsg msg = new ZeroVolZeroSpeedConfigMsg(HDMsg.AccessType.set);
			try
			{
				// A missing or unreadable flag fails the section before anything is sent.
				msg.Enabled = load.GetBoolData("ZeroVolumeZeroSpeed.Enabled", ref category);
			}
			catch
			{
				return false;
			}
			if (msg.Communicate() && msg.ValidResponse)
			{
				return true;
			}
			return false;
		}
		private bool RestoreZeroVolumeZeroSpeedConfig(ref StreamReader sr)
		{
			ZeroVolZeroSpeedConfigMsg msg = new ZeroVolZeroSpeedConfigMsg(HDMsg.AccessType.set);

			string[] dataStrings = sr.ReadLine().Split(';');
			byte[] data = new byte[dataStrings.Length - 1];
			for (int i = 0; i < dataStrings.Length - 1; i++)
			{
				try
				{
					data[i] = (byte)int.Parse(dataStrings[i]);
				}
				catch (Exception)
				{ return false; }
			}
			msg.RequestPacket.Payload.Data = data;

			if (msg.Communicate() && msg.ValidResponse)
			{
				return true;
			}

			return false;
		}
		/// <summary>
		/// A missing or unparsable value is not a failure. It falls back to 255.0, packed as 255
		/// &lt;&lt; 8 = 65280, and only the sensor's reply decides the result.
		/// </summary>
		private bool RestoreMaxVehicleLengthConfig(ref LoadSaveLog load, ref bool category)
		{
			MaxVehicleLengthMsg msg = new MaxVehicleLengthMsg(HDMsg.AccessType.set);
			try
			{
				double val = double.Parse(load.GetStringData("MaxVehicleLength", ref category), _decimalFormat);
				msg.MaxVehicleLength = FormatForMsg(val);
			}
			catch
			{
				msg.MaxVehicleLength = FormatForMsg(255.0);
			}
			if (msg.Communicate() && msg.ValidResponse)
			{
				return true;
			}
			return false;
		}
		#endregion
		#region Broadcast On/Off
		private bool BackupBroadcastOnOff(ref LoadSaveLog save)
		{
			BroadcastOnOffMsg msg = new BroadcastOnOffMsg(HDMsg.AccessType.get, false);
			if (msg.Communicate() && msg.ValidResponse)
			{
				// Stored as "on" or "off". The restore treats anything other than exactly "on" as
				// off.
				save.SetStringData("BroadcastMsg.State", msg.MsgState == BroadcastOnOffMsg.State.on ? "on" : "off");
				return true;
			}
			return false;
		}
		private bool RestoreBroadcastOnOff(ref LoadSaveLog load, ref bool category)
		{
			BroadcastOnOffMsg msg = new BroadcastOnOffMsg(HDMsg.AccessType.set, false);
			try
			{
				string state = load.GetStringData("BroadcastMsg.State", ref category);
				msg.MsgState = BroadcastOnOffMsg.State.Off;
				if (state == "on")
					msg.MsgState = BroadcastOnOffMsg.State.On;
				// The request's sub-ID is forced to 0, as in the text-format restore below.
				msg.RequestPacket.Payload.MsgSubID = 0;
			}
			catch
			{
				return false;
			}
			if (msg.Communicate() && msg.ValidResponse)
			{
				return true;
			}
			return false;
		}
		private bool RestoreBroadcastOnOff(ref StreamReader sr)
		{
			BroadcastOnOffMsg msg = new BroadcastOnOffMsg(HDMsg.AccessType.set, false);

			string[] dataStrings = sr.ReadLine().Split(';');
			byte[] data = new byte[dataStrings.Length - 1];
			for (int i = 0; i < dataStrings.Length - 1; i++)
			{
				try
				{
					data[i] = (byte)int.Parse(dataStrings[i]);
				}
				catch (Exception)
				{ return false; }
			}
			msg.RequestPacket.Payload.Data = data;
			msg.RequestPacket.Payload.MsgSubID = 0;
			if (msg.Communicate() && msg.ValidResponse)
			{
				return true;
			}

			return false;
		}
		#endregion
		#region Push Enable/Disable
		private bool BackupPushEnableDisable(ref LoadSaveLog save)
		{
			PushEnableDisableMsg msg = new PushEnableDisableMsg(HDMsg.AccessType.get);
			if (msg.Communicate() && msg.ValidResponse)
			{
				// The push flag is stored as a boolean and read back with GetBoolData.
				save.SetStringData("Push.Enabled", msg.Enabled);
				return true;
			}
			return false;
		}
		private bool RestorePushEnableDisable(ref LoadSaveLog load, ref bool category)
		{
			PushEnableDisableMsg msg = new PushEnableDisableMsg(HDMsg.AccessType.set);
			try
			{
				msg.Enabled = load.GetBoolData("Push.Enabled", ref category);
			}
			catch
			{
				return false;
			}
			if (msg.Communicate() && msg.ValidResponse)
			{
				return true;
			}
			return false;
		}
		private bool RestorePushEnableDisable(ref StreamReader sr)
		{
			PushEnableDisableMsg msg = new PushEnableDisableMsg(HDMsg.AccessType.set);

			string[] dataStrings = sr.ReadLine().Split(';');
			byte[] data = new byte[dataStrings.Length - 1];
			for(int i = 0; i < dataStrings.Length - 1; i++)
			{
				try
				{
					data[i] = (byte)int.Parse(dataStrings[i]);
				}
				catch(Exception)
				{ return false; }
			}
			msg.RequestPacket.Payload.Data = data;
			if(msg.Communicate() && msg.ValidResponse)
			{
				return true;
			}

			return false;
		}
		#endregion
		#region Communication Protocol
		private bool BackupCommunicationProtocol(ref LoadSaveLog save)
		{
			CommunicationProtocolMsg msg = new CommunicationProtocolMsg(HDMsg.AccessType.get);
			if (msg.Communicate() && msg.ValidResponse)
			{
				// Both protocol flags are stored as booleans and restored together in one set
				// message.
				save.SetStringData("RTMS.Protocol.Enabled", msg.RTMSProtocolEnabled);
				save.SetStringData("SS105.Protocol.Enabled", msg.SS105ProtocolEnabled);
				return true;
			}
			return false;
		}
		private bool RestoreCommunicationProtocol(ref LoadSaveLog load, ref bool category)
		{
			CommunicationProtocolMsg msg = new CommunicationProtocolMsg(HDMsg.AccessType.set);
			try
			{
				msg.RTMSProtocolEnabled = load.GetBoolData("RTMS.Protocol.Enabled", ref category);
				msg.SS105ProtocolEnabled = load.GetBoolData("SS105.Protocol.Enabled", ref category);
			}
			catch
			{
				return false;
			}
			if (msg.Communicate() && msg.ValidResponse)
			{
				return true;
			}
			return false;
		}
		private bool RestoreCommunicationProtocol(ref StreamReader sr)
		{
			CommunicationProtocolMsg msg = new CommunicationProtocolMsg(HDMsg.AccessType.set);

			string[] dataStrings = sr.ReadLine().Split(';');
			byte[] data = new byte[dataStrings.Length - 1];
			for(int i = 0; i < dataStrings.Length - 1; i++)
			{
				try
				{
					data[i] = (byte)int.Parse(dataStrings[i]);
				}
				catch(Exception)
				{ return false; }
			}
			msg.RequestPacket.Payload.Data = data;

			if(msg.Communicate() && msg.ValidResponse)
			{
				return true;
			}

			return false;
		}
		#endregion
		#region Radar Channel
		private bool BackupRadarChannel(ref LoadSaveLog save)
		{
			RadarChannelMsg msg = new RadarChannelMsg(HDMsg.AccessType.get);
			if (msg.Communicate() && msg.ValidResponse)
			{
				// The file holds the byte that RdrGetChannelByte produces from Channel, and the
				// restore passes it back through RdrSetChannelByte.
				save.SetStringData("Radar.Channel", msg.RdrGetChannelByte(msg.Channel).ToString());
				return true;
			}
			return false;
		}
		private bool RestoreRadarChannel(ref LoadSaveLog load, ref bool category)
		{
			RadarChannelMsg msg = new RadarChannelMsg(HDMsg.AccessType.set);
			try
			{
				// Parsed as an int and then cast, so a stored 300 would be sent as 44.
				msg.RdrSetChannelByte((byte)int.Parse(load.GetStringData("Radar.Channel", ref category)));
			}
			catch
			{
				return false;
			}
			if (msg.Communicate() && msg.ValidResponse)
			{
				return true;
			}
			return false;
		}
		private bool RestoreRadarChannel(ref StreamReader sr)
		{
			RadarChannelMsg msg = new RadarChannelMsg(HDMsg.AccessType.set);

			string[] dataStrings = sr.ReadLine().Split(';');
			byte[] data = new byte[dataStrings.Length - 1];
			for(int i = 0; i < dataStrings.Length - 1; i++)
			{
				try
				{
					data[i] = (byte)int.Parse(dataStrings[i]);
				}
				catch(Exception)
				{ return false; }
			}
			msg.RequestPacket.Payload.Data = data;
			if(msg.Communicate() && msg.ValidResponse)
			{
				return true;
			}

			return false;
		}
		#endregion
		#region RadarTuningParams
		/// <summary>
		/// Legacy drivers store tuning for RadarTuning.ConfiguredLanes lanes. On other drivers this
		/// step writes nothing, because BackupLaneInfo has already stored the same RadarTuning.Lane
		/// keys for every lane.
		/// </summary>
		private bool BackupRadarTuning(ref LoadSaveLog save)
		{
			if (HDDriver.IsLegacy)
			{
				RadarTuningMsg msg = new RadarTuningMsg(HDMsg.AccessType.get);
				if (msg.Communicate() && msg.ValidResponse)
				{
					save.SetStringData("RadarTuning.ConfiguredLanes", msg.ConfiguredLanes.ToString());
					for (int i = 0; i < msg.ConfiguredLanes; i++)
					{
						save.SetStringData("RadarTuning.Lane" + i + ".DefaultLoopSizeFactor", msg.TuningParams[i].DefaultLoopSizeFactor.ToString("0.00", _decimalFormat));
						save.SetStringData("RadarTuning.Lane" + i + ".MinGapMultiplier", msg.TuningParams[i].MinGapMultiplier.ToString("0.00", _decimalFormat));
						save.SetStringData("RadarTuning.Lane" + i + ".SpeedMultiplier", msg.TuningParams[i].SpeedMultiplier.ToString("0.00", _decimalFormat));
						save.SetStringData("RadarTuning.Lane" + i + ".ThresholdMultiplier", msg.TuningParams[i].ThresholdMultiplier.ToString("0.00", _decimalFormat));
						save.SetStringData("RadarTuning.Lane" + i + ".VolumeMultiplier", msg.TuningParams[i].VolumeMultiplier.ToString("0.00", _decimalFormat));
					}
					return true;
				}
			}
			else
			{
				return true;
			}
			return false;
		}
		/// <summary>
		/// On legacy drivers this sends tuning for the lanes in _restorableLaneIndices, renumbered
		/// from 0 to match the lane restore, and relies on RestoreLaneConfig having filled them
		/// earlier in the same pass. Other drivers skip it, since RestoreLaneInfo sends tuning with
		/// each lane.
		/// </summary>
		private bool RestoreRadarTuning(ref LoadSaveLog load, ref bool category)
		{
			if (HDDriver.IsLegacy)
			{
				RadarTuningMsg msg = new RadarTuningMsg(HDMsg.AccessType.set);
				try
				{
					// The configured-lane count equals the number of kept lanes, so the tuning
					// array lines up with the lanes just sent.
					msg.ConfiguredLanes = _restorableLaneIndices.Count;
					RadarTuningParams[] rtpArr = new RadarTuningParams[_restorableLaneIndices.Count];
					for (int i = 0; i < _restorableLaneIndices.Count; i++)
					{
						rtpArr[i] = new RadarTuningParams();
						rtpArr[i].DefaultLoopSizeFactor = float.Parse(load.GetStringData("RadarTuning.Lane" + _restorableLaneIndices[i] + ".DefaultLoopSizeFactor", ref category), _decimalFormat);
						rtpArr[i].MinGapMultiplier = float.Parse(load.GetStringData("RadarTuning.Lane" + _restorableLaneIndices[i] + ".MinGapMultiplier", ref category), _decimalFormat);
						rtpArr[i].SpeedMultiplier = float.Parse(load.GetStringData("RadarTuning.Lane" + _restorableLaneIndices[i] + ".SpeedMultiplier", ref category), _decimalFormat);
						rtpArr[i].ThresholdMultiplier = float.Parse(load.GetStringData("RadarTuning.Lane" + _restorableLaneIndices[i] + ".ThresholdMultiplier", ref category), _decimalFormat);
						rtpArr[i].VolumeMultiplier = float.Parse(load.GetStringData("RadarTuning.Lane" + _restorableLaneIndices[i] + ".VolumeMultiplier", ref category), _decimalFormat);
					}
					msg.TuningParams = rtpArr;
				}
				catch
				{
					return false;
				}
				if (msg.Communicate() && msg.ValidResponse)
				{
					return true;
				}
				return false;
			}
			else
			{
				return true;
			}
		}
		private bool RestoreRadarTuning(ref StreamReader sr)
		{
			if (HDDriver.IsLegacy)
			{
				RadarTuningMsg msg = new RadarTuningMsg(HDMsg.AccessType.set);

				// Legacy text format only: one line holds the whole tuning payload. Other drivers
				// return true without reading a line.
				string[] dataStrings = sr.ReadLine().Split(';');
				byte[] data = new byte[dataStrings.Length - 1];
				for (int i = 0; i < dataStrings.Length - 1; i++)
				{
					try
					{
						data[i] = (byte)int.Parse(dataStrings[i]);
					}
					catch (Exception)
					{ return false; }
				}
				msg.RequestPacket.Payload.Data = data;

				if (msg.Communicate() && msg.ValidResponse)
				{
					return true;
				}

				return false;
			}
			else
			{
				return true;
			}
		}
		#endregion
		#endregion
		#region SaveToFlash
		private bool SaveConfigToFlash()
		{
			// Asks the sensor to keep the configuration just sent. True only on delivery plus a
			// valid reply.
			SaveToFlashMsg msg = new SaveToFlashMsg();
			if (msg.Communicate() && msg.ValidResponse)
			{
				return true;
			}

			return false;
		}
		#endregion
		#region Restore Factory Settings
		/// <summary>
		/// sends a load default configuration message
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void FactoryBtnClick(System.Object sender,System.EventArgs e)
		{
            // Nothing is sent unless the user confirms. Any answer other than No goes ahead.
            MessageDlg dlg = new MessageDlg(SSMHDStrings.STR("Restore default factory settings?"), MessageDlgButtons.YesNo, true,
                new Rectangle(ActualLocation.X, ActualLocation.Y, Width, Height));
			dlg.Text = SSMHDStrings.STR("Restore defaults");
            dlg.Icon = IconCE;
			// on NO do nothing
            if (dlg.ShowDialog() == DialogResult.No)
                return;

            LoadDefaultConfigurationMsg ldc = new LoadDefaultConfigurationMsg();
            Cursor.Current = Cursors.WaitCursor;

			// The port in use is read before the reset is sent. Only an RS485 link makes the host
			// switch to 9600 after the reset succeeds.
			bool hasTurnAround = false;
			UARTIDMsg idmsg = new UARTIDMsg();
			if (idmsg.Communicate())
			{
				hasTurnAround = (idmsg.CurrentID == "RS485");
			}

            // Success is judged only by the reset message's delivery. Everything after it in this
            // block runs only then.
            if(ldc.Communicate())
            {
				if(hasTurnAround)
				{
					HDDriver.AdjustSerialBaudrate(SerialComm.Baud.S9600);
				}
                // After a successful reset, classification and speed-bin boundaries are also
                // written explicitly. Their results do not affect the success dialog.
                ClassificationConfigMsg ccm = new ClassificationConfigMsg(HDMsg.AccessType.set);
				ccm.BoundaryCount = 3;
				ccm.ClassificationBoundaries = new float[] { 30, 60, 65535 };
				ccm.Communicate();

				AdvancedSpeedClassificationConfigMsg sbcm = new AdvancedSpeedClassificationConfigMsg(HDMsg.AccessType.set);
				sbcm.BoundaryCount = 4;
				sbcm.SpeedBoundaries = new float[] { 45, 65, 85, 255 };
				sbcm.Communicate();

                Cursor.Current = Cursors.Default;
                MessageDlg success = new MessageDlg(SSMHDStrings.STR("Restore defaults successful!"), MessageDlgButtons.NoButtons, true,
                    new Rectangle(ActualLocation.X, ActualLocation.Y, Width, Height), 2500, 170, 62);
                success.Text = SSMHDStrings.STR("Success") + "...";
                success.Icon = IconCE;
                success.ShowDialog();
                return;
            }
            // Reached only when the reset message fails to communicate, in which case the
            // follow-up boundary messages are not sent.
            Cursor.Current = Cursors.Default;
            MessageDlg failure = new MessageDlg(SSMHDStrings.STR("Failed to restore factory defaults."), MessageDlgButtons.Ok, true,
                new Rectangle(ActualLocation.X, ActualLocation.Y, Width, Height));
            failure.Text = SSMHDStrings.STR("Failed");
            failure.Icon = IconCE;
            failure.ShowDialog();
		}
		#endregion
		#region BrowseBtns
		private void BrowseRestoreBtnClick(System.Object sender,System.EventArgs e)
		{
            if (_browseRestore.ShowDialog() == DialogResult.OK)
			{
				// The chosen path goes into the text box, which RestoreBtnClick reads and
				// OnClosing saves. Cancelling leaves it unchanged.
				_restoreFileTextBox.Text = _browseRestore.FileName;
			}
		}

		private void BrowseBackupBtnClick(System.Object sender,System.EventArgs e)
		{
            if (_browseBackup.ShowDialog() == DialogResult.OK)
			{
				// Same for backups. The save dialog only picks a path; the file is written later
				// by BackupBtnClick.
				_backupFileTextBox.Text = _browseBackup.FileName;
			}
		}
		#endregion
	}
}
