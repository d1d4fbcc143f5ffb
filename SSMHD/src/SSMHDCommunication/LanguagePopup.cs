/*
 * Lets the user pick the interface language. The combo is filled from SSMHDStrings.LanguageNames,
 * with the registered language preselected. OK is enabled only when the selection differs from
 * that language or when the "(no languages found)" placeholder is shown. OK registers the choice
 * and loads it into both SSMHDStrings and LorvoRa's BaseStrings. Cancel restores the translation
 * files path captured at construction.
 */
namespace SSMHDCommunication
{
	using LorvoRa;
	using SSMHDLanguage;
	using System;
	using System.Collections;
	using System.Drawing;
	using System.Windows.Forms;

	public class LanguagePopup : BaseDlgBox
	{
		private Button _okBtn;
		private Button _cancelBtn;
		private CALDAVIOBaseComboBox _languageCombo;
		private string _currentLanguage;
		private string _prevFilesPath;
		/// <summary>
		/// Index of the registered language in the combo: -1 if its name is not listed, 0 when the
		/// placeholder is the only item.
		/// </summary>
		private int _currentIndex;
		private Rectangle _browseRect;
		private Form _parent;
		/// <summary>
		/// True when the placeholder item is shown; it lets OK apply even though the index has not
		/// changed.
		/// </summary>
		private bool _noFilesFound;
		private Point _location;

		public LanguagePopup(ref Form parent)
		{
			this._parent = parent;
			this._location = ((BaseForm) this._parent).ActualLocation;
			base.Width = BaseGlobals.MultiAdjust(200, true, true);
			base.Height = BaseGlobals.MultiAdjust(0x6c, true, true);
			this._browseRect = BaseGlobals.MultiAdjust(0x8d, 0x33, 0x26, 12, true, true, false);
			base.Title = SSMHDStrings.STR("Language");
			base.ShowTitleBar = true;
			base.DragAbility = DragState.DragNowhere;
			Font font = BaseGlobals.MultiAdjust(new Font("Tahoma", 8f, FontStyle.Bold), true, true);
			this._noFilesFound = false;
			this._okBtn = new Button();
			this._okBtn.Font = font;
			this._okBtn.Text = SSMHDStrings.STR("OK");
			this._okBtn.BackColor = Color.FromArgb(0xd3, 0xd3, 0xd3);
			this._okBtn.Bounds = BaseGlobals.MultiAdjust(0x23, 0x4e, 0x3a, 0x12, true, true, false);
			this._okBtn.Click += new EventHandler(this.OkBtnClick);
			// OK starts disabled; PopulateLanguageCombo may enable it when the placeholder is
			// shown.
			this._okBtn.Enabled = false;
			base.Controls.Add(this._okBtn);
			this._languageCombo = new CALDAVIOBaseComboBox();
			this._languageCombo.Bounds = BaseGlobals.MultiAdjust(20, 30, 160, 0x13, true, true, false);
			this._languageCombo.SelectedIndexChanged += new CALDAVIOBaseComboBox.CALDAVIOBaseComboEvent(this.LanguageIndexChanged);
			this._languageCombo.Font = font;
			this._languageCombo.ReadOnly = true;
			// Must run after _okBtn exists, because filling the combo sets SelectedIndex and may
			// enable the OK button.
			this.PopulateLanguageCombo();
			base.Controls.Add(this._languageCombo);
			// Snapshot taken so Cancel can put the translation files path back as it was when the
			// dialog opened.
			this._prevFilesPath = SSMHDStrings.TranslationLanguageFilesPath;
			this._cancelBtn = new Button();
			this._cancelBtn.Font = font;
			this._cancelBtn.Text = SSMHDStrings.STR("Cancel");
			this._cancelBtn.BackColor = Color.FromArgb(0xd3, 0xd3, 0xd3);
			this._cancelBtn.Bounds = BaseGlobals.MultiAdjust(0x6c, 0x4e, 0x3a, 0x12, true, true, false);
			this._cancelBtn.Click += new EventHandler(this.CancelBtnClick);
			base.Controls.Add(this._cancelBtn);
		}

		private void CancelBtnClick(object sender, EventArgs e)
		{
			SSMHDStrings.RegisterTranslationLanguageFilesPath(this._prevFilesPath);
			this.Close();
		}

		private void LanguageIndexChanged(object sender, EventArgs e)
		{
			// For example, with the registered language at index 2, picking 0 enables OK and
			// picking 2 again disables it; the placeholder always enables it.
			if ((this._currentIndex != this._languageCombo.SelectedIndex) || (this._languageCombo.Text == "(no languages found)"))
			{
				this._okBtn.Enabled = true;
			}
			else
			{
				this._okBtn.Enabled = false;
			}
		}

		private void OkBtnClick(object sender, EventArgs e)
		{
			// Nothing is reloaded when the registered language is reselected. With the
			// placeholder, its text is what gets registered and loaded.
			if ((this._currentIndex != this._languageCombo.SelectedIndex) || this._noFilesFound)
			{
				this._currentIndex = this._languageCombo.SelectedIndex;
				SSMHDStrings.RegisterLanguage(this._languageCombo.Text);
				SSMHDStrings.LoadLanguage(this._languageCombo.Text);
				LorvoRa.Language.BaseStrings.LoadLanguage(this._languageCombo.Text);
			}
			this.Close();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// Restores the scaled 200 x 0x6c (108) size if anything changed it before drawing.
			if ((base.Width != BaseGlobals.MultiAdjust(200, true, true)) || (base.Height != BaseGlobals.MultiAdjust(0x6c, true, true)))
			{
				base.Width = BaseGlobals.MultiAdjust(200, true, true);
				base.Height = BaseGlobals.MultiAdjust(0x6c, true, true);
			}
			e.Graphics.DrawImage(_bitmap, 0, 0);
			base.OnPaint(e);
		}

		private void PopulateLanguageCombo()
		{
			this._languageCombo.Items.Clear();
			ArrayList languageNames = SSMHDStrings.LanguageNames;
			// The registered language is converted to its foreign name, because the combo lists
			// LanguageNames and the match below is by exact string.
			this._currentLanguage = SSMHDStrings.GetForeignName(SSMHDStrings.RegisteredLanguage);
			this._currentIndex = -1;
			for (int i = 0; i < languageNames.Count; i++)
			{
				this._languageCombo.AddItem((string) languageNames[i]);
				if (this._currentLanguage == ((string) languageNames[i]))
				{
					this._currentIndex = i;
				}
			}
			this._noFilesFound = false;
			// The placeholder is added only in a translation build with no language names, and it
			// becomes the selected item at index 0.
			if (SSMHDStrings.TranslationBuild && (SSMHDStrings.LanguageNames.Count == 0))
			{
				this._languageCombo.AddItem("(no languages found)");
				this._currentIndex = 0;
				this._noFilesFound = true;
			}
			// May be -1 when the registered language's name is not among the listed names.
			this._languageCombo.SelectedIndex = this._currentIndex;
			// Rechecks the selected text so OK is enabled and the flag set whenever the
			// placeholder ends up selected.
			if (this._languageCombo.Text == "(no languages found)")
			{
				this._okBtn.Enabled = true;
				this._noFilesFound = true;
			}
		}

		/// <summary>
		/// Exposes the index of the language applied last, so callers can read the state after the
		/// dialog closes.
		/// </summary>
		public int CurrentIndex
		{
			get
			{
				return this._currentIndex;
			}
		}

		public bool NoFilesFound
		{
			get
			{
				return this._noFilesFound;
			}
		}
	}
}
