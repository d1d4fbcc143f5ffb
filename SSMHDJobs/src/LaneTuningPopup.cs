/*
 * Shows a popup form for adjusting the radar tuning values of each enabled lane in a LaneList. A
 * combo box (PropSwitch) picks one property at a time, and every lane row (LanePanel) listens to
 * it so that it shows only that property's slider and number box or its on/off switch. Each edit
 * is written straight into the matching lane's TuningParams. A master "Selected" row at the top
 * belongs to no lane; its edits, Default clicks and check toggles are copied to the checked rows.
 * The static GUI layout values must exist before any nested control is built. OK raises OnSave,
 * Cancel just closes, and Reset offers to reset all rows or only the checked ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using SSMHDLanguage;
using LorvoRa;
using HDProtocol;

namespace SSMHDJobs
{
    public class LaneTuningPopup : BaseForm
    {
        /// <summary>
        /// Layout numbers that are handed to BaseGlobals.MultiAdjust when controls are placed.
        /// Later values are built from earlier ones, e.g. CONTENT_WIDTH = 214 + 15 = 229, which is
        /// a lane row plus room for a vertical scrollbar.
        /// </summary>
        public class GUIProps
        {
            public readonly Font NormalText;
            public readonly Font BigText;

            public readonly int PROP_XPOS;
            public readonly int PROP_WIDTH;
            public readonly int PROP_YPOS;
            public readonly int PROP_HEIGHT;

            public readonly int VSCROLL_ALLOWANCE;
            public readonly int VSCROLL_OFFSET;

            public readonly int CONTENT_XPOS;
            public readonly int CONTENT_WIDTH;
            public readonly int CONTENT_YPOS;
            public readonly int CONTENT_HEIGHT;

            public readonly Color BTN_COLOR;
            public readonly int BTN_HEIGHT;
            public readonly int DEFAULT_BTN_HEIGHT;
            public readonly int BTN_WIDTH;
            public readonly int BTN_MAXWIDTH;
            public readonly int BTN_GROWROOM;
            public readonly int POPUP_BTN_YPOS;
            public readonly int POPUP_OK_XPOS;
            public readonly int POPUP_CANCEL_XPOS;
            public readonly int POPUP_RESET_XPOS;

            public readonly int LANE_WIDTH;
            public readonly int LANE_HEIGHT;
            public readonly int LANE_VSPACE;
            public readonly int MASTERLANE_YPOS;
            public readonly int MASTERLANE_VSPACE;

            public readonly int LANE_ENABLE_WIDTH;
            public readonly int LANE_PROPERTY_WIDTH;
            public readonly int LANE_PROPERTY_XPOS;
            public readonly int LANE_DEFBTN_XPOS;

            public readonly int TRACK_WIDTH;
            public readonly int TRACK_YPOS;
            public readonly int TRACK_HEIGHT;

            public readonly int NUMERIC_XPOS;
            public readonly int NUMERIC_WIDTH;
            public readonly int NUMERIC_YPOS;
            public readonly int NUMERIC_HEIGHT;

            public readonly int SWITCH_XPOS;
            public readonly int SWITCH_WIDTH;
            public readonly int SWITCH_YPOS;
            public readonly int SWITCH_HEIGHT;
                        
            public GUIProps()
            {
                NormalText = BaseGlobals.MultiAdjust(new Font("Tahoma", 6, FontStyle.Regular), true, true);
                BigText = BaseGlobals.MultiAdjust(new Font("Tahoma", 8, FontStyle.Bold), true, true);
                LANE_WIDTH = 214;
                LANE_HEIGHT = 19;
                LANE_VSPACE = 1;
                MASTERLANE_YPOS = 4;
                MASTERLANE_VSPACE = 6;

                VSCROLL_ALLOWANCE = 15;
                VSCROLL_OFFSET = -5;
                
                CONTENT_XPOS = 8;
                CONTENT_WIDTH = LANE_WIDTH + VSCROLL_ALLOWANCE;
                CONTENT_YPOS = 40;
                CONTENT_HEIGHT = 252;

                PROP_XPOS = CONTENT_XPOS;
                PROP_WIDTH = CONTENT_WIDTH;
                PROP_YPOS = 26;
                PROP_HEIGHT = 22;

                BTN_COLOR = Color.FromArgb(211, 211, 211);
                BTN_HEIGHT = LANE_HEIGHT;
                DEFAULT_BTN_HEIGHT = LANE_HEIGHT - 3;

                BTN_WIDTH = 48;
                BTN_MAXWIDTH = 70;
                // BTN_GROWROOM = 70 - 48 = 22 is how far a button may widen. OK sits at 8 + 22 =
                // 30, so growing left to its 70 maximum brings it back to the content edge at 8.
                // Cancel starts at 30 + 48 + 5 = 83 and Reset at 83 + 70 + 5 = 158, which leaves
                // room for Cancel to grow right to 70.
                BTN_GROWROOM = BTN_MAXWIDTH - BTN_WIDTH;
                POPUP_BTN_YPOS = 294;
                POPUP_OK_XPOS = CONTENT_XPOS + BTN_GROWROOM;
                POPUP_CANCEL_XPOS = POPUP_OK_XPOS + BTN_WIDTH + 5;
                POPUP_RESET_XPOS = POPUP_CANCEL_XPOS + BTN_MAXWIDTH + 5;

                LANE_ENABLE_WIDTH = 53;
                LANE_PROPERTY_WIDTH = 110;
                LANE_PROPERTY_XPOS = LANE_ENABLE_WIDTH;
                // Row layout: the checkbox spans 0..53, the property panel spans 53..163, and the
                // Default button starts at 53 + 110 + 1 = 164.
                LANE_DEFBTN_XPOS = LANE_PROPERTY_XPOS + LANE_PROPERTY_WIDTH + 1;

                /* PARAMETER GUI */
                TRACK_WIDTH = 60;
                TRACK_YPOS = 5;
                // 19 - 2 * 5 = 9 centers the track bar vertically in a 19-high row; NUMERIC_HEIGHT
                // below works out the same way to 19 - 2 = 17.
                TRACK_HEIGHT = LANE_HEIGHT - 2 * TRACK_YPOS;

                NUMERIC_XPOS = TRACK_WIDTH;
                NUMERIC_WIDTH = 49;
                NUMERIC_YPOS = 1;
                NUMERIC_HEIGHT = LANE_HEIGHT - 2 * NUMERIC_YPOS;

                SWITCH_XPOS = 0;
                SWITCH_WIDTH = 70;
                SWITCH_YPOS = 0;
                SWITCH_HEIGHT = 20;
            }
        }

        /// <summary>
        /// Static and replaced by every popup constructor; PropSwitch, LanePanel and the parameter
        /// classes read it while they are being built.
        /// </summary>
        public static GUIProps GUI;

        /// <summary>
        /// Subscribers get the same LaneList the constructor received; the parameter callbacks have
        /// already written the edits into lanes taken from it.
        /// </summary>
        public delegate void SaveEvent(LaneList update);
        public event SaveEvent OnSave;

        public LaneTuningPopup(ref Form parent, Point pos, bool startIcon, bool taskbar, bool sip, LaneList lanes, HDLane lane, bool useDirectionProtection)
            : base(ref parent, pos, startIcon, taskbar, sip)
        {
            // Has to come first, because the nested controls created below read GUI in their
            // constructors.
            GUI = new GUIProps();
            System.Reflection.Assembly thisAssembly = System.Reflection.Assembly.GetExecutingAssembly();
            this.Icon = new Icon(thisAssembly.GetManifestResourceStream("SSMHDJobs.LanesJob.Graphics.verify.ico"));
            _iconCE = new Icon(thisAssembly.GetManifestResourceStream("SSMHDJobs.LanesJob.Graphics.verify.ico"), BaseGlobals.MultiAdjust(16, true, true), BaseGlobals.MultiAdjust(16, true, true));
            Text = SSMHDStrings.STR("Lane Adjustment");
            ShowTitleBar = true;

            // One PropSwitch is shared by the master row and every lane row, so all of them show
            // the same property at once. That keeps a value fanned out from the master the same
            // type and range as what each lane row's active parameter expects.
            PropSwitch Prop = new PropSwitch(this, useDirectionProtection);

            /* Content Panel */
            Panel ContentPanel = new Panel()
            {
                AutoScroll = false,
                BackColor = Color.FromArgb(60, 60, 60),
                Bounds = BaseGlobals.MultiAdjust(GUI.CONTENT_XPOS, GUI.CONTENT_YPOS, GUI.LANE_WIDTH + GUI.VSCROLL_ALLOWANCE, GUI.CONTENT_HEIGHT, true, true, false)
            };
            ContentPanel.HorizontalScroll.Visible = false;
            this.Controls.Add(ContentPanel);
            
            // This lane is not part of lanes. Its TuningParams only hold what the master row
            // shows, and edits reach real lanes only through OnLaneUpdate below.
            HDLane MultiEditLaneInfo = new HDLane()
            {
                Description = SSMHDStrings.STR("Selected"),
                TuningParams = new RadarTuningParams()
            };

            /* Master Lane */
            Panel MasterLanePanel = new Panel()
            {
                AutoScroll = false,
                Bounds = BaseGlobals.MultiAdjust(2, GUI.MASTERLANE_YPOS, GUI.LANE_WIDTH, GUI.LANE_HEIGHT, true, true, false)
            };
            // Starts as Indeterminate whatever the lanes' states are; it is recomputed the first
            // time a lane row is toggled.
            LanePanel MultiEditLane = new LanePanel(MultiEditLaneInfo, MasterLanePanel, Prop)
            {
                Selected = CheckState.Indeterminate
            };
            ContentPanel.Controls.Add(MasterLanePanel);
            /* End */

            /* Content Window */
            Panel InnerPanel = new Panel()
            {
                AutoScroll = true,
                BackColor = Color.FromArgb(90, 90, 90),
                BorderStyle = BorderStyle.FixedSingle,
                Bounds = BaseGlobals.MultiAdjust(2, GUI.LANE_HEIGHT + GUI.MASTERLANE_VSPACE, GUI.LANE_WIDTH + GUI.VSCROLL_ALLOWANCE + GUI.VSCROLL_OFFSET, GUI.CONTENT_HEIGHT - (GUI.LANE_HEIGHT + GUI.MASTERLANE_VSPACE), true, true, false)
            };
            // InnerPanel sits below the master row at y = 19 + 6 = 25 and is 252 - 25 = 227 high
            // and 214 + 15 - 5 = 224 wide; its AutoScroll lets a tall lane list scroll vertically.
            ContentPanel.Controls.Add(InnerPanel);

            // The height reserves one 20-unit slot (19 plus 1 spacing) for every lane, enabled or
            // not. For example, 12 lanes give 240, which is taller than the 227 window and so
            // scrolls.
            Panel LanePanelList = new Panel()
            {
                AutoScroll = false,
                Bounds = BaseGlobals.MultiAdjust(0, 1, GUI.LANE_WIDTH, (GUI.LANE_HEIGHT + GUI.LANE_VSPACE) * lanes.NumLanes, true, true, false)
            };
            InnerPanel.Controls.Add(LanePanelList);

            List<LanePanel> LanePanels = new List<LanePanel>();
            // Only enabled lanes get a row, but slot positions count every lane index, so disabled
            // lanes leave empty gaps.
            for (int i = 0; i < lanes.NumLanes; i++)
            {
                HDLane Lane = lanes.GetLaneReference(i);

                if (Lane.State == LaneState.Enabled)
                {
                    // Lane i goes into slot NumLanes - i - 1, which reverses the order: with 3
                    // lanes, lane 0 sits at y = 40 and lane 2 at y = 0, the top.
                    Panel LaneCanvas = new Panel()
                    {
                        AutoScroll = false,
                        Bounds = BaseGlobals.MultiAdjust(0, (GUI.LANE_HEIGHT + GUI.LANE_VSPACE) * (lanes.NumLanes - i - 1), GUI.LANE_WIDTH, GUI.LANE_HEIGHT, true, true, false)
                    };
                    // Reference comparison picks the lane passed in as the one row that starts
                    // checked.
                    LanePanel NewLane = new LanePanel(Lane, LaneCanvas, Prop)
                    {
                        Selected = ((object)Lane == (object)lane) ? CheckState.Checked : CheckState.Unchecked
                    };
                    LanePanels.Add(NewLane);

                    LanePanelList.Controls.Add(LaneCanvas);

                    // The row checkbox has AutoCheck off, so this handler flips it itself. It then
                    // recomputes the master box: if every row shares one state the master takes
                    // that state, and any mismatch makes it Indeterminate. For example, Checked
                    // plus Unchecked gives Indeterminate. LanePanels holds at least this row
                    // whenever the handler runs.
                    NewLane.OnToggle += () =>
                    {
                        NewLane.Selected = (NewLane.Selected == CheckState.Checked) ? CheckState.Unchecked : CheckState.Checked;
                        CheckState Check = LanePanels.First().Selected;
                        foreach (LanePanel lp in LanePanels)
                        {
                            if (lp.Selected != Check)
                            {
                                Check = CheckState.Indeterminate;
                                break;
                            }
                        }
                        MultiEditLane.Selected = Check;
                    };
                }
            }

            // A master click maps Checked to Unchecked, and Unchecked or Indeterminate to Checked,
            // then applies the result to the master and to every lane row.
            MultiEditLane.OnToggle += () =>
            {
                CheckState SetCheck;
                switch (MultiEditLane.Selected)
                {
                    case CheckState.Checked:
                        SetCheck = CheckState.Unchecked;
                        break;

                    case CheckState.Unchecked:
                    case CheckState.Indeterminate:
                    default:
                        SetCheck = CheckState.Checked;
                        break;
                }
                MultiEditLane.Selected = SetCheck;
                LanePanels.ForEach(lp =>
                {
                    lp.Selected = SetCheck;
                });
            };

            // Any master parameter change arrives here as a boxed value: slider, number box,
            // switch or its Default button. It is applied to the active parameter of each Checked
            // row only. A row's Set writes into its own lane and raises that row's OnLaneUpdate,
            // which only the master row has a subscriber for, so the chain stops there.
            MultiEditLane.OnLaneUpdate += val =>
            {
                LanePanels.ForEach(lp =>
                {
                    if (lp.Selected == CheckState.Checked)
                        lp.Set(val);
                });
            };
            /* End */

            /* Buttons */
            CALDAVIOBaseButton OkBtn = new CALDAVIOBaseButton()
            {
                MaxWidth = BaseGlobals.MultiAdjust(GUI.BTN_MAXWIDTH, true, true),
                GrowDirection = CALDAVIOBaseButton.Grow.Left,
                Font = GUI.BigText,
                Text = SSMHDStrings.STR("OK"),
                BackColor = GUI.BTN_COLOR,
                Bounds = BaseGlobals.MultiAdjust(GUI.POPUP_OK_XPOS, GUI.POPUP_BTN_YPOS, GUI.BTN_WIDTH, GUI.BTN_HEIGHT, true, true, false)
            };
            // Hands the list to subscribers before closing.
            OkBtn.Click += (sender, e) =>
            {
                OnSave?.Invoke(lanes);
                Close();
            };
            this.Controls.Add(OkBtn);

            CALDAVIOBaseButton CancelBtn = new CALDAVIOBaseButton()
            {
                MaxWidth = BaseGlobals.MultiAdjust(GUI.BTN_MAXWIDTH, true, true),
                GrowDirection = CALDAVIOBaseButton.Grow.Right,
                Font = GUI.BigText,
                Text = SSMHDStrings.STR("Cancel"),
                BackColor = GUI.BTN_COLOR,
                Bounds = BaseGlobals.MultiAdjust(GUI.POPUP_CANCEL_XPOS, GUI.POPUP_BTN_YPOS, GUI.BTN_WIDTH, GUI.BTN_HEIGHT, true, true, false)
            };
            // Closes without raising OnSave.
            CancelBtn.Click += (sender, e) =>
            {
                Close();
            };
            this.Controls.Add(CancelBtn);

            CALDAVIOBaseButton ResetBtn = new CALDAVIOBaseButton()
            {
                MaxWidth = BaseGlobals.MultiAdjust(GUI.BTN_MAXWIDTH, true, true),
                GrowDirection = CALDAVIOBaseButton.Grow.Left,
                Font = GUI.BigText,
                Text = SSMHDStrings.STR("Reset"),
                BackColor = GUI.BTN_COLOR,
                Bounds = BaseGlobals.MultiAdjust(GUI.POPUP_RESET_XPOS, GUI.POPUP_BTN_YPOS, GUI.BTN_WIDTH, GUI.BTN_HEIGHT, true, true, false)
            };
            ResetBtn.Click += (sender, e) =>
            {                
                ResetDlg Dlg = new ResetDlg();
                Dlg.Location = BaseGlobals.MultiAdjust(new Point(46, 88), true, true, true);
                CreatePopup(Dlg, SSMHDStrings.STR("Save changes?"), true);

                // Yes resets every lane row's parameters to their defaults, No resets only the
                // Checked rows, and any other result leaves values alone. The master row is not in
                // LanePanels and is never reset here.
                DialogResult Result = Dlg.Result;
                if (Result == DialogResult.Yes)
                {
                    LanePanels.ForEach(lp =>
                    {
                        lp.Reset();
                    });
                } 
                else if (Result == DialogResult.No)
                {
                    LanePanels.ForEach(lp =>
                    {
                        if (lp.Selected == CheckState.Checked)
                            lp.Reset();
                    });
                }
            };
            this.Controls.Add(ResetBtn);
            /* End */
        }

        /// <summary>
        /// Left empty so the background is not painted to the screen directly; OnPaint paints it
        /// into the buffer instead.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        /// <summary>
        /// Double-buffered painting: the base background and content are drawn into _bitmap through
        /// a temporary Graphics, then only the clip rectangle is copied to the same spot on screen.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = Graphics.FromImage(_bitmap);
            PaintEventArgs buffPaintArgs = new PaintEventArgs(g, e.ClipRectangle);
            base.OnPaintBackground(buffPaintArgs);
            base.OnPaint(buffPaintArgs);
            e.Graphics.DrawImage(_bitmap, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle, GraphicsUnit.Pixel);
            g.Dispose();
        }

        /// <summary>
        /// Owns the property combo box on the form. When the selection changes, it maps the item
        /// text to LaneProperties and raises OnSwitch, to which every LanePanel subscribes.
        /// </summary>
        private class PropSwitch
        {
            public enum LaneProperties
            {
                Volume,
                Detection,
                Speed,
                Length,
                ExtensionTime,
                DirectionProtection
            }

            public delegate void PropertyHandler(LaneProperties p);
            public event PropertyHandler OnSwitch;

            /// <summary>
            /// Decides whether the sixth combo item exists and whether LanePanels may build a
            /// direction protection switch.
            /// </summary>
            public bool DirectionProtectionEnabled { get; private set; }
            /// <summary>
            /// Starts as Volume, the enum's default, which matches the initial SelectedIndex of 0.
            /// </summary>
            public LaneProperties SelectedProperty { get; private set; }
            private ComboBox _combo;
            private LaneTuningPopup _canvas;

            public PropSwitch(LaneTuningPopup canvas, bool dp_enabled)
            {
                _canvas = canvas;

                _combo = new ComboBox()
                {
                    Font = GUI.BigText,
                    Bounds = BaseGlobals.MultiAdjust(GUI.PROP_XPOS, GUI.PROP_YPOS, GUI.PROP_WIDTH, GUI.PROP_HEIGHT, true, true, false),
                    DropDownStyle = ComboBoxStyle.DropDownList
                };

                /* Specific order (must match LaneProperties) */
                _combo.Items.Add(SSMHDStrings.STR("Volume"));
                _combo.Items.Add(SSMHDStrings.STR("Detection"));
                _combo.Items.Add(SSMHDStrings.STR("Speed"));
                _combo.Items.Add(SSMHDStrings.STR("Length"));
                _combo.Items.Add(SSMHDStrings.STR("Extension Time"));
                // The assignment inside the condition stores the flag and tests it in one step.
                if (DirectionProtectionEnabled = dp_enabled)
                    _combo.Items.Add(SSMHDStrings.STR("Direction Protection"));

                _combo.SelectedIndex = 0;
                // Attached after the initial selection, so setting index 0 raises no OnSwitch.
                _combo.SelectedIndexChanged += OnComboChange;

                _canvas.Controls.Add(_combo);
            }

            private void OnComboChange(object sender, EventArgs e)
            {
                SelectedProperty = Parse(_combo.SelectedItem.ToString());
                OnSwitch?.Invoke(SelectedProperty);
            }

            /// <summary>
            /// Compares against the same localized strings used to fill the combo, so the mapping
            /// goes by text, not by index. Any unmatched text, including "Volume", falls through to
            /// Volume. The threshold warning appears every time Detection is chosen, before the
            /// rows switch over.
            /// </summary>
            private LaneProperties Parse(string str)
            {
                if (str.Equals(SSMHDStrings.STR("Direction Protection")))
                    return LaneProperties.DirectionProtection;

                if (str.Equals(SSMHDStrings.STR("Extension Time")))
                    return LaneProperties.ExtensionTime;

                if (str.Equals(SSMHDStrings.STR("Length")))
                    return LaneProperties.Length;

                if (str.Equals(SSMHDStrings.STR("Speed")))
                    return LaneProperties.Speed;

                if (str.Equals(SSMHDStrings.STR("Detection")))
                {
                    MessageBox.Show(SSMHDStrings.STR("If threshold adjustments are required, do not adjust them more than 2 dB at a time.") + "\n" +
                        SSMHDStrings.STR("Save the settings after each adjustment and verify sensor performance."),
                        SSMHDStrings.STR("Edit Thresholds?"), MessageBoxButtons.OK);

                    return LaneProperties.Detection;
                }                

                /* else */
                return LaneProperties.Volume;
            }
        }

        /// <summary>
        /// One row: a checkbox with the lane description, six stacked parameter panels of which at
        /// most one is visible, and a Default button. Every parameter callback raises OnLaneUpdate
        /// first and then writes the value into the lane's TuningParams.
        /// </summary>
        private class LanePanel
        {
            public delegate void ToggleEvent();
            public delegate void UpdateEvent(object val);

            public UpdateEvent OnLaneUpdate { get; set; }
            public ToggleEvent OnToggle { get; set; }
            /// <summary>
            /// Both Checked and Indeterminate highlight the row; only Unchecked clears it.
            /// </summary>
            public CheckState Selected
            {
                get
                {
                    return _selected.CheckState;
                }
                set
                {
                    _selected.CheckState = value;

                    if (value == CheckState.Checked || value == CheckState.Indeterminate)
                        Highlight(true);
                    else
                        Highlight(false);
                }
            }
            
            private CheckBox _selected;
            private Panel _canvas;
            private HDLane _lane;
            /// <summary>
            /// The parameter now shown, or null when the selected property has no control in this
            /// row.
            /// </summary>
            private IParameter _active;

            /* Parameters */
            private NumericParameter _volume;
            private NumericParameter _detection;
            private NumericParameter _speed;
            private NumericParameter _length;
            private NumericParameter _extensionTime;
            private BooleanParameter _directionProtection;
            /* End Parameters */

            private CALDAVIOBaseButton _reset;

            public LanePanel(HDLane lane, Panel canvas, PropSwitch prop)
            {
                OnLaneUpdate = null;

                _lane = lane;
                _canvas = canvas;            

                // With AutoCheck off, a click does not change the box; it only raises OnToggle and
                // the owner sets the new state. ThreeState is off, but code can still assign
                // Indeterminate, which the master row uses.
                _selected = new CheckBox()
                {
                    Font = GUI.NormalText,
                    ForeColor = Color.White,
                    AutoSize = false,
                    AutoCheck = false,
                    ThreeState = false,
                    Text = lane.Description,
                    TextAlign = ContentAlignment.MiddleRight,
                    CheckAlign = ContentAlignment.MiddleRight,
                    Bounds = BaseGlobals.MultiAdjust(0, 0, GUI.LANE_ENABLE_WIDTH, GUI.LANE_HEIGHT, true, true, false)
                };
                _selected.Click += (sender, e) =>
                {
                    OnToggle?.Invoke();
                };
                _canvas.Controls.Add(_selected);

                // All six panels share the same bounds, and indexes 0 to 5 follow LaneProperties
                // order. They start hidden until OnPropSwitch shows one.
                Panel[] ParamPanels = new Panel[6];
                for (int i = 0; i < 6; i++)
                {
                    ParamPanels[i] = new Panel()
                    {
                        AutoScroll = false,
                        Bounds = BaseGlobals.MultiAdjust(GUI.LANE_PROPERTY_XPOS, 0, GUI.LANE_PROPERTY_WIDTH, GUI.LANE_HEIGHT, true, true, false)
                    };
                    _canvas.Controls.Add(ParamPanels[i]);

                    ParamPanels[i].Hide();
                }
                
                // The multiplier is shown as a whole percent, truncated: 1.0 gives 100 and 0.755
                // gives 75. The callback converts back, so 75 becomes 0.75.
                _volume = new NumericParameter(ParamPanels[0], new NumericParameter.Config()
                {
                    Min = 5,
                    Max = 200,
                    Value = (decimal)(int)(_lane.TuningParams.VolumeMultiplier * 100),
                    Default = 100,
                    UnitLabel = "%",

                    OnUpdate = (v) =>
                    {
                        OnLaneUpdate?.Invoke(v);
                        _lane.TuningParams.VolumeMultiplier = (float)v / 100.0f;                        
                    }
                });

                // The threshold is shown as whole dB within -5..49, with 0 as the default.
                _detection = new NumericParameter(ParamPanels[1], new NumericParameter.Config()
                {
                    Min = -5,
                    Max = 49,
                    Value = (decimal)(int)_lane.TuningParams.ThresholdMultiplier,
                    Default = 0,
                    UnitLabel = "dB",

                    OnUpdate = (v) =>
                    {
                        OnLaneUpdate?.Invoke(v);
                        _lane.TuningParams.ThresholdMultiplier = (float)v;
                    }
                });

                // Same percent scheme as volume, limited to 25..200.
                _speed = new NumericParameter(ParamPanels[2], new NumericParameter.Config()
                {
                    Min = 25,
                    Max = 200,
                    Value = (decimal)(int)(_lane.TuningParams.SpeedMultiplier * 100),
                    Default = 100,
                    UnitLabel = "%",

                    OnUpdate = (v) =>
                    {
                        OnLaneUpdate?.Invoke(v);
                        _lane.TuningParams.SpeedMultiplier = (float)v / 100.0f;
                    }
                });

                // Metric or UK measurement gives ±6 m in 0.1 steps; otherwise the range is ±20 ft
                // in whole steps. The value is not cut to an integer here, so tenths survive.
                _length = new NumericParameter(ParamPanels[3], new NumericParameter.Config()
                {
                    Min = HDDriver.IsMetric || HDDriver.UseUKMeasurement ? -6 : -20,
                    Max = HDDriver.IsMetric || HDDriver.UseUKMeasurement ? 6 : 20,
                    Value = (decimal)_lane.TuningParams.DefaultLoopSizeFactor,
                    Default = 0,
                    UnitLabel = HDDriver.IsMetric || HDDriver.UseUKMeasurement ? "m" : "ft",
                    UsePartialIncrement = !(!HDDriver.IsMetric && !HDDriver.UseUKMeasurement),

                    OnUpdate = (v) =>
                    {
                        OnLaneUpdate?.Invoke(v);
                        _lane.TuningParams.DefaultLoopSizeFactor = (float)v;
                    }
                });

                // Percent of MinGapMultiplier, 5..200, converted back by dividing by 100.
                _extensionTime = new NumericParameter(ParamPanels[4], new NumericParameter.Config()
                {
                    Min = 5,
                    Max = 200,
                    Value = (decimal)(int)(_lane.TuningParams.MinGapMultiplier * 100),
                    Default = 100,
                    UnitLabel = "%",

                    OnUpdate = (v) =>
                    {
                        OnLaneUpdate?.Invoke(v);
                        _lane.TuningParams.MinGapMultiplier = (float)v / 100.0f;
                    }
                });

                // Built only when the popup allows direction protection and the lane is not
                // bidirectional; otherwise it stays null. Panel 5 then stays empty, choosing
                // Direction Protection shows nothing in this row, and Set and Default do nothing.
                _directionProtection = prop.DirectionProtectionEnabled && lane.Direction != LaneDirection.Bidirection
                    ? new BooleanParameter(ParamPanels[5], new BooleanParameter.Config()
                        {
                            Value = _lane.TuningParams.DirectionProtection,
                            Default = true,

                            OnUpdate = (v) =>
                            {
                                OnLaneUpdate?.Invoke(v);
                                _lane.TuningParams.DirectionProtection = v;
                            }
                        }
                    )
                    : null;

                /* Register */
                prop.OnSwitch += new PropSwitch.PropertyHandler(OnPropSwitch);
                // Applies the current selection right away so the row shows the right panel from
                // the start.
                OnPropSwitch(prop.SelectedProperty);
                /* End */
                
                _reset = new CALDAVIOBaseButton()
                {
                    MaxWidth = BaseGlobals.MultiAdjust(GUI.BTN_MAXWIDTH, true, true),
                    GrowDirection = CALDAVIOBaseButton.Grow.Right,
                    Font = GUI.NormalText,
                    Text = SSMHDStrings.STR("Default"),
                    BackColor = GUI.BTN_COLOR,
                    Bounds = BaseGlobals.MultiAdjust(GUI.LANE_DEFBTN_XPOS, 1, GUI.BTN_WIDTH, GUI.DEFAULT_BTN_HEIGHT, true, true, false)
                };
                // Resets only the parameter now shown, whereas Reset() below resets all of them.
                _reset.Click += (sender, e) =>
                {
                    _active?.Reset();
                };
                _canvas.Controls.Add(_reset);
            }

            /// <summary>
            /// val must be boxed as the active parameter's type: decimal for the numeric ones, bool
            /// for the switch. The shared PropSwitch keeps the master's and the rows' active types
            /// the same.
            /// </summary>
            public void Set(object val)
            {
                _active?.Set(val);
            }

            /// <summary>
            /// Hides the old panel before picking the new one; an unmatched property leaves nothing
            /// shown.
            /// </summary>
            private void OnPropSwitch(PropSwitch.LaneProperties p)
            {
                _active?.Hide();
                switch (p)
                {
                    case PropSwitch.LaneProperties.DirectionProtection:
                        _active = _directionProtection;
                        break;

                    case PropSwitch.LaneProperties.ExtensionTime:
                        _active = _extensionTime;
                        break;

                    case PropSwitch.LaneProperties.Length:
                        _active = _length;
                        break;

                    case PropSwitch.LaneProperties.Speed:
                        _active = _speed;
                        break;

                    case PropSwitch.LaneProperties.Detection:
                        _active = _detection;
                        break;

                    case PropSwitch.LaneProperties.Volume:
                        _active = _volume;
                        break;

                    default:
                        _active = null;
                        break;
                }
                _active?.Show();
            }

            /// <summary>
            /// Each Reset pushes its default into the lane through the callbacks: volume 1.0,
            /// threshold 0, speed 1.0, length 0, gap 1.0, and direction protection true when that
            /// switch exists.
            /// </summary>
            public void Reset()
            {
                _volume.Reset();
                _detection.Reset();
                _speed.Reset();
                _length.Reset();
                _extensionTime.Reset();
                _directionProtection?.Reset();
            }

            /// <summary>
            /// The unselected color (90,90,90) is the same as InnerPanel's background, so
            /// unselected rows blend into it.
            /// </summary>
            public void Highlight(bool state)
            {
                _canvas.BorderStyle = state ? BorderStyle.FixedSingle : BorderStyle.None;
                _canvas.BackColor = state ? Color.FromArgb(150, 150, 150) : Color.FromArgb(90, 90, 90);
            }
        }        

        /* Common Properties/Functions for all param GUIs */
        private interface IParameter
        {
            void Show();
            void Hide();
            void Reset();
            void Set(object val);
        }

        /// <summary>
        /// Keeps a TrackBar and a NumericUnit in step. A change from either control, or from Set or
        /// Reset, updates _config.Value and the other control and calls OnUpdate.
        /// </summary>
        private class NumericParameter : IParameter
        {
            public struct Config
            {
                public int Min { get; set; }
                public int Max { get; set; }
                public decimal Value { get; set; }
                public int Default { get; set; }
                public bool UsePartialIncrement { get; set; }
                public string UnitLabel { get; set; }

                public delegate void Update(decimal val);
                public Update OnUpdate { get; set; }
            }

            /// <summary>
            /// Config is a struct, so this field holds its own copy; later changes to _config.Value
            /// do not reach the caller's value.
            /// </summary>
            private Config _config;
            private Panel _canvas;

            private TrackBar _track;
            private NumericUnit _numeric;

            public NumericParameter(Panel canvas, Config config)
            {
                _canvas = canvas;
                _config = config;

                /* Bar Config */
                _track = new TrackBar()
                {
                    Bounds = BaseGlobals.MultiAdjust(0, GUI.TRACK_YPOS, GUI.TRACK_WIDTH, GUI.TRACK_HEIGHT, true, true, false),
                    TickStyle = TickStyle.None,
                    AutoSize = false,
                    Maximum = _config.Max,
                    Minimum = _config.Min,
                    Value = (int)_config.Value                    
                };
                // Handlers are attached only after the first values are set, so building the
                // control calls no OnUpdate and writes nothing back to the lane. The track bar
                // holds only the integer part, e.g. 2.7 becomes 2.
                _track.ValueChanged += UpdateSlider;
                _canvas.Controls.Add(_track);

                /* Box Config */
                _numeric = new NumericUnit()
                {
                    Bounds = BaseGlobals.MultiAdjust(GUI.NUMERIC_XPOS, GUI.NUMERIC_YPOS, GUI.NUMERIC_WIDTH, GUI.NUMERIC_HEIGHT, true, true, false),
                    Maximum = _config.Max,
                    Minimum = _config.Min,
                    Value = (decimal)_config.Value,
                    Font = BaseGlobals.MultiAdjust(new Font("Tahoma", 8, FontStyle.Regular), true, true),
                    TrailingSign = config.UnitLabel
                };

                /* Precision */            
                if (_config.UsePartialIncrement)
                {
                    _numeric.DecimalPlaces = 1;
                    _numeric.Increment = 0.1m;
                } else {
                    _numeric.DecimalPlaces = 0;
                    _numeric.Increment = 1.0m;
                }
                _numeric.Value = _config.Value;

                _numeric.ValueChanged += UpdateNumeric;
                _canvas.Controls.Add(_numeric);
            }

            /// <summary>
            /// Setting _numeric.Value here raises UpdateNumeric when the value differs, and that
            /// handler writes the same values again. The chain stops because ValueChanged fires
            /// only on an actual change.
            /// </summary>
            private void UpdateSlider(object sender, EventArgs e)
            {
                int val = ((TrackBar)sender).Value;
                
                _config.Value = (decimal)val;
                _numeric.Value = (decimal)val;
                _config.OnUpdate((decimal)val);
            }

            /// <summary>
            /// Outside metric or UK measurement the value is cut to an integer, e.g. 7.9 becomes 7.
            /// In every case the track bar gets the integer part, so a metric 2.5 leaves the track
            /// at 2 and the box at 2.5.
            /// </summary>
            private void UpdateNumeric(object sender, EventArgs e)
            {
                decimal val = ((NumericUpDown)sender).Value;
                val = HDDriver.IsMetric || HDDriver.UseUKMeasurement 
                    ? val 
                    : (int)val;

                _config.Value = val;
                _track.Value = (int)val;
                _numeric.Value = val;
                _config.OnUpdate(val);
            }

            public void Show() { _canvas.Show(); }
            public void Hide() { _canvas.Hide(); }
            /// <summary>
            /// Sets the default on both controls and calls OnUpdate so the lane receives it as
            /// well.
            /// </summary>
            public void Reset()
            {
                _config.Value = (decimal)_config.Default;
                _track.Value = _config.Default;
                _numeric.Value = (decimal)_config.Default;
                _config.OnUpdate((decimal)_config.Default);
            }

            /// <summary>
            /// val must be a boxed decimal; any other boxed type throws InvalidCastException when
            /// unboxed. Values from the master fit because every row builds the same ranges.
            /// </summary>
            public void Set(object val)
            {
                decimal dec = (decimal)val;
                _config.Value = dec;
                _track.Value = (int)dec;
                _numeric.Value = dec;
                _config.OnUpdate(dec);
            }

            /// <summary>
            /// A NumericUpDown that shows optional text before and after the number, such as "2.5m"
            /// or "100%", and strips that text again before parsing.
            /// </summary>
            private class NumericUnit : NumericUpDown
            {
                private string _leadingSign = "";
                private string _trailingSign = "";

                [System.ComponentModel.Description("Gets or sets a leading symbol that is concatenated with the text.")]
                [System.ComponentModel.Browsable(true)]
                [System.ComponentModel.DefaultValue("")]
                public string LeadingSign
                {
                    get
                    {
                        return _leadingSign;
                    }
                    set
                    {
                        _leadingSign = value;
                        UpdateEditText();
                    }
                }

                [System.ComponentModel.Description("Gets or sets a trailing symbol that is concatenated with the text.")]
                [System.ComponentModel.Browsable(true)]
                [System.ComponentModel.DefaultValue("")]
                public string TrailingSign
                {
                    get
                    {
                        return _trailingSign;
                    }
                    set
                    {
                        _trailingSign = value;
                        UpdateEditText();
                    }
                }

                public NumericUnit()
                {
                }

                /// <summary>
                /// Parses any pending user text first so Value is current. ChangingText is set
                /// before Text is assigned so the base class does not treat the new text as a user
                /// edit.
                /// </summary>
                protected override void UpdateEditText()
                {
                    if (this.UserEdit)
                    {
                        ParseEditText();
                    }
                    this.ChangingText = true;
                    Text = _leadingSign + GetNumberText(this.Value) + _trailingSign;
                }

                /// <summary>
                /// Builds the format from DecimalPlaces: "F1" turns 2.5 into "2.5", "N" adds
                /// thousands separators, and hex mode formats only the integer part.
                /// </summary>
                private string GetNumberText(decimal num)
                {
                    string text;
                    if (Hexadecimal)
                    {
                        text = ((long)num).ToString("X", System.Globalization.CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        text = num.ToString((ThousandsSeparator ? "N" : "F") + DecimalPlaces.ToString(System.Globalization.CultureInfo.CurrentCulture), System.Globalization.CultureInfo.CurrentCulture);
                    }
                    return text;
                }

                /// <summary>
                /// Parses the typed text, then redisplays it with its signs.
                /// </summary>
                protected override void ValidateEditText()
                {
                    ParseEditText();
                    UpdateEditText();
                }

                /// <summary>
                /// Removes the leading and trailing signs, then skips empty text or a lone "-"
                /// typed on its way to a negative number. The rest is parsed with the current
                /// culture and clamped. A parse error is caught and leaves Value unchanged, and
                /// UserEdit is cleared in every case.
                /// </summary>
                protected void ParseEditText()
                {
                    try
                    {
                        string value = this.Text;
                        if (!string.IsNullOrEmpty(_leadingSign) && value.StartsWith(_leadingSign))
                        {
                            value = value.Substring(_leadingSign.Length);
                        }
                        if (!string.IsNullOrEmpty(_trailingSign) && value.EndsWith(_trailingSign))
                        {
                            value = value.Substring(0, value.Length - _trailingSign.Length);
                        }
                        if (!string.IsNullOrEmpty(value))
                        {
                            if (value.Length != 1 || value != "-")
                            {
                                if (Hexadecimal)
                                {
                                    this.Value = Constrain(Convert.ToDecimal(Convert.ToInt32(value, 16)));
                                }
                                else
                                {
                                    this.Value = Constrain(decimal.Parse(value, System.Globalization.CultureInfo.CurrentCulture));
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                    finally
                    {
                        this.UserEdit = false;
                    }
                }

                /// <summary>
                /// Clamps into Minimum..Maximum, e.g. 250 with 5..200 gives 200, and -9 with -6..6
                /// gives -6.
                /// </summary>
                private decimal Constrain(decimal value)
                {
                    if (value < Minimum)
                    {
                        return Minimum;
                    }
                    if (value > Maximum)
                    {
                        return Maximum;
                    }
                    return value;
                }
            }
        }

        /// <summary>
        /// An on/off switch placed in the right half of the property panel: x = 110 / 2 = 55, width
        /// 55.
        /// </summary>
        private class BooleanParameter : IParameter
        {
            public struct Config
            {
                public bool Value { get; set; }
                public bool Default { get; set; }

                public delegate void Update(bool val);
                public Update OnUpdate { get; set; }
            }

            private Config _config;
            private Panel _canvas;

            private BooleanSwitch _enabled;

            public BooleanParameter(Panel canvas, Config config)
            {
                _canvas = canvas;
                _config = config;

                _enabled = new BooleanSwitch()
                {
                    Bounds = BaseGlobals.MultiAdjust(GUI.LANE_PROPERTY_WIDTH / 2, 0, GUI.LANE_PROPERTY_WIDTH / 2, GUI.LANE_HEIGHT, true, true, false),
                    ForeColor = Color.White,
                    Font = GUI.NormalText,
                    SwitchState = _config.Value
                };
                _enabled.OnUpdate += UpdateCheck;
                _canvas.Controls.Add(_enabled);
            }

            /// <summary>
            /// Only reached from a user click on the switch.
            /// </summary>
            private void UpdateCheck(bool val)
            {
                _config.Value = val;
                _config.OnUpdate(val);
            }

            public void Show() { _canvas.Show(); }
            public void Hide() { _canvas.Hide(); }
            /// <summary>
            /// Reset and Set call OnUpdate themselves, because setting SwitchState in code does not
            /// raise BooleanSwitch.OnUpdate.
            /// </summary>
            public void Reset()
            {
                _config.Value = _config.Default;
                _enabled.SwitchState = _config.Default;
                _config.OnUpdate(_config.Default);
            }

            /// <summary>
            /// val must be a boxed bool.
            /// </summary>
            public void Set(object val)
            {
                _config.Value = (bool)val;
                _enabled.SwitchState = _config.Value;
                _config.OnUpdate(_config.Value);
            }

            /// <summary>
            /// A checkbox whose text reads the localized On or Off to match its state.
            /// </summary>
            private class BooleanSwitch : CheckBox
            {
                public event UpdateHandler OnUpdate;
                public delegate void UpdateHandler(bool val);

                /// <summary>
                /// Indeterminate reads as false; writing always gives Checked or Unchecked and
                /// refreshes the label.
                /// </summary>
                public bool SwitchState
                {
                    get
                    {
                        return CheckState == CheckState.Checked;
                    }
                    set
                    {
                        CheckState = value ? CheckState.Checked : CheckState.Unchecked;
                        SetLabel();
                    }
                }

                public BooleanSwitch() : base()
                {
                    AutoCheck = true;
                    TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
                    CheckAlign = System.Drawing.ContentAlignment.MiddleLeft;
                    // With AutoCheck on, CheckBox flips its state before raising Click, so the
                    // label and SwitchState already show the new state here.
                    Click += (sender, e) =>
                    {
                        SetLabel();                        
                        OnUpdate?.Invoke(SwitchState);
                    };
                }

                private void SetLabel()
                {
                    Text = SwitchState ? SSMHDStrings.STR("On") : SSMHDStrings.STR("Off");
                }
            }
        }
    }
}
