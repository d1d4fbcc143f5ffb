using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using LorvoRa;
using SSMHDLanguage;

namespace SSMHDJobs
{
    /// <summary>
    /// The ExporterToCALDAVIOLog class can be used to export a download file to a plain text log
    /// (".log", which the downloads manager purges from its temporary folder):
    /// the download's details, then one block per interval with a fixed-width line per lane and
    /// approach.
    /// </summary>
    public class ExporterToCALDAVIOLog
    {
        /// <summary>
        /// The _fileViewerForm variable is used internally to show the log to the user.
        /// </summary>
        FileViewerForm _fileViewerForm;

        /// <summary>
        /// The _downloadFileManager variable is used internally to find the download files.
        /// </summary>
        DownloadFileManager _downloadFileManager;

        /// <summary>
        /// The _sourceFilename variable is the download file name, with ".csv".
        /// </summary>
        string _sourceFilename;

        /// <summary>
        /// Initializes an instance of the ExporterToCALDAVIOLog class.
        /// </summary>
        /// <param name="sourceFilename">The source file name</param>
        public ExporterToCALDAVIOLog(string sourceFilename)
        {
            _fileViewerForm = null;
            _sourceFilename = sourceFilename;
            _downloadFileManager = new DownloadFileManager();
        }

        /// <summary>
        /// Writes the text log into a given destination directory, next to any earlier export
        /// under a time-stamped name.
        /// </summary>
        /// <param name="destinationDir">The destination directory, ending with a separator</param>
        /// <returns>Returns true for success and false for failure.</returns>
        public bool SaveFile(string destinationDir)
        {
            if (!Directory.Exists(destinationDir))
            {
                Directory.CreateDirectory(destinationDir);
            }
            return ExportToText(UniquePath(destinationDir + _sourceFilename.Replace(".csv", ".log")));
        }

        /// <summary>
        /// Writes the text log to the temporary folder and shows it in the file viewer.
        /// </summary>
        /// <returns>Returns true for success and false for failure.</returns>
        public bool ViewFile()
        {
            string tempSource = _downloadFileManager.GetTempSourceDir();
            if (!Directory.Exists(tempSource))
            {
                DirectoryInfo newFolder = Directory.CreateDirectory(tempSource);
                newFolder.Attributes = FileAttributes.Hidden | FileAttributes.Directory;
            }
            string destinationPath = UniquePath(tempSource + _sourceFilename.Replace(".csv", ".log"));
            if (!ExportToText(destinationPath))
            {
                return false;
            }
            Form parentForm = null;
            _fileViewerForm = new FileViewerForm(ref parentForm, new System.Drawing.Point(0, 0), false, false, false, destinationPath);
            _fileViewerForm.Text = SSMHDStrings.STR("Log File");
            _fileViewerForm.Show();
            _fileViewerForm.BringToFront();
            return true;
        }

        private string UniquePath(string destinationPath)
        {
            string candidatePath = destinationPath;
            while (File.Exists(candidatePath))
            {
                candidatePath = destinationPath.Replace(".log", _downloadFileManager.GetCurrentDateTimeString() + ".log");
            }
            return candidatePath;
        }

        /// <summary>
        /// Builds the log from what DownloadFileParser reads of the source file.
        /// </summary>
        private bool ExportToText(string destinationPath)
        {
            try
            {
                DownloadFileParser.FilePath = _downloadFileManager.GetSourcePath(_sourceFilename);
                DownloadFileMetadata metadata = DownloadFileParser.GetMetadata();
                DownloadFileHeaders headers = DownloadFileParser.GetHeaders();
                List<DownloadFileDataRow> rows = DownloadFileParser.GetDataRows();
                if (metadata == null || headers == null || rows == null)
                {
                    return false;
                }

                string timeFormat = headers.Timestamp;
                StringBuilder text = new StringBuilder();
                text.AppendLine(SSMHDStrings.STR("Name") + ": " + metadata.FilenameInMetadata);
                text.AppendLine(SSMHDStrings.STR("Date") + ": " + metadata.DownloadDate.ToString(timeFormat));
                text.AppendLine(SSMHDStrings.STR("Serial Number") + ": " + metadata.SerialNumber);
                text.AppendLine(SSMHDStrings.STR("Description") + ": " + metadata.Description);
                text.AppendLine(SSMHDStrings.STR("Location") + ": " + metadata.Location);
                text.AppendLine(SSMHDStrings.STR("Firmware") + ": " + metadata.FwVersionString);
                text.AppendLine(SSMHDStrings.STR("First Timestamp") + ": " + metadata.FirstIntervalTimestamp.ToString(timeFormat));
                text.AppendLine(SSMHDStrings.STR("Last Timestamp") + ": " + metadata.LastIntervalTimestamp.ToString(timeFormat));
                text.AppendLine(SSMHDStrings.STR("Total Intervals") + ": " + metadata.TotalIntervals);

                string columns = Column(headers.LaneApproachName, 14) + Column(headers.Volume, 8) + Column(headers.Occupancy, 15)
                    + Column(headers.Speed, 13) + Column(headers.Speed85, 17) + Column(headers.Headway, 13) + Column(headers.Gap, 9)
                    + SSMHDStrings.STR("Classes") + " / " + SSMHDStrings.STR("Speed Bins") + " / " + headers.Correct + ", " + headers.Wrong;
                DateTime block = DateTime.MinValue;
                foreach (DownloadFileDataRow row in rows)
                {
                    if (row.IsEmptyRow)
                    {
                        continue;
                    }
                    // A new block starts with each interval timestamp.
                    if (row.Timestamp != block)
                    {
                        block = row.Timestamp;
                        text.AppendLine();
                        text.AppendLine(row.Timestamp.ToString(timeFormat) + "   " + headers.Interval + ": " + row.Interval);
                        text.AppendLine(columns);
                    }
                    text.AppendLine(Column(row.LaneApproachName, 14) + Column(row.Volume.ToString(), 8) + Column(row.Occupancy.ToString("F1"), 15)
                        + Column(row.Speed.ToString("F1"), 13) + Column(row.Speed85.ToString("F1"), 17) + Column(row.Headway.ToString("F1"), 13)
                        + Column(row.Gap.ToString("F1"), 9) + Bins(row.ClassBins) + " / " + Bins(row.SpeedBins) + " / " + Bin(row.Correct) + ", " + Bin(row.Wrong));
                }
                File.WriteAllText(destinationPath, text.ToString());
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        private static string Column(string value, int width)
        {
            return (value ?? "").PadRight(width - 1) + " ";
        }

        /// <summary>
        /// Bins without data (-1 in the parsed rows) are shown as "-".
        /// </summary>
        private static string Bin(int value)
        {
            return value < 0 ? "-" : value.ToString();
        }

        private static string Bins(List<int> bins)
        {
            List<string> values = new List<string>();
            foreach (int value in bins)
            {
                values.Add(Bin(value));
            }
            return string.Join(" ", values.ToArray());
        }
    }
}
