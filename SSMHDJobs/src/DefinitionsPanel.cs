/*
 * Builds a clickable tile with a localized "Definitions" caption beneath an image from three
 * embedded resource names. It paints through an off-screen bitmap to reduce flicker.
 */
using System.Collections;
using System.Windows.Forms;
using System.Drawing;

using SSMHDLanguage;
using LorvoRa;

namespace SSMHDJobs {
    public class DefinitionsPanel : TextImagePanel {

        public DefinitionsPanel() : base() {
            // The tile is 124×45, placed at (89, 10), with a grey one-pixel border and an amber
            // fill while the mouse is down.
            Rect = new Rectangle(89, 10, 124, 45);
            BorderWidth = 1;
            BorderColorEnabled = Color.FromArgb(85, 85, 85);
            CropBackgroundImage = true;
            BackgroundImageEnabled = BackgroundImageType.Mouseover;
            ShowBackgroundImage = true;
            BackgroundFillMouseDown = Color.FromArgb(234, 171, 0);
            Clickable = true;

            StringPanelItem defString = new StringPanelItem(new CALDAVIOBaseLabel { Text = SSMHDStrings.STR("Definitions"), TextFont = new Font("Tahoma", 8, FontStyle.Bold), TextRect = new Rectangle(2, 26, 120, 16), ShowDots = true, TextAlign = CALDAVIOBaseLabel.Alignment.BottomCenter }, Color.White, Color.White, Color.Black);
            AddString(defString);

            ArrayList stores = new ArrayList();
            stores.Add("SSMHDJobs.DataJob.Graphics.DefinitionsS.png");
            stores.Add("SSMHDJobs.DataJob.Graphics.DefinitionsM.png");
            stores.Add("SSMHDJobs.DataJob.Graphics.DefinitionsL.png");

            ImagePanelItem defImage = new ImagePanelItem("Definitions", new CALDAVIOBaseImage(stores), new Point(21, 2));
            AddImage(defImage);
        }

        /// <summary>
        /// Left empty so the default background erase does not draw straight to the screen; OnPaint
        /// paints the background into the bitmap instead.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e) { }


        protected override void OnPaint(PaintEventArgs e) {
            // Background and content are both drawn into _bitmap, then only the clip rectangle is
            // copied to the screen at the same position, so the screen never shows a half-painted
            // state.
            var onMemory = Graphics.FromImage(_bitmap);
            PaintEventArgs newE = new PaintEventArgs(onMemory, e.ClipRectangle);

            base.OnPaintBackground(newE);
            base.OnPaint(newE);

            e.Graphics.DrawImage(_bitmap, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle, GraphicsUnit.Pixel);

            onMemory.Dispose();
        }
    }
}
