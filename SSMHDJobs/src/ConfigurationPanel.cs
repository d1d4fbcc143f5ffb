/*
 * A fixed 143 by 91 clickable panel at (15, 33) that shows a localized bold Configuration caption
 * along its bottom edge and a picture above it, painted through an off-screen bitmap.
 */
using LorvoRa;
using SSMHDLanguage;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;

namespace SSMHDJobs
{
  public class ConfigurationPanel : TextImagePanel
  {
    public ConfigurationPanel()
    {
      Rect = new Rectangle(15, 33, 143, 91);
      BorderWidth = 1;
      BorderColorEnabled = Color.FromArgb(85, 85, 85);
      CropBackgroundImage = true;
      BackgroundImageEnabled = BackgroundImageType.RelativeCenter;
      ShowBackgroundImage = true;
      BackgroundFillMouseDown = Color.FromArgb(234, 171, 0);
      Clickable = true;
      StringPanelItem stringItem = new StringPanelItem(new CALDAVIOBaseLabel{
        Text = SSMHDStrings.STR("Configuration"),
        TextFont = new Font("Tahoma", 8, FontStyle.Bold),
        TextRect = new Rectangle(3, 72, 137, 16),
        ShowDots = true,
        TextAlign = CALDAVIOBaseLabel.Alignment.MIDDLE_CENTER
      }, Color.White, Color.White, Color.Black);
      AddString(stringItem);
      ArrayList imgFilesS = new ArrayList();
      imgFilesS.Add("SSMHDJobs.LanesJob.Graphics.ConfigurationS.png");
      imgFilesS.Add("SSMHDJobs.LanesJob.Graphics.ConfigurationM.png");
      imgFilesS.Add("SSMHDJobs.LanesJob.Graphics.ConfigurationL.png");
      // The three resource names for one picture go to CALDAVIOBaseImage together, and the item is
      // placed at (18, 7), above the caption row that starts at y 72.
      ImagePanelItem imageItem = new ImagePanelItem("Configuration", new CALDAVIOBaseImage(imgFilesS), new Point(18, 7));
      AddImage(imageItem);
    }
    /// <summary>
    /// Left empty so nothing is painted directly on screen; the background is painted into the
    /// bitmap in OnPaint instead.
    /// </summary>
    protected override void OnPaintBackground(PaintEventArgs e)
    {
    }
    protected override void OnPaint(PaintEventArgs e)
    {
      // Base background and items are rendered into _bitmap first, then only the clip rectangle is
      // copied to the screen.
      Graphics g = Graphics.FromImage(_bitmap);
      PaintEventArgs new_e = new PaintEventArgs(g, e.ClipRectangle);
      base.OnPaintBackground(new_e);
      base.OnPaint(new_e);
      e.Graphics.DrawImage(_bitmap, e.ClipRectangle.X, e.ClipRectangle.Y,
        e.ClipRectangle, System.Drawing.GraphicsUnit.Pixel);
      g.Dispose();
    }
  }
}
