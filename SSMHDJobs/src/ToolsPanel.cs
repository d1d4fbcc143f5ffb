/*
 * Builds the compact tools panel: a toolbox image, a Tools title and three clickable portal icons
 * named Portal7 to Portal9, with no sub-panels or connector lines. Icon clicks reach
 * ToolsImageItemClicked and are passed on through PortalClick with the item name and index. The
 * Enabled property switches the panel and its images between enabled and disabled looks while the
 * underlying control stays enabled. Painting uses the inherited _bitmap off-screen and copies only
 * the clip rectangle to the screen.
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
	// PORTAL - Tools
	public class ToolsPanel: TextImagePanel
	{
		/// <summary>
		/// Raised with the item name and index for every click on an item whose name contains
		/// Portal.
		/// </summary>
		public event PanelImageItemEvent PortalClick;

		public ToolsPanel()
		{
			UseRefPt = true;
			// Spans x 9..108 and y 197..264, sharing its left edge and its bottom (6+258 = 264)
			// with the ToolsMenuPanel Rect. The portal offsets give matching sums, for example
			// 197+7 = 6+198 = 204.
			Rect = new System.Drawing.Rectangle(9,197,99,67);
			// 9,197

			BorderWidth = 1;
			BorderColorEnabled = Color.FromArgb(85,85,85);
			BorderColorDisabled = Color.FromArgb(79,79,79);

			BackgroundFillEnabled = Color.Black;
			BackgroundFillDisabled = Color.FromArgb(3,3,3);
			ImageItemsIgnorePanelMouseDown = true;

			BackgroundImageEnabled = BackgroundImageType.ZoomCropGray;
			CropBackgroundImage = true;
			ConstantBackground = true;
			ShowBackgroundImage = true;

			// The title fills the last 16 pixels, y 49 to 65, of the 67-high panel.
			StringPanelItem toolsTitle = new StringPanelItem(new CALDAVIOBaseLabel(){
				Text = SSMHDStrings.STR("Tools"),
				TextFont = new Font("Tahoma",9.0f,FontStyle.Bold),
				TextRect = new System.Drawing.Rectangle(2,49,94,16),
				ShowDots = true,
				TextAlign = CALDAVIOBaseLabel.Alignment.Middle
				},
				Color.White,
				Color.FromArgb(153,153,153),
				Color.Black);
			AddString(toolsTitle);

			// ToolBox is added first, ahead of the three portal icons; the Enabled setter walks up
			// to four Images entries, matching these four AddImage calls.
			ArrayList panelImageFiles = new ArrayList();
			panelImageFiles.Add("SSMHDJobs.ToolsJob.Graphics.EnabledToolsS.png");
			panelImageFiles.Add("SSMHDJobs.ToolsJob.Graphics.EnabledToolsM.png");
			panelImageFiles.Add("SSMHDJobs.ToolsJob.Graphics.EnabledToolsL.png");
			panelImageFiles.Add("SSMHDJobs.ToolsJob.Graphics.DisabledToolsS.png");
			panelImageFiles.Add("SSMHDJobs.ToolsJob.Graphics.DisabledToolsM.png");
			panelImageFiles.Add("SSMHDJobs.ToolsJob.Graphics.DisabledToolsL.png");

			// 34,9 
			AddImage(new ImagePanelItem("ToolBox",new CALDAVIOBaseImage(panelImageFiles),new Point(34,9)));

			// Uses the same nine-file portal artwork as ToolsMenuPanel, with one list shared by
			// all three icons.
			panelImageFiles = new ArrayList();
			panelImageFiles.Add("SSMHDJobs.LanesJob.Graphics.EnabledPortalS.png");
			panelImageFiles.Add("SSMHDJobs.LanesJob.Graphics.EnabledPortalM.png");
			panelImageFiles.Add("SSMHDJobs.LanesJob.Graphics.EnabledPortalL.png");
			panelImageFiles.Add("SSMHDJobs.LanesJob.Graphics.DisabledPortalS.png");
			panelImageFiles.Add("SSMHDJobs.LanesJob.Graphics.DisabledPortalM.png");
			panelImageFiles.Add("SSMHDJobs.LanesJob.Graphics.DisabledPortalL.png");
			panelImageFiles.Add("SSMHDJobs.LanesJob.Graphics.MouseDownPortalS.png");
			panelImageFiles.Add("SSMHDJobs.LanesJob.Graphics.MouseDownPortalM.png");
			panelImageFiles.Add("SSMHDJobs.LanesJob.Graphics.MouseDownPortalL.png");

			// 11, 7
			ImagePanelItem portalItem = new ImagePanelItem("Portal7",new CALDAVIOBaseImage(panelImageFiles),
				new Point(11,7));
			// The icons sit 16 pixels apart at y 7, 23 and 39.
			portalItem.Clickable = true;
			AddImage(portalItem);
			// 11, 23
			portalItem = new ImagePanelItem("Portal8",new CALDAVIOBaseImage(panelImageFiles),
				new Point(11,23));
			portalItem.Clickable = true;
			AddImage(portalItem);
			// 11, 39
			portalItem = new ImagePanelItem("Portal9",new CALDAVIOBaseImage(panelImageFiles),
				new Point(11,39));
			portalItem.Clickable = true;
			AddImage(portalItem);

			// Only the click event is subscribed here.
			PanelImageItemClick += new PanelImageItemEvent(ToolsImageItemClicked);
		}

		/// <summary>
		/// Hides Control.Enabled. It reports false only in the Disabled state, so MouseDown still
		/// counts as enabled.
		/// </summary>
		public bool Enabled
		{
			get
			{
				if(base.State == PanelState.Disabled)
				{
					return(false);
				}
				return(true);
			}
			// The setter ends by setting the base Control.Enabled to true through a cast, so the
			// control keeps receiving input and the disabled look comes only from the states set
			// here.
			set
			{
				// Disabling acts only from Enabled; from MouseDown or Disabled, nothing changes
				// except the control flag at the end.
				if(value == false)
				{
					if(base.State == PanelState.Enabled)
					{
						// Change the state of the children.
						// Note that we have three portal images.
						for(int x = 0;x < 4;x++)
						{
							if(Images != null)
							{
								if(Images.Count > x)
								{
									ImagePanelItem panelImage = (ImagePanelItem)Images[x];
									panelImage.State = ItemState.Disabled;
									Images[x] = panelImage; // Not sure why this is necessary.
								}
							}
						}
						// The panel state changes after its items, so the panel reads Disabled
						// only once every item is.
						base.State = PanelState.Disabled;
					}
				} 
				else
				{
					// Enabling acts only from Disabled, mirroring the branch above.
					if(base.State == PanelState.Disabled)
					{
						// Change the state of the children.
						// Note that we have three portal images.
						for(int x = 0;x < 4;x++)
						{
							if(Images != null)
							{
								if(Images.Count > x)
								{
									ImagePanelItem panelImage = (ImagePanelItem)Images[x];
									panelImage.State = ItemState.Enabled;
									Images[x] = panelImage; // Not sure why this is necessary.
								}
							}
						}
						base.State = PanelState.Enabled;
					}
				}
			
				// Regardless of value, the control itself stays enabled.
				((Control)this).Enabled = true;
			}
		}

		/// <summary>
		/// Empty so the screen is not erased before OnPaint draws the buffered image.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// Background and items are drawn into the inherited _bitmap, then only the clip
			// rectangle is copied to the screen; the Graphics is disposed and the bitmap kept.
			Graphics offscreenGraphics = Graphics.FromImage(_bitmap);
			PaintEventArgs pea = new PaintEventArgs(offscreenGraphics,e.ClipRectangle);

			base.OnPaintBackground(pea);
			base.OnPaint(pea);

			e.Graphics.DrawImage(_bitmap,e.ClipRectangle.X,e.ClipRectangle.Y,e.ClipRectangle,GraphicsUnit.Pixel);

			offscreenGraphics.Dispose();
		}

		/// <summary>
		/// Filters by name so the ToolBox image never raises PortalClick; with no subscriber,
		/// nothing happens.
		/// </summary>
		private void ToolsImageItemClicked(string name,int index)
		{
			if(name.IndexOf("Portal") >= 0)
			{
				// A portal icon was clicked.
				if(PortalClick != null)
				{
					PortalClick(name,index);
				}
			}
		}
	}

}
