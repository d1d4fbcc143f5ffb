/*
 * Shows a small popup menu for one lane of a sidebar. It lists the lane's title, range and width,
 * plus direction for wizard and user lanes, above image buttons to copy the lane, copy the
 * sidebar, pause or resume auto configuration and toggle lane alignment. The constructor copies
 * the given lane list, picks the lane at the clicked bin, and sizes and places the controls by
 * that lane's state; OnPaint then redraws dividers, title, stats and button labels on each paint.
 * A press is recorded in _buttonPressed, either by an image button's Click or by hit-testing the
 * label text in OnMouseDown and OnMouseUp. ButtonMouseUp then calls HandleButtonPressed, which
 * raises the copy or alignment events or sends a pause or play message to the sensor.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.IO;
using HDProtocol;
using LorvoRa;
using SSMHDLanguage;

namespace SSMHDJobs
{
    public partial class SidebarClickPopup: BaseDlgBox
    {
        /// <summary>
        /// Signature of CopyLane, which receives the lane selected in this popup.
        /// </summary>
        public delegate void SidebarPopupAddEvent(HDLane lane);
        /// <summary>
        /// Signature of CopyEntireCfg, which receives the popup's own copy of the sidebar lane
        /// list.
        /// </summary>
        public delegate void SidebarPopupCopyEvent(LaneList list);
        /// <summary>
        /// Signature of ShowLaneAlignment, which receives the alignment flag after it has been
        /// toggled.
        /// </summary>
        public delegate void SidebarAlignmentEvent(bool showAlignment);

        /// <summary>
        /// Raised by HandleButtonPressed for code 0, and only while the copy lane button is
        /// enabled.
        /// </summary>
        public event SidebarPopupAddEvent CopyLane;
        /// <summary>
        /// Raised by HandleButtonPressed for code 1.
        /// </summary>
        public event SidebarPopupCopyEvent CopyEntireCfg;
        /// <summary>
        /// Raised by HandleButtonPressed for code 3 with the new value of _showAlignment.
        /// </summary>
        public event SidebarAlignmentEvent ShowLaneAlignment;

        /// <summary>
        /// True only when the constructor's window argument is 1; only then is the pause/play
        /// button added, and its label drawn and hit-tested.
        /// </summary>
        private bool _isAutoCfgPopup;
        /// <summary>
        /// Sensor's auto configuration pause state. IsSensorPaused reads it in the constructor, and
        /// HandleButtonPressed flips it only after a Set message succeeds; it picks the play or
        /// pause icon and the label text.
        /// </summary>
        private bool _paused;
        /// <summary>
        /// Set only when align is true on an auto configuration popup; it adds 25 to the popup
        /// height and shows the alignment button and label.
        /// </summary>
        private bool _isAlignmentTool;
        /// <summary>
        /// Starts from the laneAlign argument and is flipped on each completed alignment press.
        /// </summary>
        private bool _showAlignment;

        private ImageButton _copyLaneBtn;
        private ImageButton _copySidebarBtn;
        private ImageButton _pausePlayBtn;
        private ImageButton _alignBtn;
        /// <summary>
        /// Pending action: -1 none, 0 copy lane, 1 copy sidebar, 2 pause/play, 3 alignment.
        /// ButtonMouseUp runs HandleButtonPressed only when it is 0 or more.
        /// </summary>
        private int _buttonPressed;

        private int _sidebarID;
        /// <summary>
        /// Popup's own copy of the sidebar lanes; the selected lane is looked up in it, and
        /// CopyEntireCfg receives this same object.
        /// </summary>
        private LaneList _laneList;
        private LaneList _roadwayList;
        /// <summary>
        /// Lane found at the clicked bin; its State picks the popup height, title, stats layout and
        /// which buttons are placed and hit-tested.
        /// </summary>
        private HDLane _laneSelected;

        private CALDAVIOBaseLabel _headerLbl;
        private CALDAVIOBaseLabel _rangeLbl;
        private CALDAVIOBaseLabel _rangeStrLbl;
        private CALDAVIOBaseLabel _widthLbl;
        private CALDAVIOBaseLabel _widthStrLbl;
        private CALDAVIOBaseLabel _directionLbl;
        private CALDAVIOBaseLabel _directionStrLbl;
        private CALDAVIOBaseLabel _copyLaneLbl;
        private CALDAVIOBaseLabel _copySidebarLbl;
        private CALDAVIOBaseLabel _pausePlayLbl;
        private CALDAVIOBaseLabel _alignLbl;
        #region Constructors
        /// <summary>
        /// Needs sidebarList to hold a lane at bin, since _laneSelected is used right after the
        /// lookup without a null check. Building the popup also sends a sensor query through
        /// IsSensorPaused.
        /// </summary>
        public SidebarClickPopup(int sidebarID, int window, LaneList roadwayList, LaneList sidebarList, int bin, bool align, bool laneAlign): base()
        {
            _sidebarID = sidebarID;
            _isAutoCfgPopup = false;
            // Any window value other than 1 is treated as a plain popup without the pause/play
            // button.
            if(window == 1)
            {
                _isAutoCfgPopup = true;
            }
            int extraPopupHeight = 0;
            _showAlignment = laneAlign;
            _isAlignmentTool = false;   //changes the size of the popup
            // The alignment tool needs both flags; for example align true with window 2 keeps the
            // extra height at 0 and leaves the alignment button hidden.
            if(align && _isAutoCfgPopup)
            {
                _isAlignmentTool = true;
                extraPopupHeight = 25;
            }

            _roadwayList = new LaneList();
            _roadwayList.CopyList(roadwayList);

            //Copy parameter from previous dialog (new lane list)
            this.SidebarLaneList = sidebarList;

            // The lookup uses the copy made by the SidebarLaneList setter just above, so that
            // setter must run first; with a null sidebarList the list is empty.
            _laneSelected = _laneList.GetLaneAtBin(bin);
            // Sizes pass through BaseGlobals.MultiAdjust, the same adjustment applied to label
            // rectangles before mouse hit-testing.
            this.Width = BaseGlobals.MultiAdjust(156, true, true);
            this.Height = BaseGlobals.MultiAdjust(156 + extraPopupHeight, true, true);
            // Excluded and shoulder areas get a shorter box; for example an excluded area with the
            // alignment tool gets MultiAdjust of 127 + 25 = 152 instead of 181.
            if((_laneSelected.State == LaneState.Excluded) || (_laneSelected.State == LaneState.Shoulder))
            {
                //Make menu box smaller.
                this.Height = BaseGlobals.MultiAdjust(127 + extraPopupHeight, true, true);
            }


            // Icons are embedded resources of this assembly, loaded by manifest name and each
            // opened at 22 by 16.
            Assembly myAssembly = Assembly.GetExecutingAssembly();
            Stream iconStream = myAssembly.GetManifestResourceStream ("SSMHDJobs.LanesJob.Graphics.copyLane.ico");
            Icon copyLaneICO = new Icon(iconStream, 22, 16);
            _copyLaneBtn = new ImageButton (copyLaneICO, copyLaneICO.Width, copyLaneICO.Height);

            iconStream = myAssembly.GetManifestResourceStream ("SSMHDJobs.LanesJob.Graphics.copySidebar.ico");
            Icon copyEntireCfgICO = new Icon(iconStream, 22, 16);
            _copySidebarBtn = new ImageButton (copyEntireCfgICO, copyEntireCfgICO.Width, copyEntireCfgICO.Height);

            iconStream = myAssembly.GetManifestResourceStream ("SSMHDJobs.LanesJob.Graphics.ShowAlignment.ico");
            Icon alignICO = new Icon(iconStream, 22, 16);
            _alignBtn = new ImageButton (alignICO, alignICO.Width, alignICO.Width);

            // IsSensorPaused also sets _paused, so the icon chosen here agrees with the labels
            // drawn later: the play icon when paused, the pause icon otherwise.
            if(IsSensorPaused())
            {
                iconStream = myAssembly.GetManifestResourceStream ("SSMHDJobs.LanesJob.Graphics.play.ico");
            }
            else
            {
                iconStream = myAssembly.GetManifestResourceStream ("SSMHDJobs.LanesJob.Graphics.pause.ico");
            }
            Icon pausePlayICO = new Icon(iconStream, 22, 16);
            _pausePlayBtn = new ImageButton (pausePlayICO, pausePlayICO.Width, pausePlayICO.Width);


            // All four buttons share one 29 by 21 size, so with x at 13 each button ends at 42,
            // and DrawButtons starts every label at x 47.
            _alignBtn.Size = this._pausePlayBtn.Size = this._copySidebarBtn.Size = this._copyLaneBtn.Size = _alignBtn.Size = new Size (29, 21);
            _copyLaneBtn.Location = new Point (13, 73);
            // Shoulder lanes get a disabled copy lane button, which also greys its label and stops
            // its label from being hit-tested.
            _copyLaneBtn.Enabled = this.EnableCopyLaneOption();
            _copyLaneBtn.Click += new EventHandler(this.PopupButtonClicked);
            _copySidebarBtn.Location = new Point (13, 97);
            _copySidebarBtn.Enabled = this.EnableCopySidebarOption();
            _copySidebarBtn.Click += new EventHandler(this.PopupButtonClicked);
            // Every button's Click goes to PopupButtonClicked, which only records which button was
            // pressed.
            _pausePlayBtn.Click += new EventHandler(this.PopupButtonClicked);
            _pausePlayBtn.Visible = false;
            // The pause/play button is shown only for automatic lanes, at y 121 with the alignment
            // button below at 145; for any other lane the two slots swap, so the alignment button
            // takes 121.
            if(_laneSelected.State == LaneState.AutoLane)
            {
                _pausePlayBtn.Location = new Point (13, 121);
                _pausePlayBtn.Visible = true;
                _alignBtn.Location = new Point (13, 145);
            }
            else
            {
                _pausePlayBtn.Location = new Point (13, 145);
                _alignBtn.Location = new Point (13, 121);
            }
            _alignBtn.Visible = false;
            if (_isAlignmentTool)
            {
                _alignBtn.Visible = true;
            }
            _alignBtn.Click += new EventHandler(this.PopupButtonClicked);

            // These handlers highlight and restore the matching label, and ButtonMouseUp also runs
            // the pending action.
            _copyLaneBtn.MouseDown += new MouseEventHandler(ButtonMouseDown);
            _copySidebarBtn.MouseDown += new MouseEventHandler(ButtonMouseDown);
            _pausePlayBtn.MouseDown += new MouseEventHandler(ButtonMouseDown);
            _alignBtn.MouseDown += new MouseEventHandler(ButtonMouseDown);

            _copyLaneBtn.MouseUp += new MouseEventHandler(ButtonMouseUp);
            _copySidebarBtn.MouseUp += new MouseEventHandler(ButtonMouseUp);
            _pausePlayBtn.MouseUp += new MouseEventHandler(ButtonMouseUp);
            _alignBtn.MouseUp += new MouseEventHandler(ButtonMouseUp);

            _copyLaneBtn.BackColor = _copySidebarBtn.BackColor = _pausePlayBtn.BackColor = _alignBtn.BackColor = Color.LightGray;

            // Copy buttons are always added; pause/play is added only on the auto configuration
            // popup, and alignment only with the alignment tool.
            this.Controls.Add(_copyLaneBtn);
            this.Controls.Add(_copySidebarBtn);

            if(_isAutoCfgPopup)
            {
                this.Controls.Add(_pausePlayBtn);
            }
            if (_isAlignmentTool)
            {
                this.Controls.Add(_alignBtn);

            }


            // No button is pending until a press is recorded.
            _buttonPressed = -1;

            // init the static labels
            Font f = new Font("Tahoma", 8.0f, FontStyle.Bold);
            // These rectangles are only a starting point: DrawTitle and DrawStats set the text on
            // each paint, and DrawStats also moves the range and width rows.
            _headerLbl = new CALDAVIOBaseLabel (new Rectangle(17, 9, 122, 14)); //selected lane info
            _headerLbl.TextFont = f;
            _headerLbl.TextColor = Color.Black;
            _headerLbl.Text = SSMHDStrings.STR("Automatic Lane");
            _headerLbl.TextAlign = CALDAVIOBaseLabel.Alignment.Middle;

            _rangeLbl = new CALDAVIOBaseLabel (new Rectangle(5, 32, 65, 14));
            _rangeLbl.TextFont = f;
            _rangeLbl.TextColor = Color.Black;
            _rangeLbl.Text = SSMHDStrings.STR("Range") + "=";
            _rangeLbl.TextAlign = CALDAVIOBaseLabel.Alignment.Right;

            _rangeStrLbl = new CALDAVIOBaseLabel (new Rectangle(70, 32, 80, 14));
            _rangeStrLbl.TextFont = f;
            _rangeStrLbl.TextColor = Color.Black;
            _rangeStrLbl.Text = "n/a";
            _rangeStrLbl.TextAlign = CALDAVIOBaseLabel.Alignment.Left;

            _widthLbl = new CALDAVIOBaseLabel (new Rectangle(5, 47, 65, 14));
            _widthLbl.TextFont = f;
            _widthLbl.TextColor = Color.Black;
            _widthLbl.Text = SSMHDStrings.STR("Width") + "=";
            _widthLbl.TextAlign = CALDAVIOBaseLabel.Alignment.Right;

            _widthStrLbl = new CALDAVIOBaseLabel (new Rectangle(70, 47, 80, 14));
            _widthStrLbl.TextFont = f;
            _widthStrLbl.TextColor = Color.Black;
            _widthStrLbl.Text = "n/a";
            _widthStrLbl.TextAlign = CALDAVIOBaseLabel.Alignment.Left;

            _directionLbl = new CALDAVIOBaseLabel (new Rectangle(5, 36, 65, 14));
            _directionLbl.TextFont = f;
            _directionLbl.TextColor = Color.Black;
            _directionLbl.Text = SSMHDStrings.STR("Direction") + "=";
            _directionLbl.TextAlign = CALDAVIOBaseLabel.Alignment.Left;

            _directionStrLbl = new CALDAVIOBaseLabel (new Rectangle(70, 36, 80, 14));
            _directionStrLbl.TextFont = f;
            _directionStrLbl.TextColor = Color.Black;
            _directionStrLbl.Text = "n/a";
            _directionStrLbl.TextAlign = CALDAVIOBaseLabel.Alignment.Left;

            // Button labels get no rectangle here; DrawButtons assigns one on each paint, and
            // OnMouseDown and OnMouseUp hit-test those rectangles.
            _copyLaneLbl = new CALDAVIOBaseLabel();
            _copyLaneLbl.TextFont = f;
            _copyLaneLbl.TextColor = Color.Black;
            _copyLaneLbl.Text = SSMHDStrings.STR("Copy Lane");
            _copyLaneLbl.TextAlign = CALDAVIOBaseLabel.Alignment.Left;
            this.AddLabel(_copyLaneLbl);

            _copySidebarLbl = new CALDAVIOBaseLabel();
            _copySidebarLbl.TextFont = f;
            _copySidebarLbl.TextColor = Color.Black;
            _copySidebarLbl.Text = SSMHDStrings.STR("Copy Sidebar");
            _copySidebarLbl.TextAlign = CALDAVIOBaseLabel.Alignment.Left;
            this.AddLabel(_copySidebarLbl);

            _pausePlayLbl = new CALDAVIOBaseLabel();
            _pausePlayLbl.TextFont = f;
            _pausePlayLbl.TextColor = Color.Black;
            _pausePlayLbl.Text = SSMHDStrings.STR("Pause Auto Cfg");
            _pausePlayLbl.TextAlign = CALDAVIOBaseLabel.Alignment.Left;
            this.AddLabel(_pausePlayLbl);

            _alignLbl = new CALDAVIOBaseLabel();
            _alignLbl.TextFont = f;
            _alignLbl.TextColor = Color.Black;
            _alignLbl.Text = SSMHDStrings.STR("Show Alignment");
            _alignLbl.TextAlign = CALDAVIOBaseLabel.Alignment.Left;
            this.AddLabel(_alignLbl);
        }
        #endregion


        #region Properties
        /// <summary>
        /// The setter clamps negatives to 0; for example -3 is stored as 0.
        /// </summary>
        public int SidebarID
        {
            get
            {
                return _sidebarID;
            }
            set
            {
                _sidebarID = value;
                if(_sidebarID < 0)
                {
                    _sidebarID = 0;
                }

            }
        }
        /// <summary>
        /// The setter copies the given list into _laneList, creating that list on first use; a null
        /// value leaves the current contents untouched. The getter returns the internal list
        /// itself.
        /// </summary>
        public LaneList SidebarLaneList
        {
            get
            {
                return _laneList;
            }
            set
            {
                if(_laneList == null)
                {
                    _laneList = new LaneList();
                }
                if(value != null)
                {
                    _laneList.CopyList(value);
                }
            }
        }
        /// <summary>
        /// The setter stores a new HDLane built from the value's description, state, direction,
        /// ranges, tuning parameters and approaches rather than the value itself; null is ignored.
        /// </summary>
        public HDLane LaneSelected
        {
            get
            {
                return _laneSelected;
            }
            set
            {
                if(value != null)
                {
                    _laneSelected = new HDLane(value.Description, value.State, value.Direction, value.NearRange,
                                               value.FarRange, value.TuningParams, value.Approaches);
                }
            }
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Highlights a button's label in pale yellow and draws it straight to the window through
        /// CreateGraphics rather than into the paint bitmap. Called by each button's MouseDown and
        /// by OnMouseDown, which passes a null event.
        /// </summary>
        private void ButtonMouseDown(object sender, MouseEventArgs e)
        {
            string sString = "";
            Graphics g = this.CreateGraphics();
            Color hiliterColor = Color.FromArgb(250, 247, 175);

            if(sender == _copyLaneBtn)
            {
                 //Hilighted Color
                _copyLaneLbl.BackColor = hiliterColor;
                _copyLaneLbl.OnDraw(g, false);
            }
            else if(sender == _copySidebarBtn)
            {
                    //Hilighted Color
                _copySidebarLbl.BackColor = hiliterColor;
                _copySidebarLbl.OnDraw(g, false);
            }
            else if(sender == _pausePlayBtn)
            {
                // The pause label text is refreshed from _paused before highlighting, so it names
                // the action a release would take.
                if(_paused == false)
                {
                    sString = SSMHDStrings.STR("Pause Auto Cfg");
                }
                else
                {
                    sString = SSMHDStrings.STR("Resume Auto Cfg");
                }
                _pausePlayLbl.Text = sString;
                //Hilighted Color
                _pausePlayLbl.BackColor = hiliterColor;
                _pausePlayLbl.OnDraw(g, false);
            }
            else if(sender == _alignBtn)
            {
                //Hilighted Color
                _alignLbl.BackColor = hiliterColor;
                _alignLbl.OnDraw(g, false);
            }
        }
        /// <summary>
        /// Restores the label to white. For pause/play with code 2 pending, it first reloads the
        /// icon and text from the current _paused; HandleButtonPressed then flips both if the
        /// sensor accepts the change. HandleButtonPressed runs last, and only when a code is
        /// pending.
        /// </summary>
        private void ButtonMouseUp(object sender, MouseEventArgs e)
        {
            string sString = "";
            Graphics g = this.CreateGraphics();
            Color hiliterColor = Color.White;

            if(sender == _copyLaneBtn)
            {
                _copyLaneLbl.BackColor = hiliterColor;
                _copyLaneLbl.OnDraw(g, false);
            }
            else if(sender == _copySidebarBtn)
            {
                _copySidebarLbl.BackColor = hiliterColor;
                _copySidebarLbl.OnDraw(g, false);
            }
            else if(sender == _pausePlayBtn)
            {

                // The icon and text are reloaded only while code 2 is pending; a cancelled press
                // just removes the highlight.
                if(_buttonPressed == 2)
                {
                    //Change icon
                    Assembly myAssembly = Assembly.GetExecutingAssembly();
                    Stream iconStream;
                    if(_paused)
                    {
                        sString = SSMHDStrings.STR("Resume Auto Cfg");
                        iconStream = myAssembly.GetManifestResourceStream ("SSMHDJobs.LanesJob.Graphics.play.ico");
                    }
                    else
                    {
                        sString = SSMHDStrings.STR("Pause Auto Cfg");
                        iconStream = myAssembly.GetManifestResourceStream ("SSMHDJobs.LanesJob.Graphics.pause.ico");
                    }

                    Icon pausePlayICO = new Icon(iconStream, 22, 16);
                    _pausePlayBtn.ChangeIcon = pausePlayICO;
                    _pausePlayLbl.Text = sString;
                }
                _pausePlayLbl.BackColor = hiliterColor;
                _pausePlayLbl.OnDraw(g, false);
            }
            else if(sender == _alignBtn)
            {
                _alignLbl.BackColor = hiliterColor;
                _alignLbl.OnDraw(g, false);
            }
            // OnMouseUp sets _buttonPressed back to -1 when the release lands outside the pressed
            // label, so the action runs only for a completed press.
            if(_buttonPressed >= 0)
            {
                this.HandleButtonPressed();
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Resets all four labels to white, clearing any highlight left by ButtonMouseDown, then
        /// sets label rectangles, colours and pause text for the current lane and draws the labels
        /// into g. Each label sits about 5 pixels below its button's top; for example the copy lane
        /// button at y 73 has its label at 78.
        /// </summary>
        private void DrawButtons(Graphics g)
        {
            Font f = new Font("Tahoma", 8.0f, FontStyle.Bold);
            Color grey = Color.FromArgb(192, 192, 192);
            Color black = Color.Black;
            //Default
            _copyLaneLbl.BackColor = Color.White;
            _copySidebarLbl.BackColor = Color.White;
            _pausePlayLbl.BackColor = Color.White;
            _alignLbl.BackColor = Color.White;

            Color textColor;
            // Wizard and user lanes show a direction row, so their copy buttons move down to 101
            // and 126, and neither the pause nor the alignment label is drawn.
            if((_laneSelected.State == LaneState.WizLane) ||  (_laneSelected.State == LaneState.UserLane))
            {
                _copyLaneBtn.Location = new Point(13, 101);
                _copySidebarBtn.Location = new Point(13, 126);
                _copyLaneLbl.TextRect = new Rectangle(47, 106, 104, 14);
                _copySidebarLbl.TextRect = new Rectangle(47, 130, 104, 14);

                // Disabled buttons get grey text; for copy lane that happens only on a shoulder
                // lane.
                textColor = black;
                if (!_copyLaneBtn.Enabled)
                {
                    textColor = grey;
                }
                _copyLaneLbl.TextColor = textColor;
                _copyLaneLbl.OnDraw(g, false);
                textColor = black;
                if (!_copySidebarBtn.Enabled)
                {
                    textColor = grey;
                }
                _copySidebarLbl.TextColor = textColor;
                _copySidebarLbl.OnDraw(g, false);
            }
            else
            {
                // The default layout matches the constructor's button slots at 73, 97, 121 and
                // 145, with labels at 78, 102, 126 and 150.
                _copyLaneLbl.TextRect = new Rectangle(47, 78, 104, 14);
                _copySidebarLbl.TextRect = new Rectangle(47, 102, 104, 14);
                
                Rectangle r;
                r = new Rectangle(47, 126, 104, 14);
                _pausePlayLbl.TextRect = r;
                _alignLbl.TextRect = new Rectangle(47, 150, 104, 14);

                textColor = black;
                if (!_copyLaneBtn.Enabled)
                {
                    textColor = grey;
                }
                _copyLaneLbl.TextColor = textColor;
                _copyLaneLbl.OnDraw(g, false);
                textColor = black;
                if (!_copySidebarBtn.Enabled)
                {
                    textColor = grey;
                }
                _copySidebarLbl.TextColor = textColor;
                _copySidebarLbl.OnDraw(g, false);

                //Check if this is the Main AutoConfig window
                if(_isAutoCfgPopup)
                {
                    // The text shows what a press would do: resume when paused, pause otherwise.
                    if(_paused)
                    {
                        _pausePlayLbl.Text = SSMHDStrings.STR("Resume Auto Cfg");
                    }
                    else
                    {
                        _pausePlayLbl.Text = SSMHDStrings.STR("Pause Auto Cfg");
                    }
                    if (_isAlignmentTool)
                    {
                        // Excluded and shoulder areas have their alignment button at y 121, so the
                        // alignment label takes the 126 row and the pause label drops to 150,
                        // matching the constructor's swapped slots.
                        if ((_laneSelected.State == LaneState.Excluded) ||
                            (_laneSelected.State == LaneState.Shoulder))
                        {
                            _alignLbl.TextRect = r;
                            _pausePlayLbl.TextRect = new Rectangle(47, 150, 104, 14);
                        }
                        _alignLbl.OnDraw(g, false);
                    }
                    _pausePlayLbl.TextColor = black;
                    _pausePlayLbl.OnDraw(g, false);
                }
            }
        }
        /// <summary>
        /// Draws two four-line dividers, each with highlight lines on both outer rows and dark then
        /// light grey between; the top one fills y 28 to 31 under the title.
        /// </summary>
        private void DrawDividers(Graphics g)
        {
            Color darkGray = Color.DarkGray;
            Color hilightColor = Color.FromArgb (250, 247, 175);    //A little darker yellow
            Color lightGray = Color.LightGray;

            //First Divider

            BaseGlobals.DrawLine (g, hilightColor, 5, 28, 150, 28);
            BaseGlobals.DrawLine (g, hilightColor, 5, 31, 150, 31);

            BaseGlobals.DrawLine (g, darkGray, 5, 29, 150, 29);

            BaseGlobals.DrawLine (g, lightGray, 5, 30, 150, 30);

            //Lower Divider
            int dividerOffset;
            // The lower divider sits at y 91 to 94 for wizard and user lanes, between their width
            // row ending at 84 and the copy button at 101. For other lanes it is 26 higher at 65
            // to 68, between the width row ending at 63 and the copy lane button at 73.
            if((_laneSelected.State == LaneState.WizLane) || (_laneSelected.State == LaneState.UserLane))
            {
                dividerOffset = 0;
            }
            else
            {
                dividerOffset = 26;
            }

            BaseGlobals.DrawLine (g, hilightColor, 5, 91 - dividerOffset, 150, 91 - dividerOffset);
            BaseGlobals.DrawLine (g, hilightColor, 5, 94 - dividerOffset, 150, 94 - dividerOffset);
            BaseGlobals.DrawLine (g, darkGray, 5, 92 - dividerOffset, 150, 92 - dividerOffset);
            BaseGlobals.DrawLine (g, lightGray, 5, 93 - dividerOffset, 150, 93 - dividerOffset);
        }

        /// <summary>
        /// Formats the selected lane's range and width, adds a direction for wizard and user lanes,
        /// then registers the labels and draws them into g.
        /// </summary>
        private void DrawStats(Graphics g)
        {
                //Set the static labels and strings
            string statStr = "";
            string nearFarRangeString = "";
            string rangeString = "";
            int rangeStrY = 34;
            int widthStrY = 49;
            // Metric or UK measurement shows the ranges in metres with one decimal and the width
            // as FarRange minus NearRange; for example 3.0 and 6.5 give 3.0m - 6.5m and 3.5m.
            if(HDDriver.IsMetric || HDDriver.UseUKMeasurement)
            {
                nearFarRangeString =  _laneSelected.NearRange.ToString("0.0") + "m - " + _laneSelected.FarRange.ToString("0.0") + "m";
                rangeString =  ((double)(_laneSelected.FarRange - _laneSelected.NearRange)).ToString("0.0") + "m";
            }
            else
            {
                // Otherwise the range shows NearBin and FarBin with a foot mark, and the width is
                // the foot difference cast to int plus one; for example 10 and 21 feet give 12'.
                nearFarRangeString =  _laneSelected.NearBin.ToString() + "' - " + _laneSelected.FarBin + "'";
                rangeString = ((int)(_laneSelected.FarRangeInFeet - _laneSelected.NearRangeInFeet) + 1).ToString() + "'";
            }
            // Only wizard and user lanes get a direction: ForwardLeft shows Left, BiDirectional
            // shows Bi-direction, and any other direction shows Right. Their range and width rows
            // move down to 52 and 70 to clear the direction row at 36.
            if((_laneSelected.State == LaneState.WizLane) || (_laneSelected.State == LaneState.UserLane))
            {
                if(_laneSelected.Direction == LaneDirection.ForwardLeft)
                {
                    statStr = SSMHDStrings.STR("Left");
                }
                else if(_laneSelected.Direction == LaneDirection.BiDirectional)
                {
                    statStr = SSMHDStrings.STR("Bi-direction");
                }
                else
                {
                    statStr = SSMHDStrings.STR("Right");
                }
                rangeStrY = 52;
                widthStrY = 70;
            }
            // An empty statStr means no direction row, so the direction labels are neither
            // registered nor drawn.
            if(statStr != "")
            {
                AddLabel(_directionLbl);
                AddLabel(_directionStrLbl);
                _directionLbl.OnDraw(g, false);
                _directionStrLbl.Text = statStr;
                _directionStrLbl.OnDraw(g, false);
            }
            // OnPaint calls RemoveAllLabels before this runs, so these labels are added again on
            // every paint.
            AddLabel (_rangeLbl);
            AddLabel (_rangeStrLbl);
            AddLabel (_widthLbl);
            AddLabel (_widthStrLbl);

            _rangeLbl.TextRect = new Rectangle(5, rangeStrY, 65, 14);
            _widthLbl.TextRect = new Rectangle(5, widthStrY, 65, 14);
            _rangeStrLbl.TextRect = new Rectangle(70, rangeStrY, 80, 14);
            _widthStrLbl.TextRect = new Rectangle(70, widthStrY, 80, 14);
            _rangeStrLbl.Text = nearFarRangeString;
            _widthStrLbl.Text = rangeString;
            _rangeStrLbl.OnDraw(g, false);
            _widthStrLbl.OnDraw(g, false);
            _rangeLbl.OnDraw(g, false);
            _widthLbl.OnDraw(g, false);
        }
        /// <summary>
        /// The header is the fixed automatic text for automatic lanes, the lane's own description
        /// for wizard and user lanes, a fixed area name for excluded and shoulder, and empty for
        /// any other state.
        /// </summary>
        private void DrawTitle(Graphics g)
        {
            string headerString = "";
            if(_laneSelected.State == LaneState.AutoLane)
            {
                headerString = SSMHDStrings.STR("Automatic Lane");
            }
            else if(_laneSelected.State == LaneState.WizLane)
            {
                headerString = _laneSelected.Description;
            }
            else if(_laneSelected.State == LaneState.UserLane)
            {
                headerString = _laneSelected.Description;
            }
            else if(_laneSelected.State == LaneState.Excluded)
            {
                headerString = SSMHDStrings.STR("Excluded Area");
            }
            else if(_laneSelected.State == LaneState.Shoulder)
            {
                headerString = SSMHDStrings.STR("Shoulder Area");
            }
            _headerLbl.Text = headerString;
            _headerLbl.OnDraw(g, false);
            AddLabel (_headerLbl);
        }
        /// <summary>
        /// False only for shoulder lanes; excluded areas and every other state can be copied.
        /// </summary>
        private bool EnableCopyLaneOption()
        {
            if(_laneSelected.State != LaneState.Shoulder)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Copying the whole sidebar is always offered.
        /// </summary>
        private bool EnableCopySidebarOption()
        {
            return true;
        }
        /// <summary>
        /// Performs the pending action: codes 0 and 1 raise the copy events, 2 asks the sensor to
        /// pause or resume, and 3 toggles alignment. _buttonPressed is left as it is; OnMouseDown
        /// and OnMouseUp reset it.
        /// </summary>
        private void HandleButtonPressed()
        {
            if(_buttonPressed < 0)
            {
                return;
            }
            string statStr = "";
            Graphics g = this.CreateGraphics();
            Color hiliterColor = Color.White;

            // The enabled check here guards code 0 whichever path recorded it, including
            // PopupButtonClicked, which does not check.
            if((_buttonPressed == 0) && _copyLaneBtn.Enabled)
            {
                if (CopyLane != null)
                {
                    CopyLane(_laneSelected);
                }
            }
            if(_buttonPressed == 1)
            {
                if (CopyEntireCfg != null)
                {
                    // Passes the popup's internal list, the same object SidebarLaneList returns.
                    CopyEntireCfg(_laneList);
                }
            }
            if(_buttonPressed == 2)
            {
                //Pause / Play AutoCfg
                PlayPauseAutoCfgMsg cfgMsg = new PlayPauseAutoCfgMsg(HDMsg.AccessType.Set);
                if(_paused)
                {
                    cfgMsg.Play = true;
                }
                else
                {
                    cfgMsg.Pause = true;
                }
                // Only a successful Communicate flips _paused and swaps the icon and text; on
                // failure the state and the display stay as they were.
                bool msgFooter = cfgMsg.Communicate();
                if(msgFooter)
                {
                        //Change icon
                    Assembly myAssembly = Assembly.GetExecutingAssembly();
                    Stream iconStream;
                    if(_paused)
                    {
                        _paused = false;
                        statStr = SSMHDStrings.STR("Pause Auto Cfg");
                        iconStream = myAssembly.GetManifestResourceStream ("SSMHDJobs.LanesJob.Graphics.pause.ico");
                    }
                    else
                    {
                        _paused = true;
                        statStr = SSMHDStrings.STR("Resume Auto Cfg");
                        iconStream = myAssembly.GetManifestResourceStream ("SSMHDJobs.LanesJob.Graphics.play.ico");
                    }

                    Icon pausePlayICO = new Icon(iconStream, 22, 16);
                    _pausePlayBtn.ChangeIcon = pausePlayICO;

                    _pausePlayLbl.BackColor = hiliterColor;
                    _pausePlayLbl.Text = statStr;
                    _pausePlayLbl.OnDraw(g, false);
                }
            }
            if(_buttonPressed == 3)
            {
                // Flips the flag and reports the new value; for example false becomes true and
                // ShowLaneAlignment receives true.
                if (!_showAlignment)
                {
                    _showAlignment = true;
                }
                else
                {
                    _showAlignment = false;
                }

                if (ShowLaneAlignment != null)
                {
                    ShowLaneAlignment(_showAlignment);
                }
            }
        }
        /// <summary>
        /// Asks the sensor for its auto configuration state and stores the answer in _paused; if
        /// Communicate fails, _paused stays false. Returns the stored value.
        /// </summary>
        private bool IsSensorPaused()
        {
            PlayPauseAutoCfgMsg cfgMsg = new PlayPauseAutoCfgMsg(HDMsg.AccessType.Get);
            _paused = false;
            bool msgFooter = cfgMsg.Communicate();
            if(msgFooter)
            {
                _paused = cfgMsg.Pause;
            }
            return _paused;
        }
        #endregion

        #region Overridden Methods
        /// <summary>
        /// Redraws the popup into the base dialog's _bitmap on each paint. It clears the registered
        /// labels first so each Draw method re-adds its own, then draws dividers, title, stats and
        /// buttons in that order.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = Graphics.FromImage(_bitmap);
            RemoveAllLabels();

            DrawDividers(g);
            DrawTitle(g);
            DrawStats(g);
            DrawButtons(g);

            //Must be called last to flush drawing
            base.OnPaint(e);

            g.Dispose();
        }
        #region Event Handlers
        /// <summary>
        /// Records the code for the clicked image button; any other sender clears it to -1.
        /// </summary>
        private void PopupButtonClicked(object sender, EventArgs e)
        {
            if(sender == _copyLaneBtn)
            {
                _buttonPressed = 0;
            }
            else if(sender == _copySidebarBtn)
            {
                _buttonPressed = 1;
            }
            else if(sender == _pausePlayBtn)
            {
                _buttonPressed = 2;
            }
            else if(sender == _alignBtn)
            {
                _buttonPressed = 3;
            }
            else
            {
                _buttonPressed = -1;
            }
        }
        #endregion
        /// <summary>
        /// Lets a click on a label's text act like pressing its button. It clears any pending code,
        /// then, for a left press inside an enabled item, highlights that item and records its
        /// code.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            _buttonPressed = -1;
            if(e.Button == MouseButtons.Left)
            {
                if(BaseGlobals.MultiAdjust(_copyLaneLbl.TextRect, true, true, false).Contains(e.X, e.Y))
                {
                    if(_copyLaneBtn.Enabled)
                    {
                        this.ButtonMouseDown(_copyLaneBtn, null);
                        _buttonPressed = 0;
                    }
                }
                else if(BaseGlobals.MultiAdjust(_copySidebarLbl.TextRect, true, true, false).Contains(e.X, e.Y))
                {
                    if(_copySidebarBtn.Enabled)
                    {
                        this.ButtonMouseDown(_copySidebarBtn, null);
                        _buttonPressed = 1;
                    }
                }

                //If the lane is an "automatic" lane - ON/OFF Pause button available only for Automatic Lanes
                else if((_laneSelected.State == LaneState.AutoLane)
                     || (_laneSelected.State == LaneState.Excluded)
                     || (_laneSelected.State == LaneState.Shoulder))
                {
                    // Pause and alignment are tested only for automatic, excluded and shoulder
                    // lanes, since wizard and user lanes draw neither label; the pause label also
                    // needs the auto configuration popup.
                    if(BaseGlobals.MultiAdjust(_pausePlayLbl.TextRect, true, true, false).Contains(e.X, e.Y))
                    {
                        if(_isAutoCfgPopup && _pausePlayBtn.Enabled)
                        {
                            this.ButtonMouseDown(_pausePlayBtn, null);
                            _buttonPressed = 2;
                        }
                    }
                    // Alignment is hit-tested only with the alignment tool, matching when
                    // DrawButtons draws its label.
                    if (_isAlignmentTool)
                    {
                        if (BaseGlobals.MultiAdjust(_alignLbl.TextRect, true, true, false).Contains(e.X, e.Y))
                        {
                            if (_alignBtn.Enabled)
                            {
                                this.ButtonMouseDown(_alignBtn, null);
                                _buttonPressed = 3;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// While a press is pending, the base dialog's mouse move handling is skipped.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if(_buttonPressed < 0)
            {
                base.OnMouseMove(e);
            }
        }
        /// <summary>
        /// A press completes only when the release lands inside the same item's label. For example,
        /// pressing Copy Lane and releasing on Copy Sidebar leaves _buttonPressed at -1, so the
        /// lane label loses its highlight and nothing happens.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if(e.Button == MouseButtons.Left)
            {
                // The pressed code is saved before clearing so the pressed label can still be
                // restored whatever the outcome.
                int pressedButton = _buttonPressed;
                _buttonPressed = -1;
                if(BaseGlobals.MultiAdjust(_copyLaneLbl.TextRect, true, true, false).Contains(e.X, e.Y))
                {
                    if(_copyLaneBtn.Enabled && (pressedButton == 0))
                    {
                        _buttonPressed = 0;
                    }
                }
                else if(BaseGlobals.MultiAdjust(_copySidebarLbl.TextRect, true, true, false).Contains(e.X, e.Y))
                {
                    if(_copySidebarBtn.Enabled && (pressedButton == 1))
                    {
                        _buttonPressed = 1;
                    }
                }
                    //If the lane is an "automatic" lane - ON/OFF Pause button available only for Automatic Lanes
                else if((_laneSelected.State == LaneState.AutoLane)
                     || (_laneSelected.State == LaneState.Excluded)
                     || (_laneSelected.State == LaneState.Shoulder))
                {
                    if (BaseGlobals.MultiAdjust(_pausePlayLbl.TextRect, true, true, false).Contains(e.X, e.Y))
                    {
                        if (_isAutoCfgPopup && _pausePlayBtn.Enabled && (pressedButton == 2))
                        {
                            _buttonPressed = 2;
                        }
                    }
                    if(_isAlignmentTool)
                    {
                        if (BaseGlobals.MultiAdjust(_alignLbl.TextRect, true, true, false).Contains(e.X, e.Y))
                        {
                            if (_alignBtn.Enabled && (pressedButton == 3))
                            {
                                _buttonPressed = 3;
                            }
                        }
                    }
               }
               // ButtonMouseUp is called for the pressed item even after a cancelled press; it
               // runs HandleButtonPressed only if the code was restored above.
               switch(pressedButton)
               {
                   case 0:
                       this.ButtonMouseUp(_copyLaneBtn, e);
                       break;
                   case 1:
                       this.ButtonMouseUp(_copySidebarBtn, e);
                       break;
                   case 2:
                       this.ButtonMouseUp(_pausePlayBtn, e);
                       break;
                   case 3:
                       this.ButtonMouseUp(_alignBtn, e);
                       break;
                   default:
                       break;
               }
            }
        }
        #endregion
    }
}
