/*
 * Lets the user browse folders and choose a file name that matches a chosen type filter. The
 * constructor splits the filter into parallel description and pattern arrays, builds the controls
 * and starts in the process's current directory. Setting FileName before the window loads can move
 * that folder and fill in the name. OnLoad and every later change of folder or type rebuild the
 * list through Fill. OkClick resolves the typed name against the current folder: a folder name
 * opens that folder, and a file name gets the type's extension when it has none, is stored in
 * _fileName and closes the window with OK. The three labels are drawn in OnPaint instead of being
 * child controls.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace LorvoRa
{
    #region OpenSaveDialog - the library's file picker window
    /// <summary>
    /// A file picker in the library's window: the current folder, a list of its sub-folders
    /// ([name], [..] for the parent) and of the files the filter matches, a name box and the
    /// filter's types. A folder is opened with a double click (or OK with its name typed); OK
    /// with a file name closes with DialogResult.OK and FileName the full path, the filter's
    /// extension added when the name has none. Setting FileName before ShowDialog picks the
    /// starting folder (and name): a folder path starts in that folder with an empty name.
    /// </summary>
    public class OpenSaveDialog : BaseForm
    {
        #region Private Members
        /// <summary>
        /// _descriptions and _patterns run in parallel and are indexed by the type combo's
        /// SelectedIndex.
        /// </summary>
        private readonly string[] _descriptions;
        private readonly string[] _patterns;
        private readonly ListBox _list;
        private readonly CALDAVIOBaseTextBox _nameBox;
        private readonly CALDAVIOBaseComboBox _typeCombo;
        private readonly CALDAVIOBaseButton _okBtn;
        private readonly CALDAVIOBaseButton _cancelBtn;
        private readonly CALDAVIOBaseLabel _folderLbl;
        private readonly CALDAVIOBaseLabel _nameLbl;
        private readonly CALDAVIOBaseLabel _typeLbl;
        /// <summary>
        /// The folder being listed; relative names from the list or the name box are resolved
        /// against it.
        /// </summary>
        private string _dir;
        /// <summary>
        /// Holds the caller's raw value until OK replaces it with the resolved full path.
        /// </summary>
        private string _fileName = "";
        #endregion

        #region Constructor
        public OpenSaveDialog(ref Form parent, Point pos, bool startIcon, bool taskbar, bool sip, string filter)
            : base(ref parent, pos, startIcon, taskbar, sip)
        {
            // The filter is "description|pattern|description|pattern...".
            string[] parts = (filter ?? "").Split('|');
            List<string> desc = new List<string>(), pats = new List<string>();
            // Reads the parts in pairs and drops a trailing odd part: "Text|*.txt|All|*.*" gives
            // descriptions [Text, All] and patterns [*.txt, *.*], while "Text" alone gives no
            // pair.
            for (int i = 0; i + 1 < parts.Length; i += 2)
            {
                desc.Add(parts[i]);
                pats.Add(parts[i + 1]);
            }
            // The fallback keeps at least one pattern, so index 0 is always valid for the combo
            // and for Fill.
            if (pats.Count == 0)
            {
                desc.Add("*.*");
                pats.Add("*.*");
            }
            _descriptions = desc.ToArray();
            _patterns = pats.ToArray();
            _dir = Environment.CurrentDirectory;

            Font font = new Font("Tahoma", 8f, FontStyle.Regular);
            Font scaled = BaseGlobals.MultiAdjust(font, true, true);
            BackColor = CALDAVIOColors._FormBackground;

            _folderLbl = new CALDAVIOBaseLabel(new Rectangle(4, 2, 228, 14)) { TextFont = font, TextColor = Color.White, ShowDots = true, TextAlign = CALDAVIOBaseLabel.Alignment.MiddleLeft };
            _nameLbl = new CALDAVIOBaseLabel(new Rectangle(4, 222, 40, 18)) { TextFont = font, TextColor = Color.White, Text = LorvoRa.Language.BaseStrings.STR("Name:"), TextAlign = CALDAVIOBaseLabel.Alignment.MiddleLeft };
            _typeLbl = new CALDAVIOBaseLabel(new Rectangle(4, 246, 40, 18)) { TextFont = font, TextColor = Color.White, Text = LorvoRa.Language.BaseStrings.STR("Type:"), TextAlign = CALDAVIOBaseLabel.Alignment.MiddleLeft };
            // The labels are registered with AddLabel and painted in OnPaint; only the list, boxes
            // and buttons are added to Controls.
            AddLabel(_folderLbl);
            AddLabel(_nameLbl);
            AddLabel(_typeLbl);

            _list = new ListBox();
            _list.Font = scaled;
            _list.IntegralHeight = false;
            _list.BackColor = Color.White;
            _list.ForeColor = Color.Black;
            _list.Bounds = BaseGlobals.MultiAdjust(4, 18, 228, 198, true, true, true);
            _list.SelectedIndexChanged += ListSelectedIndexChanged;
            _list.DoubleClick += ListDoubleClick;
            Controls.Add(_list);

            _nameBox = new CALDAVIOBaseTextBox();
            _nameBox.Font = scaled;
            _nameBox.Bounds = BaseGlobals.MultiAdjust(46, 222, 186, 18, true, true, true);
            Controls.Add(_nameBox);

            _typeCombo = new CALDAVIOBaseComboBox();
            _typeCombo.Font = scaled;
            _typeCombo.ReadOnly = true;
            foreach (string d in _descriptions)
                _typeCombo.AddItem(d);
            _typeCombo.Bounds = BaseGlobals.MultiAdjust(46, 246, 186, 18, true, true, true);
            // The index is set before TypeChanged is attached, so Fill doesn't run during
            // construction, when _dir and the list are only half set up.
            _typeCombo.SelectedIndex = 0;
            _typeCombo.SelectedIndexChanged += TypeChanged;
            Controls.Add(_typeCombo);

            Font btnFont = BaseGlobals.MultiAdjust(new Font("Tahoma", 8f, FontStyle.Bold), true, true);
            _okBtn = new CALDAVIOBaseButton();
            _okBtn.MaxWidth = BaseGlobals.MultiAdjust(100, true, true);
            _okBtn.GrowDirection = CALDAVIOBaseButton.Grow.Right;
            _okBtn.Font = btnFont;
            _okBtn.Text = LorvoRa.Language.BaseStrings.STR("OK");
            _okBtn.Bounds = BaseGlobals.MultiAdjust(4, 276, 60, 18, true, true, true);
            _okBtn.Click += OkClick;
            Controls.Add(_okBtn);

            _cancelBtn = new CALDAVIOBaseButton();
            _cancelBtn.MaxWidth = BaseGlobals.MultiAdjust(100, true, true);
            _cancelBtn.GrowDirection = CALDAVIOBaseButton.Grow.Left;
            _cancelBtn.Font = btnFont;
            _cancelBtn.Text = LorvoRa.Language.BaseStrings.STR("Cancel");
            _cancelBtn.Bounds = BaseGlobals.MultiAdjust(172, 276, 60, 18, true, true, true);
            _cancelBtn.Click += CancelClick;
            Controls.Add(_cancelBtn);

            // With no AcceptButton, Enter in the name box is handled by NameBoxKeyPress.
            AcceptButton = null;
            _nameBox.KeyPress += NameBoxKeyPress;
        }
        #endregion

        #region Public Properties
        /// <summary>The chosen file's full path; set it first to pick the starting folder and name.</summary>
        public string FileName
        {
            get { return _fileName; }
            set
            {
                // null is stored as ""; an empty or whitespace-only value leaves the folder and
                // name box unchanged.
                _fileName = value ?? "";
                string v = _fileName.Trim();
                if (v.Length == 0)
                    return;
                if (Directory.Exists(v))
                {
                    _dir = Path.GetFullPath(v);
                    _nameBox.Text = "";
                    return;
                }
                try
                {
                    // For "docs\a.txt" the folder becomes the full path of "docs" when it exists,
                    // and the name becomes "a.txt" either way; invalid path characters throw
                    // ArgumentException, which clears the name.
                    string dir = Path.GetDirectoryName(v);
                    if (!string.IsNullOrEmpty(dir) && Directory.Exists(dir))
                        _dir = Path.GetFullPath(dir);
                    _nameBox.Text = Path.GetFileName(v);
                }
                catch (ArgumentException)
                {
                    _nameBox.Text = "";
                }
            }
        }
        #endregion

        #region Folder listing
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The list is first built on load, so a FileName set before ShowDialog is already
            // reflected.
            Fill();
        }

        /// <summary>Lists the current folder: [..], the sub-folders, then the files the selected type matches.</summary>
        private void Fill()
        {
            _folderLbl.Text = _dir;
            _list.BeginUpdate();
            _list.Items.Clear();
            try
            {
                // "[..]" is added only when the folder has a parent, so a root shows none.
                if (Directory.GetParent(_dir) != null)
                    _list.Items.Add("[..]");
                List<string> dirs = new List<string>(Directory.GetDirectories(_dir));
                dirs.Sort(StringComparer.CurrentCultureIgnoreCase);
                foreach (string d in dirs)
                    _list.Items.Add("[" + Path.GetFileName(d) + "]");
                List<string> files = new List<string>();
                // Math.Max guards against a SelectedIndex of -1 when nothing is selected.
                string patterns = _patterns[Math.Max(0, _typeCombo.SelectedIndex)];
                // A type may hold several ';'-separated patterns, such as "*.jpg;*.jpeg"; a file
                // matched by more than one pattern is listed once.
                foreach (string p in patterns.Split(';'))
                    foreach (string f in Directory.GetFiles(_dir, p.Trim()))
                        if (!files.Contains(f))
                            files.Add(f);
                files.Sort(StringComparer.CurrentCultureIgnoreCase);
                foreach (string f in files)
                    _list.Items.Add(Path.GetFileName(f));
            }
            catch (Exception ex)
            {
                // IO, access and bad-path errors leave whatever was listed before the failure; any
                // other exception propagates.
                if (!(ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException))
                    throw;
            }
            _list.EndUpdate();
            Invalidate();
        }

        private static bool IsFolderItem(string item)
        {
            return item.StartsWith("[") && item.EndsWith("]");
        }

        private void Open(string folderItem)
        {
            // Strips the surrounding brackets, so "[..]" gives ".." and "[src]" gives "src".
            string name = folderItem.Substring(1, folderItem.Length - 2);
            string target = name == ".." ? Directory.GetParent(_dir).FullName : Path.Combine(_dir, name);
            // If the target no longer exists, the folder and list stay as they are.
            if (Directory.Exists(target))
            {
                _dir = target;
                Fill();
            }
        }

        private void ListSelectedIndexChanged(object sender, EventArgs e)
        {
            string item = _list.SelectedItem as string;
            // Selecting a file copies its name into the box; selecting a folder leaves the box
            // unchanged.
            if (item != null && !IsFolderItem(item))
                _nameBox.Text = item;
        }

        private void ListDoubleClick(object sender, EventArgs e)
        {
            string item = _list.SelectedItem as string;
            if (item == null)
                return;
            // Double-clicking a folder opens it; double-clicking a file accepts it just as OK
            // does.
            if (IsFolderItem(item))
                Open(item);
            else
                OkClick(sender, e);
        }

        private void TypeChanged(object sender, EventArgs e)
        {
            Fill();
        }
        #endregion

        #region Buttons
        private void NameBoxKeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r')
            {
                // Marking the key handled stops the Enter character from reaching the text box.
                e.Handled = true;
                OkClick(sender, e);
            }
        }

        private void OkClick(object sender, EventArgs e)
        {
            string name = _nameBox.Text.Trim();
            // With no name typed, OK opens a selected folder and does nothing otherwise.
            if (name.Length == 0)
            {
                string item = _list.SelectedItem as string;
                if (item != null && IsFolderItem(item))
                    Open(item);
                return;
            }
            // A rooted name is used as typed; any other name is taken relative to the current
            // folder.
            string path = Path.IsPathRooted(name) ? name : Path.Combine(_dir, name);
            // A name that resolves to a folder navigates there and clears the box instead of
            // closing.
            if (Directory.Exists(path))
            {
                _dir = Path.GetFullPath(path);
                _nameBox.Text = "";
                Fill();
                return;
            }
            if (Path.GetExtension(path).Length == 0)
            {
                // The extension comes from the first pattern of the selected type: with
                // "*.txt;*.log", "notes" becomes "notes.txt". The pattern "*.*" gives ".*", which
                // contains '*', and "*" gives "", so in both cases nothing is added.
                string pattern = _patterns[Math.Max(0, _typeCombo.SelectedIndex)].Split(';')[0].Trim();
                string ext = Path.GetExtension(pattern);
                if (ext.Length > 1 && ext.IndexOf('*') < 0)
                    path += ext;
            }
            // The file's existence is not checked, so the path may name a new file.
            _fileName = path;
            DialogResult = DialogResult.OK;
            Close();
        }

        private void CancelClick(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }
        #endregion

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // The labels are drawn after the base paint so they appear over the form background.
            _folderLbl.OnDraw(e.Graphics, true);
            _nameLbl.OnDraw(e.Graphics, true);
            _typeLbl.OnDraw(e.Graphics, true);
        }
    }
    #endregion
}
