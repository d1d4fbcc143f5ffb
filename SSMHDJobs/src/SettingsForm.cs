/*
 * Builds a four-tab settings dialog for a connected sensor, fills it from a series of Get
 * messages, and on OK writes back only the setting groups whose values changed. The constructor
 * first calls QueryCurrentSettings, which caches each response message in a field. The controls
 * are then seeded from those cached messages. SaveCurrentSettings later compares the controls
 * against the cached messages and sends Set requests built from copies of the cached payloads.
 * Controls are created in the constructor but attached by LoadControls only on the first paint. A
 * background thread polls the sensor clock and hands each new reading to a UI timer through
 * _tmpTimeMsg until the user edits the date or time, and Dispose stops that thread.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using System.IO.Ports;
using System.Reflection;
using System.Drawing;
using LorvoRa;
using LorvoRa.Time;
using SSMHDLanguage;
using HDProtocol;
using WxCommunication;
using static SSMHDLanguage.SSMHDStrings;

namespace SSMHDJobs
{
    public class SettingsForm : BaseForm
    {
        /// <summary>
        /// Holds the four tab pages and sits inside _tabCtrlPanel. SaveCurrentSettings switches it
        /// to index 1, the Ports page, when a response delay is below the minimum.
        /// </summary>
        private TabControl _settingsTabCtrl;
        private CALDAVIOBaseTabPage _generalTab;
        private CALDAVIOBaseTabPage _portsTab;
        private CALDAVIOBaseTabPage _outputsTab;
        private CALDAVIOBaseTabPage _dataTab;
        private CALDAVIOBaseButton _okBtn;
        private CALDAVIOBaseButton _cancelBtn;
        /// <summary>
        /// Outer panel that LoadControls adds to the form; the tab control is its only child. The
        /// constructor moves it away from the origin when BaseGlobals.FullFramework is false.
        /// </summary>
        private Panel _tabCtrlPanel;

        //GeneralTab
        private CALDAVIOBaseTextBox _serNumBox;
        /// <summary>
        /// Two-field box laid out from the template 254/65534: field 0 is the subnet ID and field 1
        /// the sensor ID. OKCancelClick refuses a sensor ID of 0, and SaveCurrentSettings parses
        /// both fields for the ID configuration message.
        /// </summary>
        private IncDecBox _idBox;
        private CALDAVIOBaseTextBox _descriptionBox;
        private CALDAVIOBaseTextBox _locationBox;
        /// <summary>
        /// Four fixed entries in the order North, South, East, West. The index maps to the
        /// two-letter orientation codes that the constructor reads and SaveCurrentSettings writes.
        /// </summary>
        private ComboBox _orientationCombo;
        private ComboBox _unitsCombo;
        /// <summary>
        /// Holds channels 1 to 8, plus two more entries at indices 8 and 9 only when the sensor
        /// already reports one of the extended channels.
        /// </summary>
        private ComboBox _rfChannelCombo;

        private CALDAVIOBaseLabel _serNumLbl;
        private CALDAVIOBaseLabel _subnetLbl;
        private CALDAVIOBaseLabel _descLbl;
        private CALDAVIOBaseLabel _locationLbl;
        private CALDAVIOBaseLabel _orientationLbl;
        private CALDAVIOBaseLabel _unitsLbl;

        /// <summary>
        /// Checked means the boxes show this computer's clock and that clock is what gets stored;
        /// unchecked shows the sensor's clock.
        /// </summary>
        private CALDAVIOBaseCheckBox _dateTimeSyncCheck;
        /// <summary>
        /// The date box is read-only and is edited through the calendar popup. The time box is
        /// typed into or stepped, and either action marks the date/time as changed.
        /// </summary>
        private IncDecBox _dateBox;
        private IncDecBox _timeBox;
        private CALDAVIOCalendarButton _beginCalBtn;

        /// <summary>
        /// Recreated on every calendar button click, and its DateClicked event writes the picked
        /// date back into the date box.
        /// </summary>
        private CALDAVIOCalendarPopup _calendar;

        /// <summary>
        /// Date and time patterns passed to DateTime.ToString, built by BuildFormatStrings. The
        /// date pattern is the first eight characters of the normalized culture pattern, and the
        /// time pattern is the rest after the separating space.
        /// </summary>
        private string _customDateFormat;
        private string _customTimeFormat;
        /// <summary>
        /// IncDecBox templates that hold the largest value of each field (for example 12/31/99 and
        /// 23:59:59), built alongside the patterns above.
        /// </summary>
        private string _customDateFormatIncDec;
        private string _customTimeFormatIncDec;
        /// <summary>
        /// Position of each date part inside the date box: element 0 holds the year's field
        /// position, element 1 the month's and element 2 the day's. StoreDateTimeInformation
        /// multiplies a position by 3 to get the character offset, and CalendarDateClicked uses it
        /// to order the parts.
        /// </summary>
        int[] _dateIndexArr;

        /// <summary>
        /// Bounds passed to the calendar popup: years 2000 through 2099, which fits the two-digit
        /// year fields that are read back with 2000 added.
        /// </summary>
        private Timestamp _oldestIntervalTime;
        private Timestamp _newestIntervalTime;

        /// <summary>
        /// UI-thread timer that moves readings from the polling thread into the date and time
        /// boxes.
        /// </summary>
        private System.Windows.Forms.Timer _timer;
        private DateTime _now;

        /// <summary>
        /// While true, TimerTick applies fresh sensor readings and SensorTimeThread keeps querying.
        /// Any manual date or time edit clears it so the typed values are not overwritten;
        /// SyncCheckClick sets it again.
        /// </summary>
        private bool _updateDateTimeBoxes;
        /// <summary>
        /// Selects what UpdateDateTimeInformation shows: the last sensor timestamp when true, this
        /// computer's clock when false. SyncCheckClick sets it to the inverse of the sync check
        /// box.
        /// </summary>
        private bool _displaySensorTime;

        private CALDAVIOBaseGroupBox _dateTimeBox;

        /// <summary>
        /// Set by a key press, a step, a calendar pick or a sync toggle. SaveCurrentSettings sends
        /// a time message only when it is true.
        /// </summary>
        private bool _dateTimeSettingsChanged;

        /// <summary>
        /// Last units index handled by UnitsComboSelectedIndexChanged, so that handler can tell a
        /// Standard/Metric crossing from a Metric/UK switch. It starts as the raw sensor value,
        /// which may lie outside the combo's range.
        /// </summary>
        private int _unitsComboSelectedIndex;
        /// <summary>
        /// Created and wired up but hidden. It is enabled at construction only when the units combo
        /// shows index 0.
        /// </summary>
        private CALDAVIOBaseCheckBox _displayUKCheck;

        //PortsTab
        private ComboBox _rs232BaudCombo;
        /// <summary>
        /// Both baud combos list the same five rates. A combo index relates to the sensor's baud
        /// code as code = 7 - index, so code 7 is 9600 bps and code 3 is 115200 bps.
        /// </summary>
        private ComboBox _rs485BaudCombo;

        /// <summary>
        /// Three-digit response delays with a field minimum of 10 and wrap-around enabled.
        /// SaveCurrentSettings also rejects anything under 10 before sending.
        /// </summary>
        private IncDecBox _rs232DelayBox;
        private IncDecBox _rs485DelayBox;

        private CALDAVIOBaseLabel _rs232BaudLbl;
        private CALDAVIOBaseLabel _rs485BaudLbl;
        private CALDAVIOBaseLabel _rs232DelayLbl;
        private CALDAVIOBaseLabel _rs485DelayLbl;

        /// <summary>
        /// The group box for the port the application is connected through gets green colouring in
        /// the constructor.
        /// </summary>
        private CALDAVIOBaseGroupBox _rs485Box;
        private CALDAVIOBaseGroupBox _rs232Box;

        //GroupCheckBoxes Rs485 and Rs232
        private CALDAVIOBaseCheckBox _terminationCheck;
        /// <summary>
        /// Handshaking mirrors the RS-232 hardware handshake flag, and termination mirrors the
        /// RS-485 termination flag. Each is compared and sent as 1 or 0 through BoolToInt.
        /// </summary>
        private CALDAVIOBaseCheckBox _handshakingCheck;

        //Advanced Tab
        private ComboBox _sensorOutputCombo;
        private CALDAVIOBaseCheckBox _ss105Check;
        private CALDAVIOBaseCheckBox _rtmsCheck;
        /// <summary>
        /// Single three-digit field for the RTMS ID. It is editable only while the RTMS check box
        /// is checked, but it is saved with the ID configuration either way.
        /// </summary>
        private IncDecBox _rtmsIDBox;
        private CALDAVIOBaseLabel _outputTypeLbl;
        private CALDAVIOBaseLabel _rfChannelLbl;
        private CALDAVIOBaseLabel _sizeLbl;
        private CALDAVIOBaseLabel _spacingLbl;
        private CALDAVIOBaseGroupBox _loopEmulationBox;
        private CALDAVIOBaseGroupBox _legacyProtocolsBox;

        /// <summary>
        /// Loop emulation size and spacing, each one field with one decimal. The Incremented and
        /// Decremented handlers keep spacing from falling below size.
        /// </summary>
        private IncDecBox _loopSizeBox;
        private IncDecBox _loopSpacingBox;
        /// <summary>
        /// Text of the loop size and spacing as last displayed, for example 5.0.
        /// SaveCurrentSettings compares the cleaned box text against these to decide whether to
        /// send the loop configuration.
        /// </summary>
        private string _loopSize;
        private string _loopSeparation;

        //Data Tab
        private IncDecBox _maxVehicleLengthBox;
        private CALDAVIOBaseLabel _maxVehicleLengthBoxLbl;
        /// <summary>
        /// Text of the max vehicle length as last displayed. It is 255.0 when the sensor gave no
        /// valid response, and it is updated by the unit conversion helpers.
        /// </summary>
        private string _maxVehicleLength;

        //Messages
        private UARTConfigurationMsg _msgUART;
        /// <summary>
        /// Cached Get responses from QueryCurrentSettings. Most Set requests in SaveCurrentSettings
        /// start as a byte copy of the matching cached payload, so fields the dialog does not edit
        /// are sent back unchanged.
        /// </summary>
        private GeneralConfigurationMsg _msgGeneral;
        private IDConfigurationMsg _msgIDConfig;
        private DAQConfigMsg _msgDAQConfig;
        private RadarChannelMsg _msgRF;
        private CommunicationProtocolMsg _msgProtocol;
        private ExpansionModuleIDMsg _msgExpansion;
        private DataConfigurationMsg _msgLoopConfiguration;
        /// <summary>
        /// _tmpTimeMsg is written by SensorTimeThread and taken over by TimerTick, which moves it
        /// into _timeMsg and clears it. StoreDateTimeInformation reuses _timeMsg's payload to build
        /// the Set request.
        /// </summary>
        private SystemTimeMsg _timeMsg;
        private SystemTimeMsg _tmpTimeMsg;
        private MaxVehicleLengthMsg _vehicleLengthMsg;
        /// <summary>
        /// Cleared when the sensor gives no valid max vehicle length response. The Data tab box is
        /// then disabled and _vehicleLengthMsg is null, so nothing is saved for that setting.
        /// </summary>
        private bool _hasVehicleLength = true;

        //Thread
        Thread _dataThread;
        /// <summary>
        /// _killDataThread asks SensorTimeThread to stop, and _dataThreadKilled reports that it
        /// has. Both flags are read and written under _dataThreadMutex, and Dispose waits on the
        /// second one.
        /// </summary>
        bool _killDataThread;
        bool _dataThreadKilled;
        Mutex _dataThreadMutex;


        //Misc
        private int _selectedIndex = 0;            //orientation combo index
        /// <summary>
        /// False until the first OnPaint, which sets it and attaches all controls through
        /// LoadControls.
        /// </summary>
        private bool _loaded;

        //Constants used across class
        private string _curPortID;
        /// <summary>
        /// These hold combo indices, not rates. The original values are 7 minus the sensor code and
        /// may lie outside 0..4; the current values are the combo selections at save time. A
        /// difference on the active port sets reOpenPort in SaveCurrentSettings.
        /// </summary>
        private int _origRS485Baud;
        private int _origRS232Baud;
        private int _curRS485Baud;
        private int _curRS232Baud;

        /// <summary>
        /// Construct. Build form in constructor to reduce errors related to controls
        /// and component being built after another function may call them in error.
        /// </summary>
        public SettingsForm(ref Form parent, Point pos, bool startIcon, bool taskbar, bool sip)
            : base(ref parent, pos, startIcon, taskbar, sip)
        {
            // The wait cursor covers the sensor queries below. Both the failure exit and the
            // normal end of the constructor reset it to Default.
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

            //Setup message container objects.
            _msgGeneral = null;
            // Message fields start null and the baud markers start at -1. LoadFailure is cleared
            // before the queries so it reports only the result of this construction.
            _msgUART = null;
            _msgIDConfig = null;
            _msgDAQConfig = null;
            _curRS485Baud = -1;
            _curRS232Baud = -1;
            _origRS485Baud = -1;
            _origRS232Baud = -1;
            _curPortID = STR("Unknown");
            LoadFailure = false;


            //Make the job run faster by pre-fetching current settings
            //before setting up gui
            if (!QueryCurrentSettings())
            {
                //feedback to user
                if (!QueryCurrentSettings())
                {
                    // Reached only when two QueryCurrentSettings attempts in a row both fail. The
                    // dialog is shown, LoadFailure is set and the constructor returns, so no
                    // controls, timer or thread exist. Dispose then finds _timer and
                    // _dataThreadMutex null and skips the thread shutdown.
                    LorvoRa.MessageDlg dlg =
                     new LorvoRa.MessageDlg(
                         STR("Failed to retrieve current sensor settings!"),
                         MessageDlg.MessageDlgType.Ok, true, new Rectangle(ActualLocation.X, ActualLocation.Y,
                         Width, Height), 0, 180, 100);
                    dlg.Text = STR("Query Failed!");
                    dlg.Icon = IconCE;

                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                    dlg.ShowDialog();

                    //Message Box window was shown, fail to load
                    LoadFailure = true;
                    return;
                }
            }

            //check flash register for port setting
            bool useRs232 = (_curPortID == "RS232");

            ShowTitleBar = true;
            Assembly assemb = Assembly.GetExecutingAssembly();
            this.Icon = new System.Drawing.Icon(
                assemb.GetManifestResourceStream("SSMHDJobs.SettingsJob.Graphics.settings.ico"));

            _iconCE = new Icon(assemb.GetManifestResourceStream(
                "SSMHDJobs.SettingsJob.Graphics.settingsT.ico"),
                BaseGlobals.MultiAdjust(16, true, true), BaseGlobals.MultiAdjust(16, true, true));

            //Fonts
            Font boldFont =
                BaseGlobals.MultiAdjust(new Font("Tahoma", 8, FontStyle.Bold), true, true);


            //We're using the window text property for the label of ths window in
            //the window manager.
            this.Text = STR("Settings");

            //Create Panel to give tab control rounded edges
            _tabCtrlPanel = new Panel();
            _tabCtrlPanel.Size = new Size(
                BaseGlobals.MultiAdjust(236, true, true),
                BaseGlobals.MultiAdjust(270, true, true));
            _tabCtrlPanel.Location = BaseGlobals.MultiAdjust(
                new Point(0, 0), true, true, true);
            _settingsTabCtrl = new TabControl();

            //General Tab
            _generalTab = new CALDAVIOBaseTabPage();
            // Labels and the date/time group box on this page are drawn by GeneralTabPaint instead
            // of being added as controls. MouseDown on every tab page is forwarded to the form.
            _generalTab.Paint += GeneralTabPaint;
            _generalTab.Enabled = true;
            _generalTab.Location = new Point(4, 4);
            _generalTab.Size = new Size(
                BaseGlobals.MultiAdjust(236, true, true),
                BaseGlobals.MultiAdjust(270, true, true));
            _generalTab.Text = STR("General");
            _generalTab.MouseDown += TabControlMouseDown;

                //Serial Number
                _serNumBox = new CALDAVIOBaseTextBox();
                _serNumBox.Bounds = BaseGlobals.MultiAdjust(
                    94, 11, 127, 21, true, true, false);
                _serNumBox.MaxLength = 16;
                // The box is read-only, yet SaveCurrentSettings still compares its text against
                // the cached serial number, with NUL characters removed, and writes it back with
                // the other general fields.
                _serNumBox.Text = _msgGeneral.SerialNumber;
                _serNumBox.Font = boldFont;
                _serNumBox.ReadOnly = true;

                //Subnet / Sensor ID
                _idBox = new IncDecBox("    254/65534    ");
                _idBox.ReadOnly = false;
                _idBox.Location = BaseGlobals.MultiAdjust(
                    new Point(94,35), true, true, false);
                // Zero-padded to match the template: subnet 5 and sensor 42 become 005/00042.
                _idBox.InputString = string.Format("{0:000}/{1:00000}",
                    _msgIDConfig.SubnetID, _msgIDConfig.SensorID);
                _idBox.BackColor = System.Drawing.Color.White;
                _idBox.DisplaySIP = true;

                //Description
                _descriptionBox = new CALDAVIOBaseTextBox();
                _descriptionBox.Bounds = BaseGlobals.MultiAdjust(
                    94, 59, 127, 21, true, true, false);
                _descriptionBox.MaxLength = 32;
                _descriptionBox.Text = _msgGeneral.Description;
                _descriptionBox.Font = boldFont;
                _descriptionBox.DisplaySIP = true;

                //Location
                _locationBox = new CALDAVIOBaseTextBox();
                _locationBox.Bounds = BaseGlobals.MultiAdjust(
                    94, 83, 127, 21, true, true, false);
                _locationBox.MaxLength = 32;
                _locationBox.Text = _msgGeneral.Location;
                _locationBox.Font = boldFont;
                _locationBox.DisplaySIP = true;

                //Orientation
                _orientationCombo = new ComboBox();
                _orientationCombo.Bounds = BaseGlobals.MultiAdjust(
                    94,107, 127, 21, true, true, false);
                _orientationCombo.Font = boldFont;
                _orientationCombo.Items.Add(STR("North"));
                _orientationCombo.Items.Add(STR("South"));
                _orientationCombo.Items.Add(STR("East"));
                _orientationCombo.Items.Add(STR("West"));
                _orientationCombo.SelectedIndex = 0;
                _orientationCombo.DropDownStyle = ComboBoxStyle.DropDownList;
                _selectedIndex = 0;

                //Units
                _unitsCombo = new ComboBox();
                _unitsCombo.Bounds = BaseGlobals.MultiAdjust(
                    94, 132, 127, 21, true, true, false);
                _unitsCombo.Font = boldFont;
                _unitsCombo.Items.Add(STR("Standard"));
                _unitsCombo.Items.Add(STR("Metric"));
                _unitsCombo.Items.Add(STR("UK"));

                // A units value outside 0..2 selects Standard. Because _msgGeneral.Units then
                // differs from the selection, SaveCurrentSettings will send the general message
                // with index 0 on the next OK.
                if (_msgGeneral.Units >= 0 && _msgGeneral.Units < _unitsCombo.Items.Count)
                {
                    _unitsCombo.SelectedIndex = _msgGeneral.Units;
                }
                else
                {
                    _unitsCombo.SelectedIndex = 0;  //invalid value from sensor so use standard. Reset in Store.
                }

                _unitsCombo.DropDownStyle = ComboBoxStyle.DropDownList;
                // The handler is attached only after the initial selection, so seeding the combo
                // does not start a unit conversion of loop boxes that do not exist yet.
                _unitsCombo.SelectedIndexChanged += UnitsComboSelectedIndexChanged;
                // This keeps the raw sensor value even when it was out of range and index 0 was
                // selected.
                _unitsComboSelectedIndex = _msgGeneral.Units;

                Font normalFont = new Font("Tahoma", 8, FontStyle.Regular);
                Size rec = new Size(BaseGlobals.MultiAdjust(100, true, true),
                    BaseGlobals.MultiAdjust(15, true, true));

                //display UK checkbox
                _displayUKCheck = new CALDAVIOBaseCheckBox(
                    (int)CALDAVIOBaseCheckBox.Style.ThreeDText);
                _displayUKCheck.BackColor = _generalTab.BackColor;
                _displayUKCheck.ForeColor = Color.Black;
                _displayUKCheck.Text = STR("Display UK length units");
                _displayUKCheck.Font = normalFont;
                _displayUKCheck.Bounds =
                    BaseGlobals.MultiAdjust(
                    91, 130, 127, 21, true, true, true);
                _displayUKCheck.TextBounds = new Rectangle(
                    (104 + BaseGlobals.ReferencePt.X), (130 + BaseGlobals.ReferencePt.Y), 163, 15);
                // The initial state comes from the driver's UK flag. The check box is hidden and
                // its handler does nothing, so it has no visible effect.
                _displayUKCheck.Checked = HDDriver.UseUKMeasurement;
                if (_unitsCombo.SelectedIndex == 0)
                {
                    _displayUKCheck.Enabled = true;
                }
                else
                {
                    _displayUKCheck.Enabled = false;
                }
                _displayUKCheck.CheckStateChanged += UKDisplayCheckClick;
                _displayUKCheck.LabelMouseDown += LabelMouseDown;
                _displayUKCheck.LabelMouseUp += LabelMouseUp;
                _displayUKCheck.TabStop = true;
                _displayUKCheck.TabIndex = 6;
                _displayUKCheck.Hide();

                Font labelFont = new Font("Tahoma", 8, FontStyle.Bold);
                _serNumLbl = new CALDAVIOBaseLabel(
                    new Rectangle(0, 11, 91, 20), false);
                _serNumLbl.TextFont = labelFont;
                _serNumLbl.TextColor = Color.Black;
                _serNumLbl.Text = STR("Serial Number");
                _serNumLbl.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleRight;
                _serNumLbl.LabelForOjbect = CALDAVIOBaseLabel.LabelFor.None;

                _subnetLbl = new CALDAVIOBaseLabel(
                    new Rectangle(0, 35, 91, 20), false);
                _subnetLbl.TextFont = labelFont;
                _subnetLbl.TextColor = Color.Black;
                _subnetLbl.Text = STR("Subnet/ID");
                _subnetLbl.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleRight;

                _descLbl = new CALDAVIOBaseLabel(
                    new Rectangle(0, 59, 91, 20), false);
                _descLbl.TextFont = labelFont;
                _descLbl.TextColor = Color.Black;
                _descLbl.Text = STR("Description");
                _descLbl.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleRight;
                _descLbl.LabelForOjbect = CALDAVIOBaseLabel.LabelFor.TextBox;

                _locationLbl = new CALDAVIOBaseLabel(
                    new Rectangle(0, 83, 91, 20), false);
                _locationLbl.TextFont = labelFont;
                _locationLbl.TextColor = Color.Black;
                _locationLbl.Text = STR("Location");
                _locationLbl.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleRight;
                _locationLbl.LabelForOjbect = CALDAVIOBaseLabel.LabelFor.TextBox;

                _orientationLbl = new CALDAVIOBaseLabel(
                    new Rectangle(0, 111, 91, 14), false);
                _orientationLbl.TextFont = labelFont;
                _orientationLbl.TextColor = Color.Black;
                _orientationLbl.Text = STR("Orientation");
                _orientationLbl.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleRight;
                _orientationLbl.LabelForOjbect = CALDAVIOBaseLabel.LabelFor.ComboBox;

                if (_msgGeneral.Orientation != null)
                {
                    // Sensor codes NN, NE and NW all show as North, and SS, SE and SW as South;
                    // any other code, or a null orientation, keeps North. On save, only NN, SS, EE
                    // or WW is written, and only when the index differs from _selectedIndex.
                    if (_msgGeneral.Orientation.Equals("NN") ||
                        _msgGeneral.Orientation.Equals("NE") ||
                        _msgGeneral.Orientation.Equals("NW"))
                    {
                        _orientationCombo.SelectedIndex = 0;
                    }
                    else if (_msgGeneral.Orientation.Equals("SS") ||
                        _msgGeneral.Orientation.Equals("SE") ||
                        _msgGeneral.Orientation.Equals("SW"))
                    {
                        _orientationCombo.SelectedIndex = 1;
                    }
                    else if (_msgGeneral.Orientation.Equals("EE"))
                    {
                        _orientationCombo.SelectedIndex = 2;
                    }
                    else if (_msgGeneral.Orientation.Equals("WW"))
                    {
                        _orientationCombo.SelectedIndex = 3;
                    }
                }
                // This records the starting orientation index so that SaveCurrentSettings can
                // detect a change.
                _selectedIndex = _orientationCombo.SelectedIndex;

                _unitsLbl = new CALDAVIOBaseLabel(
                    new Rectangle(0, 136, 91, 14), false);
                _unitsLbl.TextFont = labelFont;
                _unitsLbl.TextColor = Color.Black;
                _unitsLbl.Text = STR("Units");
                _unitsLbl.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleRight;
                _unitsLbl.LabelForOjbect = CALDAVIOBaseLabel.LabelFor.ComboBox;

                int seperatorX = BaseGlobals.MultiAdjust(5, true, true);
                // At zoom factor 3 the scaled 5-pixel gap is pulled back by 3 pixels. The same
                // correction is repeated for the date box and the group box width below.
                if (BaseGlobals.ZoomFactor == 3)
                {
                    seperatorX -= 3;
                }
                _beginCalBtn = new CALDAVIOCalendarButton();
                _beginCalBtn.BackColor = Color.FromArgb(240, 240, 240);
                _beginCalBtn.Location = BaseGlobals.MultiAdjust(
                    new Point(91 + seperatorX, 170), true, true, true);
                _beginCalBtn.ButtonClicked += CalendarButtonClicked;
                _beginCalBtn.Visible = true;
                _beginCalBtn.TabStop = false;

                // BuildFormatStrings must run before the date and time boxes are created, because
                // their templates and initial text come from the format fields it fills, and it
                // also fills _dateIndexArr.
                BuildFormatStrings();

                // Calendar bounds from the first day of 2000 to the last day of 2099;
                // OldestDateTime reads the lower bound.
                _oldestIntervalTime = new Timestamp(new DateTime(2000, 1, 1));
                _newestIntervalTime = new Timestamp(new DateTime(2099, 12, 31));

                seperatorX = BaseGlobals.MultiAdjust(5, true, true);
                if (BaseGlobals.ZoomFactor == 3)
                {
                    seperatorX -= 3;
                }
                _dateBox = new IncDecBox(_customDateFormatIncDec + " ");
                _dateBox.Location = BaseGlobals.MultiAdjust(
                    new Point(22 + seperatorX, 170), true, true, true);
                _dateBox.Enabled = true;
                _dateBox.ReadOnly = true;
                _dateBox.TabStop = false;
                _dateBox.Visible = true;
                // Each of the three date fields has a minimum of 1. The box is read-only, and a
                // left click on it drives the calendar button through DateBoxMouseDown and
                // DateBoxMouseUp.
                _dateBox.FieldMinValues = new double[] { 1.0, 1.0, 1.0 };
                _dateBox.MouseDown += DateBoxMouseDown;
                _dateBox.MouseUp += DateBoxMouseUp;

                // The time box takes keys and steps. Both go to handlers that mark the time as
                // changed and stop automatic refresh.
                _timeBox = new IncDecBox(_customTimeFormatIncDec + " ");
                _timeBox.Location = BaseGlobals.MultiAdjust(
                    new Point(114 + seperatorX, 170), true, true, true);
                _timeBox.Enabled = true;
                _timeBox.DisplaySIP = true;
                _timeBox.Visible = true;
                _timeBox.TabIndex = 8;

                _timeBox.KeyPress += BeginTimeBoxKeyPress;
                _timeBox.Incremented += TimeBoxIncDecced;
                _timeBox.Decremented += TimeBoxIncDecced;

                // Both boxes show this computer's time until the first sensor reading arrives
                // through TimerTick. The formats are padded with one space on each side, the same
                // as every later assignment.
                _dateBox.InputString = DateTime.Now.ToString(" " + _customDateFormat + " ");
                _timeBox.InputString = DateTime.Now.ToString(" " + _customTimeFormat + " ");

                normalFont = new Font("Tahoma", 8, FontStyle.Regular);
                rec = new Size(BaseGlobals.MultiAdjust(130, true, true),
                    BaseGlobals.MultiAdjust(15, true, true));

                _dateTimeSyncCheck = new CALDAVIOBaseCheckBox(
                    (int)CALDAVIOBaseCheckBox.Style.ThreeDText);
                _dateTimeSyncCheck.BackColor = _generalTab.BackColor;
                _dateTimeSyncCheck.ForeColor = Color.Black;
                _dateTimeSyncCheck.Text = STR("Synchronize to this computer");
                _dateTimeSyncCheck.Font = normalFont;
                _dateTimeSyncCheck.Bounds =
                    BaseGlobals.MultiAdjust(
                    22 + seperatorX, 199, 182, 15, true, true, true);
                _dateTimeSyncCheck.TextBounds = new Rectangle(
                    (42 + seperatorX +  BaseGlobals.ReferencePt.X), (199 + BaseGlobals.ReferencePt.Y), 163, 15);
                _dateTimeSyncCheck.Checked = false;

                _dateTimeSyncCheck.CheckStateChanged += SyncCheckClick;
                _dateTimeSyncCheck.LabelMouseDown += LabelMouseDown;
                _dateTimeSyncCheck.LabelMouseUp += LabelMouseUp;
                _dateTimeSyncCheck.TabStop = true;
                _dateTimeSyncCheck.TabIndex = 7;

                // Start with automatic refresh on and the sensor clock displayed, and with nothing
                // yet to save for date/time.
                _updateDateTimeBoxes = true;
                _displaySensorTime = true;
                _dateTimeSettingsChanged = false;

                // The first tick comes after 200 ms, and TimerTick then sets the interval to 500
                // ms.
                _timer = new System.Windows.Forms.Timer();
                _timer.Interval = 200;
                _timer.Tick += TimerTick;
                _timer.Enabled = true;

                // The mutex and both flags must exist before Start, because SensorTimeThread reads
                // _killDataThread under the mutex on its first pass.
                _dataThreadMutex = new Mutex();
                _dataThread = new Thread(SensorTimeThread);
                _killDataThread = false;
                _dataThreadKilled = false;
                _dataThread.Start();

                seperatorX = BaseGlobals.MultiAdjust(2, true, true);
                // The group box is drawn by GeneralTabPaint around the date, time and sync
                // controls.
                _dateTimeBox = new CALDAVIOBaseGroupBox(
                    new Rectangle(7 + seperatorX, 177, 210, 68),
                    _generalTab.BackColor);
                if (BaseGlobals.ZoomFactor == 3)
                {
                    _dateTimeBox.Rect =
                        new Rectangle(_dateTimeBox.Rect.X, _dateTimeBox.Rect.Y,
                        _dateTimeBox.Rect.Width - 3, _dateTimeBox.Rect.Height);
                }
                _dateTimeBox.TextFont = labelFont;
                _dateTimeBox.Text = STR("Date & Time");

            //end general tab

            //Ports Tab
            _portsTab = new CALDAVIOBaseTabPage();
            _portsTab.Paint += PortsTabPaint;
            _portsTab.Enabled = true;
            _portsTab.Location = BaseGlobals.MultiAdjust(new Point(4, 4), true, true, false);
            _portsTab.Size = new System.Drawing.Size(
                BaseGlobals.MultiAdjust(236, true, true),
                BaseGlobals.MultiAdjust(270, true, true));
            _portsTab.Text = STR("Ports");
            _portsTab.MouseDown += TabControlMouseDown;

                //Configure RS232 control
                _rs232BaudCombo = new ComboBox();
                _rs232BaudCombo.Bounds = BaseGlobals.MultiAdjust(
                    92, 148, 92, 21, true, true, false);
                _rs232BaudCombo.Font = boldFont;
                _rs232BaudCombo.Items.Add("9600 bps");      //could use a loop but hard coded instead
                _rs232BaudCombo.Items.Add("19200 bps");
                _rs232BaudCombo.Items.Add("38400 bps");
                _rs232BaudCombo.Items.Add("57600 bps");
                _rs232BaudCombo.Items.Add("115200 bps");
                _rs232BaudCombo.SelectedIndex = 0;
                _rs232BaudCombo.DropDownStyle = ComboBoxStyle.DropDownList;

                //Configure RS485 control
                _rs485BaudCombo = new ComboBox();
                _rs485BaudCombo.Bounds = BaseGlobals.MultiAdjust(
                    92, 29, 92, 21, true, true, false);
                _rs485BaudCombo.Font = boldFont;
                _rs485BaudCombo.Items.Add("9600 bps");          //could use a loop but hard coded instead
                _rs485BaudCombo.Items.Add("19200 bps");
                _rs485BaudCombo.Items.Add("38400 bps");
                _rs485BaudCombo.Items.Add("57600 bps");
                _rs485BaudCombo.Items.Add("115200 bps");
                _rs485BaudCombo.SelectedIndex = 0;
                _rs485BaudCombo.DropDownStyle = ComboBoxStyle.DropDownList;

            //Setup current and original baud reference for RS232 and RS485
                //old = current = start
                _origRS485Baud = 7 - _msgUART.UART0BaudRate;
                _origRS232Baud = 7 - _msgUART.UART1BaudRate;

                //update combo box (if fail, reset to zero)
                _curRS485Baud = _rs485BaudCombo.SelectedIndex = (_origRS485Baud >= 0 && _origRS485Baud < _rs485BaudCombo.Items.Count) ? _origRS485Baud : 0;
                _curRS232Baud = _rs232BaudCombo.SelectedIndex = (_origRS232Baud >= 0 && _origRS232Baud < _rs232BaudCombo.Items.Count) ? _origRS232Baud : 0;

           
                //RS232 incdec control
                _rs232DelayBox = new IncDecBox("999");
                _rs232DelayBox.ReadOnly = false;
                _rs232DelayBox.Location = BaseGlobals.MultiAdjust(
                    new Point(139, 178), true, true, false);
                // The delay boxes cannot be stepped below 10. SaveCurrentSettings enforces the
                // same minimum on whatever text ends up in them.
                _rs232DelayBox.FieldMinValues[0] = 10;
                // Zero-padded to three digits, so a delay of 25 shows as 025, and int.Parse later
                // reads it back as 25.
                _rs232DelayBox.InputString = string.Format("{0:000}", _msgUART.UART1TurnAroundTime);
                _rs232DelayBox.BackColor = System.Drawing.Color.White;
                _rs232DelayBox.WrapFields[0] = true;
                _rs232DelayBox.DisplaySIP = true;

                //RS485 incdec control
                _rs485DelayBox = new IncDecBox("999");
                _rs485DelayBox.ReadOnly = false;
                _rs485DelayBox.Location = BaseGlobals.MultiAdjust(
                    new Point(139, 59), true, true, false);
                _rs485DelayBox.FieldMinValues[0] = 10;
                _rs485DelayBox.InputString = string.Format("{0:000}", _msgUART.UART0TurnAroundTime);
                _rs485DelayBox.BackColor = System.Drawing.Color.White;
                _rs485DelayBox.WrapFields[0] = true;
                _rs485DelayBox.DisplaySIP = true;

            //Seting up RS232 form w/ labels
                _rs232BaudLbl = new CALDAVIOBaseLabel(
                    new Rectangle(9, 152, 76, 14), false);
                _rs232BaudLbl.TextFont = labelFont;
                _rs232BaudLbl.TextColor = Color.Black;
                _rs232BaudLbl.Text = STR("Speed");
                _rs232BaudLbl.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleRight;
                _rs232BaudLbl.LabelForOjbect = CALDAVIOBaseLabel.LabelFor.ComboBox;

                _rs485BaudLbl = new CALDAVIOBaseLabel(
                    new Rectangle(9, 33, 76, 14), false);
                _rs485BaudLbl.TextFont = labelFont;
                _rs485BaudLbl.TextColor = Color.Black;
                _rs485BaudLbl.Text = STR("Speed");
                _rs485BaudLbl.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleRight;
                _rs485BaudLbl.LabelForOjbect = CALDAVIOBaseLabel.LabelFor.ComboBox;

                _rs232DelayLbl = new CALDAVIOBaseLabel(
                    new Rectangle(36, 181, 100, 14), false);
                _rs232DelayLbl.TextFont = labelFont;
                _rs232DelayLbl.TextColor = Color.Black;
                _rs232DelayLbl.Text = STR("Response Delay");
                _rs232DelayLbl.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleRight;

                _rs485DelayLbl = new CALDAVIOBaseLabel(
                    new Rectangle(36, 62, 100, 14), false);
                _rs485DelayLbl.TextFont = labelFont;
                _rs485DelayLbl.TextColor = Color.Black;
                _rs485DelayLbl.Text = STR("Response Delay");
                _rs485DelayLbl.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleRight;

            seperatorX = BaseGlobals.MultiAdjust(2, true, true);
            _rs485Box = new CALDAVIOBaseGroupBox(
                new Rectangle(8 + seperatorX, 16, 208, 104),
                _portsTab.BackColor);
            _rs485Box.TextFont = labelFont;
            _rs485Box.Text = STR("RS-485");

            _rs232Box = new CALDAVIOBaseGroupBox(
                new Rectangle(8 + seperatorX, 133, 208, 104),
                _portsTab.BackColor);
            _rs232Box.TextFont = labelFont;
            _rs232Box.Text = STR("RS-232");

            Font checkBoxGroupFont = new Font("Tahoma", 8, FontStyle.Bold);
            rec = new Size(BaseGlobals.MultiAdjust(90, true, true), BaseGlobals.MultiAdjust(15, true, true));

            _terminationCheck = new CALDAVIOBaseCheckBox((int)CALDAVIOBaseCheckBox.Style.ThreeDText);
            _terminationCheck.BackColor = _portsTab.BackColor;
            _terminationCheck.ForeColor = Color.Black;
            _terminationCheck.Text = STR("Termination");
            _terminationCheck.Font = checkBoxGroupFont;
            _terminationCheck.Bounds = BaseGlobals.MultiAdjust(70, 70, 90, 15, true, true, true);
            _terminationCheck.Size = rec;
            _terminationCheck.TextBounds = new Rectangle(
                (70 + BaseGlobals.ReferencePt.X), (59 + BaseGlobals.ReferencePt.Y), 90, 15);
            _terminationCheck.Checked = false;

            // The check box is ticked only when the sensor reports exactly 1; any other value
            // leaves it unchecked, and saving it then writes 0.
            if (_msgUART.RS485Termination >= 0 && _msgUART.RS485Termination == 1)
            {
                _terminationCheck.Checked = true;
            }
            _terminationCheck.LabelMouseDown += LabelMouseDown;
            _terminationCheck.LabelMouseUp += LabelMouseUp;
            _terminationCheck.TabStop = true;
            _terminationCheck.TabIndex = 1;

            rec = new Size(BaseGlobals.MultiAdjust(120, true, true), BaseGlobals.MultiAdjust(15, true, true));
            _handshakingCheck = new CALDAVIOBaseCheckBox((int)CALDAVIOBaseCheckBox.Style.ThreeDText);
            _handshakingCheck.BackColor = _portsTab.BackColor;
            _handshakingCheck.ForeColor = Color.Black;
            _handshakingCheck.Text = STR("HW Handshaking");
            _handshakingCheck.Font = checkBoxGroupFont;
            _handshakingCheck.Bounds = BaseGlobals.MultiAdjust(45, 187, 120, 15, true, true, true);
            _handshakingCheck.Size = rec;
            _handshakingCheck.TextBounds = new Rectangle(
                (45 + BaseGlobals.ReferencePt.X), (187 + BaseGlobals.ReferencePt.Y), 120, 15);
            _handshakingCheck.Checked = false;

            if (_msgUART.RS232HWHandshake >= 0 && _msgUART.RS232HWHandshake == 1)
            {
                _handshakingCheck.Checked = true;
            }
            _handshakingCheck.LabelMouseDown += LabelMouseDown;
            _handshakingCheck.LabelMouseUp += LabelMouseUp;
            _handshakingCheck.TabStop = true;
            _handshakingCheck.TabIndex = 2;

            //Set appropriate color for which port is being modified
            if (useRs232)
            {
                // useRs232 is true only when the port ID reads exactly RS232. Any other value,
                // including Unknown, highlights the RS-485 box.
                _rs232Box.RectInsideColor = Color.Green;
                _rs232Box.RectOutsideColor = Color.MediumSeaGreen;
            }
            else
            {
                _rs485Box.RectInsideColor = Color.Green;
                _rs485Box.RectOutsideColor = Color.MediumSeaGreen;
            }

            //end _portsTab code

            //Advanced Tab
            _outputsTab = new CALDAVIOBaseTabPage();
            _outputsTab.Paint += AdvancedTabPaint;
            _outputsTab.Enabled = true;
            _outputsTab.Location = BaseGlobals.MultiAdjust(new Point(4, 4), true, true, false);
            _outputsTab.Size = new Size(BaseGlobals.MultiAdjust(236, true, true), BaseGlobals.MultiAdjust(270, true, true));
            _outputsTab.Text = STR("Outputs");
            _outputsTab.MouseDown += TabControlMouseDown;

            //Sensor Output
            _sensorOutputCombo = new ComboBox();
            _sensorOutputCombo.Bounds = BaseGlobals.MultiAdjust(
                100, 10, 98, 20, true, true, false);
            _sensorOutputCombo.Font = boldFont;
            _sensorOutputCombo.Items.Add(STR("Antenna"));
            _sensorOutputCombo.Items.Add(STR("Diagnostic"));
            _sensorOutputCombo.Items.Add(STR("Replay"));

            // Mode 0 selects Antenna, 8 selects Diagnostic and 2 selects Replay. Any other mode
            // leaves the combo without a selection, which SaveCurrentSettings treats as mode 0.
            switch (_msgDAQConfig.ConfigMode)
            {
                case 0:
                    _sensorOutputCombo.SelectedIndex = 0;
                    break;
                case 8:
                    _sensorOutputCombo.SelectedIndex = 1;
                    break;
                case 2:
                    _sensorOutputCombo.SelectedIndex = 2;
                    break;
                default:
                    break;
            }

            _sensorOutputCombo.DropDownStyle = ComboBoxStyle.DropDownList;
            _sensorOutputCombo.Visible = true;
            // remove 'Replay' option unless an expansion module of type 2 or 3 is present
            if (_msgExpansion.ExpModule0 != 2 && _msgExpansion.ExpModule0 != 3 &&
                _msgExpansion.ExpModule1 != 2 && _msgExpansion.ExpModule1 != 3 &&
                _sensorOutputCombo.Items.Count == 3)
            {
                _sensorOutputCombo.Items.RemoveAt(2);
            }

            // RF Channel
            _rfChannelCombo = new ComboBox();
            _rfChannelCombo.Bounds = BaseGlobals.MultiAdjust(
                138, 38, 60, 21, true, true, false);
            _rfChannelCombo.Font = boldFont;
            _rfChannelCombo.Items.Add("1");
            _rfChannelCombo.Items.Add("2");
            _rfChannelCombo.Items.Add("3");
            _rfChannelCombo.Items.Add("4");
            _rfChannelCombo.Items.Add("5");
            _rfChannelCombo.Items.Add("6");
            _rfChannelCombo.Items.Add("7");
            _rfChannelCombo.Items.Add("8");

            // Extended channels are only offered when the sensor already uses one
            RadarChannelMsg.rdrChannel mode = _msgRF.Channel;
            if (mode == RadarChannelMsg.rdrChannel.Extended5 || mode == RadarChannelMsg.rdrChannel.MX)
            {
                _rfChannelCombo.Items.Add("E5");
                _rfChannelCombo.Items.Add("M6");
            }

            // RdrChannelToRdrChannelComboIndex returns 8 or 9 only for Extended5 and MX, which are
            // exactly the cases where those entries were added, so the index is always inside the
            // list.
            _rfChannelCombo.SelectedIndex = RdrChannelToRdrChannelComboIndex(mode);
            _rfChannelCombo.DropDownStyle = ComboBoxStyle.DropDownList;

            //Loop Emulation Size Setup
            int seperatorISizeX = 0;
            // The horizontal nudge for the numeric boxes grows with zoom: zoom 2 gives 4 and zoom
            // 3 gives 6, and zoom 1 gives 0.
            if (BaseGlobals.ZoomFactor > 1)
            {
                seperatorISizeX = 2 * (int)BaseGlobals.ZoomFactor;
            }

            // The loop boxes follow the driver's unit mode, not the units combo: metric or UK
            // gives meter templates with a 0.3 minimum, otherwise feet with a 1.0 minimum. In both
            // cases the number shown is the sensor's raw fixed-point value decoded by FormatFeet,
            // and the same text is kept in _loopSize for change detection.
            if (HDDriver.IsMetric || HDDriver.UseUKMeasurement)
            {
                _loopSizeBox = new IncDecBox("6 " + STR("meters") + " ");
                _loopSizeBox.FieldMinValues[0] = 0.3;
                _loopSizeBox.PrecisionFields = new int[1] { 1 };
                // A placeholder string is assigned before the real value. Every later refill of
                // these boxes, including in the unit conversion helpers, repeats the same two-step
                // assignment.
                _loopSizeBox.InputString = "0.0";
                _loopSizeBox.InputString = _loopSize = FormatFeet(_msgLoopConfiguration.LoopSize);
                _loopSizeBox.WrapFields[0] = false;
                _loopSizeBox.Location = BaseGlobals.MultiAdjust(new Point(99 + seperatorISizeX, 70), true, true, true);
            }
            else
            {
                _loopSizeBox = new IncDecBox(" 20 " + STR("feet") + " ");
                _loopSizeBox.FieldMinValues[0] = 1;
                _loopSizeBox.PrecisionFields = new int[1] { 1 };
                _loopSizeBox.InputString = "00.0";
                _loopSizeBox.InputString = _loopSize = FormatFeet(_msgLoopConfiguration.LoopSize);
                _loopSizeBox.WrapFields[0] = false;
                _loopSizeBox.Location = BaseGlobals.MultiAdjust(new Point(98 + seperatorISizeX, 70), true, true, true);
            }

            _loopSizeBox.ReadOnly = false;
            _loopSizeBox.BackColor = this.BackColor;
            // Only increments of size and decrements of spacing are hooked, since those two steps
            // are the ones that can push size above spacing.
            _loopSizeBox.Incremented += SizeBoxIncremented;
            _loopSizeBox.DisplaySIP = true;

            //Loop Emulation Spacing Setup
            if (HDDriver.IsMetric || HDDriver.UseUKMeasurement)
            {
                _loopSpacingBox = new IncDecBox("15 " + STR("meters") + " ");
                _loopSpacingBox.PrecisionFields = new int[1] { 1 };
                _loopSpacingBox.FieldMinValues[0] = 0.3;
                _loopSpacingBox.InputString = "0.0";
                _loopSpacingBox.InputString = _loopSeparation = FormatFeet(_msgLoopConfiguration.LoopSeparation);
                _loopSpacingBox.WrapFields[0] = false;
                _loopSpacingBox.Location =
                    BaseGlobals.MultiAdjust(new Point(99 + seperatorISizeX, 95), true, true, true);
            }
            else
            {
                _loopSpacingBox = new IncDecBox(" 50 " + STR("feet") + " ");
                _loopSpacingBox.PrecisionFields = new int[1] { 1 };
                _loopSpacingBox.FieldMinValues[0] = 1;
                _loopSpacingBox.InputString = "000.0";
                _loopSpacingBox.InputString = _loopSeparation = FormatFeet(_msgLoopConfiguration.LoopSeparation);
                _loopSpacingBox.WrapFields[0] = false;
                _loopSpacingBox.Location =
                    BaseGlobals.MultiAdjust(new Point(98 + seperatorISizeX, 95), true, true, true);
            }
            _loopSpacingBox.ReadOnly = false;
            _loopSpacingBox.BackColor = this.BackColor;
            _loopSpacingBox.Decremented += SpacingBoxDecremented;
            _loopSpacingBox.DisplaySIP = true;

            //SS105 Protocol Control
            rec = new Size(BaseGlobals.MultiAdjust(60, true, true), BaseGlobals.MultiAdjust(15, true, true));
            _ss105Check = new CALDAVIOBaseCheckBox((int)CALDAVIOBaseCheckBox.Style.ThreeDText);
            _ss105Check.BackColor = _outputsTab.BackColor;
            _ss105Check.ForeColor = Color.Black;
            _ss105Check.Text = STR("SS105");
            _ss105Check.Font = checkBoxGroupFont;
            _ss105Check.Bounds = BaseGlobals.MultiAdjust(28, 163, 60, 15, true, true, true);
            _ss105Check.Size = rec;
            _ss105Check.TextBounds = new Rectangle(
                (50 + BaseGlobals.ReferencePt.X), (48 + BaseGlobals.ReferencePt.Y), 60, 15);
            _ss105Check.Checked = false;
            _ss105Check.LabelMouseDown += LabelMouseDown;
            _ss105Check.LabelMouseUp += LabelMouseUp;
            _ss105Check.TabStop = true;
            _ss105Check.TabIndex = 4;

            //RTMS and ID setup control
            rec = new Size(BaseGlobals.MultiAdjust(105, true, true), BaseGlobals.MultiAdjust(15, true, true));
            _rtmsCheck = new CALDAVIOBaseCheckBox((int)CALDAVIOBaseCheckBox.Style.ThreeDText);
            _rtmsCheck.BackColor = _outputsTab.BackColor;
            _rtmsCheck.ForeColor = Color.Black;
            _rtmsCheck.Text = STR("RTMS (X3): ID");
            _rtmsCheck.Font = checkBoxGroupFont;
            _rtmsCheck.Bounds = BaseGlobals.MultiAdjust(28, 189, 105, 15, true, true, true);
            _rtmsCheck.Size = rec;
            _rtmsCheck.TextBounds = new Rectangle(
                50 + BaseGlobals.ReferencePt.X, 46 + BaseGlobals.ReferencePt.Y, 105, 15);
            _rtmsCheck.Checked = false;
            _rtmsCheck.CheckStateChanged += RtmsCheckClick;
            _rtmsCheck.LabelMouseDown += LabelMouseDown;
            _rtmsCheck.LabelMouseUp += LabelMouseUp;
            _rtmsCheck.TabStop = true;
            _rtmsCheck.TabIndex = 5;

            // The RTMS ID box is disabled by default and enabled below only when the sensor
            // reports the RTMS protocol on.
            _rtmsIDBox = new IncDecBox("  255  ");
            _rtmsIDBox.Location = BaseGlobals.MultiAdjust(new Point(133, 208), true, true, false);
            _rtmsIDBox.InputString = string.Format("{0:000}", _msgIDConfig.RTMSID);
            _rtmsIDBox.BackColor = System.Drawing.Color.White;
            _rtmsIDBox.Enabled = false;
            _rtmsIDBox.ReadOnly = false;

            _ss105Check.Checked = false;
            // The check boxes start from the sensor's protocol flags, and SaveCurrentSettings
            // sends a protocol message only if either one differs.
            if (_msgProtocol.SS105ProtocolEnabled == true)
            {
                _ss105Check.Checked = true;
            }
            _rtmsCheck.Checked = false;  //default false
            if (_msgProtocol.RTMSProtocolEnabled == true)
            {
                _rtmsCheck.Checked = true;
                _rtmsIDBox.Enabled = true;
            }
            //end advanced tab

            //Configuation and of Tab control
            _settingsTabCtrl.Size = new Size(
                BaseGlobals.MultiAdjust(236, true, true),
                BaseGlobals.MultiAdjust(270, true, true));

            // The outside-full-framework offset of 3,21 makes room above the panel for the title
            // bar shown by this form.
            if (!BaseGlobals.FullFramework)
            {
                _tabCtrlPanel.Location = BaseGlobals.MultiAdjust(new Point(2 + 1, 20 + 1), true, true, false);
            }
            _settingsTabCtrl.Font = BaseGlobals.MultiAdjust(
                new Font("Tahoma", 8, FontStyle.Bold), true, true);

            // Reset just before the rest of the build so the first OnPaint triggers LoadControls.
            _loaded = false;


            //Max Vehicle Length
            _dataTab = new CALDAVIOBaseTabPage();
            _dataTab.Paint += DataTabPaint;
            _dataTab.Enabled = true;
            _dataTab.Location = BaseGlobals.MultiAdjust(new Point(4,4), true, true, false);
            _dataTab.Size = new Size(
                BaseGlobals.MultiAdjust(236, true, true),
                BaseGlobals.MultiAdjust(270, true, true));
            _dataTab.Text = STR("Data");
            _dataTab.MouseDown += TabControlMouseDown;

                //Max Vehicle Length
                _maxVehicleLengthBoxLbl = new CALDAVIOBaseLabel(
                    new Rectangle(0, 10, 140, 20), false);
                _maxVehicleLengthBoxLbl.TextFont = labelFont;
                _maxVehicleLengthBoxLbl.TextColor = Color.Black;
                _maxVehicleLengthBoxLbl.Text = STR("Max Vehicle Length");
                _maxVehicleLengthBoxLbl.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleLeft;
                _maxVehicleLengthBoxLbl.LabelForOjbect = CALDAVIOBaseLabel.LabelFor.IncDecBox;

                //Max Vehicle Length Setup
                if (HDDriver.IsMetric || HDDriver.UseUKMeasurement)
                {
                    // Metric or UK allows 1.8 to 77.7 meters, otherwise 6 to 255 feet. The initial
                    // text is _maxVehicleLength from QueryCurrentSettings, decoded by FormatFeet.
                    _maxVehicleLengthBox = new IncDecBox(" 77 " + STR("meters") + " ");
                    _maxVehicleLengthBox.FieldMinValues[0] = 1.8;
                    _maxVehicleLengthBox.FieldMaxValues[0] = 77.7;
                    _maxVehicleLengthBox.PrecisionFields = new int[1] { 1 };
                    _maxVehicleLengthBox.InputString = "00.0";
                    _maxVehicleLengthBox.InputString = _maxVehicleLength;
                    _maxVehicleLengthBox.WrapFields[0] = false;
                    // Shift for Zoom
                    _maxVehicleLengthBox.Location =
                        BaseGlobals.MultiAdjust(new Point( 110 + seperatorISizeX, 10), true, true, false);
                        
                }
                else
                {
                    _maxVehicleLengthBox = new IncDecBox(" 255 " + STR("feet") + " ");
                    _maxVehicleLengthBox.FieldMinValues[0] = 6;
                    _maxVehicleLengthBox.FieldMaxValues[0] = 255;
                    _maxVehicleLengthBox.PrecisionFields = new int[1] { 1 };
                    _maxVehicleLengthBox.InputString = "000.0";
                    _maxVehicleLengthBox.InputString = _maxVehicleLength;
                    _maxVehicleLengthBox.WrapFields[0] = false;

                    // Shift for Zoom
                    _maxVehicleLengthBox.Location =
                        BaseGlobals.MultiAdjust(new Point(110 + seperatorISizeX, 10), true, true, false);   
                }
                _maxVehicleLengthBox.ReadOnly = false;
                _maxVehicleLengthBox.BackColor = this.BackColor;
                _maxVehicleLengthBox.DisplaySIP = true;
                // Without a valid sensor response the box is shown but disabled, and the 255.0
                // default is never sent.
                if (!_hasVehicleLength)
                {
                    _maxVehicleLengthBox.Enabled = false;
                }

            //end data tab

            //Buttons for OK and CANCEL
            _okBtn = new CALDAVIOBaseButton();
            // OK and Cancel share OKCancelClick, which tells them apart by sender.
            _okBtn.Bounds = BaseGlobals.MultiAdjust(7, 276, 60, 18, true, true, true);
            _okBtn.Click += OKCancelClick;
            _okBtn.Font = boldFont;
            _okBtn.Text = STR("OK");

            _cancelBtn = new CALDAVIOBaseButton();
            _cancelBtn.Bounds = BaseGlobals.MultiAdjust(160, 276, 70, 18, true, true, true);
            _cancelBtn.Click += OKCancelClick;
            _cancelBtn.Font = boldFont;
            _cancelBtn.Text = STR("Cancel");

            //bring everything together
            _outputTypeLbl = new CALDAVIOBaseLabel(
                new Rectangle(20, 14, 75, 14), false);
            _outputTypeLbl.TextFont = labelFont;
            _outputTypeLbl.TextColor = Color.Black;
            _outputTypeLbl.Text = STR("Source");
            _outputTypeLbl.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleRight;
            _outputTypeLbl.LabelForOjbect = CALDAVIOBaseLabel.LabelFor.ComboBox;
            // Labels for the Outputs page are registered with AddLabel here rather than in
            // LoadControls, and AdvancedTabPaint draws them.
            _outputsTab.AddLabel(_outputTypeLbl);

            _rfChannelLbl = new CALDAVIOBaseLabel(
                new Rectangle(20, 42, 112, 14), false);
            _rfChannelLbl.TextFont = labelFont;
            _rfChannelLbl.TextColor = Color.Black;
            _rfChannelLbl.Text = STR("RF Channel");
            _rfChannelLbl.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleRight;
            _rfChannelLbl.LabelForOjbect = CALDAVIOBaseLabel.LabelFor.ComboBox;
            _outputsTab.AddLabel(_rfChannelLbl);

            _sizeLbl = new CALDAVIOBaseLabel(
                new Rectangle(20, 95, 76, 14), false);
            _sizeLbl.TextFont = labelFont;
            _sizeLbl.TextColor = Color.Black;
            _sizeLbl.Text = STR("Size");
            _sizeLbl.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleRight;
            _sizeLbl.LabelForOjbect = CALDAVIOBaseLabel.LabelFor.IncDecBox;
            _outputsTab.AddLabel(_sizeLbl);

            _spacingLbl = new CALDAVIOBaseLabel(
                new Rectangle(20, 120, 76, 14), false);
            _spacingLbl.TextFont = labelFont;
            _spacingLbl.TextColor = Color.Black;
            _spacingLbl.Text = STR("Spacing");
            _spacingLbl.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleRight;
            _spacingLbl.LabelForOjbect = CALDAVIOBaseLabel.LabelFor.IncDecBox;
            _outputsTab.AddLabel(_spacingLbl);

            _loopEmulationBox = new CALDAVIOBaseGroupBox(
                new Rectangle(7, 77, 214, 75),
                _outputsTab.BackColor);
            _loopEmulationBox.TextFont = labelFont;
            _loopEmulationBox.Text = STR("Loop Emulation");
            _outputsTab.AddLabel(_loopEmulationBox.Label);

            _legacyProtocolsBox = new CALDAVIOBaseGroupBox(
                new Rectangle(7, 167, 214, 69),
                _outputsTab.BackColor);
            _legacyProtocolsBox.TextFont= labelFont;
            _legacyProtocolsBox.Text = STR("Legacy Protocols");
            _outputsTab.AddLabel(_legacyProtocolsBox.Label);

            // End of construction; the controls become visible only after LoadControls runs on the
            // first paint.
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
        }

        /// <summary>
        /// Returns the oldest date the sensor can interpret, in DateTime form
        /// </summary>
        public DateTime OldestDateTime
        {
            // Rebuilds a DateTime field by field from the lower calendar bound.
            // CalendarButtonClicked uses it as the fallback initial date when the popup rejects
            // the date read from the boxes.
            get { return new DateTime(_oldestIntervalTime.Year, _oldestIntervalTime.Month, _oldestIntervalTime.Day,
                    _oldestIntervalTime.Hour, _oldestIntervalTime.Minute, _oldestIntervalTime.Second); }
        }

        /// <summary>
        /// Returns true if load failed
        /// </summary>
        public bool LoadFailure { get; set; }

        /// <summary>
        /// Stops the UI timer, signals SensorTimeThread under the mutex, and polls every 100 ms
        /// until the thread confirms it has left its loop before base disposal runs. When
        /// construction stopped early the mutex is null and the wait is skipped. Once
        /// _killDataThread is set, a second call also skips the wait.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (_timer != null)
            {
                _timer.Enabled = false;
            }

            if (_dataThreadMutex != null && !_killDataThread)
            {
                _dataThreadMutex.WaitOne();
                _killDataThread = true;
                _dataThreadMutex.ReleaseMutex();
                while (!_dataThreadKilled)
                {
                    System.Threading.Thread.Sleep(100);
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// (Overrides Context.OnPaintBackground)
        /// Just used to prevent flashing when redrawing - Eases CPU overhead.
        /// </summary>
        protected override void OnPaintBackground(System.Windows.Forms.PaintEventArgs e)
        {
            //do nothing. this is from baseform. Prevents flickering!
        }

        /// <summary>
        /// (Overrides Context.OnPaint)
        /// Here we call the event handler.
        /// Background color was set in constructor
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaint(System.Windows.Forms.PaintEventArgs e)
        {
            // Paints into the off-screen _bitmap with the base background and paint routines, then
            // copies only the clip rectangle to the screen. This is the double buffering that
            // OnPaintBackground relies on.
            Graphics g = Graphics.FromImage(_bitmap);
            PaintEventArgs pe =
                new PaintEventArgs(g, e.ClipRectangle);
            base.OnPaintBackground(pe);
            base.OnPaint(pe);

            e.Graphics.DrawImage(_bitmap, e.ClipRectangle.X, e.ClipRectangle.Y,
                e.ClipRectangle, GraphicsUnit.Pixel);
            g.Dispose();

            // Controls are attached on the first paint only. _loaded is set before the call so
            // that any later paint, including one raised while attaching, does not run
            // LoadControls again.
            if (!_loaded)
            {
                _loaded = true;

                //the loading of controls and other stuff
                LoadControls();
            }
        }

        /// <summary>
        /// Builds the control tree: form, panel, tab control, four pages, then each page's inputs.
        /// Labels and group-box captions go through AddLabel instead of Controls. OK and Cancel go
        /// on the form itself, outside the tab control.
        /// </summary>
        private void LoadControls()
        {
            this.Controls.Add(_tabCtrlPanel);
            _tabCtrlPanel.Controls.Add(_settingsTabCtrl);
            _settingsTabCtrl.Controls.Add(_generalTab);
            _settingsTabCtrl.Controls.Add(_portsTab);
            _settingsTabCtrl.Controls.Add(_outputsTab);
            _settingsTabCtrl.Controls.Add(_dataTab);
            //General
            _generalTab.Controls.Add(_serNumBox);
            _generalTab.Controls.Add(_idBox);
            _generalTab.Controls.Add(_descriptionBox);
            _generalTab.Controls.Add(_locationBox);
            _generalTab.Controls.Add(_orientationCombo);
            _generalTab.Controls.Add(_unitsCombo);
            _generalTab.Controls.Add(_displayUKCheck);
            _generalTab.Controls.Add(_beginCalBtn);
            _generalTab.Controls.Add(_dateBox);
            _generalTab.Controls.Add(_timeBox);
            _generalTab.Controls.Add(_dateTimeSyncCheck);
            _generalTab.Controls.Add(_beginCalBtn);
            _generalTab.Controls.Add(_dateBox);
            _generalTab.Controls.Add(_timeBox);
            _generalTab.Controls.Add(_dateTimeSyncCheck);
            //Ports
            _portsTab.Controls.Add(_rs485BaudCombo);
            _portsTab.Controls.Add(_rs232BaudCombo);

            _portsTab.Controls.Add(_rs232DelayBox);
            _portsTab.Controls.Add(_rs485DelayBox);

            _portsTab.AddLabel(_rs232BaudLbl);
            _portsTab.AddLabel(_rs485BaudLbl);
            _portsTab.AddLabel(_rs232DelayLbl);
            _portsTab.AddLabel(_rs485DelayLbl);
            _portsTab.AddLabel(_rs485Box.Label);
            _portsTab.AddLabel(_rs232Box.Label);

            //make two group boxes
            _portsTab.Controls.Add(_terminationCheck);
            _portsTab.AddLabel(_terminationCheck.Label);

            _portsTab.Controls.Add(_handshakingCheck);
            _portsTab.AddLabel(_handshakingCheck.Label);

            //outputs
            _outputsTab.Controls.Add(_sensorOutputCombo);
            _outputsTab.Controls.Add(_rfChannelCombo);
            _outputsTab.Controls.Add(_loopSizeBox);
            _outputsTab.Controls.Add(_loopSpacingBox);

            _outputsTab.Controls.Add(_ss105Check);
            _outputsTab.AddLabel(_ss105Check.Label);
            _outputsTab.Controls.Add(_rtmsIDBox);
            _outputsTab.Controls.Add(_rtmsCheck);
            _outputsTab.AddLabel(_rtmsCheck.Label);

            //Data
            _dataTab.AddLabel(_maxVehicleLengthBoxLbl);
            _dataTab.Controls.Add(_maxVehicleLengthBox);

            this.Controls.Add(_okBtn);
            this.Controls.Add(_cancelBtn);
        }

        /// <summary>
        /// Query current settings and buffer them.
        /// </summary>
        private bool QueryCurrentSettings()
        {
            // Queries the sensor in a fixed order and stops with false at the first failure, so
            // later message fields keep their old values. A failed send and a response without
            // payload both count as failure. The expansion query checks only Communicate, and the
            // loop configuration checks only ValidResponse.
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

            //perform this for every message
            _msgGeneral = new GeneralConfigurationMsg(HDMsg.AccessType.Get);
            if (!(_msgGeneral.Communicate()) || _msgGeneral.ResponsePacket.Payload == null)
            {
                return false;
            }

            _msgRF = new RadarChannelMsg(HDMsg.AccessType.Get);
            if (!(_msgRF.Communicate()) || _msgRF.ResponsePacket.Payload == null)
            {
                return false;
            }

            _msgIDConfig = new IDConfigurationMsg(HDMsg.AccessType.Get);
            // The slot must be chosen before Communicate, because the request is built and sent by
            // that call.
            _msgIDConfig.SlotSelect = 4; //RTMS device tab
            if (!(_msgIDConfig.Communicate()) || _msgIDConfig.ResponsePacket.Payload == null)
            {
                return false;
            }

            _msgExpansion = new ExpansionModuleIDMsg();
            if (!(_msgExpansion.Communicate()))
            {
                return false;
            }

            _msgUART = new UARTConfigurationMsg(HDMsg.AccessType.Get);
            if (!(_msgUART.Communicate()) || _msgUART.ResponsePacket.Payload == null)
            {
                return false;
            }

            _msgDAQConfig = new DAQConfigMsg(HDMsg.AccessType.Get);
            // The DAQ response must carry exactly two payload bytes; any other length fails the
            // whole query.
            if (!(_msgDAQConfig.Communicate()) || _msgDAQConfig.ResponsePacket.Payload == null ||
                _msgDAQConfig.ResponsePacket.Payload.Data.Length != 2)
            {
                return false;
            }

            _msgProtocol = new CommunicationProtocolMsg(HDMsg.AccessType.Get);

            //Fetch RTMS and SS105 Selections
            if (!(_msgProtocol.Communicate()) || _msgProtocol.ResponsePacket.Payload == null)
            {
                return false;
            }

            _msgLoopConfiguration = new DataConfigurationMsg(HDMsg.AccessType.Get);
            _msgLoopConfiguration.Communicate();

            if (!_msgLoopConfiguration.ValidResponse)
            {
                return false;
            }

            // Max vehicle length is optional: an invalid response does not fail the query, but it
            // disables that setting for this dialog.
            _vehicleLengthMsg = new MaxVehicleLengthMsg(HDMsg.AccessType.Get);
            _vehicleLengthMsg.Communicate();
            if (!_vehicleLengthMsg.ValidResponse)
            {
                _hasVehicleLength = false;
                _vehicleLengthMsg = null;
                // The default uses the same one-decimal text form that FormatFeet produces, so the
                // save-time comparison works the same way with or without a response.
                _maxVehicleLength = "255.0";
            }
            else
            {
                _maxVehicleLength = FormatFeet(_vehicleLengthMsg.MaxVehicleLength);
            }

            // The port ID is read last, and its failure also fails the whole query.
            if (!(QueryCurrentPort()))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Query current port selection so that we can set the
        /// appropriate form options prior to instantiating it.
        /// </summary>
        private bool QueryCurrentPort()
        {
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

            // Reads the active port name into _curPortID. On failure _curPortID keeps its previous
            // value and false is returned; the cursor is reset on both paths.
            UARTIDMsg idMsg = new UARTIDMsg();
            if (idMsg.Communicate() == false)
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                return false;
            }

            _curPortID = idMsg.CurrentID;
            
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            return true;
        }

        /// <summary>
        /// Runs on the UI thread. A reading is applied only once, because _tmpTimeMsg is cleared
        /// when taken. When the sync check box is checked, UpdateDateTimeInformation shows this
        /// computer's clock instead, so the boxes then advance only as often as new sensor readings
        /// arrive.
        /// </summary>
        private void TimerTick(object sender, EventArgs e)
        {
            //Take over the latest time read by the sensor time thread and show it,
            //as long as the date/time boxes are being updated automatically.
            if (_updateDateTimeBoxes && _tmpTimeMsg != null)
            {
                _timeMsg = _tmpTimeMsg;
                _tmpTimeMsg = null;
                UpdateDateTimeInformation();
                _dateBox.Invalidate();
                _timeBox.Invalidate();
            }

            //give us a chance to hault
            _timer.Interval = 500;
        }

        /// <summary>
        /// A null message or null timestamp leaves the boxes as they are while the sensor clock is
        /// selected.
        /// </summary>
        private void UpdateDateTimeInformation()
        {
            if (_displaySensorTime)
            {
                if (_timeMsg != null && _timeMsg.Timestamp != null)
                {
                    FormatDateTime(_timeMsg.Timestamp);
                }
            }
            else
            {
                _now = DateTime.Now;
                _dateBox.InputString = _now.ToString(" " + _customDateFormat + " ");
                _timeBox.InputString = _now.ToString(" " + _customTimeFormat + " ");
            }
        }


        /// <summary>
        /// Rebuilds a DateTime from the Timestamp fields and formats both halves with the padded
        /// custom patterns. A timestamp with an out-of-range field makes the DateTime constructor
        /// throw.
        /// </summary>
        private void FormatDateTime(Timestamp time)
        {
            DateTime now = new DateTime(time.Year, time.Month, time.Day, time.Hour, time.Minute, time.Second);
            string ret = "";
            ret+= now.ToString(" " + _customDateFormat + " ");
            _dateBox.InputString = ret;
            ret = now.ToString(" " + _customTimeFormat + " ");
            _timeBox.InputString = ret;
        }

        /// <summary>
        /// Checks sensor time every second - to incite updates as needed
        /// </summary>
        void SensorTimeThread()
        {
            // The loop runs every 50 ms, so count reaches 20 after about one second. From then on
            // the sensor is queried on every pass until it returns a timestamp different from the
            // previous one, which resets count to 0.
            int loopTime = 50; //in ms
            int count = 0;
            Timestamp oldTime = new Timestamp();

            while (true)
            {
                // The kill flag is read under the mutex shared with Dispose. The mutex is released
                // before any sensor query, so Dispose only waits for the flag check itself to
                // acquire it.
                _dataThreadMutex.WaitOne();
                if (_killDataThread)
                {
                    _dataThreadMutex.ReleaseMutex();
                    break;
                }
                _dataThreadMutex.ReleaseMutex();

                // With automatic refresh off the thread keeps looping and checking the kill flag,
                // but sends no queries.
                if (_updateDateTimeBoxes)
                {
                    //ping sensor time every second (ie 1000)
                    if (count * loopTime >= 1000)
                    {
                        SystemTimeMsg msg = new SystemTimeMsg(HDMsg.AccessType.Get);
                        msg.Communicate();
                        if (msg.ValidResponse && msg.Timestamp != oldTime)
                        {
                            count = 0; //just in case it takes more than second to obtain!
                            // A reading is published by storing the message reference, and
                            // TimerTick picks it up on its next tick. A newer reading overwrites
                            // one that has not been taken yet.
                            _tmpTimeMsg = msg;
                            oldTime = msg.Timestamp;
                        }
                    }
                    else
                    {
                        count ++ ;
                    }
                }

                Thread.Sleep(loopTime);
            }

            // Setting this flag under the mutex is the signal that ends the wait in Dispose.
            _dataThreadMutex.WaitOne();
            _dataThreadKilled = true;
            _dataThreadMutex.ReleaseMutex();
        }


        /// <summary>
        /// Build format strings for date/time and for incdec controls
        /// </summary>
        private void BuildFormatStrings()
        {
            // Normalizes the culture's short date and long time patterns to two-digit fields and a
            // two-digit year, and builds matching templates that hold each field's largest value.
            // With the patterns M/d/yyyy and h:mm:ss tt, fmt ends as MM/dd/yy HH:mm:ss tt and fmt2
            // as 12/31/99 23:59:59 tt. That gives the date format MM/dd/yy, the time format
            // HH:mm:ss tt and the templates 12/31/99 and 23:59:59.
            DateTimeFormatInfo fmtInfo = DateTimeFormatInfo.CurrentInfo;
            string fmt = fmtInfo.ShortDatePattern + " " + fmtInfo.LongTimePattern;
            string fmt2 = fmt;

            //normalize to 2-digit precision when that is not the default

            if (fmt.IndexOf("MMM") < 0)
            {
                // A single M is widened to MM in the pattern and shown as 12 in the template; an
                // existing MM only changes the template.
                if (fmt.IndexOf("MM") < 0)
                {
                    fmt = fmt.Replace("M", "MM");
                    fmt2 = fmt2.Replace("M", "12");
                }
                else
                {
                    fmt2 = fmt2.Replace("MM", "12");
                }
            }
            else
            {
                //we are using long month names - get the short format
                //and display the format as such
                fmt = fmt.Replace("MMM", "MM");
                fmt2 = fmt2.Replace("MMM", "12");
            }

            if (fmt.IndexOf("dd") < 0)
            {
                fmt = fmt.Replace("d", "dd");
                fmt2 = fmt2.Replace("d", "31");
            }
            else
            {
                fmt2 = fmt2.Replace("dd", "31");
            }
            // Years are cut to two digits, and every reader of the date box adds 2000 back.
            fmt = fmt.Replace("yyyy", "yy");
            if (fmt2.Contains("yyyy"))
            {
                fmt2 = fmt2.Replace("yyyy", "99");     
            }
            else if (fmt2.Contains("yy"))
            {
                fmt2 = fmt2.Replace("yy", "99");
            }

            

            if (fmt.IndexOf("HH") < 0)
            {
                fmt = fmt.Replace("H", "HH");
                fmt2 = fmt2.Replace("H", "23");
            }
            else
            {
                fmt2 = fmt2.Replace("HH", "23");
            }

            // Twelve-hour h or hh becomes HH in the pattern, so the hour field of the time box
            // holds a 24-hour value that StoreDateTimeInformation can read directly.
            if (fmt.IndexOf("hh") < 0)
            {
                fmt = fmt.Replace("h", "HH");
                fmt2 = fmt2.Replace("h", "23");
            }
            else
            {
                fmt = fmt.Replace("hh", "HH");
                fmt2 = fmt2.Replace("hh", "12");
            }

            if (fmt.IndexOf("mm") < 0)
            {
                fmt = fmt.Replace("m", "mm");
                fmt2 = fmt2.Replace("m", "59");
            }
            else
            {
                fmt2 = fmt2.Replace("mm", "59");
            }

            if (fmt.IndexOf("ss") < 0)
            {
                fmt = fmt.Replace("s", "ss");
                fmt2 = fmt2.Replace("s", "59");
            }
            else
            {
                fmt2 = fmt2.Replace("ss", "59");
            }

            // The date part is the first eight characters and the time part is everything after
            // the separating space at index 9. This relies on the normalized date being exactly
            // eight characters, which two-digit fields with single-character separators give.
            _customDateFormat = fmt.Substring(0, 8);
            _customTimeFormat = "HH:mm:ss tt";
            if (fmt.Length >= 9)
            {

                _customTimeFormat = fmt.Substring(9, fmt.Length - 9);
            }

            _customDateFormatIncDec = fmt2.Substring(0, 8);
            // The time template is fixed at eight characters, so any trailing AM/PM designator in
            // fmt2 is left out of it.
            _customTimeFormatIncDec = fmt2.Substring(9, 8);

            // SetDateIndexArr reads _customDateFormat, so it has to come after that field is set.
            SetDateIndexArr();
        }

        /// <summary>
        /// Any key in the time box marks the date/time as changed, stops automatic refresh and
        /// unchecks sync, so the typed time is what gets saved.
        /// </summary>
        private void BeginTimeBoxKeyPress(object sender, KeyPressEventArgs e)
        {
            _dateTimeSettingsChanged = true;
            _updateDateTimeBoxes = false;
            _dateTimeSyncCheck.Checked = false;
        }

        /// <summary>
        /// The arrow steps of the time box have the same effect as typing.
        /// </summary>
        private void TimeBoxIncDecced(int field, int val, double fval)
        {
            _dateTimeSettingsChanged = true;
            _updateDateTimeBoxes = false;
            _dateTimeSyncCheck.Checked = false;
        }

        /// <summary>
        /// Opens the calendar popup limited to the interval bounds and initialized from the current
        /// boxes. The year is the two-digit field plus 2000, and _dateIndexArr locates the year,
        /// month and day fields. For any sender other than the button or date box, the initial
        /// dates stay at DateTime's default.
        /// </summary>
        private void CalendarButtonClicked(object sender)
        {
            DateTime oldestDate = new DateTime(_oldestIntervalTime.Year, _oldestIntervalTime.Month,
                _oldestIntervalTime.Day);
            DateTime newestDate = new DateTime(_newestIntervalTime.Year, _newestIntervalTime.Month,
                _newestIntervalTime.Day, 23, 59, 59);
            DateTime dt = new DateTime();
            DateTime oldest = new DateTime();
            if (sender == _beginCalBtn || sender == _dateBox)
            {
                _beginCalBtn.Focus();
                int year = _dateBox.FieldValues[_dateIndexArr[0]] + 2000;
                int month = _dateBox.FieldValues[_dateIndexArr[1]];
                int day = _dateBox.FieldValues[_dateIndexArr[2]];
                dt = new DateTime(year, month, day, _timeBox.FieldValues[0],
                    _timeBox.FieldValues[1], _timeBox.FieldValues[2]);
                oldest = OldestDateTime;
            }

            // If creating or showing the popup throws, it is created again with OldestDateTime as
            // the initial date.
            try
            {
                _calendar = new CALDAVIOCalendarPopup(oldestDate, newestDate, dt);
                _calendar.DateClicked += CalendarDateClicked;
                CreatePopup(_calendar, STR("CalendarPopup..."), false);
            }
            catch
            {
                //try with the oldest date
                _calendar = new CALDAVIOCalendarPopup(oldestDate, newestDate, oldest);
                _calendar.DateClicked += CalendarDateClicked;
                CreatePopup(_calendar, STR("CalendarPopup..."), false);
            }
        }

        /// <summary>
        /// Gives a left press on the read-only date box the pressed look of the calendar button;
        /// the matching MouseUp toggles it back.
        /// </summary>
        private void DateBoxMouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                if (sender == _dateBox)
                {
                    _beginCalBtn.ToggleState();
                }
            }
        }

        /// <summary>
        /// A release inside the date box opens the calendar, while a release outside only restores
        /// the button state.
        /// </summary>
        private void DateBoxMouseUp(object sender, MouseEventArgs e)
        {
            if (sender == _dateBox)
            {
                if (_dateBox.ClientRectangle.Contains(new Point(e.X, e.Y)))
                {
                    CalendarButtonClicked(sender);
                }
                _beginCalBtn.ToggleState();
            }
        }

        /// <summary>
        /// Converts the character offsets 0, 3 and 6 of yy, MM and dd into field positions 0, 1 and
        /// 2. With MM/dd/yy, yy at offset 6 becomes 2, MM at 0 becomes 0 and dd at 3 becomes 1,
        /// which gives {2, 0, 1}.
        /// </summary>
        private void SetDateIndexArr()
        {
            int yi = _customDateFormat.IndexOf("yy");
            int mi = _customDateFormat.IndexOf("MM");
            int di = _customDateFormat.IndexOf("dd");

            switch (yi)
            {
                case 0:
                    yi = 0;
                    break;
                case 3:
                    yi = 1;
                    break;
                case 6:
                    yi = 2;
                    break;
            }
            switch (mi)
            {
                case 0:
                    mi = 0;
                    break;
                case 3:
                    mi = 1;
                    break;
                case 6:
                    mi = 2;
                    break;
            }
            switch (di)
            {
                case 0:
                    di = 0;
                    break;
                case 3:
                    di = 1;
                    break;
                case 6:
                    di = 2;
                    break;
            }

            _dateIndexArr = new int[] { 0, 1, 2 };

            // The computed positions are used only if they are distinct and add up to 3; otherwise
            // the default year-month-day order {0, 1, 2} stays.
            if (yi != mi && yi != di && mi != di && yi + mi + di == 3)
            {
                _dateIndexArr[0] = yi;
                _dateIndexArr[1] = mi;
                _dateIndexArr[2] = di;
            }
        }

        /// <summary>
        /// Writes the picked date into the date box in the culture's field order. The outer loop
        /// walks positions 0 to 2, the inner loop finds the part assigned to each position, and a
        /// slash follows the first two. For {2, 0, 1}, month 3, day 7 and a year 15 past 2000 give
        /// 3/7/15; values are not zero-padded.
        /// </summary>
        private void CalendarDateClicked(object sender, int year, int month, int day)
        {
            string dateString = "";
            for (int i = 0; i < 3; i++)
            {
                for (int ii = 0; ii < 3; ii++)
                {
                    if (_dateIndexArr[ii] == i && ii == 0)
                    {
                        dateString += (year - 2000).ToString();
                        if (i < 2)
                        {
                            dateString += "/";
                        }
                    }

                    if (_dateIndexArr[ii] == i && ii == 1)
                    {
                        dateString += month.ToString();
                        if (i < 2)
                        {
                            dateString += "/";
                        }
                    }

                    if (_dateIndexArr[ii] == i && ii == 2)
                    {
                        dateString += day.ToString();
                        if (i < 2)
                        {
                            dateString += "/";
                        }
                    }
                }
            }
            // A calendar pick counts as a manual edit: it stops automatic refresh, unchecks sync
            // and marks the date/time for saving.
            _updateDateTimeBoxes = false;
            _dateTimeSyncCheck.Checked = false;
            _dateBox.InputString = dateString;
            _dateTimeSettingsChanged = true;
        }

        /// <summary>
        /// Return a string format of the float command input as a float value
        /// </summary>
        /// <param name="size">integer value</param>
        /// <returns>string of mathematical float val to use at next step</returns>
        public string FormatFeet(int size)
        {
            // Decodes a fixed-point value with the whole part in bits 8 to 15 and 256ths in bits 0
            // to 7; bits above 15 are dropped. 0x0A80 is 10 + 128/256 = 10.5, shown as 10.5, and
            // the result is rounded to one decimal.
            float value = ((size & 0xFF00) >> 8);
            value += (size & 0xFF) / 256.0f;
            return value.ToString("0.0");
        }

        /// <summary>
        /// Make an integer with 8 bits integer the rest
        /// decimal from float value
        /// </summary>
        /// <param name="val">Float value to process</param>
        /// <returns>byte message formatted int</returns>
        private int FormatForMsg(double val)
        {
            //format for msg
            int eighth1 = (int)val;
            // Inverse of FormatFeet: the fraction is scaled to 256ths and rounded by adding 0.5
            // before truncation. 10.5 gives 10 and 128, so (10 << 8) + 128 = 2688, which is
            // 0x0A80. 12.3 gives 12 and 77, which FormatFeet shows again as 12.3.
            int eighth2 = (int)((val - eighth1) * 256 + .5);
            eighth1 <<= 8;
            eighth1 += eighth2;
            return eighth1;
        }

        /// <summary>
        /// After size incremented, if size is greater than spacing, bump spacing up
        /// to the next value that is valid
        /// </summary>
        private void SizeBoxIncremented(int field, int val, double fval)
        {
            // When size passes spacing, spacing is set to the size passed through FormatForMsg and
            // FormatFeet, which is the same one-decimal text the sensor encoding would produce.
            if (_loopSizeBox.FieldFloatValues[0] > _loopSpacingBox.FieldFloatValues[0])
            {
                int eight = FormatForMsg(_loopSizeBox.FieldFloatValues[0]);
                _loopSpacingBox.InputString = FormatFeet(eight);
            }
        }

        /// <summary>
        /// After spacing decremented, if spacing is less than size, set spacing
        /// to the size value.
        /// </summary>
        private void SpacingBoxDecremented(int field, int val, double fval)
        {
            // When spacing drops below size, it is set back to the size, using the same
            // FormatForMsg and FormatFeet round trip.
            if (_loopSpacingBox.FieldFloatValues[0] < _loopSizeBox.FieldFloatValues[0])
            {
                int eight = FormatForMsg(_loopSizeBox.FieldFloatValues[0]);
                _loopSpacingBox.InputString = FormatFeet(eight);
            }
        }

        private void UnitsComboSelectedIndexChanged(object sender, EventArgs e)
        {
            // Reselecting the index already handled does nothing.
            if (_unitsCombo.SelectedIndex == _unitsComboSelectedIndex)
            {
                return;
            }

            // Values are converted only when crossing between Standard (0) and Metric or UK (1,
            // 2); a switch between Metric and UK keeps the numbers, because both use meters. For
            // example, 10.0 ft becomes 3.048, shown as 3.0 m, and 3.0 m converted back is 9.84,
            // shown as 9.8 ft.
            switch (_unitsCombo.SelectedIndex)
            {
                case 0: //standard label definition that we are now switching FROM metric
                    if (_unitsComboSelectedIndex != 0)
                    {
                        DisplayLoopsStandard(_loopSizeBox.FieldFloatValues[0], _loopSpacingBox.FieldFloatValues[0]);
                        DisplayMaxVehicleLengthStandard(_maxVehicleLengthBox.FieldFloatValues[0]);
                    }
                    break;
                case 1: //metric label definition is now what we are switching TO
                    if (_unitsComboSelectedIndex == 0)
                    {
                        DisplayLoopsMetric(_loopSizeBox.FieldFloatValues[0], _loopSpacingBox.FieldFloatValues[0]);
                        DisplayMaxVehicleLengthMetric(_maxVehicleLengthBox.FieldFloatValues[0]);
                    }
                    break;
                case 2: //UK also uses the metric label definition
                    if (_unitsComboSelectedIndex == 0)
                    {
                        DisplayLoopsMetric(_loopSizeBox.FieldFloatValues[0], _loopSpacingBox.FieldFloatValues[0]);
                        DisplayMaxVehicleLengthMetric(_maxVehicleLengthBox.FieldFloatValues[0]);
                    }
                    break;
            }
            _unitsComboSelectedIndex = _unitsCombo.SelectedIndex;
        }

        private void DisplayLoopsStandard(double size, double spacing)
        {
            // Converts meters to feet at 3.28084 ft per meter. It resets both boxes to the feet
            // templates with limits 1 to 20 and 1 to 50, and stores the new text in _loopSize and
            // _loopSeparation.
            size *= 3.28084;
            spacing *= 3.28084;

            _loopSizeBox.FormatString = "20 " + STR("feet") + " ";
            _loopSizeBox.FieldMaxValues[0] = 20.0;
            _loopSizeBox.FieldMinValues[0] = 1.0;
            _loopSizeBox.InputString = "00.0";
            _loopSizeBox.InputString = _loopSize = size.ToString("0.0");

            _loopSpacingBox.FormatString = "50 " + STR("feet") + " ";
            _loopSpacingBox.FieldMaxValues[0] = 50.0;
            _loopSpacingBox.FieldMinValues[0] = 1.0;
            _loopSpacingBox.InputString = "000.0";
            _loopSpacingBox.InputString = _loopSeparation = spacing.ToString("0.0");
        }

        private void DisplayLoopsMetric(double size, double spacing)
        {
            // Converts feet to meters at 0.3048 m per foot. It resets both boxes to the meter
            // templates with limits 0.3 to 6 and 0.3 to 15, and stores the new text for change
            // detection.
            size *= 0.3048;
            spacing *= 0.3048;

            _loopSizeBox.FormatString = "6 " + STR("meters");
            _loopSizeBox.FieldMaxValues[0] = 6.0;
            _loopSizeBox.FieldMinValues[0] = .3;
            _loopSizeBox.InputString = "0.0";
            _loopSizeBox.InputString = _loopSize = size.ToString("0.0");

            _loopSpacingBox.FormatString = "15 " + STR("meters");
            _loopSpacingBox.FieldMaxValues[0] = 15.0;
            _loopSpacingBox.FieldMinValues[0] = .3;
            _loopSpacingBox.InputString = "0.0";
            _loopSpacingBox.InputString = _loopSeparation = spacing.ToString("0.0");
        }

        private void DisplayMaxVehicleLengthStandard(double length)
        {
            // Converts the length to feet and switches the box to the 6 to 255 foot range, keeping
            // _maxVehicleLength in step with the displayed text.
            length *= 3.28084;

            _maxVehicleLengthBox.FormatString = " 255 " + STR("feet") + " ";
            _maxVehicleLengthBox.FieldMaxValues[0] = 255;
            _maxVehicleLengthBox.FieldMinValues[0] = 6;
            _maxVehicleLengthBox.InputString = "000.0";
            _maxVehicleLengthBox.InputString = _maxVehicleLength = length.ToString("0.0");
        }

        private void DisplayMaxVehicleLengthMetric(double length)
        {
            // Converts the length to meters and switches the box to the 1.8 to 77.7 meter range,
            // keeping _maxVehicleLength in step with the displayed text.
            length *= 0.3048;
            _maxVehicleLengthBox.FormatString = " 77 " + STR("meters") + " ";
            _maxVehicleLengthBox.FieldMaxValues[0] = 77.7;
            _maxVehicleLengthBox.FieldMinValues[0] = 1.8;
            _maxVehicleLengthBox.InputString = "00.0";
            _maxVehicleLengthBox.InputString = _maxVehicleLength = length.ToString("0.0");
        }

        //Old way dealt with    1,2,4,K,5,6,7,8,9,E5
        //New way encodes        1,2,3,4,E4,X,5,6,7,8
        private int RdrChannelToRdrChannelComboIndex(RadarChannelMsg.rdrChannel channel)
        {
            // Any channel value without a case falls back to index 0, the first channel.
            int index = 0;
            switch (channel)
            {
                case RadarChannelMsg.rdrChannel.Channel1 : index = 0; break;
                case RadarChannelMsg.rdrChannel.Channel2: index = 1; break;
                case RadarChannelMsg.rdrChannel.Channel3: index = 2; break;
                case RadarChannelMsg.rdrChannel.Channel4: index = 3; break;
                case RadarChannelMsg.rdrChannel.Channel5: index = 4; break;
                case RadarChannelMsg.rdrChannel.Channel6: index = 5; break;
                case RadarChannelMsg.rdrChannel.Channel7: index = 6; break;
                case RadarChannelMsg.rdrChannel.Channel8: index = 7; break;
                case RadarChannelMsg.rdrChannel.Extended5: index = 8; break;
                case RadarChannelMsg.rdrChannel.MX: index = 9; break;
                default: break;
            }
            return index;
        }

        private RadarChannelMsg.rdrChannel RdrChannelComboIndexToRdrChannel(int index)
        {
            // Inverse of the mapping above; an index without a case, such as -1 from an empty
            // selection, yields Channel1.
            RadarChannelMsg.rdrChannel channel = RadarChannelMsg.rdrChannel.Channel1;
            switch (index)
            {
                case 0: channel = RadarChannelMsg.rdrChannel.Channel1; break;
                case 1: channel = RadarChannelMsg.rdrChannel.Channel2; break;
                case 2: channel = RadarChannelMsg.rdrChannel.Channel3; break;
                case 3: channel = RadarChannelMsg.rdrChannel.Channel4; break;
                case 4: channel = RadarChannelMsg.rdrChannel.Channel5; break;
                case 5: channel = RadarChannelMsg.rdrChannel.Channel6; break;
                case 6: channel = RadarChannelMsg.rdrChannel.Channel7; break;
                case 7: channel = RadarChannelMsg.rdrChannel.Channel8; break;
                case 8: channel = RadarChannelMsg.rdrChannel.Extended5; break;
                case 9: channel = RadarChannelMsg.rdrChannel.MX; break;
                default: break;
            }
            return channel;
        }


        /// <summary>
        /// RTMS check clicked - taking care of internals
        /// </summary>
        private void RtmsCheckClick(object sender, EventArgs e)
        {
            // Keeps the RTMS ID box editable only while the RTMS protocol is checked.
            _rtmsIDBox.Enabled = _rtmsCheck.Checked;
        }

        /// <summary>
        /// Date/Time Sync Check
        /// </summary>
        private void SyncCheckClick(object sender, EventArgs e)
        {
            //don't just call it in right away if there is no
            //need
            _dateTimeSettingsChanged = true;

            //if this is checked, we want to synchronize. otherwise, leave
            //"as is"
            _updateDateTimeBoxes = true;

            // Checked shows this computer's clock and unchecked returns to the sensor's.
            // _updateDateTimeBoxes is set in both cases, so automatic refresh resumes after a
            // manual edit, and the flag marks the date/time for saving.
            _displaySensorTime = !_dateTimeSyncCheck.Checked;

            // These three controls are toggled rather than set from Checked. They stay in step
            // with the check box only while each state change raises this handler exactly once,
            // starting from an enabled state.
            _beginCalBtn.Enabled = !_beginCalBtn.Enabled;
            _dateBox.Enabled = !_dateBox.Enabled;
            _timeBox.Enabled = !_timeBox.Enabled;
            UpdateDateTimeInformation();
        }

        /// <summary>
        /// Kilometers/miles
        /// </summary>
        private void UKDisplayCheckClick(object sender, EventArgs e)
        {
        }

        private void LabelMouseDown(System.Windows.Forms.MouseEventArgs e, int uID)
        {
            // Both label handlers pass the mouse event and the label's ID straight to _labels.
            _labels.LabelMouseDown(e, uID);
        }

        private void LabelMouseUp(System.Windows.Forms.MouseEventArgs e, int uID)
        {
            _labels.LabelMouseUp(e, uID);
        }

        /// <summary>
        /// Call back for OK and Cancel buttons
        /// </summary>
        private void OKCancelClick(object sender, EventArgs e)
        {
            // OK validates the sensor ID and closes only if SaveCurrentSettings returns true, so a
            // failed or declined save leaves the dialog open with the edits intact. Cancel closes
            // without sending anything.
            if (sender == _okBtn)
            {
                //id must be 1 or greater
                if (_idBox.FieldValues[1] == 0)
                {
                    // This check covers only field 1 of the ID box, the sensor ID; a subnet of 0
                    // is accepted.
                    MessageDlg ok = new MessageDlg(STR("The ID must be greater than 0"), MessageDlg.MessageDlgType.Ok, true, ActualBounds);
                    ok.Text = STR("Invalid!");
                    ok.Icon = this.Icon;
                    ok.ShowDialog();
                    // Invalidate and Update repaint the area the dialog covered right away; the
                    // save paths use the same step after their dialogs.
                    Invalidate(ok.Bounds);
                    Update();

                    return;
                }

                if (SaveCurrentSettings())
                {
                    this.Close();
                }
            }
            else if (sender == _cancelBtn)
            {
                this.Close();
            }
        }

        private void GeneralTabPaint(object sender, PaintEventArgs e)
        {
            // The paint handlers draw each page's labels and group boxes directly with OnDraw,
            // because those objects are not child controls of the pages.
            _serNumLbl.OnDraw(e.Graphics, false);
            _subnetLbl.OnDraw(e.Graphics, false);
            _descLbl.OnDraw(e.Graphics, false);
            _locationLbl.OnDraw(e.Graphics, false);
            _orientationLbl.OnDraw(e.Graphics, false);
            _unitsLbl.OnDraw(e.Graphics, false);
            _dateTimeBox.OnDraw(e.Graphics, false);
        }

        private void PortsTabPaint(object sender, PaintEventArgs e)
        {
            _rs232BaudLbl.OnDraw(e.Graphics, false);
            _rs485BaudLbl.OnDraw(e.Graphics, false);
            _rs232DelayLbl.OnDraw(e.Graphics, false);
            _rs485DelayLbl.OnDraw(e.Graphics, false);

            _rs485Box.OnDraw(e.Graphics, false);
            _rs232Box.OnDraw(e.Graphics, false);
        }

        private void AdvancedTabPaint(object sender, PaintEventArgs e)
        {
            _outputTypeLbl.OnDraw(e.Graphics, false);
            _rfChannelLbl.OnDraw(e.Graphics, false);
            _sizeLbl.OnDraw(e.Graphics, false);
            _spacingLbl.OnDraw(e.Graphics, false);

            _legacyProtocolsBox.OnDraw(e.Graphics, false);
            _loopEmulationBox.OnDraw(e.Graphics, false);
        }

        private void DataTabPaint(object sender, PaintEventArgs e)
        {
            _maxVehicleLengthBoxLbl.OnDraw(e.Graphics, false);
        }

        /// <summary>
        /// Save all current settings.  If app is communicating over 485 and you change a baud, it requires a retstart of the app.
        /// </summary>
        /// <returns></returns>
        private bool SaveCurrentSettings()
        {
            // Validates the response delays, then handles each setting group in a fixed order:
            // general, date/time, RF channel, IDs, output mode, protocols, loop emulation, UART
            // and max vehicle length. A group is sent only when its values differ from the cached
            // responses. A failing group other than date/time offers Yes to retry, and any other
            // answer returns false at once, skipping the remaining groups and the flash save while
            // earlier accepted groups stay applied.
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

            bool updated = false;
            int reOpenPort = -1;
            SerialComm.Baud reBaud = SerialComm.Baud.Baud9600;
            // Both delays must be at least 10. The Ports tab is selected and the first offending
            // box is focused before returning false, so nothing at all is sent.
            if (int.Parse(_rs232DelayBox.InputString) < 10 || int.Parse(_rs485DelayBox.InputString) < 10)
            {   
                //let the user know the min spec
                MessageDlg dlg = new MessageDlg(STR("Minimum response delay is 10"), MessageDlg.MessageDlgType.Ok, true, ActualBounds);
                dlg.Text = STR("Minimum...");
                dlg.Icon = this.Icon;
                dlg.ShowDialog();
                Invalidate(dlg.Bounds);
                Update();
                //select the tab
                _settingsTabCtrl.SelectedIndex = 1;
                //select the tab and cursor
                if (int.Parse(_rs232DelayBox.InputString) < 10)
                {
                    _rs232DelayBox.Focus();
                }
                else if (int.Parse(_rs485DelayBox.InputString) < 10)
                {
                    _rs485DelayBox.Focus();
                }

                return false;
            }

            //General parameters - serial num, description, location
            if (_msgGeneral != null &&
                _msgGeneral.SerialNumber != null &&
                _msgGeneral.Description != null &&
                _msgGeneral.Location != null)
            {
                // Sensor strings are compared with NUL characters removed, so padding in the
                // cached response does not count as a change. Orientation is compared by index
                // against _selectedIndex, and units by index against the raw sensor value.
                if (!_msgGeneral.SerialNumber.Replace("\0", "").Equals(_serNumBox.Text) ||               //update serial number
                    !_msgGeneral.Description.Replace("\0", "").Equals(_descriptionBox.Text) ||   //update description
                    !_msgGeneral.Location.Replace("\0", "").Equals(_locationBox.Text) ||     //update location
                    _selectedIndex != _orientationCombo.SelectedIndex ||  //update orientation
                    _unitsCombo.SelectedIndex != _msgGeneral.Units) //update units of measure
                {
                    bool retry = true;
                    while (retry)
                    {
                        GeneralConfigurationMsg msg = new GeneralConfigurationMsg(HDMsg.AccessType.Set);
                        // The Set request starts as a byte copy of the cached Get payload, and the
                        // editable fields are then written over it.
                        msg.RequestPacket.Payload.Data = new byte[_msgGeneral.ResponsePacket.Payload.Data.Length];
                        _msgGeneral.ResponsePacket.Payload.Data.CopyTo(msg.RequestPacket.Payload.Data, 0);
                        msg.SerialNumber = _serNumBox.Text;
                        msg.Units = (byte)_unitsCombo.SelectedIndex;
                        msg.Description = _descriptionBox.Text;
                        msg.Location = _locationBox.Text;

                        if (_orientationCombo.SelectedIndex == 0)
                        {
                            msg.Orientation = "NN";
                        }
                        else if (_orientationCombo.SelectedIndex == 1)
                        {
                            msg.Orientation = "SS";
                        }
                        else if (_orientationCombo.SelectedIndex == 2)
                        {
                            msg.Orientation = "EE";
                        }
                        else if (_orientationCombo.SelectedIndex == 3)
                        {
                            msg.Orientation = "WW";
                        }

                        msg.Communicate();
                        System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                        // A missing or invalid response, or any nonzero result code, counts as a
                        // failure and brings up the Yes/No retry dialog.
                        if (!msg.ValidResponse || msg.MessageResult != 0)
                        {
                            MessageDlg dlg = new MessageDlg(STR("Save failed!"),
                                MessageDlg.MessageDlgType.YesNo, true, ActualBounds);
                            dlg.Text = STR("Failed!");
                            dlg.Icon = this.Icon;
                            DialogResult result = dlg.ShowDialog();
                            Invalidate(dlg.Bounds);
                            Update();

                            if (result != System.Windows.Forms.DialogResult.Yes)
                            {
                                retry = false;
                                return retry;
                            }
                        }
                        else
                        {
                            updated = true;
                            retry = false;
                        }
                    }
                }
            }

            //Date Time?
            if (_dateTimeSettingsChanged)
            {
                // Date/time is handled only when it was edited or synchronized. Success stops the
                // refresh timer, while failure neither stops the save nor returns false, and this
                // group never sets updated.
                if (StoreDateTimeInformation())
                {
                    _timer.Enabled = false;
                }
            }


            //RF Channel?
            if (_msgRF != null && _msgRF.Channel != RdrChannelComboIndexToRdrChannel(_rfChannelCombo.SelectedIndex))
            {
                bool retry = true;
                while (retry)
                {
                    RadarChannelMsg msg = new RadarChannelMsg(HDMsg.AccessType.Set);
                    msg.RequestPacket.Payload.Data = new byte[_msgRF.ResponsePacket.Payload.Data.Length];
                    _msgRF.ResponsePacket.Payload.Data.CopyTo(msg.RequestPacket.Payload.Data, 0);
                    msg.Channel = RdrChannelComboIndexToRdrChannel(_rfChannelCombo.SelectedIndex);

                    msg.Communicate();
                    // A result code of 9999 gets exactly one immediate resend before the result is
                    // judged; the max vehicle length save does the same.
                    if (msg.MessageResult == 9999)
                    {
                        msg.Communicate();
                    }
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                    if (!msg.ValidResponse || msg.MessageResult != 0)
                    {
                        MessageDlg dlg = new MessageDlg(STR("Save failed!"),
                            MessageDlg.MessageDlgType.YesNo, true, ActualBounds);
                        dlg.Text = STR("Failed!");
                        dlg.Icon = this.Icon;
                        DialogResult diagresult = dlg.ShowDialog();
                        Invalidate(dlg.Bounds);
                        Update();

                        if (diagresult != System.Windows.Forms.DialogResult.Yes)
                        {
                            retry = false;
                            return false;
                        }
                    }
                    else
                    {
                        updated = true;
                        retry = false;
                    }
                }
            }

            //Subnet/SensorID and RTMS ID
            if (_msgIDConfig != null)
            {
                // The RTMS ID travels in the same message as the subnet and sensor ID, so changing
                // any one of the three sends all three.
                if (_msgIDConfig.SubnetID != int.Parse(_idBox.FieldStrings[0]) || //update subnet ID
                    _msgIDConfig.SensorID != int.Parse(_idBox.FieldStrings[1]) ||  //update sensor ID
                    _msgIDConfig.RTMSID != int.Parse(_rtmsIDBox.FieldStrings[0]))  //update the RTMS ID
                {
                    bool retry = true;
                    while (retry)
                    {
                        IDConfigurationMsg msg = new IDConfigurationMsg(HDMsg.AccessType.Set);
                        msg.RequestPacket.Payload.Data = new byte[_msgIDConfig.ResponsePacket.Payload.Data.Length];
                        _msgIDConfig.ResponsePacket.Payload.Data.CopyTo(msg.RequestPacket.Payload.Data, 0);
                        msg.SubnetID = (int.Parse(_idBox.FieldStrings[0]));
                        msg.SensorID = (int.Parse(_idBox.FieldStrings[1]));
                        msg.RTMSID = (int.Parse(_rtmsIDBox.FieldStrings[0]));

                        msg.Communicate();
                        System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                        if (msg.ValidResponse == false || msg.MessageResult != 0)
                        {
                            MessageDlg dlg = new MessageDlg(STR("Save failed!"),
                                MessageDlg.MessageDlgType.YesNo, true, ActualBounds);
                            dlg.Text = STR("Failed!");
                            dlg.Icon = this.Icon;
                            DialogResult result = dlg.ShowDialog();
                            Invalidate(dlg.Bounds);
                            Update();

                            if (result != System.Windows.Forms.DialogResult.Yes)
                            {
                                retry = false;
                                return retry;
                            }
                        }
                        else
                        {
                            // ChangeCommID and ChangeCommSubnet are assigned only after the sensor
                            // has accepted the new IDs.
                            msg.ChangeCommID = (int.Parse(_idBox.FieldStrings[1]));
                            msg.ChangeCommSubnet = (int.Parse(_idBox.FieldStrings[0]));

                            updated = true;
                            retry = false;
                        }
                    }
                }
            }

            //Data Output Mode?
            int selected = 0x00;
            // Diagnostic maps to mode 8 and Replay to mode 2; any other index, including -1 for no
            // selection, maps to mode 0.
            if (_sensorOutputCombo.SelectedIndex == 1)
            {
                selected = 8;
            }
            if (_sensorOutputCombo.SelectedIndex == 2)
            {
                selected = 2;
            }
            if (_msgDAQConfig != null && _msgDAQConfig.ConfigMode != selected)  //update data output
            {
                bool retry = true;
                while (retry)
                {
                    DAQConfigMsg msg = new DAQConfigMsg(HDMsg.AccessType.Set);
                    msg.RequestPacket.Payload.Data = new byte[_msgDAQConfig.ResponsePacket.Payload.Data.Length];
                    _msgDAQConfig.ResponsePacket.Payload.Data.CopyTo(msg.RequestPacket.Payload.Data, 0); //copy all original data

                    //modify the data to what the user is actually after
                    msg.ConfigMode = (sbyte)0;

                    // The mode is rebuilt here with the same mapping used for the comparison
                    // above, so the value sent matches the value compared.
                    if (_sensorOutputCombo.SelectedIndex == 1)
                    {
                        msg.ConfigMode = (sbyte)8;
                    }
                    else if (_sensorOutputCombo.SelectedIndex == 2)
                    {
                        msg.ConfigMode = (sbyte)2;
                    }

                    msg.Communicate();
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                    if (!msg.ValidResponse || msg.MessageResult != 0)
                    {
                        MessageDlg dlg = new MessageDlg(STR("Save failed!"),
                            MessageDlg.MessageDlgType.YesNo, true, ActualBounds);
                        dlg.Text = STR("Failed!");
                        dlg.Icon = this.Icon;
                        DialogResult result = dlg.ShowDialog();
                        Invalidate(dlg.Bounds);
                        Update();

                        if (result != System.Windows.Forms.DialogResult.Yes)
                        {
                            retry = false;
                            return retry;
                        }
                    }
                    else
                    {
                        updated = true;
                        retry = false;
                    }
                }
            }

            //Legacy protocols
            if (_msgProtocol != null)
            {
                // Both protocol flags travel together, so a change to either one sends both.
                if (_msgProtocol.RTMSProtocolEnabled != _rtmsCheck.Checked ||
                    _msgProtocol.SS105ProtocolEnabled != _ss105Check.Checked)
                {
                    bool retry = true;
                    while (retry)
                    {
                        CommunicationProtocolMsg msg = new CommunicationProtocolMsg(HDMsg.AccessType.Set);
                        msg.RequestPacket.Payload.Data = new byte[_msgProtocol.ResponsePacket.Payload.Data.Length];
                        _msgProtocol.ResponsePacket.Payload.Data.CopyTo(msg.RequestPacket.Payload.Data, 0);

                        msg.RTMSProtocolEnabled = _rtmsCheck.Checked;
                        msg.SS105ProtocolEnabled = _ss105Check.Checked;

                        msg.Communicate();
                        System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                        if (!msg.ValidResponse || msg.MessageResult != 0)
                        {
                            MessageDlg dlg = new MessageDlg(STR("Save failed!"),
                                MessageDlg.MessageDlgType.YesNo, true, ActualBounds);
                            dlg.Text = STR("Failed!");
                            dlg.Icon = this.Icon;
                            DialogResult result = dlg.ShowDialog();
                            Invalidate(dlg.Bounds);
                            Update();

                            if (result != System.Windows.Forms.DialogResult.Yes)
                            {
                                retry = false;
                                return retry;
                            }
                        }
                        else
                        {
                            updated = true;
                            retry = false;
                        }
                    }
                }
            }

            if (_msgLoopConfiguration != null)
            {
                // The box text is split on whitespace, and a leading space leaves an empty first
                // element, so the number is then taken from element 1. One leading zero is
                // stripped so the text matches FormatFeet output: " 05.0 feet " becomes 05.0, then
                // 5.0, which equals a stored 5.0, so nothing is sent.
                string[] input = _loopSizeBox.InputString.Split();
                string[] input2 = _loopSpacingBox.InputString.Split();

                //before converting these values into FormatForMsg, check to see if we have to
                string size = input[0];
                if (string.IsNullOrEmpty(size)) { size = input[1]; }
                string spacing = input2[0];
                if (string.IsNullOrEmpty(spacing)) { spacing = input2[1]; }
                if (size.StartsWith("0")) { size = size.Remove(0, 1); }
                if (spacing.StartsWith("0")) { spacing = spacing.Remove(0, 1); }
                bool retry = (size != _loopSize || spacing != _loopSeparation);

                while (retry)
                {
                    // Unlike the other groups, this reuses the cached message object itself: its
                    // response payload becomes the request, access is switched to Set, and both
                    // sizes are encoded from the box values with FormatForMsg.
                    _msgLoopConfiguration.RequestPacket.Payload = _msgLoopConfiguration.ResponsePacket.Payload;
                    _msgLoopConfiguration.RequestPacket.Payload.Access = HDMsg.AccessType.Set;

                    _msgLoopConfiguration.LoopSize = FormatForMsg(_loopSizeBox.FieldFloatValues[0]);
                    _msgLoopConfiguration.LoopSeparation = FormatForMsg(_loopSpacingBox.FieldFloatValues[0]);
                    _msgLoopConfiguration.Communicate();
                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                    if (!_msgLoopConfiguration.ValidResponse || _msgLoopConfiguration.MessageResult != 0)
                    {
                        Rectangle mDlg = new Rectangle(
                            ActualLocation.X, ActualLocation.Y, Width, Height);

                        // The dialog shows the message's LastErrorString, replaced by a
                        // result-code text when the sensor returned a positive code.
                        string msg = _msgLoopConfiguration.LastErrorString;                        
                        if (_msgLoopConfiguration.MessageResult > 0)
                        {
                            msg = STR("Failed to save!") +
                                "(MessageResult = " + _msgLoopConfiguration.MessageResult + ")";
                        }
                        MessageDlg dlg = new MessageDlg(
                            msg,
                            MessageDlg.MessageDlgType.YesNo, true, mDlg);
                        dlg.Text = STR("Error!");
                        dlg.Icon = this.Icon;
                        DialogResult result = dlg.ShowDialog();

                        if (result != System.Windows.Forms.DialogResult.Yes)
                        {
                            retry = false;
                            return retry;
                        }
                    }
                    else
                    {
                        updated = true;
                        retry = false;
                    }
                }
            }

            if (_msgUART != null) 
            {
                // Combo indices are turned back into baud codes as 7 minus the index, and the
                // check boxes into 1 or 0, before comparing. Any single difference sends the whole
                // UART block.
                if (_msgUART.UART0BaudRate != (7 - _rs485BaudCombo.SelectedIndex) || //update RS485 baud
                   _msgUART.UART1BaudRate != (7 - _rs232BaudCombo.SelectedIndex) || //update RS232 baud
                   _msgUART.UART1TurnAroundTime != int.Parse(_rs232DelayBox.InputString) ||//update RS232 delay
                   _msgUART.UART0TurnAroundTime != int.Parse(_rs485DelayBox.InputString) ||//update RS485 delay
                   _msgUART.RS232HWHandshake != BoolToInt(_handshakingCheck.Checked) || //update HW handshaking
                   _msgUART.RS485Termination != BoolToInt(_terminationCheck.Checked))  //update termination
                {
                    bool retry = true;
                    while (retry)
                    {
                        UARTConfigurationMsg msg = new UARTConfigurationMsg(HDMsg.AccessType.Set);
                        msg.RequestPacket.Payload.Data = new byte[_msgUART.ResponsePacket.Payload.Data.Length];
                        _msgUART.ResponsePacket.Payload.Data.CopyTo(msg.RequestPacket.Payload.Data, 0);

                        // The current indices are refreshed on every attempt so the port-switch
                        // decision below uses the values actually being sent.
                        _curRS485Baud = _rs485BaudCombo.SelectedIndex;
                        _curRS232Baud = _rs232BaudCombo.SelectedIndex;
                        
                        msg.UART0BaudRate = 7 - _rs485BaudCombo.SelectedIndex;
                        msg.UART1BaudRate = 7 - _rs232BaudCombo.SelectedIndex;
                        msg.UART1TurnAroundTime = int.Parse(_rs232DelayBox.InputString);
                        msg.UART0TurnAroundTime = int.Parse(_rs485DelayBox.InputString);
                        msg.RS232HWHandshake = BoolToInt(_handshakingCheck.Checked);
                        msg.RS485Termination = BoolToInt(_terminationCheck.Checked);

                        // Update the baud rate
                        switch (_curPortID)
                        {
                            // Only a baud change on the port this application is connected through
                            // needs the local serial port switched; reOpenPort then holds that
                            // combo index.
                            case "RS485" : 
                                if (_origRS485Baud != _curRS485Baud)
                                {
                                    reOpenPort = _curRS485Baud;
                                }
                                break;
                            case "RS232" :
                                if (_origRS232Baud != _curRS232Baud)
                                {
                                    reOpenPort = _curRS232Baud;                     
                                }
                                break;
                            default :
                                break;
                        }


                        if (reOpenPort != -1)
                        {
                            // The combo can only produce indices 0 to 4; those map to the five
                            // listed rates in the same order.
                            switch (reOpenPort)
                            {
                                case 0 : reBaud = SerialComm.Baud.Baud9600; break;
                                case 1 : reBaud = SerialComm.Baud.Baud19200; break;
                                case 2 : reBaud = SerialComm.Baud.Baud38400; break;
                                case 3 : reBaud = SerialComm.Baud.Baud57600; break;
                                case 4 : reBaud = SerialComm.Baud.Baud115200; break;
                                case 5 : reBaud = SerialComm.Baud.Baud230400; break;
                                case 6 : reBaud = SerialComm.Baud.Baud460800; break;
                                case 7 : reBaud = SerialComm.Baud.Baud921600; break;
                                default : break;
                            }
                        }

                        // The Set is sent at the old rate, and the local port switches only after
                        // every group has been processed.
                        msg.Communicate();
                        System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                        if (!msg.ValidResponse || msg.MessageResult != 0)
                        {
                            MessageDlg dlg = new MessageDlg(STR("Save failed!"),
                                MessageDlg.MessageDlgType.YesNo, true, ActualBounds);
                            dlg.Text = STR("Failed!");
                            dlg.Icon = this.Icon;
                            DialogResult result = dlg.ShowDialog();
                            Invalidate(dlg.Bounds);
                            Update();

                            if (result != System.Windows.Forms.DialogResult.Yes)
                            {
                                retry = false;
                                return retry;
                            }
                        }
                        else
                        {
                            updated = true;
                            retry = false;
                        }
                    }
                }
            }

            if (_vehicleLengthMsg != null)
            {
                // The max vehicle length text goes through the same split and leading-zero cleanup
                // as the loop sizes before it is compared with _maxVehicleLength.
                string[] input = _maxVehicleLengthBox.InputString.Split();
                //before converting these values into FormatForMsg, check to see if we have to
                string size = input[0];
                if (string.IsNullOrEmpty(size)) { size = input[1]; }
                if (size.StartsWith("0")) { size = size.Remove(0, 1); }
                bool retry = (size != _maxVehicleLength);

                while (retry)
                {
                    MaxVehicleLengthMsg msg = new MaxVehicleLengthMsg(HDMsg.AccessType.Set);
                    // The request payload is fixed at four bytes and filled from the cached
                    // response before the new length is encoded with FormatForMsg.
                    msg.RequestPacket.Payload.Data = new byte[4];
                    _vehicleLengthMsg.ResponsePacket.Payload.Data.CopyTo(msg.RequestPacket.Payload.Data, 0);

                    msg.MaxVehicleLength = FormatForMsg(_maxVehicleLengthBox.FieldFloatValues[0]);
                    msg.Communicate();

                    if (msg.MessageResult == 9999)
                    {
                        msg.Communicate();
                    }

                    System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                    if (!msg.ValidResponse || msg.MessageResult != 0)
                    {
                        MessageDlg dlg = new MessageDlg(STR("Save failed!"),
                            MessageDlg.MessageDlgType.YesNo, true, ActualBounds);
                        dlg.Text = STR("Failed!");
                        dlg.Icon = this.Icon;
                        DialogResult result = dlg.ShowDialog();
                        Invalidate(dlg.Bounds);
                        Update();

                        if (result != System.Windows.Forms.DialogResult.Yes)
                        {
                            retry = false;
                            return false;
                        }
                    }
                    else
                    {
                        updated = true;
                        retry = false;
                    }
                }
            }

            //feedback to user
            if (updated)
            {
                // The port is switched before the flash-save message, so that message already
                // travels at the new rate.
                if (reOpenPort > -1)
                {
                    HDDriver.AdjustSerialBaudrate(reBaud);
                }
                // A flash save is sent only when at least one group was accepted; a date/time
                // change alone does not set updated.
                StoreConfigToFlash();
            }

            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            return true;
        }

        /// <summary>
        /// Store Date and Time given inputs. Return true if succeeds (aka restart timer)
        /// </summary>
        private bool StoreDateTimeInformation()
        {
            // Reads the date and time boxes into a sensor Timestamp and sends it through the last
            // sensor time message. Returning true tells SaveCurrentSettings to stop the refresh
            // timer.
            Timestamp time = new Timestamp();

            //Get values in incdec control
            string dateVals = _dateBox.InputString.Trim();
            string timeVals = _timeBox.InputString.Trim();

            // Fields are read at fixed offsets: each date part starts at its position times 3, and
            // the time parts start at 0, 3 and 6. This assumes two-digit fields separated by
            // single characters, and the year is 2000 plus its two digits.
            int yearStart = _dateIndexArr[0] * 3;
            int monthStart = _dateIndexArr[1] * 3;
            int dayStart = _dateIndexArr[2] * 3;

            DateTime dt = new DateTime(int.Parse("20" + dateVals.Substring(yearStart, 2)),
                int.Parse(dateVals.Substring(monthStart, 2)), int.Parse(dateVals.Substring(dayStart, 2)),
                int.Parse(timeVals.Substring(0, 2)), int.Parse(timeVals.Substring(3, 2)),
                int.Parse(timeVals.Substring(6, 2)), 0);

            time.SetDateTime(dt);

            //store to sensor!
            if (_timeMsg == null)
            {
                // Falls back to the latest reading not yet taken by TimerTick. Without any sensor
                // reading there is no payload to copy, so the save returns false.
                _timeMsg = _tmpTimeMsg;
            }
            if (_timeMsg == null)
            {
                return false;
            }
            // The received payload is reused as the request, with access switched to Set, before
            // the new timestamp is written into it.
            _timeMsg.RequestPacket.Payload = _timeMsg.ResponsePacket.Payload;
            _timeMsg.RequestPacket.Payload.Access = HDMsg.AccessType.Set;

            _timeMsg.Timestamp = time;
            // Success is judged by ValidResponse alone; Yes retries the send and any other answer
            // returns false.
            do
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                _timeMsg.Communicate();
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
                if (!_timeMsg.ValidResponse)
                {
                    Rectangle mDlg =
                        new Rectangle(ActualLocation.X, ActualLocation.Y, Width, Height);
                    MessageDlg dlg = new MessageDlg(
                        _timeMsg.LastErrorString,
                        MessageDlg.MessageDlgType.YesNo, true, mDlg);
                    dlg.Text = STR("Error!");
                    dlg.Icon = this.Icon;
                    if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.Yes)
                    {
                        return false;
                    }
                }
                else
                {
                    break;
                }
            } while (true);
            return true;
        }

        private void StoreConfigToFlash()
        {
            // Sends one flash-save message for the sensor's current settings. Its outcome is not
            // examined and does not change the result of SaveCurrentSettings.
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            SaveToFlashMsg msg = new SaveToFlashMsg();
            msg.Communicate();
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
        }

        private int BoolToInt(bool state)
        {
            // Produces the 1/0 encoding of the UART termination and handshake fields, which is
            // used both for the comparison and for the value written.
            if (state)
            {
                return 1;
            }
            return 0;
        }

        private void TabControlMouseDown(object sender, MouseEventArgs e)
        {
            // Forwards presses on a tab page to the form's own mouse-down handling, as if the form
            // itself had been clicked.
            this.OnMouseDown(e);
        }
    }
}
