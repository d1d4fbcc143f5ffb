/*
 * Shows the sensor's last power-up, power-down and reboot times and lets the user reboot the
 * sensor. The constructor builds the controls and then queries the sensor once through
 * UpdatePowerInfo. If that query fails, it shows an error dialog and sets LoadFailure, which
 * PowerJob checks so it can dispose the form instead of showing it. The reboot button sends a
 * reboot message and then polls for power events for up to about 21 seconds. UpdatePowerInfo only
 * writes the three time strings and OnPaint draws them, so a Refresh is needed before new values
 * appear.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.Threading;
using HDProtocol;
using LorvoRa;
using SSMHDLanguage;

namespace SSMHDJobs
{
    /// <summary>
    /// Form for querying and (optionally) modifying Power Event and Reboot information from sensor
    /// </summary>
    public class PowerForm : BaseGroupForm
    {
        private CALDAVIOBaseButton _closeBtn;
        private CALDAVIOBaseButton _rebootBtn;

        private Font _font;
        private Font _powerFont;

        private String _powerUp;
        private String _powerDown;
        private String _rebootTime;

        private CALDAVIOBaseLabel _pwrUpLbl;
        private CALDAVIOBaseLabel _pwrDwnLbl;
        private CALDAVIOBaseLabel _rebootLbl;

        /// <summary>
        /// Public so PowerJob can subscribe to its PortalClick event once the form is built.
        /// </summary>
        public PortalsPanel _portals;

        /// <summary>
        /// Limits the retries of the query without reboot in UpdatePowerInfo; the wait after a
        /// reboot uses its own limit of 20.
        /// </summary>
        private const int ALLOWED_REBOOT_ATTEMPTS = 2;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parent"></param>
        public PowerForm(ref Form parent, Point pos, Boolean startIcon, Boolean taskbar, Boolean sip)
            : base(ref parent, pos, startIcon, taskbar, sip)
        {
            this.ShowTitleBar = true;
            this.UseBackgroundImageInBoxes = true;
            this.BorderColor = Color.FromArgb(85, 85, 85);

            Assembly myAssembly = Assembly.GetExecutingAssembly();
            // Both icons come from embedded resources; the second is requested at 16 by 16, passed
            // through MultiAdjust.
            this.Icon = new Icon(myAssembly.GetManifestResourceStream("SSMHDJobs.ToolsJob.Graphics.power.ico"));
            _iconCE = new Icon(myAssembly.GetManifestResourceStream("SSMHDJobs.ToolsJob.Graphics.powerT.ico"),
                                            BaseGlobals.MultiAdjust(16,true,true),BaseGlobals.MultiAdjust(16,true,true));

            Text = SSMHDStrings.STR("Power");

            _font = BaseGlobals.MultiAdjust(new Font("Tahoma", 8F, FontStyle.Bold),true,true);
            // _font goes through MultiAdjust and is used for the buttons. _powerFont stays at a
            // plain 8 point and is used for the labels and for the time strings that OnPaint draws
            // into the bitmap.
            _powerFont = new Font("Tahoma", 8F, FontStyle.Bold);

            _portals = new PortalsPanel(new Rectangle(95, 299, 49, 13));
            _portals.ShowBackgroundImage = true;
            _portals.AddPortal("Portal7", new Point(2, 2), false);
            _portals.AddPortal("Portal8", new Point(21, 2), false);
            // Portal9 is added as the selected entry, so it is drawn pressed and is not made
            // clickable; Portal7 and Portal8 take clicks.
            _portals.AddPortal("Portal9", new Point(39, 2), true);
            this.Controls.Add(_portals);

            _closeBtn = new CALDAVIOBaseButton();
            _closeBtn.MaxWidth = BaseGlobals.MultiAdjust(200, true, true);
            _closeBtn.GrowDirection = CALDAVIOBaseButton.Grow.Down;
            _closeBtn.Text = SSMHDStrings.STR("Close");
            _closeBtn.Font = _font;
            _closeBtn.Bounds = BaseGlobals.MultiAdjust(3, 276, 54, 17,true,true,true);
            _closeBtn.BackColor = Color.LightGray;
            _closeBtn.Click += new EventHandler(CloseBtnClick);
            this.Controls.Add(_closeBtn);

            // Add outline box for power information
            GroupBoxes = new Rectangle[1] { new Rectangle(11, 16, 213, 206) };
            GroupColors[0] = Color.Black;

            // Initialize the sensor power information
            _powerUp = "00/00/00 00:00:00";
            // These placeholders last only until the query at the end of the constructor succeeds;
            // if it fails, the form is flagged with LoadFailure and is not shown.
            _powerDown = "00/00/00 00:00:00";
            _rebootTime = "00/00/00 00:00:00";


            _pwrUpLbl = new CALDAVIOBaseLabel(new Rectangle(20, 28, 209, 14));
            _pwrUpLbl.TextFont = _powerFont;
            _pwrUpLbl.TextColor = Color.White;
            _pwrUpLbl.Text = SSMHDStrings.STR("Power Up:");
            _pwrUpLbl.TextAlign = CALDAVIOBaseLabel.Alignment.Left;
            AddLabel(_pwrUpLbl);

            _pwrDwnLbl = new CALDAVIOBaseLabel(new Rectangle(20, 82, 209, 14));
            _pwrDwnLbl.TextFont = _powerFont;
            _pwrDwnLbl.TextColor = Color.White;
            _pwrDwnLbl.Text = SSMHDStrings.STR("Power Down:");
            _pwrDwnLbl.TextAlign = CALDAVIOBaseLabel.Alignment.Left;
            AddLabel(_pwrDwnLbl);

            _rebootLbl = new CALDAVIOBaseLabel(new Rectangle(20, 136, 209, 14));
            _rebootLbl.TextFont = _powerFont;
            _rebootLbl.TextColor = Color.White;
            _rebootLbl.Text = SSMHDStrings.STR("Reboot:");
            _rebootLbl.TextAlign = CALDAVIOBaseLabel.Alignment.Left;
            AddLabel(_rebootLbl);

            _rebootBtn = new CALDAVIOBaseButton();
            _rebootBtn.MaxWidth = BaseGlobals.MultiAdjust(200, true, true);
            _rebootBtn.GrowDirection = CALDAVIOBaseButton.Grow.Left;
            _rebootBtn.Text = SSMHDStrings.STR("Reboot");
            _rebootBtn.Font = _font;
            _rebootBtn.Bounds = BaseGlobals.MultiAdjust(47, 185, 143, 21,true,true,true);
            _rebootBtn.BackColor = Color.LightGray;
            _rebootBtn.Click += new EventHandler(RebootBtnClick);
            this.Controls.Add(_rebootBtn);

            // The query runs last, once every control exists, so the failure dialog can be placed
            // using the form's own location and size. The early return leaves the form built but
            // flagged.
            if (!UpdatePowerInfo(false))
            {
                Rectangle r = new Rectangle(this.ActualLocation.X, this.ActualLocation.Y, this.Width, this.Height);
                MessageDlg dlg = new MessageDlg(SSMHDStrings.STR("Failed to retrieve power messages!"), MessageDlgButtons.Ok, true, r, 0,180,100);
                dlg.Text = SSMHDStrings.STR("Query Failed!");
                dlg.Icon = this.IconCE;

                Cursor.Current = Cursors.Default;
                dlg.ShowDialog();

                // PowerJob.StartJob reads this right after construction, then disposes the form
                // and returns 0.
                LoadFailure = true;
                return;
            }
        }

        public Boolean LoadFailure { get; set; }

        /// <summary>
        /// Close form
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CloseBtnClick(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Reboot sensor and get updated power up and power down event information
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RebootBtnClick(object sender, EventArgs e)
        {
            Cursor.Current = Cursors.WaitCursor;
            RebootSensorMsg rsm = new RebootSensorMsg();
            // The reboot message's own result is not read. Success is judged only by whether the
            // power-event query afterwards gets a valid response.
            rsm.Communicate();
            if (!UpdatePowerInfo(true))
            {
                Rectangle r = new Rectangle(this.ActualLocation.X, this.ActualLocation.Y, this.Width, this.Height);
                MessageDlg dlg = new MessageDlg(SSMHDStrings.STR("Failed to retrieve power messages!"), MessageDlgButtons.Ok, true, r, 0,180,100);
                dlg.Text = SSMHDStrings.STR("Query Failed!");
                dlg.Icon = this.IconCE;

                // The wait cursor set at the start of the click is cleared before the modal
                // dialog, so it does not stay up while the message is shown.
                Cursor.Current = Cursors.Default;
                dlg.ShowDialog();
            }

            // Repaints so OnPaint draws the new strings. After a failed query the previous values
            // stay, because UpdatePowerInfo assigns them only on a valid response.
            this.Refresh();
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Update power information display in the form
        /// </summary>
        /// <param name="reboot"></param>
        /// <returns></returns>
        private Boolean UpdatePowerInfo(Boolean reboot)
        {
            // Make three attempts to get a response
            int retry = 0;
            // One query is sent up front, and the loop below resends it while the response is
            // invalid.
            GetPowerEventMsg pe = new GetPowerEventMsg();
            pe.Communicate();
            while (!pe.ValidResponse)
            {
                // Without reboot, retry counts 0, 1, 2 over the passes, so the query is sent at
                // most three times before this returns false.
                if ( !reboot && (retry == ALLOWED_REBOOT_ATTEMPTS))
                {
                    return false;
                }

                if (reboot)
                {
                    // With reboot, each pass first waits one second. The check against 20 comes
                    // after the 21st sleep, so there are up to 21 queries and about 21 seconds of
                    // waiting, all on the thread that handled the click, before this gives up.
                    Thread.Sleep(1000);
                    if (retry == 20)
                    {
                        return false;
                    }
                }
                pe.Communicate();
                retry = retry + 1;
            }

            // Each string is the date from MMDDYYYY with '/' separators, then a space, then
            // TimeString.
            _powerUp = pe.PowerUp.MMDDYYYY('/') + " " + pe.PowerUp.TimeString(true, true);
            _powerDown = pe.PowerDown.MMDDYYYY('/') + " " + pe.PowerDown.TimeString(true, true);
            _rebootTime = pe.Reboot.MMDDYYYY('/') + " " + pe.Reboot.TimeString(true, true);

            return true;
        }

        #region Drawing

        /// <summary>
        /// Overwrite to prevent base background drawing - draw background in OnPaint
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        /// <summary>
        /// Overwrite to draw the title bar, background, images and the close button before the selection buttons are drawn
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = Graphics.FromImage(_bitmap);
            PaintEventArgs p = new PaintEventArgs(g, e.ClipRectangle);
            // The bitmap is cleared to BackColor on every paint. Base painting, the labels and the
            // three value strings are then drawn on it, each value 20 pixels below its label's top
            // (48, 102 and 156 against 28, 82 and 136).
            g.Clear(this.BackColor);
            base.OnPaintBackground(p);
            base.OnPaint(p);
            _pwrUpLbl.OnDraw(g, true);
            _pwrDwnLbl.OnDraw(g, true);
            _rebootLbl.OnDraw(g, true);
            BaseGlobals.DrawString(g, _powerUp, _powerFont, Color.White, 44, 48, true);
            BaseGlobals.DrawString(g, _powerDown, _powerFont, Color.White, 44, 102, true);
            BaseGlobals.DrawString(g, _rebootTime, _powerFont, Color.White, 44, 156, true);
            // Unlike the panels, the whole bitmap is copied at the origin rather than just the
            // clip region.
            e.Graphics.DrawImage(_bitmap, 0, 0);
            g.Dispose();
        }

        #endregion
    }
}
