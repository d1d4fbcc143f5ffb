using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using SSMHDLanguage;
using LorvoRa;

namespace SSMHDJobs
{
    /// <summary>
    /// Class for drawing the License panel that appears in the tools menu
    /// </summary>
    public class LicensePanel : TextImagePanel
    {
        /// <summary>
        /// LicensePanel constructor
        /// </summary>
        public LicensePanel()
            : base()
        {
            // Tile is 128 by 67. The label and image positions below are relative to it.
            Rect = new Rectangle(45, 102, 128, 67);

            BorderWidth = 1;
            BorderColorEnabled = Color.FromArgb(85, 85, 85);
            CropBackgroundImage = true;
            BackgroundImageEnabled = BackgroundImageType.ImageOnly9;
            ShowBackgroundImage = true;
            BackgroundFillMouseDown = Color.FromArgb(234, 171, 0);
            // The whole tile is clickable and fills with the mouse-down colour while pressed.
            Clickable = true;

            // Add License label
            CALDAVIOBaseLabel licenseLabel = new CALDAVIOBaseLabel();
            licenseLabel.Text = SSMHDStrings.STR("License");
            licenseLabel.TextFont = new Font("Tahoma", 8f, FontStyle.Bold);
            // Width 122 is 128 minus a 3-pixel inset on each side, and 47 + 16 = 63 stays inside
            // the 67 height.
            licenseLabel.TextRect = new Rectangle(3, 47, 122, 16);
            licenseLabel.ShowDots = true;
            licenseLabel.TextAlign = CALDAVIOBaseLabel.Alignment.HCenterTop;

            StringPanelItem spi = new StringPanelItem(licenseLabel, Color.White, Color.White, Color.Black);
            AddString(spi);

            // Add the License image
            ArrayList fileList = new ArrayList();
            // One file per size, with no separate state sets.
            fileList.Add("SSMHDJobs.ToolsJob.Graphics.LicenseS.png");
            fileList.Add("SSMHDJobs.ToolsJob.Graphics.LicenseM.png");
            fileList.Add("SSMHDJobs.ToolsJob.Graphics.LicenseL.png");

            ImagePanelItem gears = new ImagePanelItem("License", new CALDAVIOBaseImage(fileList), new Point(40, 5));
            AddImage(gears);
        }

        /// <summary>
        /// Overwrite to prevent base background drawing - draw background in OnPaint
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        /// <summary>
        /// Overwrite to draw the background + images before the title label is drawn
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaint(PaintEventArgs e)
        {
            // Paint into the off-screen _bitmap, then copy just the clip region to the screen.
            Graphics g = Graphics.FromImage(_bitmap);
            PaintEventArgs p = new PaintEventArgs(g, e.ClipRectangle);
            base.OnPaintBackground(p);
            base.OnPaint(p);
            e.Graphics.DrawImage(_bitmap, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle, GraphicsUnit.Pixel);
            g.Dispose();
        }
    }
}
