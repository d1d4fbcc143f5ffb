/*
 * Draws the Settings tile, a bordered panel holding a "Settings" label and a gears image, with
 * separate colors and image files for the enabled, disabled and mouse-down looks. The Enabled
 * property switches between these looks by changing the panel's State and the image item's state
 * together. Painting goes through the base bitmap, as in the other panels.
 */
using LorvoRa;
using SSMHDLanguage;
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace SSMHDJobs
{
    public class SettingsPanel : TextImagePanel
    {

        public SettingsPanel() : base()
        {
            UseRefPt = true;
            Rect = new Rectangle(9, 116, 99, 75);

            // Set colors and backgrounds
            BorderWidth = 1;
            BorderColorEnabled = Color.FromArgb(85, 85, 85);
            // Disabled border and fill are set beside the enabled ones because the Enabled setter
            // can switch this panel to its disabled look.
            BorderColorDisabled = Color.FromArgb(79, 79, 79);
            BackgroundFillEnabled = Color.Black;
            BackgroundFillDisabled = Color.FromArgb(3, 3, 3);
            BackgroundFillMouseDown = Color.FromArgb(234, 171, 0);
            BackgroundImageEnabled = BackgroundImageType.ImageAndFill;
            BackgroundImageDisabled = BackgroundImageType.ImageAndFill;
            ShowBackgroundImage = true;
            CropBackgroundImage = true;

            ImageItemsIgnorePanelMouseDown = false;

            // Add Settings Label
            CALDAVIOBaseLabel settingsLabel = new CALDAVIOBaseLabel();
            settingsLabel.Text = SSMHDStrings.STR("Settings");
            settingsLabel.TextFont = new Font("Tahoma", 9f, FontStyle.Bold);
            settingsLabel.TextRect = new Rectangle(5, 54, 94, 16);
            settingsLabel.ShowDots = true;
            settingsLabel.TextAlign = CALDAVIOBaseLabel.Alignment.LeftTop;

            StringPanelItem spi = new StringPanelItem(settingsLabel, Color.White, Color.FromArgb(153, 153, 153), Color.Black);
            AddString(spi);

            // Add Settings Picture
            ArrayList fileList = new ArrayList();
            // Nine files in three groups of three, named for the enabled, disabled and mouse-down
            // states; these match the states the Enabled setter assigns.
            fileList.Add("SSMHDJobs.SettingsJob.Graphics.EnabledGearsS.png");
            fileList.Add("SSMHDJobs.SettingsJob.Graphics.EnabledGearsM.png");
            fileList.Add("SSMHDJobs.SettingsJob.Graphics.EnabledGearsL.png");
            fileList.Add("SSMHDJobs.SettingsJob.Graphics.DisabledGearsS.png");
            fileList.Add("SSMHDJobs.SettingsJob.Graphics.DisabledGearsM.png");
            fileList.Add("SSMHDJobs.SettingsJob.Graphics.DisabledGearsL.png");
            fileList.Add("SSMHDJobs.SettingsJob.Graphics.MouseDownGearsS.png");
            fileList.Add("SSMHDJobs.SettingsJob.Graphics.MouseDownGearsM.png");
            fileList.Add("SSMHDJobs.SettingsJob.Graphics.MouseDownGearsL.png");

            ImagePanelItem ipi = new ImagePanelItem("Gears", new CALDAVIOBaseImage(fileList), new Point(30, 5));
            AddImage(ipi);
        }

        /// <summary>
        /// Hides the control's Enabled with a version based on PanelState. The getter returns false
        /// only for PanelState.Disabled, so any other state reads as enabled.
        /// </summary>
        public Boolean Enabled
        {
            get
            {
                if (State == PanelState.Disabled)
                {
                    return false;
                }

                return true;
            }
            set
            {
                if (value)
                {
                    // State changes only on a real transition. For example, setting true on a
                    // disabled panel moves both the image and the panel to Enabled, while setting
                    // true again changes nothing.
                    if (State == PanelState.Disabled)
                    {
                        // Images[0] is the gears item, the only image the constructor adds. It is
                        // written back after its state changes so the list holds the updated item.
                        ImagePanelItem ipi = (ImagePanelItem)Images[0];
                        ipi.State = ItemState.Enabled;
                        Images[0] = ipi;

                        State = PanelState.Enabled;
                    }
                }
                else
                {
                    if (State == PanelState.Enabled)
                    {
                        ImagePanelItem ipi = (ImagePanelItem)Images[0];
                        ipi.State = ItemState.Disabled;
                        Images[0] = ipi;

                        State = PanelState.Disabled;
                    }
                }

                // The underlying control is left enabled in every case, so disabling changes only
                // the drawn look, through State.
                base.Enabled = true;
            }
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = Graphics.FromImage(_bitmap);
            PaintEventArgs p = new PaintEventArgs(g, e.ClipRectangle);
            base.OnPaintBackground(p);
            // Draws into _bitmap, then copies the clip region to the same place on screen.
            base.OnPaint(p);
            e.Graphics.DrawImage(_bitmap, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle, GraphicsUnit.Pixel);
            g.Dispose();
        }
    }
}
