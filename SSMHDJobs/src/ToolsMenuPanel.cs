/*
 * Builds an expanded tools panel that pairs three clickable portal icons with three hosted
 * sub-panels (backup/restore, license, power) and draws a connector line from each icon to its
 * sub-panel. Pressing an icon puts its sub-panel into MouseDown, and pressing a sub-panel puts its
 * icon into MouseDown, so either side highlights the pair; the connector turns gold while the
 * sub-panel is down. Clicks on an icon or on a sub-panel both end in ToolsImageItemClicked, which
 * raises PortalClick with the portal name. Painting goes through the inherited _bitmap off-screen
 * and copies only the clip rectangle to the screen.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Resources;
using System.Collections;
using System.Windows.Forms;
using LorvoRa;
using SSMHDLanguage;
using SSMHDJobs;
namespace SSMHDJobs
{
	public class ToolsMenuPanel : TextImagePanel
	{
		/// <summary>
		/// Raised with a portal item name (Portal7, Portal8 or Portal9) and an index, both for icon
		/// clicks and for clicks on the matching sub-panels.
		/// </summary>
		public event PanelImageItemEvent PortalClick;
		/// <summary>
		/// The sub-panels are created once in the constructor and added to Controls. The mouse
		/// handlers compare them by reference to find which icon to update.
		/// </summary>
		private BackupRestorePanel _backupRestorePanel;
		private LicensePanel _licensePanel;
		private PowerPanel _powerPanel;

		public ToolsMenuPanel()
		{
			UseRefPt = true;
			// Spans x 9..227 and y 6..264. The title, icon and connector coordinates below lie
			// within this 218 by 258 area.
			Rect = new System.Drawing.Rectangle(9,6,218,258);

			BorderWidth = 1;
			BorderColorEnabled = Color.FromArgb(85,85,85);

			CropBackgroundImage = true;
			BackgroundImageEnabled = BackgroundImageType.ZoomCropGray;
			ShowBackgroundImage = true;

			Clickable = true;

			// The title sits along the bottom strip: TextRect starts at y 239 and is 16 high,
			// ending at 255 inside the 258-high panel.
			StringPanelItem toolsTitle = new StringPanelItem(new CALDAVIOBaseLabel(){
					Text = SSMHDStrings.STR("Tools"),
					TextFont = new Font("Tahoma",8.0f,FontStyle.Bold),
					TextRect = new Rectangle(2,239,205,16),
					ShowDots = true,
					TextAlign = CALDAVIOBaseLabel.Alignment.Middle
				},
				Color.White,
				Color.White,
				Color.White);
			AddString(toolsTitle);

			// ToolsSmall is added first, ahead of the three portal icons; the mouse handlers below
			// address the icons as Images[1] to Images[3].
			ArrayList panelImageFiles = new ArrayList();
			panelImageFiles.Add("SSMHDJobs.ToolsJob.Graphics.ToolsSmallS.png");
			panelImageFiles.Add("SSMHDJobs.ToolsJob.Graphics.ToolsSmallM.png");
			panelImageFiles.Add("SSMHDJobs.ToolsJob.Graphics.ToolsSmallL.png");

			// 168, 208
			AddImage(new ImagePanelItem("ToolsSmall",new CALDAVIOBaseImage(panelImageFiles),new Point(168,208))); 

			// PORTAL ICON: Tools...

			panelImageFiles = new ArrayList();
			// One file list serves all three portal icons: enabled, disabled and mouse-down
			// artwork, three files each, in that order.
			panelImageFiles.Add("SSMHDJobs.LanesJob.Graphics.EnabledPortalS.png");
			panelImageFiles.Add("SSMHDJobs.LanesJob.Graphics.EnabledPortalM.png");
			panelImageFiles.Add("SSMHDJobs.LanesJob.Graphics.EnabledPortalL.png");
			panelImageFiles.Add("SSMHDJobs.LanesJob.Graphics.DisabledPortalS.png");
			panelImageFiles.Add("SSMHDJobs.LanesJob.Graphics.DisabledPortalM.png");
			panelImageFiles.Add("SSMHDJobs.LanesJob.Graphics.DisabledPortalL.png");
			panelImageFiles.Add("SSMHDJobs.LanesJob.Graphics.MouseDownPortalS.png");
			panelImageFiles.Add("SSMHDJobs.LanesJob.Graphics.MouseDownPortalM.png");
			panelImageFiles.Add("SSMHDJobs.LanesJob.Graphics.MouseDownPortalL.png");

			// 11, 198
			ImagePanelItem hdImageItemP7 = new ImagePanelItem("Portal7",new CALDAVIOBaseImage(panelImageFiles),new Point(11,198));
			// The icons sit 16 pixels apart at y 198, 214 and 230, and the connector lines in
			// OnPaint start next to them at x 15 to 18.
			hdImageItemP7.Clickable = true;

			AddImage(hdImageItemP7);

			// 11, 214
			ImagePanelItem hdImageItemP8 = new ImagePanelItem("Portal8",new CALDAVIOBaseImage(panelImageFiles),new Point(11,214));
			hdImageItemP8.Clickable = true;

			AddImage(hdImageItemP8);

			// 11, 230
			ImagePanelItem hdImageItemP9 = new ImagePanelItem("Portal9",new CALDAVIOBaseImage(panelImageFiles),new Point(11,230));
			hdImageItemP9.Clickable = true;

			AddImage(hdImageItemP9);

			// Now create the panels.
			_backupRestorePanel = new BackupRestorePanel();
			// Down and up events of all three sub-panels share one handler pair, which tells them
			// apart by sender.
			_backupRestorePanel.MouseDown += new MouseEventHandler(SubPanelMouseDown);
			_backupRestorePanel.MouseUp += new MouseEventHandler(SubPanelMouseUp);
			// A sub-panel click is turned into the same PortalClick that an icon click would
			// raise.
			_backupRestorePanel.PanelClick += new PanelEvent(BackupRestorePanelClick);
			
			Controls.Add(_backupRestorePanel);

			_licensePanel = new LicensePanel();
			_licensePanel.MouseDown += new MouseEventHandler(SubPanelMouseDown);
			_licensePanel.MouseUp += new MouseEventHandler(SubPanelMouseUp);
			_licensePanel.PanelClick += new PanelEvent(LicensePanelClick);

			Controls.Add(_licensePanel);

			_powerPanel = new PowerPanel();
			_powerPanel.MouseDown += new MouseEventHandler(SubPanelMouseDown);
			_powerPanel.MouseUp += new MouseEventHandler(SubPanelMouseUp);
			_powerPanel.PanelClick += new PanelEvent(PowerPanelClick);

			Controls.Add(_powerPanel);

			// Icon events from the base panel drive the reverse highlight, where pressing an icon
			// sets the matching sub-panel's state.
			PanelImageItemMouseDown += new PanelImageItemEvent(ToolsImageItemMouseDown);
			PanelImageItemMouseUp += new PanelImageItemEvent(ToolsImageItemMouseUp);
			PanelImageItemClick += new PanelImageItemEvent(ToolsImageItemClicked);
		}

		/// <summary>
		/// Resets the Portal7 icon by calling SubPanelMouseUp with a null argument, which counts as
		/// a left-button release, then raises PortalClick as Portal7 with index 0.
		/// </summary>
		private void BackupRestorePanelClick(object sender,Point p)
		{
			SubPanelMouseUp(sender,null);
			ToolsImageItemClicked("Portal7",0);
		}

		/// <summary>
		/// Same pattern for the license panel, mapped to Portal8.
		/// </summary>
		private void LicensePanelClick(object sender,Point p)
		{
			SubPanelMouseUp(sender,null);
			ToolsImageItemClicked("Portal8",1);
		}

		/// <summary>
		/// Same pattern for the power panel, mapped to Portal9.
		/// </summary>
		private void PowerPanelClick(object sender,Point p)
		{
			SubPanelMouseUp(sender,null);
			ToolsImageItemClicked("Portal9",1);
		}

		/// <summary>
		/// Forwards only items whose name contains Portal, so ToolsSmall never raises PortalClick;
		/// nothing happens when no handler is attached.
		/// </summary>
		private void ToolsImageItemClicked(string name,int index)
		{
			if(name.IndexOf("Portal") >= 0)
			{
				if(PortalClick != null)
				{
					PortalClick(name,index);
				}
			}
		}

		/// <summary>
		/// Highlights the portal icon paired with the pressed sub-panel. Non-left buttons go to
		/// this panel's own OnMouseDown instead, and a null argument is treated as a left press.
		/// </summary>
		private void SubPanelMouseDown(object sender,MouseEventArgs e)
		{
			if(e != null && e.Button != MouseButtons.Left)
			{
				base.OnMouseDown(e);
				return;
			}

			bool refresh = false;

			if(sender == _backupRestorePanel)
			{
				// Down the corresponding port.
				refresh = true;
				// Images[1] is read as the Portal7 icon, the one paired with the backup/restore
				// panel.
				ImagePanelItem activeImage = (ImagePanelItem)Images[1]; // Port 1
				activeImage.State = ItemState.MouseDown;
				Images[1] = activeImage;
			}

			if(sender == _licensePanel)
			{
				// Down the corresponding port.
				refresh = true;
				ImagePanelItem activeImage = (ImagePanelItem)Images[2]; // Port 2
				activeImage.State = ItemState.MouseDown;
				Images[2] = activeImage;
			}

			if(sender == _powerPanel)
			{
				// Down the corresponding port.
				refresh = true;
				ImagePanelItem activeImage = (ImagePanelItem)Images[3]; // Port 3
				activeImage.State = ItemState.MouseDown;
				Images[3] = activeImage;
			}

			// Refresh repaints at once, so the icon shows MouseDown before the release arrives. A
			// sender that is none of the three sub-panels changes nothing and skips the repaint.
			if(refresh == true)
			{
				Refresh();
			}
		}

		/// <summary>
		/// Returns the paired icon to Enabled. The click handlers call it with a null argument,
		/// which passes the button check. Non-left releases are ignored entirely, whereas
		/// SubPanelMouseDown forwards them.
		/// </summary>
		private void SubPanelMouseUp(object sender,MouseEventArgs e)
		{
			if(e != null && e.Button != MouseButtons.Left)
			{
				return;
			}

			if(sender == _backupRestorePanel)
			{
				ImagePanelItem activeImage = (ImagePanelItem)Images[1]; // Port 1
				activeImage.State = ItemState.Enabled;
				Images[1] = activeImage;
				// Invalidate only queues a repaint, which is enough on release.
				Invalidate();
			}

			if(sender == _licensePanel)
			{
				ImagePanelItem activeImage = (ImagePanelItem)Images[2]; // Port 2
				activeImage.State = ItemState.Enabled;
				Images[2] = activeImage;
				Invalidate();
			}

			if(sender == _powerPanel)
			{
				ImagePanelItem activeImage = (ImagePanelItem)Images[3]; // Port 3
				activeImage.State = ItemState.Enabled;
				Images[3] = activeImage;
				Invalidate();
			}

		}

		/// <summary>
		/// Left empty so WinForms does not erase the screen before OnPaint. The background is
		/// painted into the off-screen bitmap instead.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// The base background and content go into _bitmap first and the connector lines on
			// top, so the lines are not covered.
			Graphics offscreenGraphics = Graphics.FromImage(_bitmap);
			PaintEventArgs pea = new PaintEventArgs(offscreenGraphics,e.ClipRectangle);

			base.OnPaintBackground(pea);
			base.OnPaint(pea);

			Color lineColor = Color.Gray;
			// Backup/restore connector: up from (15,198) beside the Portal7 icon to (15,116), then
			// diagonally to (44,87). It is gold only while that sub-panel is in MouseDown, for
			// example after ToolsImageItemMouseDown.
			if(_backupRestorePanel.State == PanelState.MouseDown)
			{
				lineColor = Color.Gold;
			}
			BaseGlobals.DrawLine(offscreenGraphics,lineColor,new Line(new FPoint(15,198),new FPoint(15,116)),true,true,false);
			BaseGlobals.DrawLine(offscreenGraphics,lineColor,new Line(new FPoint(15,116),new FPoint(44,87)),true,true,false);
			
			lineColor = Color.Gray;
			if(_licensePanel.State == PanelState.MouseDown)
			{
				lineColor = Color.Gold;
			}
			// License connector: one diagonal from (18,215) to (64,169), that is 198+17 and
			// 198-29.
			BaseGlobals.DrawLine(offscreenGraphics,lineColor,new Line(new FPoint(15 + 3,198 + 17),new FPoint(12 + 52,198 - 29)),true,true,false);

			lineColor = Color.Gray;
			if(_powerPanel.State == PanelState.MouseDown)
			{
				lineColor = Color.Gold;
			}
			// Power connector: from (18,231) up to (37,212), then level to (59,212).
			BaseGlobals.DrawLine(offscreenGraphics,lineColor,new Line(new FPoint(15 + 3,198 + 33),new FPoint(18 + 19,198 + 14)),true,true,false);
			BaseGlobals.DrawLine(offscreenGraphics,lineColor,new Line(new FPoint(18 + 19,198 + 14),new FPoint(18 + 41,198 + 14)),true,true,false);

			// Copies only the clip rectangle from the buffer, at the same position on screen.
			e.Graphics.DrawImage(_bitmap,e.ClipRectangle.X,e.ClipRectangle.Y,e.ClipRectangle,GraphicsUnit.Pixel);

			// The Graphics over _bitmap is disposed after each paint; the bitmap itself stays for
			// the next paint.
			offscreenGraphics.Dispose();
		}

		/// <summary>
		/// Zooms each hosted sub-panel before this panel's own base zoom.
		/// </summary>
		public override void Zoom()
		{
			_backupRestorePanel.Zoom();
			_licensePanel.Zoom();
			_powerPanel.Zoom();

			base.Zoom();
		}

		/// <summary>
		/// On a portal icon press, the matching sub-panel goes to MouseDown and repaints. Then this
		/// panel repaints so the connector turns gold. Names without Portal are ignored.
		/// </summary>
		private void ToolsImageItemMouseDown(string name,int index)
		{
			if(name.IndexOf("Portal") >= 0)
			{
				// A portal icon was pressed.
				if(name == "Portal7")
				{
					_backupRestorePanel.State = PanelState.MouseDown;
					_backupRestorePanel.Refresh();
				}
				if(name == "Portal8")
				{
					_licensePanel.State = PanelState.MouseDown;
					_licensePanel.Refresh();
				}
				if(name == "Portal9")
				{
					_powerPanel.State = PanelState.MouseDown;
					_powerPanel.Refresh();
				}
				Refresh();
			}
		}

		/// <summary>
		/// Undoes the press: the sub-panel returns to Enabled. Both are invalidated rather than
		/// refreshed, so the gray line appears on the next paint.
		/// </summary>
		private void ToolsImageItemMouseUp(string name,int index)
		{
			if(name.IndexOf("Portal") >= 0)
			{
				// A portal icon was released.
				if(name == "Portal7")
				{
					_backupRestorePanel.State = PanelState.Enabled;
					_backupRestorePanel.Invalidate();
				}
				if(name == "Portal8")
				{
					_licensePanel.State = PanelState.Enabled;
					_licensePanel.Invalidate();
				}
				if(name == "Portal9")
				{
					_powerPanel.State = PanelState.Enabled;
					_powerPanel.Invalidate();
				}
				Invalidate();
			}
		}
	}
}
