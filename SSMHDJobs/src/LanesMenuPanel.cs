/*
 * Draws a Lanes menu tile that holds two child panels, a ConfigurationPanel and a
 * VerificationPanel, each paired with a small portal image at the top: Portal1 with configuration
 * and Portal2 with verification. Pressing either a portal or its child panel highlights both,
 * because portal presses set the child's State and child presses set the portal item's State.
 * While a child is pressed, OnPaint draws its connecting line gold. Clicks on a portal or a child
 * panel all leave through the single PortalClick event with the portal's name, and painting goes
 * through an off-screen bitmap copied to the screen.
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
    public class LanesMenuPanel : TextImagePanel
    {
        //********************************************************************
        public LanesMenuPanel()
        {
            UseRefPt = true;
            Rect = new Rectangle(9, 6, 218, 258);
            BorderWidth = 1;
            BorderColorEnabled = Color.FromArgb(85, 85, 85);
            CropBackgroundImage = true;
            
            BackgroundImageEnabled = BackgroundImageType.Enabled;
            BackgroundImageMouseDown = BackgroundImageEnabled;
            ShowBackgroundImage = true;
            Clickable = true;

            StringPanelItem sp = new StringPanelItem(
            new CALDAVIOBaseLabel
            {
                Text = SSMHDStrings.STR("Lanes"),
                TextFont = new Font("Tahoma", 8, FontStyle.Bold),
                TextRect = new Rectangle(13, 235, 187, 16), ShowDots = true,
                TextAlign = CALDAVIOBaseLabel.Alignment.LowerRight
            },
            Color.White, Color.White, Color.White);
            AddString(sp);

            ArrayList imageResNames = new ArrayList();
            imageResNames.Add("SSMHDJobs.LanesJob.Graphics.LanesSmallS.png");
            imageResNames.Add("SSMHDJobs.LanesJob.Graphics.LanesSmallM.png");
            imageResNames.Add("SSMHDJobs.LanesJob.Graphics.LanesSmallL.png");

            // Images are added in the order lanes art, Portal1, Portal2. SubPanelMouseDown and
            // SubPanelMouseUp address the portals as Images[1] and Images[2], so inserting another
            // image before them would shift that mapping.
            ImagePanelItem ip = new ImagePanelItem("LanesSmall", new CALDAVIOBaseImage(imageResNames), new Point(10, 194));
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
            // Both portals share this list of nine names, three each for the enabled, disabled and
            // mouse-down looks.
            imageResNames.Add("SSMHDJobs.LanesJob.Graphics.MouseDownPortalL.png");

            ImagePanelItem pc1 = new ImagePanelItem("Portal1", new CALDAVIOBaseImage(imageResNames), new Point(144, 12));
            pc1.Clickable = true;
            AddImage(pc1);
            
            ImagePanelItem pc2 = new ImagePanelItem("Portal2", new CALDAVIOBaseImage(imageResNames), new Point(166, 12));
            pc2.Clickable = true;
            AddImage(pc2);

            _configPanel = new ConfigurationPanel();
            _configPanel.MouseDown += SubPanelMouseDown;
            _configPanel.MouseUp += SubPanelMouseUp;
            _configPanel.PanelClick += ConfigPanelClick;
            Controls.Add(_configPanel);

            _verifyPanel = new VerificationPanel();
            _verifyPanel.MouseDown += SubPanelMouseDown;
            _verifyPanel.MouseUp += SubPanelMouseUp;
            _verifyPanel.PanelClick += VerifyPanelClick;
            Controls.Add(_verifyPanel);

            // Portal item events from the base panel drive the two-way highlight and the outgoing
            // PortalClick.
            PanelImageItemMouseDown += LanesImageItemMouseDown;
            PanelImageItemMouseUp += LanesImageItemMouseUp;
            PanelImageItemClick += LanesImageItemClicked;
        }
        //********************************************************************
        public event TextImagePanel.PanelImageItemEvent PortalClick;
        //********************************************************************
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }
        //********************************************************************
        protected override void OnPaint(PaintEventArgs e)
        {
            // Everything is rendered into _bitmap first, and the empty OnPaintBackground keeps the
            // background from being painted straight to the screen. Only the clip rectangle is
            // copied out at the end.
            Graphics g = Graphics.FromImage(_bitmap);
            PaintEventArgs pe = new PaintEventArgs(g, e.ClipRectangle);
            
            base.OnPaintBackground(pe);
            base.OnPaint(pe);

            Color lineColor = Color.Gray;
            // The config connector runs from (144,19) down-left to (130,33) and turns gold while
            // the configuration panel is pressed.
            if(PanelState.MouseDown == _configPanel.State)
                lineColor = Color.Gold;
            
            BaseGlobals.DrawLine(g, lineColor, new Line(new FPoint(144, 19), new FPoint(130, 33)), true, true, false);

            lineColor = Color.Gray;
            if (PanelState.MouseDown == _verifyPanel.State)
                lineColor = Color.Gold;
            
            // The verification connector goes from (173,19) to (186,32), then straight down to
            // (186,136), one above the top of the VerificationPanel's Rect at y=137.
            BaseGlobals.DrawLine(g, lineColor, new Line(new FPoint(173, 19), new FPoint(186, 32)), true, true, false);
            BaseGlobals.DrawLine(g, lineColor, new Line(new FPoint(186, 32), new FPoint(186, 136)), true, true, false);

            e.Graphics.DrawImage(_bitmap, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle, GraphicsUnit.Pixel);
            g.Dispose();
        }
        //********************************************************************
        public override void Zoom()
        {
            // Child panels are separate controls, so they are zoomed explicitly along with the
            // base panel.
            _configPanel.Zoom();
            _verifyPanel.Zoom();
            base.Zoom();
        }
        //********************************************************************
        void LanesImageItemMouseDown(string name, int index)
        {
            bool needsInvalidate = false;

            // Only Portal1 and Portal2 react here. Refresh repaints at once, so the gold line and
            // the pressed child show while the button is still held.
            if(name.IndexOf("Portal") >= 0)
            {
                if(name == "Portal1")
                {
                    needsInvalidate = true;
                    _configPanel.State = PanelState.MouseDown;
                }
                else if(name == "Portal2")
                {
                    needsInvalidate = true;
                    _verifyPanel.State = PanelState.MouseDown;
                }

                if(true == needsInvalidate)
                    Refresh();
            }
        }
        //********************************************************************
        void LanesImageItemMouseUp(string name, int index)
        {
            // Releasing a portal returns its child panel to Normal and schedules repaints of both
            // the child and this panel, which turns the connector back to gray.
            if (name.IndexOf("Portal") >= 0)
            {
                if (name == "Portal1")
                {
                    _configPanel.State = PanelState.Normal;
                    _configPanel.Invalidate();
                }
                else if (name == "Portal2")
                {
                    _verifyPanel.State = PanelState.Normal;
                    _verifyPanel.Invalidate();
                }
                Invalidate();
            }
        }
        //********************************************************************
        void ConfigPanelClick(Object sender, Point p)
        {
            // A click on a child panel first restores the portal image through SubPanelMouseUp
            // with null args, which counts as a left-button release. It is then reported as a
            // Portal1 click with index 0.
            SubPanelMouseUp(sender, null);
            LanesImageItemClicked("Portal1", 0);
        }
        //********************************************************************
        void VerifyPanelClick(Object sender, Point p)
        {
            SubPanelMouseUp(sender, null);
            // Reported as a Portal2 click with index 1.
            LanesImageItemClicked("Portal2", 1);
        }
        //********************************************************************
        void LanesImageItemClicked(string name, int index)
        {
            // Only names containing Portal are forwarded, and only when PortalClick has
            // subscribers.
            if(name.IndexOf("Portal") >= 0)
            {
                if (null != PortalClick)
                    PortalClick(name, index);
            }
        }
        //********************************************************************
        void SubPanelMouseDown(Object sender, MouseEventArgs e)
        {
            // A null e is treated like a left press. Any other button goes to this panel's own
            // OnMouseDown instead of highlighting a portal.
            if((null != e) && MouseButtons.Left != e.Button)
            {
                OnMouseDown(e);
                return;
            }
            

            if(sender == _configPanel)
            {
                // Images[1] is Portal1; the item is read, changed and written back into Images.
                ImagePanelItem ipi = (ImagePanelItem)Images[1];
                ipi.State = ItemState.MouseDown;
                Images[1] = ipi;
                Refresh();
            }
            if(sender == _verifyPanel)
            {
                ImagePanelItem ipi = (ImagePanelItem)Images[2];
                ipi.State = ItemState.MouseDown;
                Images[2] = ipi;
                Refresh();
            }
        }
        //********************************************************************
        void SubPanelMouseUp(Object sender, MouseEventArgs e)
        {
            // Non-left releases are ignored. A null e, as passed by the click handlers, falls
            // through and resets the portal.
            if ((null != e) && MouseButtons.Left != e.Button)
            {
                return;
            }
            if(sender == _configPanel)
            {
                ImagePanelItem ipi = (ImagePanelItem)Images[1];
                ipi.State = ItemState.Enabled;
                Images[1] = ipi;
                Invalidate();
            }
            if (sender == _verifyPanel)
            {
                ImagePanelItem ipi = (ImagePanelItem)Images[2];
                ipi.State = ItemState.Enabled;
                Images[2] = ipi;
                Invalidate();
            }
        }
        //********************************************************************
        private ConfigurationPanel _configPanel;
        private VerificationPanel  _verifyPanel;
        //********************************************************************
    }
}
