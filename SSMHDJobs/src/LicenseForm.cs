/*
 * Shows the licensed features read from `License.Instance` as a two-column grid of labels, and
 * applies a new license from a text file the user picks. The constructor builds the buttons, file
 * browser and label list and restores the last file path from the current-user registry. `OnPaint`
 * draws everything into the off-screen `_bitmap`, and on its first run adds the child controls.
 * `UpgradeBtnClick` scans the file for a line whose serial number matches this sensor, sends its
 * hex-decoded bytes with `LicensedSensorFeaturesWriteMsg`, then re-reads the license and rebuilds
 * the labels. `OnClosing` writes the chosen path back to the registry.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Drawing.Text;
using System.Collections.Generic;

using LorvoRa;
using LorvoRa.Time;
using SSMHDCommunication;

namespace SSMHDJobs
{
	public class LicenseForm : BaseGroupForm
	{
		private CALDAVIOBaseButton _closeBtn;
		private CALDAVIOBaseButton _upgradeBtn;
		private Font _font;
		private BrowseCtrl _browseUpgrade;
		/// <summary>
		/// Labels built by `SetLabels`, registered with the base form by `AddLabels` and drawn by
		/// `OnPaint`; they are rebuilt after a successful upgrade.
		/// </summary>
		private List<CALDAVIOBaseLabel> _lfFormLabels;
		/// <summary>
		/// Side selectors passed to `FormatLabel`: `LEFT` gives a left-aligned caption column,
		/// `RIGHT` a right-aligned value column.
		/// </summary>
		private const int RIGHT				=	0;
		private const int LEFT				=	1;
		/// <summary>
		/// X of left-column labels; `SetLabels` lowers it to 12 just before adding the "License
		/// File" caption.
		/// </summary>
		private int XLEFT					=	17;
		private const int XRIGHT			=	110;
		private const int YTOP				=	16;
		private const int YADJUST			=	13;
		public PortalsPanel _portals;
		bool _loaded;

		
		public LicenseForm(ref Form parent, Point pos, bool startIcon, bool taskbar, bool sip)
			: base (ref parent, pos, startIcon, taskbar, sip)
		{
			ShowTitleBar = true;
			UseBackgroundImageInBoxes = true;
			BorderColor = Color.FromArgb(85, 85, 85);
			Assembly assembly = Assembly.GetExecutingAssembly();
			Icon = new Icon(assembly.GetManifestResourceStream("SSMHDJobs.ToolsJob.Graphics.license.ico"));
			// Second icon, a square sized by `MultiAdjust` of 16.
			_iconCE = new Icon(assembly.GetManifestResourceStream("SSMHDJobs.ToolsJob.Graphics.licenseT.ico"), BaseGlobals.MultiAdjust(YTOP), BaseGlobals.MultiAdjust(YTOP));

			Text = SSMHDLanguage.SSMHDStrings.STR("Licensed Features");

			_font = BaseGlobals.MultiAdjust(new Font("Tahoma", 8, FontStyle.Bold));

			_portals = new PortalsPanel(new Rectangle(95, 299, 49, 13));
			_portals.ShowBackgroundImage = true;
			_portals.AddPortal("Portal7", new Point(2, 2), false);
			_portals.AddPortal("Portal8", new Point(21, 2), true);
			_portals.AddPortal("Portal9", new Point(39, 2), false);
			
			_closeBtn = new CALDAVIOBaseButton();
			_closeBtn.MaxWidth = BaseGlobals.MultiAdjust(200);
			_closeBtn.GrowDirection = CALDAVIOBaseButton.Grow.LEFT;
			_closeBtn.Text = SSMHDLanguage.SSMHDStrings.STR("Close");
			_closeBtn.Font = _font;
			_closeBtn.Bounds = BaseGlobals.MultiAdjust(3, 276, 54, 17, true, true, true);
			_closeBtn.BackColor = Color.LightGray;
			_closeBtn.Click += new EventHandler(CloseBtnClick);

			// One framed box around the feature grid.
			GroupBoxes = new Rectangle[] {
				new Rectangle(10, 10, 215, 210)
			};
			GroupColors[0] = Color.Black;


			_browseUpgrade = new BrowseCtrl(false);
			_browseUpgrade.ReadOnly = true;
			_browseUpgrade.SaveFile = true;
			// The file dialog lists only .txt files.
			_browseUpgrade.Filter = SSMHDLanguage.SSMHDStrings.STR("CALDAVIO Configuration Files") + " (*.txt)|*.txt";
			_browseUpgrade.Bounds = BaseGlobals.MultiAdjust(15, 245, 138, 20, true, true, true);
			_browseUpgrade.Font = _font;

			_upgradeBtn = new CALDAVIOBaseButton();
			_upgradeBtn.MaxWidth = BaseGlobals.MultiAdjust(200);
			_upgradeBtn.GrowDirection = CALDAVIOBaseButton.Grow.RIGHT;
			_upgradeBtn.Text = SSMHDLanguage.SSMHDStrings.STR("Apply");
			_upgradeBtn.Font = _font;
			_upgradeBtn.Bounds = BaseGlobals.MultiAdjust(158, 245, 63, 19, true, true, true);
			_upgradeBtn.BackColor = Color.LightGray;
			_upgradeBtn.Click += new EventHandler(UpgradeBtnClick);

			SetLabels();
			AddLabels();

			BaseRegistry reg = new BaseRegistry(BaseGlobals.FullFramework);
			// Restores the path saved by `OnClosing`, so the last chosen license file is offered
			// again; `ScrollToEnd` keeps the file name end visible.
			_browseUpgrade.FilePath = reg.GetString((uint)BaseRegistry.KeyTypes.CurrentUser, @"Software\OBDELIN\SS125\Tools", "LicenseFile");
			_browseUpgrade.ScrollToEnd();
		} 
		public bool LoadFailure { get; set; }

		private void CloseBtnClick(object sender, EventArgs e)
		{
			Close();
		}
		private void AddLabels()
		{
			foreach (CALDAVIOBaseLabel lable in _lfFormLabels)
				AddLabel(lable);
		}
		private void SetLabels()
		{
			LicenseForm form = this;

			List<CALDAVIOBaseLabel> labels = new List<CALDAVIOBaseLabel>();
			// Each row is a caption/value pair sharing one y offset; 2.5 is the header row, and
			// values 4.0 to 14.0 are one row each.
			labels.Add(FormatLabel(String.Format("{0}:", SSMHDLanguage.SSMHDStrings.STR("Serial Number")), 0.0, LicenseForm.LEFT));
			// Trailing and embedded NUL characters are trimmed from the stored serial for display
			// only.
			labels.Add(FormatLabel(SSMHDCommunication.License.Instance.SerialNumber.Trim('\0'), 0.0, LicenseForm.RIGHT));
			labels.Add(FormatLabel(String.Format("{0}:", SSMHDLanguage.SSMHDStrings.STR("License Date")), 1.0, LicenseForm.LEFT));
			// Shown as year/month/day, e.g. 2020/3/5, with no zero padding.
			labels.Add(FormatLabel(String.Format("{0}/{1}/{2}", SSMHDCommunication.License.Instance.LicenseDate.Year, SSMHDCommunication.License.Instance.LicenseDate.Month, SSMHDCommunication.License.Instance.LicenseDate.Day), 1.0, LicenseForm.RIGHT));
			labels.Add(FormatLabel(SSMHDLanguage.SSMHDStrings.STR("Feature"), 2.5, LicenseForm.LEFT));
			labels.Add(FormatLabel(SSMHDLanguage.SSMHDStrings.STR("Status"), 2.5, LicenseForm.RIGHT));
			labels.Add(FormatLabel(SSMHDLanguage.SSMHDStrings.STR("Lanes"), 4.0, LicenseForm.LEFT));
			labels.Add(FormatLabel(String.Format("{0}", SSMHDCommunication.License.Instance.MaxLanesAllowed), 4.0, LicenseForm.RIGHT));
			labels.Add(FormatLabel(SSMHDLanguage.SSMHDStrings.STR("Dual Beam Speed"), 5.0, LicenseForm.LEFT));
			labels.Add(FormatLabel(SSMHDCommunication.License.Instance.DualBeamSpeedAllowed ? SSMHDLanguage.SSMHDStrings.STR("On") : SSMHDLanguage.SSMHDStrings.STR("Off"), 5.0, LicenseForm.RIGHT));
			labels.Add(FormatLabel(SSMHDLanguage.SSMHDStrings.STR("Full Beam Width"), 6.0, LicenseForm.LEFT));
			labels.Add(FormatLabel(SSMHDCommunication.License.Instance.FullBeamwidthAllowed ? SSMHDLanguage.SSMHDStrings.STR("On") : SSMHDLanguage.SSMHDStrings.STR("Off"), 6.0, LicenseForm.RIGHT));
			labels.Add(FormatLabel(SSMHDLanguage.SSMHDStrings.STR("Event Data"), 7.0, LicenseForm.LEFT));
			labels.Add(FormatLabel(SSMHDCommunication.License.Instance.EventDataAllowed ? SSMHDLanguage.SSMHDStrings.STR("On") : SSMHDLanguage.SSMHDStrings.STR("Off"), 7.0, LicenseForm.RIGHT));
			labels.Add(FormatLabel(SSMHDLanguage.SSMHDStrings.STR("Approaches"), 8.0, LicenseForm.LEFT));
			labels.Add(FormatLabel(SSMHDCommunication.License.Instance.ApproachesAllowed ? SSMHDLanguage.SSMHDStrings.STR("On") : SSMHDLanguage.SSMHDStrings.STR("Off"), 8.0, LicenseForm.RIGHT));
			labels.Add(FormatLabel(SSMHDLanguage.SSMHDStrings.STR("Class Bins"), 9.0, LicenseForm.LEFT));
			labels.Add(FormatLabel(String.Format("{0}", SSMHDCommunication.License.Instance.MaxClassBinsAllowed), 9.0, LicenseForm.RIGHT));
			labels.Add(FormatLabel(SSMHDLanguage.SSMHDStrings.STR("Speed Bins"), 10.0, LicenseForm.LEFT));
			labels.Add(FormatLabel(String.Format("{0}", SSMHDCommunication.License.Instance.SpeedBinsAllowed), 10.0, LicenseForm.RIGHT));
			labels.Add(FormatLabel(SSMHDLanguage.SSMHDStrings.STR("Direction Bins"), 11.0, LicenseForm.LEFT));
			labels.Add(FormatLabel(SSMHDCommunication.License.Instance.DirectionBinsAllowed ? SSMHDLanguage.SSMHDStrings.STR("On") : SSMHDLanguage.SSMHDStrings.STR("Off"), 11.0, LicenseForm.RIGHT));
			labels.Add(FormatLabel(SSMHDLanguage.SSMHDStrings.STR("Headway"), 12.0, LicenseForm.LEFT));
			labels.Add(FormatLabel(SSMHDCommunication.License.Instance.HeadwayAlllowed ? SSMHDLanguage.SSMHDStrings.STR("On") : SSMHDLanguage.SSMHDStrings.STR("Off"), 12.0, LicenseForm.RIGHT));
			labels.Add(FormatLabel(SSMHDLanguage.SSMHDStrings.STR("Gap"), 13.0, LicenseForm.LEFT));
			labels.Add(FormatLabel(SSMHDCommunication.License.Instance.GapAllowed ? SSMHDLanguage.SSMHDStrings.STR("On") : SSMHDLanguage.SSMHDStrings.STR("Off"), 13.0, LicenseForm.RIGHT));
			labels.Add(FormatLabel(SSMHDLanguage.SSMHDStrings.STR("85% Speed"), 14.0, LicenseForm.LEFT));
			labels.Add(FormatLabel(SSMHDCommunication.License.Instance.EightyFivePercentAllowed ? SSMHDLanguage.SSMHDStrings.STR("On") : SSMHDLanguage.SSMHDStrings.STR("Off"), 14.0, LicenseForm.RIGHT));
			form._lfFormLabels = labels;

			XLEFT = 12;
			// Offset 16.4 places this caption at y = 16 + 13 * 16.4 = 229, just above the file
			// browser at y 245.
			_lfFormLabels.Add(FormatLabel(SSMHDLanguage.SSMHDStrings.STR("License File"), (double)16.4, LicenseForm.LEFT));

		}
		/// <summary>
		/// Builds one grid label: y = 16 + 13 * `yOffset`, truncated, e.g. 2.5 gives 48. Left
		/// labels start at `XLEFT` and are 125 wide; right labels span x 85 to 217. The two columns
		/// overlap and are kept apart only by left or right text alignment.
		/// </summary>
		private CALDAVIOBaseLabel FormatLabel(string name, double yOffset, int side)
		{
			CALDAVIOBaseLabel temp;
			if (side == LicenseForm.LEFT)
				temp = new CALDAVIOBaseLabel(new Rectangle(XLEFT, (int)(16 + (13 * yOffset)), (int)125.0, YTOP));
			else
				temp = new CALDAVIOBaseLabel(new Rectangle(85, (int)(16 + (13 * yOffset)), 132, YTOP));

			temp.TextFont = new Font("Tahoma", 8, FontStyle.Bold);
			temp.TextColor = Color.White;
			temp.Text = name.Trim();
			temp.TextAlign = side == LicenseForm.LEFT ? CALDAVIOBaseLabel.Alignment.LEFT_TOP : CALDAVIOBaseLabel.Alignment.RIGHT_TOP;
			return temp;
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			BaseRegistry reg = new BaseRegistry(BaseGlobals.FullFramework);
			// Saves the path even when it is empty, so clearing the field also clears the
			// remembered file.
			reg.SetString((uint)BaseRegistry.KeyTypes.CurrentUser, @"Software\OBDELIN\SS125\Tools", "LicenseFile", _browseUpgrade.FilePath);
			base.OnClosing(e);
		}

		/// <summary>
		/// An empty path does nothing. Lines are read in order and only the first one whose serial
		/// equals the sensor's is acted on; the loop then ends whether the write succeeds, fails or
		/// the user declines an older license. Any line that fails to parse stops the whole scan
		/// with an error, even if a later line would match.
		/// </summary>
		private void UpgradeBtnClick(object sender, EventArgs e)
		{
			bool found = false;
			if (_browseUpgrade.FilePath.Length > 0)
			{
				string filePath = _browseUpgrade.FilePath;
				StreamReader reader;
				try
				{
					reader = new StreamReader(filePath);
				}
				catch (Exception)
				{
					new MessageDlg("Error opening file", MessageDlg.DLGTYPES.OKAY, true, ActualBounds)
					{
						Text = "Error",
						Icon = Icon,
					}.ShowDialog();
					return;
				}

				while (!reader.EndOfStream)
				{
					string SerialNumber, DateString, HexString;
					byte[] LicenseData;
					bool oldVersion = false;
					try
					{
						string Scan =  reader.ReadLine();
						// Line layout: 16-char serial at 0, a separator, a 10-char date at 17, a
						// separator, then hex from 28. Lines shorter than 28 characters throw here
						// and end in "Error parsing file".
						SerialNumber = Scan.Substring(0,16);
						DateString = Scan.Substring(17,10);
						HexString = Scan.Substring(28);
						// Two hex digits per byte: "0AFF" gives {0x0A, 0xFF}. With an odd digit
						// count the last `Substring(i,2)` throws, which reports a parse error.
						LicenseData = new byte[HexString.Length / 2];
						int i = 0;
						int j = 0;
						while (i < HexString.Length)
						{
							LicenseData[j] = Byte.Parse(HexString.Substring(i,2), System.Globalization.NumberStyles.HexNumber);
							i = i + 2;
							j++;
						}
						// Called inside the try, so a malformed date is also reported as a parse
						// error.
						oldVersion = IsOldVersion(DateString);
					}
					catch(Exception)
					{
						new MessageDlg("Error parsing file", MessageDlg.DLGTYPES.OKAY, true, ActualBounds)
						{
							Text = "Error",
							Icon = Icon,
						}.ShowDialog();
						reader.Close();
						return;
					}
					
					// Compared as stored, without the NUL trim used for display.
					if (SSMHDCommunication.License.Instance.SerialNumber == SerialNumber)
					{
						// Set before the older-license prompt, so answering No skips the not-found
						// message.
						found = true;
						if (oldVersion)
						{
							if (new MessageDlg("Upgrading to an older license, continue?", MessageDlg.DLGTYPES.YESNO, true, ActualBounds)
							{
								Text = "Old License",
								Icon = Icon,
							}.ShowDialog() == DialogResult.No)
								break;
						}

						HDProtocol.LicensedSensorFeaturesWriteMsg LicenseWriteMsg = new HDProtocol.LicensedSensorFeaturesWriteMsg();
						LicenseWriteMsg.LicenseData = LicenseData;

						Cursor.Current = Cursors.WaitCursor;

						if (!LicenseWriteMsg.Communicate())
						{
							new MessageDlg("Unable to set license, see error log", MessageDlg.DLGTYPES.OKAY, true, ActualBounds)
							{
								Text = "Failed",
								Icon = Icon,
							}.ShowDialog();
							break;
						}
						Cursor.Current = Cursors.Default;


						new MessageDlg("Upgrade successful", MessageDlg.DLGTYPES.OKAY, true, ActualBounds)
						{
							Text = "Success",
							Icon = Icon,
						}.ShowDialog();

						// Reloads the license so the rebuilt labels show the newly written
						// features.
						SSMHDCommunication.License.Instance.Init();

						// Old labels are removed from the base form before the list is cleared, or
						// they would be drawn twice.
						RemoveAllLabels();
						_lfFormLabels.Clear();
						SetLabels();
						AddLabels();
						Refresh();
						break;
					}
				}
				reader.Close();
				if (!found)
				{
					new MessageDlg("This sensor not found in the license file", MessageDlg.DLGTYPES.OKAY, true, ActualBounds)
					{
						Text = "No License",
						Icon = Icon,
					}.ShowDialog();
				}
			}
		}

		/// <summary>
		/// Compares a month/day/year string with the sensor's current license date, year first,
		/// then month, then day. For example, "01/10/2020" against a license dated 2020-03-01
		/// returns true because month 1 &lt; 3. An equal date is not older. Fewer than three parts
		/// or non-numeric parts throw to the caller.
		/// </summary>
		private bool IsOldVersion(string date)
		{
			string[] odate = date.Split('/');
			try
			{
				int month = int.Parse((string)odate.GetValue(0));
				int day = int.Parse((string)odate.GetValue(1));
				int year = int.Parse((string)odate.GetValue(2));

				Timestamp dev = SSMHDCommunication.License.Instance.LicenseDate;

				if (year < dev.Year)
					return true;
				if (year > dev.Year)
					return false;

				if (month < dev.Month)
					return true;
				if (month > dev.Month)
					return false;

				if (day < dev.Day)
					return true;
				if (day > dev.Day)
					return false;

				return false;
			}
			catch (Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Left empty; the background is painted into `_bitmap` in `OnPaint` instead.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// Everything is composed off-screen and then copied to the screen in one `DrawImage`.
			Graphics g				=	Graphics.FromImage(_bitmap);
			PaintEventArgs pea		=	new PaintEventArgs(g, e.ClipRectangle);

			g.Clear(BackColor);
			
			base.OnPaintBackground(pea);
			base.OnPaint(pea);
			// White rule across the group box under the upper rows.
			BaseGlobals.DrawLine(g, Color.White, 22, 85, 217, 85, false);
			foreach (CALDAVIOBaseLabel lable in _lfFormLabels)
				lable.OnDraw(g, true);
			
			e.Graphics.DrawImage(_bitmap, 0, 0);
			g.Dispose();

			// Child controls are added only after the first full paint, and `_loaded` keeps this
			// to once.
			if (!_loaded)
				LoadControls();
		}
		private void LoadControls()
		{
			_loaded = true;
			Controls.Add(_portals);
			Controls.Add(_closeBtn);
			Controls.Add(_browseUpgrade);
			Controls.Add(_upgradeBtn);
		}
	}
}
