/*
 * Draws the Verification tile that LanesMenuPanel holds as a child: a bordered, clickable panel
 * with a verification image and a centered label under it. Its background is set to the mouse-down
 * type with an amber mouse-down fill. LanesMenuPanel sets its State to MouseDown while Portal2 or
 * the panel itself is pressed. Like the other panels, it paints through _bitmap and copies the
 * clip rectangle out.
 */
#region Using Directives

using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using LorvoRa;
using SSMHDLanguage;

#endregion

namespace SSMHDJobs
{
    public class VerificationPanel : TextImagePanel
    {
        //********************************************************************
        public VerificationPanel()
        {
            // The top edge at y=137 sits one below where the menu's verification connector ends at
            // y=136.
            Rect = new Rectangle(62, 137, 143, 91);
            BorderWidth = 1;
            BorderColorEnabled = Color.FromArgb(85, 85, 85);
            CropBackgroundImage = true;
            
            BackgroundImageEnabled = BackgroundImageType.MouseDown;
            ShowBackgroundImage = true;
            BackgroundFillMouseDown = Color.FromArgb(234, 171, 0);
            Clickable = true;
            
            StringPanelItem sp = new StringPanelItem(
            new CALDAVIOBaseLabel
            {
                Text = SSMHDStrings.STR("Verification"),
                TextFont = new Font("Tahoma", 8, FontStyle.Bold),
                TextRect = new Rectangle(3, 72, 137, 16), ShowDots = true,
                TextAlign = CALDAVIOBaseLabel.Alignment.UpperCenter
            },
            Color.White, Color.White, Color.Black);
            AddString(sp);

            ArrayList imageResNames = new ArrayList();
            imageResNames.Add("SSMHDJobs.LanesJob.Graphics.VerificationS.png");
            imageResNames.Add("SSMHDJobs.LanesJob.Graphics.VerificationM.png");
            imageResNames.Add("SSMHDJobs.LanesJob.Graphics.VerificationL.png");

            ImagePanelItem ip = new ImagePanelItem("Verification", new CALDAVIOBaseImage(imageResNames), new Point(18, 7));
            AddImage(ip);
        }
        //********************************************************************
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }
        //********************************************************************
        protected override void OnPaint(PaintEventArgs e)
        {
            // Renders into _bitmap, with OnPaintBackground left empty so the background is drawn
            // only there. It then copies the clip rectangle to the screen.
            Graphics g = Graphics.FromImage(_bitmap);
            PaintEventArgs pe = new PaintEventArgs(g, e.ClipRectangle);
            
            base.OnPaintBackground(pe);
            base.OnPaint(pe);
        
            e.Graphics.DrawImage(_bitmap, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle, GraphicsUnit.Pixel);
            g.Dispose();
        }
        //********************************************************************
    }
}
