/*
 * Builds and drives a connection menu panel. It has a clickable status text that acts as the
 * Connect button, three buttons that choose a serial, network (Cloud) or virtual connection, and
 * the input controls for each of those types. LoadControls creates every control once, and again
 * after Zoom. On later calls it only shows, hides and restates controls and labels for the chosen
 * type. The WxCommSettings property moves values between those controls and a cached settings
 * struct, which is held until the controls exist. The ConnectionState setter locks or unlocks the
 * inputs, and image clicks, virtual property changes and file choices are passed on through
 * events.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using WxCommunication;
using static WxCommunication.SerialComm;
using HDProtocol;
using LorvoRa;
using SSMHDLanguage;

namespace SSMHDCommunication
{
    /// <summary>
    /// The Strings and Images item lists, AddString, AddImage, State, _bitmap and the item events
    /// are not declared here, so they come from TextImagePanel. Items are read from those lists by
    /// cast, changed, then stored back at the same index, and that pattern repeats throughout this
    /// class.
    /// </summary>
    public class ConnectMenuPanel: TextImagePanel
    {
        private string[] _versionArr = new string[] {"20060504",
                                            "20070411",
                                            "20101223",
                                            "20150309"};
        #region // Members
        /// <summary>
        /// The port selector's items are "Search" followed by the sorted serial port names.
        /// RetrieveCOMPortsFromRegistry refills them whenever the combo gains focus or COMPorts is
        /// read.
        /// </summary>
        public CALDAVIOBaseComboBox _portCombo;
        /// <summary>
        /// The order of the items added in LoadControls ("Search", then 9600 up to 115200 bps) is
        /// the index mapping that both halves of WxCommSettings rely on. Adding or reordering items
        /// means changing both switch statements.
        /// </summary>
        public CALDAVIOBaseComboBox _baudCombo;

        /// <summary>
        /// Index 0 is "None" and index 1 is "Hardware". The combo stays hidden until the
        /// FlowControlExpand icon is pressed, and any type change hides it again.
        /// </summary>
        private CALDAVIOBaseComboBox _flowControlCombo;
        /// <summary>
        /// A single timeout field, read through FieldValues[0]. The same box serves serial and
        /// network connections, and its value is routed to the matching HDDriver timeout by the
        /// settings getter.
        /// </summary>
        private IncDecBox _timeoutBox;

        /// <summary>
        /// The network address text is copied unchanged into _netAddress.AddressString. No format
        /// check is made in this class.
        /// </summary>
        private CALDAVIOBaseTextBox _ipAddrBox;
        /// <summary>
        /// The TCP port field starts at 10001 and is read through FieldValues[0] into
        /// _portNum.Port.
        /// </summary>
        private IncDecBox _tcpPortBox;
        
        /// <summary>
        /// Holds the virtual sensor file path. It is read back into HDDriver.VirtualSensorFile
        /// whenever the settings are read while the type is Virtual.
        /// </summary>
        private BrowseCtrl _virtualBrowse;
        /// <summary>
        /// The traffic style selector: index 0 "Pattern", index 1 "Random". It mirrors
        /// _virtualFileProperties._style in both directions.
        /// </summary>
        private CALDAVIOBaseComboBox _styleCombo;
        /// <summary>
        /// The traffic flow selector: indices 0 to 2 for "Light", "Medium" and "Heavy", mirrored
        /// into _virtualFileProperties._flow.
        /// </summary>
        private CALDAVIOBaseComboBox _flowCombo;
        /// <summary>
        /// Average speed input. Its change event stores the new integer value in
        /// _virtualFileProperties._aveSpeed.
        /// </summary>
        private IncDecBox _aveVirtualSpeed;
        /// <summary>
        /// Speed units selector: index 0 "mph", index 1 "kph", mirrored into
        /// _virtualFileProperties._aveSpeedUnits.
        /// </summary>
        private CALDAVIOBaseComboBox _speedUnitsCombo;
        /// <summary>
        /// Index 0 means an isolated sensor and index 1 a multi-drop network. The selection
        /// controls whether the Sensor ID box, its label and the sensor search icon are usable.
        /// </summary>
        private CALDAVIOBaseComboBox _installationTypeCombo;
        /// <summary>
        /// A two-field "net/id" box. FieldValues[0] is the network number and FieldValues[1] the
        /// sensor ID, and both are read by the settings getter for multi-drop installs.
        /// </summary>
        private IncDecBox _idBox;

        /// <summary>
        /// False until LoadControls has built the controls, and reset to false by Zoom to force a
        /// rebuild. The WxCommSettings accessors and InstallationTypeSelectionChanged test it to
        /// avoid touching controls or items that do not exist yet.
        /// </summary>
        private bool _loaded;
        
        /// <summary>
        /// A child control created once in the constructor and kept across rebuilds. It owns the
        /// connection state and status text, and its mouse events are forwarded to this panel.
        /// </summary>
        private ConnectAnimationPanel _animationPanel;
        /// <summary>
        /// The hit area for the Connect click, in panel coordinates. It is recomputed from the
        /// drawn status text each time that text is rebuilt or changed.
        /// </summary>
        private Rectangle _connectRect;
        /// <summary>
        /// Set by a left press inside _connectRect and cleared by the next release. While it is
        /// set, OnMouseUp takes the release for itself and OnPaint draws the pressed fill.
        /// </summary>
        private bool _connectRectMouseDown;

        /// <summary>
        /// The cached virtual traffic settings. They seed the virtual controls, and the change
        /// handlers update them before raising VirtualFilePropsChanged.
        /// </summary>
        private VirtualFileProperties _virtualFileProperties;
        /// <summary>
        /// The cached connection settings. Before the controls exist they are the only copy.
        /// Afterwards each read of WxCommSettings refreshes them from the controls.
        /// </summary>
        private WxCommPort.WxCommSettingsStruct _wxCommSettings;
		#endregion

		#region // Constructor
		/// <summary>
		/// Only the panel's look, a first status label and the animation panel are set up here. The
		/// input controls are created later by LoadControls, which clears Strings and adds the
		/// status label again.
		/// </summary>
		public ConnectMenuPanel(): base()
        {
            UseRefPt = true;
            Rect = new Rectangle(9,6,218,258);

            // This value is only a placeholder, replaced below once the label's drawn width is
            // known.
            _connectRect = BaseGlobals.MultiAdjust(142,5,61,42,true,true,false);
            _connectRectMouseDown = false;

            BorderWidth = 1;
            BorderColorEnabled = Color.FromArgb(85,85,85);
            CropBackgroundImage = true;
            BackgroundImageEnabled = BackgroundImageType.NormalOnly;
            ShowBackgroundImage = true;
            BackgroundFillMouseDown = Color.FromArgb(234,171,0);
            Clickable = true;
            
            // A press on an image item toggles the expand and hide icon pairs. A full click
            // selects a connection type or raises the matching event.
            PanelImageItemMouseDown += new PanelImageItemEvent(ConnectImageItemMouseDown);
            PanelImageItemMouseUp += new PanelImageItemEvent(ConnectImageItemMouseUp);
            PanelImageItemClick += new PanelImageItemEvent(ConnectMenuImageItemClicked);

            // The same status label that LoadControls rebuilds as Strings[0], with the same font,
            // rectangle and alignment.
            StringPanelItem stringL = new StringPanelItem(
                new CALDAVIOBaseLabel{Text = SSMHDStrings.STR("Connect"),
                                TextFont = new Font("Tahoma",9,FontStyle.Bold),
                                TextRect = new Rectangle(6,30,193,16),
                                ShowDots = true,TextAlign = CALDAVIOBaseLabel.Alignment.MiddleCenter},
                Color.White,Color.White,Color.White);
            stringL.MouseDownColor = Color.Black;
            stringL.ShowClickRect = true;
            AddString(stringL);
            
            // A Graphics object from the panel is needed to measure where the label text is
            // actually drawn.
            Graphics g = CreateGraphics();
            Rectangle strRect = stringL.Label.GetDrawRect(g,false);
            // The same calculation appears in LoadControls and in the ConnectionState setter. All
            // three must agree, or the clickable area and the repainted area drift apart.
            _connectRect = new Rectangle(strRect.Left,BaseGlobals.MultiAdjust(5,true,true),strRect.Width,BaseGlobals.MultiAdjust(42,true,true));

            _loaded = false;

            // Its handlers convert child coordinates to panel coordinates, so a press on the
            // animation counts as a press on the Connect area when it falls inside _connectRect.
            _animationPanel = new ConnectAnimationPanel(true);
            _animationPanel.MouseDown += new MouseEventHandler(AnimationPanelMouseDown);
            _animationPanel.MouseUp += new MouseEventHandler(AnimationPanelMouseUp);
		}
		#endregion

		#region // Properties
		#region // Protocol Settings
		/// <summary>
		/// The handler receives the complete traffic settings struct, not only the field that
		/// changed.
		/// </summary>
		public delegate void UpdateVirtualFileProperties(VirtualFileProperties props);

		/// <summary>
		/// Raised by OnMouseUp with the release point in panel coordinates, only when both press
		/// and release fall inside _connectRect.
		/// </summary>
		public event PanelEvent ConnectClick;
        /// <summary>
        /// These image events are raised from ConnectMenuImageItemClicked with the item name and
        /// its index in Images. The Serial, Cloud and Virtual events fire only when the type
        /// actually changes.
        /// </summary>
        public event PanelImageItemEvent SerialClick;
        public event PanelImageItemEvent CloudClick;
        public event PanelImageItemEvent VirtualClick;
        public event PanelImageItemEvent PhoneBookClick;
        public event PanelImageItemEvent PassKeyClick;
        public event PanelImageItemEvent ErrorLogClick;
        public event PanelImageItemEvent SensorSearchClick;
        public event PanelImageItemEvent AdvancedSettingsClick;

        /// <summary>
        /// Raised after any of the four virtual traffic controls changes, carrying the updated
        /// cached struct.
        /// </summary>
        public event UpdateVirtualFileProperties VirtualFilePropsChanged;
        /// <summary>
        /// Raised with null event data after an accepted file dialog chooses a file that differs
        /// from the driver's current one.
        /// </summary>
        public event EventHandler VirtualSensorFilenameChanged;

        /// <summary>
        /// LoadControls sets this, and so does the WxCommSettings setter. The setter only records
        /// the type and does not show or hide any controls for it.
        /// </summary>
        public CommType ConnectionType { get; set; }
        /// <summary>
        /// The value is stored in the animation panel, so reads always reflect the panel's own
        /// state. The setter keeps this panel's controls, labels and type buttons in step with it.
        /// </summary>
        public CommStatus ConnectionState
        {
            get
            {
                return _animationPanel.ConnectionState;
            }
            set
            {
                // Capture the previous state before assigning it. Everything after this only runs
                // when the state actually changes, so setting the same value twice costs nothing.
                CommStatus connectionState = _animationPanel.ConnectionState;
                _animationPanel.ConnectionState = value;
                if (connectionState != value)
                {
                    // Rebuilding the controls first puts every label back into its Normal or
                    // Disabled state for the current type. EnableInputs can then switch only the
                    // active labels to Selected.
                    LoadControls(ConnectionType);
                    if (ConnectionState != CommStatus.disconnected)
                    {
                        EnableInputs(false);
                    }
                    else
                    {
                        EnableInputs(true);
                    }
                    
                    // Index 0 is always the status label, because LoadControls clears Strings and
                    // adds this label first. The item is written back so the stored entry carries
                    // the new text.
                    StringPanelItem statusItem = (StringPanelItem)Strings[0];
                    statusItem.Label.Text = _animationPanel.StatusString;
                    Strings[0] = statusItem;

                    // Set CommType Item States
                    bool update = false;
                    // Each connection type button is Normal while disconnected. While connected,
                    // only the active type's button stays Normal and the other two become
                    // Selected. For example, when connected over Cloud, Serial and Virtual turn
                    // Selected and Cloud stays Normal.
                    ImagePanelItem item = new ImagePanelItem();
                    for (int i = 0; i < Images.Count; i++)
                    {
                        item = (ImagePanelItem)Images[i];
                        // The three branches below apply the same rule, each to its own button
                        // name and matching CommType.
                        if (item.Name == "Serial")
                        {
                            if (ConnectionState == CommStatus.disconnected || ConnectionType == CommType.Serial)
                            {
                                if (item.State != ItemState.Normal)
                                {
                                    item.State = ItemState.Normal;
                                    update = true;
                                }
                            }
                            else
                            {
                                if (item.State != ItemState.Selected)
                                {
                                    item.State = ItemState.Selected;
                                    update = true;
                                }
                            }
                        }   
                        else if (item.Name == "Cloud")
                        {
                            if (ConnectionState == CommStatus.disconnected || ConnectionType == CommType.Cloud)
                            {
                                if (item.State != ItemState.Normal)
                                {
                                    item.State = ItemState.Normal;
                                    update = true;
                                }
                            }
                            else
                            {
                                if (item.State != ItemState.Selected)
                                {
                                    item.State = ItemState.Selected;
                                    update = true;
                                }
                            }
                        }
                        else if (item.Name == "Virtual")
                        {
                            if (ConnectionState == CommStatus.disconnected || ConnectionType == CommType.Virtual)
                            {
                                if (item.State != ItemState.Normal)
                                {
                                    item.State = ItemState.Normal;
                                    update = true;
                                }
                            }
                            else
                            {
                                if (item.State != ItemState.Selected)
                                {
                                    item.State = ItemState.Selected;
                                    update = true;
                                }
                            }
                        }

                        // Only repaint an icon whose state really changed, then reset the flag for
                        // the next item.
                        if (update)
                        {
                            Images[i] = item;
                            Invalidate(((ImagePanelItem)Images[i]).GetImageRect());
                            update = false;
                        }
                    }

                    // Update Serial Settings
                    if (connectionState == CommStatus.connected || connectionState == CommStatus.noresponse)
                    {
                        if (value == CommStatus.disconnected)
                        {
                            if (ConnectionType == CommType.Serial || ConnectionType == CommType.Cloud)
                            {
                                if (_wxCommSettings._targetNet == TargetNetwork.Multidrop)
                                {
                                    try
                                    {
                                        // The device id is expected as "net/id". For example,
                                        // "3/1024" gives DestNet 3 and DestID 1024. Any split or
                                        // parse failure is swallowed, so the driver and the ID box
                                        // keep their previous values.
                                        string[] idStrArr = CommJob._connectionInfo._deviceId.Split('/');
                                        HDDriver.DestID = UInt16.Parse(idStrArr[1]);
                                        HDDriver.DestNet = byte.Parse(idStrArr[0]);
                                        _idBox.InputString = CommJob._connectionInfo._deviceId;
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                        }
                    }

                    // The status text may have changed width. Invalidate the old hit area,
                    // recompute it from the new text's drawn bounds, and invalidate the new area
                    // too.
                    Invalidate(_connectRect);
                    // The new status text can have a different width, so its drawn bounds are
                    // measured again with a fresh Graphics.
                    Graphics g = CreateGraphics();
                    Rectangle strRect = statusItem.Label.GetDrawRect(g, false);
                    _connectRect = new Rectangle(strRect.Left, BaseGlobals.MultiAdjust(5, true, true), strRect.Width, BaseGlobals.MultiAdjust(42, true, true));
                    Invalidate(_connectRect);
                }
            }
        }
        /// <summary>
        /// Until LoadControls has built the controls (_loaded false), the getter returns the cached
        /// struct and the setter only stores it. LoadControls applies the stored value once the
        /// controls exist.
        /// </summary>
        public WxCommPort.WxCommSettingsStruct WxCommSettings
        {
            // Before loading, the cached struct is returned as it is. After loading, every read
            // rebuilds it from the controls and, as side effects, sets DestNet and DestID on this
            // panel and updates the HDDriver timeouts and virtual file.
            get
            {
                if (_loaded)
                {
                    // The type comes from ConnectionType, not the struct, so a type switched
                    // through LoadControls is always reported.
                    _wxCommSettings._portType = ConnectionType;
                    // The port name is stored untranslated, so a translated "Search" entry is
                    // saved as the plain "Search".
                    _wxCommSettings._portName = GetPortComboTextUntranslated();
                    // The indices follow the order of items added to _baudCombo in LoadControls,
                    // with 0 being "Search". An unknown index is treated as unspecified, so the
                    // baud rate is searched for.
                    switch(_baudCombo.SelectedIndex)
                    {
                        case 0:  _wxCommSettings._portBaud = Baud.UNSPECIFIED; break;
                        case 1:  _wxCommSettings._portBaud = Baud.BAUD9600; break;
                        case 2:  _wxCommSettings._portBaud = Baud.BAUD19200; break;
                        case 3:  _wxCommSettings._portBaud = Baud.BAUD38400; break;
                        case 4:  _wxCommSettings._portBaud = Baud.BAUD57600; break;
                        case 5:  _wxCommSettings._portBaud = Baud.BAUD115200; break;
                        default: _wxCommSettings._portBaud = Baud.UNSPECIFIED; break;
                    }

                    // Isolated sensors use the values 255 and 65535 for DestNet and DestID. Only
                    // the multi-drop choice (index 1) takes the two fields of the Sensor ID box,
                    // for example "3/01024" giving net 3 and ID 1024.
                    _wxCommSettings._targetNet = TargetNetwork.Normal;
                    DestNet = 255;
                    DestID = 65535;
                    if (_installationTypeCombo.SelectedIndex == 1)
                    {
                        _wxCommSettings._targetNet = TargetNetwork.Multidrop;
                        DestNet = (byte)_idBox.FieldValues[0];
                        DestID = (ushort)_idBox.FieldValues[1];
                    }
                    // The same timeout box serves both serial and network connections. The driver
                    // copy is chosen by port type below, so each type keeps its own timeout.
                    _wxCommSettings._rxUserTimeout = _timeoutBox.FieldValues[0];
                    // The receive buffer size and the serial frame (8 data bits, no parity, one
                    // stop bit) are fixed here and cannot be changed in this panel.
                    _wxCommSettings._rxBufSize = 9216;
                    _wxCommSettings._portByteSize = 8;

                    // Only index 1 ("Hardware") maps to RTS handshaking. Everything else means no
                    // flow control.
                    _wxCommSettings._portFlow = Handshake.None;
                    if (_flowControlCombo.SelectedIndex == 1)
                    {
                        _wxCommSettings._portFlow = Handshake.RequestToSend;
                    }

                    _wxCommSettings._portParity = Parity.None;
                    _wxCommSettings._portStopBits = StopBits.One;
                    // The network address and TCP port are read every time, even when the type is
                    // Serial or Virtual and their boxes are hidden.
                    _wxCommSettings._netAddress.AddressString = _ipAddrBox.Text;
                    _wxCommSettings._portNum.Port = _tcpPortBox.FieldValues[0];
                    if (_wxCommSettings._portType == CommType.Virtual)
                    {
                       // Reading the settings for a virtual connection also pushes the browse
                       // control's path into the driver.
                       HDDriver.VirtualSensorFile = _virtualBrowse.FilePath;
                    }

                    // For Virtual, neither branch runs, so _rxTimeout keeps whatever value the
                    // struct already held.
                    if (_wxCommSettings._portType == CommType.Serial)
                    {
                        HDDriver.SerialTimeout = _timeoutBox.FieldValues[0];
                        _wxCommSettings._rxTimeout = HDDriver.SerialTimeout;
                    }
                    if (_wxCommSettings._portType == CommType.Cloud)
                    {
                        HDDriver.NetworkTimeout = _timeoutBox.FieldValues[0];
                        _wxCommSettings._rxTimeout = HDDriver.NetworkTimeout;
                    }
                }

                return _wxCommSettings;
            }
            // Once loaded, the setter pushes the struct's values into the controls. It leaves the
            // cached struct unchanged, because the getter rebuilds that struct anyway.
            set
            {
                if (_loaded)
                {
                    // Only the type is recorded here. Showing or hiding the controls for it still
                    // needs a LoadControls call.
                    ConnectionType = value._portType;
                    // Port names are passed through the translation lookup, so the untranslated
                    // "Search" saved by the getter appears in the user's language.
                    _portCombo.Text = SSMHDStrings.STR(value._portName);
                    // A baud value outside these cases leaves the combo selection unchanged.
                    switch (value._portBaud)
                    {
                        case Baud.UNSPECIFIED: _baudCombo.SelectedIndex = 0; break;
                        case Baud.BAUD9600:    _baudCombo.SelectedIndex =  1; break;
                        case Baud.BAUD19200:   _baudCombo.SelectedIndex =  2; break;
                        case Baud.BAUD38400:   _baudCombo.SelectedIndex =  3; break;
                        case Baud.BAUD57600:   _baudCombo.SelectedIndex =  4; break;
                        case Baud.BAUD115200:  _baudCombo.SelectedIndex =  5; break;
                    }

                    if (value._targetNet == TargetNetwork.Normal)
                    {
                        // An isolated sensor also resets this panel's DestNet and DestID to 255
                        // and 65535, matching what the getter reports.
                        _installationTypeCombo.SelectedIndex = 0;
                        DestNet = 255;
                        DestID = 65535;
                    }
                    else
                    {
                        _installationTypeCombo.SelectedIndex = 1;
                        // The multi-drop ID box is filled from this panel's DestNet and DestID,
                        // not from the incoming struct.
                        _idBox.InputString = DestNet.ToString()+ "/" + DestID.ToString();
                    }

                    // The timeout box is filled from the driver's timeout for the type, not from
                    // the struct's _rxTimeout. For example, a driver serial timeout of 500 shows
                    // as "500" when the incoming type is Serial.
                    if (value._portType == CommType.Serial)
                    {
                        _timeoutBox.InputString = HDDriver.SerialTimeout.ToString();
                    }
                    if (value._portType == CommType.Cloud)
                    {
                        _timeoutBox.InputString = HDDriver.NetworkTimeout.ToString();
                    }

                    // Only RequestToSend maps to "Hardware". Every other handshake value selects
                    // "None", so a round trip through the getter turns it into Handshake.None.
                    if (value._portFlow == Handshake.RequestToSend)
                    {
                        _flowControlCombo.SelectedIndex = 1;
                    }
                    else
                    {
                        _flowControlCombo.SelectedIndex = 0;
                    }

                    // The network address and TCP port boxes are always refreshed, whatever the
                    // connection type.
                    _ipAddrBox.Text = value._netAddress.AddressString;
                    _tcpPortBox.InputString = value._portNum.Port.ToString();
                }
                else
                {
                    // The controls do not exist yet, so the value is kept and pushed into them at
                    // the end of the first LoadControls.
                    _wxCommSettings = value;
                }
            }
        }
        #endregion
        #region // Virtual Settings
        /// <summary>
        /// Setting this only replaces the cache. The virtual controls show the new values at the
        /// next LoadControls that builds them or switches to the Virtual type.
        /// </summary>
        public VirtualFileProperties VirtualFilePropsStruct
        {
            get
            {
                return _virtualFileProperties;
            }
            set
            {
                _virtualFileProperties = value;
            }
        }
        /// <summary>
        /// Write-only. It sets the baud combo's text directly, so it can only be used after
        /// LoadControls has created _baudCombo.
        /// </summary>
        public string BaudRateChanged
        {
            set
            {
                _baudCombo.Text = value;
            }
        }
        /// <summary>
        /// Each read rescans the system's serial ports and refreshes the port combo as a side
        /// effect.
        /// </summary>
        public string[] COMPorts
        {
            get
            {
                return RetrieveCOMPortsFromRegistry();
            }
        }
        /// <summary>
        /// DestID and DestNet are plain storage. The settings getter writes them, and the setter
        /// reads them to fill the multi-drop ID box.
        /// </summary>
        public int DestID { get; set; }
        public int DestNet { get; set; }
        #endregion
		#endregion

		#region // Overrides
		/// <summary>
		/// A left press inside the status text area is treated as the Connect button and is not
		/// passed to the base panel. Without the early return, the base class would also handle it
		/// as a panel press.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
        {
            // Only a left press inside the Connect area is handled here. Every other press falls
            // through to the base panel.
            if (e.Button == MouseButtons.Left)
            {
                if (_connectRect.Contains(new Point(e.X,e.Y)))
                {
                    // If the animation is already showing a hover, keep it, so a press that starts
                    // over the animation does not override its own look.
                    if (_animationPanel.State != PanelState.MouseOver)
                    {
                        _animationPanel.State = PanelState.MouseDown;
                        _animationPanel.Invalidate();
                    }
                    
                    // The panel's own State records the press. OnMouseUp resets it to Normal
                    // whether or not the release lands inside the area.
                    State = PanelState.MouseDown;
                    _connectRectMouseDown = true;
                    Invalidate(_connectRect);
                    return;
                }
            }

            base.OnMouseDown(e);
        }
        /// <summary>
        /// The release only fires ConnectClick when the press began inside the connect area and the
        /// release also lands there. Dragging off cancels the click.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            // Once a Connect press is in progress, the release is taken by this branch even when
            // it lands outside the area, so the base panel never sees it.
            if (_connectRectMouseDown)
            {
                State = PanelState.Normal;
                _connectRectMouseDown = false;
                // The animation's pressed look is undone only if OnMouseDown set it. A hover state
                // set by the animation panel is left alone.
                if (_animationPanel.State == PanelState.MouseDown)
                {
                    _animationPanel.State = PanelState.Normal;
                    _animationPanel.Invalidate();
                }

                Invalidate(_connectRect);
                Point mp = new Point(e.X,e.Y);
                if (_connectRect.Contains(mp))
                {
                    if (ConnectClick != null)
                    {
                        ConnectClick(this,mp);
                    }
                }
            }
            else
            {
                base.OnMouseUp(e);
            }
        }
        /// <summary>
        /// The animation panel is a child control, so its mouse coordinates are offset by its
        /// location. This turns them into panel coordinates so the connect area hit test works. For
        /// example, a click at (4,6) on a child placed at (150,10) becomes (154,16).
        /// </summary>
        private void AnimationPanelMouseDown(object sender, MouseEventArgs e)
        {
            // Adding the child's location converts its coordinates to this panel's coordinates
            // before the Connect area hit test.
            Point locPt = new Point(_animationPanel.Location.X+e.X,_animationPanel.Location.Y+e.Y);
            // Only the button and the converted position carry over. The click count is fixed at 1
            // and the wheel delta at 0.
            OnMouseDown(new MouseEventArgs(e.Button,1,locPt.X,locPt.Y,0));

        }
        private void AnimationPanelMouseUp(object sender, MouseEventArgs e)
        {
            Point locPt = new Point(_animationPanel.Location.X+e.X,_animationPanel.Location.Y+e.Y);
            // The release is converted the same way, so OnMouseUp tests the same coordinate space
            // as the press.
            OnMouseUp(new MouseEventArgs(e.Button,1,locPt.X,locPt.Y,0));
        }
        /// <summary>
        /// Left empty on purpose. The background is painted into the off-screen bitmap in OnPaint,
        /// and clearing it here would cause flicker.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }
        /// <summary>
        /// All painting goes into _bitmap and is copied to the screen in one step, so the
        /// highlights, borders and images appear together.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            // Every drawing step below goes into the panel's bitmap through this Graphics, using
            // the clip rectangle of the real paint request.
            Graphics g = Graphics.FromImage(_bitmap);
            PaintEventArgs pea = new PaintEventArgs(g,e.ClipRectangle);
            // Must call pm first to get background image set
            base.OnPaintBackground(pea);

            // The button for the active connection type gets a dark backing. Anything that is not
            // Cloud or Virtual is treated as Serial.
            string selectedCommType = "Serial";
            switch (ConnectionType)
            {
                case CommType.Cloud: selectedCommType = "Cloud"; break;
                case CommType.Virtual: selectedCommType = "Virtual"; break;
            }
            // Images are checked in order and the loop stops at the first name match, so only one
            // type button gets the dark backing.
            for (int i = 0; i < Images.Count; i++)
            {
                ImagePanelItem item = (ImagePanelItem)Images[i];
                if (item != null)
                {
                    if (item.Name == selectedCommType)
                    {
                        g.FillRectangle(new SolidBrush(Color.FromArgb(80,80,80)), item.GetImageRect());
                        break;
                    }
                }
            }

            // The pressed Connect area is filled with BackgroundFillMouseDown, the orange set in
            // the constructor. It is drawn before base.OnPaint, so the status text is drawn over
            // it.
            if (_connectRectMouseDown)
            {
                g.FillRectangle(new SolidBrush(BackgroundFillMouseDown), _connectRect);
            }

            // This white strip sits behind the bottom icon row at y 229. It is drawn before
            // base.OnPaint so the icons are painted over it.
            g.FillRectangle(new SolidBrush(Color.White), BaseGlobals.MultiAdjust(1,229,216,28,true,true,false));

            // Let base paint borders and background image
            base.OnPaint(pea);

            // Only the clipped region is copied, at the same position, which keeps partial
            // repaints cheap.
            e.Graphics.DrawImage(_bitmap, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle, GraphicsUnit.Pixel);
            // Only the Graphics wrapper is disposed. The bitmap itself stays with the panel for
            // the next paint.
            g.Dispose();
        }
		#endregion

		#region // Methods
		/// <summary>
		/// Zooming rebuilds every control at the new scale. Read the current control values into
		/// the cache first and clear _loaded, so LoadControls recreates the controls and restores
		/// those values instead of the defaults.
		/// </summary>
		public override void Zoom()
        {
            // Reading WxCommSettings while _loaded is still true captures the live control values,
            // including the timeout and multi-drop ID, into the cache.
            _wxCommSettings = WxCommSettings;
            _loaded = false;
            LoadControls(ConnectionType);
            if (ConnectionState != CommStatus.disconnected)
            {
                EnableInputs(false);
            }
            else
            {
                EnableInputs(true);
            }

            // The animation panel is zoomed after the controls are rebuilt, and the base panel
            // last.
            _animationPanel.Zoom();
            base.Zoom();
        }
        /// <summary>
        /// The expand and hide icons share positions. A press toggles which of the pair is enabled
        /// and shows or hides the matching input box.
        /// </summary>
        private void ConnectImageItemMouseDown(string name, int index)
        {
            // Names other than the four expand and hide icons are ignored here. Type selection and
            // other actions run on the full click instead.
            if ((name == "FlowControlExpand") || (name == "FlowControlHide"))
            {
                ExpandHideFlowControl(name,index);
            }
            if ((name == "TimeoutExpand") || (name == "TimeoutHide"))
            {
                ExpandHideTimeout(name, index);
            }
        }
        private void ConnectImageItemMouseUp(string name, int index)
        {
        }
        private void SubPanelMouseDown(object sender, MouseEventArgs e)
        {
        }
        private void SubPanelMouseUp(object sender, MouseEventArgs e)
        {
        }
        /// <summary>
        /// On the first call, or after Zoom, this builds all controls, labels and icons for every
        /// connection type and hides or disables those that do not belong to the type. Later calls
        /// only switch visibility and states. The order of the items added here is relied on
        /// elsewhere: Strings[0] is the status label, index 1 is the serial "Port" label, and each
        /// Hide icon sits two slots after its Expand icon.
        /// </summary>
        public void LoadControls(CommType type)
        {
            // The type is recorded in both the property and the cached struct before anything is
            // built. The first-build branch and the final settings push both read it.
            ConnectionType = type;
            _wxCommSettings._portType = type;
            // A baud rate found by the driver is taken over only once. The flag is cleared so
            // later reloads keep the user's own choice.
            if (HDDriver.BaudRateChanged)
            {
                HDDriver.BaudRateChanged = false;
                _wxCommSettings._portBaud = HDDriver.WxCommSettings._portBaud;
            }

            // The same scaled font is given to every input control built below, so they all follow
            // the zoom.
            Font txtFont = BaseGlobals.MultiAdjust(new Font("Tahoma", 8, FontStyle.Bold),true,true);

            #region // Load Items if First Time
            if (!_loaded)
            {
                // Clearing all three collections resets every index that other methods rely on,
                // such as Strings[0] and the Expand/Hide pairs.
                Controls.Clear();
                Strings.Clear();
                Images.Clear();

                // The animation panel is added first because Controls.Clear removed it along with
                // the other inputs.
                Controls.Add(_animationPanel);

                // Add controls
                _portCombo = new CALDAVIOBaseComboBox();
                _portCombo.Font = txtFont;
                _portCombo.Width = BaseGlobals.MultiAdjust(74,true,true);
                // The port combo, the network address box and the virtual browse control all sit
                // at the same scaled point (14,69). They overlap, and the type-based visibility
                // keeps only one of them shown.
                _portCombo.Location = BaseGlobals.MultiAdjust(14,69,true,true,false);
                if (type != CommType.Serial)
                {
                    _portCombo.Visible = false;
                }
                // Focusing the combo rescans the serial ports, so ports that appear while the
                // panel is open become selectable.
                _portCombo.ComboBoxFocused += new CALDAVIOBaseComboBox.CALDAVIOBaseComboEvent(PortComboFocused);
                // Fills the port combo's items. The combo's handle does not exist yet, so its item
                // list is not filled at this point and is refreshed when the combo gets focus.
                RetrieveCOMPortsFromRegistry();
                Controls.Add(_portCombo);

                _baudCombo = new CALDAVIOBaseComboBox();
                _baudCombo.Font = txtFont;
                _baudCombo.Width = BaseGlobals.MultiAdjust(100,true,true);
                _baudCombo.Location = BaseGlobals.MultiAdjust(103,69,true,true,false);
                // These six entries define the index mapping used by the WxCommSettings getter and
                // setter, with 0 meaning "Search".
                _baudCombo.Items.Add(SSMHDStrings.STR("Search"));
                _baudCombo.Items.Add(SSMHDStrings.STR("9600 bps"));
                _baudCombo.Items.Add(SSMHDStrings.STR("19200 bps"));
                _baudCombo.Items.Add(SSMHDStrings.STR("38400 bps"));
                _baudCombo.Items.Add(SSMHDStrings.STR("57600 bps"));
                _baudCombo.Items.Add(SSMHDStrings.STR("115200 bps"));
                _baudCombo.ReadOnly = true;
                if (type != CommType.Serial)
                {
                    _baudCombo.Visible = false;
                }
                Controls.Add(_baudCombo);
                
                _flowControlCombo = new CALDAVIOBaseComboBox();
                _flowControlCombo.Font = txtFont;
                _flowControlCombo.Width = BaseGlobals.MultiAdjust(83,true,true);
                _flowControlCombo.Location = BaseGlobals.MultiAdjust(10,98,true,true,false);
                _flowControlCombo.Items.Add(SSMHDStrings.STR("None"));
                _flowControlCombo.Items.Add(SSMHDStrings.STR("Hardware"));
                // Flow control starts at "None". The settings push at the end of the build
                // overwrites this from the cached struct.
                _flowControlCombo.SelectedIndex = 0;
                _flowControlCombo.ReadOnly = true;
                _flowControlCombo.Visible = false;
                Controls.Add(_flowControlCombo);
 
                // The timeout box starts hidden and only appears after the TimeoutExpand icon is
                // pressed.
                _timeoutBox = new IncDecBox("9999 ms");
                // The settings push at the end of the build replaces this with the driver's
                // timeout for Serial or Cloud. For Virtual it stays as set here.
                _timeoutBox.InputString = "0000";
                int timeoutXd = 114;
                int timeoutYd = 98;
                // For network connections the timeout row sits 9 units lower than for serial. The
                // same offset is used for the timeout label and its expand and hide icons, so they
                // stay lined up.
                if (type == CommType.Cloud)
                {
                    timeoutYd = timeoutYd + 9;
                }
                // At zoom factors 2 and 3 the box is moved right a little, to 122 and 125 instead
                // of 114.
                if (BaseGlobals.ZoomFactor == 2)
                {
                    timeoutXd = 122;
                }
                if (BaseGlobals.ZoomFactor == 3)
                {
                    timeoutXd = 125;
                }
                _timeoutBox.Location = BaseGlobals.MultiAdjust(timeoutXd,timeoutYd,true,true,false);
                _timeoutBox.Font = txtFont;
                _timeoutBox.Visible = false;
                _timeoutBox.DisplaySIP = true;
                Controls.Add(_timeoutBox);

                _ipAddrBox = new CALDAVIOBaseTextBox();
                _ipAddrBox.ReadOnly = false;
                _ipAddrBox.Text = "";
                _ipAddrBox.Font = txtFont;
                // The address box shares its position with the port combo and is shown only for
                // Cloud.
                _ipAddrBox.Bounds = BaseGlobals.MultiAdjust(14,69,190,20,true,true,false);
                if (type != CommType.Cloud)
                {
                    _ipAddrBox.Visible = false;
                }
                _ipAddrBox.DisplaySIP = true;
                Controls.Add(_ipAddrBox);
                
                _tcpPortBox = new IncDecBox("65535 ");
                _tcpPortBox.ReadOnly = false;
                // This default TCP port is overwritten by the settings push when the cached struct
                // already carries a port number.
                _tcpPortBox.InputString = "10001";
                _tcpPortBox.BackColor = Color.FromArgb(5,95,135);
                _tcpPortBox.Location = BaseGlobals.MultiAdjust(14,107,true,true,false);
                if (type != CommType.Cloud)
                {
                    _tcpPortBox.Visible = false;
                }
                _tcpPortBox.DisplaySIP = true;
                Controls.Add(_tcpPortBox);
                
                _virtualBrowse = new BrowseCtrl(true);
                _virtualBrowse.SaveFile = true;
                // The file dialog is limited to .sim files, with a translated description.
                _virtualBrowse.Filter = SSMHDStrings.STR("HD Virtual Sensor Files") + " (*.sim)|*.sim";
                _virtualBrowse.Title = SSMHDStrings.STR("Virtual Sensor File");
                // This cast requires the panel's parent to be a Form when the controls are built.
                _virtualBrowse.ParentForLocation = (Form)Parent;
                _virtualBrowse.Font = txtFont;
                _virtualBrowse.Width = BaseGlobals.MultiAdjust(190,true,true);
                _virtualBrowse.Location = BaseGlobals.MultiAdjust(14,69,true,true,false);
                _virtualBrowse.BrowseDialogResults += VirtualBrowseNewDialogResults;
                // The browse box starts with the driver's current virtual sensor file, not with a
                // value from the cached settings.
                _virtualBrowse.FilePath = HDDriver.VirtualSensorFile;
                _virtualBrowse.ScrollToEnd();
                if (type != CommType.Virtual)
                {
                    _virtualBrowse.Visible = false;
                }
                Controls.Add(_virtualBrowse);

                _styleCombo = new CALDAVIOBaseComboBox();
                _styleCombo.Items.Add(SSMHDStrings.STR("Pattern"));
                _styleCombo.Items.Add(SSMHDStrings.STR("Random"));
                // The four virtual-sensor controls show the stored VirtualFileProperties. Their
                // values must be valid indices for these combos: style 0-1, flow 0-2, units 0-1.
                _styleCombo.SelectedIndex = _virtualFileProperties._style;
                _styleCombo.ReadOnly = true;
                _styleCombo.Font = txtFont;
                _styleCombo.Width = BaseGlobals.MultiAdjust(110,true,true);
                _styleCombo.Location = BaseGlobals.MultiAdjust(94,118,true,true,false);
                _styleCombo.SelectedIndexChanged += VirtualSensorStylePropertyChanged;
                if (type != CommType.Virtual)
                {
                    _styleCombo.Visible = false;
                }
                Controls.Add(_styleCombo);

                _flowCombo = new CALDAVIOBaseComboBox();
                _flowCombo.Items.Add(SSMHDStrings.STR("Light"));
                _flowCombo.Items.Add(SSMHDStrings.STR("Medium"));
                _flowCombo.Items.Add(SSMHDStrings.STR("Heavy"));
                _flowCombo.SelectedIndex = _virtualFileProperties._flow;
                _flowCombo.Font = txtFont;
                _flowCombo.ReadOnly = true;
                _flowCombo.Width = BaseGlobals.MultiAdjust(110,true,true);
                _flowCombo.Location = BaseGlobals.MultiAdjust(94,144,true,true,false);
                _flowCombo.SelectedIndexChanged += VirtualSensorFlowPropertyChanged;
                if (type != CommType.Virtual)
                {
                    _flowCombo.Visible = false;
                }
                Controls.Add(_flowCombo);

                _aveVirtualSpeed = new IncDecBox("199 ");
                _aveVirtualSpeed.ReadOnly = false;
                _aveVirtualSpeed.InputString = _virtualFileProperties._aveSpeed.ToString();
                _aveVirtualSpeed.BackColor = Color.FromArgb(5,95,135);
                _aveVirtualSpeed.DisplaySIP = true;
                _aveVirtualSpeed.Font = txtFont;
                _aveVirtualSpeed.Location = BaseGlobals.MultiAdjust(89,187,true,true,false);
                // Every change of the average speed is reported through
                // AveVirtualSpeedPropertyChanged, which receives the new integer value.
                _aveVirtualSpeed.IncDecBoxChanged += AveVirtualSpeedPropertyChanged;
                if (type != CommType.Virtual)
                {
                    _aveVirtualSpeed.Visible = false;
                }
                Controls.Add(_aveVirtualSpeed);

                _speedUnitsCombo = new CALDAVIOBaseComboBox();
                _speedUnitsCombo.Items.Add(SSMHDStrings.STR("mph"));
                _speedUnitsCombo.Items.Add(SSMHDStrings.STR("kph"));
                _speedUnitsCombo.SelectedIndex = _virtualFileProperties._aveSpeedUnits;
                _speedUnitsCombo.ReadOnly = true;
                _speedUnitsCombo.Font = txtFont;
                _speedUnitsCombo.Width = BaseGlobals.MultiAdjust(61,true,true);
                _speedUnitsCombo.Location = BaseGlobals.MultiAdjust(143,187,true,true,false);
                _speedUnitsCombo.SelectedIndexChanged += VirtualSensorSpeedUnitsPropertyChanged;
                if (type != CommType.Virtual)
                {
                    _speedUnitsCombo.Visible = false;
                }
                Controls.Add(_speedUnitsCombo);

                // The two slash-separated fields are the network number and the sensor ID. The
                // settings getter reads them as FieldValues[0] and FieldValues[1].
                _idBox = new IncDecBox("255/65534 ");
                _idBox.ReadOnly = false;
                _idBox.BackColor = Color.FromArgb(5,95,135);
                _idBox.InputString = "000/00000";
                _idBox.Location = BaseGlobals.MultiAdjust(30,195,true,true,false);
                _idBox.Font = txtFont;
                // Both fields of the Sensor ID box wrap around at their limits instead of
                // stopping.
                _idBox.WrapFields = new bool[]{true,true};
                _idBox.DisplaySIP = false;
                // The ID box is visible here only for Serial or Cloud. Selecting installation
                // index 0 just below hides it again until multi-drop is chosen.
                switch(type)
                {
                    case CommType.Serial:
                    case CommType.Cloud:
                        // Show these controls
                        break;
                    default:
                        _idBox.Visible = false;
                        break;
                }
                Controls.Add(_idBox);

                _installationTypeCombo = new CALDAVIOBaseComboBox();
                _installationTypeCombo.Font = txtFont;
                _installationTypeCombo.Width = BaseGlobals.MultiAdjust(190,true,true);
                _installationTypeCombo.Location = BaseGlobals.MultiAdjust(14,153,true,true,false);
                _installationTypeCombo.Items.Add(SSMHDStrings.STR("Isolated Sensor"));
                _installationTypeCombo.Items.Add(SSMHDStrings.STR("Multi-drop Network"));
                _installationTypeCombo.SelectedIndexChanged += InstallationTypeSelectionChanged;
                _installationTypeCombo.ReadOnly = true;
                switch(type)
                {
                    case CommType.Serial:
                    case CommType.Cloud:
                        // Show these controls
                        break;
                    default:
                        _installationTypeCombo.Visible = false;
                        break;
                }
                // Setting this index raises InstallationTypeSelectionChanged. At this point
                // _loaded is still false, so the handler only hides the ID box.
                _installationTypeCombo.SelectedIndex = 0;
                Controls.Add(_installationTypeCombo);
                #endregion

                #region // Add String Items
                CALDAVIOBaseLabel label;
                
                label = new CALDAVIOBaseLabel();
                // After a rebuild, the status label keeps the animation's current status text, so
                // a zoom while connected does not show "Connect" again.
                if ((_animationPanel.StatusString != null) && (_animationPanel.StatusString != ""))
                {
                    label.Text = _animationPanel.StatusString;
                }
                else
                {
                    label.Text = SSMHDStrings.STR("Connect");
                }
                label.TextFont = new Font("Tahoma",9,FontStyle.Bold);
                label.TextRect = new Rectangle(6,30,193,16);
                label.ShowDots = true;
                label.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleCenter;
                StringPanelItem statusL = new StringPanelItem(label,Color.White,Color.White,Color.White);
                statusL.MouseDownColor = Color.Black;
                statusL.ShowClickRect = true;
                // This is the first string added after Strings.Clear, which makes it Strings[0]
                // for the ConnectionState setter.
                AddString(statusL);
                Graphics g = CreateGraphics();
                Rectangle strRect = statusL.Label.GetDrawRect(g,false);
                // The connect hit area spans the width of the drawn status text and the fixed
                // vertical band from 5 to 47.
                _connectRect = new Rectangle(strRect.Left,BaseGlobals.MultiAdjust(5,true,true),strRect.Width,BaseGlobals.MultiAdjust(42,true,true));

                // Connection Type Header/State
                label = new CALDAVIOBaseLabel();
                label.Text = SSMHDStrings.STR("Port");
                label.TextFont = new Font("Tahoma",8,FontStyle.Bold);
                label.TextRect = new Rectangle(9,53,80,16);
                label.ShowDots = true;
                label.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleLeft;
                // The labels are later found by their translated text, and the two "Port" labels
                // are told apart by index. Keep this order when adding labels, or the lookups in
                // the else branch will hit the wrong one.
                StringPanelItem serialPortL = new StringPanelItem(label,Color.White,Color.Gray,Color.White);
                // Each label is Disabled when it does not belong to the current type. EnableInputs
                // only toggles between Normal and Selected, so these labels stay Disabled until a
                // type switch re-enables them.
                if (type != CommType.Serial)
                {
                    serialPortL.State = ItemState.Disabled;
                }
                AddString(serialPortL);
                
                label = new CALDAVIOBaseLabel();
                label.Text = SSMHDStrings.STR("Speed");
                label.TextFont = new Font("Tahoma",8,FontStyle.Bold);
                label.TextRect = new Rectangle(98,53,110,16);
                label.ShowDots = true;
                label.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleLeft;
                StringPanelItem serialSpeedL = new StringPanelItem(label,Color.White,Color.Gray,Color.White);
                if (type != CommType.Serial)
                {
                    serialSpeedL.State = ItemState.Disabled;
                }
                AddString(serialSpeedL);

                label = new CALDAVIOBaseLabel();
                label.Text = SSMHDStrings.STR("Flow Control");
                label.TextFont = new Font("Tahoma",8,FontStyle.Regular);
                label.TextRect = new Rectangle(9,102,82,15);
                label.ShowDots = true;
                label.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleCenter;
                StringPanelItem serialFlowL = new StringPanelItem(label,Color.White,Color.Gray,Color.White);
                if (type != CommType.Serial)
                {
                    serialFlowL.State = ItemState.Disabled;
                }
                AddString(serialFlowL);

                label = new CALDAVIOBaseLabel();
                label.Text = SSMHDStrings.STR("Timeout");
                label.TextFont = new Font("Tahoma",8,FontStyle.Regular);
                int timeoutY = 102;
                if (type == CommType.Cloud)
                {
                    timeoutY = timeoutY+9;
                }
                label.TextRect = new Rectangle(110,timeoutY,81,15);
                label.ShowDots = true;
                label.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleCenter;
                StringPanelItem serialTimeoutL = new StringPanelItem(label,Color.White,Color.Gray,Color.White);
                // The timeout label applies to both serial and network connections, so only the
                // Virtual type disables it.
                switch(type)
                {
                    case CommType.Serial:
                    case CommType.Cloud:
                        // Show these controls
                        break;
                    default:
                        serialTimeoutL.State = ItemState.Disabled;
                        break;
                }
                AddString(serialTimeoutL);


                label = new CALDAVIOBaseLabel();
                label.Text = SSMHDStrings.STR("Network Address");
                label.TextFont = new Font("Tahoma",8,FontStyle.Bold);
                label.TextRect = new Rectangle(9,53,203,16);
                label.ShowDots = true;
                label.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleLeft;
                // This label shares the top row at y 53 with the serial "Port" label and the
                // virtual file label. Each is Normal only for its own type.
                StringPanelItem threeG_wifi_AddressL = new StringPanelItem(label,Color.White,Color.Gray,Color.White);
                if (type != CommType.Cloud)
                {
                    threeG_wifi_AddressL.State = ItemState.Disabled;
                }
                AddString(threeG_wifi_AddressL);

                label = new CALDAVIOBaseLabel();
                label.Text = SSMHDStrings.STR("Virtual Sensor File");
                label.TextFont = new Font("Tahoma",8,FontStyle.Bold);
                label.TextRect = new Rectangle(9,53,193,16);
                label.ShowDots = true;
                label.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleLeft;
                StringPanelItem virtualPortL = new StringPanelItem(label,Color.White,Color.Gray,Color.White);
                if (type != CommType.Virtual)
                {
                    virtualPortL.State = ItemState.Disabled;
                }
                AddString(virtualPortL);

                label = new CALDAVIOBaseLabel();
                label.Text = SSMHDStrings.STR("Port");
                label.TextFont = new Font("Tahoma",8,FontStyle.Bold);
                label.TextRect = new Rectangle(9,92,82,16);
                label.ShowDots = true;
                label.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleLeft;
                // This second "Port" label belongs to network connections and sits at y 92. It is
                // the one matched by the i > 1 test in the reload branch.
                StringPanelItem threeG_wifi_PortL = new StringPanelItem(label,Color.White,Color.Gray,Color.White);
                if (type != CommType.Cloud)
                {
                    threeG_wifi_PortL.State = ItemState.Disabled;
                }
                AddString(threeG_wifi_PortL);

                label = new CALDAVIOBaseLabel();
                label.Text = SSMHDStrings.STR("Installation Type");
                label.TextFont = new Font("Tahoma",8,FontStyle.Bold);
                label.TextRect = new Rectangle(9,137,203,16);
                label.ShowDots = true;
                label.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleLeft;
                StringPanelItem installTypeL = new StringPanelItem(label,Color.White,Color.Gray,Color.White);
                // Installation type applies to both serial and network, so only Virtual disables
                // its label.
                if (type == CommType.Virtual)
                {
                    installTypeL.State = ItemState.Disabled;
                }
                AddString(installTypeL);

                label = new CALDAVIOBaseLabel();
                label.Text = SSMHDStrings.STR("Sensor ID");
                label.TextFont = new Font("Tahoma",8,FontStyle.Bold);
                label.TextRect = new Rectangle(20,178,180,16);
                label.ShowDots = true;
                label.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleLeft;
                StringPanelItem idNumberL = new StringPanelItem(label,Color.White,Color.Gray,Color.White);
                // The Sensor ID label only applies to multi-drop serial or network setups.
                if ((type == CommType.Virtual) || (_installationTypeCombo.SelectedIndex == 0))
                {
                    idNumberL.State = ItemState.Disabled;
                }
                AddString(idNumberL);

                label = new CALDAVIOBaseLabel();
                label.Text = SSMHDStrings.STR("Traffic Properties:");
                label.TextFont = new Font("Tahoma",8,FontStyle.Bold);
                label.TextRect = new Rectangle(14,98,188,16);
                label.ShowDots = true;
                label.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleLeft;
                StringPanelItem trafficPropT = new StringPanelItem(label,Color.White,Color.Gray,Color.White);
                if (type != CommType.Virtual)
                {
                    trafficPropT.State = ItemState.Disabled;
                }
                AddString(trafficPropT);
                
                label = new CALDAVIOBaseLabel();
                label.Text = SSMHDStrings.STR("Style");
                label.TextFont = new Font("Tahoma",8,FontStyle.Bold);
                label.TextRect = new Rectangle(4,121,85,16);
                label.ShowDots = true;
                label.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleCenter;
                StringPanelItem trafficStyleT = new StringPanelItem(label,Color.White,Color.Gray,Color.White);
                if (type != CommType.Virtual)
                {
                    trafficStyleT.State = ItemState.Disabled;
                }
                AddString(trafficStyleT);

                label = new CALDAVIOBaseLabel();
                label.Text = SSMHDStrings.STR("Flow");
                label.TextFont = new Font("Tahoma",8,FontStyle.Bold);
                label.TextRect = new Rectangle(4,147,85,16);
                label.ShowDots = true;
                label.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleCenter;
                StringPanelItem trafficFlowT = new StringPanelItem(label,Color.White,Color.Gray,Color.White);
                if (type != CommType.Virtual)
                {
                    trafficFlowT.State = ItemState.Disabled;
                }
                AddString(trafficFlowT);

                label = new CALDAVIOBaseLabel();
                label.Text = SSMHDStrings.STR("Average Speed");
                label.TextFont = new Font("Tahoma",8,FontStyle.Bold);
                label.TextRect = new Rectangle(4,169,196,16);
                label.ShowDots = true;
                label.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleRight;
                StringPanelItem trafficAvgSpeedT = new StringPanelItem(label,Color.White,Color.Gray,Color.White);
                if (type != CommType.Virtual)
                {
                    trafficAvgSpeedT.State = ItemState.Disabled;
                }
                AddString(trafficAvgSpeedT);
                #endregion

                #region // Add Image Items
                // Each switchable icon gets six embedded resource names: three normal and three
                // disabled variants. The icons that are never disabled through a disabled image
                // list get only three.
                ArrayList iList = new ArrayList();
                iList.Add("SSMHDCommunication.graphics.SerialS.png");
                iList.Add("SSMHDCommunication.graphics.SerialM.png");
                iList.Add("SSMHDCommunication.graphics.SerialL.png");
                iList.Add("SSMHDCommunication.graphics.SerialDisabledS.png");
                iList.Add("SSMHDCommunication.graphics.SerialDisabledM.png");
                iList.Add("SSMHDCommunication.graphics.SerialDisabledL.png");
                // The three type buttons sit in the top row at x 5, 35 and 65. OnPaint,
                // EnableInputs and ConnectMenuImageItemClicked find them by the names "Serial",
                // "Cloud" and "Virtual".
                ImagePanelItem image = new ImagePanelItem("Serial",new CALDAVIOBaseImage(iList),new Point(5,4));
                image.Clickable = true;
                image.ShowClickRect = true;
                image.MouseDownRectColor = Color.Gold;
                AddImage(image);

                iList = new ArrayList();
                iList.Add("SSMHDCommunication.graphics.CloudS.png");
                iList.Add("SSMHDCommunication.graphics.CloudM.png");
                iList.Add("SSMHDCommunication.graphics.CloudL.png");
                iList.Add("SSMHDCommunication.graphics.CloudDisabledS.png");
                iList.Add("SSMHDCommunication.graphics.CloudDisabledM.png");
                iList.Add("SSMHDCommunication.graphics.CloudDisabledL.png");
                image = new ImagePanelItem("Cloud",new CALDAVIOBaseImage(iList),new Point(35,4));
                image.Clickable = true;
                image.ShowClickRect = true;
                image.MouseDownRectColor = Color.Gold;
                AddImage(image);

                iList = new ArrayList();
                iList.Add("SSMHDCommunication.graphics.VirtualS.png");
                iList.Add("SSMHDCommunication.graphics.VirtualM.png");
                iList.Add("SSMHDCommunication.graphics.VirtualL.png");
                iList.Add("SSMHDCommunication.graphics.VirtualDisabledS.png");
                iList.Add("SSMHDCommunication.graphics.VirtualDisabledM.png");
                iList.Add("SSMHDCommunication.graphics.VirtualDisabledL.png");
                image = new ImagePanelItem("Virtual",new CALDAVIOBaseImage(iList),new Point(65,4));
                image.Clickable = true;
                image.ShowClickRect = true;
                image.MouseDownRectColor = Color.Gold;
                AddImage(image);

                iList = new ArrayList();
                iList.Add("SSMHDCommunication.graphics.PhonebookS.png");
                iList.Add("SSMHDCommunication.graphics.PhonebookM.png");
                iList.Add("SSMHDCommunication.graphics.PhonebookL.png");
                // The bottom row at y 230 holds Phonebook (x 8), Key (x 97) and ErrorLog (x 187),
                // over the white strip drawn in OnPaint.
                image = new ImagePanelItem("Phonebook",new CALDAVIOBaseImage(iList),new Point(8,230));
                image.Clickable = true;
                image.ShowClickRect = true;
                image.MouseDownRectColor = Color.Gray;
                if (type == CommType.Virtual)
                {
                    image.State = ItemState.Disabled;
                }
                AddImage(image);

                iList = new ArrayList();
                iList.Add("SSMHDCommunication.graphics.ExpandS.png");
                iList.Add("SSMHDCommunication.graphics.ExpandM.png");
                iList.Add("SSMHDCommunication.graphics.ExpandL.png");
                iList.Add("SSMHDCommunication.graphics.ExpandDisabledS.png");
                iList.Add("SSMHDCommunication.graphics.ExpandDisabledM.png");
                iList.Add("SSMHDCommunication.graphics.ExpandDisabledL.png");
                // FlowControlExpand and TimeoutExpand are added directly before FlowControlHide
                // and TimeoutHide. ExpandHideFlowControl and ExpandHideTimeout find each partner
                // at index plus or minus 2, so this order must not change.
                image = new ImagePanelItem("FlowControlExpand",new CALDAVIOBaseImage(iList),new Point(92,101));
                image.Clickable = true;
                image.ShowClickRect = true;
                image.MouseDownRectColor = Color.Gray;
                if (type != CommType.Serial)
                {
                    image.State = ItemState.Disabled;
                }
                AddImage(image);
                // The timeout Expand and Hide icons use the same 9-unit network offset as the
                // timeout box and label, so for Cloud they sit at y 110 instead of 101.
                int timeoutEY = 101;
                if (type == CommType.Cloud)
                {
                    timeoutEY = timeoutEY+9;
                }
                image = new ImagePanelItem("TimeoutExpand",new CALDAVIOBaseImage(iList),new Point(192,timeoutEY));
                image.Clickable = true;
                image.ShowClickRect = true;
                image.MouseDownRectColor = Color.Gray;
                switch(type)
                {
                    case CommType.Serial:
                    case CommType.Cloud:
                        // Show these controls
                        break;
                    default:
                        image.State = ItemState.Disabled;
                        break;
                }
                AddImage(image);

                iList = new ArrayList();
                iList.Add("SSMHDCommunication.graphics.HideS.png");
                iList.Add("SSMHDCommunication.graphics.HideM.png");
                iList.Add("SSMHDCommunication.graphics.HideL.png");
                iList.Add("SSMHDCommunication.graphics.HideDisabledS.png");
                iList.Add("SSMHDCommunication.graphics.HideDisabledM.png");
                iList.Add("SSMHDCommunication.graphics.HideDisabledL.png");
                // Both Hide icons start Disabled at exactly the same points as their Expand
                // partners, so only the Expand icon is usable at first.
                image = new ImagePanelItem("FlowControlHide",new CALDAVIOBaseImage(iList),new Point(92,101));
                image.Clickable = true;
                image.ShowClickRect = true;
                image.MouseDownRectColor = Color.Gray;
                image.State = ItemState.Disabled;
                AddImage(image);
                image = new ImagePanelItem("TimeoutHide",new CALDAVIOBaseImage(iList),new Point(192,timeoutEY));
                image.Clickable = true;
                image.ShowClickRect = true;
                image.MouseDownRectColor = Color.Gray;
                image.State = ItemState.Disabled;
                AddImage(image);

                iList = new ArrayList();
                iList.Add("SSMHDCommunication.graphics.KeyS.png");
                iList.Add("SSMHDCommunication.graphics.KeyM.png");
                iList.Add("SSMHDCommunication.graphics.KeyL.png");
                image = new ImagePanelItem("Key",new CALDAVIOBaseImage(iList),new Point(97,230));
                image.Clickable = true;
                image.ShowClickRect = true;
                image.MouseDownRectColor = Color.Gray;
                // The pass-key icon only works while a connection is up.
                if (ConnectionState != CommStatus.connected)
                {
                    image.State = ItemState.Disabled;
                }
                AddImage(image);

                iList = new ArrayList();
                iList.Add("SSMHDCommunication.graphics.ErrorLogS.png");
                iList.Add("SSMHDCommunication.graphics.ErrorLogM.png");
                iList.Add("SSMHDCommunication.graphics.ErrorLogL.png");
                image = new ImagePanelItem("ErrorLog",new CALDAVIOBaseImage(iList),new Point(187,230));
                image.Clickable = true;
                image.ShowClickRect = true;
                image.MouseDownRectColor = Color.Gray;
                image.State = ItemState.Disabled;
                // The error-log icon is only enabled when the router error log has entries.
                if (HDDriver.RouterErrorLog.NumEntries > 0)
                {
                    image.State = ItemState.Normal;
                }
                AddImage(image);

                iList = new ArrayList();
                iList.Add("SSMHDCommunication.graphics.SensorSearchS.png");
                iList.Add("SSMHDCommunication.graphics.SensorSearchM.png");
                iList.Add("SSMHDCommunication.graphics.SensorSearchL.png");
                iList.Add("SSMHDCommunication.graphics.SensorSearchDisabledS.png");
                iList.Add("SSMHDCommunication.graphics.SensorSearchDisabledM.png");
                iList.Add("SSMHDCommunication.graphics.SensorSearchDisabledL.png");
                int searchSenseX = 125;
                // At any zoom other than 1, the search icon moves left from 125 to 117.
                if (BaseGlobals.ZoomFactor != 1)
                {
                    searchSenseX = 117;
                }
                image = new ImagePanelItem("SensorSearch",new CALDAVIOBaseImage(iList),new Point(searchSenseX,193));
                image.Clickable = true;
                image.ShowClickRect = true;
                image.MouseDownRectColor = Color.Gold;
                // The search icon only works for a multi-drop serial or network setup. With index
                // 0 just selected above, it always starts Disabled on the first build.
                if ((type == CommType.Virtual) || (_installationTypeCombo.SelectedIndex == 0))
                {
                    image.State = ItemState.Disabled;
                }
                AddImage(image);

                timeoutEY = timeoutEY+21;
                iList = new ArrayList();
                iList.Add("SSMHDCommunication.graphics.GearS.png");
                iList.Add("SSMHDCommunication.graphics.GearM.png");
                iList.Add("SSMHDCommunication.graphics.GearL.png");
                // The advanced settings icon is built not clickable and Disabled, so its click
                // event cannot be raised through this item as built.
                image = new ImagePanelItem("AdvancedSettings",new CALDAVIOBaseImage(iList),new Point(8,204));
                image.Clickable = false;
                image.ShowClickRect = false;
                image.MouseDownRectColor = Color.Gray;
                image.State = ItemState.Disabled;
                if (type != CommType.Virtual)
                {
                    image.State = ItemState.Disabled;
                }
                AddImage(image);

                #endregion

                // Set _loaded before applying the cached settings. Otherwise the setter would only
                // store them again instead of pushing them into the new controls.
                _loaded = true;
                WxCommSettings = _wxCommSettings;
            }
            else // Enable/disable control type specific items as necessary
            {
                // After the first build, a type change only flips visibility and item states. No
                // control is recreated, so the values typed in earlier survive the switch.
                ImagePanelItem image = new ImagePanelItem();
                StringPanelItem strPanel = new StringPanelItem();

                // Serial controls and labels become usable again, shown as Selected while a
                // connection is active so they read as locked.
                if (type == CommType.Serial)
                {
                    _portCombo.Visible = true;
                    _baudCombo.Visible = true;
                    // Changing type collapses the flow-control box, and the Expand icon is shown
                    // again below.
                    _flowControlCombo.Visible = false;

                    for (int i = 0; i < Strings.Count; i++)
                    {
                        strPanel = (StringPanelItem)Strings[i];
                        // "Port" is used by two labels. Index 1 is the serial one, and the network
                        // one comes later, which the i > 1 test in the Cloud branch selects.
                        if ((i == 1) && (strPanel.Text == SSMHDStrings.STR("Port"))
                         || strPanel.Text == SSMHDStrings.STR("Speed")
                         || strPanel.Text == SSMHDStrings.STR("Flow Control"))
                        {
                            if (ConnectionState == CommStatus.disconnected)
                            {
                                strPanel.State = ItemState.Normal;
                            }
                            else
                            {
                                strPanel.State = ItemState.Selected;
                            }
                            Strings[i] = strPanel;
                        }
                    }

                    // The flow-control pair is reset to its collapsed state: Expand usable and
                    // Hide disabled, matching the hidden combo above.
                    for (int i = 0; i < Images.Count; i++)
                    {
                        image = (ImagePanelItem)Images[i];
                        if (image.Name == "FlowControlExpand")
                        {
                            image.State = ItemState.Normal;
                            Images[i] = image;
                        }
                        if (image.Name == "FlowControlHide")
                        {
                            image.State = ItemState.Disabled;
                            Images[i] = image;
                        }
                    }
                }
                else
                {
                    // For any other type, the serial inputs are hidden and their labels and
                    // flow-control icons disabled.
                    _portCombo.Visible = false;
                    _baudCombo.Visible = false;
                    _flowControlCombo.Visible = false;
                    for (int i = 0; i < Strings.Count; i++)
                    {
                        strPanel = (StringPanelItem)Strings[i];
                        if ((i == 1) && (strPanel.Text == SSMHDStrings.STR("Port"))
                         || strPanel.Text == SSMHDStrings.STR("Speed")
                         || strPanel.Text == SSMHDStrings.STR("Flow Control"))
                        {
                            strPanel.State = ItemState.Disabled;
                            Strings[i] = strPanel;
                        }
                    }

                    for (int i = 0; i < Images.Count; i++)
                    {
                        image = (ImagePanelItem)Images[i];
                        if (image.Name == "FlowControlExpand")
                        {
                            image.State = ItemState.Disabled;
                            Images[i] = image;
                        }
                        if (image.Name == "FlowControlHide")
                        {
                            image.State = ItemState.Disabled;
                            Images[i] = image;
                        }
                    }
                }

                // Network inputs follow the same pattern: the address and port boxes are shown
                // only for Cloud, and their labels become Normal or Selected depending on the
                // connection state.
                if (type == CommType.Cloud)
                {
                    _ipAddrBox.Visible = true;
                    _tcpPortBox.Visible = true;
                    for (int i = 0; i < Strings.Count; i++)
                    {
                        strPanel = (StringPanelItem)Strings[i];
                        if ((strPanel.Text == SSMHDStrings.STR("Network Address"))
                         || ((i > 1) && (strPanel.Text == SSMHDStrings.STR("Port"))))
                        {
                            if (ConnectionState == CommStatus.disconnected)
                            {
                                strPanel.State = ItemState.Normal;
                            }
                            else
                            {
                                strPanel.State = ItemState.Selected;
                            }
                            Strings[i] = strPanel;
                        }
                    }
                }
                else
                {
                    _ipAddrBox.Visible = false;
                    _tcpPortBox.Visible = false;
                    for (int i = 0; i < Strings.Count; i++)
                    {
                        strPanel = (StringPanelItem)Strings[i];
                        if ((strPanel.Text == SSMHDStrings.STR("Network Address"))
                         || ((i > 1) && (strPanel.Text == SSMHDStrings.STR("Port"))))
                        {
                            strPanel.State = ItemState.Disabled;
                            Strings[i] = strPanel;
                        }
                    }
                }

                int timeoutX = 0;
                int timeoutY = 0;
                // Serial and network share the timeout and installation type section. Virtual
                // disables all of it in the else branch below.
                if ((type == CommType.Serial) || (type == CommType.Cloud))
                {
                    _installationTypeCombo.Visible = true;
                    // to enable sensor id combo...
                    InstallationTypeSelectionChanged(_installationTypeCombo,null);
                    timeoutX = 114;
                    timeoutY = 98;
                    if (type == CommType.Cloud)
                    {
                        timeoutY = timeoutY+9;
                    }
                    if (BaseGlobals.ZoomFactor == 2)
                    {
                        timeoutX = 122;
                    }
// The same zoom-based x offsets as in the first build keep the timeout box in line after a type
// change.
if(BaseGlobals.ZoomFactor == 3)
	{
		timeoutX = 125;
	}
                    _timeoutBox.Location = BaseGlobals.MultiAdjust(timeoutX,timeoutY,true,true,false);
                    // The timeout box is collapsed on every type change, matching the Expand icon
                    // being re-enabled below.
                    _timeoutBox.Visible = false;

                    // Timeout and Installation Type labels follow the connection state. Sensor ID
                    // is also Disabled for an isolated sensor.
                    for (int i = 0; i < Strings.Count; i++)
                    {
                        strPanel = (StringPanelItem)Strings[i];
                        if ((strPanel.Text == SSMHDStrings.STR("Timeout"))
                         || (strPanel.Text == SSMHDStrings.STR("Installation Type"))
                         || (strPanel.Text == SSMHDStrings.STR("Sensor ID")))
                        {
                            if (ConnectionState == CommStatus.disconnected)
                            {
                                if (strPanel.Text == SSMHDStrings.STR("Sensor ID"))
                                {
                                    if (_installationTypeCombo.SelectedIndex == 1)
                                    {
                                        strPanel.State = ItemState.Normal;
                                    }
                                    else
                                    {
                                        strPanel.State = ItemState.Disabled;
                                    }
                                }
                                else
                                {
                                    strPanel.State = ItemState.Normal;
                                }
                            }
                            else
                            {
                                // While connected, labels that apply are marked Selected to show
                                // they are locked. Sensor ID stays Disabled for an isolated
                                // sensor.
                                if ((strPanel.Text == SSMHDStrings.STR("Sensor ID")) && (_installationTypeCombo.SelectedIndex == 0))
                                {
                                    strPanel.State = ItemState.Disabled;
                                }
                                else
                                {
                                    strPanel.State = ItemState.Selected;
                                }
                            }
                            // The timeout label is moved with the 9-unit network offset because
                            // the layout differs by type.
                            if (strPanel.Text == SSMHDStrings.STR("Timeout"))
                            {
                                timeoutY = 102;
                                if (type == CommType.Cloud)
                                {
                                    timeoutY = timeoutY+9;
                                }
                                strPanel.TextRect = new Rectangle(110, timeoutY, 81, 15);
                            }
                            Strings[i] = strPanel;
                        }
                    }

                    // The TimeoutExpand icon is moved to the current type's row. The Hide icon
                    // stays where it was until ExpandHideTimeout moves it when the box is opened.
                    for (int i = 0; i < Images.Count; i++)
                    {
                        image = (ImagePanelItem)Images[i];
                        if (image.Name == "TimeoutExpand")
                        {
                            timeoutY = 101;
                            if (type == CommType.Cloud)
                            {
                                timeoutY = timeoutY+9;
                            }
                            image.Location = new Point(192,timeoutY);
                            image.State = ItemState.Normal;
                            Images[i] = image;
                        }
                        if (image.Name == "TimeoutHide")
                        {
                            image.State = ItemState.Disabled;
                            Images[i] = image;
                        }
                        // The search icon is usable only for multi-drop. It is Normal while
                        // disconnected and Selected while connected.
                        if (image.Name == "SensorSearch")
                        {
                            if (ConnectionState == CommStatus.disconnected)
                            {
                                if (_installationTypeCombo.SelectedIndex == 1)
                                {
                                    image.State = ItemState.Normal;
                                }
                                else
                                {
                                    image.State = ItemState.Disabled;
                                }
                            }
                            else
                            {
                                if (_installationTypeCombo.SelectedIndex == 1)
                                {
                                    image.State = ItemState.Selected;
                                }
                                else
                                {
                                    image.State = ItemState.Disabled;
                                }
                            }
                            Images[i] = image;
                        }
                    }
                }
                else
                {
                    // Virtual connections have no timeout, installation type or sensor ID, so
                    // those inputs are hidden and every related label and icon is disabled.
                    _installationTypeCombo.Visible = false;
                    _idBox.Visible = false;
                    _timeoutBox.Visible = false;

                    for (int i = 0; i < Strings.Count; i++)
                    {
                        strPanel = (StringPanelItem)Strings[i];
                        if ((strPanel.Text == SSMHDStrings.STR("Timeout"))
                         || (strPanel.Text == SSMHDStrings.STR("Installation Type"))
                         || (strPanel.Text == SSMHDStrings.STR("Sensor ID")))
                        {
                            strPanel.State = ItemState.Disabled;
                            Strings[i] = strPanel;
                        }
                    }

                    for (int i = 0; i < Images.Count; i++)
                    {
                        image = (ImagePanelItem)Images[i];
                        if (image.Name == "TimeoutExpand")
                        {
                            image.State = ItemState.Disabled;
                            Images[i] = image;
                        }
                        if (image.Name == "TimeoutHide")
                        {
                            image.State = ItemState.Disabled;
                            Images[i] = image;
                        }
                        if (image.Name == "FlowControlExpand")
                        {
                            image.State = ItemState.Disabled;
                            Images[i] = image;
                        }
                        if (image.Name == "FlowControlHide")
                        {
                            image.State = ItemState.Disabled;
                            Images[i] = image;
                        }
                        if (image.Name == "SensorSearch")
                        {
                            image.State = ItemState.Disabled;
                            Images[i] = image;
                        }
                    }

                }

                // Switching to Virtual reloads the traffic controls from the cached properties, so
                // values set through VirtualFilePropsStruct appear now.
                if (type == CommType.Virtual)
                {
                    _virtualBrowse.Visible = true;
                    _styleCombo.SelectedIndex = _virtualFileProperties._style;
                    _styleCombo.Visible = true;
                    _flowCombo.SelectedIndex = _virtualFileProperties._flow;
                    _flowCombo.Visible = true;
                    _aveVirtualSpeed.InputString = _virtualFileProperties._aveSpeed.ToString();
                    _aveVirtualSpeed.Visible = true;
                    _speedUnitsCombo.SelectedIndex = _virtualFileProperties._aveSpeedUnits;
                    _speedUnitsCombo.Visible = true;
                    
                    for (int i = 0; i < Strings.Count; i++)
                    {
                        strPanel = (StringPanelItem)Strings[i];
                        if ((strPanel.Text == SSMHDStrings.STR("Virtual Sensor File"))
                         || (strPanel.Text == SSMHDStrings.STR("Traffic Properties:"))
                         || (strPanel.Text == SSMHDStrings.STR("Style"))
                         || (strPanel.Text == SSMHDStrings.STR("Flow"))
                         || (strPanel.Text == SSMHDStrings.STR("Average Speed")))
                        {
                            if (ConnectionState == CommStatus.disconnected)
                            {
                                strPanel.State = ItemState.Normal;
                            }
                            else
                            {
                                strPanel.State = ItemState.Selected;
                            }
                            Strings[i] = strPanel;
                        }
                    }

                    // The phone book does not apply to virtual connections and is disabled. Other
                    // types turn it back to Normal in the else branch.
                    for (int i = 0; i < Images.Count; i++)
                    {
                        image = (ImagePanelItem)Images[i];
                        if (image.Name == "Phonebook")
                        {
                            image.State = ItemState.Disabled;
                            Images[i] = image;
                        }
                        if (image.Name == "AdvancedSettings")
                        {
                            Images[i] = image;
                        }
                    }
                }
                else
                {
                    _virtualBrowse.Visible = false;
                    _styleCombo.Visible = false;
                    _flowCombo.Visible = false;
                    _aveVirtualSpeed.Visible = false;
                    _speedUnitsCombo.Visible = false;

                    for (int i = 0; i < Strings.Count; i++)
                    {
                        strPanel = (StringPanelItem)Strings[i];
                        if ((strPanel.Text == SSMHDStrings.STR("Virtual Sensor File"))
                         || (strPanel.Text == SSMHDStrings.STR("Traffic Properties:"))
                         || (strPanel.Text == SSMHDStrings.STR("Style"))
                         || (strPanel.Text == SSMHDStrings.STR("Flow"))
                         || (strPanel.Text == SSMHDStrings.STR("Average Speed")))
                        {
                            strPanel.State = ItemState.Disabled;
                            Strings[i] = strPanel;
                        }
                    }

                    for (int i = 0; i < Images.Count; i++)
                    {
                        image = (ImagePanelItem)Images[i];
                        if (image.Name == "Phonebook")
                        {
                            image.State = ItemState.Normal;
                            Images[i] = image;
                        }
                        if (image.Name == "AdvancedSettings")
                        {
                            image.State = ItemState.Disabled;
                            Images[i] = image;
                        }
                    }
                }
                // The pass-key icon is refreshed on every reload: Normal only while connected.
                for (int i = 0; i < Images.Count; i++)
                {
                    image = (ImagePanelItem)Images[i];
                    if (image.Name == "Key")
                    {
                        image.State = ItemState.Normal;
                        if (ConnectionState != CommStatus.connected)
                        {
                            image.State = ItemState.Disabled;
                        }
                        Images[i] = image;
                    }
                    if (image.Name == "ErrorLog")
                    {
                        image.State = ItemState.Disabled;
                        if (HDDriver.RouterErrorLog.NumEntries > 0)
                        {
                            image.State = ItemState.Normal;
                        }
                    }
                }


                // Push the cached settings back into the controls. The type-specific values, such
                // as the timeout from the driver, then match the newly selected type.
                WxCommSettings = _wxCommSettings;
            }
        }
		/// <summary>
		/// Enables or disables every input. Labels switch only between Normal and Selected, so
		/// labels that are Disabled because they do not apply to the current type stay Disabled.
		/// </summary>
		private void EnableInputs(bool enable)
        {
            // Every input is switched, including hidden ones, so a control shown later by a type
            // change already has the right enabled state.
            _portCombo.Enabled = enable;
            _baudCombo.Enabled = enable;
            _flowControlCombo.Enabled = enable;
            _timeoutBox.Enabled = enable;
            _ipAddrBox.Enabled = enable;
            _tcpPortBox.Enabled = enable;
            _virtualBrowse.Enabled = enable;
            _styleCombo.Enabled = enable;
            _flowCombo.Enabled = enable;
            _aveVirtualSpeed.Enabled = enable;
            _speedUnitsCombo.Enabled = enable;
            _installationTypeCombo.Enabled = enable;
            _idBox.Enabled = enable;

            // Locking maps to Selected, not Disabled, so a later unlock can tell locked labels
            // apart from labels that do not apply to the type.
            ItemState state = ItemState.Normal;
            if (!enable)
            {
                state = ItemState.Selected;
            }
            for (int i = 0; i < Strings.Count; i++)
            {
                StringPanelItem item = (StringPanelItem)Strings[i];
                if (item.State != state)
                {
                    if ((item.State == ItemState.Normal)
                     || (item.State == ItemState.Selected))
                    {
                        item.State = state;
                        Strings[i] = item;
                    }
                }
            }

            // The type buttons follow the same rule as in the ConnectionState setter: all Normal
            // while disconnected, only the active type Normal while connected.
            for (int i = 0; i < Images.Count; i++)
            {
                // Here the type buttons are always written back, even when their state did not
                // change.
                ImagePanelItem item = (ImagePanelItem)Images[i];
                if ((item.Name == "Serial")
                 || (item.Name == "Cloud")
                 || (item.Name == "Virtual"))
                {
                    if (ConnectionState == CommStatus.disconnected)
                    {
                        item.State = ItemState.Normal;
                    }
                    else
                    {
                        item.State = ItemState.Selected;
                        if ((item.Name == "Serial") && (ConnectionType == CommType.Serial))
                        {
                            item.State = ItemState.Normal;
                        }
                        else if ((item.Name == "Cloud") && (ConnectionType == CommType.Cloud))
                        {
                            item.State = ItemState.Normal;
                        }
                        else if ((item.Name == "Virtual") && (ConnectionType == CommType.Virtual))
                        {
                            item.State = ItemState.Normal;
                        }
                    }
                    Images[i] = item;
                }
            }
        }
		private void PortComboFocused(object sender, EventArgs e)
        {
            // Only the item list is refreshed. The returned array is not needed here.
            RetrieveCOMPortsFromRegistry();
        }
        /// <summary>
        /// This returns "Search" followed by the system's serial ports, sorted by name length first
        /// and then by CompareTo. For example, COM10, COM2 and COM1 become COM1, COM2, COM10, where
        /// a plain string sort would put COM10 before COM2.
        /// </summary>
        private string[] RetrieveCOMPortsFromRegistry()
        {
            // The port names come from System.IO.Ports.SerialPort.GetPortNames and are placed by
            // insertion into a list kept sorted by length, then by CompareTo.
            string[] sArr = System.IO.Ports.SerialPort.GetPortNames();
            ArrayList slist = new ArrayList();
            for (int i = 0; i < sArr.Length; i++)
            {
                bool added = false;
                for (int j = 0; j < slist.Count; j++)
                {
                    // Among names of equal length, the new name goes before the first one that
                    // compares greater. A duplicate name compares equal and goes after its twin.
                    if (sArr[i].Length == ((string)slist[j]).Length)
                    {
                        if (sArr[i].CompareTo((string)slist[j]) < 0)
                        {
                            slist.Insert(j, sArr[i]);
                            added = true;
                            break;
                        }
                    }
                    else if (sArr[i].Length < ((string)slist[j]).Length)
                    {
                        slist.Insert(j, sArr[i]);
                        added = true;
                        break;
                    }
                }
                // A name longer than, or sorting after, everything placed so far is appended at
                // the end.
                if (!added)
                {
                    slist.Add(sArr[i]);
                }
            }
            // "Search" is always the first item, which makes index 0 of the port list the
            // automatic choice even when no serial ports exist.
            slist.Insert(0,SSMHDStrings.STR("Search"));
            // The items are refilled through Invoke, so the change runs on the combo's UI thread.
            // This is skipped until the combo's handle exists.
            if ((_portCombo != null) && (_portCombo.IsHandleCreated))
            {
                _portCombo.Invoke((System.Action)(() =>
                {
                    _portCombo.Items.Clear();
                    for (int i = 0; i < slist.Count; i++)
                    {
                        _portCombo.Items.Add(slist[i]);
                    }
                }
                ));
            }
            // The list is copied into a plain string array for the COMPorts property.
            sArr = new string[slist.Count];
            for(int i = 0; i < slist.Count; i++)
            {
                sArr[i] = (string)slist[i];
            }
            return sArr;
        }
        /// <summary>
        /// Pressing the button of the type that is already selected hides the panel and raises no
        /// event. Choosing a different type rebuilds the controls first, then notifies the
        /// listeners.
        /// </summary>
        private void ConnectMenuImageItemClicked(string name, int index)
        {
            // The three type buttons act as toggles. Pressing the current type hides the whole
            // panel instead of reloading it.
            if (name == "Serial")
            {
                if (ConnectionType != CommType.Serial)
                {
                    LoadControls(CommType.Serial);
                    Invalidate();
                }
                else
                {
                    Hide();
                    return;
                }
                
                if (SerialClick != null)
                {
                    SerialClick(name,index);
                }
            }
            if (name == "Cloud")
            {
                if (ConnectionType != CommType.Cloud)
                {
                    LoadControls(CommType.Cloud);
                    Invalidate();
                }
                else
                {
                    Hide();
                    return;
                }

                if (CloudClick != null)
                {
                    CloudClick(name,index); ;
                }
            }
            if (name == "Virtual")
            {
                if (ConnectionType != CommType.Virtual)
                {
                    LoadControls(CommType.Virtual);
                    Invalidate();
                }
                else
                {
                    Hide();
                    return;
                }

                if (VirtualClick != null)
                {
                    VirtualClick(name,index);
                }        
            }
            // The search, phone book, pass key, error log and advanced settings items only forward
            // the click to their events. No panel state changes here.
            if (name == "SensorSearch")
            {
                if (SensorSearchClick != null)
                {
                    SensorSearchClick(name, index);
                }
            }
            if (name == "Phonebook")
            {
                if (PhoneBookClick != null)
                {
                    PhoneBookClick(name,index);
                }
            }
            if (name == "Key")
            {
                if (PassKeyClick != null)
                {
                    PassKeyClick(name,index);
                }
            }
            if (name == "ErrorLog")
            {
                if (ErrorLogClick != null)
                {
                    ErrorLogClick(name, index);
                }
            }
            if (name == "AdvancedSettings")
            {
                if (AdvancedSettingsClick != null)
                {
                    AdvancedSettingsClick(name, index);
                }
            }
        }
        /// <summary>
        /// Expand and Hide icons sit in the same spot. Only one of the pair is enabled at a time,
        /// and its partner is two slots away in Images, as added in LoadControls.
        /// </summary>
        private void ExpandHideFlowControl(string name, int index)
        {
            // The pressed icon is disabled first, so the Expand and Hide pair never has both icons
            // usable at once.
            ImagePanelItem item = (ImagePanelItem)Images[index];
            ImagePanelItem newItem = new ImagePanelItem();
            item.State = ItemState.Disabled;
            Images[index] = item;

            if (name == "FlowControlExpand")
            {
                // With the items in the order LoadControls adds them, FlowControlExpand sits at
                // index 4 and FlowControlHide at index 6, so index + 2 reaches the partner.
                newItem = (ImagePanelItem)Images[index+2];
                newItem.State = ItemState.Normal;
                Images[index+2] = newItem;
                Invalidate(newItem.GetImageRect());

                _flowControlCombo.Show();
            }
            if (name == "FlowControlHide")
            {
                item.State = ItemState.Disabled;
                Images[index] = item;
                newItem = (ImagePanelItem)Images[index-2];
                newItem.State = ItemState.Normal;
                Images[index-2] = newItem;
                Invalidate(newItem.GetImageRect());

                // Collapsing hides the combo but keeps its selection, so the flow control setting
                // still reaches the settings getter.
                _flowControlCombo.Hide();
            }
        }
        private void ExpandHideTimeout(string name, int index)
        {
            // The timeout pair works like the flow-control pair, with TimeoutExpand at index 5 and
            // TimeoutHide at index 7 in LoadControls' order.
            ImagePanelItem item = (ImagePanelItem)Images[index];
            ImagePanelItem newItem = new ImagePanelItem();
            item.State = ItemState.Disabled;
            Images[index] = item;

            if (name == "TimeoutExpand")
            {
                item.State = ItemState.Disabled;
                Images[index] = item;
                newItem = (ImagePanelItem)Images[index+2];
                newItem.State = ItemState.Normal;
                // The Hide icon is placed with the same 9-unit network offset as the Expand icon,
                // so it covers it exactly.
                int timeoutyd = 101;
                if (ConnectionType == CommType.Cloud)
                {
                    timeoutyd = timeoutyd+9;
                }
                newItem.Location = new Point(192,timeoutyd);
                Images[index+2] = newItem;
                Invalidate(newItem.GetImageRect());

                _timeoutBox.Show();
            }
            if (name == "TimeoutHide")
            {
                item.State = ItemState.Disabled;
                Images[index] = item;
                newItem = (ImagePanelItem)Images[index-2];
                newItem.State = ItemState.Normal;
                Images[index-2] = newItem;
                Invalidate(newItem.GetImageRect());

                // Hiding the box keeps its value, so the timeout is still read by the settings
                // getter.
                _timeoutBox.Hide();
            }
        }
        /// <summary>
        /// Index 0 (isolated sensor) hides the Sensor ID box and disables its label and the search
        /// icon. Index 1 (multi-drop) shows them, except for virtual connections. The icon and
        /// label states are only touched once LoadControls has created them.
        /// </summary>
        private void InstallationTypeSelectionChanged(object sender, EventArgs e)
        {
            // This handler also runs once during the first build, when setting the index to 0
            // triggers it while _loaded is still false.
            if (_installationTypeCombo.SelectedIndex == 0)
            {
                _idBox.Visible = false; 

                if (_loaded)
                {
                    // The search icon and Sensor ID label are found by name and by translated
                    // text, so their positions in the lists do not matter here.
                    int index = GetImageIndex("SensorSearch");
                    ImagePanelItem img = (ImagePanelItem)GetImage("SensorSearch");
                    img.State = ItemState.Disabled;
                    Images[index] = img;

                    StringPanelItem str = GetString(SSMHDStrings.STR("Sensor ID"));
                    index = GetStringIndex(SSMHDStrings.STR("Sensor ID"));
                    str.State = ItemState.Disabled;
                    Strings[index] = str;
                    Invalidate();
                }
            }
            else
            {
                // For virtual connections, choosing multi-drop changes nothing, and the ID box
                // stays hidden.
                if (ConnectionType == CommType.Virtual)
                    return;

                _idBox.Visible = true;

                if (_loaded)
                {
                    int index = GetImageIndex("SensorSearch");
                    ImagePanelItem img = (ImagePanelItem)GetImage("SensorSearch");
                    img.State = ItemState.Normal;
                    Images[index] = img;

                    StringPanelItem str = GetString(SSMHDStrings.STR("Sensor ID"));
                    index = GetStringIndex(SSMHDStrings.STR("Sensor ID"));
                    str.State = ItemState.Normal;
                    Strings[index] = str;
                    Invalidate();
                }
            }
        }
        /// <summary>
        /// This returns the port name to store in the settings. The translated "Search" entry, and
        /// the older "Auto-detect" or "AutoDetect" spellings, all become the plain "Search". Any
        /// text without "COM" in it, or a combo with no items, also gives "Search". For example,
        /// "COM3" is returned unchanged and "abc" becomes "Search".
        /// </summary>
        public string GetPortComboTextUntranslated()
        {
            // A null combo or an empty item list skips the checks and falls through to "Search".
            if ((_portCombo != null) && (_portCombo.Items != null) && (_portCombo.Items.Count > 0))
            {
                bool isDropdown = false;
                string comboText = _portCombo.Text;
                // The text is first matched against the list items, and a matching "Search"
                // variant is normalised to the plain untranslated word.
                for (int i = 0; i < _portCombo.Items.Count; i++)
                {
                    if (comboText == (string)_portCombo.Items[i])
                    {
                        if ((comboText == SSMHDStrings.STR("Search")) || (comboText == "Auto-detect") || (comboText == "AutoDetect"))
                        {
                            comboText = "Search";
                            isDropdown = true;
                            break;
                        }
                        else if (comboText.IndexOf("COM") >= 0)
                        {
                            isDropdown = true;
                            break;
                        }
                    }
                }
                
                // Text typed by hand that is not in the list is still accepted when it contains
                // "COM". For example, "COM7" is returned even if only COM1 is listed.
                if (!isDropdown)
                {
                    if (comboText.IndexOf("COM") >= 0)
                    {
                        isDropdown = true;
                    }
                }

                if (isDropdown)
                {
                    return comboText;
                }
            }

            return "Search";
        }

        #endregion

        #region // Phonebook methods
        /// <summary>
        /// Applies a phone book entry. It switches the connection type if needed, so the right
        /// controls exist, and then fills them. A port or baud text that is not in the combo gives
        /// IndexOf -1, which clears the selection.
        /// </summary>
        public void AddUpdatedwxInfoFromAddressItem(AddressBookItem item, bool isSearch)
        {   
            // The entry type is compared with translated strings, so the comparison relies on
            // entries stored in the current language.
            if (item.Type == SSMHDStrings.STR("Serial"))
            {
                if (ConnectionType != CommType.Serial)
                {
                    LoadControls(CommType.Serial);
                    Invalidate();
                }

                // The entry's port and baud texts must match combo items exactly. For example, a
                // baud of "9600 bps" selects index 1.
                _portCombo.SelectedIndex = _portCombo.Items.IndexOf(item.COM_Port);
                _baudCombo.SelectedIndex = _baudCombo.Items.IndexOf(item.Baud);
            }
            else if(item.Type == SSMHDStrings.STR("Internet"))
            {
                // Internet entries switch the panel to the Cloud type before their address fields
                // are applied.
                if (ConnectionType != CommType.Cloud)
                {
                    LoadControls(CommType.Cloud);
                    Invalidate();
                }

                // While searching, the network address and port already shown in the boxes are
                // kept.
                if (!isSearch)
                {
                    _ipAddrBox.Text = item.IP_Address;
                    _tcpPortBox.InputString = item.IP_Port;
                }
            }

            // The entry's subnet ID is only applied when multi-drop is selected.
            if (_installationTypeCombo.SelectedIndex == 1)
            {
                _idBox.InputString = item.SubnetID;
            }
        }
        /// <summary>
        /// Each virtual traffic property change updates the cached struct and raises
        /// VirtualFilePropsChanged with the whole struct.
        /// </summary>
        private void VirtualSensorStylePropertyChanged(object sender, EventArgs e)
        {
            // The combo's selected index is stored as the style value, so 0 is "Pattern" and 1 is
            // "Random".
            _virtualFileProperties._style = _styleCombo.SelectedIndex;
            if (VirtualFilePropsChanged != null)
            {
                VirtualFilePropsChanged(VirtualFilePropsStruct);
            }
        }
        private void VirtualSensorFlowPropertyChanged(object sender, EventArgs e)
        {
            // The flow index 0 to 2 is stored directly, following the order Light, Medium, Heavy.
            _virtualFileProperties._flow = _flowCombo.SelectedIndex;
            if (VirtualFilePropsChanged != null)
            {
                VirtualFilePropsChanged(VirtualFilePropsStruct);
            }
        }
        private void VirtualSensorSpeedUnitsPropertyChanged(object sender, EventArgs e)
        {
            // Units are stored as the combo index: 0 for mph and 1 for kph.
            _virtualFileProperties._aveSpeedUnits = _speedUnitsCombo.SelectedIndex;
            if (VirtualFilePropsChanged != null)
            {
                VirtualFilePropsChanged(VirtualFilePropsStruct);
            }
        }
        private void AveVirtualSpeedPropertyChanged(int field, int val, double fval)
        {
            // Only the integer value is used. The field number and floating value from the box are
            // ignored.
            _virtualFileProperties._aveSpeed = val;
            if (VirtualFilePropsChanged != null)
            {
                VirtualFilePropsChanged(VirtualFilePropsStruct);
            }
        }
        /// <summary>
        /// The driver's file is updated and listeners are told only when the dialog was accepted
        /// and a different file was picked.
        /// </summary>
        private void VirtualBrowseNewDialogResults(DialogResult result, string curFilename)
        {
            // Cancelling the dialog, or choosing the file the driver already uses, changes nothing
            // and raises no event.
            if (result == DialogResult.OK)
            {
                if (curFilename != HDDriver.VirtualSensorFile)
                {
                    HDDriver.VirtualSensorFile = curFilename;
                    if (VirtualSensorFilenameChanged != null)
                    {
                        VirtualSensorFilenameChanged(this,null);
                    }
                }
            }
        }
        #endregion
    }
}
