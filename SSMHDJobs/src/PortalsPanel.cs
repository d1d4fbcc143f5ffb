/*
 * Shows a row of portal selection buttons and reports which one was clicked. AddPortal puts one
 * image item on the panel for each portal. The constructor routes the base panel's item-click
 * event through PortalClicked, which raises PortalClick only for items whose name contains
 * "Portal". Painting goes into the base bitmap first and is then copied to the screen, while the
 * empty OnPaintBackground keeps the base class from drawing a background straight to the screen.
 */
using LorvoRa;
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace SSMHDJobs
{
    /// <summary>
    /// Class for drawing Portal output selection panel
    /// </summary>
    public class PortalsPanel : TextImagePanel
    {
        /// <summary>
        /// Raised with the item's name and index; PowerJob subscribes to it through the form's
        /// public _portals field.
        /// </summary>
        public event TextImagePanel.PanelImageItemEvent PortalClick;

        /// <summary>
        /// PortalsPanel constructor
        /// </summary>
        /// <param name="rect"></param>
        public PortalsPanel(Rectangle rect)
        {
            Rect = rect;
            
            CropBackgroundImage = true;
            BackgroundImageEnabled = BackgroundImageType.ImageOnly9;

            ConstantBackground = true;
            ShowBackgroundImage = true;
            ShowBorder = false;

            // The panel itself takes no clicks; clicks come from the image items, and AddPortal
            // switches that on only for unselected portals.
            Clickable = false;

            // Subscribed here so every item click passes the name filter in PortalClicked before
            // any outside listener sees it.
            PanelImageItemClick += PortalClicked;
        }

        /// <summary>
        /// Overwrite to prevent base background drawing - draw background in OnPaint
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        /// <summary>
        /// Overwrite to draw the background + images before the selection buttons are drawn
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = Graphics.FromImage(_bitmap);
            PaintEventArgs p = new PaintEventArgs(g, e.ClipRectangle);
            // Background and items are drawn into the off-screen bitmap, and then only the clip
            // region of that bitmap is copied to the same position on screen.
            base.OnPaintBackground(p);
            base.OnPaint(p);
            e.Graphics.DrawImage(_bitmap, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle, GraphicsUnit.Pixel);
            g.Dispose();
        }

        /// <summary>
        /// Translates item clicks into portal clicks - unforunately no skipping items in bmpButtonPanel
        /// </summary>
        /// <param name="name"></param>
        /// <param name="index"></param>
        private void PortalClicked(string name, int index)
        {
            // Any name containing "Portal", such as "Portal7", is passed on; clicks on items with
            // other names are dropped.
            if (name.IndexOf("Portal") >= 0)
            {
                if (PortalClick != null)
                {
                    PortalClick(name, index);
                }
            }
        }

        /// <summary>
        /// Add a portal selection button to the Portalspanel
        /// </summary>
        /// <param name="name"></param>
        /// <param name="location"></param>
        /// <param name="selected"></param>
        public void AddPortal(string name, Point location, bool selected)
        {
            ArrayList fileList = new ArrayList();

            // The nine files form three groups of three, named for the enabled, disabled and
            // mouse-down looks; a selected portal uses the mouse-down files in all three groups,
            // so it looks pressed whatever its state.
            if (selected)
            {
                fileList.Add("SSMHDJobs.LanesJob.Graphics.MouseDownPortalS.png");
                fileList.Add("SSMHDJobs.LanesJob.Graphics.MouseDownPortalM.png");
                fileList.Add("SSMHDJobs.LanesJob.Graphics.MouseDownPortalL.png");

                fileList.Add("SSMHDJobs.LanesJob.Graphics.MouseDownPortalS.png");
                fileList.Add("SSMHDJobs.LanesJob.Graphics.MouseDownPortalM.png");
                fileList.Add("SSMHDJobs.LanesJob.Graphics.MouseDownPortalL.png");

                fileList.Add("SSMHDJobs.LanesJob.Graphics.MouseDownPortalS.png");
                fileList.Add("SSMHDJobs.LanesJob.Graphics.MouseDownPortalM.png");
                fileList.Add("SSMHDJobs.LanesJob.Graphics.MouseDownPortalL.png");
            }
            else
            {
                fileList.Add("SSMHDJobs.LanesJob.Graphics.EnabledPortalS.png");
                fileList.Add("SSMHDJobs.LanesJob.Graphics.EnabledPortalM.png");
                fileList.Add("SSMHDJobs.LanesJob.Graphics.EnabledPortalL.png");

                fileList.Add("SSMHDJobs.LanesJob.Graphics.DisabledPortalS.png");
                fileList.Add("SSMHDJobs.LanesJob.Graphics.DisabledPortalM.png");
                fileList.Add("SSMHDJobs.LanesJob.Graphics.DisabledPortalL.png");

                fileList.Add("SSMHDJobs.LanesJob.Graphics.MouseDownPortalS.png");
                fileList.Add("SSMHDJobs.LanesJob.Graphics.MouseDownPortalM.png");
                fileList.Add("SSMHDJobs.LanesJob.Graphics.MouseDownPortalL.png");
            }

            ImagePanelItem pii = new ImagePanelItem(name, new CALDAVIOBaseImage(fileList), location);

            // The selected portal keeps ImagePanelItem's default clickability; only unselected
            // portals are switched on here.
            if (!selected)
            {
                pii.Clickable = true;
            }

            AddImage(pii);
        }
    }
}
