/*
 * Draws a Lanes tile with a lanes image and two clickable portal images, and reports portal clicks
 * through PortalClick. Its enabled state is a visual state: the hiding Enabled property switches
 * the first three images and the panel State between enabled and disabled looks, while the
 * underlying control stays enabled. Painting is double-buffered through _bitmap.
 */
#region Using Directives

using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

using LorvoRa;
using SSMHDLanguage;

#endregion

namespace SSMHDJobs
{
    public class LanesPanel : TextImagePanel
    {
        //********************************************************************
        public LanesPanel()
        {
            UseRefPt = true;
            Rect = new Rectangle(115, 6, 112, 136);
            BorderWidth = 1;
            BorderColorEnabled = Color.FromArgb(85, 85, 85);
            BackgroundFillEnabled = Color.Black;
            BackgroundFillDisabled = Color.FromArgb(3, 3, 3);
            BorderColorDisabled = Color.FromArgb(79, 79, 79);
            CropBackgroundImage = true;
            
			BackgroundImageEnabled = BackgroundImageType.Enabled;                
            ConstantBackground = true;
            ShowBackgroundImage = true;

            ImageItemsIgnorePanelMouseDown = true;


            StringPanelItem sp = new StringPanelItem(
            new CALDAVIOBaseLabel
            {
                Text = SSMHDStrings.STR("Lanes"),
                TextFont = new Font("Tahoma", 9, FontStyle.Bold),
                TextRect = new Rectangle(10, 114, 95, 16), ShowDots = true,
                TextAlign = CALDAVIOBaseLabel.Alignment.LowerLeft
            },
            Color.White, Color.FromArgb(153, 153, 153), Color.Black);
            AddString(sp);

            // Six names: three enabled and three disabled variants. The portal list below adds a
            // mouse-down set.
            ArrayList imageResNames = new ArrayList();
            imageResNames.Add("SSMHDJobs.LanesJob.Graphics.EnabledLanesS.png");
            imageResNames.Add("SSMHDJobs.LanesJob.Graphics.EnabledLanesM.png");
            imageResNames.Add("SSMHDJobs.LanesJob.Graphics.EnabledLanesL.png");
            imageResNames.Add("SSMHDJobs.LanesJob.Graphics.DisabledLanesS.png");
            imageResNames.Add("SSMHDJobs.LanesJob.Graphics.DisabledLanesM.png");
            imageResNames.Add("SSMHDJobs.LanesJob.Graphics.DisabledLanesL.png");

            // Added first, so it is Images[0]. Portal1 and Portal2 follow as Images[1] and
            // Images[2], and these are the three items the Enabled setter switches.
            ImagePanelItem ip = new ImagePanelItem("Lanes", new CALDAVIOBaseImage(imageResNames), new Point(22, 36));
            AddImage(ip);

            imageResNames = new ArrayList();
            imageResNames.Add("SSMHDJobs.LanesJob.Graphics.EnabledPortalS.png");
            imageResNames.Add("SSMHDJobs.LanesJob.Graphics.EnabledPortalM.png");
            imageResNames.Add("SSMHDJobs.LanesJob.Graphics.EnabledPortalL.png");
            imageResNames.Add("SSMHDJobs.LanesJob.Graphics.DisabledPortalS.png");
            imageResNames.Add("SSMHDJobs.LanesJob.Graphics.DisabledPortalM.png");
            imageResNames.Add("SSMHDJobs.LanesJob.Graphics.DisabledPortalL.png");
            imageResNames.Add("SSMHDJobs.LanesJob.Graphics.MouseDownPortalS.png");
            imageResNames.Add("SSMHDJobs.LanesJob.Graphics.MouseDownPortalM.png");
            imageResNames.Add("SSMHDJobs.LanesJob.Graphics.MouseDownPortalL.png");

            ImagePanelItem pc1 = new ImagePanelItem("Portal1", new CALDAVIOBaseImage(imageResNames), new Point(38, 12));
            pc1.Clickable = true;
            AddImage(pc1);
            
            ImagePanelItem pc2 = new ImagePanelItem("Portal2", new CALDAVIOBaseImage(imageResNames), new Point(60, 12));
            pc2.Clickable = true;
            AddImage(pc2);

            
            // Only clicks are handled here; there is no mouse-down highlighting as in
            // LanesMenuPanel.
            PanelImageItemClick += LanesImageItemClicked;
        }
        //********************************************************************
        public event TextImagePanel.PanelImageItemEvent PortalClick;
        //********************************************************************
        public new bool Enabled
        {
            // Hides Control.Enabled: any State other than Disabled, including pressed states,
            // reads as enabled.
            get 
            {
                if (PanelState.Disabled == State)
                    return false;
                return true;
            }
            set 
            {
                // Disabling happens only from Normal; in any other state, such as mouse-down, the
                // call leaves images and State as they are. Enabling likewise acts only when State
                // is Disabled.
                if (false == value)
                {
                    if (PanelState.Normal == State)
                    {
                        // Loops over the first three images with a count check, so a panel with
                        // fewer items just updates the ones it has.
                        for (int i = 0; i < 3; i++)
                        {
                            if ((null != Images) && (Images.Count > i))
                            {
                                ImagePanelItem imagePanelItem = (ImagePanelItem)Images[i];
                                imagePanelItem.State = ItemState.Disabled;
                                Images[i] = imagePanelItem;
                            }
                        }

                        State = PanelState.Disabled;
                    }
                }
                else
                {
                    if (PanelState.Disabled == State)
                    {
                        for (int i = 0; i < 3; i++)
                        {
                            if ((null != Images) && (Images.Count > i))
                            {
                                ImagePanelItem imagePanelItem = (ImagePanelItem)Images[i];
                                imagePanelItem.State = ItemState.Enabled;
                                Images[i] = imagePanelItem;
                            }
                        }
                        State = PanelState.Normal;
                    }
                }
                // Runs in every case, so the real control stays enabled and keeps getting input
                // even while it looks disabled. The lanes state is read from this property, not
                // from base.Enabled.
                base.Enabled = true;
            }
        }
        //********************************************************************
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }
        //********************************************************************
        protected override void OnPaint(PaintEventArgs e)
        {
            // Background and items go into _bitmap, and the empty OnPaintBackground prevents a
            // separate on-screen background pass. Only the clip rectangle is copied to the screen.
            Graphics g = Graphics.FromImage(_bitmap);
            PaintEventArgs pe = new PaintEventArgs(g, e.ClipRectangle);
            
            base.OnPaintBackground(pe);
            base.OnPaint(pe);
            
            e.Graphics.DrawImage(_bitmap, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle, GraphicsUnit.Pixel);
            g.Dispose();
        }
        //********************************************************************
        void LanesImageItemClicked(string name, int index)
        {
            // Any image whose name contains Portal is forwarded with its index; the lanes image is
            // not.
            if(name.IndexOf("Portal") >= 0)
            {
                if (null != PortalClick)
                    PortalClick(name, index);
            }
        }
        //********************************************************************
    }
}
