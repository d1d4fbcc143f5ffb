using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace LorvoRa
{
    #region BrowseCtrl - a file path box with a browse button
    /// <summary>
    /// A path box with a "..." button at its right. The button opens an open-file dialog, or a
    /// save-file dialog when SaveFile is set, with Filter and Title, starting at FilePath; on OK
    /// the chosen file becomes FilePath. BrowseDialogResults reports every dialog's result with
    /// the file path after it. The constructor's createPrompt makes the save dialog ask before a
    /// new file name is taken (the file will be created); an existing file is never asked about.
    /// </summary>
    public class BrowseCtrl : Control
    {
        #region Inner Classes and delegates
        public delegate void BrowseDialogEvent(DialogResult result, string fileName);
        public event BrowseDialogEvent BrowseDialogResults;
        #endregion

        #region Private Members
        private readonly TextBox _pathBox;
        private readonly CALDAVIOBaseButton _browseBtn;
        private readonly bool _createPrompt;
        #endregion

        #region Constructor
        public BrowseCtrl(bool createPrompt)
        {
            _createPrompt = createPrompt;
            Filter = "";
            Title = "";
            _pathBox = new TextBox();
            _pathBox.BorderStyle = BorderStyle.FixedSingle;
            _browseBtn = new CALDAVIOBaseButton();
            _browseBtn.Text = "...";
            _browseBtn.Click += BrowseClick;
            Controls.Add(_pathBox);
            Controls.Add(_browseBtn);
            Size = new Size(BaseGlobals.MultiAdjust(150, true, true), BaseGlobals.MultiAdjust(20, true, true));
            Font = BaseGlobals.MultiAdjust(new Font("Tahoma", 8f, FontStyle.Regular), true, true);
        }
        #endregion

        #region Public Properties
        /// <summary>Browse with a save-file dialog (a new file name may be given).</summary>
        public bool SaveFile { get; set; }
        /// <summary>The dialog's file type filter ("Text files (*.txt)|*.txt").</summary>
        public string Filter { get; set; }
        /// <summary>The dialog's title.</summary>
        public string Title { get; set; }
        /// <summary>The form the dialog opens over.</summary>
        public Form ParentForLocation { get; set; }

        public string FilePath
        {
            get { return _pathBox.Text; }
            set { _pathBox.Text = value ?? ""; }
        }

        /// <summary>The path cannot be typed; it comes from the dialog only.</summary>
        public bool ReadOnly
        {
            get { return _pathBox.ReadOnly; }
            set { _pathBox.ReadOnly = value; }
        }
        #endregion

        #region Public Methods
        /// <summary>Scrolls the path box so the end of a long path (the file name) shows.</summary>
        public void ScrollToEnd()
        {
            _pathBox.SelectionStart = _pathBox.Text.Length;
            _pathBox.SelectionLength = 0;
            _pathBox.ScrollToCaret();
        }
        #endregion

        #region Layout
        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);
            int btn = Math.Min(Width / 2, Math.Max(Height, BaseGlobals.MultiAdjust(20, true, true)));
            _pathBox.Bounds = new Rectangle(0, 0, Math.Max(1, Width - btn - BaseGlobals.MultiAdjust(2, true, true)), Height);
            _browseBtn.Bounds = new Rectangle(Width - btn, 0, btn, Math.Max(_pathBox.Height, Height));
        }

        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            _pathBox.Font = Font;
            _browseBtn.Font = Font;
            PerformLayout();
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            _browseBtn.Invalidate();
        }
        #endregion

        #region Browse
        private void BrowseClick(object sender, EventArgs e)
        {
            FileDialog dlg;
            if (SaveFile)
            {
                SaveFileDialog save = new SaveFileDialog();
                save.OverwritePrompt = false;
                save.CreatePrompt = _createPrompt;
                dlg = save;
            }
            else
            {
                OpenFileDialog open = new OpenFileDialog();
                open.CheckFileExists = true;
                dlg = open;
            }
            using (dlg)
            {
                dlg.Filter = Filter;
                dlg.Title = Title;
                string path = FilePath;
                if (path.Length > 0)
                {
                    try
                    {
                        string dir = Path.GetDirectoryName(path);
                        if (!string.IsNullOrEmpty(dir) && Directory.Exists(dir))
                            dlg.InitialDirectory = dir;
                        dlg.FileName = Path.GetFileName(path);
                    }
                    catch (ArgumentException)
                    {
                    }
                }
                DialogResult result = ParentForLocation != null ? dlg.ShowDialog(ParentForLocation) : dlg.ShowDialog();
                if (result == DialogResult.OK)
                {
                    FilePath = dlg.FileName;
                    ScrollToEnd();
                }
                if (BrowseDialogResults != null)
                    BrowseDialogResults(result, FilePath);
            }
        }
        #endregion
    }
    #endregion
}
