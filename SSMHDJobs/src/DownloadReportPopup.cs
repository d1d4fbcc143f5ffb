/*
 * Shows a fixed-size popup that describes one downloaded data file and lets the user view it or
 * export it as CSV, Excel or text. The constructor lays out caption and value labels from the
 * metadata, loads format icons sized for the zoom level, builds the export check boxes, folder box
 * and buttons, and picks a starting export folder from the registry or a local default. Painting
 * draws dividers, icons and labels into the base class bitmap. The mouse handlers track a press on
 * one of three view icons and run the matching view action only when the button is released over
 * that icon. The Export button checks the choices, runs each checked exporter in turn, marks the
 * source as exported on success and closes the popup. Close writes the chosen folder back to the
 * registry for the next popup.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using LorvoRa;
using SSMHDLanguage;
using Microsoft.Win32;

namespace SSMHDJobs
{

    /// <summary>
    /// Owner-drawn dialog built on BaseDlgBox: labels and format icons are painted by hand, while
    /// the check boxes, text box and buttons are real WinForms controls.
    /// </summary>
    public class DownloadReportPopup : BaseDlgBox
    {
        /// <summary>
        /// Owner form. Every message dialog casts it to BaseForm to read its ActualBounds, so the
        /// popup must be given a BaseForm.
        /// </summary>
        private Form _parent = null;
        private CALDAVIOBaseLabel _dateLbl;
        private CALDAVIOBaseLabel _dateVarLbl;
        private CALDAVIOBaseLabel _serialNumberLbl;
        private CALDAVIOBaseLabel _serialNumberVarLbl;
        private CALDAVIOBaseLabel _descriptionLbl;
        private CALDAVIOBaseLabel _descriptionVarLbl;
        private CALDAVIOBaseLabel _locationLbl;
        private CALDAVIOBaseLabel _locationVarLbl;
        private CALDAVIOBaseLabel _totalIntervalsLbl;
        private CALDAVIOBaseLabel _totalIntervalsVarLbl;
        private CALDAVIOBaseLabel _firstTimestampLbl;
        private CALDAVIOBaseLabel _firstTimestampVarLbl;
        private CALDAVIOBaseLabel _lastTimestampLbl;
        private CALDAVIOBaseLabel _lastTimestampVarLbl;
        private CALDAVIOBaseLabel _viewLbl;
        private CALDAVIOBaseLabel _chooseFormatLbl;
        private CALDAVIOBaseLabel _exportLbl;
        private CALDAVIOBaseLabel _chooseFormatLocationLbl;
        private Button _exportButton;
        /// <summary>
        /// Design width and height in unscaled units. The constructor scales them with MultiAdjust,
        /// but the label rows still work out their widths from the unscaled WIDTH.
        /// </summary>
        private static readonly int WIDTH = 228;
        private static readonly int HEIGHT = 306;
        /// <summary>
        /// Format icons loaded once in the constructor. DrawFormatIcons draws each of them twice
        /// per paint: on the View row and beside its export check box.
        /// </summary>
        private Bitmap _csvImage;
        private Bitmap _xlsImage;
        private Bitmap _txtImage;
        /// <summary>
        /// Hit areas for the three view icons, in scaled client coordinates. The mouse handlers
        /// test against them, and DrawFormatIcons fills them while pressed.
        /// </summary>
        private Rectangle _csvRect;
        private Rectangle _xlsRect;
        private Rectangle _txtRect;
        /// <summary>
        /// Press state for the view icons. OnMouseDown clears all three before it sets one, so at
        /// most one is true at a time.
        /// </summary>
        private bool _csvPressed;
        private bool _xlsPressed;
        private bool _txtPressed;
        /// <summary>
        /// Set once in the constructor from the COM ProgID lookup and reused by both the view and
        /// export paths, so Excel is not probed again.
        /// </summary>
        private bool _excelInstalled;
        private CALDAVIOBaseCheckBox _exportCsvCheckBox;
        private CALDAVIOBaseCheckBox _exportXlsCheckBox;
        private CALDAVIOBaseCheckBox _exportTxtCheckBox;
        /// <summary>
        /// Filled by BuildFormatStrings before any label uses them: a long date without the
        /// weekday, plus a short date and a 24-hour time that are joined for the timestamps.
        /// </summary>
        private string _longDateFormat;
        private string _shortDateFormat;
        private string _timeFormat;
        /// <summary>
        /// Name of the downloaded file taken from the metadata. Each exporter gets this name with
        /// ".csv" appended, and MarkFileAsExported resolves it through DownloadFileManager.
        /// </summary>
        private string _fileNameOnDisk;
        public delegate void OkCancelEvent(object sender, bool result);
        /// <summary>
        /// Holds the chosen export folder. ExportButtonClick and Close read SelectedPath from here,
        /// not from the text box, which only mirrors it.
        /// </summary>
        private FolderBrowserDialog _browseFolder;
        private IconButton _browseFolderButton;
        private TextBox _browseFolderTextBox;


        /// <summary>
        /// Everything is built here in one pass. The metadata texts are fixed at construction, and
        /// the cursor startY moves down the form so each block sits below the one before it.
        /// </summary>
        public DownloadReportPopup(Form parent, DownloadFileMetadata metadata)
        {
            this._parent = parent;
            Width = BaseGlobals.MultiAdjust(WIDTH, true, true);
            Height = BaseGlobals.MultiAdjust(HEIGHT, true, true);
            ShowTitleBar = true;
            _fileNameOnDisk = metadata.FilenameOnDisk;
            Title = _fileNameOnDisk;
            // Long names are cut to keep the title short. A 40-character name shows its first 28
            // characters plus "...", 31 characters in all.
            if (Title.Length > 28)
                Title = _fileNameOnDisk.Substring(0, 28) + "...";

            // Must run before the labels below, because they format dates with the fields it
            // fills.
            BuildFormatStrings();

            // Build images
            int factor = (int)BaseGlobals.ZoomFactor - 1;
            // Each list holds the small, medium and large variants, indexed by factor. A zoom
            // factor of 1, 2 or 3 picks index 0, 1 or 2; any other zoom value falls outside the
            // three entries.
            ArrayList names = new ArrayList();
            names.Add("SSMHDJobs.DataJob.Graphics.CSVFormatS.png"); // 0
            names.Add("SSMHDJobs.DataJob.Graphics.CSVFormatM.png"); // 1
            names.Add("SSMHDJobs.DataJob.Graphics.CSVFormatL.png"); // 2
            Assembly assembly = Assembly.GetExecutingAssembly();
            Stream stream = assembly.GetManifestResourceStream(((string)names[factor]));
            _csvImage = new Bitmap(stream);
            names.Clear();
            names.Add("SSMHDJobs.DataJob.Graphics.XLSFormatS.png"); // 0
            names.Add("SSMHDJobs.DataJob.Graphics.XLSFormatM.png"); // 1
            names.Add("SSMHDJobs.DataJob.Graphics.XLSFormatL.png"); // 2
            stream = assembly.GetManifestResourceStream(((string)names[factor]));
            _xlsImage = new Bitmap(stream);
            names.Clear();
            names.Add("SSMHDJobs.DataJob.Graphics.TXTFormatS.png"); // 0
            names.Add("SSMHDJobs.DataJob.Graphics.TXTFormatM.png"); // 1
            names.Add("SSMHDJobs.DataJob.Graphics.TXTFormatL.png"); // 2
            stream = assembly.GetManifestResourceStream((string)names[factor]);
            _txtImage = new Bitmap(stream);
            // The bitmaps are kept in fields and redrawn on every paint.
            stream.Close();

            // Build rects
            _csvRect = new Rectangle(134, 171, 20, 20);
            _xlsRect = new Rectangle(161, 171, 20, 20);
            _txtRect = new Rectangle(189, 171, 20, 20);
            _csvRect = BaseGlobals.MultiAdjust(_csvRect, true, true, false);
            _xlsRect = BaseGlobals.MultiAdjust(_xlsRect, true, true, false);
            _txtRect = BaseGlobals.MultiAdjust(_txtRect, true, true, false);

            // Label font title
            Font titleFont = new Font("Tahoma", 8.0f, FontStyle.Bold);
            // Common label font
            Font labelFont = new Font("Tahoma", 8.0f, FontStyle.Regular);

            // Start Y
            int startY = 26;

            // Date
            Graphics g = CreateGraphics();
            // Each row measures its caption in the bold title font. The caption label is the text
            // width plus 4, and the value label takes the rest of the row up to a 10-unit right
            // margin. For example, a caption 30.6 wide gives xOffset 34, a value label at x 44 and
            // a width of 228 - 10 - 34 - 10 = 174.
            SizeF labelSize = g.MeasureString(SSMHDStrings.STR("Date") + ": ", titleFont);
            int xOffset = (int)labelSize.Width + 4;
            _dateLbl = new CALDAVIOBaseLabel(new Rectangle(10, startY, xOffset, 15));
            _dateLbl.Text = SSMHDStrings.STR("Date") + ": ";
            _dateLbl.TextFont = titleFont;
            _dateLbl.TextColor = Color.Black;
            _dateLbl.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleLeft;
            AddLabel(_dateLbl);
            _dateVarLbl = new CALDAVIOBaseLabel(new Rectangle(10 + xOffset, startY, WIDTH - 10 - xOffset - 10, 15));
            _dateVarLbl.Text = metadata.DownloadDate.ToString(_longDateFormat);
            _dateVarLbl.TextFont = labelFont;
            _dateVarLbl.TextColor = Color.Black;
            _dateVarLbl.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleRight;
            AddLabel(_dateVarLbl);

            // Serial number
            startY += 17;
            labelSize = g.MeasureString(SSMHDLanguage.SSMHDStrings.STR("Serial Number") + ": ", titleFont);
            xOffset = (int)labelSize.Width + 4;
            _serialNumberLbl = new CALDAVIOBaseLabel(new Rectangle(10, startY, xOffset, 15));
            _serialNumberLbl.Text = SSMHDLanguage.SSMHDStrings.STR("Serial Number") + ": ";
            _serialNumberLbl.TextFont = titleFont;
            _serialNumberLbl.TextColor = Color.Black;
            _serialNumberLbl.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleLeft;
            AddLabel(_serialNumberLbl);
            _serialNumberVarLbl = new CALDAVIOBaseLabel(new Rectangle(10 + xOffset, startY, WIDTH - 10 - xOffset - 10, 15));
            _serialNumberVarLbl.Text = metadata.SerialNumber;
            _serialNumberVarLbl.TextFont = labelFont;
            _serialNumberVarLbl.TextColor = Color.Black;
            _serialNumberVarLbl.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleRight;
            AddLabel(_serialNumberVarLbl);

            // Description
            startY += 17;
            labelSize = g.MeasureString(SSMHDLanguage.SSMHDStrings.STR("Description") + ": ", titleFont);
            xOffset = (int)labelSize.Width + 4;
            _descriptionLbl = new CALDAVIOBaseLabel(new Rectangle(10, startY, xOffset, 15));
            _descriptionLbl.TextFont = titleFont;
            _descriptionLbl.TextColor = Color.Black;
            _descriptionLbl.Text = SSMHDLanguage.SSMHDStrings.STR("Description") + ": ";
            _descriptionLbl.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleLeft;
            AddLabel(_descriptionLbl);
            _descriptionVarLbl = new CALDAVIOBaseLabel(new Rectangle(10 + xOffset, startY, WIDTH - 10 - xOffset - 10, 15));
            _descriptionVarLbl.Text = metadata.Description;
            _descriptionVarLbl.TextFont = labelFont;
            _descriptionVarLbl.TextColor = Color.Black;
            _descriptionVarLbl.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleRight;
            AddLabel(_descriptionVarLbl);

            // Location
            startY += 17;
            labelSize = g.MeasureString(SSMHDLanguage.SSMHDStrings.STR("Location") + ": ", titleFont);
            xOffset = (int)labelSize.Width + 4;
            _locationLbl = new CALDAVIOBaseLabel(new Rectangle(10, startY, xOffset, 15));
            _locationLbl.Text = SSMHDLanguage.SSMHDStrings.STR("Location") + ": ";
            _locationLbl.TextFont = titleFont;
            _locationLbl.TextColor = Color.Black;
            _locationLbl.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleLeft;
            AddLabel(_locationLbl);
            _locationVarLbl = new CALDAVIOBaseLabel(new Rectangle(10 + xOffset, startY, WIDTH - 10 - xOffset - 10, 15));
            _locationVarLbl.Text = metadata.Location;
            _locationVarLbl.TextFont = labelFont;
            _locationVarLbl.TextColor = Color.Black;
            _locationVarLbl.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleRight;
            AddLabel(_locationVarLbl);

            // Total intervals
            startY += 32;
            labelSize = g.MeasureString(SSMHDLanguage.SSMHDStrings.STR("Total Intervals") + ": ", titleFont);
            xOffset = (int)labelSize.Width + 4;
            _totalIntervalsLbl = new CALDAVIOBaseLabel(new Rectangle(10, startY, xOffset, 15));
            _totalIntervalsLbl.Text = SSMHDLanguage.SSMHDStrings.STR("Total Intervals") + ": ";
            _totalIntervalsLbl.TextFont = titleFont;
            _totalIntervalsLbl.TextColor = Color.Black;
            _totalIntervalsLbl.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleLeft;
            AddLabel(_totalIntervalsLbl);
            _totalIntervalsVarLbl = new CALDAVIOBaseLabel(new Rectangle(10 + xOffset, startY, WIDTH - 10 - xOffset - 10, 15));
            _totalIntervalsVarLbl.Text = metadata.TotalIntervals.ToString() ?? "";
            _totalIntervalsVarLbl.TextFont = labelFont;
            _totalIntervalsVarLbl.TextColor = Color.Black;
            _totalIntervalsVarLbl.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleRight;
            AddLabel(_totalIntervalsVarLbl);

            // First timestamp
            startY += 17;
            labelSize = g.MeasureString(SSMHDLanguage.SSMHDStrings.STR("First Timestamp") + ": ", titleFont);
            xOffset = (int)labelSize.Width + 4;
            _firstTimestampLbl = new CALDAVIOBaseLabel(new Rectangle(10, startY, xOffset, 15));
            _firstTimestampLbl.Text = SSMHDLanguage.SSMHDStrings.STR("First Timestamp") + ": ";
            _firstTimestampLbl.TextFont = titleFont;
            _firstTimestampLbl.TextColor = Color.Black;
            _firstTimestampLbl.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleLeft;
            AddLabel(_firstTimestampLbl);
            _firstTimestampVarLbl = new CALDAVIOBaseLabel(new Rectangle(10 + xOffset, startY, WIDTH - 10 - xOffset - 10, 15));
            // Timestamps join the short date and time patterns with a space, for example "MM/dd/yy
            // HH:mm:ss" under an en-US culture.
            _firstTimestampVarLbl.Text = metadata.FirstIntervalTimestamp.ToString(_shortDateFormat + " " + _timeFormat);
            _firstTimestampVarLbl.TextFont = labelFont;
            _firstTimestampVarLbl.TextColor = Color.Black;
            _firstTimestampVarLbl.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleRight;
            AddLabel(_firstTimestampVarLbl);

            // Last timestamp
            startY += 17;
            labelSize = g.MeasureString(SSMHDLanguage.SSMHDStrings.STR("Last Timestamp") + ": ", titleFont);
            xOffset = (int)labelSize.Width + 4;
            _lastTimestampLbl = new CALDAVIOBaseLabel(new Rectangle(10, startY, xOffset, 15));
            _lastTimestampLbl.Text = SSMHDLanguage.SSMHDStrings.STR("Last Timestamp") + ": ";
            _lastTimestampLbl.TextFont = titleFont;
            _lastTimestampLbl.TextColor = Color.Black;
            _lastTimestampLbl.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleLeft;
            AddLabel(_lastTimestampLbl);
            _lastTimestampVarLbl = new CALDAVIOBaseLabel(new Rectangle(10 + xOffset, startY, WIDTH - 10 - xOffset - 10, 15));
            _lastTimestampVarLbl.Text = metadata.LastIntervalTimestamp.ToString(_shortDateFormat + " " + _timeFormat);
            _lastTimestampVarLbl.TextFont = labelFont;
            _lastTimestampVarLbl.TextColor = Color.Black;
            _lastTimestampVarLbl.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleRight;
            AddLabel(_lastTimestampVarLbl);

            // View
            startY += 32;
            // On the View and Export rows the caption has no colon and only a 2-unit pad. The
            // colon goes on the lighter "(choose format ...)" text that follows.
            labelSize = g.MeasureString(SSMHDLanguage.SSMHDStrings.STR("View"), titleFont);
            xOffset = (int)labelSize.Width + 2;
            _viewLbl = new CALDAVIOBaseLabel(new Rectangle(10, startY, xOffset, 15));
            _viewLbl.Text = SSMHDLanguage.SSMHDStrings.STR("View");
            _viewLbl.TextFont = titleFont;
            _viewLbl.TextColor = Color.Black;
            _viewLbl.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleLeft;
            AddLabel(_viewLbl);
            _chooseFormatLbl = new CALDAVIOBaseLabel(new Rectangle(10 + xOffset, startY, WIDTH - 10 - xOffset - 10, 15));
            _chooseFormatLbl.Text = SSMHDLanguage.SSMHDStrings.STR("(choose format)") + ": ";
            _chooseFormatLbl.TextFont = labelFont;
            _chooseFormatLbl.TextColor = Color.Black;
            _chooseFormatLbl.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleLeft;
            AddLabel(_chooseFormatLbl);

            // Export
            startY += 32;
            labelSize = g.MeasureString(SSMHDLanguage.SSMHDStrings.STR("Export"), titleFont);
            xOffset = (int)labelSize.Width + 2;
            _exportLbl = new CALDAVIOBaseLabel(new Rectangle(10, startY, xOffset, 15));
            _exportLbl.Text = SSMHDLanguage.SSMHDStrings.STR("Export");
            _exportLbl.TextFont = titleFont;
            _exportLbl.TextColor = Color.Black;
            _exportLbl.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleLeft;
            AddLabel(_exportLbl);
            _chooseFormatLocationLbl = new CALDAVIOBaseLabel(new Rectangle(10 + xOffset, startY, WIDTH - 10 - xOffset - 10, 15));
            _chooseFormatLocationLbl.Text = SSMHDLanguage.SSMHDStrings.STR("(choose format & location)") + ": ";
            _chooseFormatLocationLbl.TextFont = labelFont;
            _chooseFormatLocationLbl.TextColor = Color.Black;
            _chooseFormatLocationLbl.TextAlign = CALDAVIOBaseLabel.Alignment.MiddleLeft;
            AddLabel(_chooseFormatLocationLbl);

            // startY becomes 228, the row shared by the three export check boxes.
            startY += 21;

            // Make and add CSV check box
            _exportCsvCheckBox = new CALDAVIOBaseCheckBox(1);
            // The boxes sit at x 40, 94 and 148 and are 15 wide, so each one ends where
            // DrawFormatIcons draws its icon (x 55, 110 and 163).
            _exportCsvCheckBox.Bounds = BaseGlobals.MultiAdjust(40, startY, 15, 15, true, true, false);
            _exportCsvCheckBox.Checked = false;
            Controls.Add(_exportCsvCheckBox);

            // Make and add Excel check box
            _exportXlsCheckBox = new CALDAVIOBaseCheckBox(1);
            _exportXlsCheckBox.Bounds = BaseGlobals.MultiAdjust(94, startY, 15, 15, true, true, false);
            _exportXlsCheckBox.Checked = false;
            Controls.Add(_exportXlsCheckBox);

            // Determine if MS Excel is installed
            Type objApiType; try { objApiType = Type.GetTypeFromProgID("Excel.Application"); } catch (NotImplementedException) { objApiType = null; } // Mono: no COM, so no Excel
            // GetTypeFromProgID returns null for an unregistered ProgID, so both a missing
            // registration and the Mono exception above end up as false here.
            _excelInstalled = objApiType != null;
            // The Excel box stays enabled only when the full framework is present and Excel was
            // found. ExportButtonClick and ViewXlsButtonClick check both conditions again.
            if (!BaseGlobals.FullFramework || !_excelInstalled)
                _exportXlsCheckBox.Enabled = false;

            // Make and add Txt check box
            _exportTxtCheckBox = new CALDAVIOBaseCheckBox(1);
            _exportTxtCheckBox.Bounds = BaseGlobals.MultiAdjust(148, startY, 15, 15, true, true, false);
            _exportTxtCheckBox.Checked = false;
            Controls.Add(_exportTxtCheckBox);

            // Default export folder
            string defaultExportFolder = "";
            // tempDir is the application's folder: the current directory under the full framework,
            // otherwise the folder of the executing module.
            string tempDir = "";

            // Get the default path + retrieve saved path from reg
            if (BaseGlobals.FullFramework)
                tempDir = Directory.GetCurrentDirectory();

            else
            {
                tempDir = Assembly.GetExecutingAssembly().ManifestModule.FullyQualifiedName;
                // The module path is cut at its last backslash, so a module at \Program
                // Files\App\App.exe gives \Program Files\App.
                int slashPos = tempDir.LastIndexOf("\\");
                tempDir = tempDir.Remove(slashPos, tempDir.Length - slashPos);
            }

            // Get saved location val from reg & test
            BaseRegistry reg = new BaseRegistry(BaseGlobals.FullFramework);
            string regValue = reg.GetString(BaseRegistry.HKEY_CURRENT_USER, @"Software\OBDELIN\SS125\Jobs", "ExportDir");
            // A saved folder is used only if it is non-empty and does not contain tempDir. A saved
            // path equal to or inside the application folder is ignored, and the default below is
            // used instead.
            if (!string.IsNullOrEmpty(regValue) && !regValue.Contains(tempDir))
                defaultExportFolder = regValue;
            // Else set it to the default
            else
            {
                // The default sits under the per-user application data folder, switched from
                // Roaming to Local by plain text replacement, with a fixed Exported subfolder that
                // is created if absent. Nothing is created when the base folder itself is missing.
                string localDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                if (localDir.Contains(@"Roaming"))
                    localDir = localDir.Replace(@"Roaming", @"Local");
                if (Directory.Exists(localDir))
                {
                    defaultExportFolder = localDir + "\\Obdelin\\SSMHD\\Exported";
                    if (!Directory.Exists(defaultExportFolder))
                        Directory.CreateDirectory(defaultExportFolder);
                }
            }

            // Create FolderBrowserDIalog & set the folder
            _browseFolder = new FolderBrowserDialog();
            try
            {
                _browseFolder.SelectedPath = defaultExportFolder;
            }
            catch (ArgumentException) // The default export folder doesn't exist -- catching this will keep the default at the root
            {
            }
            catch (PathTooLongException) // The default export folder path is longer than expected -- catching this will keep the default at the root
            {
            }

            // Get folder "button" parameters
            Stream imageStream = Assembly.Load("LorvoRa").GetManifestResourceStream("LorvoRa.graphics.closeFolderT.ico");
            // The folder icon comes from another assembly's embedded resources and is loaded at 16
            // units scaled by MultiAdjust.
            Icon[] icons = new Icon[]
            {
               new Icon(imageStream, BaseGlobals.MultiAdjust(16, true, true), BaseGlobals.MultiAdjust(16, true, true))
            };
            // The text box is 190 by 19 at x 10. The square button follows after a 2-unit gap at x
            // 202 and is 17 units on a side (19 - 2).
            int btnHeight = 19;
            int btnWidth = 190;
            int btnSpace = 2;

            // Make the folder TextBox
            _browseFolderTextBox = new System.Windows.Forms.TextBox();
            _browseFolderTextBox.Font = BaseGlobals.MultiAdjust(labelFont, true, true);
            _browseFolderTextBox.Bounds = BaseGlobals.MultiAdjust(10, startY, btnWidth, btnHeight, true, true, true);
            // The text box starts from whatever SelectedPath holds after the assignment above,
            // including when that assignment was rejected by one of the catches.
            _browseFolderTextBox.Text = _browseFolder.SelectedPath;
            Controls.Add(_browseFolderTextBox);

            // Create the folder button & add its click handler
            _browseFolderButton = new IconButton(icons, null);
            _browseFolderButton.Bounds = BaseGlobals.MultiAdjust(10 + btnWidth + btnSpace, startY, btnHeight - btnSpace, btnHeight - btnSpace, true, true, true);
            _browseFolderButton.BackColor = Color.White;
            _browseFolderButton.HighlightColor = Color.Transparent;
            _browseFolderButton.ShowBorder = false;
            _browseFolderButton.ScaleIcon = false;
            // Clicking opens the folder dialog, and only an OK result updates the text box.
            _browseFolderButton.Click += BrowseFolderBtnClick;
            Controls.Add(_browseFolderButton);

            // Adjust Y
            startY += 17;

            // Export button
            startY += 27;
            // After the 17 + 27 step the button sits at y 272 and is 20 high, inside the 306-unit
            // height. x 68 = (228 - 92) / 2 centres it horizontally.
            _exportButton = new Button();
            _exportButton.Bounds = BaseGlobals.MultiAdjust(68, startY, 92, 20, true, true, false);
            _exportButton.Text = SSMHDLanguage.SSMHDStrings.STR("Export");
            _exportButton.BackColor = Color.LightGray;
            // Fonts for the real WinForms controls go through MultiAdjust, unlike the fonts handed
            // to the owner-drawn labels.
            _exportButton.Font = BaseGlobals.MultiAdjust(labelFont, true, true);
            _exportButton.Click += ExportButtonClick;
            Controls.Add(_exportButton);

            // No title bar dragging in this dialog box.
            DragAbility = DragState.Unable;
        }


        protected override void OnPaint(PaintEventArgs e)
        {
            // Drawing goes into the base class's _bitmap, not into e.Graphics. Dividers come
            // first, then icons and highlights, then labels on top. base.OnPaint runs only after
            // the bitmap is complete, and the Graphics is disposed after it.
            Graphics g = Graphics.FromImage(_bitmap);
            DrawDividers(g);
            DrawFormatIcons(g);
            _dateLbl.OnDraw(g, false);
            _dateVarLbl.OnDraw(g, false);
            _serialNumberLbl.OnDraw(g, false);
            _serialNumberVarLbl.OnDraw(g, false);
            _descriptionLbl.OnDraw(g, false);
            _descriptionVarLbl.OnDraw(g, false);
            _locationLbl.OnDraw(g, false);
            _locationVarLbl.OnDraw(g, false);
            _totalIntervalsLbl.OnDraw(g, false);
            _totalIntervalsVarLbl.OnDraw(g, false);
            _firstTimestampLbl.OnDraw(g, false);
            _firstTimestampVarLbl.OnDraw(g, false);
            _lastTimestampLbl.OnDraw(g, false);
            _lastTimestampVarLbl.OnDraw(g, false);
            _viewLbl.OnDraw(g, false);
            _chooseFormatLbl.OnDraw(g, false);
            _exportLbl.OnDraw(g, false);
            _chooseFormatLocationLbl.OnDraw(g, false);
            base.OnPaint(e);
            g.Dispose();
        }


        protected override void OnMouseDown(MouseEventArgs e)
        {
            // All flags are cleared first, so a press outside every icon leaves none pressed. Only
            // the rect whose state changed is invalidated, which repaints its highlight.
            _csvPressed = _xlsPressed = _txtPressed = false;
            Point mousePoint = new Point(e.X, e.Y);
            if (_csvRect.Contains(mousePoint))
            {
                _csvPressed = true;
                Invalidate(_csvRect);
            }
            else if (_xlsRect.Contains(mousePoint))
            {
                _xlsPressed = true;
                Invalidate(_xlsRect);
            }
            else if (_txtRect.Contains(mousePoint))
            {
                _txtPressed = true;
                Invalidate(_txtRect);
            }
            base.OnMouseDown(e);
        }


        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Ignore mouse moves if any pressed
            if (_csvPressed || _xlsPressed || _txtPressed)
                return;
            // While an icon is held, moves are swallowed, so the base class does not react to them
            // until OnMouseUp clears the flag.
            base.OnMouseMove(e);
        }


        protected override void OnMouseUp(MouseEventArgs e)
        {
            Point mousePoint = new Point(e.X, e.Y);
            // The view action runs only when the button is released inside the same icon that was
            // pressed. For example, pressing on CSV and releasing over XLS clears _csvPressed and
            // opens nothing.
            if (_csvPressed)
            {
                _csvPressed = false;
                Invalidate(_csvRect);
                if (_csvRect.Contains(mousePoint))
                    ViewCsvButtonClick();
            }
            else if (_xlsPressed)
            {
                _xlsPressed = false;
                Invalidate(_xlsRect);
                if (_xlsRect.Contains(mousePoint))
                    ViewXlsButtonClick();
            }
            else if (_txtPressed)
            {
                _txtPressed = false;
                Invalidate(_txtRect);
                if (_txtRect.Contains(mousePoint))
                    ViewTxtButtonClick();
            }
            base.OnMouseUp(e);
        }


        private void DrawDividers(Graphics g)
        {
            // Each divider is a four-line groove in light yellow, dark gray, light gray and light
            // yellow on consecutive rows, for example 98, 99, 100 and 101 for the first one,
            // spanning x 5 to 222. The coordinates are base units handed to BaseGlobals.DrawLine.
            Color color = Color.FromArgb(255, 255, 170);
            BaseGlobals.DrawLine(g, color, 5, 98, 222, 98, false);
            BaseGlobals.DrawLine(g, color, 5, 101, 222, 101, false);
            BaseGlobals.DrawLine(g, color, 5, 164, 222, 164, false);
            BaseGlobals.DrawLine(g, color, 5, 167, 222, 167, false);
            BaseGlobals.DrawLine(g, color, 5, 196, 222, 196, false);
            BaseGlobals.DrawLine(g, color, 5, 199, 222, 199, false);

            color = Color.FromArgb(169, 169, 169);
            BaseGlobals.DrawLine(g, color, 5, 99, 222, 99, false);
            BaseGlobals.DrawLine(g, color, 5, 165, 222, 165, false);
            BaseGlobals.DrawLine(g, color, 5, 197, 222, 197, false);

            color = Color.FromArgb(211, 211, 211);
            BaseGlobals.DrawLine(g, color, 5, 100, 222, 100, false);
            BaseGlobals.DrawLine(g, color, 5, 166, 222, 166, false);
            BaseGlobals.DrawLine(g, color, 5, 198, 222, 198, false);
        }


        private void DrawFormatIcons(Graphics g)
        {
            // The orange fill is drawn before the icons, so it shows around the pressed icon and
            // through its keyed pixels.
            Brush brush = new SolidBrush(Color.FromArgb(0xea, 0xab, 0));
            if (_csvPressed)
                g.FillRectangle(brush, _csvRect);
            if (_xlsPressed)
                g.FillRectangle(brush, _xlsRect);
            if (_txtPressed)
                g.FillRectangle(brush, _txtRect);

            ImageAttributes att = new ImageAttributes();
            // Pixels of exactly RGB (128, 0, 0) in the icon images are treated as transparent.
            att.SetColorKey(Color.FromArgb(128, 0, 0), Color.FromArgb(128, 0, 0));

            // First set: the view icons, 2 units inside their hit rects. The bitmap's own width
            // and height are used, because the images were already chosen for the zoom level.
            Rectangle rect = new Rectangle(BaseGlobals.MultiAdjust(136, true, true), BaseGlobals.MultiAdjust(173, true, true), _csvImage.Width, _csvImage.Height);
            Rectangle rect2 = new Rectangle(BaseGlobals.MultiAdjust(163, true, true), BaseGlobals.MultiAdjust(173, true, true), _xlsImage.Width, _xlsImage.Height);
            Rectangle rect3 = new Rectangle(BaseGlobals.MultiAdjust(191, true, true), BaseGlobals.MultiAdjust(173, true, true), _txtImage.Width, _txtImage.Height);
            g.DrawImage(_csvImage, rect, 0, 0, rect.Width, rect.Height, GraphicsUnit.Pixel, att);
            g.DrawImage(_xlsImage, rect2, 0, 0, rect2.Width, rect2.Height, GraphicsUnit.Pixel, att);
            g.DrawImage(_txtImage, rect3, 0, 0, rect3.Width, rect3.Height, GraphicsUnit.Pixel, att);

            // Second set: the same images on the export row, each just right of its check box.
            rect = new Rectangle(BaseGlobals.MultiAdjust(55, true, true), BaseGlobals.MultiAdjust(226, true, true), _csvImage.Width, _csvImage.Height);
            rect2 = new Rectangle(BaseGlobals.MultiAdjust(110, true, true), BaseGlobals.MultiAdjust(226, true, true), _xlsImage.Width, _xlsImage.Height);
            rect3 = new Rectangle(BaseGlobals.MultiAdjust(163, true, true), BaseGlobals.MultiAdjust(226, true, true), _txtImage.Width, _txtImage.Height);
            g.DrawImage(_csvImage, rect, 0, 0, rect.Width, rect.Height, GraphicsUnit.Pixel, att);
            g.DrawImage(_xlsImage, rect2, 0, 0, rect2.Width, rect2.Height, GraphicsUnit.Pixel, att);
            g.DrawImage(_txtImage, rect3, 0, 0, rect3.Width, rect3.Height, GraphicsUnit.Pixel, att);
        }


        private void BuildFormatStrings()
        {
            DateTimeFormatInfo dateTimeInfo = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat;
            // For en-US this starts as "M/d/yyyy h:mm:ss tt", and the steps below turn it into
            // "MM/dd/yy HH:mm:ss tt". Each widening runs only when the doubled form is absent, so
            // patterns that already use two digits are left alone. A 12-hour "h" or "hh" becomes
            // "HH".
            String format = dateTimeInfo.ShortDatePattern + " " + dateTimeInfo.LongTimePattern;

            // Always swap 2 digit month default - e.g. M - to MM
            if (format.IndexOf("MM") < 0)
                format = format.Replace("M", "MM");

            // Always use 2-digit day - forcing international display - e.g. d - to dd
            if (format.IndexOf("dd") < 0)
                format = format.Replace("d", "dd");

            // Change 4 digit year to 2 digit year
            format = format.Replace("yyyy", "yy");

            // Always use 24-hour clock - forcing international display - e.g. H or h - to HH
            if (format.IndexOf("HH") < 0)
                format = format.Replace("H", "HH");

            // Convert 12h hours to 24h hours
            if (format.IndexOf("hh") < 0)
                format = format.Replace("h", "HH");
            else
                format = format.Replace("hh", "HH");

            // Always use 2-digit minutes and seconds
            if (format.IndexOf("mm") < 0)
                format = format.Replace("m", "mm");
            // Seconds follow the same rule. The time part is then "HH:mm:ss" plus any AM/PM
            // designator, which _timeFormat drops by taking at most 8 characters.
            if (format.IndexOf("ss") < 0)
                format = format.Replace("s", "ss");

            // The long date is the culture's LongDatePattern with the weekday removed in its
            // common forms. For example, en-US "dddd, MMMM d, yyyy" becomes "MMMM d, yyyy". It is
            // not widened like the short format.
            _longDateFormat = dateTimeInfo.LongDatePattern;
            _longDateFormat = _longDateFormat.Replace("dddd, ", "");
            _longDateFormat = _longDateFormat.Replace("dddd ", "");
            _longDateFormat = _longDateFormat.Replace(",dddd", "");
            _longDateFormat = _longDateFormat.Replace("dddd", "");
            // The split is made at the space that joined the two patterns, and the time takes at
            // most 8 characters. With "MM/dd/yy HH:mm:ss tt" that gives "MM/dd/yy" and "HH:mm:ss".
            int split = format.IndexOf(' ');
            // Each space inside the short date pattern moves split one space further; the widening
            // replacements add no spaces, so the count still matches. For example, "d M yyyy" with
            // "H:mm:ss" becomes "dd MM yy HH:mm:ss", and split moves from index 2 to 5 to 8,
            // giving "dd MM yy" and "HH:mm:ss".
            foreach (char c in dateTimeInfo.ShortDatePattern)
                if (c == ' ')
                    split = format.IndexOf(' ', split + 1);
            _shortDateFormat = format.Substring(0, split);
            _timeFormat = format.Substring(split + 1, Math.Min(8, format.Length - split - 1));
        }


        private void ExportButtonClick(object sender, EventArgs e)
        {
            bool csvChecked = _exportCsvCheckBox.Checked;
            bool xlsChecked = _exportXlsCheckBox.Checked;
            bool txtChecked = _exportTxtCheckBox.Checked;
            // Kosmetic string manipulation
            string path = _browseFolder.SelectedPath.StartsWith(@"\\") ? @"\" + _browseFolder.SelectedPath.Substring(1).Replace(@"\\", @"\") : _browseFolder.SelectedPath.Replace(@"\\", @"\");
            // A trailing backslash is ensured, so both the existence check and every exporter
            // receive a folder path ending in "\".
            string newPath = path.EndsWith("\\") ? path : path + "\\";

            // Checks run in order: at least one format, then an existing folder. Either failure
            // returns and leaves the popup open.
            if (!csvChecked && !xlsChecked && !txtChecked)
            {
                // Select at least one format error dialog
                new MessageDlg(SSMHDStrings.STR("Select an export format"), 4, true, ((BaseForm)_parent).ActualBounds)
                {
                    Text = SSMHDStrings.STR("Error!")
                }.ShowDialog();

                return;
            }

            // Check validity of folder
            if (!Directory.Exists(newPath))
            {
                // No folder error dialog
                new MessageDlg(SSMHDStrings.STR("Folder does not exist"), 4, true, ((BaseForm)_parent).ActualBounds)
                {
                    Text = SSMHDStrings.STR("Not found!")
                }.ShowDialog();

                return;
            }

            // Export file
            bool success = false;
            if (csvChecked)
            {
                // Every exporter is given the same ".csv" name of the downloaded file; the output
                // format depends only on the exporter class.
                ExporterToCsv exporter = new ExporterToCsv(_fileNameOnDisk + ".csv");
                success = exporter.SaveFile(newPath);
                if (!success)
                {
                    // Export failed error dialog
                    new MessageDlg(SSMHDStrings.STR("Export failed"), 4, true, ((BaseForm)_parent).ActualBounds)
                    {
                        Text = SSMHDStrings.STR("Failed!")
                    }.ShowDialog();

                    return;
                }
            }
            if (xlsChecked)
            {
                // Unlike the CSV and text branches, the two Excel-unavailable cases below show an
                // error without returning, so a checked text export still runs after them.
                if (BaseGlobals.FullFramework)
                {
                    if (_excelInstalled)
                    {
                        // The wait cursor covers the Excel automation and is reset before any
                        // error dialog.
                        Cursor.Current = Cursors.WaitCursor;
                        ExporterToExcel exporter = new ExporterToExcel(_fileNameOnDisk + ".csv");
                        success = exporter.SaveFile(newPath);
                        Cursor.Current = Cursors.Default;
                        if (!success)
                        {
                            // Export failed error dialog
                            new MessageDlg(SSMHDStrings.STR("Export failed"), 4, true, ((BaseForm)_parent).ActualBounds)
                            {
                                Text = SSMHDStrings.STR("Failed!")
                            }.ShowDialog();

                            return;
                        }
                    }
                    else
                    {
                        // No Excel error dialog
                        new MessageDlg(SSMHDStrings.STR("No version of Excel was found"), 4, true, ((BaseForm)_parent).ActualBounds)
                        {
                            Text = SSMHDStrings.STR("Error!")
                        }.ShowDialog();
                    }
                }
                else
                {
                    // No Excel error dialog
                    new MessageDlg(SSMHDStrings.STR("Export to Excel not supported on this device"), 4, true, ((BaseForm)_parent).ActualBounds)
                    {
                        Text = SSMHDStrings.STR("Error!")
                    }.ShowDialog();
                }
            }
            if (txtChecked)
            {
                ExporterToCALDAVIOLog exporter = new ExporterToCALDAVIOLog(_fileNameOnDisk + ".csv");
                success = exporter.SaveFile(newPath);
                if (!success)
                {
                    // Export failed error dialog
                    new MessageDlg(SSMHDStrings.STR("Export failed"), 4, true, ((BaseForm)_parent).ActualBounds)
                    {
                        Text = SSMHDStrings.STR("Failed!")
                    }.ShowDialog();

                    return;
                }
            }

            // success is false when no exporter ran, for example when only Excel was checked and
            // it was unavailable. The popup then closes without marking the file or showing a
            // success message.
            if (success)
            {
                MarkFileAsExported();

                // Success dialog
                new MessageDlg(SSMHDStrings.STR("Export successful!"), 6, true, ((BaseForm)_parent).ActualBounds, 2500, 170, 62)
                {
                    Text = SSMHDStrings.STR("Success") + "..."
                }.ShowDialog();
            }

            // Closing goes through the override below, which saves the folder to the registry.
            Close();
        }


        /// <summary>
        /// Called by ExportButtonClick only after at least one save has succeeded.
        /// </summary>
        public void MarkFileAsExported()
        {
            DownloadFileManager dfm = new DownloadFileManager();

            // The marker path is the source path with ".csv" removed; Replace removes every
            // occurrence, not just the extension.
            string strSourceLocation = dfm.GetSourcePath(_fileNameOnDisk).Replace(".csv", "");

            // The marker is created with fixed short content only when it does not exist yet, so
            // an existing marker keeps its content.
            if (!File.Exists(strSourceLocation))
            {
                StreamWriter sw = new StreamWriter(strSourceLocation);
                sw.Write("3.0e       ");
                sw.Close();

            }

            FileInfo fi = new FileInfo(strSourceLocation);
            // Setting Attributes replaces all existing attributes with Hidden alone.
            fi.Attributes = FileAttributes.Hidden;
        }


        private void ViewCsvButtonClick()
        {
            // Viewing needs no folder: the CSV exporter is built from the same ".csv" name and
            // asked to show the file. Its result is not checked here, unlike the Excel and text
            // views.
            ExporterToCsv ex = new ExporterToCsv(_fileNameOnDisk + ".csv");
            ex.ViewFile();
        }


        private void ViewXlsButtonClick()
        {
            // The same platform and Excel checks as the export path. The wait cursor is reset on
            // both the failure and success paths.
            if (!BaseGlobals.FullFramework)
            {
                // No Excel error dialog
                new MessageDlg(SSMHDStrings.STR("Export to Excel not supported on this device"), 4, true, ((BaseForm)_parent).ActualBounds)
                {
                    Text = SSMHDStrings.STR("Error!")
                }.ShowDialog();

                return;
            }
            if (_excelInstalled)
            {
                Cursor.Current = Cursors.WaitCursor;
                ExporterToExcel eToExcel = new ExporterToExcel(_fileNameOnDisk + ".csv");
                if (!eToExcel.ViewFile())
                {
                    Cursor.Current = Cursors.Default;

                    // View failed error dialog
                    new MessageDlg(SSMHDStrings.STR("View failed"), 4, true, ((BaseForm)_parent).ActualBounds)
                    {
                        Text = SSMHDStrings.STR("Failed!")
                    }.ShowDialog();
                }
                Cursor.Current = Cursors.Default;
            }
            else
            {
                // No Excel error dialog
                new MessageDlg(SSMHDStrings.STR("No version of Excel was found"), 4, true, ((BaseForm)_parent).ActualBounds)
                {
                    Text = SSMHDStrings.STR("Failed!")
                }.ShowDialog();
            }

        }


        private void ViewTxtButtonClick()
        {
            ExporterToCALDAVIOLog exporter = new ExporterToCALDAVIOLog(_fileNameOnDisk + ".csv");
            // A false ViewFile result is reported with an error dialog; nothing else changes.
            if (!exporter.ViewFile())
            {
                // No text file error dialog
                new MessageDlg(SSMHDStrings.STR("View failed"), 4, true, ((BaseForm)_parent).ActualBounds)
                {
                    Text = SSMHDStrings.STR("Failed!")
                }.ShowDialog();
            }
        }

        public override void Close()
        {
            BaseRegistry reg = new BaseRegistry(BaseGlobals.FullFramework);
            // Whatever folder is selected at close, even one never used for export, is written
            // under the current user's key. The next popup reads it back in its constructor,
            // subject to the application-folder check there.
            reg.SetString(BaseRegistry.HKEY_CURRENT_USER, @"Software\OBDELIN\SS125\Jobs", "ExportDir", _browseFolder.SelectedPath);

            base.Close();
        }

        private void BrowseFolderBtnClick(object sender, EventArgs e)
        {
            // Cancelling leaves both SelectedPath and the text box unchanged. Typing into the text
            // box does not change SelectedPath.
            if (_browseFolder.ShowDialog() == DialogResult.OK)
                _browseFolderTextBox.Text = _browseFolder.SelectedPath;
        }
    }
}
