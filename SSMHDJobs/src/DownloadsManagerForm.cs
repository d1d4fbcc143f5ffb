/*
 * Shows the download log files held by a DownloadFileManager in a two-column list view, and lets
 * the user view a file's report, delete one or all files, restore deleted ones or open the
 * downloads folder. The constructor builds the list view, adds its columns and fills one row per
 * entry in the manager's LogFiles. Key presses, row clicks and context-menu items all lead to the
 * same two helpers, ShowDownloadReportForSelectedFile and DeleteSelectedFile. Each row's Name text
 * with ".csv" appended is the key passed back to the manager, so the displayed name and the file
 * name must stay in step.
 */
using LorvoRa;
using SSMHDLanguage;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace SSMHDJobs
{
    public class DownloadsManagerForm : BaseForm
    {
        /// <summary>
        /// Column 1 of each row holds the file name without ".csv"; the report and delete paths
        /// rebuild the real file name from it.
        /// </summary>
        private CALDAVIOBaseListView _downloadsListView;
        /// <summary>
        /// Supplies the rows, the counts that enable the Restore and Delete-all menu items, and
        /// every delete, undo and path lookup.
        /// </summary>
        private DownloadFileManager _downloadFileManager;
        /// <summary>
        /// Kept in a field so DownloadReportPopupNotice can recognise events from this popup by
        /// comparing the sender.
        /// </summary>
        private DownloadReportPopup _downloadReportPopup;

        public DownloadsManagerForm(ref Form parent, Point pos, bool startIcon, bool taskbar, bool sip) 
            : base(ref parent, pos, startIcon, taskbar, sip)
        {
            // With KeyPreview set, the form's OnKeyDown and OnKeyUp run even while the list view
            // has focus, which is how Enter and Delete reach the handlers.
            base.KeyPreview = true;
            this.Text = SSMHDStrings.STR("Downloads");

            Assembly assembly = Assembly.GetExecutingAssembly();
            base.Icon = new Icon(assembly.GetManifestResourceStream("SSMHDJobs.DataJob.Graphics.download.ico"));
            // A second icon, sized to 16 as scaled by MultiAdjust, is stored in the inherited
            // _iconCE field.
            _iconCE = new Icon(assembly.GetManifestResourceStream("SSMHDJobs.DataJob.Graphics.downloadT.ico"), BaseGlobals.MultiAdjust(16, true, true), BaseGlobals.MultiAdjust(16, true, true));

            // The wait cursor covers column setup and loading of the rows, and is reset at the end
            // of the constructor.
            Cursor.Current = Cursors.WaitCursor;

            _downloadFileManager = new DownloadFileManager();

            _downloadsListView = new CALDAVIOBaseListView(true);
            _downloadsListView.TitleFont = BaseGlobals.MultiAdjust(new Font("Tahoma", 7, FontStyle.Bold), true, true);
            _downloadsListView.RowFont = BaseGlobals.MultiAdjust(new Font("Tahoma", 7, FontStyle.Bold), true, true);
            _downloadsListView.RowBackColors.Add(Color.SeaShell);
            _downloadsListView.RowBackColors.Add(Color.PowderBlue);
            // A left click on a selected row opens its report, while every mouse-down goes to
            // DownloadsListMouseDown, which builds or drops the context menu.
            _downloadsListView.SelectedRowClick += new CALDAVIOBaseListView.ListViewClickEvent(DownloadSelectedRowClick);
            _downloadsListView.DownClick += new CALDAVIOBaseListView.ListViewClickEvent(DownloadsListMouseDown);
            _downloadsListView.Bounds = BaseGlobals.MultiAdjust(5, 8, 224, 280, true, true, true);
            _downloadsListView.AllColumnsLocked = true;

            // Columns must exist before rows are added, because AddRowToListView sizes its item
            // array from Columns.Length and writes indexes 0 and 1.
            AddDownloadsViewColumns();
            SyncDownloadsView();

            this.Controls.Add(_downloadsListView);
            _downloadsListView.Focus();

            // Row 0 is selected only when rows exist; every handler below treats a negative
            // RowSelected as having no selection.
            if (_downloadsListView.NumRows > 0)
            {
                _downloadsListView.RowSelected = 0;
            }

            base.ShowTitleBar = true;

            Cursor.Current = Cursors.Default;
        }
        
        /// <summary>
        /// True once the manager reports at least one deleted file; this is what enables the
        /// "Restore deleted downloads" menu item.
        /// </summary>
        public bool DownloadsDeleted
        {
            get
            {
                if (_downloadFileManager.DeletedFilesCount > 0)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// True while the manager counts at least one file; this enables the "Delete all downloads"
        /// menu item.
        /// </summary>
        public bool DownloadsVisible
        {
            get
            {
                if (_downloadFileManager.FilesCount > 0) return true;
                return false;
            }
        }

        /// <summary>
        /// Left empty so the background is painted into _bitmap inside OnPaint and reaches the
        /// screen with the rest of the form in a single DrawImage.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Background and base painting go into the inherited _bitmap through this Graphics,
            // which is disposed after the bitmap is copied to the screen.
            Graphics g = Graphics.FromImage(_bitmap);
            PaintEventArgs args = new PaintEventArgs(g, e.ClipRectangle);
            base.OnPaintBackground(args);
            base.OnPaint(args);
            e.Graphics.DrawImage(_bitmap, 0, 0);
            g.Dispose();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // Focus returns to the list view after any key, so it receives the next key input.
            if (!_downloadsListView.Focused) _downloadsListView.Focus();
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            // Enter and Delete act on key release; both helpers return early when no row is
            // selected.
            if (e.KeyCode == Keys.Enter)
            {
                ShowDownloadReportForSelectedFile();
            }

            if (e.KeyCode == Keys.Delete)
            {
                DeleteSelectedFile();
            }

            base.OnKeyUp(e);
        }

        private void DownloadSelectedRowClick(object sender, int column, int row, ArrayList details, MouseButtons button)
        {
            if (button == MouseButtons.Left)
            {
                ShowDownloadReportForSelectedFile();
            }
        }

        /// <summary>
        /// A right press builds a fresh menu for the row under the pointer; any other button
        /// disposes it, so a menu exists only after a right press.
        /// </summary>
        private void DownloadsListMouseDown(object sender, int column, int row, ArrayList details, MouseButtons button)
        {
            if (button == MouseButtons.Right)
            {
                AddDownloadsListContextMenu(row);
            }
            else
            {
                RemoveDownloadsListContextMenu();
            }
        }

        /// <summary>
        /// When row is negative the press missed every row, and the menu holds three items (folder,
        /// restore, delete all); on a row, Details and Delete come first, giving five.
        /// </summary>
        private void AddDownloadsListContextMenu(int row)
        {
            if (_downloadsListView.RowsPopupMenu != null)
            {
                RemoveDownloadsListContextMenu();
            }

            MenuItem menuItem = new MenuItem();
            _downloadsListView.RowsPopupMenu = new ContextMenu();

            if (row >= 0)
            {
                menuItem.Text = "&" + SSMHDStrings.STR("Details");
                menuItem.Click += new EventHandler(ContextMenuShowReportClick);
                _downloadsListView.RowsPopupMenu.MenuItems.Add(menuItem);
                
                menuItem = new MenuItem();
                menuItem.Text = "&" + SSMHDStrings.STR("Delete");
                menuItem.Click += new EventHandler(ContextMenuDeleteClick);
                _downloadsListView.RowsPopupMenu.MenuItems.Add(menuItem);

                // A new item is needed here so the folder entry does not overwrite the Delete
                // item; when row is negative the item created above is used for the folder entry.
                menuItem = new MenuItem();
            }

            menuItem.Text = "&" + SSMHDStrings.STR("Open downloads folder");
            menuItem.Click += new EventHandler(ContextMenuOpenLocationClick);
            _downloadsListView.RowsPopupMenu.MenuItems.Add(menuItem);

            menuItem = new MenuItem();
            menuItem.Text = "&" + SSMHDStrings.STR("Restore deleted downloads");
            // Restore and Delete-all are always shown, but stay disabled with no Click handler
            // unless their condition holds.
            menuItem.Enabled = false;
            if (this.DownloadsDeleted)
            {
                menuItem.Enabled = true;
                menuItem.Click += new EventHandler(ContextMenuRestoreClick);
            }
            _downloadsListView.RowsPopupMenu.MenuItems.Add(menuItem);

            menuItem = new MenuItem();
            menuItem.Text = "&" + SSMHDStrings.STR("Delete all downloads");
            menuItem.Enabled = false;
            if (this.DownloadsVisible)
            {
                menuItem.Enabled = true;
                menuItem.Click += new EventHandler(ContextMenuDeleteAllClick);
            }
            _downloadsListView.RowsPopupMenu.MenuItems.Add(menuItem);
        }

        private void RemoveDownloadsListContextMenu()
        {
            if (_downloadsListView.RowsPopupMenu != null)
            {
                _downloadsListView.RowsPopupMenu.Dispose();
                _downloadsListView.RowsPopupMenu = null;
            }
        }

        private void ContextMenuShowReportClick(object sender, EventArgs e)
        {
            ShowDownloadReportForSelectedFile();
        }

        private void ContextMenuDeleteClick(object sender, EventArgs e)
        {
            if (_downloadsListView.RowSelected < 0)
            {
                return;
            }

            DeleteSelectedFile();
        }

        private void ContextMenuOpenLocationClick(object sender, EventArgs e)
        {
            _downloadFileManager.OpenFileLocation();
        }

        private void ContextMenuDeleteAllClick(object sender, EventArgs e)
        {
            // On success the list is emptied; on failure it is left as is and a dialog opens over
            // the form's current bounds.
            if (_downloadFileManager.ClearAllFiles())
            {
                _downloadsListView.ClearAll();
                _downloadsListView.Refresh();
            }
            else
            {
                MessageDlg messageDlg = new MessageDlg(SSMHDStrings.STR("Unable to clear all files"), 4, true, new Rectangle(ActualLocation.X, ActualLocation.Y, Width, Height));
                messageDlg.Text = SSMHDStrings.STR("Failed!");
                messageDlg.Icon = Icon;
                messageDlg.ShowDialog();
            }
        }

        private void ContextMenuRestoreClick(object sender, EventArgs e)
        {
            // Undo returns the restored paths, or null on failure. Each path is reduced to its
            // file name by FileInfo.Name, so "dir\a.csv" becomes "a.csv", and every LogFiles entry
            // with that name gets a new row.
            List<string> restoredFiles = _downloadFileManager.Undo();

            if (restoredFiles == null)
            {
                MessageDlg messageDlg = new MessageDlg(SSMHDStrings.STR("Unable to undo"), 4, true, new Rectangle(ActualLocation.X, ActualLocation.Y, Width, Height));
                messageDlg.Text = SSMHDStrings.STR("Failed!");
                messageDlg.Icon = Icon;
                messageDlg.ShowDialog();
            }
            else
            {
                foreach (string pathWithFilename in restoredFiles)
                {
                    string filename = new FileInfo(pathWithFilename).Name;
                    foreach (CALDAVIOLogFile logFile in _downloadFileManager.LogFiles)
                    {
                        if (filename == logFile.Filename)
                        {
                            AddRowToListView(logFile);
                        }
                    }
                }

                _downloadsListView.Refresh();
            }
        }

        private void AddDownloadsViewColumns()
        {
            // Date is column 0 and Name is column 1; the index 1 is read back by the report and
            // delete paths.
            CALDAVIOBaseListView.ColumnStruct col = new CALDAVIOBaseListView.ColumnStruct(SSMHDStrings.STR("Date"));
            col._width = 50;
            _downloadsListView.AddColumn(col);

            col = new CALDAVIOBaseListView.ColumnStruct(SSMHDStrings.STR("Name"));
            col._width = 173;
            _downloadsListView.AddColumn(col);
        }

        private void AddRowToListView(CALDAVIOLogFile file)
        {
            // The current culture's short date pattern is used with "yyyy" shortened to "yy", so
            // "M/d/yyyy" becomes "M/d/yy"; patterns without "yyyy" stay unchanged.
            string dateFormat = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern;
            dateFormat = dateFormat.Replace("yyyy", "yy"); // always abbreviate year

            string[] items = new string[_downloadsListView.Columns.Length];
            items[0] = file.DownloadDate.ToString(dateFormat);
            // Replace removes every ".csv" in the name, and the reverse lookup appends one ".csv",
            // so the round trip holds only for names that contain ".csv" once, as their ending.
            items[1] = file.Filename.Replace(".csv", "");

            // Files not yet exported are shown in the "bold" row style, exported ones in
            // "regular".
            if (file.Exported)
            {
                _downloadsListView.AddRow(items, "regular");
            }
            else
            {
                _downloadsListView.AddRow(items, "bold");
            }
        }

        private void SyncDownloadsView()
        {
            foreach (CALDAVIOLogFile logFile in _downloadFileManager.LogFiles)
            {
                AddRowToListView(logFile);
            }

            _downloadsListView.Refresh();
        }

        private void ShowDownloadReportForSelectedFile()
        {
            if (_downloadsListView.RowSelected < 0)
            {
                return;
            }

            // The real file name is rebuilt from column 1 plus ".csv" and turned into a path by
            // the manager.
            string filename = _downloadsListView.GetRow(_downloadsListView.RowSelected)[1] + ".csv";

            // The parser reads a static FilePath, so it must be set before GetMetadata is called;
            // a null result means the file could not be read and shows the error dialog.
            DownloadFileParser.FilePath = _downloadFileManager.GetSourcePath(filename);
            DownloadFileMetadata metadata = DownloadFileParser.GetMetadata();

            if (metadata != null)
            {
                _downloadReportPopup = new DownloadReportPopup(this, metadata);
                _downloadReportPopup.DlgBoxEventNotice += new BaseDlgBox.DlgBoxEvent(DownloadReportPopupNotice);
                CreatePopup(_downloadReportPopup, SSMHDStrings.STR("Download Report"), true);
                // The popup is disposed as soon as CreatePopup returns, while the field still
                // refers to it for sender comparison.
                _downloadReportPopup.Dispose();
            }
            else
            {
                MessageDlg messageDlg = new MessageDlg(SSMHDStrings.STR("Failed to read file"), 4, true, base.ActualBounds);
                messageDlg.Text = SSMHDStrings.STR("Error!");
                messageDlg.ShowDialog();
            }
        }

        private void DownloadReportPopupNotice(object sender, BaseDlgBox.DlgBoxResult result)
        {
            if (sender == _downloadReportPopup)
            {
                // Redraws a fixed, scaled region of the form whenever the report popup raises an
                // event.
                Invalidate(BaseGlobals.MultiAdjust(140, 272, 21, 15, true, true, true));

                if (result == BaseDlgBox.DlgBoxResult.OK)
                {
                    // An OK result changes the font of the currently selected row, which is the
                    // row whose report was opened if the selection has not moved.
                    _downloadsListView.ChangeFontForRow(_downloadsListView.RowSelected);
                }
            }
        }

        private void DeleteSelectedFile()
        {
            // The selection is read once, so the same index is used both to find the file name and
            // to remove the row.
            int rowSelected = _downloadsListView.RowSelected;
            if (rowSelected < 0)
            {
                return;
            }

            string filename = _downloadsListView.GetRow(rowSelected)[1] + ".csv";
            // The file is cleared in the manager before its row is removed, because the name is
            // read from that row first.
            _downloadFileManager.ClearFile(filename);
            _downloadsListView.RemoveRow(rowSelected);
            _downloadsListView.Refresh();
        }
    }
}
