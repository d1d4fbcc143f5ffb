using System;
using System.Drawing;
using System.Windows.Forms;
using LorvoRa;
using SSMHDLanguage;

namespace SSMHDJobs
{
    /// <summary>
    /// Class for starting and ending the Power form
    /// </summary>
    public class PowerJob : BaseJob
    {
        /// <summary>
        /// Listeners receive only the portal name. The index is dropped.
        /// </summary>
        public delegate void PowerJobPortalEvent(string name);
        public event PowerJobPortalEvent PowerJobPortalClicked;

        private PowerForm _powerForm;
        private Point _startLocation;

        public PowerJob(ref Form parent) : base(ref parent)
        {
            _parent = parent;
        }

        /// <summary>
        /// Returns whether the Power form is active or not
        /// </summary>
        public Boolean IsActive
        {
            get
            {
                // Active means a form instance is held. QuitJob clears it once the form closes.
                if (_powerForm != null)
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
        /// Location of form the last time Power was closed - used to adjust Jobs menu for reselection
        /// </summary>
        public Point LastLocation
        {
            get
            {
                // While the form is open this is its current position. After QuitJob it falls back
                // to StartLocation.
                if (_powerForm != null)
                {
                    return _powerForm.ActualLocation;
                }
                else
                {
                    return StartLocation;
                }
            }
        }

        /// <summary>
        /// Start Power and register for form closed event
        /// </summary>
        /// <returns></returns>
        public override int StartJob(Point pos)
        {
            // An open form is reused and only brought forward, so the sensor is not queried again
            // and the handlers are attached once.
            if (_powerForm == null)
            {
                _powerForm = new PowerForm(ref _parent, pos, false, false, false);

                // Set when the power query failed in the constructor. The form is disposed, and 0
                // tells the caller nothing was shown.
                if (_powerForm.LoadFailure == true)
                {
                    _powerForm.Dispose();
                    _powerForm = null;
                    return 0;
                }

                // Only the unselected portals (Portal7 and Portal8) are clickable, so only they
                // reach this handler.
                _powerForm._portals.PortalClick += PortalClicked;
                _powerForm.Closed += PowerFormClosed;
            }

            _powerForm.BringToFront();
            _powerForm.Show();
            _powerForm.Update();

            return 1;
        }

        /// <summary>
        /// Wrap up PowerForm when PowerForm closed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PowerFormClosed(object sender, EventArgs e)
        {
            // However the form is closed, it is disposed and the reference cleared, so the next
            // StartJob queries the sensor afresh.
            QuitJob();
        }

        /// <summary>
        /// End Power
        /// </summary>
        public override void QuitJob()
        {
            // Repeated calls do nothing once the reference is null.
            if (_powerForm != null)
            {
                _powerForm.Dispose();
                _powerForm = null;
            }
        }

        /// <summary>
        /// When a portal selection is made, inform the listener of the portal selection
        /// </summary>
        /// <param name="name"></param>
        private void PortalClicked(string name, int index)
        {
            if (PowerJobPortalClicked != null)
            {
                PowerJobPortalClicked(name);
            }
        }
    }
}
