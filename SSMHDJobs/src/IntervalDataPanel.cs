/*
 * Builds a fixed, clickable panel that shows the "Interval Data" caption under a storage icon,
 * framed by a one-pixel dark gray border over a vertical background image. Painting happens
 * off-screen: the background and the content are drawn into _bitmap first, and then only the
 * invalidated area is copied to the screen.
 */
using System.Windows.Forms;
using System.Drawing;
using HDProtocol;
using LorvoRa;

namespace SSMHDJobs
{
    public class IntervalDataPanel : TextImagePanel
    {
        public IntervalDataPanel()            
        {       
            // Width and height are written as differences of corner coordinates: 184 - 60 gives
            // 124 and 105 - 60 gives 45, so the panel is 124 by 45 at (64, 60).
            Rect = new Rectangle(64, 60, 184 - 60, 105 - 60);
            BorderWidth = 1;
            BorderColorEnabled = Color.FromArgb(85, 85, 85);
            
            CropBackgroundImage = true;
            BackgroundImageEnabled = BackgroundImageType.Vertical;
            ShowBackgroundImage = true;
            BackgroundFillMouseDown = Color.FromArgb(234, 171, 00);

            Clickable = true;
                        
            CALDAVIOBaseLabel label = new CALDAVIOBaseLabel();
            label.Text = SSMHDLanguage.SSMHDStrings.STR("Interval Data");
            label.TextFont = new Font("Tahoma", 8.0f, FontStyle.Bold);
            // The caption sits in the bottom 16 pixels of the 45-pixel panel, below the icon
            // placed at (21, 1).
            label.TextRect = new Rectangle(2, 28, 120, 16);
            label.ShowDots = true;
            label.TextAlign = CALDAVIOBaseLabel.Alignment.Center;
            StringPanelItem item = new StringPanelItem(label,
                Color.White,
                Color.White,
                Color.Black);
            AddString(item);                        

            // Small, medium and large variants of the same icon, handed to CALDAVIOBaseImage as one
            // image.
            System.Collections.ArrayList list = new System.Collections.ArrayList();             
            list.Add("SSMHDJobs.DataJob.Graphics.VerificationS.png");
            list.Add("SSMHDJobs.DataJob.Graphics.VerificationM.png");
            list.Add("SSMHDJobs.DataJob.Graphics.VerificationL.png");       

            ImagePanelItem imgItem = new ImagePanelItem("Storage",
                new CALDAVIOBaseImage(list),
                new Point(21,1));
            AddImage(imgItem);
        }

        /// <summary>
        /// Left empty so nothing is drawn straight to the screen; OnPaint paints the background
        /// into the bitmap instead.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = Graphics.FromImage(_bitmap);
            // The background and foreground both render into _bitmap through the same
            // PaintEventArgs, and then the clip-rectangle part of the bitmap is drawn at the same
            // position on screen.
            PaintEventArgs pEvent = new PaintEventArgs(g, e.ClipRectangle);
            base.OnPaintBackground(pEvent);
            base.OnPaint(pEvent);
            e.Graphics.DrawImage(_bitmap, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle, GraphicsUnit.Pixel);
            g.Dispose();
        }

    }
}
