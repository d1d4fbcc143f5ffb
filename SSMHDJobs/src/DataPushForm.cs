/*
 * Shows and edits a device's data push settings for event, interval and presence output, one tab
 * each, and writes them back when the user confirms. The constructor builds every control and then
 * calls FetchPushInformation, which sends a read DataConfigurationMsg, keeps the reply in
 * _retrievedMsg and copies its three configurations into the check boxes, port and format combos
 * and destination ID boxes. The controls are attached to the form only on first paint. The format
 * combo handlers switch between a subnet/ID box and a single combined ID box, and they decide
 * whether the Destination and Broadcast labels are drawn. OKCancelClick compares every control
 * with _retrievedMsg and calls StorePushInformation only when something differs; that method
 * clones the read payload, overwrites the three configurations, retries if the user asks, and then
 * sends a save-to-flash message.
 */
using System;
using SSMHDLanguage;
using System.Drawing;
using System.Windows.Forms;
using LorvoRa;
using WxCommunication;
using HDProtocol;

namespace SSMHDJobs
{
    /// <summary>
    /// A BaseForm-derived settings page. Its fields hold both the controls and the baseline read
    /// from the device, so the handlers below share state through fields, not parameters.
    /// </summary>
    public class DataPushForm : BaseForm
    {
        #region Private Data Members

        // Controls
        private Panel _tabCtrlPanel;
        /// <summary>
        /// OnPaint adds this control to the form lazily. Its SelectedIndex (0 event, 1 interval, 2
        /// presence) is what LabelMouseDown and LabelMouseUp use to pick the tab page that receives
        /// a label mouse event.
        /// </summary>
        private TabControl _tabCtrl;
        private CALDAVIOBaseTabPage _eventTab;
        private CALDAVIOBaseTabPage _intervalTab;
        private CALDAVIOBaseTabPage _presenceTab;
        private CALDAVIOBaseButton _okBtn;
        private CALDAVIOBaseButton _cancelBtn;

        // Controls for Event Tab
        private CALDAVIOBaseCheckBox _eventCheck;
        /// <summary>
        /// The selected index is cast straight to and from DataPushConfiguration.port, so item 0
        /// (RS-485) and item 1 (RS-232) stand for the enum's numeric values 0 and 1; reordering the
        /// items would change what is written to the device.
        /// </summary>
        private ComboBox _eventPortCombo;
        /// <summary>
        /// Its index is translated by EventFormatComboIndexToEventFormat and
        /// EventFormatToEventFormatComboIndex. It starts with eight items (indices 0-7), and
        /// FetchPushInformation appends three Z1 items at indices 8-10 only when the device reports
        /// a format that needs them.
        /// </summary>
        private ComboBox _eventFormatCombo;
        /// <summary>
        /// A two-field box whose text reads "sss/iiiii"; FieldValues[0] is the subnet and
        /// FieldValues[1] is the ID. An ID of 65535 is treated as broadcast throughout this class.
        /// </summary>
        private IncDecBox _eventSS125IdBox;
        /// <summary>
        /// A one-field box holding subnet and ID packed as (subnet &lt;&lt; 16) + id, so subnet 1
        /// with ID 2 appears as 65538. The value 16777215 (subnet 255, ID 65535) is treated as
        /// broadcast.
        /// </summary>
        private IncDecBox _eventZ4IdBox;
        /// <summary>
        /// Only one of the two event broadcast checks is visible at a time, matching whichever ID
        /// box EventFormatChanged shows.
        /// </summary>
        private CALDAVIOBaseCheckBox _eventSS125BroadcastCheck;
        private CALDAVIOBaseCheckBox _eventZ4BroadcastCheck;

        // Controls for Interval Tab
        private CALDAVIOBaseCheckBox _intervalCheck;
        /// <summary>
        /// Same port-to-enum cast as the event combo: item index equals the
        /// DataPushConfiguration.port value.
        /// </summary>
        private ComboBox _intervalPortCombo;
        /// <summary>
        /// The item order matches IntervalFormatComboIndexToIntervalFormat: index 0 "HD" maps to
        /// HD_INTERVAL and index 1 "HD (legacy)" maps to HD.
        /// </summary>
        private ComboBox _intervalFormatCombo;
        /// <summary>
        /// The interval tab has only the subnet/ID form of destination, and it is shown for both HD
        /// entries.
        /// </summary>
        private IncDecBox _intervalIdBox;
        private CALDAVIOBaseCheckBox _intervalBroadcastCheck;

        // Controls for Presence Tab
        private CALDAVIOBaseCheckBox _presenceCheck;
        /// <summary>
        /// The presence port combo follows the same index-to-enum cast as the other port combos.
        /// </summary>
        private ComboBox _presencePortCombo;
        /// <summary>
        /// Index 0 is HD and index 3 is Z4 Presence. Those two indices are tested directly in
        /// several methods, so the item order must stay in step with
        /// PresenceFormatComboIndexToPresenceFormat.
        /// </summary>
        private ComboBox _presenceFormatCombo;
        /// <summary>
        /// The presence subnet/ID box, used when the presence format index is 0.
        /// </summary>
        private IncDecBox _presenceSS125IdBox;
        private CALDAVIOBaseCheckBox _presenceSS125BroadcastCheck;
        /// <summary>
        /// The presence packed-ID box, used when the presence format index is 3. It uses the same
        /// (subnet &lt;&lt; 16) + id packing as the event Z4 box.
        /// </summary>
        private IncDecBox _presenceZ4IdBox;
        private CALDAVIOBaseCheckBox _presenceZ4BroadcastCheck;
        /// <summary>
        /// These five label objects are shared by all three tab pages; each tab's Paint handler
        /// draws them onto that tab's own Graphics.
        /// </summary>
        private CALDAVIOBaseLabel _enabledLbl;
        private CALDAVIOBaseLabel _portLbl;
        private CALDAVIOBaseLabel _formatLbl;
        private CALDAVIOBaseLabel _destLbl;
        private CALDAVIOBaseLabel _broadcastLbl;

        // Private Variables
        private bool _useEventDestination;
        /// <summary>
        /// Together with _useEventDestination above and _usePresenceDestination below, this flag
        /// decides whether the tab's Paint handler draws the Destination and Broadcast labels. The
        /// format handlers set the flags and call Refresh only when a flag flips.
        /// </summary>
        private bool _useIntervalDestination;
        private bool _usePresenceDestination;

        /// <summary>
        /// Snapshot of each ID box's text, taken at the end of the constructor after a successful
        /// fetch.
        /// </summary>
        private string _e125idInputString;
        private string _ez4idInputString;
        private string _iidInputString;
        private string _p125idInputString;
        private string _pz4idInputString;
        /// <summary>
        /// Snapshot of each broadcast check, taken alongside the ID strings. After a failed fetch
        /// the constructor returns before these are assigned, so they keep their defaults.
        /// </summary>
        private bool _e125bCastCheck;
        private bool _ez4bCastCheck;
        private bool _ibCastCheck;
        private bool _p125bCastCheck;
        private bool _pz4bCastCheck;

        // Destination return ID variables
        private DataConfigurationMsg _retrievedMsg;

        // Report possible failure
        private bool _loadFailure;

        #endregion

        /// <summary>
        /// The settings navigation strip. OKCancelClick treats a click whose sender is this panel
        /// like OK, except that the form stays open after saving.
        /// </summary>
        public PortalsPanel _portals;
        /// <summary>
        /// Set by LoadControls so that OnPaint attaches the child controls only once.
        /// </summary>
        public bool _loaded;

        // Constructors
        public DataPushForm(
            ref Form parent,
            Point pos,
            bool startIcon,
            bool taskbar,
            bool sip)
            : base(ref parent, pos, startIcon, taskbar, sip)
        {
            // Load Window Icon
            System.Reflection.Assembly myAssembly = System.Reflection.Assembly.GetExecutingAssembly();
            // The icons come from resources embedded in the executing assembly. If a resource name
            // does not match, GetManifestResourceStream returns null and building the Icon fails
            // during construction.
            Icon = new Icon(myAssembly.GetManifestResourceStream("SSMHDJobs.DataJob.Graphics.push.ico"));
            // A second icon, loaded at 16 by 16 with each dimension passed through
            // BaseGlobals.MultiAdjust, is kept in the base class field _iconCE.
            _iconCE = new Icon(myAssembly.GetManifestResourceStream("SSMHDJobs.DataJob.Graphics.pushT.ico"),
                BaseGlobals.MultiAdjust(16, true, true),
                BaseGlobals.MultiAdjust(16, true, true));

            // Initialize a Base Class of the Form
            ShowTitleBar = true;
            // Every user-visible string goes through SSMHDStrings.STR. The control font is passed
            // through MultiAdjust, while headerFont, used for the shared labels, is not.
            Text = SSMHDStrings.STR("Push");
            Font font = BaseGlobals.MultiAdjust(new Font("Tahoma", 8f, FontStyle.Bold), true, true);
            Font headerFont = new Font("Tahoma", 8f, FontStyle.Bold);

            // Create the OK and Cancel buttons
            _okBtn = new CALDAVIOBaseButton();
            _okBtn.Bounds = BaseGlobals.MultiAdjust(7, 276, 60, 18, true, true, true);
            // Both buttons share OKCancelClick, which tells them apart by comparing sender with
            // each button.
            _okBtn.Click += new EventHandler(OKCancelClick);
            _okBtn.Font = font;
            _okBtn.Text = SSMHDStrings.STR("OK");
            _cancelBtn = new CALDAVIOBaseButton();
            _cancelBtn.Bounds = BaseGlobals.MultiAdjust(160, 276, 70, 18, true, true, true);
            _cancelBtn.Click += new EventHandler(OKCancelClick);
            _cancelBtn.Font = font;
            _cancelBtn.Text = SSMHDStrings.STR("Cancel");

            // Create Portals for Settings Navigation
            _portals = new PortalsPanel(new Rectangle(81, 299, 79, 13));
            // Five portals are placed 16 units apart along the strip, and only the last one passes
            // true.
            _portals.AddPortal("Portal3", new Point(2, 2), false);
            _portals.AddPortal("Portal10", new Point(18, 2), false);
            _portals.AddPortal("Portal4", new Point(34, 2), false);
            _portals.AddPortal("Portal5", new Point(50, 2), false);
            _portals.AddPortal("Portal6", new Point(66, 2), true);
            Controls.Add(_portals);

            // Properties for the TabControl
            _tabCtrl = new TabControl();
            // The tab control and its pages use the same 236 by 250 base size, each dimension
            // passed through MultiAdjust.
            _tabCtrl.Size = new Size(
                BaseGlobals.MultiAdjust(236, true, true),
                BaseGlobals.MultiAdjust(250, true, true));
            _tabCtrl.Location = BaseGlobals.MultiAdjust(0, 0, true, true, true);
            _tabCtrl.Font = BaseGlobals.MultiAdjust(new Font("Tahoma", 8f, FontStyle.Bold), true, true);
            _tabCtrlPanel = new Panel();
            _tabCtrlPanel.BackColor = CALDAVIOColors._FormBackground;
            _tabCtrlPanel.Size = new Size(
                BaseGlobals.MultiAdjust(236, true, true),
                BaseGlobals.MultiAdjust(230, true, true));
            _tabCtrlPanel.Location = BaseGlobals.MultiAdjust(0, 20, true, true, true);

            // Event Tab
            _eventTab = new CALDAVIOBaseTabPage();
            // Each page's Paint handler draws the shared labels, because labels added with
            // AddLabel are drawn by these handlers rather than being child controls.
            _eventTab.Paint += new PaintEventHandler(EventTabPaint);
            _eventTab.Enabled = true;
            _eventTab.Location = new Point(4, 4);
            _eventTab.Size = new Size(
                BaseGlobals.MultiAdjust(236, true, true),
                BaseGlobals.MultiAdjust(250, true, true));
            // The page order in LoadControls (event, interval, presence) is what gives
            // _tabCtrl.SelectedIndex its meaning in the label mouse handlers.
            _eventTab.Text = SSMHDStrings.STR("Event");

            // Interval Tab
            _intervalTab = new CALDAVIOBaseTabPage();
            _intervalTab.Paint += new PaintEventHandler(IntervalTabPaint);
            _intervalTab.Enabled = true;
            _intervalTab.Location = BaseGlobals.MultiAdjust(4, 4, true, true, false);
            _intervalTab.Size = new Size(
                BaseGlobals.MultiAdjust(236, true, true),
                BaseGlobals.MultiAdjust(250, true, true));
            _intervalTab.Text = SSMHDStrings.STR("Interval");

            // Presence Tab
            _presenceTab = new CALDAVIOBaseTabPage();
            _presenceTab.Paint += new PaintEventHandler(PresenceTabPaint);
            _presenceTab.Enabled = true;
            _presenceTab.Location = BaseGlobals.MultiAdjust(4, 4, true, true, false);
            _presenceTab.Size = new Size(
                BaseGlobals.MultiAdjust(236, true, true),
                BaseGlobals.MultiAdjust(235, true, true));
            _presenceTab.Text = SSMHDStrings.STR("Presence");

            // Event Controls
            _eventCheck = new CALDAVIOBaseCheckBox(1);
            // The enable check takes its page's background color, so it blends with the tab.
            _eventCheck.BackColor = _eventTab.BackColor;
            _eventCheck.ForeColor = Color.White;
            _eventCheck.Bounds = BaseGlobals.MultiAdjust(new Rectangle(52, 19, 13, 13), true, true, false);
            _eventCheck.Size = new Size(
                BaseGlobals.MultiAdjust(13, true, true),
                BaseGlobals.MultiAdjust(13, true, true));
            // Mouse events on the check box label are forwarded by the form to whichever tab is
            // selected, via LabelMouseDown and LabelMouseUp.
            _eventCheck.LabelMouseDown += new CALDAVIOBaseCheckBox.CheckBoxLabelEvent(LabelMouseDown);
            _eventCheck.LabelMouseUp += new CALDAVIOBaseCheckBox.CheckBoxLabelEvent(LabelMouseUp);
            _eventCheck.TabStop = true;
            _eventCheck.TabIndex = 1;
            _eventPortCombo = new ComboBox();
            _eventPortCombo.Bounds = BaseGlobals.MultiAdjust(55, 60, 92, 22, true, true, false);
            _eventPortCombo.Items.Add(SSMHDStrings.STR("RS-485"));
            _eventPortCombo.Items.Add(SSMHDStrings.STR("RS-232"));
            _eventPortCombo.DropDownStyle = ComboBoxStyle.DropDownList;
            _eventPortCombo.Font = font;
            // The index is set before any handler is attached, so construction does not run format
            // logic; FetchPushInformation later overwrites these selections from the device.
            _eventPortCombo.SelectedIndex = 0;
            _eventFormatCombo = new ComboBox();
            _eventFormatCombo.Bounds = BaseGlobals.MultiAdjust(55, 113, 122, 22, true, true, false);
            _eventFormatCombo.Items.Add(SSMHDStrings.STR("HD"));
            _eventFormatCombo.Items.Add(SSMHDStrings.STR("SS105 Simple"));
            _eventFormatCombo.Items.Add(SSMHDStrings.STR("SS105 Multidrop"));
            _eventFormatCombo.Items.Add(SSMHDStrings.STR("Z4 2-Loop"));
            _eventFormatCombo.Items.Add(SSMHDStrings.STR("Z4 1-Loop"));
            _eventFormatCombo.Items.Add(SSMHDStrings.STR("Z4 2-Loop Pulsed"));
            _eventFormatCombo.Items.Add(SSMHDStrings.STR("Z4 1-Loop Pulsed"));
            _eventFormatCombo.Items.Add(SSMHDStrings.STR("Z4 1-Loop Speed"));
            _eventFormatCombo.DropDownStyle = ComboBoxStyle.DropDownList;
            _eventFormatCombo.Font = font;
            _eventFormatCombo.SelectedIndex = 0;
            // The handler is attached after SelectedIndex is set to 0, so EventFormatChanged first
            // runs during FetchPushInformation, not here.
            _eventFormatCombo.SelectedIndexChanged += new EventHandler(EventFormatChanged);
            _useEventDestination = false;
            // The box starts at subnet 0, ID 0 and stays hidden until EventFormatChanged decides
            // which destination box fits the chosen format.
            _eventSS125IdBox = new IncDecBox("255/65535 ");
            _eventSS125IdBox.ReadOnly = false;
            _eventSS125IdBox.Location = BaseGlobals.MultiAdjust(55, 166, true, true, false);
            _eventSS125IdBox.InputString = "000/00000";
            _eventSS125IdBox.BackColor = _eventTab.BackColor;
            _eventSS125IdBox.DisplaySIP = true;
            _eventSS125IdBox.Visible = false;
            // One WrapFields entry per field: two for the "sss/iiiii" layout.
            _eventSS125IdBox.WrapFields = new bool[2] { true, true };
            _eventSS125BroadcastCheck = new CALDAVIOBaseCheckBox(2);
            _eventSS125BroadcastCheck.Bounds = BaseGlobals.MultiAdjust(65, 191, 13, 13, true, true, false);
            _eventSS125BroadcastCheck.ForeColor = SystemColors.ControlText;
            _eventSS125BroadcastCheck.BackColor = _eventTab.BackColor;
            _eventSS125BroadcastCheck.CheckStateChanged += new CALDAVIOBaseCheckBox.CheckBoxEvent(BroadcastCheckStateChanged);
            _eventSS125BroadcastCheck.Visible = false;
            _eventSS125BroadcastCheck.LabelMouseDown += new CALDAVIOBaseCheckBox.CheckBoxLabelEvent(LabelMouseDown);
            _eventSS125BroadcastCheck.LabelMouseUp += new CALDAVIOBaseCheckBox.CheckBoxLabelEvent(LabelMouseUp);
            // The packed-ID box starts at 1. Its single field has a minimum of 1 (set by
            // FieldMinValues), so the event packed destination cannot be set to 0.
            _eventZ4IdBox = new IncDecBox("16777215 ");
            _eventZ4IdBox.ReadOnly = false;
            _eventZ4IdBox.Location = BaseGlobals.MultiAdjust(55, 166, true, true, false);
            _eventZ4IdBox.InputString = "00000001";
            _eventZ4IdBox.BackColor = _eventTab.BackColor;
            _eventZ4IdBox.DisplaySIP = true;
            _eventZ4IdBox.Visible = false;
            _eventZ4IdBox.WrapFields = new bool[1] { true };
            _eventZ4IdBox.FieldMinValues = new double[1] { 1 };
            // All broadcast checks start hidden; the format handlers show the one that matches the
            // visible ID box.
            _eventZ4BroadcastCheck = new CALDAVIOBaseCheckBox(3);
            _eventZ4BroadcastCheck.Text = SSMHDStrings.STR("Broadcast");
            _eventZ4BroadcastCheck.Bounds = BaseGlobals.MultiAdjust(65, 191, 13, 13, true, true, false);
            // Every broadcast check shares BroadcastCheckStateChanged, which uses the sender to
            // choose which ID box to lock and fill.
            _eventZ4BroadcastCheck.CheckStateChanged += new CALDAVIOBaseCheckBox.CheckBoxEvent(BroadcastCheckStateChanged);
            _eventZ4BroadcastCheck.Visible = false;
            _eventZ4BroadcastCheck.LabelMouseDown += new CALDAVIOBaseCheckBox.CheckBoxLabelEvent(LabelMouseDown);
            _eventZ4BroadcastCheck.LabelMouseUp += new CALDAVIOBaseCheckBox.CheckBoxLabelEvent(LabelMouseUp);

            // Interval Controls
            _intervalCheck = new CALDAVIOBaseCheckBox(1);
            _intervalCheck.BackColor = _intervalTab.BackColor;
            _intervalCheck.ForeColor = Color.White;
            // The interval controls reuse the event tab's layout coordinates so all three tabs
            // line up.
            _intervalCheck.Bounds = BaseGlobals.MultiAdjust(new Rectangle(52, 19, 13, 13), true, true, false);
            _intervalCheck.Size = new Size(
                BaseGlobals.MultiAdjust(13, true, true),
                BaseGlobals.MultiAdjust(13, true, true));
            _intervalCheck.LabelMouseDown += new CALDAVIOBaseCheckBox.CheckBoxLabelEvent(LabelMouseDown);
            _intervalCheck.LabelMouseUp += new CALDAVIOBaseCheckBox.CheckBoxLabelEvent(LabelMouseUp);
            _intervalCheck.TabStop = true;
            _intervalCheck.TabIndex = 1;
            _intervalPortCombo = new ComboBox();
            _intervalPortCombo.Bounds = BaseGlobals.MultiAdjust(55, 60, 92, 22, true, true, false);
            _intervalPortCombo.Items.Add(SSMHDStrings.STR("RS-485"));
            _intervalPortCombo.Items.Add(SSMHDStrings.STR("RS-232"));
            _intervalPortCombo.DropDownStyle = ComboBoxStyle.DropDownList;
            _intervalPortCombo.Font = font;
            // The initial selection is set before the handler is attached, as on the event tab.
            _intervalPortCombo.SelectedIndex = 0;
            _intervalFormatCombo = new ComboBox();
            _intervalFormatCombo.Bounds = BaseGlobals.MultiAdjust(55, 113, 122, 22, true, true, false);
            _intervalFormatCombo.Items.Add(SSMHDStrings.STR("HD"));
            _intervalFormatCombo.Items.Add(SSMHDStrings.STR("HD (legacy)"));
            _intervalFormatCombo.Items.Add(SSMHDStrings.STR("SS105 Simple"));
            _intervalFormatCombo.Items.Add(SSMHDStrings.STR("SS105 Multidrop"));
            _intervalFormatCombo.Items.Add(SSMHDStrings.STR("RTMS"));
            _intervalFormatCombo.DropDownStyle = ComboBoxStyle.DropDownList;
            _intervalFormatCombo.Font = font;
            _intervalFormatCombo.SelectedIndex = 0;
            // IntervalFormatComboSelectedIndexChanged shows the destination box only for the two
            // HD entries.
            _intervalFormatCombo.SelectedIndexChanged += new EventHandler(IntervalFormatComboSelectedIndexChanged);
            _useIntervalDestination = false;
            // The interval destination box uses the subnet/ID layout, starting at subnet 0, ID 0.
            _intervalIdBox = new IncDecBox("255/65535");
            _intervalIdBox.ReadOnly = false;
            _intervalIdBox.Location = BaseGlobals.MultiAdjust(55, 166, true, true, false);
            _intervalIdBox.InputString = "000/00000";
            _intervalIdBox.BackColor = _intervalTab.BackColor;
            _intervalIdBox.DisplaySIP = true;
            _intervalIdBox.WrapFields = new bool[2] { true, true };
            _intervalIdBox.Visible = false;
            // The interval broadcast check is hidden until an HD interval format is chosen.
            _intervalBroadcastCheck = new CALDAVIOBaseCheckBox(5);
            _intervalBroadcastCheck.Text = SSMHDStrings.STR("Broadcast");
            _intervalBroadcastCheck.Bounds = BaseGlobals.MultiAdjust(65, 191, 13, 13, true, true, false);
            _intervalBroadcastCheck.CheckStateChanged += new CALDAVIOBaseCheckBox.CheckBoxEvent(BroadcastCheckStateChanged);
            _intervalBroadcastCheck.Visible = false;
            _intervalBroadcastCheck.LabelMouseDown += new CALDAVIOBaseCheckBox.CheckBoxLabelEvent(LabelMouseDown);
            _intervalBroadcastCheck.LabelMouseUp += new CALDAVIOBaseCheckBox.CheckBoxLabelEvent(LabelMouseUp);

            // Presence Controls
            _presenceCheck = new CALDAVIOBaseCheckBox(1);
            _presenceCheck.BackColor = _intervalTab.BackColor;
            _presenceCheck.ForeColor = Color.White;
            // The presence controls use the same positions as the other tabs.
            _presenceCheck.Bounds = BaseGlobals.MultiAdjust(new Rectangle(52, 19, 13, 13), true, true, false);
            _presenceCheck.Size = new Size(
                BaseGlobals.MultiAdjust(13, true, true),
                BaseGlobals.MultiAdjust(13, true, true));
            _presenceCheck.LabelMouseDown += new CALDAVIOBaseCheckBox.CheckBoxLabelEvent(LabelMouseDown);
            _presenceCheck.LabelMouseUp += new CALDAVIOBaseCheckBox.CheckBoxLabelEvent(LabelMouseUp);
            _presenceCheck.TabStop = true;
            _presenceCheck.TabIndex = 1;
            _presencePortCombo = new ComboBox();
            _presencePortCombo.Bounds = BaseGlobals.MultiAdjust(55, 60, 92, 22, true, true, false);
            _presencePortCombo.Items.Add(SSMHDStrings.STR("RS-485"));
            _presencePortCombo.Items.Add(SSMHDStrings.STR("RS-232"));
            _presencePortCombo.DropDownStyle = ComboBoxStyle.DropDownList;
            _presencePortCombo.Font = font;
            _presencePortCombo.SelectedIndex = 0;
            _presenceFormatCombo = new ComboBox();
            _presenceFormatCombo.Bounds = BaseGlobals.MultiAdjust(55, 113, 122, 22, true, true, false);
            _presenceFormatCombo.Items.Add(SSMHDStrings.STR("HD"));
            _presenceFormatCombo.Items.Add(SSMHDStrings.STR("SS105 Simple"));
            _presenceFormatCombo.Items.Add(SSMHDStrings.STR("SS105 Multidrop"));
            // Index 3 is the Z4 Presence entry. FetchPushInformation, OKCancelClick,
            // StorePushInformation and the presence format handler all test index 3 directly for
            // the packed-ID path.
            _presenceFormatCombo.Items.Add("Z4 Presence");
            _presenceFormatCombo.DropDownStyle = ComboBoxStyle.DropDownList;
            _presenceFormatCombo.Font = font;
            _presenceFormatCombo.SelectedIndex = 0;
            // The handler is attached after the initial selection, so it first runs when
            // FetchPushInformation selects the device's format.
            _presenceFormatCombo.SelectedIndexChanged += new EventHandler(PresenceFormatComboSelectedIndexChanged);
            _usePresenceDestination = false;
            // The presence subnet/ID box, shown only for presence format index 0.
            _presenceSS125IdBox = new IncDecBox("255/65535");
            _presenceSS125IdBox.ReadOnly = false;
            _presenceSS125IdBox.Location = BaseGlobals.MultiAdjust(55, 166, true, true, false);
            _presenceSS125IdBox.InputString = "000/00000";
            _presenceSS125IdBox.BackColor = _presenceTab.BackColor;
            _presenceSS125IdBox.DisplaySIP = true;
            _presenceSS125IdBox.WrapFields = new bool[2] { true, true };
            _presenceSS125IdBox.Visible = false;
            _presenceSS125BroadcastCheck = new CALDAVIOBaseCheckBox(7);
            _presenceSS125BroadcastCheck.Text = SSMHDStrings.STR("Broadcast");
            _presenceSS125BroadcastCheck.Bounds = BaseGlobals.MultiAdjust(65, 191, 13, 13, true, true, false);
            _presenceSS125BroadcastCheck.CheckStateChanged += new CALDAVIOBaseCheckBox.CheckBoxEvent(BroadcastCheckStateChanged);
            _presenceSS125BroadcastCheck.Visible = false;
            _presenceSS125BroadcastCheck.LabelMouseDown += new CALDAVIOBaseCheckBox.CheckBoxLabelEvent(LabelMouseDown);
            _presenceSS125BroadcastCheck.LabelMouseUp += new CALDAVIOBaseCheckBox.CheckBoxLabelEvent(LabelMouseUp);
            // The presence packed-ID box, shown only for presence format index 3. Unlike the event
            // packed box, no minimum field value is set here.
            _presenceZ4IdBox = new IncDecBox("16777215");
            _presenceZ4IdBox.ReadOnly = false;
            _presenceZ4IdBox.Location = BaseGlobals.MultiAdjust(55, 166, true, true, false);
            _presenceZ4IdBox.InputString = "00000001";
            _presenceZ4IdBox.BackColor = _presenceTab.BackColor;
            _presenceZ4IdBox.DisplaySIP = true;
            _presenceZ4IdBox.WrapFields = new bool[1] { true };
            _presenceZ4IdBox.Visible = false;
            _presenceZ4BroadcastCheck = new CALDAVIOBaseCheckBox(8);
            _presenceZ4BroadcastCheck.Text = SSMHDStrings.STR("Broadcast");
            _presenceZ4BroadcastCheck.Bounds = BaseGlobals.MultiAdjust(65, 191, 13, 13, true, true, false);
            _presenceZ4BroadcastCheck.CheckStateChanged += new CALDAVIOBaseCheckBox.CheckBoxEvent(BroadcastCheckStateChanged);
            _presenceZ4BroadcastCheck.Visible = false;
            _presenceZ4BroadcastCheck.LabelMouseDown += new CALDAVIOBaseCheckBox.CheckBoxLabelEvent(LabelMouseDown);
            _presenceZ4BroadcastCheck.LabelMouseUp += new CALDAVIOBaseCheckBox.CheckBoxLabelEvent(LabelMouseUp);

            // Control labels for Event Tab
            _enabledLbl = new CALDAVIOBaseLabel(new Rectangle(69, 18, 162, 14));
            // Header labels use the unadjusted bold Tahoma font and are positioned with plain
            // rectangles.
            _enabledLbl.TextFont = headerFont;
            _enabledLbl.TextColor = SystemColors.ControlText;
            _enabledLbl.Text = SSMHDStrings.STR("Enabled");
            _enabledLbl.LabelForOjbect = CALDAVIOBaseLabel.LabelFor.NONE;
            _enabledLbl.TextAlign = CALDAVIOBaseLabel.Alignment.CENTER;
            _portLbl = new CALDAVIOBaseLabel(new Rectangle(50, 44, 180, 14));
            _portLbl.TextFont = headerFont;
            _portLbl.TextColor = SystemColors.ControlText;
            _portLbl.Text = SSMHDStrings.STR("Port");
            _portLbl.LabelForOjbect = CALDAVIOBaseLabel.LabelFor.NONE;
            _portLbl.TextAlign = CALDAVIOBaseLabel.Alignment.CENTER;
            _formatLbl = new CALDAVIOBaseLabel(new Rectangle(50, 97, 180, 14));
            _formatLbl.TextFont = headerFont;
            _formatLbl.TextColor = SystemColors.ControlText;
            _formatLbl.Text = SSMHDStrings.STR("Format");
            _formatLbl.LabelForOjbect = CALDAVIOBaseLabel.LabelFor.NONE;
            _formatLbl.TextAlign = CALDAVIOBaseLabel.Alignment.CENTER;
            _destLbl = new CALDAVIOBaseLabel(new Rectangle(50, 150, 180, 14));
            _destLbl.TextFont = headerFont;
            _destLbl.TextColor = SystemColors.ControlText;
            _destLbl.Text = SSMHDStrings.STR("Destination");
            _destLbl.LabelForOjbect = CALDAVIOBaseLabel.LabelFor.NONE;
            _destLbl.TextAlign = CALDAVIOBaseLabel.Alignment.CENTER;
            _broadcastLbl = new CALDAVIOBaseLabel(new Rectangle(82, 190, 149, 14));
            _broadcastLbl.TextFont = headerFont;
            _broadcastLbl.TextColor = SystemColors.ControlText;
            _broadcastLbl.Text = SSMHDStrings.STR("Broadcast");
            _broadcastLbl.LabelForOjbect = CALDAVIOBaseLabel.LabelFor.NONE;
            _broadcastLbl.TextAlign = CALDAVIOBaseLabel.Alignment.CENTER;
            // The same five label instances are registered on all three pages, so changing one
            // label's text or bounds affects every tab.
            _eventTab.AddLabel(_enabledLbl);
            _eventTab.AddLabel(_portLbl);
            _eventTab.AddLabel(_formatLbl);
            _eventTab.AddLabel(_destLbl);
            _eventTab.AddLabel(_broadcastLbl);
            _intervalTab.AddLabel(_enabledLbl);
            _intervalTab.AddLabel(_portLbl);
            _intervalTab.AddLabel(_formatLbl);
            _intervalTab.AddLabel(_destLbl);
            _intervalTab.AddLabel(_broadcastLbl);
            _presenceTab.AddLabel(_enabledLbl);
            _presenceTab.AddLabel(_portLbl);
            _presenceTab.AddLabel(_formatLbl);
            _presenceTab.AddLabel(_destLbl);
            _presenceTab.AddLabel(_broadcastLbl);

            // Get settings
            Cursor.Current = Cursors.WaitCursor;
            // Cleared before the fetch so that LoadFailure reports only the result of this
            // constructor's fetch.
            _loadFailure = false;

            // If the read fails (no communication or an invalid response), an error dialog is
            // shown, LoadFailure becomes true, and the constructor returns early without taking
            // the snapshots below; the caller is expected to check LoadFailure.
            if (!FetchPushInformation())
            {
                Rectangle screen = new Rectangle(ActualLocation.X, ActualLocation.Y, Width, Height);
                MessageDlg dlg = new MessageDlg(
                    SSMHDStrings.STR("Failed to retrieve data push settings!"),
                    MessageDlg.Style.OK,
                    true,
                    screen,
                    0,
                    140,
                    100);

                dlg.Text = SSMHDStrings.STR("Query Failed!");
                dlg.Icon = Icon;
                // The wait cursor is reset before the modal dialog so the user does not see a busy
                // cursor while reading it.
                Cursor.Current = Cursors.Default;
                dlg.ShowDialog();
                _loadFailure = true;
                return;
            }
            // These snapshots record the control values as set from the device, after the format
            // handlers fired during the fetch have adjusted the ID boxes and broadcast checks.
            _e125bCastCheck = _eventSS125BroadcastCheck.Checked;
            _ez4bCastCheck = _eventZ4BroadcastCheck.Checked;
            _ibCastCheck = _intervalBroadcastCheck.Checked;
            _p125bCastCheck = _presenceSS125BroadcastCheck.Checked;
            _pz4bCastCheck = _presenceZ4BroadcastCheck.Checked;
            _e125idInputString = _eventSS125IdBox.InputString;
            _ez4idInputString = _eventZ4IdBox.InputString;
            _iidInputString = _intervalIdBox.InputString;
            _p125idInputString = _presenceSS125IdBox.InputString;
            _pz4idInputString = _presenceZ4IdBox.InputString;
            Cursor.Current = Cursors.Default;
        }

        // Properties
        public bool LoadFailure { get { return _loadFailure; } }

        // Initialize GUI, Events
        protected override void Dispose(bool disposing)
        {
            // No extra cleanup happens here; disposal is left entirely to BaseForm.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Background erasing is suppressed because OnPaint clears and paints the background into
        /// _bitmap itself; an erase straight to the screen before the bitmap is drawn could
        /// flicker.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e) { }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Child controls are attached on the first paint, not in the constructor, so a form
            // whose load failed never shows them until it is painted.
            if (!_loaded)
            {
                // Load the controls
                LoadControls();
            }

            // Drawing goes into the base class's _bitmap through a second PaintEventArgs, which is
            // then copied to the screen in one DrawImage. The temporary Graphics is disposed only
            // after that copy.
            Graphics g = Graphics.FromImage(_bitmap);
            PaintEventArgs evt = new PaintEventArgs(g, e.ClipRectangle);
            g.Clear(BackColor);
            base.OnPaintBackground(evt);
            base.OnPaint(evt);
            e.Graphics.DrawImage(_bitmap, 0, 0);
            g.Dispose();
        }

        private void LoadControls()
        {
            // The flag is set before any controls are added, so a paint triggered while adding
            // them cannot re-enter this method and add them twice.
            _loaded = true;

            Controls.Add(_tabCtrl);
            // Adding pages in the order event, interval, presence fixes the tab indices 0, 1 and 2
            // that the label mouse handlers rely on.
            _tabCtrl.Controls.Add(_eventTab);
            _tabCtrl.Controls.Add(_intervalTab);
            _tabCtrl.Controls.Add(_presenceTab);
            _presenceTab.Controls.Add(_presenceCheck);
            _presenceTab.Controls.Add(_presencePortCombo);
            _presenceTab.Controls.Add(_presenceFormatCombo);
            _presenceTab.Controls.Add(_presenceSS125IdBox);
            _presenceTab.Controls.Add(_presenceSS125BroadcastCheck);
            _presenceTab.Controls.Add(_presenceZ4IdBox);
            _presenceTab.Controls.Add(_presenceZ4BroadcastCheck);
            _intervalTab.Controls.Add(_intervalCheck);
            _intervalTab.Controls.Add(_intervalPortCombo);
            _intervalTab.Controls.Add(_intervalFormatCombo);
            _intervalTab.Controls.Add(_intervalIdBox);
            _intervalTab.Controls.Add(_intervalBroadcastCheck);
            _eventTab.Controls.Add(_eventCheck);
            _eventTab.Controls.Add(_eventPortCombo);
            _eventTab.Controls.Add(_eventFormatCombo);
            _eventTab.Controls.Add(_eventSS125IdBox);
            _eventTab.Controls.Add(_eventSS125BroadcastCheck);
            _eventTab.Controls.Add(_eventZ4IdBox);
            _eventTab.Controls.Add(_eventZ4BroadcastCheck);
            // The OK and Cancel buttons are added to the form itself, not to a tab, so they stay
            // visible on every page.
            Controls.Add(_okBtn);
            Controls.Add(_cancelBtn);
        }

        /// <summary>
        /// Draws the shared labels on the event page. The Destination and Broadcast headers appear
        /// only while _useEventDestination is true; EventFormatChanged calls Refresh whenever that
        /// flag changes.
        /// </summary>
        private void EventTabPaint(object sender, PaintEventArgs e)
        {
            _enabledLbl.OnDraw(e.Graphics, false);
            _portLbl.OnDraw(e.Graphics, false);
            _formatLbl.OnDraw(e.Graphics, false);
            if (_useEventDestination)
            {
                _destLbl.OnDraw(e.Graphics, false);
                _broadcastLbl.OnDraw(e.Graphics, false);
            }
        }

        /// <summary>
        /// The interval page's version of the label drawing, gated on _useIntervalDestination.
        /// </summary>
        private void IntervalTabPaint(object sender, PaintEventArgs e)
        {
            _enabledLbl.OnDraw(e.Graphics, false);
            _portLbl.OnDraw(e.Graphics, false);
            _formatLbl.OnDraw(e.Graphics, false);
            if (_useIntervalDestination)
            {
                _destLbl.OnDraw(e.Graphics, false);
                _broadcastLbl.OnDraw(e.Graphics, false);
            }
        }

        /// <summary>
        /// The presence page's version of the label drawing, gated on _usePresenceDestination.
        /// </summary>
        private void PresenceTabPaint(object sender, PaintEventArgs e)
        {
            _enabledLbl.OnDraw(e.Graphics, false);
            _portLbl.OnDraw(e.Graphics, false);
            _formatLbl.OnDraw(e.Graphics, false);
            if (_usePresenceDestination)
            {
                _destLbl.OnDraw(e.Graphics, false);
                _broadcastLbl.OnDraw(e.Graphics, false);
            }
        }

        private void DataPushFormClosed(object sender, EventArgs e)
        {
            // Disposes the form when it handles a closed event.
            Dispose(true);
        }

        /// <summary>
        /// Handles OK, Cancel and the portals panel. OK and portals write to the device only if
        /// some control differs from the values read at load; OK then closes, while portals keeps
        /// the form open. Cancel closes without writing.
        /// </summary>
        public void OKCancelClick(object sender, EventArgs e)
        {
            if (sender == _okBtn || sender == _portals)
            {
                // Without a successful read there is no baseline to compare with and no payload to
                // clone, so the form simply closes.
                if (_retrievedMsg == null)
                {
                    Close();
                    return;
                }

                // First, see if anything has changed
                // Decode the UI parameters
                int eventRetSubnet = 0;
                int e125subnet = 0;
                // The baseline ID is always read, but the baseline subnet is only filled for the
                // subnet/ID formats; for the other formats both sides of the subnet comparison
                // stay 0.
                int eventRetId = _retrievedMsg.EventPushCFG.PushReturnId.Id;
                int e125id = 0;
                // HD and the three Z1 formats use the subnet/ID box; the Z4 formats use the packed
                // box; the SS105 formats take neither branch and leave the UI subnet and ID at 0.
                if (EventFormatComboIndexToEventFormat(_eventFormatCombo.SelectedIndex) == DataPushConfiguration.format.HD
                    || EventFormatComboIndexToEventFormat(_eventFormatCombo.SelectedIndex) == DataPushConfiguration.format.Z1_ACTIVE_ALIGNMENT
                    || EventFormatComboIndexToEventFormat(_eventFormatCombo.SelectedIndex) == DataPushConfiguration.format.Z1_ALL_ALIGNMENT
                    || EventFormatComboIndexToEventFormat(_eventFormatCombo.SelectedIndex) == DataPushConfiguration.format.Z1_UNBOUND_ALIGNMENT)
                {
                    eventRetSubnet = _retrievedMsg.EventPushCFG.PushReturnId.Subnet;
                    e125subnet = _eventSS125IdBox.FieldValues[0];
                    e125id = _eventSS125IdBox.FieldValues[1];
                }
                else if (EventFormatComboIndexToEventFormat(_eventFormatCombo.SelectedIndex) == DataPushConfiguration.format.Z4
                    || EventFormatComboIndexToEventFormat(_eventFormatCombo.SelectedIndex) == DataPushConfiguration.format.Z4_1_LOOP
                    || EventFormatComboIndexToEventFormat(_eventFormatCombo.SelectedIndex) == DataPushConfiguration.format.Z4_PULSED
                    || EventFormatComboIndexToEventFormat(_eventFormatCombo.SelectedIndex) == DataPushConfiguration.format.Z4_1_LOOP_PULSED
                    || EventFormatComboIndexToEventFormat(_eventFormatCombo.SelectedIndex) == DataPushConfiguration.format.Z4_1_LOOP_SPEED)
                {
                    // For the Z4 formats the packed value (for example 65538) is compared whole
                    // against the baseline ID, and the subnet is left at 0 on both sides.
                    e125id = _eventZ4IdBox.FieldValues[0];
                }
                int presenceRetSubnet = 0;
                int p125subnet = 0;
                int presenceRetId = _retrievedMsg.PresencePushCFG.PushReturnId.Id;
                int p125id = 0;
                // Index 0 (HD) reads the subnet/ID box and index 3 reads the packed box, the same
                // split that StorePushInformation uses when writing.
                if (_presenceFormatCombo.SelectedIndex == 0)        // HD format
                {
                    presenceRetSubnet = _retrievedMsg.PresencePushCFG.PushReturnId.Subnet;
                    p125subnet = _presenceSS125IdBox.FieldValues[0];
                    p125id = _presenceSS125IdBox.FieldValues[1];
                }
                else if (_presenceFormatCombo.SelectedIndex == 3)   // Z4 Presence format
                {
                    p125id = _presenceZ4IdBox.FieldValues[0];
                }
                // A single difference in any of the three tabs triggers a write of all three
                // configurations. The interval format is compared as combo indices, while event
                // and presence formats are compared as enum values.
                if (_eventCheck.Checked != _retrievedMsg.EventPushCFG.PushEnabled
                    || _eventPortCombo.SelectedIndex != (int)_retrievedMsg.EventPushCFG.OutputPort
                    || EventFormatComboIndexToEventFormat(_eventFormatCombo.SelectedIndex) != _retrievedMsg.EventPushCFG.DataFormat
                    || _intervalCheck.Checked != _retrievedMsg.IntervalPushCFG.PushEnabled
                    || _intervalPortCombo.SelectedIndex != (int)_retrievedMsg.IntervalPushCFG.OutputPort
                    || _intervalFormatCombo.SelectedIndex != GetComboIndexFromIntervalPushFormat(_retrievedMsg.IntervalPushCFG.DataFormat)
                    || _presenceCheck.Checked != _retrievedMsg.PresencePushCFG.PushEnabled
                    || _presencePortCombo.SelectedIndex != (int)_retrievedMsg.PresencePushCFG.OutputPort
                    || PresenceFormatComboIndexToPresenceFormat(_presenceFormatCombo.SelectedIndex) != _retrievedMsg.PresencePushCFG.DataFormat
                    || e125subnet != eventRetSubnet
                    || e125id != eventRetId
                    || _intervalIdBox.FieldValues[0] != _retrievedMsg.IntervalPushCFG.PushReturnId.Subnet
                    || _intervalIdBox.FieldValues[1] != _retrievedMsg.IntervalPushCFG.PushReturnId.Id
                    || p125subnet != presenceRetSubnet
                    || p125id != presenceRetId)
                {
                    // The form closes only if the store succeeds and the click came from the OK
                    // button. If the user cancels the retry dialog, the form stays open with the
                    // edits intact.
                    if (StorePushInformation() && sender != _portals)
                    {
                        Close();
                        return;
                    }
                }
                else if (sender != _portals)
                {
                    // Nothing differed, so OK closes without any device traffic; a portals click
                    // does nothing.
                    Close();
                    return;
                }
            }
            else if (sender == _cancelBtn)
            {
                // Cancel discards edits; nothing is written.
                Close();
            }
        }

        // Fetch push information from Hardware Device
        private bool FetchPushInformation()
        {
            // Sends a synchronous read. Returning false either here or on an invalid response
            // makes the constructor show its failure dialog.
            DataConfigurationMsg retrieveMsg = new DataConfigurationMsg(HDMsg.AccessType.Read);
            if (!retrieveMsg.Communicate())
            {
                return false;
            }
            Cursor.Current = Cursors.Default;

            // On success the reply becomes _retrievedMsg, which serves both as the baseline for
            // change detection and as the payload template for later writes.
            if (retrieveMsg.ValidResponse)
            {
                // Field 1 of a subnet/ID box is the ID part, checked against 65535 to detect
                // broadcast.
                int idIndex = 1;

                // Store the retrived information and update GUI
                _retrievedMsg = retrieveMsg;

                // Event Parameters
                _eventCheck.Checked = _retrievedMsg.EventPushCFG.PushEnabled;
                // The device port value is used directly as the combo index, so a value of 2 or
                // more would be out of range for the two items.
                _eventPortCombo.SelectedIndex = (int)_retrievedMsg.EventPushCFG.OutputPort;
                // The three Z1 items are appended only when the device's format maps past the last
                // item. For example, Z1_ACTIVE_ALIGNMENT maps to 9 and 8 <= 9, so the list grows
                // to 11 items and index 9 becomes valid. Since any Z1 format maps to 8 or more,
                // the items are added at most once per form.
                if (_eventFormatCombo.Items.Count <=
                    EventFormatToEventFormatComboIndex(_retrievedMsg.EventPushCFG.DataFormat))
                {
                    _eventFormatCombo.Items.Add(SSMHDStrings.STR("Z1 All Alignment"));
                    _eventFormatCombo.Items.Add(SSMHDStrings.STR("Z1 Active Alignment"));
                    _eventFormatCombo.Items.Add(SSMHDStrings.STR("Z1 Unbound Alignment"));
                }
                int index = EventFormatToEventFormatComboIndex(_retrievedMsg.EventPushCFG.DataFormat);
                int val = 0;
                // SelectedIndexChanged fires only when the index actually changes, and the combo
                // was set to 0 in the constructor. Selecting a different index first (1 when the
                // target is 0, otherwise 0) makes the second assignment always raise the event, so
                // the format handler lays out the destination controls.
                if (val == index)
                {
                    val = 1;
                }
                _eventFormatCombo.SelectedIndex = val;
                _eventFormatCombo.SelectedIndex = index;
                // Zero-padding is done by prefixing zeros and keeping the last characters: subnet
                // 7 becomes "0007", giving "007", and ID 42 becomes "0000042", giving "00042", so
                // the box receives "007/00042".
                string holder = "000" + _retrievedMsg.EventPushCFG.PushReturnId.Subnet;
                string holder1 = "00000" + _retrievedMsg.EventPushCFG.PushReturnId.Id;
                // For every destination-bearing format, both ID boxes are filled, so switching
                // formats later starts from the device value whichever box is shown.
                if (EventFormatComboIndexToEventFormat(_eventFormatCombo.SelectedIndex) == DataPushConfiguration.format.HD
                    || EventFormatComboIndexToEventFormat(_eventFormatCombo.SelectedIndex) == DataPushConfiguration.format.Z1_ACTIVE_ALIGNMENT
                    || EventFormatComboIndexToEventFormat(_eventFormatCombo.SelectedIndex) == DataPushConfiguration.format.Z1_ALL_ALIGNMENT
                    || EventFormatComboIndexToEventFormat(_eventFormatCombo.SelectedIndex) == DataPushConfiguration.format.Z1_UNBOUND_ALIGNMENT
                    || EventFormatComboIndexToEventFormat(_eventFormatCombo.SelectedIndex) == DataPushConfiguration.format.Z4
                    || EventFormatComboIndexToEventFormat(_eventFormatCombo.SelectedIndex) == DataPushConfiguration.format.Z4_1_LOOP
                    || EventFormatComboIndexToEventFormat(_eventFormatCombo.SelectedIndex) == DataPushConfiguration.format.Z4_PULSED
                    || EventFormatComboIndexToEventFormat(_eventFormatCombo.SelectedIndex) == DataPushConfiguration.format.Z4_1_LOOP_PULSED
                    || EventFormatComboIndexToEventFormat(_eventFormatCombo.SelectedIndex) == DataPushConfiguration.format.Z4_1_LOOP_SPEED)
                {
                    _eventSS125IdBox.InputString = holder.Substring(holder.Length - 3) + @"/" + holder1.Substring(holder1.Length - 5);
                    // A device ID of 65535 locks the subnet/ID box and ticks its broadcast check;
                    // that tick also runs BroadcastCheckStateChanged, which rewrites the box as
                    // 255/65535.
                    if (_eventSS125IdBox.FieldValues[idIndex] == 65535)
                    {
                        _eventSS125IdBox.Enabled = false;
                        _eventSS125BroadcastCheck.Checked = true;
                    }
                    // Packs the device pair for the Z4 box: subnet 255 and ID 65535 give 16711680
                    // + 65535 = 16777215, the broadcast value checked next.
                    int ret = _retrievedMsg.EventPushCFG.PushReturnId.Subnet << 16;
                    ret = ret + _retrievedMsg.EventPushCFG.PushReturnId.Id;
                    _eventZ4IdBox.InputString = ret.ToString();
                    if (ret == 16777215)
                    {
                        _eventZ4IdBox.Enabled = false;
                        _eventZ4BroadcastCheck.Checked = true;
                    }
                }

                // Interval Parameters
                _intervalCheck.Checked = _retrievedMsg.IntervalPushCFG.PushEnabled;
                // Same direct port-to-index cast as for the event tab.
                _intervalPortCombo.SelectedIndex = (int)_retrievedMsg.IntervalPushCFG.OutputPort;
                // GetComboIndexFromIntervalPushFormat falls back to 4 for a format it does not
                // list, and the same forced double selection below makes sure the interval handler
                // runs.
                index = GetComboIndexFromIntervalPushFormat(_retrievedMsg.IntervalPushCFG.DataFormat);
                val = 0;
                if (val == index)
                {
                    val = 1;
                }
                _intervalFormatCombo.SelectedIndex = val;
                _intervalFormatCombo.SelectedIndex = index;

                holder = "000" + _retrievedMsg.IntervalPushCFG.PushReturnId.Subnet;
                holder1 = "00000" + _retrievedMsg.IntervalPushCFG.PushReturnId.Id;
                // The interval ID box is filled whatever the format, using the same padding as the
                // event box; it is simply hidden for non-HD formats.
                _intervalIdBox.InputString = holder.Substring(holder.Length - 3) + @"/" + holder1.Substring(holder1.Length - 5);
                if (_intervalIdBox.FieldValues[idIndex] == 65535)
                {
                    _intervalIdBox.Enabled = false;
                    _intervalBroadcastCheck.Checked = true;
                }

                // Presence Parameters
                _presenceCheck.Checked = _retrievedMsg.PresencePushCFG.PushEnabled;
                _presencePortCombo.SelectedIndex = (int)_retrievedMsg.PresencePushCFG.OutputPort;
                // Unlisted presence formats map to index 0 (HD). The double selection again makes
                // the presence handler run.
                index = PresenceFormatToPresenceFormatComboIndex(_retrievedMsg.PresencePushCFG.DataFormat);
                val = 0;
                if (val == index)
                {
                    val = 1;
                }
                _presenceFormatCombo.SelectedIndex = val;
                _presenceFormatCombo.SelectedIndex = index;
                holder = "000" + _retrievedMsg.PresencePushCFG.PushReturnId.Subnet;
                holder1 = "00000" + _retrievedMsg.PresencePushCFG.PushReturnId.Id;
                // Only HD (index 0) and Z4 Presence (index 3) have a destination to load; SS105
                // presence formats leave both boxes at their defaults.
                if (_presenceFormatCombo.SelectedIndex == 0)        // HD format
                {
                    _presenceSS125IdBox.InputString = holder.Substring(holder.Length - 3) + @"/" + holder1.Substring(holder1.Length - 5);
                    if (_presenceSS125IdBox.FieldValues[idIndex] == 65535)
                    {
                        _presenceSS125IdBox.Enabled = false;
                        _presenceSS125BroadcastCheck.Checked = true;
                    }
                }
                else if (_presenceFormatCombo.SelectedIndex == 3)   // Z4 Presence format
                {
                    // The same packing as the event Z4 box: subnet 1 and ID 2 give 65538.
                    int ret = _retrievedMsg.PresencePushCFG.PushReturnId.Subnet << 16;
                    ret = ret + _retrievedMsg.PresencePushCFG.PushReturnId.Id;
                    _presenceZ4IdBox.InputString = ret.ToString();
                    if (ret == 16777215)
                    {
                        _presenceZ4IdBox.Enabled = false;
                        _presenceZ4BroadcastCheck.Checked = true;
                    }
                }
            }
            else
            {
                return false;
            }

            return true;
        }

        // Store push information to Hardware Device
        private bool StorePushInformation()
        {
            // These are field positions in the subnet/ID boxes: 0 is the subnet and 1 is the ID.
            int idIndex = 1;
            int subnetIndex = 0;

            // Nothing was read, so there is nothing to clone; reporting success lets the caller
            // close the form normally.
            if (_retrievedMsg == null)
            {
                return true;
            }

            // Each pass rebuilds and resends the whole write. The loop ends only on success, or
            // when the user declines to retry.
            do
            {
                // Repaints before the blocking send so the form is not left with stale drawing
                // while it waits.
                Refresh();

                // Create request message
                Cursor.Current = Cursors.WaitCursor;
                DataConfigurationMsg requestMsg =
                    new DataConfigurationMsg(HDMsg.AccessType.Write);
                // The write payload starts as a byte-for-byte copy of the read response, so any
                // settings not edited on this form are sent back unchanged.
                requestMsg.RequestPacket.Payload.Data = new byte[_retrievedMsg.ResponsePacket.Payload.Data.Length];
                _retrievedMsg.ResponsePacket.Payload.Data.CopyTo(requestMsg.RequestPacket.Payload.Data, 0);

                // Modify request message with new values
                // Event Parameters
                DataPushConfiguration temp = _retrievedMsg.EventPushCFG;
                // Each configuration starts from the value read at load, so fields this form does
                // not touch keep their device values, and the edited value is assigned back to
                // requestMsg afterwards.
                temp.PushEnabled = _eventCheck.Checked;
                temp.OutputPort = (DataPushConfiguration.port)_eventPortCombo.SelectedIndex;
                temp.DataFormat = EventFormatComboIndexToEventFormat(_eventFormatCombo.SelectedIndex);
                byte subnet;
                // HD and Z1 formats take the destination from the subnet/ID box. SS105 formats
                // match neither branch and keep the ID read from the device.
                if (EventFormatComboIndexToEventFormat(_eventFormatCombo.SelectedIndex) == DataPushConfiguration.format.HD
                    || EventFormatComboIndexToEventFormat(_eventFormatCombo.SelectedIndex) == DataPushConfiguration.format.Z1_ACTIVE_ALIGNMENT
                    || EventFormatComboIndexToEventFormat(_eventFormatCombo.SelectedIndex) == DataPushConfiguration.format.Z1_ALL_ALIGNMENT
                    || EventFormatComboIndexToEventFormat(_eventFormatCombo.SelectedIndex) == DataPushConfiguration.format.Z1_UNBOUND_ALIGNMENT)
                {
                    temp.PushReturnId.Subnet = (byte)_eventSS125IdBox.FieldValues[subnetIndex];
                    int id = _eventSS125IdBox.FieldValues[idIndex];
                    subnet = (byte)_eventSS125IdBox.FieldValues[subnetIndex];
                    // With broadcast ticked, the subnet and ID written are forced to 255 and
                    // 65535, whatever the box shows.
                    if (_eventSS125BroadcastCheck.Checked)
                    {
                        subnet = 255;
                        id = 65535;
                    }
                    temp.PushReturnId.Subnet = subnet;
                    temp.PushReturnId.Id = id;
                }
                else if (EventFormatComboIndexToEventFormat(_eventFormatCombo.SelectedIndex) == DataPushConfiguration.format.Z4
                    || EventFormatComboIndexToEventFormat(_eventFormatCombo.SelectedIndex) == DataPushConfiguration.format.Z4_1_LOOP
                    || EventFormatComboIndexToEventFormat(_eventFormatCombo.SelectedIndex) == DataPushConfiguration.format.Z4_PULSED
                    || EventFormatComboIndexToEventFormat(_eventFormatCombo.SelectedIndex) == DataPushConfiguration.format.Z4_1_LOOP_PULSED
                    || EventFormatComboIndexToEventFormat(_eventFormatCombo.SelectedIndex) == DataPushConfiguration.format.Z4_1_LOOP_SPEED)
                {
                    // Unpacks the Z4 value: 65538 gives subnet (byte)(65538 >> 16) = 1 and ID
                    // 65538 & 65535 = 2; the broadcast value 16777215 gives 255 and 65535.
                    int ret = _eventZ4IdBox.FieldValues[0];
                    temp.PushReturnId.Subnet = (byte)(ret >> 16);
                    temp.PushReturnId.Id = ret & 65535;
                }
                requestMsg.EventPushCFG = temp;

                // Interval Parameters
                temp = _retrievedMsg.IntervalPushCFG;
                // Interval settings are written for every format, not only HD.
                temp.PushEnabled = _intervalCheck.Checked;
                temp.OutputPort = (DataPushConfiguration.port)_intervalPortCombo.SelectedIndex;
                temp.DataFormat = IntervalFormatComboIndexToIntervalFormat(_intervalFormatCombo.SelectedIndex);
                // No broadcast override is applied here; the box is expected to already hold
                // 255/65535, which BroadcastCheckStateChanged writes when the check is ticked.
                temp.PushReturnId.Subnet = (byte)_intervalIdBox.FieldValues[subnetIndex];
                temp.PushReturnId.Id = _intervalIdBox.FieldValues[idIndex];
                requestMsg.IntervalPushCFG = temp;

                // Presence Parameters
                temp = _retrievedMsg.PresencePushCFG;
                temp.PushEnabled = _presenceCheck.Checked;
                temp.OutputPort = (DataPushConfiguration.port)_presencePortCombo.SelectedIndex;
                temp.DataFormat = PresenceFormatComboIndexToPresenceFormat(_presenceFormatCombo.SelectedIndex);
                // Only HD (index 0) and Z4 Presence (index 3) change the presence destination;
                // SS105 formats keep the ID read from the device.
                if (_presenceFormatCombo.SelectedIndex == 0)        // HD format
                {
                    temp.PushReturnId.Subnet = (byte)_presenceSS125IdBox.FieldValues[subnetIndex];
                    temp.PushReturnId.Id = _presenceSS125IdBox.FieldValues[idIndex];
                }
                else if (_presenceFormatCombo.SelectedIndex == 3)   // Z4 Presence format
                {
                    // The same unpacking as the event Z4 path.
                    int ret = _presenceZ4IdBox.FieldValues[0];
                    temp.PushReturnId.Subnet = (byte)(ret >> 16);
                    temp.PushReturnId.Id = ret & 65535;
                }
                requestMsg.PresencePushCFG = temp;
                // The return value of Communicate is not checked; success is judged below from
                // ValidResponse and MessageResult.
                requestMsg.Communicate();
                Cursor.Current = Cursors.Default;
                // A write counts as failed if the reply is invalid or carries a non-zero
                // MessageResult. A reply error string is preferred when LastError is set;
                // otherwise the result code is shown.
                if (!requestMsg.ValidResponse || requestMsg.MessageResult > 0)
                {
                    string errString = "";
                    if (requestMsg.LastError != 0)
                        errString = requestMsg.LastErrorString;
                    else
                        errString = SSMHDStrings.STR("Save failed!") + "  Message result: " + requestMsg.MessageResult.ToString();
                    Rectangle screen = new Rectangle(ActualLocation.X, ActualLocation.Y, Width, Height);
                    MessageDlg dlg = new MessageDlg(errString, MessageDlg.Style.RETRYCANCEL, true, screen, null, null);
                    dlg.Text = SSMHDStrings.STR("Error!");
                    dlg.Icon = Icon;
                    // In this Retry/Cancel dialog, DialogResult.Yes is taken as Retry and loops
                    // back to resend; any other result returns false, which keeps the form open in
                    // OKCancelClick.
                    if (dlg.ShowDialog() != DialogResult.Yes)
                    {
                        return false;
                    }
                }
                else
                {
                    // The flash save is sent only after a confirmed write, and its outcome does
                    // not affect the true returned here.
                    StoreConfigToFlash();
                    return true;
                }
            } while (true);
        }

        /// <summary>
        /// Sends a SaveToFlashMsg with a wait cursor. Its result is not checked, so a failed flash
        /// save is not reported to the user.
        /// </summary>
        private void StoreConfigToFlash()
        {
            Cursor.Current = Cursors.WaitCursor;
            SaveToFlashMsg saveMsg = new SaveToFlashMsg();
            saveMsg.Communicate();
            Cursor.Current = Cursors.Default;
        }

        // Data push format conversions
        private int GetComboIndexFromIntervalPushFormat(DataPushConfiguration.format format)
        {
            // Any format not listed falls back to index 4, so the combo still shows a valid
            // selection.
            int ret = 4;

            switch (format)
            {
                // Device HD is shown as index 1 ("HD (legacy)"), while HD_INTERVAL is shown as
                // index 0 ("HD"); the reverse mapping below must keep that pairing.
                case DataPushConfiguration.format.HD:
                    ret = 1;
                    break;
                case DataPushConfiguration.format.SS105_SIMPLE:
                    ret = 2;
                    break;
                case DataPushConfiguration.format.SS105_MULTIDROP:
                    ret = 3;
                    break;
                case DataPushConfiguration.format.RTMS:
                    ret = 4;
                    break;
                case DataPushConfiguration.format.HD_INTERVAL:
                    ret = 0;
                    break;
            }

            return ret;
        }

        private DataPushConfiguration.format IntervalFormatComboIndexToIntervalFormat(int index)
        {
            // Indices outside 0 to 5 leave the default HD_INTERVAL, and index 5 also yields
            // HD_INTERVAL.
            DataPushConfiguration.format ret = DataPushConfiguration.format.HD_INTERVAL;

            switch (index)
            {
                case 0:
                    ret = DataPushConfiguration.format.HD_INTERVAL;
                    break;
                case 1:
                    ret = DataPushConfiguration.format.HD;
                    break;
                case 2:
                    ret = DataPushConfiguration.format.SS105_SIMPLE;
                    break;
                case 3:
                    ret = DataPushConfiguration.format.SS105_MULTIDROP;
                    break;
                case 4:
                    ret = DataPushConfiguration.format.RTMS;
                    break;
                case 5:
                    ret = DataPushConfiguration.format.HD_INTERVAL;
                    break;
            }

            return ret;
        }

        // Event handlers
        private void EventFormatChanged(object sender, EventArgs e)
        {
            // Re-lays out the event destination controls after the format changes, carrying the
            // current destination across between the subnet/ID and packed forms.
            string sId = "";
            string nId = "";
            int id = 0;
            int subnet = 0;
            // The destination is read from whichever box is still visible, since visibility is not
            // switched until further down. When neither box is visible (an SS105 format was
            // showing), the subnet and ID both start as 0.
            if (_eventSS125IdBox.Visible)
            {
                subnet = _eventSS125IdBox.FieldValues[0];
                id = _eventSS125IdBox.FieldValues[1];
            }
            else if (_eventZ4IdBox.Visible)
            {
                int id1 = _eventZ4IdBox.FieldValues[0];
                subnet = id1 >> 16;
                id = id1 & 65535;
            }
            sId = subnet.ToString();
            nId = id.ToString();
            sId = sId.PadLeft(3, '0');
            nId = nId.PadLeft(5, '0');

            // For any format that has a destination, both boxes are rewritten from the carried
            // pair. For example, "001/00002" carried into the packed box becomes (1 << 16) + 2 =
            // 65538, padded to "00065538".
            if (EventFormatComboIndexToEventFormat(_eventFormatCombo.SelectedIndex) == DataPushConfiguration.format.HD
                || EventFormatComboIndexToEventFormat(_eventFormatCombo.SelectedIndex) == DataPushConfiguration.format.Z1_ACTIVE_ALIGNMENT
                || EventFormatComboIndexToEventFormat(_eventFormatCombo.SelectedIndex) == DataPushConfiguration.format.Z1_ALL_ALIGNMENT
                || EventFormatComboIndexToEventFormat(_eventFormatCombo.SelectedIndex) == DataPushConfiguration.format.Z1_UNBOUND_ALIGNMENT
                || EventFormatComboIndexToEventFormat(_eventFormatCombo.SelectedIndex) == DataPushConfiguration.format.Z4
                || EventFormatComboIndexToEventFormat(_eventFormatCombo.SelectedIndex) == DataPushConfiguration.format.Z4_1_LOOP
                || EventFormatComboIndexToEventFormat(_eventFormatCombo.SelectedIndex) == DataPushConfiguration.format.Z4_PULSED
                || EventFormatComboIndexToEventFormat(_eventFormatCombo.SelectedIndex) == DataPushConfiguration.format.Z4_1_LOOP_PULSED
                || EventFormatComboIndexToEventFormat(_eventFormatCombo.SelectedIndex) == DataPushConfiguration.format.Z4_1_LOOP_SPEED)
            {
                _eventSS125IdBox.InputString = sId + @"/" + nId;
                // If the carried ID is 65535, the subnet/ID box is normalised to 255/65535 and
                // locked with broadcast ticked.
                if (_eventSS125IdBox.FieldValues[1] == 65535)
                {
                    _eventSS125IdBox.InputString = @"255/65535";
                    _eventSS125IdBox.Enabled = false;
                    _eventSS125BroadcastCheck.Checked = true;
                }
                int ret = subnet << 16;
                ret = ret + id;
                nId = ret.ToString().PadLeft(8, '0');
                _eventZ4IdBox.InputString = nId;
                // When the packed value equals 16777215, both boxes are set to their broadcast
                // forms and the packed broadcast check is ticked.
                if (_eventZ4IdBox.FieldValues[0] == 16777215)
                {
                    _eventSS125IdBox.InputString = @"255/65535";
                    _eventZ4IdBox.Enabled = false;
                    _eventZ4BroadcastCheck.Checked = true;
                }
            }
            // Enabled state and broadcast checks are synchronised from the box contents for every
            // format; unticking a broadcast check here re-enables its box through
            // BroadcastCheckStateChanged.
            if (_eventSS125IdBox.FieldValues[1] == 65535)
            {
                _eventSS125IdBox.Enabled = false;
                _eventSS125BroadcastCheck.Checked = true;
            }
            else
            {
                _eventSS125IdBox.Enabled = true;
                _eventSS125BroadcastCheck.Checked = false;
            }
            if (_eventZ4IdBox.FieldValues[0] == 16777215)
            {
                _eventZ4IdBox.Enabled = false;
                _eventZ4BroadcastCheck.Checked = true;
            }
            else
            {
                _eventZ4IdBox.Enabled = true;
                _eventZ4BroadcastCheck.Checked = false;
            }
            // The old flag is kept so that Refresh runs only when the Destination and Broadcast
            // labels need to appear or disappear.
            bool preState = _useEventDestination;
            if (EventFormatComboIndexToEventFormat(_eventFormatCombo.SelectedIndex) == DataPushConfiguration.format.HD
                || EventFormatComboIndexToEventFormat(_eventFormatCombo.SelectedIndex) == DataPushConfiguration.format.Z1_ACTIVE_ALIGNMENT
                || EventFormatComboIndexToEventFormat(_eventFormatCombo.SelectedIndex) == DataPushConfiguration.format.Z1_ALL_ALIGNMENT
                || EventFormatComboIndexToEventFormat(_eventFormatCombo.SelectedIndex) == DataPushConfiguration.format.Z1_UNBOUND_ALIGNMENT)
            {
                // HD and Z1 formats show the subnet/ID controls, Z4 formats show the packed-ID
                // controls, and SS105 formats show neither.
                _eventSS125IdBox.Visible = true;
                _eventSS125BroadcastCheck.Visible = true;
                _eventZ4IdBox.Visible = false;
                _eventZ4BroadcastCheck.Visible = false;
            }
            else if (EventFormatComboIndexToEventFormat(_eventFormatCombo.SelectedIndex) == DataPushConfiguration.format.Z4
                || EventFormatComboIndexToEventFormat(_eventFormatCombo.SelectedIndex) == DataPushConfiguration.format.Z4_1_LOOP
                || EventFormatComboIndexToEventFormat(_eventFormatCombo.SelectedIndex) == DataPushConfiguration.format.Z4_PULSED
                || EventFormatComboIndexToEventFormat(_eventFormatCombo.SelectedIndex) == DataPushConfiguration.format.Z4_1_LOOP_PULSED
                || EventFormatComboIndexToEventFormat(_eventFormatCombo.SelectedIndex) == DataPushConfiguration.format.Z4_1_LOOP_SPEED)
            {
                _eventZ4IdBox.Visible = true;
                _eventZ4BroadcastCheck.Visible = true;
                _eventSS125IdBox.Visible = false;
                _eventSS125BroadcastCheck.Visible = false;
            }
            else
            {
                _eventSS125IdBox.Visible = false;
                _eventSS125BroadcastCheck.Visible = false;
                _eventZ4IdBox.Visible = false;
                _eventZ4BroadcastCheck.Visible = false;
            }
            _useEventDestination = false;
            // Index 0 (HD) and every index above 2 (the Z4 and Z1 entries) have a destination;
            // indices 1 and 2 (the SS105 formats) do not.
            if (_eventFormatCombo.SelectedIndex == 0 ||
                _eventFormatCombo.SelectedIndex > 2)
            { _useEventDestination = true; }
            // Refresh repaints the tab so EventTabPaint adds or removes the destination labels.
            if (_useEventDestination != preState)
            {
                Refresh();
            }
        }

        private void IntervalFormatComboSelectedIndexChanged(object sender, EventArgs e)
        {
            // Only the two HD entries (indices 0 and 1) use a destination on the interval tab.
            bool preState = _useIntervalDestination;
            if (_intervalFormatCombo.SelectedIndex == 0 ||
                _intervalFormatCombo.SelectedIndex == 1)
            {
                _intervalIdBox.Visible = true;
                _intervalIdBox.Visible = true;
                _intervalBroadcastCheck.Visible = true;
                // If broadcast was already ticked, the subnet the user typed is kept and only the
                // ID is forced to 65535. For example, a subnet field of "012" becomes "012/65535".
                if (_intervalBroadcastCheck.CheckState == CheckState.Checked)
                {
                    _intervalIdBox.Enabled = false;
                    _intervalIdBox.InputString = _intervalIdBox.FieldStrings[0] + @"/65535";
                }
                else
                {
                    _intervalIdBox.Enabled = true;
                }
                // Both HD entries show the destination labels; every other interval format hides
                // the box and its labels.
                _useIntervalDestination = true;
            }
            else
            {
                _intervalIdBox.Visible = false;
                _intervalBroadcastCheck.Visible = false;
                _useIntervalDestination = false;
            }
            // A repaint is needed only when label visibility changes.
            if (_useIntervalDestination != preState)
            {
                Refresh();
            }
        }

        private void PresenceFormatComboSelectedIndexChanged(object sender, EventArgs e)
        {
            // Mirrors EventFormatChanged for the presence tab: it carries the current destination
            // between the subnet/ID and packed boxes, then shows the box that fits the new format.
            string sId = "";
            string nId = "";
            int id = 0;
            int subnet = 0;
            // The source box is chosen before visibility changes; with neither visible (an SS105
            // format was showing), the carried pair is 0 and 0.
            if (_presenceSS125IdBox.Visible)
            {
                subnet = _presenceSS125IdBox.FieldValues[0];
                id = _presenceSS125IdBox.FieldValues[1];
            }
            else if (_presenceZ4IdBox.Visible)
            {
                int id1 = _presenceZ4IdBox.FieldValues[0];
                subnet = id1 >> 16;
                id = id1 & 65535;
            }
            sId = subnet.ToString();
            nId = id.ToString();
            sId = sId.PadLeft(3, '0');
            nId = nId.PadLeft(5, '0');
            // Index 0 and index 3 take this branch; indices 1 and 2 (SS105) keep the boxes'
            // current contents.
            if (_presenceFormatCombo.SelectedIndex == 0 ||
                _presenceFormatCombo.SelectedIndex > 2)
            {
                _presenceSS125IdBox.InputString = sId + @"/" + nId;
                if (_presenceSS125IdBox.FieldValues[1] == 65535)
                {
                    _presenceSS125IdBox.InputString = @"255/65535";
                    _presenceSS125IdBox.Enabled = false;
                    _presenceSS125BroadcastCheck.Checked = true;
                }
                // Packs the pair for the Z4 box: subnet 255 and ID 65535 give 16777215, which
                // locks both boxes in their broadcast forms.
                int ret = subnet << 16;
                ret = ret + id;
                nId = ret.ToString().PadLeft(8, '0');
                _presenceZ4IdBox.InputString = nId;
                if (_presenceZ4IdBox.FieldValues[0] == 16777215)
                {
                    _presenceSS125IdBox.InputString = @"255/65535";
                    _presenceZ4IdBox.Enabled = false;
                    _presenceZ4BroadcastCheck.Checked = true;
                }
            }
            // Enabled state and broadcast checks are synchronised from the box contents on every
            // change, as on the event tab.
            if (_presenceSS125IdBox.FieldValues[1] == 65535)
            {
                _presenceSS125IdBox.Enabled = false;
                _presenceSS125BroadcastCheck.Checked = true;
            }
            else
            {
                _presenceSS125IdBox.Enabled = true;
                _presenceSS125BroadcastCheck.Checked = false;
            }
            if (_presenceZ4IdBox.FieldValues[0] == 16777215)
            {
                _presenceZ4IdBox.Enabled = false;
                _presenceZ4BroadcastCheck.Checked = true;
            }
            else
            {
                _presenceZ4IdBox.Enabled = true;
                _presenceZ4BroadcastCheck.Checked = false;
            }
            bool preState = _usePresenceDestination;
            // Index 3 shows the packed-ID controls, index 0 shows the subnet/ID controls, and the
            // SS105 indices show neither.
            if (_presenceFormatCombo.SelectedIndex == 3)
            {
                _presenceSS125IdBox.Visible = false;
                _presenceSS125BroadcastCheck.Visible = false;
                _presenceZ4IdBox.Visible = true;
                _presenceZ4BroadcastCheck.Visible = true;
            }
            else if (_presenceFormatCombo.SelectedIndex == 0)
            {
                _presenceSS125IdBox.Visible = true;
                _presenceSS125BroadcastCheck.Visible = true;
                _presenceZ4IdBox.Visible = false;
                _presenceZ4BroadcastCheck.Visible = false;
            }
            else
            {
                _presenceSS125IdBox.Visible = false;
                _presenceSS125BroadcastCheck.Visible = false;
                _presenceZ4IdBox.Visible = false;
                _presenceZ4BroadcastCheck.Visible = false;
            }
            // Only HD and Z4 Presence draw the Destination and Broadcast labels; Refresh runs only
            // when that changes.
            _usePresenceDestination = false;
            if (_presenceFormatCombo.SelectedIndex == 0 ||
                _presenceFormatCombo.SelectedIndex == 3)
            { _usePresenceDestination = true; }
            if (_usePresenceDestination != preState)
            {
                Refresh();
            }
        }

        private int EventFormatToEventFormatComboIndex(DataPushConfiguration.format format)
        {
            // Formats not listed, including interval-only ones, map to index 0 (HD). The Z1
            // results 8 to 10 exceed the initial eight items, which is why FetchPushInformation
            // appends the Z1 items when it sees them.
            int ret = 0;

            switch (format)
            {
                case DataPushConfiguration.format.HD:
                    ret = 0;
                    break;
                case DataPushConfiguration.format.SS105_SIMPLE:
                    ret = 1;
                    break;
                case DataPushConfiguration.format.SS105_MULTIDROP:
                    ret = 2;
                    break;
                case DataPushConfiguration.format.Z4:
                    ret = 3;
                    break;
                case DataPushConfiguration.format.Z4_1_LOOP:
                    ret = 4;
                    break;
                case DataPushConfiguration.format.Z4_PULSED:
                    ret = 5;
                    break;
                case DataPushConfiguration.format.Z4_1_LOOP_PULSED:
                    ret = 6;
                    break;
                case DataPushConfiguration.format.Z4_1_LOOP_SPEED:
                    ret = 7;
                    break;
                case DataPushConfiguration.format.Z1_ALL_ALIGNMENT:
                    ret = 8;
                    break;
                case DataPushConfiguration.format.Z1_ACTIVE_ALIGNMENT:
                    ret = 9;
                    break;
                case DataPushConfiguration.format.Z1_UNBOUND_ALIGNMENT:
                    ret = 10;
                    break;
            }

            return ret;
        }

        private DataPushConfiguration.format EventFormatComboIndexToEventFormat(int index)
        {
            // The inverse of EventFormatToEventFormatComboIndex; an index outside 0 to 10, such as
            // -1 when nothing is selected, yields HD.
            DataPushConfiguration.format ret = DataPushConfiguration.format.HD;

            switch (index)
            {
                case 0:
                    ret = DataPushConfiguration.format.HD;
                    break;
                case 1:
                    ret = DataPushConfiguration.format.SS105_SIMPLE;
                    break;
                case 2:
                    ret = DataPushConfiguration.format.SS105_MULTIDROP;
                    break;
                case 3:
                    ret = DataPushConfiguration.format.Z4;
                    break;
                case 4:
                    ret = DataPushConfiguration.format.Z4_1_LOOP;
                    break;
                case 5:
                    ret = DataPushConfiguration.format.Z4_PULSED;
                    break;
                case 6:
                    ret = DataPushConfiguration.format.Z4_1_LOOP_PULSED;
                    break;
                case 7:
                    ret = DataPushConfiguration.format.Z4_1_LOOP_SPEED;
                    break;
                case 8:
                    ret = DataPushConfiguration.format.Z1_ALL_ALIGNMENT;
                    break;
                case 9:
                    ret = DataPushConfiguration.format.Z1_ACTIVE_ALIGNMENT;
                    break;
                case 10:
                    ret = DataPushConfiguration.format.Z1_UNBOUND_ALIGNMENT;
                    break;
            }

            return ret;
        }

        private int PresenceFormatToPresenceFormatComboIndex(DataPushConfiguration.format format)
        {
            // Any format other than the four presence formats maps to index 0 (HD).
            int ret = 0;

            switch (format)
            {
                case DataPushConfiguration.format.HD:
                    ret = 0;
                    break;
                case DataPushConfiguration.format.SS105_SIMPLE:
                    ret = 1;
                    break;
                case DataPushConfiguration.format.SS105_MULTIDROP:
                    ret = 2;
                    break;
                case DataPushConfiguration.format.Z4_PRESENCE:
                    ret = 3;
                    break;
            }

            return ret;
        }

        private DataPushConfiguration.format PresenceFormatComboIndexToPresenceFormat(int index)
        {
            // The inverse of PresenceFormatToPresenceFormatComboIndex; an index outside 0 to 3
            // yields HD.
            DataPushConfiguration.format ret = DataPushConfiguration.format.HD;

            switch (index)
            {
                case 0:
                    ret = DataPushConfiguration.format.HD;
                    break;
                case 1:
                    ret = DataPushConfiguration.format.SS105_SIMPLE;
                    break;
                case 2:
                    ret = DataPushConfiguration.format.SS105_MULTIDROP;
                    break;
                case 3:
                    ret = DataPushConfiguration.format.Z4_PRESENCE;
                    break;
            }

            return ret;
        }

        private void BroadcastCheckStateChanged(object sender, EventArgs e)
        {
            // Finds the ID box that belongs to the changed check. Ticking it locks the box and
            // writes the broadcast value (255/65535, or 16777215 for the packed boxes); unticking
            // it only re-enables the box and leaves the broadcast value in place for the user to
            // edit.
            if (sender == _eventSS125BroadcastCheck)
            {
                if (_eventSS125BroadcastCheck.CheckState == CheckState.Checked)
                {
                    _eventSS125IdBox.Enabled = false;
                    _eventSS125IdBox.InputString = @"255/65535";
                }
                else
                {
                    // Unticking does not restore the previous destination; the box keeps 255/65535
                    // until the user changes it.
                    _eventSS125IdBox.Enabled = true;
                }
            }
            if (sender == _eventZ4BroadcastCheck)
            {
                if (_eventZ4BroadcastCheck.CheckState == CheckState.Checked)
                {
                    _eventZ4IdBox.Enabled = false;
                    // The packed broadcast value 16777215 unpacks to subnet 255 and ID 65535 when
                    // StorePushInformation writes it.
                    _eventZ4IdBox.InputString = "16777215";
                }
                else
                {
                    _eventZ4IdBox.Enabled = true;
                }
            }
            if (sender == _intervalBroadcastCheck)
            {
                if (_intervalBroadcastCheck.CheckState == CheckState.Checked)
                {
                    _intervalIdBox.Enabled = false;
                    // StorePushInformation writes the interval box's fields as they are, so this
                    // text is what sends the broadcast destination for the interval tab.
                    _intervalIdBox.InputString = @"255/65535";
                }
                else
                {
                    _intervalIdBox.Enabled = true;
                }
            }
            if (sender == _presenceSS125BroadcastCheck)
            {
                if (_presenceSS125BroadcastCheck.CheckState == CheckState.Checked)
                {
                    _presenceSS125IdBox.Enabled = false;
                    _presenceSS125IdBox.InputString = @"255/65535";
                }
                else
                {
                    _presenceSS125IdBox.Enabled = true;
                }
            }
            if (sender == _presenceZ4BroadcastCheck)
            {
                if (_presenceZ4BroadcastCheck.CheckState == CheckState.Checked)
                {
                    _presenceZ4IdBox.Enabled = false;
                    _presenceZ4IdBox.InputString = "16777215";
                }
                else
                {
                    _presenceZ4IdBox.Enabled = true;
                }
            }
        }

        private void LabelMouseDown(MouseEventArgs e, int uID)
        {
            // Forwards a label mouse-down to the page of the currently selected tab, passing the
            // uID through unchanged; any other SelectedIndex, such as -1, is ignored.
            switch (_tabCtrl.SelectedIndex)
            {
                case 0:
                    _eventTab.LabelMouseDown(e, uID);
                    break;
                case 1:
                    _intervalTab.LabelMouseDown(e, uID);
                    break;
                case 2:
                    _presenceTab.LabelMouseDown(e, uID);
                    break;
            }
        }

        private void LabelMouseUp(MouseEventArgs e, int uID)
        {
            // Forwards a label mouse-up the same way, so down and up reach the same page as long
            // as the selected tab has not changed in between.
            switch (_tabCtrl.SelectedIndex)
            {
                case 0:
                    _eventTab.LabelMouseUp(e, uID);
                    break;
                case 1:
                    _intervalTab.LabelMouseUp(e, uID);
                    break;
                case 2:
                    _presenceTab.LabelMouseUp(e, uID);
                    break;
            }
        }
    }
}
