/*
 * Drives the Settings, Backup-Restore, License and Power windows and the restart dialog against a
 * virtual sensor kept in a temporary .sim file. xUnit builds a new instance for each test, so each
 * test writes its own sensor file, connects through the static HDDriver and gets a hidden BaseForm
 * that every job receives by ref as its parent. Dispose closes the driver, disposes that form and
 * deletes every path recorded by NewFile. The forms' private fields and handlers are reached by
 * reflection through Field and Call. AnswerDialogs presses any message boxes a handler shows.
 * Tests that reconnect close HDDriver before calling Open again.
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
    /// Settings and the Tools jobs through their own forms against the virtual sensor:
    /// a new .sim file, nothing licensed.
    /// </summary>
    [Collection("VirtualSensor")]
    public class JobsSettingsTests : IDisposable
    {
        /// <summary>
        /// Every path handed out by NewFile, including .sim files first created by the virtual
        /// connection, so Dispose removes them all.
        /// </summary>
        private readonly List<string> _files = new List<string>();
        private readonly string _sim;
        /// <summary>
        /// Not readonly because it is passed by ref to each job constructor, which a readonly field
        /// allows only inside the constructor.
        /// </summary>
        private Form _home;

        public JobsSettingsTests()
        {
            _sim = NewFile(".sim");
            // Written before Open, so the connection starts from these lines instead of creating a
            // new file.
            File.WriteAllLines(_sim, new[] { "HD Virtual Sensor", "20150309", "", "1", "1", "Diagnostic", "0", "50", "false", "serial=VS00000000000001" });
            Open(_sim);
            Form none = null;
            _home = new BaseForm(ref none, Point.Empty, false, false, false);
        }

        /// <summary>
        /// Runs after every test, because xUnit disposes each instance once its test ends.
        /// </summary>
        public void Dispose()
        {
            HDDriver.Close();
            _home.Dispose();
            foreach (string f in _files)
                File.Delete(f);
        }

        private string NewFile(string extension)
        {
            // The "N" format gives 32 hex digits without dashes, so each call yields a distinct
            // name such as jobs1-<32 hex>.sim in the temp folder.
            string file = Path.Combine(Path.GetTempPath(), "jobs1-" + Guid.NewGuid().ToString("N") + extension);
            _files.Add(file);
            return file;
        }

        /// <summary>Connects to a virtual sensor as CommJob does (a missing file is created).</summary>
        private static void Open(string sim)
        {
            // Starts in the older message layout; a test that wants the current layout sets
            // IsLegacy again after Open returns.
            HDDriver.IsLegacy = true;
            WxCommPort.WxCommSettingsStruct settings = new WxCommPort.WxCommSettingsStruct(CommType.virt);
            settings._portName = sim;
            Assert.True(HDDriver.Open(settings));
            // The first read has to succeed as a check that the link answers, and the License
            // singleton is initialised only after that.
            Assert.True(new GeneralConfigurationMsg(HDMsg.AccessType.read).Communicate());
            SSMHDCommunication.License.Instance.Init();
        }

        private static T Field<T>(object o, string name)
        {
            // Instance lookup on the runtime type does not find private fields declared by a base
            // class, and a misspelt name fails with a NullReferenceException on GetValue.
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(o);
        }

        private static object Call(object o, string name, params object[] args)
        {
            // An overloaded name makes GetMethod throw AmbiguousMatchException, and exceptions
            // thrown by the handler arrive wrapped in TargetInvocationException.
            return o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(o, args);
        }

        /// <summary>Answers every message box shown while action runs and returns their texts.</summary>
        private static List<string> AnswerDialogs(Action action, DialogResult answer = DialogResult.OK)
        {
            List<string> seen = new List<string>();
            // A Windows Forms timer ticks on the UI thread through the message loop, so it still
            // fires while action blocks inside a modal ShowDialog.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // Copied first because setting DialogResult closes the dialog, and closing it
                // would change OpenForms during the loop.
                List<Form> open = new List<Form>();
                foreach (Form f in Application.OpenForms)
                    open.Add(f);
                foreach (Form f in open)
                {
                    MessageDlg dlg = f as MessageDlg;
                    if (dlg != null && dlg.Visible)
                    {
                        // Message is joined with single spaces, so a box with two lines is
                        // recorded as one string.
                        seen.Add(string.Join(" ", dlg.Message));
                        // Setting DialogResult ends the modal loop with this answer, for example
                        // Yes to the factory-defaults question.
                        dlg.DialogResult = answer;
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
                // Stopped in finally so that a throwing action leaves no timer answering dialogs
                // in later tests.
                timer.Stop();
                timer.Dispose();
            }
            // An empty list means no box appeared, and callers assert exactly that when an action
            // should succeed silently.
            return seen;
        }

        /// <summary>Opens Settings as the Settings tile does and returns its window.</summary>
        private SettingsForm OpenSettings(SettingsJob job)
        {
            // StartJob returns 1 when the window opened, and only then is the job's private form
            // field set.
            Assert.Equal(1, job.StartJob(Point.Empty));
            return Field<SettingsForm>(job, "_settingsForm");
        }

        private string SaveDescriptionAndUnits(string description, int units)
        {
            SettingsJob job = new SettingsJob(ref _home);
            SettingsForm form = OpenSettings(job);
            Field<Control>(form, "_descriptionBox").Text = description;
            Field<ComboBox>(form, "_unitsCombo").SelectedIndex = units;
            // Calls the OK handler directly with the OK button as sender and expects no message
            // box.
            Assert.Empty(AnswerDialogs(() => Call(form, "OKCancelClick", Field<object>(form, "_okBtn"), EventArgs.Empty)));
            // OK closes the window and the job lets it go
            Assert.False(job.IsActive);

            // The same job opens again, so the units and text checked below come from the reopened
            // window, not the one that was typed into.
            form = OpenSettings(job);
            try
            {
                Assert.Equal(units, Field<ComboBox>(form, "_unitsCombo").SelectedIndex);
                return Field<Control>(form, "_descriptionBox").Text;
            }
            finally
            {
                // Quitting in finally closes the window even when an assertion above fails.
                job.QuitJob();
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void SettingsWritesDescriptionAndUnitsAndShowsThemWhenOpenedAgain(bool legacy)
        {
            // the older or the current message layouts (0 or 0x2A)
            HDDriver.IsLegacy = legacy;
            Assert.Equal("North ramp", SaveDescriptionAndUnits("North ramp", 1));
            // written with SaveToFlash: a new connection to the same sensor file still has them,
            // read through the older layout
            HDDriver.Close();
            // Open sets IsLegacy to true, so this read uses the older layout whichever case the
            // theory ran.
            Open(_sim);
            GeneralConfigurationMsg read = new GeneralConfigurationMsg(HDMsg.AccessType.read);
            Assert.True(read.Communicate());
            Assert.Equal(1, read.Units);
            // TrimEnd drops any trailing NUL padding from the fixed-length description.
            Assert.Equal("North ramp", read.Description.TrimEnd('\0'));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void UnitsChangedInSettingsKeepTheSensorsLanesWhereTheyAreOnTheRoad(bool legacy)
        {
            HDDriver.IsLegacy = legacy;
            // a new sensor's first lane is 20-32 ft: in metres after Metric, in feet again after Standard
            foreach (double feetPerUnit in new[] { 3.2808399, 1.0 })
            {
                // The factor 1.0 selects units index 0 and the metre factor selects index 1, so
                // the loop saves Metric first and then goes back.
                SaveDescriptionAndUnits("North ramp", feetPerUnit == 1.0 ? 0 : 1);
                // The saved configuration is read in the older layout, and the theory's flag is
                // restored before the next save.
                HDDriver.IsLegacy = true;
                SavedCfgMsg saved = new SavedCfgMsg(HDMsg.AccessType.read);
                Assert.True(saved.Communicate());
                HDDriver.IsLegacy = legacy;
                Assert.Equal(4, saved.NumLanes);
                // On the first pass 20 / 3.2808399 ≈ 6.1 and 32 / 3.2808399 ≈ 9.75; on the second
                // pass they are 20 and 32. Precision 1 compares to one decimal place.
                Assert.Equal(20 / feetPerUnit, saved.LanesArr[0]._nearRange, 1);
                Assert.Equal(32 / feetPerUnit, saved.LanesArr[0]._farRange, 1);
            }
        }

        [Fact]
        public void SettingsKeepsOnlyTheCharactersTheDescriptionFieldTakes()
        {
            // 41 characters, so SaveDescriptionAndUnits returns only the first 32,
            // 0123456789ABCDEFGHIJKLMNOPQRSTUV.
            string longText = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ-0123";
            Assert.Equal(longText.Substring(0, 32), SaveDescriptionAndUnits(longText, 2));
        }

        /// <summary>Writes settings a new sensor does not have: description, units, data interval.</summary>
        private static void ChangeSettings()
        {
            GeneralConfigurationMsg read = new GeneralConfigurationMsg(HDMsg.AccessType.read);
            Assert.True(read.Communicate());
            GeneralConfigurationMsg write = new GeneralConfigurationMsg(HDMsg.AccessType.write);
            // The write request starts as a copy of the read reply, so every field not set below
            // keeps the sensor's current value. Clone leaves the reply itself unchanged.
            write.RequestPacket.Payload.Data = (byte[])read.ResponsePacket.Payload.Data.Clone();
            write.Description = "Exit 4 ramp";
            write.Units = 1;
            Assert.True(write.Communicate());
            DataConfigurationMsg data = new DataConfigurationMsg(HDMsg.AccessType.read);
            Assert.True(data.Communicate());
            DataConfigurationMsg dataWrite = new DataConfigurationMsg(HDMsg.AccessType.write);
            dataWrite.RequestPacket.Payload.Data = (byte[])data.ResponsePacket.Payload.Data.Clone();
            // 30 differs from the 60 that FactoryDefaultsResetTheSettings expects after a reset.
            dataWrite.DataInterval = 30;
            Assert.True(dataWrite.Communicate());
        }

        /// <summary>Runs one of the Backup-Restore buttons and returns the messages it showed.</summary>
        private List<string> BackupRestore(string button, string file, DialogResult answer = DialogResult.OK)
        {
            // Each call uses a new job, and both file boxes get the same path, so the chosen
            // button reads or writes that file.
            BackupRestoreJob job = new BackupRestoreJob(ref _home);
            Assert.Equal(1, job.StartJob(Point.Empty));
            BackupRestoreForm form = Field<BackupRestoreForm>(job, "_backupRestoreForm");
            try
            {
                Field<TextBox>(form, "_backupFileTextBox").Text = file;
                Field<TextBox>(form, "_restoreFileTextBox").Text = file;
                return AnswerDialogs(() => Call(form, button, null, EventArgs.Empty), answer);
            }
            finally
            {
                job.QuitJob();
            }
        }

        [Fact]
        public void BackupRestoredIntoANewVirtualSensorGivesTheSameSettings()
        {
            // Changes description, units and data interval, so a restore that had no effect would
            // show up.
            ChangeSettings();
            string backup = NewFile(".ssc"), again = NewFile(".ssc");
            // made where a comma is the decimal separator; restore reads a point
            System.Globalization.CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // The previous culture is put back in finally, so a failing backup does not leave
            // de-DE on the test thread.
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                Assert.Equal(new[] { "Back-up successful!" }, BackupRestore("BackupBtnClick", backup));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }

            HDDriver.Close();
            string other = NewFile(".sim");
            // Differs from the first sensor file only in its serial line, so the restore goes into
            // a second sensor.
            File.WriteAllLines(other, new[] { "HD Virtual Sensor", "20150309", "", "1", "1", "Diagnostic", "0", "50", "false", "serial=VS00000000000002" });
            Open(other);
            // Compared exactly as shown, spelling included.
            Assert.Equal(new[] { "Restore successfull!" }, BackupRestore("RestoreBtnClick", backup));
            Assert.Equal(new[] { "Back-up successful!" }, BackupRestore("BackupBtnClick", again));

            // the same settings but for the sensor's own serial number and what the licence
            // limits: it grants no lanes and no class bins, so those are not restored
            Dictionary<string, string> before = Read(backup), after = Read(again);
            Assert.Equal("Exit 4 ramp", after["Description"]);
            Assert.Equal("Metric", after["Units"]);
            Assert.Equal("30", after["DataInterval"]);
            Assert.Equal("4", before["Lanes.Active"]);
            Assert.Equal("0", after["Lanes.Active"]);
            Assert.Equal("0", after["Classification.Count"]);
            // Every other key of the second backup must match the first, and a key found only in
            // the second makes before[...] throw KeyNotFoundException.
            foreach (KeyValuePair<string, string> pair in after)
                if (!pair.Key.StartsWith("Lane") && !pair.Key.StartsWith("Class") && !pair.Key.StartsWith("RadarTuning.") && pair.Key != "SerialNumber")
                    Assert.Equal(before[pair.Key], pair.Value);
        }

        private static Dictionary<string, string> Read(string ssc)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            // Each line is split at its first '='. A line without '=' makes Substring throw, and a
            // repeated key keeps its last value.
            foreach (string line in File.ReadAllLines(ssc))
                values[line.Substring(0, line.IndexOf('='))] = line.Substring(line.IndexOf('=') + 1);
            return values;
        }

        [Fact]
        public void FactoryDefaultsResetTheSettings()
        {
            ChangeSettings();
            // The Yes answer confirms the question and then closes the success box, and both texts
            // come back in that order.
            Assert.Equal(new[] { "Restore default factory settings?", "Restore defaults successful!" },
                BackupRestore("FactoryBtnClick", "", DialogResult.Yes));
            GeneralConfigurationMsg read = new GeneralConfigurationMsg(HDMsg.AccessType.read);
            Assert.True(read.Communicate());
            Assert.Equal("", read.Description.TrimEnd('\0'));
            Assert.Equal(0, read.Units);
            DataConfigurationMsg data = new DataConfigurationMsg(HDMsg.AccessType.read);
            Assert.True(data.Communicate());
            Assert.Equal(60, data.DataInterval);
            // then three class boundaries and four speed bins
            ClassificationConfigMsg classes = new ClassificationConfigMsg(HDMsg.AccessType.read);
            Assert.True(classes.Communicate());
            Assert.Equal(3, classes.BoundaryCount);
        }

        [Fact]
        public void LicenseShowsNothingLicensedAndApplyingAFileIsRefused()
        {
            // a new virtual sensor, whose serial number fills the licence record's 16 characters
            HDDriver.Close();
            // Open on a path not yet written creates a new sensor file, so nothing is licensed.
            Open(NewFile(".sim"));
            LicenseJob job = new LicenseJob(ref _home);
            Assert.Equal(1, job.StartJob(Point.Empty));
            LicenseForm form = Field<LicenseForm>(job, "_licenseForm");
            try
            {
                // the value column from "Lanes" down: lanes, features and bins
                List<CALDAVIOBaseLabel> labels = Field<List<CALDAVIOBaseLabel>>(form, "_lfFormLabels");
                // Indexes 7, 9, … 27 are eleven labels, and each must read "0" or "Off".
                for (int i = 7; i < 28; i += 2)
                    Assert.Contains(labels[i].Text, new[] { "0", "Off" });

                // a licence file line for this sensor (its 16-character serial), a date and hex data
                string file = NewFile(".txt");
                // One line: the sensor's serial, a date and 64 'A' characters.
                File.WriteAllText(file, SSMHDCommunication.License.Instance.SerialNumber + " 12/31/2030 " + new string('A', 64) + "\n");
                Field<BrowseCtrl>(form, "_browseUpgrade").FilePath = file;
                List<string> seen = AnswerDialogs(() => Call(form, "UpgradeBtnClick", null, EventArgs.Empty));
                Assert.Equal(new[] { "Unable to set license, see error log" }, seen);
                // The refused file leaves the lane limit at zero.
                Assert.Equal(0, SSMHDCommunication.License.Instance.MaxLanesAllowed);
            }
            finally
            {
                job.QuitJob();
            }
        }

        [Fact]
        public void PowerShowsThePowerUpTimeAndRebootRecordsANewOne()
        {
            PowerJob job = new PowerJob(ref _home);
            Assert.Equal(1, job.StartJob(Point.Empty));
            PowerForm form = Field<PowerForm>(job, "_powerForm");
            try
            {
                GetPowerEventMsg events = new GetPowerEventMsg();
                Assert.True(events.Communicate());
                string powerUp = Field<string>(form, "_powerUp");
                // The window's text is the power-up time as month/day/year with '/' followed by
                // its time string.
                Assert.Equal(events.PowerUp.MMDDYYYY('/') + " " + events.PowerUp.TimeString(true, true), powerUp);

                // Waits just over a second so the power-up time after the reboot can differ from
                // the old one when times are kept to the second.
                Thread.Sleep(1100);
                Assert.Empty(AnswerDialogs(() => Call(form, "RebootBtnClick", null, EventArgs.Empty)));
                Assert.NotEqual(powerUp, Field<string>(form, "_powerUp"));
                // After the reboot the window shows one value both as power-up and as reboot time.
                Assert.Equal(Field<string>(form, "_powerUp"), Field<string>(form, "_rebootTime"));
            }
            finally
            {
                job.QuitJob();
            }
        }

        [Fact]
        public void RestartDialogHidesItsButtonsOnlyWhileRestarting()
        {
            // shown inside a job window, as lane setup shows it; its progress style used to
            // repaint itself without end (a crash under Mono)
            _home.Show();
            RestartCfgDlg dlg = new RestartCfgDlg(0, 0);
            // Added to the shown home form so that it is a child control, not a top-level window.
            _home.Controls.Add(dlg);
            dlg.Show();
            // DoEvents runs pending layout and paint messages so that Visible reflects each Style
            // change.
            Application.DoEvents();
            Control yes = Field<Control>(dlg, "_yesBtn");
            // Style 1 hides the yes button, and Style 2 shows it again.
            dlg.Style = 1;
            Application.DoEvents();
            Assert.False(yes.Visible);
            dlg.Style = 2;
            Application.DoEvents();
            Assert.True(yes.Visible);
        }
    }
}
