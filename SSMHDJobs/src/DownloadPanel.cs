/*
 * Builds a clickable tile with a localized "Download" caption beneath an image from three embedded
 * resource names. It paints through an off-screen bitmap before copying to the screen.
 */
using System.Collections;
using System.Windows.Forms;
using System.Drawing;

using SSMHDLanguage;
using LorvoRa;

namespace SSMHDJobs {
    public class DownloadPanel : TextImagePanel {
        public DownloadPanel() : base() {
            // The tile is 124×45, placed at (9, 159), with a grey one-pixel border and an amber
            // fill while the mouse is down.
            Rect = new Rectangle(9, 159, 124, 45);
            BorderWidth = 1;
            BorderColorEnabled = Color.FromArgb(85, 85, 85);
            CropBackgroundImage = true;
            BackgroundImageEnabled = BackgroundImageType.Mouseover;
            ShowBackgroundImage = true;
            BackgroundFillMouseDown = Color.FromArgb(234, 171, 0);
            Clickable = true;

            StringPanelItem downloadString = new StringPanelItem(new CALDAVIOBaseLabel { Text = SSMHDStrings.STR("Download"), TextFont = new Font("Tahoma", 8, FontStyle.Bold), TextRect = new Rectangle(2, 30, 120, 16), ShowDots = true, TextAlign = CALDAVIOBaseLabel.Alignment.BottomCenter }, Color.White, Color.White, Color.Black);
            AddString(downloadString);

            ArrayList stores = new ArrayList();
            stores.Add("SSMHDJobs.DataJob.Graphics.DownloadS.png");
            stores.Add("SSMHDJobs.DataJob.Graphics.DownloadM.png");
            stores.Add("SSMHDJobs.DataJob.Graphics.DownloadL.png");

            ImagePanelItem downloadImage = new ImagePanelItem("Download", new CALDAVIOBaseImage(stores), new Point(47, 1));
            AddImage(downloadImage);
        }

        /// <summary>
        /// Kept empty so the background is not erased straight onto the screen; OnPaint draws it
        /// into the bitmap instead.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e) { }


        protected override void OnPaint(PaintEventArgs e) {
            // Everything is painted into _bitmap first, then only the invalidated clip rectangle
            // is copied to the same screen position in a single draw.
            var onMemory = Graphics.FromImage(_bitmap);
            PaintEventArgs newE = new PaintEventArgs(onMemory, e.ClipRectangle);

            base.OnPaintBackground(newE);
            base.OnPaint(newE);

            e.Graphics.DrawImage(_bitmap, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle, GraphicsUnit.Pixel);

            onMemory.Dispose();
        }
    }
}
