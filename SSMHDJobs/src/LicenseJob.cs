using System;
using System.Drawing;
using System.Windows.Forms;
using LorvoRa;
using SSMHDLanguage;

namespace SSMHDJobs
{
    /// <summary>
    /// Class for starting and ending the License form
    /// </summary>
    public class LicenseJob : BaseJob
    {
        /// <summary>
        /// Listeners receive only the portal name. The index is dropped.
        /// </summary>
        public delegate void LicenseJobPortalEvent(string name);
        public event LicenseJobPortalEvent LicenseJobPortalClicked;

        private LicenseForm _licenseForm;
        private Point _startLocation;

        public LicenseJob(ref Form parent) : base(ref parent)
        {
            _parent = parent;
        }

        /// <summary>
        /// Returns whether the License form is active or not
        /// </summary>
        public Boolean IsActive
        {
            get
            {
                // Active means a form instance is held. QuitJob clears it once the form closes.
                if (_licenseForm != null)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Location of form when started - used to adjust Jobs menu
        /// </summary>
        public Point StartLocation
        {
            get
            {
                return _startLocation;
            }
            set
            {
                _startLocation = value;
            }
        }

        /// <summary>
        /// Location of form the last time License was closed - used to adjust Jobs menu for reselection
        /// </summary>
        public Point LastLocation
        {
            get
            {
                // While the form is open this is its current position. After QuitJob it falls back
                // to StartLocation.
                if (_licenseForm != null)
                {
                    return _licenseForm.ActualLocation;
                }
                else
                {
                    return StartLocation;
                }
            }
        }

        /// <summary>
        /// Start License and register for form closed event
        /// </summary>
        /// <returns></returns>
        public override int StartJob(Point pos)
        {
            // An open form is reused and only brought forward, so the handlers below are attached
            // once per form instance.
            if (_licenseForm == null)
            {
                _licenseForm = new LicenseForm(ref _parent, pos, false, false, false);

                // A form that failed to load is disposed rather than kept, so the next StartJob
                // tries again. A return of 0 means nothing was shown.
                if (_licenseForm.LoadFailure == true)
                {
                    _licenseForm.Dispose();
                    _licenseForm = null;
                    return 0;
                }

                // PortalClick delivers only items whose name contains "Portal".
                _licenseForm._portals.PortalClick += PortalClicked;
                _licenseForm.Closed += LicenseFormClosed;
            }

            _licenseForm.BringToFront();
            _licenseForm.Show();
            _licenseForm.Update();

            // 1 means the form is showing, whether it is new or reused.
            return 1;
        }

        /// <summary>
        /// Wrap up LicenseForm when LicenseForm closed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LicenseFormClosed(object sender, EventArgs e)
        {
            // However the form is closed, it is disposed and the reference cleared, so IsActive
            // becomes false.
            QuitJob();
        }

        /// <summary>
        /// End License
        /// </summary>
        public override void QuitJob()
        {
            // Repeated calls do nothing once the reference is null.
            if (_licenseForm != null)
            {
                _licenseForm.Dispose();
                _licenseForm = null;
            }
        }

        /// <summary>
        /// When a portal selection is made, inform the listener of the portal selection
        /// </summary>
        /// <param name="name"></param>
        private void PortalClicked(string name, int index)
        {
            if (LicenseJobPortalClicked != null)
            {
                LicenseJobPortalClicked(name);
            }
        }
    }
}
