/*
 * Runs the lane jobs, LaneConfigForm and LaneVerificationForm, against a virtual sensor opened
 * fresh for each test. The constructor writes the .sim file, opens it through HDDriver, reads the
 * general configuration, initialises the licence, and builds an unshown BaseForm as the forms'
 * parent. Private fields and methods are reached through Field and Call. WaitFor pumps messages
 * while the simulator produces events, and WinForms timers answer the modal dialogs that save and
 * OK open. Dispose closes the driver, disposes the parent and deletes the file.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using HDProtocol;
using LorvoRa;
using SSMHDJobs;
using WxCommunication;
using Xunit;

namespace SSMHD.Tests
{
    /// <summary>
    /// The Lanes jobs through their own forms against the virtual sensor: a new .sim file
    /// with heavy diagnostic traffic at 50 mph in its four default active lanes
    /// (20-32 R, 32-44 R, 48-60 L, 60-72 L ft) and nothing licensed.
    /// </summary>
    [Collection("VirtualSensor")]
    public class JobsLanesTests : IDisposable
    {
        /// <summary>
        /// Unique per test instance, so no test reads lanes another one saved.
        /// </summary>
        private readonly string _file = Path.Combine(Path.GetTempPath(), "jobs2-" + Guid.NewGuid().ToString("N") + ".sim");
        /// <summary>
        /// Passed by ref into every form constructor as its parent.
        /// </summary>
        private Form _home;

        public JobsLanesTests()
        {
            // The seventh and eighth lines give flow 2 and speed 50, which the vehicles below are
            // checked against.
            File.WriteAllLines(_file, new[] { "HD Virtual Sensor", "20150309", "", "1", "1", "Diagnostic", "2", "50", "false" });
            HDDriver.IsLegacy = true;
            WxCommPort.WxCommSettingsStruct settings = new WxCommPort.WxCommSettingsStruct(CommType.virt);
            settings._portName = _file;
            // Asserted here, so a test body always starts with the sensor open.
            Assert.True(HDDriver.Open(settings));
            Assert.True(new GeneralConfigurationMsg(HDMsg.AccessType.read).Communicate());
            // as after every connect
            SSMHDCommunication.License.Instance.Init();
            Form none = null;
            // The parent is never shown; the lane forms are built without it being visible.
            _home = new BaseForm(ref none, Point.Empty, false, false, false);
        }

        public void Dispose()
        {
            HDDriver.Close();
            _home.Dispose();
            File.Delete(_file);
        }

        private static T Field<T>(object o, string name)
        {
            // Looks for public and non-public instance fields on the object's runtime type. A
            // wrong name leaves GetField null and the call throws.
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(o);
        }

        private static object Call(object o, string name, params object[] args)
        {
            // GetMethod by name alone throws when the type has several overloads of that name, so
            // only single-overload methods can be called this way.
            return o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(o, args);
        }

        /// <summary>Pumps messages until done() or the timeout.</summary>
        private static bool WaitFor(Func<bool> done, int ms)
        {
            DateTime end = DateTime.Now.AddMilliseconds(ms);
            // Pumps messages every 20 ms, so WinForms timers and form updates keep running during
            // the wait.
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            // Checks once more after the deadline, so a condition met on the last pass still
            // counts.
            return done();
        }

        /// <summary>Closes every message box shown while action runs and returns their texts.</summary>
        private static List<string> AnswerDialogs(Action action)
        {
            List<string> seen = new List<string>();
            // Ticks inside whatever modal loop the action starts. Each message dialog it finds is
            // closed and its lines are kept.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // Copied first because closing a dialog changes OpenForms during the loop.
                foreach (Form f in new List<Form>(System.Linq.Enumerable.Cast<Form>(Application.OpenForms)))
                {
                    MessageDlg dlg = f as MessageDlg;
                    if (dlg != null)
                    {
                        seen.Add(string.Join(" ", dlg.Message));
                        dlg.Close();
                    }
                }
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                // Stopped in finally, so a throwing action does not leave the timer closing
                // dialogs in later tests.
                timer.Stop();
                timer.Dispose();
            }
            return seen;
        }

        private static string Describe(LaneList list)
        {
            List<string> lanes = new List<string>();
            for (int i = 0; i < list.Count; i++)
            {
                HDLane lane = list.GetLane(i);
                // Each lane becomes near-far bins, state, direction as a number and description
                // with its NUL padding trimmed; lanes are joined with "; " so whole layouts
                // compare as strings.
                lanes.Add(lane.NearBin + "-" + lane.FarBin + " " + lane.State + " " + (int)lane.Direction + " " + lane.Description.Trim('\0'));
            }
            return string.Join("; ", lanes);
        }

        private LaneConfigForm OpenLaneSetup()
        {
            LaneConfigForm form = new LaneConfigForm(ref _home, Point.Empty, false, false, false);
            // The form reports through LoadFailure whether it could read the sensor's lanes.
            Assert.False(form.LoadFailure);
            return form;
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void LaneSetupReadsTheSensorsSavedLanes(bool legacy)
        {
            // Both message sets must show the same four default lanes.
            HDDriver.IsLegacy = legacy;
            LaneConfigForm form = OpenLaneSetup();
            try
            {
                LaneList lanes = Field<RoadwayCtrl>(form, "_roadwayCtrl").WorkingLaneList;
                Assert.Equal(4, lanes.Count);
                int[] near = { 20, 32, 48, 60 };
                LaneDirection[] dir = { LaneDirection.right, LaneDirection.right, LaneDirection.left, LaneDirection.left };
                for (int i = 0; i < 4; i++)
                {
                    Assert.Equal(near[i], lanes.GetLane(i).NearBin);
                    // Each default lane is 12 bins wide, so the far bins are 32, 44, 60 and 72.
                    Assert.Equal(near[i] + 12, lanes.GetLane(i).FarBin);
                    Assert.Equal(LaneState.active, lanes.GetLane(i).State);
                    Assert.Equal(dir[i], lanes.GetLane(i).Direction);
                }
            }
            finally
            {
                form.Dispose();
            }
        }

        [Fact]
        public void LaneSetupDecodesTheSensorsEventsIntoVehiclesInItsLanes()
        {
            LaneConfigForm form = OpenLaneSetup();
            try
            {
                List<VehEvent> recent = Field<List<VehEvent>>(form, "_recentVehEvents");
                // Waits up to 8 s for at least two decoded vehicles in the form's private list.
                Assert.True(WaitFor(() => recent.Count >= 2, 8000));
                // events_a records decode to the simulated vehicles: 50 mph, 18 ft, in a lane
                foreach (VehEvent veh in recent.ToArray())
                {
                    Assert.InRange(veh.Range, 20, 72);
                    Assert.Equal(50, veh.Speed);
                    Assert.Equal(18, veh.Length);
                    Assert.InRange(veh.Lane, 0, 3);
                }

                // past 500 vehicles in a session the newest is kept and the oldest dropped
                while (recent.Count < 500)
                    recent.Insert(0, recent[0]);
                VehEvent last = recent[recent.Count - 1];
                // Waits for a vehicle newer than the last one, which can only arrive as a new
                // entry.
                Assert.True(WaitFor(() => recent.Exists(v => v.SensorTimestamp.CompareTimestamp(last.SensorTimestamp) > 0), 8000));
                // The count stays at 500 after the new vehicle is added.
                Assert.Equal(500, recent.Count);
            }
            finally
            {
                form.Dispose();
            }
        }

        [Fact]
        public void CfgLayoutSavedAndLoadedBackGivesTheSameLanes()
        {
            LaneConfigForm form = OpenLaneSetup();
            string cfg = Path.Combine(Path.GetTempPath(), "jobs2-" + Guid.NewGuid().ToString("N") + ".cfg");
            try
            {
                RoadwayCtrl roadway = Field<RoadwayCtrl>(form, "_roadwayCtrl");
                string before = Describe(roadway.WorkingLaneList);
                // A non-default loop size factor on lane 0 shows whether a decimal value survives
                // the round trip.
                roadway.WorkingLaneList.GetLaneReference(0).DefaultLoopSizeFactor = 1.5f;
                StreamWriter sw = new StreamWriter(cfg, false);
                // saved where a comma is the decimal separator
                System.Globalization.CultureInfo culture = Thread.CurrentThread.CurrentCulture;
                Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                try
                {
                    roadway.SaveToFile(ref sw);
                }
                finally
                {
                    // Restored in finally, so the thread's culture does not leak into later tests.
                    Thread.CurrentThread.CurrentCulture = culture;
                }
                sw.Close();
                // Erasing empties the working list, so the load below must rebuild everything.
                roadway.EraseRoadwayCtrl();
                Assert.Equal(0, roadway.WorkingLaneList.Count);

                StreamReader sr = new StreamReader(cfg);
                Assert.True(roadway.LoadFromFile(ref sr));
                sr.Close();
                Assert.Equal(before, Describe(roadway.WorkingLaneList));
                // 1.5 reads back exactly even though it was written as "1,5".
                Assert.Equal(1.5f, roadway.WorkingLaneList.GetLane(0).DefaultLoopSizeFactor);

                // a file that is not a layout is refused
                File.WriteAllText(cfg, "Name = LANE_01\nNear = x\n");
                sr = new StreamReader(cfg);
                Assert.False(roadway.LoadFromFile(ref sr));
                sr.Close();
            }
            finally
            {
                form.Dispose();
                File.Delete(cfg);
            }
        }

        [Fact]
        public void LaneChangeIsRefusedPastTheLicensedLaneCount()
        {
            LaneConfigForm form = OpenLaneSetup();
            try
            {
                RoadwayCtrl roadway = Field<RoadwayCtrl>(form, "_roadwayCtrl");
                // click the first lane and make it inactive in the roadway popup
                Call(form, "RoadwayCtrlMouseUp", roadway, 26, null, roadway.RoadwayLaneList.GetLaneAtBin(26));
                RoadwayClickPopup popup = Field<RoadwayClickPopup>(form, "_roadwayPopup");
                Assert.Equal(LaneState.active, popup.CurrentLane.State);
                // Popup rows start 33 down and are 15 apart. The extra 6 lands inside a row, so
                // 33+15+6=54 picks the row that makes the lane inactive. MultiAdjust scales it to
                // the display.
                int y = BaseGlobals.MultiAdjust(33 + 15 + 6, true, true), x = BaseGlobals.MultiAdjust(60, true, true);
                Call(popup, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
                Call(popup, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
                Assert.Equal(LaneState.inactive, popup.CurrentLane.State);
                // A mouse-down on the form with no event closes the popup, and only then is the
                // change in the working list.
                Call(form, "OnMouseDown", new object[] { null });
                Assert.Equal(LaneState.inactive, roadway.WorkingLaneList.GetLane(0).State);

                // three active lanes remain while nothing is licensed: OK shows the limit instead of saving
                Assert.True(form.ActiveLanesExceedMaxAllowed());
                List<string> seen = AnswerDialogs(() => form.OkCancelButtonClick(Field<object>(form, "_okButton"), EventArgs.Empty));
                Assert.Single(seen);
                // The message quotes the licensed lane count, whatever it is.
                Assert.Contains(SSMHDCommunication.License.Instance.MaxLanesAllowed + " active lanes", seen[0]);
                // The form stays open after the refusal.
                Assert.False(form.CloseTheThing);

                SavedCfgMsg saved = new SavedCfgMsg(HDMsg.AccessType.read);
                Assert.True(saved.Communicate());
                // The sensor still holds lane 0 as active, so nothing was written.
                Assert.Equal(LaneState.active, saved.LanesArr[0]._state);
            }
            finally
            {
                form.CloseTheThing = true;
                form.Dispose();
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void LaneSaveThroughThePromptReturnsAndReachesTheSensor(bool legacy)
        {
            // lanes read and saved through the older or the current messages (0x0C and others, or 38)
            HDDriver.IsLegacy = legacy;
            LaneConfigForm form = OpenLaneSetup();
            // Yes in the save prompt; its saving style used to repaint itself without end (a crash under Mono)
            System.Windows.Forms.Timer yes = new System.Windows.Forms.Timer { Interval = 100 };
            yes.Tick += (s, e) =>
            {
                foreach (Form f in new List<Form>(System.Linq.Enumerable.Cast<Form>(Application.OpenForms)))
                {
                    PopupForm popup = f as PopupForm;
                    if (popup != null && popup.Popup is OkCancelDlg)
                    {
                        // The Yes button is pressed through its protected OnClick; the timer runs
                        // only while the save prompt can appear.
                        Call(Field<Button>(popup.Popup, "_yesBtn"), "OnClick", EventArgs.Empty);
                    }
                }
            };
            try
            {
                // the lanes in the unlicensed beam made excluded areas, which the licence allows
                RoadwayCtrl roadway = Field<RoadwayCtrl>(form, "_roadwayCtrl");
                // 33+2×15+6=69 picks the next row down from the one above, which makes the clicked
                // lane excluded.
                int y = BaseGlobals.MultiAdjust(33 + 2 * 15 + 6, true, true), x = BaseGlobals.MultiAdjust(60, true, true);
                // Bins 26 and 38 are in the first two lanes, 20-32 and 32-44.
                foreach (int bin in new[] { 26, 38 })
                {
                    Call(form, "RoadwayCtrlMouseUp", roadway, bin, null, roadway.RoadwayLaneList.GetLaneAtBin(bin));
                    RoadwayClickPopup popup = Field<RoadwayClickPopup>(form, "_roadwayPopup");
                    Call(popup, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
                    Call(popup, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, x, y, 0));
                    // Closes each popup before the next lane is clicked, so each change is
                    // committed.
                    Call(form, "OnMouseDown", new object[] { null });
                }
                // Started only now, so the Yes answer is meant for the save prompt that OK opens.
                yes.Start();
                form.OkCancelButtonClick(Field<object>(form, "_okButton"), EventArgs.Empty);
                // The condition is never true, so this just pumps messages for the full 1.5 s
                // while the save finishes.
                WaitFor(() => false, 1500);
                // After Yes the save completes and the form marks itself to close.
                Assert.True(form.CloseTheThing);

                // read back through the older message
                HDDriver.IsLegacy = true;
                SavedCfgMsg saved = new SavedCfgMsg(HDMsg.AccessType.read);
                Assert.True(saved.Communicate());
                // the two lanes made one excluded area; the active lanes past the licence are not saved
                Assert.Equal(1, saved.NumLanes);
                Assert.Equal(LaneState.excluded, saved.LanesArr[0]._state);
                // The merged area runs from lane 1's near edge, 20, to lane 2's far edge, 44.
                Assert.Equal(20.0, saved.LanesArr[0]._nearRange);
                Assert.Equal(44.0, saved.LanesArr[0]._farRange);
            }
            finally
            {
                yes.Stop();
                yes.Dispose();
                form.Dispose();
            }
        }

        [Fact]
        public void VerificationClickOnALaneOpensLaneAdjustmentAndOutsideTheLanesNothing()
        {
            LaneVerificationForm form = new LaneVerificationForm(ref _home, Point.Empty, false, false, false);
            // the lane each Lane Adjustment opened for (its checked row), then closed
            List<string> opened = new List<string>();
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in new List<Form>(System.Linq.Enumerable.Cast<Form>(Application.OpenForms)))
                {
                    if (f is LaneTuningPopup)
                    {
                        List<Control> all = new List<Control> { f };
                        // Walks every nested control breadth-first; the list grows while the loop
                        // runs, so the count is read on each pass.
                        for (int i = 0; i < all.Count; i++)
                            all.AddRange(System.Linq.Enumerable.Cast<Control>(all[i].Controls));
                        // Only controls of exactly CheckBox type are counted; their texts are
                        // trimmed of NUL padding.
                        opened.Add(f.Text + ": " + string.Join(",", System.Linq.Enumerable.Select(System.Linq.Enumerable.Where(all,
                            c => c.GetType() == typeof(CheckBox) && ((CheckBox)c).CheckState == CheckState.Checked), c => c.Text.Trim((char)0))));
                        f.Close();
                    }
                }
            };
            timer.Start();
            try
            {
                Assert.False(form.LoadFailure);
                RoadwayCtrl roadway = Field<RoadwayCtrl>(form, "_roadwayCtrl");
                // bin 150 lies outside every lane, bin 38 in Lane 2 (32-44 ft)
                foreach (int bin in new[] { 150, 38 })
                {
                    // The test places bin b at y = 250 − b before scaling. For example, bin 38 is
                    // y 212, and bin 150 is y 100.
                    int y = BaseGlobals.MultiAdjust(250 - bin, true, true);
                    Call(roadway, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, BaseGlobals.MultiAdjust(60, true, true), y, 0));
                }
                // The click outside the lanes opened nothing, and the one popup checks Lane 2
                // only.
                Assert.Equal(new[] { "Lane Adjustment: Lane 2" }, opened);
            }
            finally
            {
                timer.Stop();
                timer.Dispose();
                form.Dispose();
            }
        }

        [Fact]
        public void VerificationDataThreadTurnsSimulatedEventsIntoVehicles()
        {
            string log = Path.Combine(Path.GetTempPath(), "jobs2-" + Guid.NewGuid().ToString("N") + ".csv");
            LaneVerificationForm form = new LaneVerificationForm(ref _home, Point.Empty, false, false, false);
            try
            {
                Assert.False(form.LoadFailure);
                // The private StartLogging writes the vehicles to this CSV and returns true when
                // it began.
                Assert.True((bool)Call(form, "StartLogging", log));
                VehEventlist list = Field<RoadwayCtrl>(form, "_roadwayCtrl")._eventlist;
                // Waits up to 8 s for the data thread to add a vehicle to the roadway's event
                // list.
                Assert.True(WaitFor(() => list.Count > 0, 8000));
                VehEvent veh = list.GetEvent(0);
                Assert.InRange(veh.Range, 20, 72);
                Assert.Equal(50, veh.Speed);
                Assert.Equal(18, veh.Length);
            }
            finally
            {
                form.Dispose();
            }
            // the logged vehicles, after the header line
            string[] lines = File.ReadAllLines(log);
            File.Delete(log);
            Assert.True(lines.Length >= 2);
            // The second line is the first logged vehicle. Its speed 50 and length 18 appear as
            // adjacent fields.
            Assert.Contains(",50,18,", lines[1]);
        }
    }
}
