/*
 * Runs the application's home screen: a borderless 240x320 form that first shows a splash image,
 * then lays out the connect, settings, lanes, data and tools panels and routes clicks on them to
 * portal windows or pop-up menus. Main reads the saved zoom and the command-line arguments, writes
 * connection and simulator settings to the registry, builds the form and then runs it. A timer
 * drives a small state machine: it ends the splash, then starts a command-line connect or a bulk
 * sensor upgrade, and steps that upgrade from one sensor to the next as each update finishes. Zoom
 * and language changes rebuild or rescale the panels in place, and connection status changes
 * decide which panels are enabled.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;
using System.Reflection;
using System.ComponentModel;
using System.Threading;
using System.Runtime.InteropServices;
using LorvoRa;
using LorvoRa.Language;
using SSMHDJobs;
using SSMHDCommunication;
using HDProtocol;
using SSMHDLanguage;

namespace SSMHD
{
    /// <summary>
    /// Home form that owns every top-level panel, the communication job and the timer that
    /// sequences startup, connect and bulk upgrade.
    /// </summary>
    public class HomepageForm : BaseForm
    {
        #region Attributes
        /// <summary>
        /// Opens and closes the named portal windows for the panel click handlers.
        /// </summary>
        private PortalKeeper   _keeper;
        private CALDAVIOBaseImage   _background;

		/// <summary>
		/// Connection job that owns the connect panel and its menu panel; a language change
		/// replaces it with a new instance, so handlers are attached again each time one is made.
		/// </summary>
		public CommJob        _commJob;
        /// <summary>
        /// True until the first timer tick; while set, painting shows the splash image and mouse
        /// presses are ignored.
        /// </summary>
        private bool             _doSplash;
        private CALDAVIOBaseImage     _globe;

        private ContextMenu _contextMenu;
        private MenuItem _cmenuItem1, _cmenuItem2, _cmenuItem3, _cmenuItem4;

        /// <summary>
        /// Zoom level picked on the zoom tool but not yet applied (2 or 3); -1 means no pending
        /// pick.
        /// </summary>
        private double _tmpZoom;
        /// <summary>
        /// Records whether any menu panel was open at the last mouse press; OnClosing refuses to
        /// close while it is set.
        /// </summary>
        private bool _menuVisible;

        private SettingsPanel _settingsPanel;
        private LanesPanel    _lanesPanel;
        private LanesMenuPanel _lanesMenuPanel;
        private DataPanel     _dataPanel;
        private DataMenuPanel _dataMenuPanel;
        private ToolsPanel    _toolsPanel;
        private ToolsMenuPanel _toolsMenuPanel;
        /// <summary>
        /// Drives the splash delay, command-line connect and bulk-upgrade steps; each tick disables
        /// it, and only branches that need another step turn it back on.
        /// </summary>
        private System.Windows.Forms.Timer _timer;
        private AboutVersionDlg _versionDlg;
        private AboutDlgForm _aboutDlg;
        /// <summary>
        /// These three flags are set from Main before the form runs and are consumed once by the
        /// timer after the splash ends.
        /// </summary>
        private bool _connectNow;
        private bool _upgrade;
        /// <summary>
        /// Set when a firmware update reports its result during a bulk upgrade, so the next tick
        /// can disconnect and move to the next sensor.
        /// </summary>
        private bool _nextUpgrade;
        private string _upgradeFile;

        /// <summary>
        /// True between a press and a release on the language globe; it makes the globe draw
        /// highlighted and tells OnMouseUp to open the language picker.
        /// </summary>
        private bool _languageClicked;
        /// <summary>
        /// Both rectangles are in unscaled units and are passed through the zoom helpers before use
        /// in hit tests or drawing.
        /// </summary>
        private Rectangle _languageRect, _zoomToolRect;
        /// <summary>
        /// The language globe is drawn and clickable only when at least one language name is
        /// available.
        /// </summary>
        private bool _languageSupport;

        /// <summary>
        /// At most one downloads manager is open at a time; it is reset to null when that window
        /// closes.
        /// </summary>
        private DownloadsManagerForm _downloadsManagerForm;

        private BulkUpgrade _bulkUpgrade;

        // This declaration is used to allow console output
        [DllImport("kernel32.dll")]
		private static extern Boolean AttachConsole(Int32 dwProcessId);
        #endregion

    	public HomepageForm(ref Form parent, Point pos, bool startIcon, bool taskbar, bool sip)
    		: base(ref parent, pos, startIcon, taskbar, sip)
    	{
    		// Allows transparent back colors on the form and its children.
    		SetStyle(ControlStyles.SupportsTransparentBackColor, true);

    		KeyPreview       = true;
			// Hides the device start icon, taskbar and input button when HomepageLoad applies the
			// screen mode.
			_screenModeMask  =  SHFS_HIDESTARTICON | SHFS_HIDETASKBAR | SHFS_HIDESIPBUTTON;

			_languageSupport = false;
			UseBackgroundImage = true;
			if ( SSMHDStrings.LanguageNames.Count > 0 )
				_languageSupport = true;

			BaseGlobals.InitBaseGlobals();
			Text             = SSMHDStrings.STR("Loading...");
            FormBorderStyle  = FormBorderStyle.None;
            ControlBox       = false;
			// The form keeps the logical 240x320 size at every zoom level; scaling is done by the
			// base form and the zoom helpers.
			Width            = 240;
			Height           = 320;

            Assembly myAssembly = Assembly.GetExecutingAssembly();
			Icon = new Icon(myAssembly.GetManifestResourceStream("SSMHD.ssmhd.ico"));
            // A second copy of the icon sized to 16 pixels after scaling, used in the form's own
            // title bar.
            _iconCE = new Icon(myAssembly.GetManifestResourceStream("SSMHD.ssmhd.ico"), BaseGlobals.MultiAdjust(16, true), BaseGlobals.MultiAdjust(16, true));
			_doSplash        = true;
			_nextUpgrade     = false;
			_languageClicked = false;

			// Each image set lists small, medium and large versions of one picture.
			ArrayList imageFiles = new ArrayList();
			imageFiles.Add("SSMHD.GlobeS.png");
			imageFiles.Add("SSMHD.GlobeM.png");
			imageFiles.Add("SSMHD.GlobeL.png");
			_globe = new CALDAVIOBaseImage(imageFiles);

			imageFiles = new ArrayList();
			imageFiles.Add("SSMHD.SplashSb.png");
			imageFiles.Add("SSMHD.SplashMb.png");
			imageFiles.Add("SSMHD.SplashLb.png");
			_background = new CALDAVIOBaseImage(imageFiles);

			// The globe hit area is placed in unscaled coordinates and sized to the first globe
			// image.
			_languageRect = new Rectangle(19, 268, _globe.GetImageSize(0).Width, _globe.GetImageSize(0).Height);

			Load += HomepageLoad;

			// On the desktop the form opens at the point Main computed; on a device it fills from
			// the top-left corner.
			if (BaseGlobals.FullFramework)
				Location = pos;
			else
				Location = new Point(0, 0);

            Form thisForm = this;
            // The job is given the form so its panels and dialogs are attached to it; its events
            // drive panel enabling and the bulk-upgrade loop.
            _commJob = new CommJob(ref thisForm);
            _commJob.ConnectStatusChange    += HandleConnectStatusChange;
            _commJob._connectPanel.MouseDown += PanelContextMenu;
            _commJob.UpdateFinished         += HandleUpdateFinished;

            if (!BaseGlobals.FullFramework)
                HideTaskbar();

            // Panels must exist before EnablePanels touches them; they are added to Controls only
            // when the splash ends in InitializeHomepage.
            CreatePanels();
            EnablePanels(true, false, false, false, false);
            _keeper = new PortalKeeper(ref thisForm);

            _timer = new System.Windows.Forms.Timer();
            // The first tick, 2.5 seconds after start, ends the splash.
            _timer.Interval = 2500;
            _timer.Tick += new EventHandler(UpdateTimerTick);
            _timer.Enabled = true;

        	// -1 attaches to the console of the parent process, so Console.WriteLine output from
        	// command-line upgrades reaches the shell that started the program.
        	AttachConsole(-1);
    	}

    	/// <summary>
    	/// Write-only flag from Main asking the first post-splash tick to connect with the settings
    	/// the command line stored.
    	/// </summary>
    	public bool ConnectNow
    	{	
    		set 
    		{
				_connectNow = value;
    		}
    	}
    	
    	/// <summary>
    	/// Write-only flag from Main asking the first post-splash tick to start a bulk upgrade from
    	/// UpgradeFile.
    	/// </summary>
    	public bool Upgrade
    	{	
    		set 
    		{
				_upgrade = value;
    		}
    	}
    	
    	public string UpgradeFile
    	{	
    		set 
    		{
				_upgradeFile = value;
    		}
    	}
    	
       /// <summary>
       /// Sets each panel's Enabled state and repaints once only if something changed; the lanes,
       /// data and tools panels are changed only while visible, so hidden ones keep their previous
       /// state.
       /// </summary>
       private void EnablePanels(bool connect, bool settings, bool lanes, bool data, bool tools)
        {
            bool refresh = false;
			if (_commJob._connectPanel.Enabled != connect)
			{
				_commJob._connectPanel.Enabled = connect;
				refresh    = true;
			}
			if (_settingsPanel.Enabled != settings)
			{
				_settingsPanel.Enabled = settings;
				refresh    = true;
			}
			if (_lanesPanel.Enabled != lanes && _lanesPanel.Visible)
			{
				_lanesPanel.Enabled = lanes;
				refresh    = true;
			}
			if (_dataPanel.Enabled != data && _dataPanel.Visible)
			{
				_dataPanel.Enabled = data;
				refresh    = true;
			}
			if (_toolsPanel.Enabled != tools && _toolsPanel.Visible)
			{
				_toolsPanel.Enabled = tools;
				refresh    = true;
			}

			if ( refresh )
				Refresh();
        }

        /// <summary>
        /// The settings panel has no menu; a click goes straight to the Settings portal.
        /// </summary>
        private void SettingsPanelClick(object sender, Point p) { _keeper.EnterPortal("Settings"); }

        /// <summary>
        /// Opens the portal picked on the lanes panel or its menu, then closes any open menu
        /// panels.
        /// </summary>
        private void LanesPortalClick(string name, int index) { _keeper.EnterPortal(name); HideMenuPanels(); }

        /// <summary>
        /// Left button opens the lanes menu (only while the panel is hovered, see ShowMenuPanel);
        /// right button shows the context menu at that point.
        /// </summary>
        private void LanesPanelMouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left) ShowMenuPanel(sender);
            else if (e.Button == MouseButtons.Right) PanelContextMenu(sender, e);
		}

		/// <summary>
		/// A press on an open menu panel outside its portals dismisses all menu panels.
		/// </summary>
		private void LanesMenuPanelMouseDown(object sender, MouseEventArgs e)
		{
			HideMenuPanels();
		}

        private void DataPortalClick(string name, int index) { _keeper.EnterPortal(name); HideMenuPanels(); }

        private void DataPanelMouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left) ShowMenuPanel(sender);
            else if (e.Button == MouseButtons.Right) PanelContextMenu(sender, e);
		}

        private void DataMenuPanelMouseDown(object sender, MouseEventArgs e) {
			HideMenuPanels();
		}

		/// <summary>
		/// Brings the existing downloads manager forward instead of opening a second one;
		/// FormClosed clears the reference so a later click makes a new window.
		/// </summary>
		private void OpenDownloadsManager(string name, int index)
		{
		    if (_downloadsManagerForm != null)
		    {
		        _downloadsManagerForm.BringToFront();
		        return;
		    }
		    Form thisForm = this;
		    _downloadsManagerForm = new DownloadsManagerForm(ref thisForm, ActualLocation, false, false, false);
		    _downloadsManagerForm.Closed += new EventHandler(FormClosed);
            _downloadsManagerForm.Show();
		    _downloadsManagerForm.BringToFront();
		}

        private void ToolsPortalClick(string name, int index) { _keeper.EnterPortal(name); HideMenuPanels(); }

        private void ToolsPanelMouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left) ShowMenuPanel(sender);
            else if (e.Button == MouseButtons.Right) PanelContextMenu(sender, e);
		}

		private void ToolsMenuPanelMouseDown(object sender, MouseEventArgs e)
		{
			HideMenuPanels();
		}

        /// <summary>
        /// Rebuilds the context menu items each time it is shown; the firmware item is added only
        /// while the sensor is communicating, because it queries the sensor. Any earlier about
        /// dialog is disposed first.
        /// </summary>
        private void PopupContextMenu()
        {
        				if (_aboutDlg != null)
				{
					_aboutDlg.Dispose();
					_aboutDlg = null;
				}
				_contextMenu.MenuItems.Clear();
				_cmenuItem1 = new MenuItem();
				_cmenuItem1.Text = "&" + SSMHDStrings.STR("About ") + "CALDAVIO HD";
				_cmenuItem1.Enabled = true;
				_cmenuItem1.Click += ContextMenuItem1Click;
				_contextMenu.MenuItems.Add(_cmenuItem1);

				_cmenuItem2 = new MenuItem();
				_cmenuItem2.Text = "&" + SSMHDStrings.STR("CALDAVIO HD Build Version");
				_cmenuItem2.Enabled = true;
				_cmenuItem2.Click += ContextMenuItem2Click;
				_contextMenu.MenuItems.Add(_cmenuItem2);

				if ( CommJob._connectionInfo._status == CommStatus.Communicating )
				{
					_cmenuItem4 = new MenuItem();
					_cmenuItem4.Text = "&" + SSMHDStrings.STR("Firmware Versions");
					_cmenuItem4.Enabled = true;
					_cmenuItem4.Click += ContextMenuItem4Click;
					_contextMenu.MenuItems.Add(_cmenuItem4);
				}
        }

        /// <summary>
        /// Shows the about dialog modally; PopupContextMenu disposes it on the next menu opening.
        /// </summary>
        private void ContextMenuItem1Click(object sender, EventArgs e)
        {
				Form thisForm = this;
				_aboutDlg = new AboutDlgForm(ref thisForm, ActualLocation, false, false, false);
				_aboutDlg.ShowDialog();
        }

        /// <summary>
        /// Box sizes are scaled by the current zoom; the leading newline and spaces place the build
        /// number inside the box.
        /// </summary>
        private void ContextMenuItem2Click(object sender, EventArgs e)
        {
        		int boxWidth  = BaseGlobals.Zoom(180);
				int boxHeight = BaseGlobals.Zoom(80);
				string localVersionString = "\n             " + HDDriver.CALDAVIOBuildNumber;
				_versionDlg = new AboutVersionDlg(localVersionString, SSMHDStrings.STR("CALDAVIO HD Build Version"), boxWidth, boxHeight, this);
				CreatePopup(_versionDlg, SSMHDStrings.STR("CALDAVIO HD Build Version"), true);
        }

        private void ContextMenuItem3Click(object sender, EventArgs e)
        {
        		int boxWidth  = BaseGlobals.Zoom(190);
				int boxHeight = BaseGlobals.Zoom(260);
				string localVersionString =
				"   WxCommunication:\n          " + GetJobVersion("WxCommunication", "1") +
				 "\n\n   SSMHDCommunication:\n          " + GetJobVersion("SSMHDCommunication", HDDriver.CALDAVIOBuildMajorVersion.ToString() ) +
				 "\n\n   LorvoRa:\n          " + GetJobVersion("LorvoRa", "1") +
				 "\n\n   SSMHDJobs:\n          " + GetJobVersion("SSMHDJobs", HDDriver.CALDAVIOBuildMajorVersion.ToString() ) +
				 "\n\n   SSMHDProtocol:\n          " + GetJobVersion("HDProtocol", HDDriver.CALDAVIOBuildMajorVersion.ToString() ) +
				 "\n\n   SSMHDLanguage:\n          " + GetJobVersion("SSMHDLanguage", HDDriver.CALDAVIOBuildMajorVersion.ToString() );
				_versionDlg = new AboutVersionDlg(localVersionString, SSMHDStrings.STR("Component Versions"), boxWidth, boxHeight, this);
				CreatePopup(_versionDlg, SSMHDStrings.STR("Component Versions"), true);
        }

        /// <summary>
        /// Falls back to the localized "not available" text if the version request to the sensor
        /// fails.
        /// </summary>
        private void ContextMenuItem4Click(object sender, EventArgs e)
        {
				string sensorVersionString = SSMHDStrings.STR("Version data is not available.");

				// Sends a version request to the connected sensor after a short pause and fills
				// the four revision fields only when Communicate succeeds.
				VersionInformationMsg msg = new VersionInformationMsg();
				Thread.Sleep(100);
				if (msg.Communicate())
				{
					sensorVersionString =
					SSMHDStrings.STR("Digital Code Revision:") + "\n           " + msg.DSPCodeRev + "\n\n  " +
					SSMHDStrings.STR("Algorithm Revision:") + "\n           " + msg.AlgorithmRev + "\n\n  " +
					SSMHDStrings.STR("FPGAVersion:") + "\n           " + msg.FPGAVersion + "\n\n  " +
					SSMHDStrings.STR("FPAA Version:") + "\n           " + msg.FPAAVersion;
				}
        		int boxWidth  = BaseGlobals.Zoom(150);
				int boxHeight = BaseGlobals.Zoom(200);
				_versionDlg = new AboutVersionDlg(sensorVersionString, SSMHDStrings.STR("Firmware Versions"), boxWidth, boxHeight, this);
				CreatePopup(_versionDlg, SSMHDStrings.STR("Firmware Versions"), true);
        }

        /// <summary>
        /// Applies the screen-mode mask set in the constructor once the form has loaded.
        /// </summary>
        private void HomepageLoad(object sender, EventArgs e)
        {
            ScreenMode(_screenModeMask);
        }

        /// <summary>
        /// Press handling order: splash ignores input, then the zoom tool, then the language globe,
        /// then closing menus and showing the context menu. The zoom and globe branches return
        /// early so they do not also open a menu.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (_doSplash) return;

            Point p = new Point(e.X, e.Y);
            // ZoomSelected records which zoom box was pressed; the change itself is applied on
            // release in OnMouseUp.
            if (e.Button == MouseButtons.Left && ZoomSelected(p))
            {
                Invalidate(_zoomToolRect);
                return;
            }

            if (e.Button == MouseButtons.Left && _languageSupport)
            {
				// The globe rectangle is scaled to the current zoom before testing the press
				// point.
				if ( BaseGlobals.MultiAdjust(_languageRect, true).Contains(p) )
            	{
            		_languageClicked = true;
					Invalidate(BaseGlobals.MultiAdjust(_languageRect, true));
					HideMenuPanels();
					base.OnMouseDown(e);
					return;
				}
            }

            // Saved so OnClosing can refuse to close if a menu was open at this press.
            _menuVisible = _lanesMenuPanel.Visible || _dataMenuPanel.Visible || _toolsMenuPanel.Visible || _commJob._connectMenuPanel.Visible;
            if (_menuVisible)
            	HideMenuPanels();

            bool contextPopup = false;
            // Desktop shows the context menu on right-click; on a device any press below the top
            // 20 pixels shows it, since that strip is the title bar.
            if (BaseGlobals.FullFramework && e.Button == MouseButtons.Right)
                contextPopup = true;
            else if (!BaseGlobals.FullFramework && e.Y > 20)
                // Only pop up if not in the title bar area, which is for expanding and moving.
                contextPopup = true;

            if ( contextPopup )
            {
				_contextMenu = new ContextMenu();
				PopupContextMenu();

				// The form's ContextMenu property is set only for this one Show call and cleared
				// right after.
				ContextMenu = _contextMenu;
				ContextMenu.Show(this, new Point(e.X, e.Y));
				ContextMenu = null;
			}

            base.OnMouseDown(e);
        }

        /// <summary>
        /// A zoom change is applied only if the release falls on the same zoom box that was
        /// pressed; a language change only if the release stays on the globe.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            Point p = new Point(e.X, e.Y);
            if (e.Button == MouseButtons.Left && ZoomSelected(p))
            {
            		// A zoom that does not fit the primary screen is cancelled and a warning is
            		// shown for three seconds.
            		if ( ! ValidateZoom(_tmpZoom) )
            		{
            			_tmpZoom = -1;
                        Invalidate(_zoomToolRect);
                        Update();
            			new MessageDlg(SSMHDStrings.STR("Magnification too large for current screen resolution."), (int) BoxType.Warning, true, ActualBounds, 3000, 170, 80) { Text = SSMHDStrings.STR("Cannot magnify"), Icon = Icon }.ShowDialog();
            		}
	            	else if (_tmpZoom > 0 && _tmpZoom != BaseGlobals.ZoomFactor)
    	        	{
    	        		// Order matters: RelocateHomepage compares _tmpZoom with the old
    	        		// ZoomFactor, and ResizeHomepage then stores the new factor and clears
    	        		// _tmpZoom. Every panel is rescaled while the form is hidden, and the new
    	        		// zoom is saved so Main restores it on the next start.
    	        		CloseWindows();
    					Hide();
    					RelocateHomepage();
        	    		ResizeHomepage();
        	    		BringToFront();
        	    		
						_lanesMenuPanel.Zoom();
						_dataMenuPanel.Zoom();
						_toolsMenuPanel.Zoom();
						
						_commJob._connectMenuPanel.Zoom();
						_commJob._connectPanel.Zoom();
						_settingsPanel.Zoom();
						_lanesPanel.Zoom();
						_dataPanel.Zoom();
						_toolsPanel.Zoom();
						
						Show();
						Refresh();

						SaveZoomToRegistry();
    	        		return;
    	        	}
            }

            if ( _languageClicked )
            {
				_languageClicked = false;
				Rectangle rect = BaseGlobals.MultiAdjust(_languageRect, true);
                Invalidate(rect);
                if (e.Button == MouseButtons.Left && rect.Contains(p))
                {
                    // Changing language while connected is refused, because the rebuild below
                    // replaces the communication job.
                    if (_commJob.ConnectionInfo._status != CommStatus.Communicating) {
						Form tmpForm = this;
						LanguagePopup lang = new LanguagePopup(ref tmpForm);

						// The popup runs through CreatePopup; the index is compared afterwards to
						// see whether a different language was chosen.
						int temp = lang.CurrentIndex;
						CreatePopup(lang, "Language", true);
						if (lang.CurrentIndex != temp)
						{
							Invalidate(lang.Bounds);
							Update();
							// All panels are removed and created again so their text is loaded in
							// the new language; a new CommJob is made for the same reason and its
							// events are attached again.
							Controls.Remove(_lanesMenuPanel);
							Controls.Remove(_dataMenuPanel);
							Controls.Remove(_toolsMenuPanel);
							Controls.Remove(_commJob._connectMenuPanel);
							Controls.Remove(_commJob._connectPanel);;
							Controls.Remove(_lanesPanel);
							Controls.Remove(_settingsPanel);
							Controls.Remove(_dataPanel);
							Controls.Remove(_toolsPanel);
	
							CreatePanels();
							_commJob = new CommJob(ref tmpForm);
							_commJob.ConnectStatusChange += HandleConnectStatusChange;
							_commJob._connectPanel.MouseDown += PanelContextMenu;
							_commJob.UpdateFinished += HandleUpdateFinished;

							EnablePanels(true, false, false, false, false);
							// Adds the new panels back to Controls and resets the zoom tool state.
							InitializeHomepage();

							Text = SSMHDStrings.STR("CALDAVIO HD " + HDDriver.CALDAVIOBuildVersion);
							Refresh();
						}
	            	}
	            	else
	                	new MessageDlg(SSMHDStrings.STR("Language cannot be changed while connected!"), (int) BoxType.Warning, true, ActualBounds, 4000, 170, 80) { Text = SSMHDStrings.STR("Cannot change..."), Icon = Icon }.ShowDialog();
                }
            }

            base.OnMouseUp(e);
        }

        /// <summary>
        /// Closing is cancelled while a menu was open at the last press, or while a connection is
        /// being made or synchronized; a pending connect is also asked to cancel.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (_menuVisible || _commJob.ConnectionInfo._status == CommStatus.Connecting
            	|| _commJob.ConnectionInfo._status == CommStatus.Synchronizing)
            {
            	if (_commJob.ConnectionInfo._status == CommStatus.Connecting)
            		_commJob.CancelConnection = true;
                e.Cancel = true;
            }
            base.OnClosing(e);
        }

		protected override void OnKeyPress(KeyPressEventArgs e) {
			// Character 27 is Escape, which closes any open menu panels.
			if (e.KeyChar == 27)
				HideMenuPanels();
			base.OnKeyPress(e);
		}

		/// <summary>
		/// Clears the stored downloads manager when that window closes, so OpenDownloadsManager
		/// will create a new one.
		/// </summary>
		private void FormClosed(object sender, EventArgs e) {
			if (sender == _downloadsManagerForm) {
				_downloadsManagerForm = null;
			}
		}

        #region -- private vars --
        /// <summary>
        /// Creates the settings, lanes, data and tools panels and their menu panels and attaches
        /// their handlers; it does not add them to Controls, which InitializeHomepage does.
        /// </summary>
        private  void    CreatePanels()
        {
            // ---- Panels and their overlays ----
            _settingsPanel  = new SettingsPanel();
            _settingsPanel.PanelClick += SettingsPanelClick;   // only need click event for settings panel
            _settingsPanel.MouseDown  += PanelContextMenu;

            _lanesPanel     = new LanesPanel();
            _lanesPanel.PortalClick += LanesPortalClick;
            _lanesPanel.MouseDown   += LanesPanelMouseDown;

            _lanesMenuPanel = new LanesMenuPanel();
            _lanesMenuPanel.PortalClick += LanesPortalClick;
            _lanesMenuPanel.MouseDown   += LanesMenuPanelMouseDown;

            _dataPanel      = new DataPanel();
            _dataPanel.PortalClick += DataPortalClick;
            _dataPanel.MouseDown   += DataPanelMouseDown;
            _dataPanel.DownloadsManagerClick += OpenDownloadsManager;

            _dataMenuPanel  = new DataMenuPanel();
            _dataMenuPanel.PortalClick += DataPortalClick;
            _dataMenuPanel.MouseDown   += DataMenuPanelMouseDown;

            _toolsPanel     = new ToolsPanel();
            _toolsPanel.PortalClick += ToolsPortalClick;
            _toolsPanel.MouseDown   += ToolsPanelMouseDown;

            _toolsMenuPanel = new ToolsMenuPanel();
            _toolsMenuPanel.PortalClick += ToolsPortalClick;
            _toolsMenuPanel.MouseDown   += ToolsMenuPanelMouseDown;
        }

        /// <summary>
        /// Panel mouse coordinates are relative to the panel, so the panel's location is added to
        /// place the menu in form coordinates.
        /// </summary>
        private void PanelContextMenu(Object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
				Point pnt = ((Control)sender).Location;

				_contextMenu = new ContextMenu();
				PopupContextMenu();

				ContextMenu = _contextMenu;
				ContextMenu.Show(this, new Point(e.X + pnt.X, e.Y + pnt.Y));
				ContextMenu = null;
            }
		}

        /// <summary>
        /// Adds the panels to the form after the splash ends. Menu panels are added first and
        /// hidden so they start closed; the zoom tool exists only on the desktop.
        /// </summary>
        private  void    InitializeHomepage()
        {
            Controls.Add(_lanesMenuPanel);
            _lanesMenuPanel.Visible = false;

            Controls.Add(_dataMenuPanel);
            _dataMenuPanel.Visible = false;

            Controls.Add(_toolsMenuPanel);
            _toolsMenuPanel.Visible = false;

            Controls.Add(_commJob._connectMenuPanel);
            _commJob._connectMenuPanel.Visible = false;

            Controls.Add(_commJob._connectPanel);
            Controls.Add(_lanesPanel);
            Controls.Add(_settingsPanel);
            Controls.Add(_dataPanel);
            Controls.Add(_toolsPanel);

            if ( BaseGlobals.FullFramework )
            {
				_zoomToolRect = BaseGlobals.Zoom(77, 292, 85, 21);
				// No zoom box is pending at start.
				_tmpZoom = -1;
			}

            Refresh();
        }
        #endregion
        #region -- public vars --

        /// <summary>
        /// Entry point. Restores a saved zoom if the screen can fit it, copies positional
        /// command-line arguments into registry values, then runs the home form with flags for a
        /// connect or bulk upgrade.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
			BaseRegistry register = new BaseRegistry(BaseGlobals.FullFramework);
			Rectangle CALDAVIOScreen = Screen.PrimaryScreen.Bounds;
			bool upgrade = false;
			string upgradeFile = "";
			
			// Only support above 1x zoom mode if the screen resolution is big enough
			int zoom = register.GetInt(0x80000001, @"Software\OBDELIN\CALDAVIOMatrix\Homepage", "Zoom");
			if(zoom > 0 && zoom <= 3) {									// desktop gui supports 1 2 3 but we don't use zoom 1 anymore
				if (zoom == 1) {
					zoom = 2;
				}
				int reqWidth = (int)(240.0 * BaseGlobals.DpiFactor * (double)zoom);
				int reqHeight = (int)(320.0 * BaseGlobals.DpiFactor * (double)zoom);
				if(CALDAVIOScreen.Width >= reqWidth && CALDAVIOScreen.Height >= reqHeight) {
					BaseGlobals.ZoomFactor = (double)zoom;
				}
			}
			// Arguments are positional: 0 is the connection type (and picks the meaning of 3 and
			// up), 1 the sensor config, 2 the device ID. The literal "null" skips a position and
			// leaves its registry value as it was.
			if(args != null) {
				string valueName = "";
				string regPath = "";
				for(int i  = 0; i < args.Length; i++) {
					if(args[i] != "null") {
						switch(i) {
							case 0: // ConnectionType
								valueName = "ConnectionType";
								regPath = @"Software\OBDELIN\SSMCE\COMM";
								break;
							case 1: // SensorConfig
								valueName = "SensorConfig";
								regPath = @"Software\OBDELIN\SSMCE\COMM";
								break;
							case 2: // DeviceID
								valueName = "DeviceID";
								regPath = @"Software\OBDELIN\SSMCE\COMM";
								break;
							default :
								valueName = "";
								regPath = "";
								break;
						}
						// For Simulator, positions 3 to 7 go under the Simulator key; other
						// positions keep the value name chosen above or stay empty.
						if(args[0] == "Simulator") {
							if(i >= 3 && i <= 7) {
								regPath = @"Software\OBDELIN\SSMCE\Simulator";
								switch(i) {
									case 3: // RecentSimulation "true"
										valueName = "RecentSimulation";
										break;
									case 4: // Diagnostic
										valueName = "Diagnostic";
										break;
									case 5: // TrafficFlow
										valueName = "TrafficFlow";
										break;
									case 6: // TrafficSpeed
										valueName = "TrafficSpeed";
										break;
									case 7: // InKPH
										valueName = "InKPH";
										break;
								}
							}
						}
						else if(args[0] == "Serial") {
							if(i >= 3 && i <= 10) {
								regPath = @"Software\OBDELIN\SSMCE\COMM\Serial";
								switch(i) {
									case 3: // Port
										valueName = "Port";
										break;
									case 4: // Baud
										valueName = "Baud";
										// The baud value is stored with a " bps" suffix added to
										// the given number.
										args[i] = args[i] + " bps";
										break;
									case 5: // AddedDelay
										valueName = "AddedDelaySerial";
										break;
									case 6: // BufferSize
										valueName = "BufferSize";
										break;
									case 7: // DataBits
										valueName = "DataBits";
										break;
									case 8: // FlowControl
										valueName = "FlowControl";
										break;
									case 9: // Parity
										valueName = "Parity";
										break;
									case 10: // StopBits
										valueName = "StopBits";
										break;
								}
							}
						}
						else if(args[0] == "Internet") {
							if(i >= 3 && i <= 6) {
								regPath = @"Software\OBDELIN\SSMCE\COMM\Network";
								switch(i) {
									case 3: // IPAddress
										valueName = "IPAddress";
										break;
									case 4: // PortNumber
										valueName = "PortNumber";
										break;
									case 5: // AddedDelay
										valueName = "AddedDelayNetwork";
										break;
									case 6: // BufferSize
										valueName = "BufferSize";
										break;
								}
							}
						}
						else if(args[0] == "Upgrade") {
							if(i >= 3 && i <= 4) {
								if(i == 3) {
									upgrade = true;
									upgradeFile = args[i];
								}
							}
						}
						// When at least 18 arguments are given and position 15 is "true", position
						// 16 names a language and position 17 its file folder; this turns on a
						// translation build and loads that language in both string tables.
						if(i ==  17) {
							if(args.Length >= 18) {
								if (args[15] == "true") {
									if (!(args[16] == null) && !(args[17] == null )) {
										SSMHDLanguage.SSMHDStrings.TranslationBuild = true;
										SSMHDLanguage.SSMHDStrings.TranslationLanguageFilesPath = args[17];
										SSMHDLanguage.SSMHDStrings.RegisterLanguage(args[16]);
										SSMHDLanguage.SSMHDStrings.LoadLanguage(args[16]);
										LorvoRa.Language.BaseStrings.LoadLanguage(args[16]);
									}
								}
							}
						}
						if(valueName != "" && regPath != "") {
							// The two traffic values are stored as integers; text that does not
							// parse stores 0 for flow and 50 for speed.
							if(valueName == "TrafficFlow" || valueName == "TrafficSpeed") {
								int val = 0;
								try {
									val = Int32.Parse(args[i]);
								} catch {
									val = 0;
									if(valueName == "TrafficSpeed") {
										val = 50;
									}
								}
								register.SetInt(0x80000001,regPath,valueName,val);
							}
							else {
								register.SetString(0x80000001,regPath,valueName,args[i]);
							}
						}
					}
				}
			}
			// Centers the unscaled 240x320 form on the primary screen, e.g. a 1920x1080 screen
			// gives (840, 380).
			int locationX = CALDAVIOScreen.Width/2 - 120;
			int locationY = CALDAVIOScreen.Height/2 - 160;
            Form homepageForm = null;
            HomepageForm f = new HomepageForm(ref homepageForm, new Point(locationX, locationY), false, false, false);
			// Any non-empty argument list requests a connect unless it is an upgrade; a
			// translation build never connects automatically, but can still upgrade.
			if (!(args == null)) {
				if (!SSMHDLanguage.SSMHDStrings.TranslationBuild) {
					if(args.Length != 0 && !upgrade)
	            	{
	            		f.ConnectNow = true;
	            	}
	            	else if(upgrade)
	            	{
						f.Upgrade = true;
						f.UpgradeFile = upgradeFile;
	            	}
	            } else {
	            	if(upgrade)
	            	{
						f.Upgrade = true;
						f.UpgradeFile = upgradeFile;
	            	}
	            }
	        }
            try
            {
                // On a device the taskbar is shown again after the form exits, whether normally or
                // through an exception.
                Application.Run(f);
                // need to make sure the taskbar is will left on 
                if (!BaseGlobals.FullFramework)
                    f.ShowTaskbar();
            }
            catch
            {
                if (!BaseGlobals.FullFramework)
                    f.ShowTaskbar();
            }
        }

        /// <summary>
        /// Draws the two zoom boxes on the desktop only: the small box for 2x and the larger for
        /// 3x. A box is filled with the border color when its zoom is active or pressed but not yet
        /// applied.
        /// </summary>
        protected void DisplayZoomTool(Graphics g)
        {
            if (BaseGlobals.FullFramework)
            {
            		Rectangle rect1 = new Rectangle(110, 297, 11, 11);
            		Rectangle rect2 = new Rectangle(130, 295, 15, 15);

            		if (BaseGlobals.ZoomFactor == 2 || _tmpZoom == 2)
            		{
            			BaseGlobals.FillRectangle(g, CALDAVIOColors._HomepageZoomControlUnselectedBorder, rect1, false);
            			g.DrawRectangle(new Pen(CALDAVIOColors._HomepageZoomControlUnselectedBorder), BaseGlobals.MultiAdjust(rect1, true, true, false));
            		}
            		else
            		{
            			BaseGlobals.FillRectangle(g, CALDAVIOColors._HomepageZoomControlUnselectedFill, rect1, false);
            			g.DrawRectangle(new Pen(CALDAVIOColors._HomepageZoomControlUnselectedBorder), BaseGlobals.MultiAdjust(rect1, true, true, false));
            		}

            		if (BaseGlobals.ZoomFactor == 3 || _tmpZoom == 3)
            		{
            			BaseGlobals.FillRectangle(g, CALDAVIOColors._HomepageZoomControlUnselectedBorder, rect2, false);
            			g.DrawRectangle(new Pen(CALDAVIOColors._HomepageZoomControlUnselectedBorder), BaseGlobals.MultiAdjust(rect2, true, true, false));
            		}
            		else
            		{
            			BaseGlobals.FillRectangle(g, CALDAVIOColors._HomepageZoomControlUnselectedFill, rect2, false);
            			g.DrawRectangle(new Pen(CALDAVIOColors._HomepageZoomControlUnselectedBorder), BaseGlobals.MultiAdjust(rect2, true, true, false));
            		}
            }
        }

        /// <summary>
        /// Left empty because OnPaint paints the background itself onto the off-screen bitmap.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
			// No-op!
        }

        /// <summary>
        /// Paints into the base form's bitmap and then copies it to the screen. During the splash
        /// the title bar and close button are hidden and the splash image and version are drawn;
        /// afterwards the normal background, zoom tool and language globe are drawn and only the
        /// clip area is copied.
        /// </summary>
        protected override void OnPaint(PaintEventArgs pe) {
            using (var g = Graphics.FromImage(_bitmap)) {
                var e = new PaintEventArgs(g, pe.ClipRectangle);
                Text = SSMHDStrings.STR("CALDAVIO HD " + HDDriver.CALDAVIOBuildVersion + " " + HDDriver.SpecialBuildVersion);
                if (_doSplash) {
                    ShowTitleBar = false;
                    UseCloseBtn = false;
                    base.OnPaintBackground(e);
                    _background.DrawImage(g, new Point(0, 0));
                    var sf = new StringFormat { Alignment = StringAlignment.Center };
                    BaseGlobals.DrawString(g, "Version " + HDDriver.CALDAVIOBuildNumber.ToString(2), new Font("Tahoma", 8, FontStyle.Regular), Color.White, 120, 155, sf, true);
                    g.Dispose();
                    pe.Graphics.DrawImage(_bitmap, 0, 0);
                    base.OnPaint(pe);
                } else {
                    _background.Dispose();
                    ShowTitleBar = true;
                    UseCloseBtn = true;

                    base.OnPaintBackground(e);
                    DisplayZoomTool(g);

                    if ( _languageSupport ) {
                        _globe.DrawImage(g, BaseGlobals.MultiAdjust(_languageRect.X, _languageRect.Y, true));

                        // The globe gets a highlight outline while a press on it is in progress.
                        if (_languageClicked)
                            BaseGlobals.DrawRectangle(g, CALDAVIOColors._HomepageZoomControlSelectedFill, _languageRect, true);
                    }
                    base.OnPaint(e);
                    pe.Graphics.DrawImage(_bitmap, pe.ClipRectangle.X, pe.ClipRectangle.Y, pe.ClipRectangle, GraphicsUnit.Pixel);
                    g.Dispose();
                }
            }
        }

        /// <summary>
        /// Each tick handles one state in priority order: end the splash, start a command-line
        /// connect, start a bulk upgrade, or advance a bulk upgrade already running.
        /// </summary>
        private void UpdateTimerTick(Object sender, EventArgs args)
        {
            _timer.Enabled = false;
            if (_doSplash)
            {
		        // Later ticks come quickly so a requested connect or upgrade starts soon after the
		        // home page appears.
		        _timer.Interval = 320;
                _doSplash = false;
                InitializeHomepage();
                _timer.Enabled = true;
            }
            else if ( _connectNow )
            {
            	_connectNow = false;
				HDDriver.CommandLineUpdate = true;
				_commJob.Connect(ActualLocation, false);
            }
            else if (_upgrade)
            {
            	_upgrade = false;
            	HDDriver.CommandLineUpdate = true;
            	Console.WriteLine("Upgrading sensors");
            	_bulkUpgrade = new BulkUpgrade(_upgradeFile);
            	// Connects only if the upgrade list started; otherwise the command-line update
            	// mode is turned off again.
            	if( _bulkUpgrade.startUpgrades() )
	            	_commJob.Connect(ActualLocation, true);
            	else
            		HDDriver.CommandLineUpdate = false;
            }
            else if (_nextUpgrade) {
            	// After an update finishes, the sensor is disconnected and the tick repeats every
            	// two seconds, with a wait cursor, until the status leaves Communicating.
            	if (_commJob.ConnectionInfo._status == CommStatus.Communicating) {
            		_commJob.Disconnect();
            		Cursor.Current = Cursors.WaitCursor;
            		_timer.Interval = 2000;
            		_timer.Enabled = true;
            	} else {
	            	Cursor.Current = Cursors.Default;
            		_nextUpgrade = false;
            		// Once disconnected, either report the results of every sensor or move to the
            		// next sensor and connect to it with firmware updating.
            		if(_bulkUpgrade.finishedUpgrades()) {
            			HDDriver.CommandLineUpdate = false;
            			Console.WriteLine("Finished!");
            			_bulkUpgrade.reportResults();
            		} else {
            			_bulkUpgrade.nextUpgrade();
            			_commJob.Connect(ActualLocation, true);
            		}
            	}
            }

        }

        /// <summary>
        /// Prints each update result to the console; during a bulk upgrade it logs the result and
        /// schedules the next timer step after 300 ms.
        /// </summary>
        private void HandleUpdateFinished(string result)
        {
        	System.Console.WriteLine(SSMHDStrings.STR(result));
        	// A command-line connect updates firmware too, but has no bulk upgrade to step on.
        	if (_bulkUpgrade == null) return;
        	_bulkUpgrade.logResult(result);
        	_nextUpgrade = true;
        	_timer.Interval = 300;
        	_timer.Enabled = true;
        }

        /// <summary>
        /// The connect panel stays enabled in every state; the other panels are enabled only while
        /// communicating. On disconnect every open portal window is closed.
        /// </summary>
        private void HandleConnectStatusChange(CommStatus state)
        {
        	if ( state == CommStatus.Communicating ) EnablePanels(true, true, true, true, true);
        	
        	else EnablePanels(true, false, false, false, false);

            if (state == CommStatus.Disconnected)
				_keeper.CloseOpenPortals(this, null);
        }


        /// <summary>
        /// Builds a version line from an assembly's full name, e.g. "X, Version=3.1.4500.20000,
        /// ..." splits on commas, and the " Version=" part is cut down to "3.1.4500.20000". With
        /// primary "1" the result starts "1.3.1", followed by the date and time decoded from the
        /// third and fourth parts.
        /// </summary>
        private string GetJobVersion(string job, string primary)
        {
        	Assembly a = Assembly.Load(job);

			string vString = SSMHDStrings.STR("none");
			string major = "?", minor = "?", buildDate = "?", buildTime = "?";
        	String[] temp = a.FullName.Split(new Char[] {','}); // make sure comma has space or the first term contains a space
			int m = temp.Length;
        	for (int i = 0; i < m; i++)
        	{
				if (temp[i].LastIndexOf("Version=") >= 0)
        		{
					vString = temp[i];
					// Relies on a single space after the comma, so the removed prefix is exactly "
					// Version=".
					vString = vString.Remove(0, " Version=".Length);
        			break;
        		}
        	}
			// If no Version part is found, vString stays the localized "none". It splits into a
			// single element, which then becomes major.
			if (vString.Length > 0)
				temp = vString.Split(new Char[] {'.'});
			m = temp.Length;

			if ( m > 0 ) major = temp[0];
			if ( m > 1 ) minor = temp[1];
			if ( m > 2 )
			{
				buildDate = temp[2];			// days since 1-1-2000
				if (buildDate.Length > 0)
				{
      				Int32 yVal = System.Convert.ToInt32(buildDate, 10);
      				DateTime pad = new DateTime(2000, 1, 1, 0, 0, 0, 0);
					TimeSpan dSpan = new TimeSpan(yVal, 0, 0, 0, 0);
					DateTime newDate = pad.Add(dSpan);
					// The year is written as years elapsed since 2000, with month and day
					// unpadded.
					buildDate = newDate.Month + @"-" + newDate.Day + @"-" + (newDate.Year - pad.Year).ToString();
				}
			}
			if ( m > 3 )
			{
				buildTime = temp[3];			// half seconds since 12AM
				if (buildTime.Length > 0)
				{
      				Int32 yVal = System.Convert.ToInt32(buildTime, 10);
      				// The fourth part counts two-second steps, so it is doubled into seconds;
      				// 20000 becomes 40000 seconds, printed as 11:6:40 with no zero padding.
      				yVal *= 2;
					TimeSpan uSpan = new TimeSpan(0, 0, 0, yVal, 0);
					DateTime padU = new DateTime(2000, 1, 1, 0, 0, 0, 0);
					DateTime newUDate = padU.Add(uSpan);
					buildTime = newUDate.Hour + ":" + newUDate.Minute + ":" + newUDate.Second;
				}
			}

			return vString = primary + "." + major + "." + minor + " " + buildDate + " " + buildTime;
        }

        /// <summary>
        /// Lets the communication job shut down before the form's own resources are released.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _commJob.SystemExit();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Hit-tests the zoom tool, which is split into a 2x region and a 3x region with margins. A
        /// first press records its region in _tmpZoom and returns true; a later test returns true
        /// only in that same region, otherwise it clears the pick and repaints. A point outside the
        /// tool also clears any pick.
        /// </summary>
        private bool ZoomSelected(Point p)
        {
        	double tmpZoom = -1;
            if (_zoomToolRect.Contains(p))
            {
            		// In the numbers passed to Zoom, the 2x region runs from 10 to 48 past the
            		// left edge and the 3x region from there to 10 before the right edge; a point
            		// in a margin leaves tmpZoom at -1.
            		if (p.X > _zoomToolRect.X + BaseGlobals.Zoom(10) && p.X < _zoomToolRect.X + BaseGlobals.Zoom(48))
            		{
            			tmpZoom = 2;
            		}
            		else if (p.X > _zoomToolRect.X + BaseGlobals.Zoom(10) && p.X < _zoomToolRect.Right - BaseGlobals.Zoom(10))
            		{
            			tmpZoom = 3;
            		}
            		
            		if (_tmpZoom < 0)
            		{
            			_tmpZoom = tmpZoom;
						return true;
            		}
            		else if (_tmpZoom == tmpZoom)
            			return true;
            		else
            		{
            			_tmpZoom = -1;
                        Invalidate(_zoomToolRect);
                        Update();
            			return false;
            		}
            }

            if ( _tmpZoom > 0 )
            {
            	_tmpZoom = -1;
                Invalidate(_zoomToolRect);
                Update();
            }
			return false;
        }
        
        /// <summary>
        /// Closes the about dialog, any base-form popup and every open portal before a zoom change
        /// rescales the form.
        /// </summary>
        private void CloseWindows()
        {
			if ( _aboutDlg != null )
				_aboutDlg.Close();
				
			if (BaseFormPopup != null)
				BaseFormPopup.Dispose();
			
			_keeper.CloseOpenPortals(this, null);
        }
        
        /// <summary>
        /// Moves the form so its center stays put when the zoom changes, e.g. growing from 480 to
        /// 720 pixels wide moves the left edge 120 pixels left. It then keeps 20 pixels of
        /// clearance from each screen edge.
        /// </summary>
        private void RelocateHomepage()
        {
       		if (_tmpZoom != BaseGlobals.ZoomFactor)
        	{
				// Used to keep homepage in middle of screen
				Point pnt = ActualLocation;

				// Current on-screen size at the old zoom, compared with the size at the pending
				// zoom to find the shift.
				int origWidth = BaseGlobals.Zoom(Width);
				int origHeight = BaseGlobals.Zoom(Height);

				int newWidth = (int)((((double)Width) * BaseGlobals.DpiFactor * _tmpZoom) + 0.5);
				int newHeight = (int)((((double)Height) * BaseGlobals.DpiFactor * _tmpZoom) + 0.5);

				pnt.X += (origWidth - newWidth) / 2;
				pnt.Y += (origHeight - newHeight) / 2;

				Rectangle r   = Screen.PrimaryScreen.Bounds;

				// Make sure new location leaves 20 pixels clearance from all edges
				if (pnt.X < 20) pnt.X = 20;
				if (pnt.X + newWidth > r.Right - 20) pnt.X = r.Right - newWidth - 20;

				if (pnt.Y < 20) pnt.Y = 20;
				if (pnt.Y + newHeight > r.Bottom - 20) pnt.Y = r.Bottom - newHeight - 20;

				ActualLocation = pnt;
        	}
        }
        
        /// <summary>
        /// Applies the pending zoom: stores the factor first so the icon and zoom tool rectangle
        /// below are scaled with it, then clears the pending pick.
        /// </summary>
        private void ResizeHomepage()
        {
			BaseGlobals.ZoomFactor = _tmpZoom;
			
			Assembly myAssembly = Assembly.GetExecutingAssembly();
			IconCE = new Icon(myAssembly.GetManifestResourceStream("SSMHD.ssmhd.ico"), BaseGlobals.MultiAdjust(16, true), BaseGlobals.MultiAdjust(16, true));

			_zoomToolRect  = BaseGlobals.Zoom(77, 292, 85, 21);

			// For the homepage, width and height of the form do not chage
			Width = 240;
			Height = 320;
			_tmpZoom = -1;
        }
        
        /// <summary>
        /// Checks that 240x320 scaled by the DPI factor and _tmpZoom fits the primary screen; the
        /// zoom argument is not read.
        /// </summary>
        private bool ValidateZoom(double zoom)
        {
        	Rectangle r = Screen.PrimaryScreen.Bounds;

			int width  = (int) (240 * BaseGlobals.DpiFactor * _tmpZoom);
			int height = (int) (320 * BaseGlobals.DpiFactor * _tmpZoom);

			if (r.Width < width)
				return false;
			if (r.Height < height)
				return false;

			return true;
        }
        
        /// <summary>
        /// Stores the current zoom as an integer so Main can restore it on the next start.
        /// </summary>
        public static void SaveZoomToRegistry()
        {
			int zoom      = (int) BaseGlobals.ZoomFactor;
			BaseRegistry reg = new BaseRegistry(BaseGlobals.FullFramework);
			reg.SetInt(0x80000001, @"Software\OBDELIN\CALDAVIOMatrix\Homepage\", "Zoom", zoom);
        }
        
        /// <summary>
        /// Opens the menu panel that belongs to the pressed panel, only while that panel reports
        /// the Hover state.
        /// </summary>
        private void ShowMenuPanel(object sender)
        {
            if (sender == _lanesPanel && _lanesPanel.State == PanelState.Hover) _lanesMenuPanel.Show();
            if (sender == _dataPanel && _dataPanel.State == PanelState.Hover) _dataMenuPanel.Show();
            if (sender == _toolsPanel && _toolsPanel.State == PanelState.Hover) _toolsMenuPanel.Show();
        }

        /// <summary>
        /// Hides each open menu panel, including the connect menu owned by the communication job.
        /// </summary>
        private void HideMenuPanels()
        {
            if (_commJob._connectMenuPanel.Visible) _commJob._connectMenuPanel.Hide();
			if (_lanesMenuPanel.Visible) _lanesMenuPanel.Hide();
            if (_dataMenuPanel.Visible) _dataMenuPanel.Hide();
            if (_toolsMenuPanel.Visible) _toolsMenuPanel.Hide();
        }
        #endregion
    }
}
