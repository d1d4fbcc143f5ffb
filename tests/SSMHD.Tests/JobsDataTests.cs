/*
 * Drives the Data forms and jobs through their own handlers against a virtual sensor that each
 * test builds afresh. The constructor makes a temp folder, points XDG_CONFIG_HOME into it, writes
 * a .sim file and opens the static HDDriver on it. It then checks that the sensor answers and
 * makes a BaseForm that serves as parent to every form. Private fields and handlers are reached by
 * reflection through Field and Call. AnswerDialogs closes the modal boxes a handler opens, so the
 * handler can return. Dispose closes the driver, restores the variable and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using HDProtocol;
using LorvoRa;
using SSMHDJobs;
using WxCommunication;
using Xunit;

namespace SSMHD.Tests
{
    /// <summary>
    /// The Data jobs through their own forms against the virtual sensor: a fresh .sim
    /// file whose interval storage (loop, 60 s) started two hours ago, so 120 intervals are stored.
    /// </summary>
    [Collection("VirtualSensor")]
    public class JobsDataTests : IDisposable
    {
        /// <summary>
        /// A unique folder per test instance; it holds config, data.sim and the downloads, and is
        /// deleted whole by Dispose.
        /// </summary>
        private readonly string _dir;
        /// <summary>
        /// Saved before the constructor overwrites it, so Dispose can put it back; null if it was
        /// unset.
        /// </summary>
        private readonly string _configHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        private Form _home;

        public JobsDataTests()
        {
            _dir = Path.Combine(Path.GetTempPath(), "jobs3-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(_dir, "config"));
            // Downloads go under the application data folder, which Mono takes from XDG_CONFIG_HOME.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(_dir, "config"));
            // The epoch is two hours back, so loop storage of 60 s intervals already holds about
            // 120 intervals when a test starts.
            DateTime epoch = DateTime.UtcNow.AddHours(-2);
            // Keeps whole seconds only, so the Ticks written to the file carry no fraction of a
            // second.
            epoch = new DateTime(epoch.Year, epoch.Month, epoch.Day, epoch.Hour, epoch.Minute, epoch.Second, DateTimeKind.Utc);
            string sim = Path.Combine(_dir, "data.sim");
            File.WriteAllLines(sim, new[]
            {
                "HD Virtual Sensor", "20150309", "", "1", "1", "Diagnostic", "1", "50", "false",
                "epoch=" + epoch.Ticks, "m768=FF003C01" + new string('0', 44)
            });
            HDDriver.IsLegacy = true;
            WxCommPort.WxCommSettingsStruct settings = new WxCommPort.WxCommSettingsStruct(CommType.virt);
            settings._portName = sim;
            // The virt link takes the .sim path as its port name.
            Assert.True(HDDriver.Open(settings));
            // Fails the setup early if the virtual sensor does not answer.
            Assert.True(new GeneralConfigurationMsg(HDMsg.AccessType.read).Communicate());
            Form none = null;
            // With no parent of its own, this form becomes the home that every form below is given
            // as parent.
            _home = new BaseForm(ref none, Point.Empty, false, false, false);
        }

        public void Dispose()
        {
            HDDriver.Close();
            _home.Dispose();
            // Setting null removes the variable again when it was unset before the test.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _configHome);
            Directory.Delete(_dir, true);
        }

        private static T Field<T>(object o, string name)
        {
            // GetType() finds instance fields of the runtime type and public inherited ones, but
            // not private fields of base classes. A wrong name yields null from GetField and so a
            // NullReferenceException here.
            return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(o);
        }

        private static object Call(object o, string name, params object[] args)
        {
            // An overloaded name makes GetMethod throw AmbiguousMatchException. Exceptions inside
            // the handler arrive wrapped in TargetInvocationException.
            return o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(o, args);
        }

        /// <summary>
        /// Closes every dialog the code opens while action runs (message boxes and popups) and
        /// returns their texts and titles.
        /// </summary>
        private static List<string> AnswerDialogs(Action action)
        {
            List<string> seen = new List<string>();
            // A WinForms timer ticks only while messages are pumped on this thread, which happens
            // inside the modal loop of any dialog that action opens. Each tick closes that dialog
            // and lets action go on.
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // A snapshot is taken because closing forms changes Application.OpenForms during
                // enumeration.
                List<Form> open = new List<Form>();
                foreach (Form f in Application.OpenForms)
                    open.Add(f);
                foreach (Form f in open)
                {
                    MessageDlg dlg = f as MessageDlg;
                    PopupForm popup = f as PopupForm;
                    if (dlg != null)
                    {
                        // Entries read "title: message", the form the asserts below match, such as
                        // "Query Failed!: No data stored!".
                        seen.Add(dlg.Text + ": " + string.Join(" ", dlg.Message));
                        dlg.Close();
                    }
                    else if (popup != null && popup.Popup is DownloadReportPopup)
                    {
                        seen.Add(popup.Text);
                        ((DownloadReportPopup)popup.Popup).Close();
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
                // Runs even when action throws, so no timer keeps closing forms in a later test.
                timer.Stop();
                timer.Dispose();
            }
            return seen;
        }

        [Fact]
        public void DefinitionsAreWrittenAndReadBack()
        {
            Form parent = _home;
            DataDefinitionForm form = new DataDefinitionForm(ref parent, Point.Empty, false, false, false);
            Assert.False(form.LoadFailure);
            // The spaces around the time check that padded input is still parsed to 0, 0, 30.
            Field<IncDecBox>(form, "_intervalBox").InputString = " 00:00:30 ";
            // Inverts the box whatever its stored state, so the read-back proves a write and not a
            // default.
            bool zeroVolume = !Field<CALDAVIOBaseCheckBox>(form, "_zeroVolumeCheck").Checked;
            Field<CALDAVIOBaseCheckBox>(form, "_zeroVolumeCheck").Checked = zeroVolume;
            // OKCancelClick with the OK button as sender is what writes the settings to the
            // sensor.
            form.OKCancelClick(Field<CALDAVIOBaseButton>(form, "_okBtn"), null);
            form.Dispose();

            // A new form reads the values back from the sensor.
            form = new DataDefinitionForm(ref parent, Point.Empty, false, false, false);
            Assert.Equal(new[] { 0, 0, 30 }, Field<IncDecBox>(form, "_intervalBox").FieldValues);
            Assert.Equal(zeroVolume, Field<CALDAVIOBaseCheckBox>(form, "_zeroVolumeCheck").Checked);
            form.Dispose();
        }

        [Fact]
        public void DefinitionsBinButtonsLieInsideTheFormAtZoom2()
        {
            double zoom = BaseGlobals.ZoomFactor;
            // ZoomFactor is a shared static, so the finally puts the old value back for the other
            // tests.
            BaseGlobals.ZoomFactor = 2;
            try
            {
                Form parent = _home;
                DataDefinitionForm form = new DataDefinitionForm(ref parent, Point.Empty, false, false, false);
                Assert.Equal(new Point(244, 256), Field<IconButton>(form, "_btnAddClass").ActualLocation);
                foreach (IconButton button in form.Controls.OfType<IconButton>())
                    Assert.True(form.ClientRectangle.Contains(new Rectangle(button.ActualLocation, button.Size)), button.ActualLocation + " outside " + form.ClientSize);
                form.Dispose();
            }
            finally
            {
                BaseGlobals.ZoomFactor = zoom;
            }
        }

        [Fact]
        public void ClassBinsNeedALicence()
        {
            Form parent = _home;
            DataDefinitionForm form = new DataDefinitionForm(ref parent, Point.Empty, false, false, false);
            // Without a licence, adding a class bin shows a "Not Licensed" box and leaves the bin
            // list empty.
            List<string> dialogs = AnswerDialogs(() => Call(form, "AddClassButtonClick", form, EventArgs.Empty));
            Assert.Contains(dialogs, d => d.StartsWith("Not Licensed"));
            Assert.Empty(Field<List<double>>(form, "_classBinList"));
            form.Dispose();
        }

        [Fact]
        public void IntervalDataShowsEveryLane()
        {
            Form parent = _home;
            IntervalDataJob job = new IntervalDataJob(ref parent);
            Assert.Equal(1, job.StartJob(Point.Empty));
            List<string[]> rows = Field<List<string[]>>(Field<IntervalDataForm>(job, "_intervalDataForm"), "_rows");
            // Four rows, one for each lane of the interval.
            Assert.Equal(4, rows.Count);
            // Flow "medium" (900 vehicles an hour) gives 15 vehicles in each 60 s interval.
            Assert.Equal("15", rows[0][1]);
            // Quitting must leave the job inactive.
            job.QuitJob();
            Assert.False(job.IsActive);
        }

        [Fact]
        public void StorageStatusAfterTurningStorageOn()
        {
            // Storage off first, then on again through the form's switch.
            DataConfigurationMsg read = new DataConfigurationMsg(HDMsg.AccessType.read);
            Assert.True(read.Communicate());
            Form parent = _home;
            DataStorageForm form = new DataStorageForm(ref parent, Point.Empty, false, false, false);
            Assert.False(form.LoadFailure);
            OnOffSwitch onOff = Field<OnOffSwitch>(form, "_onOffSwitch");
            // Setting SwitchState in code is followed by a direct call of the handler, which sends
            // the change to the sensor.
            onOff.SwitchState = false;
            Call(form, "StorageStateSwitched");
            onOff.SwitchState = true;
            Call(form, "StorageStateSwitched");
            read = new DataConfigurationMsg(HDMsg.AccessType.read);
            Assert.True(read.Communicate());
            Assert.Equal(DataConfigurationMsg.IntervalModeValue.loop, read.IntervalMode);

            // Fills _totalString. 100000 × 60 s = 6,000,000 s = 69 days 10:40:00, and 69 days = 2
            // × 30 + 9, hence months 02 and days 09.
            Call(form, "FetchStorageInformation");
            // 100000 intervals of 60 s are 69 days 10:40:00, shown in 30-day months.
            Assert.Equal("02:09:10:40:00", Field<string>(form, "_totalString"));

            // Only setting Checked, with no OK click, is enough for the sensor to report
            // fill_once.
            Field<CALDAVIOBaseCheckBox>(form, "_fullCheckBox").Checked = true;
            read = new DataConfigurationMsg(HDMsg.AccessType.read);
            Assert.True(read.Communicate());
            Assert.Equal(DataConfigurationMsg.IntervalModeValue.fill_once, read.IntervalMode);
            form.Dispose();
        }

        [Fact]
        public void ClearedStorageHasNothingToDownload()
        {
            Form parent = _home;
            DataStorageForm storage = new DataStorageForm(ref parent, Point.Empty, false, false, false);
            // Clearing storage must leave the fill gauge at 0%.
            Call(storage, "ClearIntervalData");
            Assert.Equal(0, Field<ProgressCtrl>(storage, "_progressCtrl").Percentage);
            storage.Dispose();

            DataDownloadForm form = null;
            // The constructor itself queries the sensor and shows the failure box, so it runs
            // inside AnswerDialogs.
            List<string> dialogs = AnswerDialogs(() => form = new DataDownloadForm(ref parent, Point.Empty, false, false, false));
            Assert.True(form.LoadFailure);
            Assert.Contains("Query Failed!: No data stored!", dialogs);
            form.Dispose();
        }

        private DataDownloadForm OpenDownloadForm(string name)
        {
            Form parent = _home;
            DataDownloadForm form = new DataDownloadForm(ref parent, Point.Empty, false, false, false);
            Assert.False(form.LoadFailure);
            // The form is shown without a modal loop, and the name typed next names the download
            // file.
            form.Show();
            Field<CALDAVIOBaseTextBox>(form, "_downloadNameBox").Text = name;
            return form;
        }

        [Fact]
        public void DownloadOfATimeRangeIsReadBack()
        {
            DataDownloadForm form = OpenDownloadForm("range");
            CALDAVIOBaseCheckBox allData = Field<CALDAVIOBaseCheckBox>(form, "_allDataCheck");
            // Unchecking all data makes the download use the begin and end boxes.
            allData.Checked = false;
            // Begin two intervals after the oldest, end five intervals later.
            DateTime begin = form.OldestDateTime.AddMinutes(2);
            // Begin and end both fall on interval starts 60 s apart: begin, then begin+1 … begin+5
            // minutes, six intervals with both ends included.
            DateTime end = begin.AddMinutes(5);
            string format = Field<string>(form, "_customDateFormat");
            Field<IncDecBox>(form, "_beginDateBox").InputString = begin.ToString(format, System.Globalization.CultureInfo.InvariantCulture);
            Field<IncDecBox>(form, "_beginTimeBox").InputString = begin.ToString("HH:mm:ss");
            Field<IncDecBox>(form, "_endDateBox").InputString = end.ToString(format, System.Globalization.CultureInfo.InvariantCulture);
            Field<IncDecBox>(form, "_endTimeBox").InputString = end.ToString("HH:mm:ss");

            List<string> dialogs = AnswerDialogs(() => Call(form, "StartDownloadClick", form, EventArgs.Empty));
            // Read before Close: the path of the file the download just wrote.
            string file = Field<string>(form, "_logFileName");
            form.Close();

            Assert.Contains(dialogs, d => d.Contains("Download Report"));
            DownloadFileParser.FilePath = file;
            DownloadFileMetadata metadata = DownloadFileParser.GetMetadata();
            Assert.Equal(begin, metadata.FirstIntervalTimestamp);
            Assert.Equal(end, metadata.LastIntervalTimestamp);
            // Six intervals from the range above; at four lanes each they give the 24 rows checked
            // next.
            Assert.Equal(6, metadata.TotalIntervals);
            // Four lanes per interval.
            Assert.Equal(24, DownloadFileParser.GetDataRows().Count);
        }

        [Fact]
        public void DownloadWithoutApplicationDataFolderIsListedByTheDownloadsManager()
        {
            string cwd = Directory.GetCurrentDirectory();
            // Points the application data folder at a path that is not created, with a fresh
            // working directory.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(_dir, "none"));
            Directory.CreateDirectory(Path.Combine(_dir, "cwd"));
            Directory.SetCurrentDirectory(Path.Combine(_dir, "cwd"));
            try
            {
                DataDownloadForm form = OpenDownloadForm("fresh");
                AnswerDialogs(() => Call(form, "StartDownloadClick", form, EventArgs.Empty));
                form.Close();
                Form parent = _home;
                DownloadsManagerForm manager = new DownloadsManagerForm(ref parent, Point.Empty, false, false, false);
                CALDAVIOBaseListView list = Field<CALDAVIOBaseListView>(manager, "_downloadsListView");
                // The manager must still list exactly the one download named "fresh".
                Assert.Equal(1, list.NumRows);
                Assert.Equal("fresh", list.GetRow(0)[1]);
                manager.Dispose();
            }
            finally
            {
                // Restored before Dispose deletes _dir, which contains this working directory.
                Directory.SetCurrentDirectory(cwd);
            }
        }

        [Fact]
        public void DownloadOverTcpFromTheStandInWritesEveryInterval()
        {
            // The same sensor file behind the stand-in, reached over TCP.
            HDDriver.Close();
            // Same data file, made as sensor ID 1 on subnet 1, the address that DestNet and DestID
            // are set to below.
            HDSimulator sensor = new HDSimulator(Path.Combine(_dir, "data.sim"), 1, 1);
            Assert.Equal(1, sensor.Start());
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Listen serves one link at a time on a background thread; stopping the listener makes
            // it return.
            System.Threading.Thread standIn = new System.Threading.Thread(() => SensorStandIn.Program.Listen(listener, sensor)) { IsBackground = true };
            standIn.Start();
            WxCommPort.WxCommSettingsStruct settings = new WxCommPort.WxCommSettingsStruct(CommType.inet);
            settings._netAddress.AddressString = "127.0.0.1";
            settings._portNum.Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            HDDriver.DestNet = 1;
            HDDriver.DestID = 1;
            try
            {
                Assert.True(HDDriver.Open(settings));
                DataDownloadForm form = OpenDownloadForm("tcp");
                List<string> dialogs = AnswerDialogs(() => Call(form, "StartDownloadClick", form, EventArgs.Empty));
                string file = Field<string>(form, "_logFileName");
                form.Close();

                Assert.Contains(dialogs, d => d.Contains("Download Report"));
                DownloadFileParser.FilePath = file;
                int intervals = DownloadFileParser.GetMetadata().TotalIntervals;
                // At least 120, since the epoch is two hours back and more intervals are added as
                // time passes.
                Assert.True(intervals >= 120);
                // Four lanes per interval: the first record answers the request, the sensor sends the others.
                Assert.Equal(4 * intervals, DownloadFileParser.GetDataRows().Count);
            }
            finally
            {
                // Closing the driver first ends Serve's read loop; stopping the listener then ends
                // Listen, so the Join can finish before the sensor stops.
                HDDriver.Close();
                listener.Stop();
                standIn.Join(5000);
                sensor.Stop();
            }
        }

        [Fact]
        public void SpreadsheetViewIsRefusedWithoutExcel()
        {
            DownloadFileManager manager = new DownloadFileManager();
            DataDownloadForm form = OpenDownloadForm("sheet");
            AnswerDialogs(() => Call(form, "StartDownloadClick", form, EventArgs.Empty));
            form.Close();
            // GetSourcePath with "sheet.csv" gives the path of the file just downloaded under the
            // name "sheet".
            DownloadFileParser.FilePath = manager.GetSourcePath("sheet.csv");
            DownloadReportPopup report = new DownloadReportPopup(_home, DownloadFileParser.GetMetadata());
            List<string> dialogs = AnswerDialogs(() => Call(report, "ViewXlsButtonClick"));
            // Comparing the whole list also proves that no other dialog appeared.
            Assert.Equal(new[] { "Failed!: No version of Excel was found" }, dialogs);
            report.Dispose();
        }

        [Fact]
        public void EmptyDownloadNameIsRefused()
        {
            DataDownloadForm form = OpenDownloadForm("");
            List<string> dialogs = AnswerDialogs(() => Call(form, "StartDownloadClick", form, EventArgs.Empty));
            form.Close();
            Assert.Contains("No name...: No download name!", dialogs);
            // The refused name leaves _logFileName empty, so no file was started.
            Assert.Equal("", Field<string>(form, "_logFileName"));
        }

        [Fact]
        public void DownloadsManagerDeletesAndRestores()
        {
            DownloadFileManager manager = new DownloadFileManager();
            string file = manager.GetSourcePath("kept.csv");
            // A one-byte file under the downloads source folder is enough for the manager to list
            // it.
            File.WriteAllText(file, "x");
            Form parent = _home;
            DownloadsManagerForm form = new DownloadsManagerForm(ref parent, Point.Empty, false, false, false);
            CALDAVIOBaseListView list = Field<CALDAVIOBaseListView>(form, "_downloadsListView");
            Assert.Equal(1, list.NumRows);
            list.RowSelected = 0;
            // Deleting the selected row removes both the file and the row, and sets
            // DownloadsDeleted.
            Call(form, "DeleteSelectedFile");
            Assert.False(File.Exists(file));
            Assert.Equal(0, list.NumRows);
            Assert.True(form.DownloadsDeleted);

            // Restore brings the file back, listed by its name without the .csv extension.
            Call(form, "ContextMenuRestoreClick", form, EventArgs.Empty);
            Assert.True(File.Exists(file));
            Assert.Equal(1, list.NumRows);
            Assert.Equal("kept", list.GetRow(0)[1]);
            form.Dispose();
        }

        [Fact]
        public void PushSettingsAreWrittenAndReadBack()
        {
            Form parent = _home;
            DataPushForm form = new DataPushForm(ref parent, Point.Empty, false, false, false);
            Assert.False(form.LoadFailure);
            Field<CALDAVIOBaseCheckBox>(form, "_intervalCheck").Checked = true;
            Field<ComboBox>(form, "_intervalPortCombo").SelectedIndex = 1;
            Field<ComboBox>(form, "_intervalFormatCombo").SelectedIndex = 4;
            // "012/00345" is read as subnet 12 and ID 345, checked after the write below.
            Field<IncDecBox>(form, "_intervalIdBox").InputString = "012/00345";
            form.OKCancelClick(Field<CALDAVIOBaseButton>(form, "_okBtn"), null);

            DataConfigurationMsg read = new DataConfigurationMsg(HDMsg.AccessType.read);
            Assert.True(read.Communicate());
            Assert.True(read.IntervalPushCFG.PushEnabled);
            // Port combo index 1 maps to rs232 and format index 4 to RTMS.
            Assert.Equal(DataPushConfiguration.port.rs232, read.IntervalPushCFG.OutputPort);
            Assert.Equal(DataPushConfiguration.format.RTMS, read.IntervalPushCFG.DataFormat);
            Assert.Equal(12, read.IntervalPushCFG.PushReturnId.Subnet);
            Assert.Equal(345, read.IntervalPushCFG.PushReturnId.Id);

            // A new form reads the push settings back from the sensor.
            form = new DataPushForm(ref parent, Point.Empty, false, false, false);
            Assert.True(Field<CALDAVIOBaseCheckBox>(form, "_intervalCheck").Checked);
            Assert.Equal(4, Field<ComboBox>(form, "_intervalFormatCombo").SelectedIndex);
            form.Dispose();
        }
    }
}
