namespace SSMHDJobs
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Reflection;
    using System.Windows.Forms;
    using LorvoRa;
    using HDProtocol;
    using SSMHDCommunication;
    using SSMHDLanguage;
    using Directory = System.IO.Directory;
    using File = System.IO.File;

    /// <summary>
    /// SSMHD Definitions Form design
    /// </summary>
    public class DataDefinitionForm : BaseGroupForm
    {
        /// <summary>
        /// Negative bin button pressed
        /// </summary>
        bool _toggleNegBinBtnPressed;

        /// <summary>
        /// Dec button pressed
        /// </summary>
        bool _decBtnPressed;

        /// <summary>
        /// Inc button pressed
        /// </summary>
        bool _incBtnPressed;

        /// <summary>
        /// Class boundaries message
        /// </summary>
        ClassificationConfigMsg _classMsg;

        /// <summary>
        /// Direction boundaries message
        /// </summary>
        DirectionClassificationConfigMsg _directionMsg;

        /// <summary>
        /// Data Interval config message
        /// </summary>
        DataConfigurationMsg _intervalCfgMsg;

        /// <summary>
        /// Zero volume zero speed message
        /// </summary>
        ZeroVolZeroSpeedConfigMsg _zeroVolZeroSpdMsg;

        /// <summary>
        /// Class values for list
        /// </summary>
        List<double> _classBinList;

        /// <summary>
        /// Speed values for list
        /// </summary>
        List<double> _speedBinList;

        /// <summary>
        /// Button count clicks
        /// </summary>
        int _ticks = 0;

        /// <summary>
        /// Last selected speed row
        /// </summary>
        int _lastSelectedSpeedRow = -1;

        /// <summary>
        /// Last selected class row
        /// </summary>
        int _lastSelectedClassRow = -1;

        /// <summary>
        /// Ok button
        /// </summary>
        CALDAVIOBaseButton _okBtn;

        /// <summary>
        /// Cancel button
        /// </summary>
        CALDAVIOBaseButton _cancelBtn;

        /// <summary>
        /// Speed class message
        /// </summary>
        SpeedClassificationConfigMsg _speedMsg;

        /// <summary>
        /// Advanced speed class message
        /// </summary>
        AdvancedSpeedClassificationConfigMsg _advSpeedMsg;

        /// <summary>
        /// Class view
        /// </summary>
        CALDAVIOBaseListView _classView;

        /// <summary>
        /// Approaches view
        /// </summary>
        CALDAVIOBaseListView _approachesView;
        
        /// <summary>
        /// Speed view
        /// </summary>
        CALDAVIOBaseListView _speedView;

        /// <summary>
        /// The increment/decriment timer
        /// </summary>
        System.Windows.Forms.Timer _incDecTimer;

        /// <summary>
        /// The decriment button
        /// </summary>
        IconButton _decBtn;

        /// <summary>
        /// The increment button
        /// </summary>
        IconButton _incBtn;

        /// <summary>
        /// The toggle negative bait button
        /// </summary>
        IconButton _toggleNegBinBtn;

        /// <summary>
        /// The add class button
        /// </summary>
        IconButton _btnAddClass;

        /// <summary>
        /// The delete class button
        /// </summary>
        IconButton _btnDelClass;

        /// <summary>
        /// The add approach button
        /// </summary>
        IconButton _btnAddApproach;

        /// <summary>
        /// The delete approach button
        /// </summary>
        IconButton _btnDelApproach;

        /// <summary>
        /// The add speed button
        /// </summary>
        IconButton _btnAddSpeed;

        /// <summary>
        /// The delete speed button
        /// </summary>
        IconButton _btnDelSpeed;

        /// <summary>
        /// The class delete button is pressed
        /// </summary>
        bool _btnDelClassPressed;

        /// <summary>
        /// The approach delete button is pressed
        /// </summary>
        bool _btnDelApproachPressed;

        /// <summary>
        /// The speed delete button is pressed
        /// </summary>
        bool _btnDelSpeedPressed;

        /// <summary>
        /// The class add button is pressed
        /// </summary>
        bool _btnAddClassPressed;

        /// <summary>
        /// The approach add button is pressed
        /// </summary>
        bool _btnAddApproachPressed;

        /// <summary>
        /// The speed add button is pressed
        /// </summary>
        bool _btnAddSpeedPressed;

        /// <summary>
        /// Allow negative numbers in speed boundaries
        /// </summary>
        private bool ALLOW_NEGATIVE = false;

        /// <summary>
        /// The minimum speed allowed
        /// </summary>
        public const int MIN_SPEED = 2;

        /// <summary>
        /// The standard maximum speed allowed
        /// </summary>
        public const int STANDARD_MAX = 145;

        /// <summary>
        /// The maximum class boundary
        /// </summary>
        public const int CLASS_MAX = 120;

        /// <summary>
        /// The maximum speed boundary
        /// </summary>
        public const int SPEED_MAX = 145;

        /// <summary>
        /// The maximum metric class boundary
        /// </summary>
        public const double METRIC_CLS_MAX = 36.5;

        /// <summary>
        /// The maximum metric speed boundary
        /// </summary>
        public const int METRIC_SPD_MAX = 233;

        /// <summary>
        /// The class view horizontal position
        /// </summary>
        const int CLASS_VIEW_X = 3 + 113;

        /// <summary>
        /// The class view vertical position
        /// </summary>
        const int CLASS_VIEW_Y = 4;

        /// <summary>
        /// The approach view horizontal position
        /// </summary>
        const int APPROACH_VIEW_X = 3 + 113;

        /// <summary>
        /// The approach view vertical position
        /// </summary>
        const int APPROACH_VIEW_Y = 130;

        /// <summary>
        /// The speed view horizontal position
        /// </summary>
        const int SPEED_VIEW_X = 10;

        /// <summary>
        /// The speed view vertical position
        /// </summary>
        const int SPEED_VIEW_Y = 56;

        bool _loadFailure = false;
        CALDAVIOBaseLabel _directionLbl;
        CALDAVIOBaseLabel _zeroVolumeLbl;
        CALDAVIOBaseLabel _intervalLbl;
        IncDecBox _intervalBox;
        CALDAVIOBaseCheckBox _directionCheck;
        CALDAVIOBaseCheckBox _zeroVolumeCheck;
        int[] _intervalArr;
        ApproachesPopup _approachesPopup;

        ApproachInformationMsg _approachInfoMsg;
        ActiveLaneInformation[] _laneInformation;
        List<ApproachInformation> _approaches;

        bool _okClicked = false;
        
        /// <summary>
        /// Portals
        /// </summary>
        public PortalsPanel _portals;

        /// <summary>
        /// True if portal control has been loaded
        /// </summary>
        public bool _loaded;

        /// <summary>
        /// The number of lanes fetched
        /// </summary>
        public int _numFetchedLanes = 0;

        /// <summary>
        /// Creates the definitions form and fetches the current settings.
        /// </summary>
        /// <param name="parent">
        /// The parent form.
        /// </param>
        /// <param name="pos">
        /// The form position.
        /// </param>
        /// <param name="startIcon">
        /// True to show the start icon.
        /// </param>
        /// <param name="taskbar">
        /// True to show the taskbar.
        /// </param>
        /// <param name="sip">
        /// True to show the input panel.
        /// </param>
        public DataDefinitionForm(ref Form parent, Point pos, bool startIcon, bool taskbar, bool sip)
            : base(ref parent, pos, startIcon, taskbar, sip)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            Icon = new Icon(assembly.GetManifestResourceStream("SSMHDJobs.DataJob.Graphics.definitions.ico"));
            _iconCE = new Icon(assembly.GetManifestResourceStream("SSMHDJobs.DataJob.Graphics.definitionsT.ico"),
                               BaseGlobals.MultiAdjust(16, true, true), BaseGlobals.MultiAdjust(16, true, true));
            Text = SSMHDStrings.STR("Definitions");

            Font boldFont = new Font("Tahoma", 8f, FontStyle.Bold);
            ShowTitleBar = true;
            UseBackgroundImageInBoxes = true;
            _okClicked = false;
            _lastSelectedSpeedRow = -1;
            _lastSelectedClassRow = -1;

            _intervalLbl = new CALDAVIOBaseLabel(new Rectangle(12, 7, 94, 15))
            {
                TextFont = boldFont,
                TextColor = Color.Black,
                Text = SSMHDStrings.STR("Interval"),
                TextAlign = CALDAVIOBaseLabel.Alignment.MiddleCenter
            };
            AddLabel(_intervalLbl);

            _zeroVolumeLbl = new CALDAVIOBaseLabel(new Rectangle(141, 234, 82, 30))
            {
                TextFont = new Font("Tahoma", 7f, FontStyle.Bold),
                TextColor = Color.Black,
                Text = SSMHDStrings.STR("If volume = 0, speed = 0"),
                TextWrap = true,
                TextAlign = CALDAVIOBaseLabel.Alignment.MiddleLeft
            };
            AddLabel(_zeroVolumeLbl);

            _directionLbl = new CALDAVIOBaseLabel(new Rectangle(139, 212, 84, 15))
            {
                TextFont = boldFont,
                TextColor = Color.Black,
                Text = SSMHDStrings.STR("Direction"),
                TextAlign = CALDAVIOBaseLabel.Alignment.MiddleLeft
            };
            AddLabel(_directionLbl);

            _intervalBox = new IncDecBox(" 17:59:59 ")
            {
                ReadOnly = false,
                DisplaySIP = true
            };
            _intervalBox.Location = BaseGlobals.MultiAdjust(new Point(17, 22), true, true, true);

            _zeroVolumeCheck = new CALDAVIOBaseCheckBox(1);
            _zeroVolumeCheck.BackColor = DefaultColor;
            _zeroVolumeCheck.ForeColor = Color.White;
            _zeroVolumeCheck.Bounds = BaseGlobals.MultiAdjust(125, 240, 13, 13, true, true, true);
            _zeroVolumeCheck.Size = new Size(BaseGlobals.MultiAdjust(13, true, true), BaseGlobals.MultiAdjust(13, true, true));
            _zeroVolumeCheck.LabelMouseDown += LabelMouseDown;
            _zeroVolumeCheck.LabelMouseUp += LabelMouseUp;
            _zeroVolumeCheck.TabStop = true;
            _zeroVolumeCheck.TabIndex = 2;

            _directionCheck = new CALDAVIOBaseCheckBox(1);
            _directionCheck.BackColor = DefaultColor;
            _directionCheck.ForeColor = Color.White;
            _directionCheck.Bounds = BaseGlobals.MultiAdjust(125, 213, 13, 13, true, true, true);
            _directionCheck.Size = new Size(BaseGlobals.MultiAdjust(13, true, true), BaseGlobals.MultiAdjust(13, true, true));
            _directionCheck.CheckStateChanged += DirectionCheckCheckStateChanged;
            _directionCheck.LabelMouseDown += LabelMouseDown;
            _directionCheck.LabelMouseUp += LabelMouseUp;
            _directionCheck.TabStop = true;
            _directionCheck.TabIndex = 1;

            Font buttonFont = BaseGlobals.MultiAdjust(new Font("Tahoma", 8f, FontStyle.Bold), true, true);

            _okBtn = new CALDAVIOBaseButton();
            _okBtn.Bounds = BaseGlobals.MultiAdjust(7, 276, 60, 18, true, true, true);
            _okBtn.Click += OKCancelClick;
            _okBtn.Font = buttonFont;
            _okBtn.Text = SSMHDStrings.STR("OK");

            _cancelBtn = new CALDAVIOBaseButton();
            _cancelBtn.Bounds = BaseGlobals.MultiAdjust(160, 276, 70, 18, true, true, true);
            _cancelBtn.Click += OKCancelClick;
            _cancelBtn.Font = buttonFont;
            _cancelBtn.Text = SSMHDStrings.STR("Cancel");

            // Class view
            _classView = new CALDAVIOBaseListView(119, 2, false);
            _classView.TitleFont = BaseGlobals.MultiAdjust(new Font("Tahoma", 8f, FontStyle.Bold), true, false);
            _classView.RowFont = BaseGlobals.MultiAdjust(new Font("Tahoma", 8f, FontStyle.Bold), true, false);
            _classView.RowHeightAdjustment = -1;
            _classView.AllColumnsLocked = true;
            _classView.RowBackColors.Add(Color.SeaShell);
            _classView.RowBackColors.Add(Color.PowderBlue);
            _classView.Bounds = BaseGlobals.MultiAdjust(CLASS_VIEW_X, CLASS_VIEW_Y, 110, 121, true, true, true);
            _classView.RowSelectedChange += ClassViewRowSelectedChange;
            _classView.NumInputBoxChanged += EnterKeyStruckClass;
            AddClassViewColumns();

            // Approaches view
            _approachesView = new CALDAVIOBaseListView();
            _approachesView.TitleFont = BaseGlobals.MultiAdjust(new Font("Tahoma", 8f, FontStyle.Bold), true, false);
            _approachesView.RowFont = BaseGlobals.MultiAdjust(new Font("Tahoma", 8f, FontStyle.Bold), true, false);
            _approachesView.RowHeightAdjustment = -1;
            _approachesView.AllColumnsLocked = true;
            _approachesView.RowBackColors.Add(Color.SeaShell);
            _approachesView.RowBackColors.Add(Color.PowderBlue);
            _approachesView.Bounds = BaseGlobals.MultiAdjust(APPROACH_VIEW_X, APPROACH_VIEW_Y, 111, 70, true, true, true);
            _approachesView.RowSelectedChange += ApproachesViewRowSelectedChange;
            _approachesView.SelectedRowClick += ApproachesViewSelectedRowClick;
            _approachesView.DownClick += ApproachesListMouseDown;
            AddApproachesViewColumns();

            // Speed view
            _speedView = new CALDAVIOBaseListView(HDDriver.SpeedMax - 1, 2, ALLOW_NEGATIVE);
            _speedView.TitleFont = BaseGlobals.MultiAdjust(new Font("Tahoma", 8f, FontStyle.Bold), true, false);
            _speedView.RowFont = BaseGlobals.MultiAdjust(new Font("Tahoma", 8f, FontStyle.Bold), true, false);
            _speedView.RowHeightAdjustment = -1;
            _speedView.AllColumnsLocked = true;
            _speedView.RowBackColors.Add(Color.SeaShell);
            _speedView.RowBackColors.Add(Color.PowderBlue);
            _speedView.Bounds = BaseGlobals.MultiAdjust(SPEED_VIEW_X, SPEED_VIEW_Y, 98, 212, true, true, true);
            _speedView.RowSelectedChange += SpeedViewRowSelectedChange;
            _speedView.NumInputBoxChanged += EnterKeyStruckSpeed;
            AddSpeedViewColumns();

            Font iconFont = BaseGlobals.MultiAdjust("Tahoma", 8d, FontStyle.Bold, true, true);

            Stream iconStream = assembly.GetManifestResourceStream("SSMHDJobs.DataJob.Graphics.minus.ico");
            _decBtn = new IconButton(new[] { new Icon(iconStream, 11, 11) }, (string[])null);
            _decBtn.Font = iconFont;
            _decBtn.Width = _classView.RowHeight;
            _decBtn.Height = _classView.RowHeight;
            _decBtn.BackColor = SystemColors.Control;
            _decBtn.HighlightColor = Color.Cyan;
            _decBtn.HighlightBorderColor = Color.Blue;
            _decBtn.Location = BaseGlobals.RefPtAdjust(86, 95);
            _decBtn.Visible = false;
            _decBtn.MouseDown += DecBtnMouseDown;
            _decBtn.MouseUp += DecBtnMouseUp;

            iconStream = assembly.GetManifestResourceStream("SSMHDJobs.DataJob.Graphics.plusMinus.ico");
            _toggleNegBinBtn = new IconButton(new[] { new Icon(iconStream, 11, 11) }, (string[])null);
            _toggleNegBinBtn.Font = iconFont;
            _toggleNegBinBtn.Width = _classView.RowHeight;
            _toggleNegBinBtn.Height = _classView.RowHeight;
            _toggleNegBinBtn.BackColor = SystemColors.Control;
            _toggleNegBinBtn.HighlightColor = Color.Cyan;
            _toggleNegBinBtn.HighlightBorderColor = Color.Blue;
            _toggleNegBinBtn.Location = BaseGlobals.RefPtAdjust(115, 95);
            _toggleNegBinBtn.Visible = false;
            _toggleNegBinBtn.MouseDown += ToggleNegBinBtnMouseDown;
            _toggleNegBinBtn.MouseUp += ToggleNegBinBtnMouseUp;

            iconStream = assembly.GetManifestResourceStream("SSMHDJobs.DataJob.Graphics.minus.ico");
            _btnDelSpeed = new IconButton(new[] { new Icon(iconStream, 11, 11) }, (string[])null);
            _btnDelSpeed.Location = BaseGlobals.RefPtAdjust(14, 58);
            _btnDelSpeed.Font = iconFont;
            _btnDelSpeed.Width = _classView.RowHeight;
            _btnDelSpeed.Height = _classView.RowHeight;
            _btnDelSpeed.HighlightColor = Color.Cyan;
            _btnDelSpeed.HighlightBorderColor = Color.Blue;
            _btnDelSpeed.Visible = true;
            _btnDelSpeed.MouseDown += AddDelBtnMouseDown;
            _btnDelSpeed.MouseUp += AddDelBtnMouseUp;
            DisableBtnDel(_btnDelSpeed);

            iconStream = assembly.GetManifestResourceStream("SSMHDJobs.DataJob.Graphics.minus.ico");
            _btnDelApproach = new IconButton(new[] { new Icon(iconStream, 11, 11) }, (string[])null);
            _btnDelApproach.Location = BaseGlobals.RefPtAdjust(120, 132);
            _btnDelApproach.Font = iconFont;
            _btnDelApproach.Width = _classView.RowHeight;
            _btnDelApproach.Height = _classView.RowHeight;
            _btnDelApproach.HighlightColor = Color.Cyan;
            _btnDelApproach.HighlightBorderColor = Color.Blue;
            _btnDelApproach.Visible = true;
            _btnDelApproach.MouseDown += AddDelBtnMouseDown;
            _btnDelApproach.MouseUp += AddDelBtnMouseUp;
            DisableBtnDel(_btnDelApproach);

            iconStream = assembly.GetManifestResourceStream("SSMHDJobs.DataJob.Graphics.minus.ico");
            _btnDelClass = new IconButton(new[] { new Icon(iconStream, 11, 11) }, (string[])null);
            _btnDelClass.Location = BaseGlobals.RefPtAdjust(120, 6);
            _btnDelClass.Font = iconFont;
            _btnDelClass.Width = _classView.RowHeight;
            _btnDelClass.Height = _classView.RowHeight;
            _btnDelClass.HighlightColor = Color.Cyan;
            _btnDelClass.HighlightBorderColor = Color.Blue;
            _btnDelClass.Visible = true;
            _btnDelClass.MouseDown += AddDelBtnMouseDown;
            _btnDelClass.MouseUp += AddDelBtnMouseUp;
            DisableBtnDel(_btnDelClass);

            iconStream = assembly.GetManifestResourceStream("SSMHDJobs.DataJob.Graphics.plus.ico");
            _incBtn = new IconButton(new[] { new Icon(iconStream, 11, 11) }, (string[])null);
            _incBtn.Font = iconFont;
            _incBtn.Width = _classView.RowHeight;
            _incBtn.Height = _classView.RowHeight;
            _incBtn.BackColor = SystemColors.Control;
            _incBtn.HighlightColor = Color.Cyan;
            _incBtn.HighlightBorderColor = Color.Blue;
            _incBtn.Location = BaseGlobals.RefPtAdjust(99, 95);
            _incBtn.Visible = false;
            _incBtn.MouseDown += IncBtnMouseDown;
            _incBtn.MouseUp += IncBtnMouseUp;

            iconStream = assembly.GetManifestResourceStream("SSMHDJobs.DataJob.Graphics.plus.ico");
            _btnAddClass = new IconButton(new[] { new Icon(iconStream, 11, 11) }, (string[])null);
            _btnAddClass.Font = iconFont;
            _btnAddClass.Width = _classView.RowHeight;
            _btnAddClass.Height = _classView.RowHeight;
            _btnAddClass.BackColor = SystemColors.Control;
            _btnAddClass.HighlightColor = Color.Cyan;
            _btnAddClass.HighlightBorderColor = Color.Blue;
            _btnAddClass.Location = BaseGlobals.RefPtAdjust(120, 110);
            _btnAddClass.Visible = false;
            _btnAddClass.MouseDown += AddDelBtnMouseDown;
            _btnAddClass.MouseUp += AddDelBtnMouseUp;

            iconStream = assembly.GetManifestResourceStream("SSMHDJobs.DataJob.Graphics.plus.ico");
            _btnAddApproach = new IconButton(new[] { new Icon(iconStream, 11, 11) }, (string[])null);
            _btnAddApproach.Font = iconFont;
            _btnAddApproach.Width = _classView.RowHeight;
            _btnAddApproach.Height = _classView.RowHeight;
            _btnAddApproach.BackColor = SystemColors.Control;
            _btnAddApproach.HighlightColor = Color.Cyan;
            _btnAddApproach.HighlightBorderColor = Color.Blue;
            _btnAddApproach.Location = BaseGlobals.RefPtAdjust(120, 185);
            _btnAddApproach.Visible = false;
            _btnAddApproach.MouseDown += AddDelBtnMouseDown;
            _btnAddApproach.MouseUp += AddDelBtnMouseUp;

            iconStream = assembly.GetManifestResourceStream("SSMHDJobs.DataJob.Graphics.plus.ico");
            _btnAddSpeed = new IconButton(new[] { new Icon(iconStream, 11, 11) }, (string[])null);
            _btnAddSpeed.Font = iconFont;
            _btnAddSpeed.Width = _speedView.RowHeight;
            _btnAddSpeed.Height = _speedView.RowHeight;
            _btnAddSpeed.BackColor = SystemColors.Control;
            _btnAddSpeed.HighlightColor = Color.Cyan;
            _btnAddSpeed.HighlightBorderColor = Color.Blue;
            _btnAddSpeed.Location = BaseGlobals.RefPtAdjust(14, 253);
            _btnAddSpeed.Visible = true;
            _btnAddSpeed.MouseDown += AddDelBtnMouseDown;
            _btnAddSpeed.MouseUp += AddDelBtnMouseUp;

            _portals = new PortalsPanel(new Rectangle(81, 299, 79, 13));
            _portals.AddPortal("Portal3", new Point(2, 2), true);
            _portals.AddPortal("Portal10", new Point(18, 2), false);
            _portals.AddPortal("Portal4", new Point(34, 2), false);
            _portals.AddPortal("Portal5", new Point(50, 2), false);
            _portals.AddPortal("Portal6", new Point(66, 2), false);
            Controls.Add(_portals);

            _classBinList = new List<double>();
            _speedBinList = new List<double>();

            Cursor.Current = Cursors.WaitCursor;
            _loadFailure = true;
            _numFetchedLanes = 0;

            if (FetchClassDefinitions() && FetchSpeedDefinitions() && FetchIntervalDefinitions() &&
                FetchLaneInfo() && FetchDirectionDefinitions())
            {
                FetchZeroVolZeroSpdConfig();
                _loadFailure = false;
            }

            if (_loadFailure)
            {
                Rectangle dlgBounds = new Rectangle(ActualLocation.X, ActualLocation.Y, Width, Height);
                MessageDlg failDlg = new MessageDlg(SSMHDStrings.STR("Failed to retrieve data definitions!"), MessageDlg._DLG_OK, true, dlgBounds, 0, 180, 100)
                {
                    Text = SSMHDStrings.STR("Query Failed!"),
                    Icon = Icon
                };
                Cursor.Current = Cursors.Default;
                failDlg.ShowDialog();
                LoadFailure = true;
                return;
            }

            if (_numFetchedLanes == 0)
            {
                Rectangle dlgBounds = new Rectangle(ActualLocation.X, ActualLocation.Y, Width, Height);
                MessageDlg noLanesDlg = new MessageDlg(SSMHDStrings.STR("No lanes are configured!"), MessageDlg._DLG_OK, true, dlgBounds, 0, 180, 100)
                {
                    Text = SSMHDStrings.STR("No lanes!"),
                    Icon = IconCE
                };
                Cursor.Current = Cursors.Default;
                noLanesDlg.ShowDialog();
                LoadFailure = true;
                return;
            }

            _incDecTimer = new System.Windows.Forms.Timer();
            _incDecTimer.Interval = 300;
            _incDecTimer.Tick += IncDecTimerTick;
            _incDecTimer.Enabled = false;

            if (HDDriver.IsMetric || HDDriver.UseUKMeasurement)
            {
                _classView.ResetInputControl(37, 2, false);
            }

            if (HDDriver.IsMetric)
            {
                _speedView.ResetInputControl(HDDriver.MetricSpeedMax, 2, ALLOW_NEGATIVE);
            }
        }

        /// <summary>
        /// Sets or sets load failure
        /// </summary>
        public bool LoadFailure { get; set; }

        /// <summary>
        /// Set interval
        /// </summary>
        private int Interval
        {
            set
            {
                if (_intervalArr == null)
                {
                    _intervalArr = new int[3];
                }

                int temp = value;
                _intervalArr[0] = temp/3600;
                temp -= _intervalArr[0]*3600;
                _intervalArr[1] = temp/60;
                temp -= _intervalArr[1]*60;
                _intervalArr[2] = temp;
            }
        }

        /// <summary>
        /// Formats the interval string representation.
        /// </summary>
        /// <param name="interval">
        /// The interval integer array.
        /// </param> 
        /// <returns>
        /// The formatted string.
        /// </returns>
        private string FormatIntervalString(int[] interval)
        {
            string str = " ";

            if (interval[0] < 10)
            {
                str += "0" + interval[0] + " : ";
            }
            else{str += interval[0] + " : ";}

            if (interval[1] < 10)
            {
                str += "0" + interval[1] + " : ";
            }
            else {str += interval[1] + " : "; }

            if (interval[2] < 10)
            {
                str += "0" + interval[2] + " ";
            }
            else{str += interval[2] + " ";}

            return str;
        }

        /// <summary>
        /// Determines if last row is selected.
        /// </summary>
        /// <param name="view">
        /// The class or speed view.
        /// </param>
        /// <returns>
        /// True if last row is selected.
        /// </returns>
        private static bool IsLastRowSelected(CALDAVIOBaseListView view)
        {
            return view.RowSelected == view.NumRows - 1;
        }


        /// <summary>
        /// Entering a key in a class field list item
        /// </summary>
        /// <param name="field">
        /// The class field.
        /// </param>
        /// <param name="val">
        /// The class integer value.
        /// </param>
        /// <param name="fval">
        /// The class float value.
        /// </param>
        private void EnterKeyStruckClass(int field, int val, double fval)
        {
            _classBinList[_lastSelectedClassRow] = HDDriver.IsMetric || HDDriver.UseUKMeasurement
                                                       ? fval
                                                       : val;

            _classView.RowSelected = -1;
            _lastSelectedClassRow = -1;
            UpdateClassView();
            _incBtn.Visible = _decBtn.Visible = false;
        }

        /// <summary>
        /// Entering a key in a speed field list item
        /// </summary>
        /// <param name="field">
        /// The speed field.
        /// </param>
        /// <param name="val">
        /// The speed integer value.
        /// </param>
        /// <param name="fval">
        /// The speed float value.
        /// </param>
        private void EnterKeyStruckSpeed(int field, int val, double fval)
        {
            _speedBinList[_lastSelectedSpeedRow] = val;
            _speedView.RowSelected = -1;
            _lastSelectedSpeedRow = -1;

            UpdateSpeedView();
            _incBtn.Visible = _decBtn.Visible = _toggleNegBinBtn.Visible = false;
        }

        /// <summary>
        /// Adding a class
        /// </summary>
        /// <param name="sender">
        /// The sender of the event.
        /// </param>
        /// <param name="e">
        /// The EventArgs event.
        /// </param>
        private void AddClassButtonClick(object sender, EventArgs e)
        {
            bool metric = (HDDriver.IsMetric || HDDriver.UseUKMeasurement);
            int num = _classBinList.Count;
            _toggleNegBinBtn.Visible = false;
            if (_speedView.RowSelected >= 0) // Hide the buttons so they don't overlap
            {
                _decBtn.Visible = false;
                _incBtn.Visible = false;
            }

            if (num > 6) // Hide the button since we're at the end of the list
            {
                _btnAddClass.Visible = false;
            }

            if (num > 7) // No room to add anymore
            {
                return;
            }

            if (num >= License.Instance.MaxClassBinsAllowed)
            {
                string msg = SSMHDStrings.STR("Please upgrade your license to enable more class bins");
                if (num == 0)
                {
                    msg = SSMHDStrings.STR("Please upgrade your license to enable class bins");
                }
                new MessageDlg(msg, MessageDlg._DLG_OK, true, ActualBounds)
                {
                    Text = SSMHDStrings.STR("Not Licensed"),
                    Icon = Icon

                }.ShowDialog();
                return;
            }

            // Stop modifying previous values
            CommitSpeedInputCtrl_Unfocus();
            ApproachesInputCtrl_Unfocus();

            if (_classBinList.Count == 0)
            {
                _classBinList.Add(metric ? HDDriver.MetricClassMax : HDDriver.ClassMax);
            }
            else
            {
                double increment = 0.0, currentValue = 0.0;

                if (_classBinList.Count == 1)
                {
                    increment = 10;
                }
                else
                {
                    currentValue = _classBinList[_classBinList.Count - 2];
                    if (metric)
                    {
                        currentValue *= 3.28084;
                    }
                    if (currentValue < 20)
                    {
                        increment = 5;
                    }
                    else if (currentValue >= 20 && currentValue < 50)
                    {
                        increment = 10;
                    }
                    else if (currentValue >= 50)
                    {
                        increment = 30;
                    }

                    while (increment + currentValue > 119)
                    {
                        if (increment < 2)
                        {
                            increment = 0;
                            break;
                        }
                        else
                        {
                            increment /= 3;
                        }
                    }
                }

                if (metric)
                {
                    increment *= 0.3048;
                    currentValue *= 0.3048;
                }

                _classBinList.Insert(_classBinList.Count - 1, currentValue + increment);
            }

            UpdateClassView();
        }


        /// <summary>
        /// Deleting a class button
        /// </summary>
        /// <param name="sender">
        /// The sender of the event.
        /// </param>
        /// <param name="e">
        /// The EventArgs event.
        /// </param>
        private void DelClassButtonClick(object sender, EventArgs e)
        {
            int num = _classBinList.Count;
            if (num < 1)
            {
                return;
            }

            if (_classView.RowSelected < 0)
            {
                return;
            }

            if (IsLastRowSelected(_classView))
            {
                if (num > 1) // Don't remove the last color
                {
                    return;
                }
            }

            _btnAddClass.Visible = true;
            RemoveClassBinAndShuffle(_classView.RowSelected);
            UpdateClassView();
            AdjustIncDecButtons(_classView, CLASS_VIEW_X, CLASS_VIEW_Y);
        }

        /// <summary>
        /// Adding an approach
        /// </summary>
        /// <param name="sender">
        /// The sender of the event.
        /// </param>
        /// <param name="e">
        /// The EventArgs event.
        /// </param>
        private void AddApproachButtonClick(object sender, EventArgs e)
        {
            if (!License.Instance.ApproachesAllowed)
            {
                new MessageDlg(SSMHDStrings.STR("Please upgrade your license to enable this feature"), MessageDlg._DLG_OK, true, ActualBounds)
                {
                    Text = SSMHDStrings.STR("Not Licensed"),
                    Icon = Icon
                }.ShowDialog();
                return;
            }

            // Stop modifying previous values
            CommitSpeedInputCtrl_Unfocus();
            CommitClassInputCtrl_Unfocus();
            AdjustIncDecButtons(null, 0, 0);

            _approachesPopup = new ApproachesPopup(_laneInformation, null, this);
            _approachesPopup.ButtonClicked += ApproachesPopupBtnClicked;

            _approachesPopup.Location = BaseGlobals.MultiAdjust(new Point(13, 100), true, true, true);

            CreatePopup(_approachesPopup, SSMHDStrings.STR("Approaches"), true);

            if (_okClicked)
            {
                _approaches.Add(_approachesPopup.Approach);
                UpdateApproachesView();
                if (_approachesView.NumRows > 3)
                {
                    _btnAddApproach.Visible = false;
                }
            }

            _approachesPopup.Dispose();
            _approachesPopup = null;
        }

        private void ApproachesPopupBtnClicked(object sender, bool result)
        {
            _okClicked = result;
        }

        /// <summary>
        /// Deleting an approach button
        /// </summary>
        /// <param name="sender">
        /// The sender of the event.
        /// </param>
        /// <param name="e">
        /// The EventArgs event.
        /// </param>
        private void DelApproachButtonClick(object sender, EventArgs e)
        {
            if (_approachesView.NumRows < 1)
            {
                return;
            }

            if (_approachesView.RowSelected < 0)
            {
                return;
            }

            RemoveSelectedApproach();
        }

        /// <summary>
        /// Adding a speed bin
        /// </summary>
        /// <param name="sender">
        /// The sender of the event.
        /// </param>
        /// <param name="e">
        /// The EventArgs event.
        /// </param>
        private void AddSpeedButtonClick(object sender, EventArgs e)
        {
            bool metric = HDDriver.IsMetric;
            int num = _speedBinList.Count;

            if (_classView.RowSelected >= 0) // Hide the buttons so they don't overlap
            {
                _decBtn.Visible = false;
                _incBtn.Visible = false;
            }

            if (num > 13) // Hide the button since we're at the end of the list
            {
                _btnAddSpeed.Visible = false;
            }

            if (num > 14) // No room to add anymore
            {
                return;
            }

            if (num >= License.Instance.SpeedBinsAllowed)
            {
                string msg = SSMHDStrings.STR("Please upgrade your license to enable more speed bins");
                if (num == 0)
                {
                    msg = SSMHDStrings.STR("Please upgrade your license to enable speed bins");
                }
                new MessageDlg(msg, MessageDlg._DLG_OK, true, ActualBounds)
                {
                    Text = SSMHDStrings.STR("Not Licensed"),
                    Icon = Icon

                }.ShowDialog();
                return;
            }

            // Stop modifying previous values
            CommitClassInputCtrl_Unfocus();
            ApproachesInputCtrl_Unfocus();

            if (_speedBinList.Count == 0)
            {
                _speedBinList.Add(metric ? HDDriver.MetricSpeedMax : HDDriver.SpeedMax);
            }
            else
            {
                double increment = 0, currentValue = 0, speedIncrement = 0;
                int pos = 0;
                if (_speedBinList.Count == 1)
                {
                    increment = 20;
                    speedIncrement = 20;
                }
                else
                {
                    currentValue = _speedBinList[_speedBinList.Count - 2];
                    if (metric)
                    {
                        currentValue *= 0.621371;
                    }
                    if (currentValue <= 70)
                    {
                        increment = 5;
                    }
                    else if (currentValue > 70)
                    {
                        increment = 10;
                    }

                    while (increment + currentValue > HDDriver.SpeedMax - 1)
                    {
                        if (increment < 2)
                        {
                            increment = 0;
                            break;
                        }
                        else
                        {
                            increment /= 3;
                        }
                    }

                    pos = _speedBinList.Count - 1;
                    speedIncrement = currentValue + increment;
                }

                if (metric)
                {
                    speedIncrement *= 1.60934;
                }

                _speedBinList.Insert(pos, speedIncrement);
            }

            UpdateSpeedView();
        }

        /// <summary>
        /// Deleting a speed button
        /// </summary>
        /// <param name="sender">
        /// The sender of the event.
        /// </param>
        /// <param name="e">
        /// The EventArgs event.
        /// </param>
        private void DelSpeedButtonClick(object sender, EventArgs e)
        {
            int num = _speedBinList.Count;
            if (num < 1)
            {
                return;
            }

            if (_speedView.RowSelected < 0)
            {
                return;
            }

            if (IsLastRowSelected(_speedView))
            {
                if (num > 1) // Don't remove the last color
                {
                    return;
                }
            }

            _btnAddSpeed.Visible = true;
            _btnAddSpeed.BringToFront();
            RemoveSpeedBinAndShuffle(_speedView.RowSelected);
            UpdateSpeedView();
            AdjustIncDecButtons(_speedView, SPEED_VIEW_X, SPEED_VIEW_Y);
        }

        /// <summary>
        /// Edit the selected approach
        /// </summary>
        private void EditSelectedApproach()
        {
            int row = _approachesView.RowSelected;

            _approachesPopup = new ApproachesPopup(_laneInformation, _approaches[row], this);
            _approachesPopup.ButtonClicked += ApproachesPopupBtnClicked;

            _approachesPopup.Location = BaseGlobals.MultiAdjust(new Point(13, 100), true, true, true);

            CreatePopup(_approachesPopup, SSMHDStrings.STR("Logging"), true);

            if (_okClicked)
            {
                _approaches[row] = _approachesPopup.Approach;
                UpdateApproachesView();
            }

            _approachesPopup.Dispose();
            _approachesPopup = null;
        }


        /// <summary>
        /// Removes the class bin and shuffle field values.
        /// </summary>
        /// <param name="index">
        /// The class row index.
        /// </param>
        private void RemoveClassBinAndShuffle(int index)
        {
            _classBinList.RemoveAt(index);
            if (_classBinList.Count == 0)
            {
                DisableBtnDel(_btnDelClass);
                _classView.RowSelected = -1;
                _lastSelectedClassRow = -1;
            }
        }

        /// <summary>
        /// Remove the selected approach
        /// </summary>
        private void RemoveSelectedApproach()
        {
            int num = _approachesView.NumRows;

            _approaches.RemoveAt(_approachesView.RowSelected);

            num -= 1;
            if (_approachesView.RowSelected >= num)
            {
                _approachesView.RowSelected = -1;
            }

            UpdateApproachesView();

            _btnAddApproach.Visible = true;
            _incBtn.Visible = _decBtn.Visible = _toggleNegBinBtn.Visible = false;
        }

        /// <summary>
        /// Removes the speed bin and shuffle field values.
        /// </summary>
        /// <param name="index">
        /// The speed row index.
        /// </param>
        private void RemoveSpeedBinAndShuffle(int index)
        {
            _speedBinList.RemoveAt(index);
            if (_speedBinList.Count == 0)
            {
                DisableBtnDel(_btnDelSpeed);
                _speedView.RowSelected = -1;
                _lastSelectedSpeedRow = -1;
            }

        }



        /// <summary>
        /// Paint the control background
        /// </summary>
        /// <param name="e">
        /// The event arguments i.e. the graphics clipping rectangle.
        /// </param>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        
        /// <summary>
        /// Paint the control
        /// </summary>
        /// <param name="e">
        /// The event arguments i.e. the graphics clipping rectangle.
        /// </param>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (!_loaded)
            {
                LoadControls();
            }
            if (_bitmap == null)
            {
                _bitmap = new Bitmap(Width, Height);
            }

            Graphics drawingGraphics = Graphics.FromImage(_bitmap);
            PaintEventArgs drawingPaintEvent = new PaintEventArgs(drawingGraphics, e.ClipRectangle);

            base.OnPaintBackground(drawingPaintEvent);
            base.OnPaint(drawingPaintEvent);

            Rectangle rect = new Rectangle(SPEED_VIEW_X, 4, 97, 46);
            BaseGlobals.FillRectangle(drawingGraphics, Color.FromArgb(240, 240, 240), rect, true);

            drawingGraphics.DrawRectangle(new Pen(Color.Black), rect.MultiAdjust());

            rect = new Rectangle(116, 206, 109, 61);
            BaseGlobals.FillRectangle(drawingGraphics, Color.FromArgb(240, 240, 240), rect, true);

            drawingGraphics.DrawRectangle(new Pen(Color.Black), rect.MultiAdjust());

            _intervalLbl.OnDraw(drawingGraphics, true);
            _directionLbl.OnDraw(drawingGraphics, true);
            _zeroVolumeLbl.OnDraw(drawingGraphics, true);

            // Write from memory to the form
            e.Graphics.DrawImage(_bitmap, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle, GraphicsUnit.Pixel);

            // Release the memory
            drawingGraphics.Dispose();
            drawingPaintEvent.Graphics.Dispose();
        }

        private void LoadControls()
        {
            _loaded = true;

            Controls.Add(_intervalBox);
            Controls.Add(_directionCheck);
            Controls.Add(_zeroVolumeCheck);
            Controls.Add(_okBtn);
            Controls.Add(_cancelBtn);
            Controls.Add(_btnDelClass);
            Controls.Add(_btnAddClass);
            Controls.Add(_btnDelApproach);
            Controls.Add(_btnAddApproach);
            Controls.Add(_btnDelSpeed);
            Controls.Add(_btnAddSpeed);
            Controls.Add(_toggleNegBinBtn);
            Controls.Add(_decBtn);
            Controls.Add(_incBtn);
            Controls.Add(_classView);
            Controls.Add(_approachesView);
            Controls.Add(_speedView);
        }

        /// <summary>
        /// Event handler for Ok/Cancel button click
        /// </summary>
        /// <param name="sender">
        /// The sender of the event.
        /// </param>
        /// <param name="e">
        /// The EventArgs event.
        /// </param>
        public void OKCancelClick(object sender, EventArgs e)
        {
            if (sender == _okBtn || sender == _portals)
            {
                if (!ValidClassSpeedValues())
                {
                    return;
                }
                Refresh();

                if (StoreClassDefinitions() && StoreSpeedDefinitions() && StoreDirectionDefinitions() &&
                    StoreZeroVolZeroSpeedConfig() && StoreIntervalDefinitions() && StoreApproachDefinitions())
                {
                    StoreConfigToFlash();

                    if (sender != _portals)
                    {
                        Close();
                    }
                }
            }
            else if (sender == _cancelBtn)
            {
                Close();
            }
        }

        private bool ValidClassSpeedValues()
        {
            bool metric = (HDDriver.IsMetric || HDDriver.UseUKMeasurement);
            int row = 0;
            double val = -HDDriver.SpeedMax - 1;

            foreach (double dblSpeed in _speedBinList)
            {
                int speed = (int)dblSpeed;
                int prevSpeed = (int)val;

                if (speed <= prevSpeed)
                {
                    new MessageDlg(SSMHDStrings.STR("Invalid speed bins!"), MessageDlg._DLG_OK, true, ActualBounds)
                    {
                        Text = SSMHDStrings.STR("Error"),
                        Icon = Icon
                    }.ShowDialog();

                    _speedView.ValueOutOfOrder(row);
                    _speedView.Refresh();
                    return false;
                }
                val = dblSpeed;
                ++row;
            }
            row = 0;
            val = 0;

            foreach (double dblClass in _classBinList)
            {
                int c = metric ? (int)(dblClass * 10.0) : (int)dblClass;
                int prevC = metric ? (int)(val * 10.0) : (int)val;
                if (c <= prevC)
                {
                    new MessageDlg(SSMHDStrings.STR("Invalid class bins!"), MessageDlg._DLG_OK, true, ActualBounds)
                    {
                        Text = SSMHDStrings.STR("Error"),
                        Icon = Icon
                    }.ShowDialog();

                    _classView.ValueOutOfOrder(row);
                    _classView.Refresh();
                    return false;
                }
                val = dblClass;
                ++row;
            }

            return true;
        }

        /// <summary>
        /// Occurs when Allow Direction check state is changed.
        /// </summary>
        /// <param name="sender">
        /// The sender of the event.
        /// </param>
        /// <param name="e">
        /// The EventArgs event.
        /// </param>
        private void DirectionCheckCheckStateChanged(Object sender, EventArgs e)
        {
            if (!License.Instance.DirectionBinsAllowed)
            {
                _directionCheck.Checked = false;
                new MessageDlg(SSMHDStrings.STR("Please upgrade your license to enable this feature"), MessageDlg._DLG_OK, true, ActualBounds)
                {
                    Text = SSMHDStrings.STR("Not Licensed"),
                    Icon = Icon
                }.ShowDialog();
            }
        }


        /// <summary>
        /// Stores the config to flash.
        /// </summary>
        private void StoreConfigToFlash()
        {
            Cursor.Current = Cursors.WaitCursor;
            new SaveToFlashMsg().Communicate();
            Cursor.Current = Cursors.Default;
        }


        /// <summary>
        /// Fetches the class definitions.
        /// </summary>
        /// <returns>
        /// False if request fails.
        /// </returns>
        private bool FetchClassDefinitions()
        {
            bool metric = (HDDriver.IsMetric || HDDriver.UseUKMeasurement);
            _classMsg = new ClassificationConfigMsg(HDMsg.AccessType.ACCESS_TYPE_READ_ONLY);
            _classMsg.Communicate();

            if (_classMsg.ValidResponse)
            {
                int num = _classMsg.BoundaryCount;
                if (num > License.Instance.MaxClassBinsAllowed)
                {
                    num = License.Instance.MaxClassBinsAllowed;
                }

                if (num > 0)
                {
                    _classBinList.Add(metric ? HDDriver.MetricClassMax : HDDriver.ClassMax); // The last bin always 36 or 120

                    for (int i = 0; i < num - 1; ++i)
                    {
                        double value = 0;
                        if (metric)
                        {
                            value = (int) (10*(_classMsg.ClassificationBoundaries[i] + .05f))/10.0;
                        }
                        else
                        {
                            value = (int) (_classMsg.ClassificationBoundaries[i] + 0.5f);
                        }

                        _classBinList.Insert(_classBinList.Count - 1, value);
                    }
                }

                _btnAddClass.Visible = (_classBinList.Count < 8);

                UpdateClassView();
                return true;
            }

            _classMsg = null;
            return false;
        }

        /// <summary>
        /// Fetches the speed definitions.
        /// </summary>
        /// <returns>
        /// False if request fails.
        /// </returns>
        private bool FetchSpeedDefinitions()
        {
            bool metric = HDDriver.IsMetric;
            if (HDDriver.IsNegativeSpeedBinVersion())
            {
                _advSpeedMsg = new AdvancedSpeedClassificationConfigMsg(HDMsg.AccessType.ACCESS_TYPE_READ_ONLY);
                _advSpeedMsg.Communicate();

                if (_advSpeedMsg.ValidResponse)
                {
                    int num = _advSpeedMsg.BoundaryCount;
                    if (num > License.Instance.SpeedBinsAllowed)
                    {
                        num = License.Instance.SpeedBinsAllowed;
                    }
                    if (num > 0)
                    {
                        // The last bin always 145
                        _speedBinList.Add(metric ? HDDriver.MetricSpeedMax : HDDriver.SpeedMax);

                        for (int i = 0; i < num - 1; ++i)
                        {
                            int speed;
                            if (_advSpeedMsg.SpeedBoundaries[i] >= 0)
                            {
                                speed = (int)(_advSpeedMsg.SpeedBoundaries[i] + .5f);
                            }
                            else
                            {
                                speed = (int)(_advSpeedMsg.SpeedBoundaries[i] - .5f);
                            }

                            _speedBinList.Insert(_speedBinList.Count - 1, speed);
                        }
                    }

                    _btnAddSpeed.Visible = (_speedBinList.Count < 15);
                    UpdateSpeedView();
                    return true;
                }

                _advSpeedMsg = null;
                return false;
            }
            else
            {
                _speedMsg = new SpeedClassificationConfigMsg(HDMsg.AccessType.ACCESS_TYPE_READ_ONLY);
                _speedMsg.Communicate();

                if (_speedMsg.ValidResponse)
                {
                    int num = _speedMsg.BoundaryCount;
                    if (num > License.Instance.SpeedBinsAllowed)
                    {
                        num = License.Instance.SpeedBinsAllowed;
                    }

                    if (num > 0)
                    {
                        // The last bin always 145
                        _speedBinList.Add(metric ? METRIC_SPD_MAX : STANDARD_MAX);

                        for (int i = 0; i < num - 1; ++i)
                        {
                            int speed = (int)(_speedMsg.SpeedBoundaries[i] + .5f);
                            _speedBinList.Insert(_speedBinList.Count - 1, speed);
                        }
                    }

                    _btnAddSpeed.Visible = (_speedBinList.Count < 15);
                    UpdateSpeedView();
                    return true;
                }

                _speedMsg = null;
                return false;
            }
        }

        /// <summary>
        /// Fetches the direction definitions.
        /// </summary>
        /// <returns>
        /// False if request fails.
        /// </returns>
        private bool FetchDirectionDefinitions()
        {
            _directionMsg = new DirectionClassificationConfigMsg(HDMsg.AccessType.ACCESS_TYPE_READ_ONLY);
            _directionMsg.Communicate();

            if (_directionMsg.ValidResponse)
            {
                _directionCheck.Checked = License.Instance.DirectionBinsAllowed && _directionMsg.Enabled;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Fetches the zero volume zero speed definition.
        /// </summary>
        /// <returns>
        /// False if request fails.
        /// </returns>
        private bool FetchZeroVolZeroSpdConfig()
        {
            _zeroVolZeroSpdMsg = new ZeroVolZeroSpeedConfigMsg(HDMsg.AccessType.ACCESS_TYPE_READ_ONLY);
            _zeroVolZeroSpdMsg.Communicate();

            if (_zeroVolZeroSpdMsg.ValidResponse)
            {
                _zeroVolumeCheck.Checked = _zeroVolZeroSpdMsg.Enabled;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Fetches the definitions.
        /// </summary>
        /// <returns>
        /// False if request fails.
        /// </returns>
        private bool FetchIntervalDefinitions()
        {
            _intervalCfgMsg = FetchIntervalCfg();
            if (_intervalCfgMsg == null)
            {
                return false;
            }

            Interval = _intervalCfgMsg.DataInterval;
            _intervalBox.InputString = FormatIntervalString(_intervalArr);


            return true;
        }

        /// <summary>
        /// Fetches the lane information.
        /// </summary>
        /// <returns>
        /// False if request fails.
        /// </returns>
        private bool FetchLaneInfo()
        {
            bool noFail = true;

            do
            {
                noFail = true;
                if (HDDriver.IsLegacy)
                {
                    var laneMsg = new ActiveLaneInformationMsg(HDMsg.AccessType.ACCESS_TYPE_READ_ONLY);
                    if (laneMsg.Communicate() && laneMsg.ValidResponse)
                    {
                        _numFetchedLanes = laneMsg.ActiveLanes;
                        _laneInformation = laneMsg.Lanes;
                        _numFetchedLanes = laneMsg.ActiveLanes;
                    }
                    else
                    {
                        noFail = false;
                        string err = laneMsg.LastErrorString;
                    }
                }
                else
                {
                    var laneMsg1 = new ActiveLaneInformationMsg(0, HDMsg.AccessType.ACCESS_TYPE_READ_ONLY);

                    if (laneMsg1.Communicate() && laneMsg1.ValidResponse)
                    {
                        _numFetchedLanes = laneMsg1.ActiveLanes;
                        _laneInformation = new ActiveLaneInformation[laneMsg1.ActiveLanes];
                        int i;
                        for (i = 0; i < laneMsg1.NumActiveLanesInMsg; ++i)
                        {
                            _laneInformation[i] = laneMsg1.Lanes[i];
                        }

                        if (laneMsg1.ActiveLanes > 11 &&
                            laneMsg1.NumActiveLanesInMsg == 11)
                        {
                            laneMsg1 = new ActiveLaneInformationMsg(1, HDMsg.AccessType.ACCESS_TYPE_READ_ONLY);

                            if (laneMsg1.Communicate())
                            {
                                for (int j = 0; j < laneMsg1.NumActiveLanesInMsg; ++j)
                                {
                                    _laneInformation[i++] = laneMsg1.Lanes[j];
                                }
                            }
                            else
                            {
                                noFail = false;
                                string err = laneMsg1.LastErrorString;
                            }
                        }
                    }
                    else
                    {
                        noFail = false;
                        var err = laneMsg1.LastErrorString;
                    }
                }
            } while (false);

            noFail = noFail && FetchApproachDefinitions();

            return noFail;
        }

        private bool FetchApproachDefinitions()
        {
            _approaches = new List<ApproachInformation>();

            if (!License.Instance.ApproachesAllowed)
            {
                _btnAddApproach.Visible = true;
                return true;
            }

            _approachInfoMsg = new ApproachInformationMsg(HDMsg.AccessType.ACCESS_TYPE_READ_ONLY);
            _approachInfoMsg.Communicate();

            if (!_approachInfoMsg.ValidResponse)
            {
                return false;
            }

            _btnAddApproach.Visible = _approachInfoMsg.NumConfiguredApproaches < 4;

            foreach (ApproachInformation approach in _approachInfoMsg.Approaches)
            {
                if (approach.Lanes.Length == 0)
                {
                    continue;
                }

                _approaches.Add(approach);
            }

            UpdateApproachesView();
            return true;
        }

        /// <summary>
        /// Fetches the interval configuration.
        /// </summary>
        /// <returns>
        /// False if request fails.
        /// </returns>
        private DataConfigurationMsg FetchIntervalCfg()
        {
            var msg = new DataConfigurationMsg(HDMsg.AccessType.ACCESS_TYPE_READ_ONLY);
            if (msg.Communicate())
            {
                return msg;
            }

            return null;
        }
        
        /// <summary>
        /// Store the class definitions
        /// </summary>
        /// <returns>
        /// False if request fails.
        /// </returns>
        private bool StoreClassDefinitions()
        {
            if (_classMsg == null || !_classMsg.ValidResponse)
            {
                return true;
            }

            bool retVal = false;
            int num = _classBinList.Count;

            while (retVal == false)
            {
                _classMsg.RequestPacket.Payload.Access = HDMsg.AccessType.ACCESS_TYPE_WRITE;

                if (!HDDriver.IsMetric && !HDDriver.UseUKMeasurement)
                {
                    for (int i = 0; i < num; i++)
                    {
                        int val = (int)_classBinList[i];
                        _classBinList[i] = val;
                    }
                }

                float[] boundaries = new float[num];
                int count = 0;
                foreach (double val in _classBinList)
                {
                    boundaries[count++] = (count == num ? 65535 : (float)val);
                }

                _classMsg.BoundaryCount = num;
                _classMsg.ClassificationBoundaries = boundaries;

                _classMsg.Communicate();

                if (_classMsg.ValidResponse)
                {
                    return true;
                }
                else
                {
                    MessageDlg confirm = new MessageDlg(_classMsg.LastErrorString, MessageDlg._DLG_ERROR, 
                        true, new Rectangle(ActualLocation.X, ActualLocation.Y, Width, Height))
                    {
                        Text = SSMHDStrings.STR("Error!"),
                        Icon = Icon
                    };

                    retVal = (confirm.ShowDialog() != DialogResult.Yes);
                }
            }

            return false;
        }

        /// <summary>
        /// Store the speed definitions
        /// </summary>
        /// <returns>
        /// False if request fails.
        /// </returns>
        private bool StoreSpeedDefinitions()
        {
            if (HDDriver.IsNegativeSpeedBinVersion())
            {
                if (_advSpeedMsg == null || !_advSpeedMsg.ValidResponse)
                {
                    return true;
                }

                bool retVal = false;
                int num = _speedBinList.Count;

                while (retVal == false)
                {
                    _advSpeedMsg.RequestPacket.Payload.Access = HDMsg.AccessType.ACCESS_TYPE_WRITE;

                    for (int i = 0; i < num; i++)
                    {
                        int val = (int)_speedBinList[i];
                        _speedBinList[i] = val;
                    }

                    float[] boundaries = new float[num];
                    int count = 0;
                    foreach (double val in _speedBinList)
                    {
                        boundaries[count++] = (count == num ? 255 : (float)val);
                    }

                    _advSpeedMsg.MessageType = AdvancedSpeedClassificationConfigMsg.SPEED_BIN_WITH_NEGATIVE;
                    _advSpeedMsg.BoundaryCount = num;
                    _advSpeedMsg.SpeedBoundaries = boundaries;
                    _advSpeedMsg.Communicate();

                    if (_advSpeedMsg.ValidResponse)
                    {
                        return true;
                    }
                    else
                    {
                        MessageDlg confirm = new MessageDlg(_advSpeedMsg.LastErrorString, MessageDlg._DLG_ERROR, 
                            true, new Rectangle(ActualLocation.X, ActualLocation.Y, Width, Height))
                        {
                            Text = SSMHDStrings.STR("Error!"),
                            Icon = Icon
                        };

                        retVal = (confirm.ShowDialog() != DialogResult.Yes);
                    }
                }

                return false;
            }
            else
            {
                if (_speedMsg == null || !_speedMsg.ValidResponse)
                {
                    return true;
                }

                bool retVal = false;
                int num = _speedBinList.Count;

                while (retVal == false)
                {
                    _speedMsg.RequestPacket.Payload.Access = HDMsg.AccessType.ACCESS_TYPE_WRITE;

                    for (int i = 0; i < num; i++)
                    {
                        int val = (int)_speedBinList[i];
                        _speedBinList[i] = val;
                    }

                    float[] boundaries = new float[num];
                    int count = 0;
                    foreach (double val in _speedBinList)
                    {
                        boundaries[count++] = (count == num ? 65535 : (float)val);
                    }

                    _speedMsg.BoundaryCount = num;
                    _speedMsg.SpeedBoundaries = boundaries;
                    _speedMsg.Communicate();

                    if (_speedMsg.ValidResponse)
                    {
                        return true;
                    }
                    else
                    {
                        MessageDlg confirm = new MessageDlg(_speedMsg.LastErrorString, MessageDlg._DLG_ERROR,
                            true, new Rectangle(ActualLocation.X, ActualLocation.Y, Width, Height))
                        {
                            Text = SSMHDStrings.STR("Error!"),
                            Icon = Icon
                        };

                        retVal = (confirm.ShowDialog() != DialogResult.Yes);
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Store the interval definitions
        /// </summary>
        /// <returns>
        /// False if request fails.
        /// </returns>
        private bool StoreIntervalDefinitions()
        {
            if (_intervalCfgMsg == null)
            {
                return true;
            }

            var msg = new DataConfigurationMsg(HDMsg.AccessType.ACCESS_TYPE_WRITE)
            {
                RequestPacket =
                    {
                        Payload = _intervalCfgMsg.ResponsePacket.Payload
                    }
            };

            int v = (_intervalBox.FieldValues[0]*3600) + (_intervalBox.FieldValues[1]*60) + _intervalBox.FieldValues[2];
        
            if (v < 10)
            {

                var warning = new MessageDlg(SSMHDStrings.STR("Interval must be 10 seconds or greater"), MessageDlg._DLG_OK, true, ActualBounds);
                warning.ShowDialog();
                return false;
            }

            msg.DataInterval = v;
            msg.RequestPacket.Payload.Access = HDMsg.AccessType.ACCESS_TYPE_WRITE;
            if (!msg.Communicate())
            {
                var confirm = new MessageDlg(msg.LastErrorString, MessageDlg._DLG_OK, true, new Rectangle(ActualLocation.X, ActualLocation.Y, Width, Height))
                {
                    Text = SSMHDStrings.STR("Error!"),
                    Icon = Icon
                };
                confirm.ShowDialog();
                return false;
            }

            _intervalCfgMsg.ResponsePacket.Payload.Data = msg.RequestPacket.Payload.Data;
            return true;
        }

        /// <summary>
        /// Store the approaches
        /// </summary>
        /// <returns>
        /// False if request fails.
        /// </returns>
        private bool StoreApproachDefinitions()
        {
            if (_approachInfoMsg == null)
            {
                return true;
            }

            _approachInfoMsg.NumApproachesInMsg = 4;
            _approachInfoMsg.Approaches = _approaches.ToArray();
            _approachInfoMsg.NumConfiguredApproaches = (byte) _approaches.Count;

            _approachInfoMsg.RequestPacket.Payload.Access = HDMsg.AccessType.ACCESS_TYPE_WRITE;
            _approachInfoMsg.Communicate();

            if (!_approachInfoMsg.ValidResponse)
            {
                var confirm = new MessageDlg(SSMHDStrings.STR("Failed to save approaches:") + " " + _approachInfoMsg.LastErrorString, MessageDlg._DLG_ERROR, true, new Rectangle(ActualLocation.X, ActualLocation.Y, Width, Height))
                {
                    Text = SSMHDStrings.STR("Failed!"),
                    Icon = Icon
                };
                if (confirm.ShowDialog() != DialogResult.Yes)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Store the Direction definitions
        /// </summary>
        /// <returns>
        /// False if request fails.
        /// </returns>
        private bool StoreDirectionDefinitions()
        {
            if (_directionMsg == null || !_directionMsg.ValidResponse)
            {
                return true;
            }

            _directionMsg.RequestPacket.Payload.Access = HDMsg.AccessType.ACCESS_TYPE_WRITE;
            _directionMsg.Enabled = License.Instance.DirectionBinsAllowed && _directionCheck.Checked;

            _directionMsg.Communicate();
            if (!_directionMsg.ValidResponse)
            {
                var confirm = new MessageDlg(_directionMsg.LastErrorString, MessageDlg._DLG_ERROR, true, new Rectangle(ActualLocation.X, ActualLocation.Y, Width, Height))
                {
                    Text = SSMHDStrings.STR("Error!"),
                    Icon = Icon
                };
                if (confirm.ShowDialog() != DialogResult.Yes)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Store the zero volume zero speed definition
        /// </summary>
        /// <returns>
        /// False if request fails.
        /// </returns>
        private bool StoreZeroVolZeroSpeedConfig()
        {
            if (_zeroVolZeroSpdMsg == null || !_zeroVolZeroSpdMsg.ValidResponse)
            {
                return true;
            }

            _zeroVolZeroSpdMsg.RequestPacket.Payload.Access = HDMsg.AccessType.ACCESS_TYPE_WRITE;
            _zeroVolZeroSpdMsg.Enabled = _zeroVolumeCheck.Checked;
            
            _zeroVolZeroSpdMsg.Communicate();
            if (!_zeroVolZeroSpdMsg.ValidResponse)
            {
                var confirm = new MessageDlg(_zeroVolZeroSpdMsg.LastErrorString, MessageDlg._DLG_ERROR, true, new Rectangle(ActualLocation.X, ActualLocation.Y, Width, Height))
                {
                    Text = SSMHDStrings.STR("Error!"),
                    Icon = Icon
                };
                if (confirm.ShowDialog() != DialogResult.Yes)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Add the column(s) to the class list view
        /// </summary>
        private void AddClassViewColumns()
        {
            _classView.Columns = null;

            CALDAVIOBaseListView.ColumnStruct col = new CALDAVIOBaseListView.ColumnStruct("")
            {
                _sortable = false,
                _resizable = false,
                _width = 21
            };
            _classView.AddColumn(col);

            col = new CALDAVIOBaseListView.ColumnStruct(SSMHDStrings.STR("Class"))
            {
                _sortable = false,
                _resizable = false,
                _width = 87 + (int)BaseGlobals.ZoomFactor,
                _scrollable = false
            };
            _classView.AddColumn(col);
        }

        /// <summary>
        /// Add the column(s) to the approaches view
        /// </summary>
        private void AddApproachesViewColumns()
        {
            _approachesView.Columns = null;

            CALDAVIOBaseListView.ColumnStruct col = new CALDAVIOBaseListView.ColumnStruct("")
            {
                _sortable = false,
                _resizable = false,
                _width = 21
            };
            _approachesView.AddColumn(col);

            col = new CALDAVIOBaseListView.ColumnStruct(SSMHDStrings.STR("Approaches"))
            {
                _sortable = false,
                _resizable = false,
                _width = 87 + (int)BaseGlobals.ZoomFactor
            };
            _approachesView.AddColumn(col);
        }

        /// <summary>
        /// Add the column(s) to the speed list view
        /// </summary>
        private void AddSpeedViewColumns()
        {
            _speedView.Columns = null;

            CALDAVIOBaseListView.ColumnStruct col = new CALDAVIOBaseListView.ColumnStruct("")
            {
                _sortable = false,
                _resizable = false,
                _width = 21
            };
            _speedView.AddColumn(col);

            col = new CALDAVIOBaseListView.ColumnStruct(SSMHDStrings.STR("Speed"))
            {
                _sortable = false,
                _resizable = false,
                _width = 76
            };
            _speedView.AddColumn(col);
        }

        /// <summary>
        /// Update the class list view
        /// </summary>
        private void UpdateClassView()
        {
            bool metric = (HDDriver.IsMetric || HDDriver.UseUKMeasurement);
            
            if (_classMsg != null)
            {
                int selRow = _classView.RowSelected;
                int num = 1;

                _classView.ClearAll();
                foreach (var val in _classBinList)
                {
                    string strVal;
                    if (!metric)
                    {
                        int intVal = (int) val;
                        strVal = "" + intVal; 
                    }
                    else
                    {
                        strVal = val.ToString("0.0");
                    }
                    _classView.AddRow((new[] {"" + num++, strVal}));
                }
                _classView.RowSelected = selRow;
                _classView.UpdateInputControl(selRow);
            }
        }

        /// <summary>
        /// Update the approaches view
        /// </summary>
        private void UpdateApproachesView()
        {
            int selRow = _approachesView.RowSelected;
            _approachesView.ClearAll();

            int num = 1;
            foreach (ApproachInformation info in _approaches)
            {
                string desc = info.Description.Trim().Replace("\0", "");
                int noLanes = info.Lanes.Length;

                _approachesView.AddRow((new[] {"" + num++, desc + " (" + noLanes + ")"}));
            }
            _approachesView.RowSelected = selRow;

            _approachesView.Refresh();
        }
        
        /// <summary>
        /// Update the speed list view
        /// </summary>
        private void UpdateSpeedView()
        {
            if (_advSpeedMsg != null || _speedMsg != null)
            {
                int selRow = _speedView.RowSelected;
                int num = 1;

                _speedView.ClearAll();


                for (int i = 0; i < _speedBinList.Count; i++)
                {
                    double dblSpeed = _speedBinList[i];
                    if (Math.Abs(dblSpeed) < MIN_SPEED)
                    {
                        if (dblSpeed < 0)
                        {
                            dblSpeed = -MIN_SPEED;
                            _speedBinList[i] = dblSpeed;
                        }
                        else
                        {
                            dblSpeed = MIN_SPEED;
                            _speedBinList[i] = dblSpeed;
                        }
                    }
                }
                foreach (var val in _speedBinList)
                {
                    int intVal = (int)val;
                    _speedView.AddRow(new[] { "" + num++, "" + intVal });
                }
                _speedView.RowSelected = selRow;
                if (_speedView.RowSelected == 0 && _speedBinList[0] < 0)
                {
                    _speedView.UpdateInputControl(selRow, false);
                }
                else
                {
                    _speedView.UpdateInputControl(selRow);
                }
            }
        }

        private void ClassViewRowSelectedChange(object sender, int column, int row, ArrayList details, MouseButtons button)
        {
            bool noRowSelected = WhiteSpaceClicked(row, _classView);
            bool pastLastRow = (row < (_classView.NumRows - 1));
            bool onlyRow = (_classView.NumRows == 1);

            if ((!noRowSelected && pastLastRow) || (!noRowSelected && onlyRow))
            {
                EnableBtnDel(_btnDelClass);
            }
            else
            {
                DisableBtnDel(_btnDelClass);
            }

            DisableBtnDel(_btnDelApproach);
            DisableBtnDel(_btnDelSpeed);

            if (row >= 0 && _speedView.RowSelected >= 0)
            {
                CommitSpeedInputCtrl_Unfocus();
            }
            ApproachesInputCtrl_Unfocus();
            AdjustIncDecButtons(_classView, CLASS_VIEW_X, CLASS_VIEW_Y);
            CommitClassInputControl_KeepFocus();

            _lastSelectedClassRow = noRowSelected ? -1 : row;
        }

        private void ApproachesViewRowSelectedChange(object sender, int column, int row, ArrayList details,
                                                     MouseButtons button)
        {
            if (row >= 0 && row < _approachesView.NumRows)
            {
                EnableBtnDel(_btnDelApproach);
            }
            else
            {
                DisableBtnDel(_btnDelApproach);
            }
            DisableBtnDel(_btnDelClass);
            DisableBtnDel(_btnDelSpeed);

            if (row >= 0 && _speedView.RowSelected >= 0)
            {
                CommitSpeedInputCtrl_Unfocus();
            }
            if (row >= 0 && _classView.RowSelected >= 0)
            {
                CommitClassInputCtrl_Unfocus();
            }

            _incBtn.Visible = _decBtn.Visible = _toggleNegBinBtn.Visible = false;
        }

        private void ApproachesViewSelectedRowClick(object sender, int column, int row, ArrayList details,
                                                    MouseButtons button)
        {
            if (button == MouseButtons.Right)
            {
                return;
            }

            EditSelectedApproach();
        }

        private void SpeedViewRowSelectedChange(object sender, int column, int row, ArrayList details,
                                                MouseButtons button)
        {
            bool noRowSelected = WhiteSpaceClicked(row, _speedView);
            bool pastLastRow = (row < (_speedView.NumRows - 1));
            bool canDelRow = (_speedView.RowSelected != 0 || _speedBinList[0] >= 0);
            bool onlyRow = (_speedView.NumRows == 1);

            if ((!noRowSelected && pastLastRow && canDelRow) || (!noRowSelected && onlyRow))
            {
                EnableBtnDel(_btnDelSpeed);
            }
            else
            {
                DisableBtnDel(_btnDelSpeed);
            }
            DisableBtnDel(_btnDelClass);
            DisableBtnDel(_btnDelApproach);

            if (row >= 0 && _classView.RowSelected >= 0)
            {
                CommitClassInputCtrl_Unfocus();
            }
            ApproachesInputCtrl_Unfocus();
            AdjustIncDecButtons(_speedView, SPEED_VIEW_X, SPEED_VIEW_Y);
            CommitSpeedInputControl_KeepFocus();

            _lastSelectedSpeedRow = noRowSelected ? -1 : row;
        }

        private void CommitClassInputControl_KeepFocus()
        {
            if (Commitable(_classView, _lastSelectedClassRow))
            {
                _classBinList[_lastSelectedClassRow] = _classView.GetInputControlValue();
            }

            UpdateClassView();
        }

        private void CommitClassInputCtrl_Unfocus()
        {
            if (_classView.RowSelected >= 0 && !IsLastRowSelected(_classView))
            {
                _classBinList[_classView.RowSelected] = _classView.GetInputControlValue();
            }
            _classView.RowSelected = -1;
            _lastSelectedClassRow = -1;
            UpdateClassView();
        }

        private void CommitSpeedInputControl_KeepFocus()
        {
            if (Commitable(_speedView, _lastSelectedSpeedRow))
            {
                _speedBinList[_lastSelectedSpeedRow] = _speedView.GetInputControlValue();
            }

            UpdateSpeedView();
        }

        private void CommitSpeedInputCtrl_Unfocus()
        {
            if (_speedView.RowSelected >= 0 && !IsLastRowSelected(_speedView))
            {
                if (!(_speedView.RowSelected == 0 && _speedBinList[0] < 0)) //Don't update first bin if negativeBin == true
                {
                    _speedBinList[_speedView.RowSelected] = _speedView.GetInputControlValue();
                }
            }
            _speedView.RowSelected = -1;
            _lastSelectedSpeedRow = -1;
            UpdateSpeedView();

        }

        private void ApproachesInputCtrl_Unfocus()
        {
            _approachesView.RowSelected = -1;
            UpdateApproachesView();
        }

        /// <summary>
        /// Determines if last selected object was commitable.
        /// </summary>
        /// <param name="view">
        /// The current view.
        /// </param>
        /// <param name="lastSelectedRow">
        /// The last selected object in the parameter view.
        /// </param>
        /// <returns>
        /// True if commitable.
        /// </returns>
        private bool Commitable(CALDAVIOBaseListView view, int lastSelectedRow)
        {
            bool commit = false;

            // NO ROW IS SELECTED NOW
            if (_classView.RowSelected < 0 && _speedView.RowSelected < 0)
            {
                if (lastSelectedRow != (view.NumRows - 1)) // DID THE USER CLICK INCREMENT/DECREMENT BUTTONS
                {
                    commit = true;
                }
            }
            // LAST ROW IS CURRENTLY SELECTED
            else if (IsLastRowSelected(view))
            {
                if (lastSelectedRow >= 0)
                {
                    commit = true;
                }
            }
            // VIEW ROW IS SELECTED NOW (NOT LAST ROW)
            else if (lastSelectedRow >= 0 && lastSelectedRow < (view.NumRows - 1))
            {
                //Don't update first bin if negativeBin == true
                if (!(lastSelectedRow == 0 && view.Equals(_speedView) && _speedBinList[0] < 0))
                {
                    commit = true;
                }
            }
            return commit;
        }

        private void ApproachesListMouseDown(object sender, int column, int row, ArrayList details,
                                             MouseButtons button)
        {
            if (button == MouseButtons.Right && !WhiteSpaceClicked(row, _approachesView))
            {
                AddDownloadsListContextMenu(row);
            }
            else
            {
                RemoveDownloadsListContextMenu();
            }
        }

        private bool WhiteSpaceClicked(int row, CALDAVIOBaseListView view)
        {
            return ((row < 0) || (!(row < view.NumRows)));
        }

        /// <summary>
        /// Adding list items to the downloads list context menu.
        /// </summary>
        /// <param name="row">
        /// The list row index.
        /// </param>
        private void AddDownloadsListContextMenu(int row)
        {
            if (_approachesView.RowsPopupMenu != null)
            {
                RemoveDownloadsListContextMenu();
            }

            MenuItem item = new MenuItem();
            _approachesView.RowsPopupMenu = new ContextMenu();

            // We're on a row
            if (row >= 0)
            {
                item.Text = "&" + SSMHDStrings.STR("Edit");
                item.Click += ContextMenuEditClick;
                _approachesView.RowsPopupMenu.MenuItems.Add(item);

                item = new MenuItem
                {
                    Text = "&" + SSMHDStrings.STR("Delete")
                };

                item.Click += ContextMenuDeleteClick;
                _approachesView.RowsPopupMenu.MenuItems.Add(item);
            }
        }

        /// <summary>
        /// Removing list items to the downloads list context menu.
        /// </summary>
        private void RemoveDownloadsListContextMenu()
        {
            if (_approachesView.RowsPopupMenu != null)
            {
                _approachesView.RowsPopupMenu.Dispose();
                _approachesView.RowsPopupMenu = null;
            }
        }


        // EVENT HANDLERS
        /// <summary>
        /// Occurs when context menu item clicked.
        /// </summary>
        /// <param name="sender">
        /// The sender of the event.
        /// </param>
        /// <param name="e">
        /// The EventArgs event.
        /// </param>
        private void ContextMenuEditClick(Object sender, EventArgs e)
        {
            EditSelectedApproach();
        }

        /// <summary>
        /// Occurs when context menu delete item clicked.
        /// </summary>
        /// <param name="sender">
        /// The sender of the event.
        /// </param>
        /// <param name="e">
        /// The EventArgs event.
        /// </param>
        private void ContextMenuDeleteClick(Object sender, EventArgs e)
        {
            RemoveSelectedApproach();
        }

        /// <summary>
        /// Adjusts the increment and decriment buttons.
        /// </summary>
        /// <param name="view">
        /// The view to adjust for. If not a view, hides buttons.
        /// </param>
        /// <param name="xPos">
        /// The x position of the corresponding view.
        /// </param>
        /// <param name="yPos">
        /// The y position of the corresponding view.
        /// </param>
        private void AdjustIncDecButtons(CALDAVIOBaseListView view, int xPos, int yPos)
        {
            bool show = false;
            bool showNegative = false;
            if (view != null && view.RowSelected >= 0 && view.RowSelected < view.NumRows - 1)
            {
                int selectedRow = view.RowSelected;
                Point decButtonRef = BaseGlobals.MultiAdjust(xPos + 55, ((13 * selectedRow) + yPos) + 16, true, true, true);
                Point incButtonRef = BaseGlobals.MultiAdjust(xPos + 55 + 13, ((13 * selectedRow) + yPos) + 16, true, true, true);
                int zoomMod = (int)(BaseGlobals.ZoomFactor - 1);
                int netualizedAdjustment = 0;

                // Ocassionally these are off by 1
                if (!BaseGlobals.FullFramework)
                {
                    netualizedAdjustment = 0 - (selectedRow + 1);
                }

                _decBtn.ActualLocation = new Point(decButtonRef.X + zoomMod, decButtonRef.Y + netualizedAdjustment);
                _incBtn.ActualLocation = new Point(incButtonRef.X + zoomMod, incButtonRef.Y + netualizedAdjustment);

                if (selectedRow != 0 || !view.Equals(_speedView) || _speedBinList[0] >= 0)
                {
                    show = true;
                    _decBtn.BringToFront();
                    _incBtn.BringToFront();
                }
                    
                if (view.Equals(_speedView) && 
                    ((view.RowSelected >= 1 && _speedBinList[view.RowSelected] > 0 && _speedBinList[view.RowSelected - 1] < 0) ||
                     (_speedBinList[view.RowSelected] < 0 && _speedBinList[view.RowSelected + 1] > 0) ||
                    (view.RowSelected == 0 && _speedBinList[view.RowSelected + 1] > 0)))
                {
                    showNegative = true;
                    _toggleNegBinBtn.BringToFront();
                    Point togglePos = BaseGlobals.MultiAdjust(xPos + 49 + 33, ((13 * selectedRow) + yPos) + 16, true, true, true);
                    _toggleNegBinBtn.ActualLocation = new Point(togglePos.X + zoomMod, togglePos.Y + netualizedAdjustment);
                }
            }

            _decBtn.Visible = _incBtn.Visible = show;

            if (!HDDriver.IsNegativeSpeedBinVersion())
            {
                showNegative = false;
            }
            _toggleNegBinBtn.Visible = showNegative;
        }

        private void AddDelBtnMouseDown(object sender, MouseEventArgs e)
        {
            _btnDelClassPressed = sender == _btnDelClass;
            _btnDelApproachPressed = sender == _btnDelApproach;
            _btnDelSpeedPressed = sender == _btnDelSpeed;
            _btnAddClassPressed = sender == _btnAddClass;
            _btnAddApproachPressed = sender == _btnAddApproach;
            _btnAddSpeedPressed = sender == _btnAddSpeed;
        }

        private void AddDelBtnMouseUp(object sender, MouseEventArgs e)
        {
            if (sender == _btnDelClass && _btnDelClassPressed)
            {
                DelClassButtonClick(sender, null);
            }

            else if (sender == _btnDelApproach && _btnDelApproachPressed)
            {
                DelApproachButtonClick(sender, null);
            }

            else if (sender == _btnDelSpeed && _btnDelSpeedPressed)
            {
                DelSpeedButtonClick(sender, null);
            }

            else if (sender == _btnAddClass && _btnAddClassPressed)
            {
                AddClassButtonClick(sender, null);
            }

            else if (sender == _btnAddApproach && _btnAddApproachPressed)
            {
                AddApproachButtonClick(sender, null);
            }

            else if (sender == _btnAddSpeed && _btnAddSpeedPressed)
            {
                AddSpeedButtonClick(sender, null);
            }

            _btnDelClassPressed = false;
            _btnDelApproachPressed = false;
            _btnDelSpeedPressed = false;
            _btnAddClassPressed = false;
            _btnAddApproachPressed = false;
            _btnAddSpeedPressed = false;
        }

        private void ToggleNegBinBtnMouseDown(object sender, MouseEventArgs e)
        {
            _toggleNegBinBtnPressed = true;
            _incBtnPressed = false;
        }

        private void ToggleNegBinBtnMouseUp(object sender, MouseEventArgs e)
        {
            if (_toggleNegBinBtnPressed)
            {
                ToggleNegativeBin();
            }

            _toggleNegBinBtnPressed = false;
        }

        private void ToggleNegativeBin()
        {
            int row = _speedView.RowSelected;

            if (row == 0)
            {

                // We just lost the easy access buttons
                if (_speedBinList[row] > 0)
                {
                    _speedBinList[row] = -HDDriver.SpeedMax;
                    
                    _decBtn.Visible = _incBtn.Visible = false;
                }
                else
                {
                    _speedBinList[row] = 20;
                    _decBtn.Visible = _incBtn.Visible = true;
                }
            }
            else
            {
                _speedBinList[row] = -_speedBinList[row];
            }

            UpdateSpeedView();
        }

        private void DecBtnMouseDown(object sender, MouseEventArgs e)
        {
            _decBtnPressed = true;
            _incBtnPressed = false;
            _incDecTimer.Interval = 300;
            _incDecTimer.Enabled = true;
        }

        private void DecBtnMouseUp(object sender, MouseEventArgs e)
        {
            if (_decBtnPressed)
            {
                DecrementBoundary();
            }
            _incDecTimer.Enabled = false;
            _decBtnPressed = false;
        }

        private void IncBtnMouseDown(object sender, MouseEventArgs e)
        {
            _incBtnPressed = true;
            _decBtnPressed = false;
            _incDecTimer.Interval = 300;
            _incDecTimer.Enabled = true;
        }

        private void IncBtnMouseUp(object sender, MouseEventArgs e)
        {
            if (_incBtnPressed)
            {
                IncrementBoundary();
            }
            _incDecTimer.Enabled = false;
            _incBtnPressed = false;
        }

        private void DecrementBoundary()
        {
            double INCREMENT = 1;
            double INCREMENT_UP_DOWN = 1;
            double MAX = HDDriver.SpeedMax;
            int classRow = _classView.RowSelected;
            int speedRow = _speedView.RowSelected;

            if (classRow >= 0)
            {
                MAX = HDDriver.ClassMax;

                if (HDDriver.IsMetric || HDDriver.UseUKMeasurement)
                {
                    INCREMENT_UP_DOWN = 0.1;
                    INCREMENT = 0.1;
                    int val = (int)((_classBinList[classRow] + .05) * 10);
                    _classBinList[classRow] = val / 10.0;
                }

                if (_classBinList[classRow] - INCREMENT > INCREMENT_UP_DOWN)
                {
                    _classBinList[classRow] -= INCREMENT;
                    UpdateClassView();
                }
            }
            else if (speedRow >= 0)
            {
                if (_speedBinList[speedRow] > 0)
                {
                    if (Math.Abs(_speedBinList[speedRow] - INCREMENT) > INCREMENT_UP_DOWN)
                    {
                        _speedBinList[speedRow] -= INCREMENT;
                        UpdateSpeedView();
                    }
                }
                else
                {
                    if (Math.Abs(_speedBinList[_speedView.RowSelected]) + INCREMENT < MAX)
                    {
                        _speedBinList[_speedView.RowSelected] -= INCREMENT;
                        UpdateSpeedView();
                    }
                }
            }
        }

        private void IncrementBoundary()
        {
            bool metric = HDDriver.IsMetric;
            double INCREMENT = 1;
            double INCREMENT_UP_DOWN = 1;
            double MAX = HDDriver.SpeedMax;

            if (_classView.RowSelected >= 0)
            {
                metric = metric || HDDriver.UseUKMeasurement;
                MAX = HDDriver.ClassMax;
                
                if (metric)
                {
                    MAX = HDDriver.MetricClassMax;
                    INCREMENT_UP_DOWN = 0.1;
                    int val = (int)((_classBinList[_classView.RowSelected] + .05) * 10);
                    _classBinList[_classView.RowSelected] = val / 10.0;
                }

                if (_classBinList[_classView.RowSelected] + INCREMENT_UP_DOWN < MAX)
                {
                    double newValue = _classBinList[_classView.RowSelected] + INCREMENT_UP_DOWN;
                    _classBinList[_classView.RowSelected] = newValue;

                    // Shove everything up the line if needed
                    if (newValue >= MAX)
                    {
                        for (int i = _classView.RowSelected + 1; i < _classBinList.Count; i++)
                        {
                            if (newValue < MAX)
                            {
                                break;
                            }
                            _classBinList[i] += newValue - MAX + 1;
                            if (i + 1 < _classBinList.Count)
                            {
                                newValue = _classBinList[i];
                                MAX = _classBinList[i + 1];
                            }
                        }
                    }

                    UpdateClassView();
                }
            }
            else if (_speedView.RowSelected >= 0)
            {
                if (metric)
                {
                    MAX = HDDriver.MetricSpeedMax;
                }

                if (_speedBinList[_speedView.RowSelected] < 0)
                {
                    if (Math.Abs(_speedBinList[_speedView.RowSelected] + INCREMENT) > INCREMENT_UP_DOWN)
                    {
                        _speedBinList[_speedView.RowSelected] += INCREMENT;
                        UpdateSpeedView();
                    }
                }
                else 
                {
                    if (_speedBinList[_speedView.RowSelected] + INCREMENT < MAX)
                    {
                        _speedBinList[_speedView.RowSelected] += INCREMENT;
                        double newValue = _speedBinList[_speedView.RowSelected];

                        // Shove everything up the line if needed
                        if (newValue >= MAX)
                        {
                            for (int i = _speedView.RowSelected + 1; i < _speedBinList.Count; i++)
                            {
                                if (newValue < MAX)
                                {
                                    break;
                                }
                                _speedBinList[i] += newValue - MAX + 1;
                                if (i + 1 < _speedBinList.Count)
                                {
                                    newValue = _speedBinList[i];
                                    MAX = _speedBinList[i + 1];
                                }
                            }
                        }

                        UpdateSpeedView();
                    }
                }
            }
        }

        private void IncDecTimerTick(object sender, EventArgs e)
        {
            if (_decBtnPressed)
            {
                DecrementBoundary();
            }
            else if (_incBtnPressed)
            {
                IncrementBoundary();
            }
            else
            {
                _incDecTimer.Enabled = false;
            }

            if (_ticks == 3)
            {
                _incDecTimer.Interval = 100;
            }
            else if (_ticks < 3)
            {
                _ticks++;
            }
        }

        private void DisableBtnDel(IconButton button)
        {
            button.Enabled = false;
            button.BackColor = SystemColors.Control;
        }

        private void EnableBtnDel(IconButton button)
        {
            button.Enabled = true;
            button.BackColor = Color.White;
        }

        private void LabelMouseDown(MouseEventArgs e, int uID)
        {
            _labels.LabelMouseDown(e, uID);
        }

        private void LabelMouseUp(MouseEventArgs e, int uID)
        {
            _labels.LabelMouseUp(e, uID);
        }
    }
}
