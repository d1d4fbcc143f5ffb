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
    /// Settings and the Tools jobs (issue 7) through their own forms against the virtual sensor:
    /// a new .sim file, nothing licensed.
    /// </summary>
    [Collection("VirtualSensor")]
    public class JobsSettingsTests : IDisposable
    {
        private readonly List<string> _files = new List<string>();
        private readonly string _sim;
        private Form _home;

        public JobsSettingsTests()
        {
            _sim = NewFile(".sim");
            Open(_sim);
            Form none = null;
            _home = new BaseForm(ref none, Point.Empty, false, false, false);
        }

        public void Dispose()
        {
            HDDriver.Close();
            _home.Dispose();
            foreach (string f in _files)
                File.Delete(f);
        }

        private string NewFile(string extension)
        {
            string file = Path.Combine(Path.GetTempPath(), "jobs1-" + Guid.NewGuid().ToString("N") + extension);
            _files.Add(file);
            return file;
        }

        /// <summary>Connects to a virtual sensor as CommJob does (a new file is created).</summary>
        private static void Open(string sim)
        {
            HDDriver.IsLegacy = true;
            WxCommPort.WxCommSettingsStruct settings = new WxCommPort.WxCommSettingsStruct(CommType.virt);
            settings._portName = sim;
            Assert.True(HDDriver.Open(settings));
            Assert.True(new GeneralConfigurationMsg(HDMsg.AccessType.read).Communicate());
            SSMHDCommunication.License.Instance.Init();
        }

        private static T Field<T>(object o, string name)
        {
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(o);
        }

        private static object Call(object o, string name, params object[] args)
        {
            return o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(o, args);
        }

        /// <summary>Answers every message box shown while action runs and returns their texts.</summary>
        private static List<string> AnswerDialogs(Action action, DialogResult answer = DialogResult.OK)
        {
            List<string> seen = new List<string>();
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                List<Form> open = new List<Form>();
                foreach (Form f in Application.OpenForms)
                    open.Add(f);
                foreach (Form f in open)
                {
                    MessageDlg dlg = f as MessageDlg;
                    if (dlg != null && dlg.Visible)
                    {
                        seen.Add(string.Join(" ", dlg.Message));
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
                timer.Stop();
                timer.Dispose();
            }
            return seen;
        }

        /// <summary>Opens Settings as the Settings tile does and returns its window.</summary>
        private SettingsForm OpenSettings(SettingsJob job)
        {
            Assert.Equal(1, job.StartJob(Point.Empty));
            return Field<SettingsForm>(job, "_settingsForm");
        }

        private string SaveDescriptionAndUnits(string description, int units)
        {
            SettingsJob job = new SettingsJob(ref _home);
            SettingsForm form = OpenSettings(job);
            Field<Control>(form, "_descriptionBox").Text = description;
            Field<ComboBox>(form, "_unitsCombo").SelectedIndex = units;
            Assert.Empty(AnswerDialogs(() => Call(form, "OKCancelClick", Field<object>(form, "_okBtn"), EventArgs.Empty)));
            // OK closes the window and the job lets it go
            Assert.False(job.IsActive);

            form = OpenSettings(job);
            try
            {
                Assert.Equal(units, Field<ComboBox>(form, "_unitsCombo").SelectedIndex);
                return Field<Control>(form, "_descriptionBox").Text.TrimEnd('\0');
            }
            finally
            {
                job.QuitJob();
            }
        }

        [Fact]
        public void SettingsWritesDescriptionAndUnitsAndShowsThemWhenOpenedAgain()
        {
            Assert.Equal("North ramp", SaveDescriptionAndUnits("North ramp", 1));
            // written with SaveToFlash: a new connection to the same sensor file still has them
            HDDriver.Close();
            Open(_sim);
            GeneralConfigurationMsg read = new GeneralConfigurationMsg(HDMsg.AccessType.read);
            Assert.True(read.Communicate());
            Assert.Equal(1, read.Units);
            Assert.Equal("North ramp", read.Description.TrimEnd('\0'));
        }

        [Fact]
        public void SettingsKeepsOnlyTheCharactersTheDescriptionFieldTakes()
        {
            string longText = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ-0123";
            Assert.Equal(longText.Substring(0, 32), SaveDescriptionAndUnits(longText, 2));
        }

        [Fact]
        public void LicenseShowsNothingLicensedAndApplyingAFileIsRefused()
        {
            LicenseJob job = new LicenseJob(ref _home);
            Assert.Equal(1, job.StartJob(Point.Empty));
            LicenseForm form = Field<LicenseForm>(job, "_licenseForm");
            try
            {
                // the value column from "Lanes" down: lanes, features and bins
                List<CALDAVIOBaseLabel> labels = Field<List<CALDAVIOBaseLabel>>(form, "_lfFormLabels");
                for (int i = 7; i < 30; i += 2)
                    Assert.Contains(labels[i].Text, new[] { "0", "Off" });

                // a licence file line for this sensor: serial, date, hex data
                string file = NewFile(".txt");
                File.WriteAllText(file, SSMHDCommunication.License.Instance.SerialNumber + " 12/31/2030 " + new string('A', 64) + "\n");
                Field<BrowseCtrl>(form, "_browseUpgrade").FilePath = file;
                List<string> seen = AnswerDialogs(() => Call(form, "UpgradeBtnClick", null, EventArgs.Empty));
                Assert.Equal(new[] { "Unable to set license, see error log" }, seen);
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
                Assert.Equal(events.PowerUp.MMDDYYYY('/') + " " + events.PowerUp.TimeString(true, true), powerUp);

                Thread.Sleep(1100);
                Assert.Empty(AnswerDialogs(() => Call(form, "RebootBtnClick", null, EventArgs.Empty)));
                Assert.NotEqual(powerUp, Field<string>(form, "_powerUp"));
                Assert.Equal(Field<string>(form, "_powerUp"), Field<string>(form, "_rebootTime"));
            }
            finally
            {
                job.QuitJob();
            }
        }
    }
}
