using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using SSMHDLanguage;
using LorvoRa;

namespace SSMHDJobs
{
    /// <summary>
    /// Class for drawing the Backup-Restore panel that appears in the tools menu
    /// </summary>
    public class BackupRestorePanel : TextImagePanel
    {
        /// <summary>
        /// BackupRestorePanel constructor
        /// </summary>
        public BackupRestorePanel()
            : base()
        {
            // Tile is 158 by 67. The label and image positions below are relative to it.
            Rect = new Rectangle(30, 20, 158, 67);

            BorderWidth = 1;
            BorderColorEnabled = Color.FromArgb(85, 85, 85);
            CropBackgroundImage = true;
            BackgroundImageEnabled = BackgroundImageType.ImageOnly9;
            ShowBackgroundImage = true;
            BackgroundFillMouseDown = Color.FromArgb(234, 171, 0);
            // The whole tile is clickable and fills with the mouse-down colour while pressed.
            Clickable = true;

            // Add Backup-Restore label
            CALDAVIOBaseLabel backupRestoreLabel = new CALDAVIOBaseLabel();
            backupRestoreLabel.Text = SSMHDStrings.STR("Backup-Restore");
            backupRestoreLabel.TextFont = new Font("Tahoma", 8f, FontStyle.Bold);
            // Width 152 is 158 minus a 3-pixel inset on each side, and 47 + 16 = 63 leaves 4
            // pixels inside the 67 height.
            backupRestoreLabel.TextRect = new Rectangle(3, 47, 152, 16);
            backupRestoreLabel.ShowDots = true;
            backupRestoreLabel.TextAlign = CALDAVIOBaseLabel.Alignment.HCenterTop;

            StringPanelItem spi = new StringPanelItem(backupRestoreLabel, Color.White, Color.White, Color.Black);
            AddString(spi);

            // Add the Backup-Restore image
            ArrayList fileList = new ArrayList();
            // One file per size, with no separate state sets like the portal and settings images
            // have.
            fileList.Add("SSMHDJobs.ToolsJob.Graphics.BackupRestoreS.png");
            fileList.Add("SSMHDJobs.ToolsJob.Graphics.BackupRestoreM.png");
            fileList.Add("SSMHDJobs.ToolsJob.Graphics.BackupRestoreL.png");

            ImagePanelItem backupRestore = new ImagePanelItem("Backup-Restore", new CALDAVIOBaseImage(fileList), new Point(45, 8));
            AddImage(backupRestore);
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
