/*
 * Copies a range of stored intervals from the sensor into a text file while a modal progress
 * dialog is shown. The caller sets the properties, then calls InitDownload, which reads the
 * sensor's identity and its lane and approach names, sets the walk counters and starts the timer.
 * Each TimerTick reads one interval, and AddRecords turns its records into ready-quoted rows kept
 * in memory. When the count is reached or the transfer is cancelled, FinishDownload either writes
 * everything through WriteFile or deletes the file, and then closes the dialog. Filename,
 * DateFormat and TimeFormat are used only at that final write.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using HDProtocol;
using LorvoRa;
using LorvoRa.Time;
using SSMHDLanguage;

namespace SSMHDJobs
{
    /// <summary>
    /// Modal transfer of the stored intervals BeginIndex to EndIndex into the download file, in the
    /// layout DownloadFileParser reads: a metadata line, the firmware line, the column headers, one
    /// row per lane and approach of each interval, and the "Total Bins:" line. One interval is read
    /// per timer tick, so the progress shows and Cancel is heard while the transfer runs.
    /// </summary>
    public class DataDownloadPopup : BaseDlgBox
    {
        /// <summary>
        /// Unscaled layout size; the window and the progress bar are scaled by MultiAdjust, while
        /// the label rectangles use these values directly.
        /// </summary>
        private static readonly int WIDTH = 210;
        private static readonly int HEIGHT = 120;
        private Form _parent;
        private Button _cancelButton;
        private ProgressCtrl _progressCtrl;
        private CALDAVIOBaseLabel _beginLbl;
        private CALDAVIOBaseLabel _endLbl;
        private CALDAVIOBaseLabel _statusLbl;
        private Timer _timer;
        /// <summary>
        /// Set by the Cancel button or by declining a retry; acted on at the start of the next
        /// tick.
        /// </summary>
        private bool _cancelled;
        private int _nextIndex;
        /// <summary>
        /// +1 or -1; _nextIndex moves by this after each successful read.
        /// </summary>
        private int _step;
        /// <summary>
        /// Number of intervals in the range, counting both ends.
        /// </summary>
        private int _total;
        /// <summary>
        /// Intervals read so far; it ends the walk and becomes the "Total Bins:" count.
        /// </summary>
        private int _done;
        private string _serialNumber = "";
        private string _description = "";
        private string _location = "";
        private string _firmware = "";
        /// <summary>
        /// Empty until InitDownload fills them, so a failed lane or approach read makes AddRecords
        /// fall back to generated names.
        /// </summary>
        private string[] _laneNames = new string[0];
        private string[] _approachNames = new string[0];
        /// <summary>
        /// Each entry is a complete quoted line, written to the file unchanged.
        /// </summary>
        private List<string> _rows = new List<string>();
        private DateTime _firstTime;
        private DateTime _lastTime;

        public DataDownloadPopup(Form parent)
        {
            _parent = parent;
            Width = BaseGlobals.MultiAdjust(WIDTH, true, true);
            Height = BaseGlobals.MultiAdjust(HEIGHT, true, true);
            ShowTitleBar = true;
            // The transfer ends through Cancel, which the running timer hears.
            UseCloseBtn = false;
            DragAbility = DragState.None;

            Font labelFont = new Font("Tahoma", 8.0f, FontStyle.Regular);
            _beginLbl = new CALDAVIOBaseLabel(new Rectangle(8, 20, WIDTH - 16, 15)) { TextFont = labelFont, TextColor = Color.Black, TextAlign = CALDAVIOBaseLabel.Alignment.MiddleLeft };
            AddLabel(_beginLbl);
            _endLbl = new CALDAVIOBaseLabel(new Rectangle(8, 36, WIDTH - 16, 15)) { TextFont = labelFont, TextColor = Color.Black, TextAlign = CALDAVIOBaseLabel.Alignment.MiddleLeft };
            AddLabel(_endLbl);
            _statusLbl = new CALDAVIOBaseLabel(new Rectangle(8, 54, WIDTH - 16, 15)) { TextFont = labelFont, TextColor = Color.Black, TextAlign = CALDAVIOBaseLabel.Alignment.MiddleLeft };
            AddLabel(_statusLbl);

            _progressCtrl = new ProgressCtrl();
            _progressCtrl.Location = BaseGlobals.MultiAdjust(new Point(8, 72), true, true);
            _progressCtrl.Width = BaseGlobals.MultiAdjust(WIDTH - 16, true, true);
            _progressCtrl.Percentage = 0;
            Controls.Add(_progressCtrl);

            _cancelButton = new Button();
            _cancelButton.Bounds = BaseGlobals.MultiAdjust(new Rectangle(68, 96, 74, 19), true, true);
            _cancelButton.BackColor = Color.LightGray;
            _cancelButton.Font = BaseGlobals.MultiAdjust(new Font("Tahoma", 8.0f, FontStyle.Bold), true, true);
            _cancelButton.Text = SSMHDStrings.STR("Cancel");
            _cancelButton.Click += CancelButtonClick;
            Controls.Add(_cancelButton);

            _timer = new Timer();
            // A 1 ms interval makes ticks come as soon as the message loop is idle; each tick
            // turns the timer off while it works.
            _timer.Interval = 1;
            _timer.Tick += TimerTick;
        }

        #region Properties set by DataDownloadForm
        public Timestamp LastTimestamp { get; set; }
        public string BeginTimestampString { get; set; }
        public string EndTimestampString { get; set; }
        public int BeginIndex { get; set; }
        public int EndIndex { get; set; }
        public string DownloadName { get; set; }
        public string Filename { get; set; }
        public string DateFormat { get; set; }
        public string TimeFormat { get; set; }
        #endregion

        /// <summary>
        /// Reads what the file's metadata and row names need from the sensor and starts the
        /// transfer, which runs once the popup is shown. Returns false, with the reason in
        /// lastLogMessage, when the sensor cannot be read.
        /// </summary>
        public bool InitDownload(ref string lastLogMessage)
        {
            // Only this read is required; a failure here returns false before the timer starts.
            GeneralConfigurationMsg generalMsg = new GeneralConfigurationMsg(HDMsg.AccessType.read);
            if (!generalMsg.Communicate())
            {
                lastLogMessage = generalMsg.LastErrorString;
                return false;
            }
            _serialNumber = generalMsg.SerialNumber;
            _description = generalMsg.Description;
            _location = generalMsg.Location;

            VersionInformationMsg versionMsg = new VersionInformationMsg();
            // The version, lane and approach reads are optional: a failure leaves firmware "" and
            // the name arrays empty.
            if (versionMsg.Communicate())
            {
                _firmware = versionMsg.DSPCodeRev;
            }

            // HDDriver.IsLegacy picks which constructor builds the read request.
            ActiveLaneInformationMsg laneMsg = HDDriver.IsLegacy ? new ActiveLaneInformationMsg(HDMsg.AccessType.read) : new ActiveLaneInformationMsg(0, HDMsg.AccessType.read);
            if (laneMsg.Communicate() && laneMsg.Lanes != null)
            {
                _laneNames = new string[laneMsg.Lanes.Length];
                for (int i = 0; i < _laneNames.Length; i++)
                {
                    // Trimmed, so a description made only of blanks becomes "" and AddRecords uses
                    // a generated name for it.
                    _laneNames[i] = laneMsg.Lanes[i].Description.Trim();
                }
            }

            ApproachInformationMsg approachMsg = new ApproachInformationMsg(HDMsg.AccessType.read);
            if (approachMsg.Communicate() && approachMsg.Approaches != null)
            {
                _approachNames = new string[approachMsg.Approaches.Length];
                for (int i = 0; i < _approachNames.Length; i++)
                {
                    _approachNames[i] = approachMsg.Approaches[i].Description.Trim();
                }
            }

            _beginLbl.Text = SSMHDStrings.STR("Begin:") + " " + BeginTimestampString;
            _endLbl.Text = SSMHDStrings.STR("End:") + " " + EndTimestampString;
            // The begin box may hold the newer end when the user begins with the newest data, so
            // the transfer walks from BeginIndex towards EndIndex in either direction.
            _step = (EndIndex >= BeginIndex) ? 1 : -1;
            // Example: BeginIndex 10 and EndIndex 7 give _step -1 and _total 4, and the walk reads
            // intervals 10, 9, 8 and 7.
            _total = Math.Abs(EndIndex - BeginIndex) + 1;
            _nextIndex = BeginIndex;
            _done = 0;
            _cancelled = false;
            _rows.Clear();
            UpdateStatus();
            _timer.Enabled = true;
            return true;
        }

        private void CancelButtonClick(object sender, EventArgs e)
        {
            // Only raises the flag; a read already under way finishes, and the next tick ends the
            // transfer.
            _cancelled = true;
        }

        /// <summary>
        /// Reads one stored interval (all its lane and approach records) per tick. A failed read
        /// asks whether to retry; No ends the transfer with what was read so far.
        /// </summary>
        private void TimerTick(object sender, EventArgs e)
        {
            // Turned off first, so the modal error dialog's message loop cannot run another tick
            // inside this one.
            _timer.Enabled = false;
            // With _total 4, the fifth tick lands here after four successful reads.
            if (_cancelled || _done >= _total)
            {
                FinishDownload();
                return;
            }

            StoredIndexIntervalDataMsg msg = new StoredIndexIntervalDataMsg();
            // On failure, _nextIndex and _done stay as they are, so answering Yes retries the same
            // interval on the next tick.
            if (msg.Communicate(_nextIndex))
            {
                AddRecords(msg);
                _nextIndex += _step;
                _done++;
                UpdateStatus();
            }
            else
            {
                // _parent must be a BaseForm; its bounds place the message dialog.
                MessageDlg dlg = new MessageDlg(SSMHDStrings.STR("Failed to read interval") + " " + _nextIndex + ". " + msg.LastErrorString, 5, true, ((BaseForm)_parent).ActualBounds);
                dlg.Text = SSMHDStrings.STR("Error!");
                // Yes retries; any other answer cancels, and whatever rows were read are still
                // written.
                if (dlg.ShowDialog() != DialogResult.Yes)
                {
                    _cancelled = true;
                }
            }
            // Also turned back on after a failure, so the next tick either retries or, when
            // cancelled, finishes.
            _timer.Enabled = true;
        }

        private void UpdateStatus()
        {
            _statusLbl.Text = SSMHDStrings.STR("Interval") + " " + _done + " / " + _total;
            if (LastTimestamp != null)
            {
                // LastTimestamp starts as the caller's value and is then replaced by the newest
                // record read.
                _statusLbl.Text += "   " + LastTimestamp.RegionalTimeString();
            }
            // Integer percentage: 3 of 8 done gives 300 / 8 = 37. _total is 0 only before
            // InitDownload, which would otherwise divide by zero.
            _progressCtrl.Percentage = (_total > 0) ? (_done * 100) / _total : 100;
            _progressCtrl.Invalidate();
            Invalidate();
        }

        /// <summary>
        /// One row per record: the first NumberOfLanes records (as each record tells) are lanes,
        /// the rest approaches.
        /// </summary>
        private void AddRecords(StoredIndexIntervalDataMsg msg)
        {
            for (int i = 0; i < msg.Data.Count; i++)
            {
                StoredIndexIntervalData record = (StoredIndexIntervalData)msg.Data[i];
                int number = record.LaneOrApproachNum;
                string name;
                // The position in the message decides lane or approach: with NumberOfLanes 2 and
                // three records, records 0 and 1 are lanes and record 2 is an approach.
                if (i < record.NumberOfLanes)
                {
                    // LaneOrApproachNum is zero-based: number 2 with no stored name becomes "Lane
                    // 3".
                    name = (number < _laneNames.Length && _laneNames[number] != "") ? _laneNames[number] : SSMHDStrings.STR("Lane") + " " + (number + 1);
                }
                else
                {
                    name = (number < _approachNames.Length && _approachNames[number] != "") ? _approachNames[number] : SSMHDStrings.STR("Approach") + " " + (number + 1);
                }
                Timestamp ts = record.Timestamp;
                // Kept to whole seconds; a field out of range makes the DateTime constructor
                // throw.
                DateTime time = new DateTime(ts.Year, ts.Month, ts.Day, ts.Hour, ts.Minute, ts.Second);
                // _firstTime comes from the first row ever added, so it is the first interval
                // read, not necessarily the oldest one.
                if (_rows.Count == 0)
                {
                    _firstTime = time;
                }
                _lastTime = time;
                LastTimestamp = ts;
                _rows.Add(BuildRow(record, name, time));
            }
        }

        private string BuildRow(StoredIndexIntervalData record, string name, DateTime time)
        {
            // Bins the record does not supply stay "-"; the counts 8, 15 and 2 match the header
            // columns written in WriteFile.
            string[] classBins = Dashes(8);
            string[] speedBins = Dashes(15);
            string[] directionBins = Dashes(2);
            BinData[] bins = record.BinsOfData;
            if (bins != null)
            {
                foreach (BinData bin in bins)
                {
                    // Any type other than length or speed goes to the direction bins; values
                    // beyond a target's length are dropped.
                    string[] target = (bin.Type == IntervalDataMsg.BinByType.length) ? classBins : (bin.Type == IntervalDataMsg.BinByType.speed) ? speedBins : directionBins;
                    for (int i = 0; i < bin.Bins.Length && i < target.Length; i++)
                    {
                        target[i] = bin.Bins[i].ToString();
                    }
                }
            }

            List<string> tokens = new List<string>();
            tokens.Add(name);
            tokens.Add(record.Volume.ToString());
            tokens.Add(Decimal(record.AveOccupancy_F));
            tokens.Add(Decimal(record.AveSpeed_F));
            tokens.Add(Decimal(record.Speed85p_F));
            tokens.AddRange(classBins);
            tokens.Add(Decimal(record.Headway));
            tokens.Add(Decimal(record.Gap));
            tokens.Add(FormatTime(time));
            tokens.Add(record.IntervalDuration.ToString());
            tokens.AddRange(speedBins);
            tokens.AddRange(directionBins);
            // The token order must match the header order in WriteFile column for column.
            return Quote(tokens);
        }

        /// <summary>
        /// Writes the file and closes the popup. A transfer cancelled before any interval was read
        /// leaves no file behind.
        /// </summary>
        private void FinishDownload()
        {
            if (_cancelled)
            {
                CancelClose = true;
            }
            try
            {
                // A cancelled transfer that has rows still writes a partial file.
                if (_cancelled && _rows.Count == 0)
                {
                    File.Delete(Filename);
                }
                else
                {
                    WriteFile();
                }
            }
            catch (Exception ex)
            {
                // Failures from deleting or writing are reported, and the popup still closes.
                new MessageDlg(SSMHDStrings.STR("Cannot write data download file!") + " " + ex.Message, 4, true, ((BaseForm)_parent).ActualBounds)
                {
                    Text = SSMHDStrings.STR("Error!")
                }.ShowDialog();
            }
            Close();
        }

        private void WriteFile()
        {
            // The same current-culture list separator that Quote uses, so the last line splits
            // like the others.
            string separator = CultureInfo.CurrentCulture.TextInfo.ListSeparator;
            using (StreamWriter writer = new StreamWriter(Filename, false))
            {
                // Line one: download time, name, serial number, description, location, then the
                // first and last interval times.
                writer.WriteLine(Quote(new List<string> { FormatTime(DateTime.Now), DownloadName, _serialNumber, _description, _location, FormatTime(_firstTime), FormatTime(_lastTime) }));
                // Unquoted; it is "" when the version read failed.
                writer.WriteLine(_firmware);

                string units = HDDriver.IsMetric ? " (kph)" : " (mph)";
                List<string> headers = new List<string>();
                headers.Add(SSMHDStrings.STR("Lane/Approach"));
                headers.Add(SSMHDStrings.STR("Volume"));
                headers.Add(SSMHDStrings.STR("Occupancy") + " (%)");
                headers.Add(SSMHDStrings.STR("Speed") + units);
                headers.Add(SSMHDStrings.STR("85% Speed") + units);
                for (int i = 1; i <= 8; i++)
                {
                    headers.Add(SSMHDStrings.STR("Class") + " " + i);
                }
                headers.Add(SSMHDStrings.STR("Headway") + " (s)");
                headers.Add(SSMHDStrings.STR("Gap") + " (s)");
                // The parser takes the date layout of every timestamp from this header.
                headers.Add(DateFormat + " " + TimeFormat);
                headers.Add(SSMHDStrings.STR("Interval") + " (s)");
                for (int i = 1; i <= 15; i++)
                {
                    headers.Add(SSMHDStrings.STR("Speed Bin") + " " + i);
                }
                headers.Add(SSMHDStrings.STR("Right Direction"));
                headers.Add(SSMHDStrings.STR("Wrong Direction"));
                writer.WriteLine(Quote(headers));

                // Rows are written in the order they were read, so a downward walk puts the newest
                // interval first.
                foreach (string row in _rows)
                {
                    writer.WriteLine(row);
                }
                // The parser reads the count from the 14th character on.
                writer.WriteLine("Total Bins:" + separator + " " + _done);
            }
        }

        private string FormatTime(DateTime time)
        {
            // Invariant formatting keeps the '/' and ':' of the header layout as written.
            return time.ToString(DateFormat + " " + TimeFormat, CultureInfo.InvariantCulture);
        }

        private static string Decimal(float value)
        {
            // Current-culture formatting: 12.5 becomes "12.5", or "12,5" where the comma is the
            // decimal mark; the quoting keeps such a comma inside its field.
            return value.ToString("F1", CultureInfo.CurrentCulture);
        }

        private static string[] Dashes(int count)
        {
            string[] values = new string[count];
            for (int i = 0; i < count; i++)
            {
                values[i] = "-";
            }
            return values;
        }

        private static string Quote(List<string> tokens)
        {
            string separator = CultureInfo.CurrentCulture.TextInfo.ListSeparator;
            // Example: tokens a and b with ',' as the separator give "a","b".
            return "\"" + string.Join("\"" + separator + "\"", tokens.ToArray()) + "\"";
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // The Graphics is disposed only after the base class has painted.
            Graphics g = Graphics.FromImage(_bitmap);
            _beginLbl.OnDraw(g, false);
            _endLbl.OnDraw(g, false);
            _statusLbl.OnDraw(g, false);
            base.OnPaint(e);
            g.Dispose();
        }

        protected override void Dispose(bool disposing)
        {
            // Stopping the timer here prevents a tick from running against a disposed popup.
            if (disposing && _timer != null)
            {
                _timer.Enabled = false;
                _timer.Dispose();
                _timer = null;
            }
            base.Dispose(disposing);
        }
    }
}
