using System;
using System.IO;
using System.Windows.Forms;
using LorvoRa;
using SSMHDLanguage;

namespace SSMHDJobs
{
    /// <summary>
    /// The ExporterToCsv class can be used to export a log file to a viewable csv file.
    /// </summary>
    public class ExporterToCsv
    {
        /// <summary>
        /// The _fileViewerForm variable is used internally to show a log file to the user.
        /// </summary>
        FileViewerForm _fileViewerForm;

        /// <summary>
        /// The _downloadFileManager variable is used internally to manipulate the download files.
        /// </summary>
        DownloadFileManager _downloadFileManager;

        /// <summary>
        /// The _sourceFilename variable is used internally.
        /// </summary>
        string _sourceFilename;


        /// <summary>
        /// Initializes an instance of the ExporterToCsv class.
        /// </summary>
        /// <param name="sourceFilename">The source file name</param>
        public ExporterToCsv(string sourceFilename)
        {
            _fileViewerForm = null;
            _sourceFilename = sourceFilename;
            _downloadFileManager = new DownloadFileManager();
        }

        /// <summary>
        /// Saves a file to a given destination directory.
        /// </summary>
        /// <param name="destinationDir">The destination directory</param>
        /// <returns>Returns true for success and false for failure.</returns>
        public bool SaveFile(string destinationDir)
        {
            var success = true;
            var sourcePath = _downloadFileManager.GetSourcePath(_sourceFilename);
            if (!Directory.Exists(destinationDir))
            {
                Directory.CreateDirectory(destinationDir);
            }
            // The directory is joined by plain concatenation, so destinationDir must end with a
            // path separator.
            var destinationPath = destinationDir + _sourceFilename;
            var candidatePath = destinationPath;
            while (File.Exists(candidatePath))
            {
                // The candidate is always built from the first destination path, so timestamps
                // never pile up. Every ".csv" in the path gets the timestamp, including one in the
                // directory part.
                candidatePath = destinationPath.Replace(".csv", _downloadFileManager.GetCurrentDateTimeString() + ".csv");
            }
            destinationPath = candidatePath;
            try
            {
                // File.Copy is called without overwrite. Any failure, including a missing source,
                // returns false instead of throwing.
                File.Copy(sourcePath, destinationPath);
            }
            catch (Exception)
            {
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Opens a new tab and displays the source file in it.
        /// </summary>
        /// <returns>Returns true for success and false for failure.</returns>
        public bool ViewFile()
        {
            var success = true;
            var tempSource = _downloadFileManager.GetTempSourceDir();
            if (!Directory.Exists(tempSource))
            {
                var newFolder = Directory.CreateDirectory(tempSource);
                // The temp folder is marked hidden only when it is created here; an existing
                // folder keeps its attributes.
                newFolder.Attributes = FileAttributes.Hidden | FileAttributes.Directory;
            }
            var destinationPath = tempSource + _sourceFilename;
            var candidatePath = destinationPath;
            while (File.Exists(candidatePath))
            {
                candidatePath = destinationPath.Replace(".csv", _downloadFileManager.GetCurrentDateTimeString() + ".csv");
            }
            destinationPath = candidatePath;
            // The data read comes from DownloadFileParser.FilePath; _sourceFilename only names the
            // copy.
            if (ExportFromSourceToDestination(destinationPath))
            {
                if (BaseGlobals.FullFramework)
                {
                    // A wait cursor shows while the default program for .csv files starts.
                    Cursor.Current = Cursors.WaitCursor;
                    System.Diagnostics.Process.Start(destinationPath, null);
                    Cursor.Current = Cursors.Default;
                }
                else
                {
                    Form parentForm = null;
                    // The viewer has no parent form and opens at the screen origin.
                    _fileViewerForm = new FileViewerForm(ref parentForm, new System.Drawing.Point(0, 0), false, false, false, destinationPath);
                    _fileViewerForm.Text = SSMHDStrings.STR("Log File");
                    _fileViewerForm.Show();
                    _fileViewerForm.BringToFront();
                }
            }
            else
            {
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Exports a source file to a destination csv file.
        /// </summary>
        /// <param name="destinationPath">The destination path</param>
        /// <returns>Returns true for success and false for failure.</returns>
        static bool ExportFromSourceToDestination(string destinationPath)
        {
            var success = true;
            try
            {
                // This runs before FilePath and the separator properties are read below.
                DownloadFileParser.GetDataRows();

                var fileTextReader = new StreamReader(DownloadFileParser.FilePath);
                var fileTextWriter = new StreamWriter(destinationPath);
                var rowCounter = 0;

                while (!fileTextReader.EndOfStream)
                {
                    var line = fileTextReader.ReadLine();

                    // The first three rows (counter 0 to 2) are written without the decimal
                    // change. From the fourth row on, with a file separator "." and a culture
                    // separator ",", a value 1.5 becomes 1,5.
                    if (rowCounter > 2 && DownloadFileParser.CultureDecimalSeparator != DownloadFileParser.FileDecimalSeparator)
                    {
                        line = line.Replace(DownloadFileParser.FileDecimalSeparator, DownloadFileParser.CultureDecimalSeparator);
                    }
                    if (DownloadFileParser.CultureListSeparator != DownloadFileParser.FileListSeparator)
                    {
                        // Only separators between two quotes are swapped, so with culture ";" the
                        // text "1","2" becomes "1";"2". Separators inside a quoted value stay as
                        // they are.
                        line = line.Replace("\"" + DownloadFileParser.FileListSeparator + "\"", "\"" + DownloadFileParser.CultureListSeparator + "\"");
                    }
                    fileTextWriter.WriteLine(line);

                    rowCounter++;
                }
                fileTextReader.Close();
                fileTextWriter.Close();
            }
            catch (Exception)
            {
                // Any read or write failure is reported only as false.
                success = false;
            }
            return success;
        }
    }
}
