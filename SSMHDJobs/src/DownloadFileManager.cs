using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;


namespace SSMHDJobs
{

    /// <summary>
    /// Manages the downloaded log files and the deletion and undo of them.
    /// </summary>
    public class DownloadFileManager
    {
        private string _downloadDirectory;
        private string _markedForDeleteDirectory;
        private List<CALDAVIOLogFile> _logFiles;
        private Stack<List<FileAction>> _undoStack;
        
        /// <summary>
        /// Instantiates a new FileManager instance.
        /// </summary>
        public DownloadFileManager()
        {
            string currDir = "";

            if (LorvoRa.BaseGlobals.FullFramework)
            {
                currDir = Directory.GetCurrentDirectory();
            }
            else
            {
                currDir = Assembly.GetExecutingAssembly().ManifestModule.FullyQualifiedName;

                // This strips the module file name, leaving only its folder. For example,
                // C:\App\CALDAVIO.exe becomes C:\App.
                int index = currDir.LastIndexOf(@"\");

                currDir = currDir.Remove(index, currDir.Length - index);
            }

            _markedForDeleteDirectory = currDir + @"\deleted\";

            string downloadDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

            // This points downloads at the local (non-roaming) application data folder, so the
            // logs stay on this machine and are not copied with a roaming profile.
            if (downloadDir.Contains("Roaming"))
            {
                downloadDir = downloadDir.Replace("Roaming", "Local");
            }

            // The fallback under the executable's folder is used only when the per-user
            // application data folder is missing.
            _downloadDirectory = Directory.Exists(downloadDir) ? downloadDir + @"\Obdelin\SSMHD\Downloads\" : currDir + @"\Downloads\";

            if (!Directory.Exists(_downloadDirectory))
            {
                try
                {
                    Directory.CreateDirectory(_downloadDirectory);
                }
                catch
                {
                    // If the downloads folder cannot be created, the files are scanned directly in
                    // the program folder, with no trailing separator.
                    _downloadDirectory = currDir;
                }
            }

            _logFiles = new List<CALDAVIOLogFile>();
            _undoStack = new Stack<List<FileAction>>();
            // The files are listed before the purge runs. The purge only touches the
            // marked-for-delete folder, so this order does not change what is listed.
            DiscoverAndSortFiles();
            // Deletions from the previous session are removed for good here, so undo only works
            // for deletions made since start-up.
            PurgeMarkedForDelete();
        }


        /// <summary>
        /// The list of download files sorted by date.
        /// </summary>
        public List<CALDAVIOLogFile> LogFiles
        {
            get { return _logFiles; }
        }


        /// <summary>
        /// Gets the count of files discovered in the download directory.
        /// </summary>
        public int FilesCount
        {
            get { return _logFiles.Count; }
        }


        /// <summary>
        /// The count of deleted files that can currently be undone.
        /// </summary>
        public int DeletedFilesCount
        {
            get { return _undoStack.Count; }
        }


        /// <summary>
        /// Discovers and adds newly found files in the downloads directory
        /// </summary>
        private void DiscoverFiles()
        {
            List<CALDAVIOLogFile> discoveredFiles = new List<CALDAVIOLogFile>();

            foreach (string file in Directory.GetFiles(_downloadDirectory, "*.csv"))
            {
                FileInfo info = new FileInfo(file);

                // Each .csv may have a companion file with the same name minus ".csv". Its
                // presence is what marks the log as exported.
                string sourcePath = file.Replace(".csv", "");

                discoveredFiles.Add(new CALDAVIOLogFile(file, info.Name, info.CreationTime, File.Exists(sourcePath)));
            }

            foreach (CALDAVIOLogFile file in discoveredFiles)
            {
                bool isTracked = false;

                // Matching is by file name only. A tracked entry keeps its old metadata even if
                // the file on disk was replaced.
                foreach (CALDAVIOLogFile logFile in LogFiles)
                {
                    if (logFile.Filename == file.Filename)
                    {
                        isTracked = true;
                    }
                }

                if (!isTracked)
                {
                    // Newly found files are appended at the end, not placed by date, so after a
                    // rescan the list may no longer be in date order.
                    LogFiles.Add(file);
                }
            }

            //
            // Remove non existent
            //
            for (int i = 0; i < LogFiles.Count; i++)
            {
                bool exists = false;
                
                var file = LogFiles[i];
                
                foreach (CALDAVIOLogFile disFile in discoveredFiles)
                {
                    if (file.Filename == disFile.Filename)
                    {
                        exists = true;
                    }
                }

                if (!exists)
                {
                    LogFiles.Remove(file);
                    // This steps back because Remove shifts the later entries down into the
                    // current index.
                    i--;
                }
            }
        }


        /// <summary>
        /// All downloaded log files are documented and sorted by date.
        /// </summary>
        private void DiscoverAndSortFiles()
        {
            LogFiles.Clear();

            string[] downloadedFiles = Directory.GetFiles(_downloadDirectory, "*.csv");

            // The list is sorted by creation time. Two files with the exact same creation time
            // share a key, so only the first one enumerated is listed.
            SortedList<DateTime, string> sortedFiles = new SortedList<DateTime, string>();

            foreach (string filePath in downloadedFiles)
            {
                DateTime downloadDate = File.GetCreationTime(filePath);

                if (!sortedFiles.ContainsKey(downloadDate))
                {
                    sortedFiles.Add(downloadDate, filePath);
                }
            }

            foreach (KeyValuePair<DateTime, string> pair in sortedFiles)
            {
                string filePath = pair.Value;

                // If there is no separator, LastIndexOfAny gives -1, the index becomes 0, and the
                // whole path is used as the name. Mono joins the folder and name with '/'.
                int startIndex = filePath.LastIndexOfAny(new[] { '\\', '/' }) + 1;

                string filename = filePath.Substring(startIndex, filePath.Length - startIndex);

                DateTime downloadDate = pair.Key;
                bool isExported = File.Exists(filePath.Replace(".csv", ""));

                LogFiles.Add(new CALDAVIOLogFile(filePath, filename, downloadDate, isExported));
            }

            sortedFiles.Clear();
        }


        /// <summary>
        /// Adds newly found files in the download file directory to the LogFiles List and removes those no longer present.
        /// </summary>
        public void RediscoverFiles()
        {
            DiscoverFiles();
        }


        /// <summary>
        /// Removes all log files in the downloaded directoy by moving them to
        /// the markedForDelete directory.
        /// </summary>
        /// <returns>
        /// True if all files in the download directory have been moved to the markForDelete directory or no files exist.
        /// False if one or more files were unable to be moved.
        /// </returns>
        public bool ClearAllFiles()
        {
            Cursor.Current = Cursors.WaitCursor;
            CheckDirHidden(_markedForDeleteDirectory);

            //
            // Track moved files
            //
            List<FileAction> movedFiles = new List<FileAction>();

            bool filesCleared = false;

            // Each log and its companion file are moved as one batch, so one undo restores every
            // file moved by this call.
            foreach (CALDAVIOLogFile file in LogFiles)
            {
                string srcFilename = file.Filename;
                string srcPath = file.Fullpath;

                string destFilename = srcFilename.Replace(".csv", "");
                string destinationPath = srcPath.Replace(".csv", "");

                if (File.Exists(srcPath))
                {
                    //
                    // Move source file
                    //
                    if (!MoveFile(srcFilename, srcPath, movedFiles))
                    {
                        // Files moved before a failure stay in the marked-for-delete folder, and
                        // their actions are not pushed onto the undo stack.
                        return false;
                    }

                    filesCleared = true;

                    //
                    // Move destination file
                    //
                    if (File.Exists(destinationPath))
                    {
                        bool isMoved = MoveFile(destFilename, destinationPath, movedFiles);

                        if (!isMoved)
                        {
                            return false;
                        }
                    }
                }
            }

            //
            // Maintain file list for undo operation
            //
            if (filesCleared)
            {
                // Nothing is pushed when no file existed, so DeletedFilesCount only counts
                // undoable batches.
                _undoStack.Push(movedFiles);
            }

            // The list is cleared even for entries whose file was already gone from disk.
            LogFiles.Clear();

            Cursor.Current = Cursors.Default;

            return true;
        }


        /// <summary>
        /// Moves a specified file to the markedForDelete directory.
        /// </summary>
        /// <param name="filename">File name including extension of specified file.</param>
        /// <returns>True if file moved or does not exist. False if file not moved successfully.</returns>
        public bool ClearFile(string filename)
        {
            CheckDirHidden(_markedForDeleteDirectory);

            //
            // Track moved files
            //
            List<FileAction> movedFiles = new List<FileAction>();
            
            bool fileCleared = false;

            for (int i = 0; i < LogFiles.Count; i++)
            {
                CALDAVIOLogFile file = LogFiles[i];
                
                // Only the first entry with this name is handled, and only if its file still
                // exists. Otherwise the method returns true with nothing pushed.
                if (file.Filename == filename && File.Exists(file.Fullpath))
                {
                    //
                    // Os paths
                    //
                    string srcPath = file.Fullpath;
                    string destPath = srcPath.Replace(".csv", "");

                    //
                    // Image paths
                    //
                    string srcImageFilename = filename.Replace(".csv", "");
                    // destPath already has no ".csv", so this replace leaves it unchanged. It is
                    // still the companion file's path.
                    string destImageFilepath = destPath.Replace(".csv", "");

                    //
                    // Source file
                    //
                    if (!MoveFile(filename, srcPath, movedFiles))
                    {
                        return false;
                    }

                    // The entry is dropped as soon as the log itself has moved, even if moving the
                    // companion file then fails.
                    LogFiles.Remove(file);

                    fileCleared = true;

                    //
                    // Destination file
                    //
                    if (File.Exists(destImageFilepath))
                    {
                        if (!MoveFile(srcImageFilename, destImageFilepath, movedFiles))
                        {
                            return false;
                        }
                    }

                    break;
                }
            }

            if (fileCleared)
            {
                _undoStack.Push(movedFiles);
            }
            
            return true;
        }


        /// <summary>
        /// Removes all files within the marked for delete directory.
        /// Files that cannot be removed are left in place.
        /// </summary>
        private void PurgeMarkedForDelete()
        {
            Cursor.Current = Cursors.WaitCursor;
            CheckDirHidden(_markedForDeleteDirectory);

            // Companion files are deleted alongside their .csv. A companion whose .csv is gone is
            // not matched by this pattern.
            string[] deletedFiles = Directory.GetFiles(_markedForDeleteDirectory, "*.csv");

            // The first failing delete ends the purge. Any remaining files wait for the next
            // start.
            try
            {
                foreach (string file in deletedFiles)
                {
                    string srcFilePath = file.Replace(".csv", "");

                    if (File.Exists(srcFilePath))
                    {
                        File.Delete(srcFilePath);
                    }

                    File.Delete(file);
                }

                deletedFiles = Directory.GetFiles(_markedForDeleteDirectory, "*.log");

                foreach (string file in deletedFiles)
                {
                    File.Delete(file);
                }

            }
            catch (Exception)
            {

            }

            Cursor.Current = Cursors.Default;
        }


        /// <summary>
        /// Checks if given directory exists, and if not create directory and mark as hidden.
        /// </summary>
        /// <param name="dir">Directory to check if it exist.</param>
        private static void CheckDirHidden(string dir)
        {
            if (!Directory.Exists(dir))
            {
                DirectoryInfo di = Directory.CreateDirectory(dir);
                // The folder is hidden only when this method creates it. An existing folder keeps
                // its attributes.
                di.Attributes = FileAttributes.Hidden | FileAttributes.Directory;
            }
        }


        /// <summary>
        /// Returns _day_month_year_hour-minute-second of current time.
        /// Add this to filename to give it a unique name.
        /// </summary>
        public string GetCurrentDateTimeString()
        {
            DateTime dt = DateTime.Now;
            // Fields are not zero-padded. For 5 March 2024 at 09:07:03 the result is
            // "_5_3_2024_9-7-3". Two calls in the same second give the same suffix.
            string date = "_" + dt.Day + "_" + dt.Month + "_" + dt.Year;
            string time = "_" + dt.Hour + "-" + dt.Minute + "-" + dt.Second;

            return date + time;
        }


        /// <summary>
        /// Moves the given file from its current directory into the markForDelete directory.
        /// </summary>
        /// <param name="filename">The name of the file including extension.</param>
        /// <param name="filepath">The full path of given file including filename and extension.</param>
        /// <param name="fileActions">If successful, the FileAction object will be appended to the list.</param>
        /// <returns>True if file is moved successfully.</returns>
        internal bool MoveFile(string filename, string filepath, List<FileAction> fileActions)
        {
            string location = _markedForDeleteDirectory + filename;

            // A name clash with an earlier deletion is avoided by adding the time suffix before
            // ".csv". A companion file without ".csv" gets the suffix at the end of its name.
            if (File.Exists(location))
            {
                location = location.Contains(".csv")
                    ? location.Replace(".csv", GetCurrentDateTimeString() + ".csv")
                    : location + GetCurrentDateTimeString();
            }

            try
            {
                File.Move(filepath, location);

                FileAction action = new FileAction()
                {
                    OldName = filepath,
                    NewName = location,
                };

                // The action is recorded only after the move succeeds, so undo never tries to
                // restore a file that was never moved.
                fileActions.Add(action);
            }
            catch (Exception)
            {
                return false;
            }


            return true;
        }


        /// <summary>
        /// Moves the file for the given FileAction back to its source directory.
        /// </summary>
        /// <param name="fileAction">The FileAction which to move files.</param>
        /// <returns>The path the file was moved back to. An empty string if there was an error.</returns>
        internal string MoveFileBack(FileAction fileAction)
        {
            string srcName = fileAction.OldName;

            // If a file now occupies the original path, the restored file gets a time-suffixed
            // name, so it does not overwrite the new file.
            if (File.Exists(srcName))
            {
                srcName = srcName.Replace(".csv", GetCurrentDateTimeString() + ".csv");
            }

            try
            {
                // When the moved file is gone, nothing is moved, but the path is still returned as
                // if restored.
                if (File.Exists(fileAction.NewName))
                {
                    File.Move(fileAction.NewName, srcName);
                }
            }
            catch (Exception)
            {
                return "";
            }
            
            return srcName;
        }


        /// <summary>
        /// Opens the location of the log files in windows explorer (elsewhere, the desktop's file manager).
        /// </summary>
        public void OpenFileLocation()
        {
            System.Diagnostics.Process.Start(Environment.OSVersion.Platform == PlatformID.Win32NT ? "explorer.exe" : "xdg-open", _downloadDirectory);
        }
        

        /// <summary>
        /// Will return the most recently deleted files to their original location.
        /// </summary>
        /// <returns>
        /// A List of the filenames that were moved back.
        /// Null if some files could not be moved back.
        /// </returns>
        public List<string> Undo()
        {
            List<string> movedFiles = new List<string>();

            if (_undoStack.Count != 0)
            {
                // The batch is popped before it is restored, so a partly failed undo cannot be
                // retried.
                List<FileAction> fileActions = _undoStack.Pop();

                Cursor.Current = Cursors.WaitCursor;

                foreach (FileAction fileAction in fileActions)
                {
                    string srcName = MoveFileBack(fileAction);
                    
                    if (string.IsNullOrEmpty(srcName))
                    {
                        // Any failure returns null. Files restored before the failure stay
                        // restored.
                        movedFiles = null;
                        break;
                    }
                    
                    movedFiles.Add(srcName);
                }
                
                Cursor.Current = Cursors.Default;

                // This rescan picks up the restored files, appending them to the end of the list.
                DiscoverFiles();
            }
            
            return movedFiles;
        }


        /// <summary>
        /// Used to get the source file given the filename of the downloaded log file.
        /// </summary>
        /// <param name="sourceFilename">The filename of the export csv which can be viewed in explorer.</param>
        /// <returns>The full path of the file within the download directory.</returns>
        public string GetSourcePath(string sourceFilename)
        {
            // The download folder path ends with a separator, so the name is appended directly.
            // The program-folder fallback has no trailing separator.
            return _downloadDirectory + sourceFilename;
        }


        /// <summary>
        /// Gets the directory where temp files are kept.
        /// </summary>
        /// <returns>The markedFordelete directory.</returns>
        public string GetTempSourceDir()
        {
            return _markedForDeleteDirectory;
        }
    }


    /// <summary>
    /// Represents a Move file operation to be used in undo.
    /// </summary>
    internal class FileAction
    {
        /// <summary>
        /// The old filename. The name of the file before it was moved.
        /// </summary>
        public string OldName { get; set; }


        /// <summary>
        /// The new filename. The name of the file after it was moved.
        /// </summary>
        public string NewName { get; set; }
    }
}
