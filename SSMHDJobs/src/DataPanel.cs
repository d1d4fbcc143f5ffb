/*
 * A 112 by 112 Data panel with a caption, a data picture, five clickable portal images down its
 * right edge and a clickable downloads picture with a click outline. Portal clicks raise
 * PortalClick and a downloads click raises DownloadsManagerClick, both routed through one handler.
 * Enabled switches the panel and its first six images between normal and disabled states for
 * drawing.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Collections;
using LorvoRa;
using SSMHDLanguage;
using HDProtocol;

namespace SSMHDJobs
{
  public class DataPanel : TextImagePanel
	{
    public event PanelImageItemEvent PortalClick;
    public event PanelImageItemEvent DownloadsManagerClick;

    public DataPanel()
      : base()
    {
      UseRefPt = true;
      Rect = new Rectangle(115, 152, 112, 112);
      BorderWidth = 1;
      BorderColorEnabled = Color.FromArgb(85, 85, 85);
      BorderColorDisabled = Color.FromArgb(79, 79, 79);
      BackgroundFillEnabled = Color.Black;
      BackgroundFillDisabled = Color.FromArgb(3, 3, 3);
      BackgroundImageEnabled = BackgroundImageType.AbsoluteCenter;
      ConstantBackground = true;
      CropBackgroundImage = true;
      ShowBackgroundImage = true;

      StringPanelItem stringItem = new StringPanelItem(new CALDAVIOBaseLabel
      {
        Text = SSMHDStrings.STR("Data"),
        TextFont = new Font("Tahoma", 9, FontStyle.Bold),
        TextRect = new Rectangle(7, 4, 96, 16),
        ShowDots = true,
        TextAlign = CALDAVIOBaseLabel.Alignment.TOP_LEFT
      }, Color.White, Color.FromArgb(153, 153, 153), Color.Black);
      AddString(stringItem);

      ArrayList imgFilesS = new ArrayList();
      imgFilesS.Add("SSMHDJobs.DataJob.Graphics.EnabledDataS.png");
      imgFilesS.Add("SSMHDJobs.DataJob.Graphics.EnabledDataM.png");
      imgFilesS.Add("SSMHDJobs.DataJob.Graphics.EnabledDataL.png");
      imgFilesS.Add("SSMHDJobs.DataJob.Graphics.DisabledDataS.png");
      imgFilesS.Add("SSMHDJobs.DataJob.Graphics.DisabledDataM.png");
      imgFilesS.Add("SSMHDJobs.DataJob.Graphics.DisabledDataL.png");
      ImagePanelItem imageItem = new ImagePanelItem("Data", new CALDAVIOBaseImage(imgFilesS), new Point(32, 35));
      AddImage(imageItem);

      // Portals stand at x 94, 16 pixels apart from y 29 to y 93, in the same name order as in
      // DataMenuPanel.
      imgFilesS = new ArrayList();
      imgFilesS.Add("SSMHDJobs.LanesJob.Graphics.EnabledPortalS.png");
      imgFilesS.Add("SSMHDJobs.LanesJob.Graphics.EnabledPortalM.png");
      imgFilesS.Add("SSMHDJobs.LanesJob.Graphics.EnabledPortalL.png");
      imgFilesS.Add("SSMHDJobs.LanesJob.Graphics.DisabledPortalS.png");
      imgFilesS.Add("SSMHDJobs.LanesJob.Graphics.DisabledPortalM.png");
      imgFilesS.Add("SSMHDJobs.LanesJob.Graphics.DisabledPortalL.png");
      imgFilesS.Add("SSMHDJobs.LanesJob.Graphics.MouseDownPortalS.png");
      imgFilesS.Add("SSMHDJobs.LanesJob.Graphics.MouseDownPortalM.png");
      imgFilesS.Add("SSMHDJobs.LanesJob.Graphics.MouseDownPortalL.png");
      ImagePanelItem item = new ImagePanelItem("Portal3", new CALDAVIOBaseImage(imgFilesS), new Point(94, 29));
      item.Clickable = true;
      AddImage(item);
      item = new ImagePanelItem("Portal10", new CALDAVIOBaseImage(imgFilesS), new Point(94, 45));
      item.Clickable = true;
      AddImage(item);
      item = new ImagePanelItem("Portal4", new CALDAVIOBaseImage(imgFilesS), new Point(94, 61));
      item.Clickable = true;
      AddImage(item);
      item = new ImagePanelItem("Portal5", new CALDAVIOBaseImage(imgFilesS), new Point(94, 77));
      item.Clickable = true;
      AddImage(item);
      item = new ImagePanelItem("Portal6", new CALDAVIOBaseImage(imgFilesS), new Point(94, 93));
      item.Clickable = true;
      AddImage(item);

      imgFilesS = new ArrayList();
      imgFilesS.Add("SSMHDJobs.DataJob.Graphics.DownloadSmallS.png");
      imgFilesS.Add("SSMHDJobs.DataJob.Graphics.DownloadSmallM.png");
      imgFilesS.Add("SSMHDJobs.DataJob.Graphics.DownloadSmallL.png");
      imgFilesS.Add("SSMHDJobs.DataJob.Graphics.DownloadSmallS.png");
      imgFilesS.Add("SSMHDJobs.DataJob.Graphics.DownloadSmallM.png");
      imgFilesS.Add("SSMHDJobs.DataJob.Graphics.DownloadSmallL.png");
      // Added last, at index 6, so the Enabled setter, which covers indices 0 to 5, leaves its
      // state alone.
      item = new ImagePanelItem("DownloadsManager", new CALDAVIOBaseImage(imgFilesS), new Point(8, 88));
      item.Clickable = true;
      item.Override = true;
      item.ShowClickRect = true;
      item.MouseDownRectColor = Color.FromArgb(234, 171, 0);
      AddImage(item);
      PanelImageItemClick += new PanelImageItemEvent(DataImageItemClicked);
    }
    /// <summary>
    /// Hides Control.Enabled; the getter reports false only while State is DISABLED.
    /// </summary>
    public new bool Enabled
    {
      get
      {
        if (State == PanelState.DISABLED)
          return false;
        else
          return true;
      }
      set
      {
        // Disabling acts only from NORMAL and enabling only from DISABLED; from any other State
        // the call changes no state.
        if (!value)
        {
          if (State == PanelState.NORMAL)
          {
            // Indices 0 to 5 are the data picture and the five portals; the Count check skips any
            // index not yet added.
            for (int i = 0; i < 6; i++)
            {
              if (Images != null && Images.Count > i)
              {
                ImagePanelItem item = (ImagePanelItem)Images[i];
                item.State = ItemState.DISABLED;
                Images[i] = item;
              }
            }
            State = PanelState.DISABLED;
          }
        }
        else
        {
          if (this.State == PanelState.DISABLED)
          {
            for (int i = 0; i < 6; i++)
            {
              if (Images != null && Images.Count > i)
              {
                ImagePanelItem item = (ImagePanelItem)Images[i];
                item.State = ItemState.NORMAL;
                Images[i] = item;
              }
            }
            State = PanelState.NORMAL;
          }
        }
        // The underlying control is enabled in both branches, so a panel that looks disabled still
        // receives mouse input and the disabled look comes only from State.
        base.Enabled = true;
      }
    }
		/// <summary>
		/// Empty so the background is painted only into the bitmap in OnPaint.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}
    /// <summary>
    /// Base background and items go into _bitmap first; only the clip rectangle is then copied to
    /// the screen.
    /// </summary>
    protected override void OnPaint(PaintEventArgs e)
    {
			// ******** create bitmap
			Graphics g = Graphics.FromImage(_bitmap);
			PaintEventArgs new_e = new PaintEventArgs(g, e.ClipRectangle);
			base.OnPaintBackground(new_e);
			base.OnPaint(new_e);
			// ******** devolver
			e.Graphics.DrawImage(_bitmap, e.ClipRectangle.X, e.ClipRectangle.Y,
				e.ClipRectangle, System.Drawing.GraphicsUnit.Pixel);
			g.Dispose();
    }
    /// <summary>
    /// "DownloadsManager" contains no "Portal", so a click raises at most one of the two events,
    /// and an event without subscribers is skipped.
    /// </summary>
    private void DataImageItemClicked(string name, int index)
    {
      if (name.IndexOf("Portal") >= 0)
      {
        if (PortalClick != null)
          PortalClick(name, index);
      }
      if (name == "DownloadsManager")
      {
        if (DownloadsManagerClick != null)
          DownloadsManagerClick(name, index);
      }
    }
  }
}
