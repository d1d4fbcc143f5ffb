/*
 * Wraps one LaneVerificationForm window as a job. StartJob creates the form on its first call and
 * returns 0 if the form fails to load; otherwise it brings the existing form forward and returns
 * 1. When the user closes the form, QuitJob disposes it and clears the reference, so IsActive
 * turns false and LastLocation falls back to StartLocation. Portal clicks on the form are passed
 * on as VerifyJobPortalClicked only when a subscriber exists and the user answers Yes to the
 * form's logging prompt.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using LorvoRa;
using HDProtocol;
using static LorvoRa.TextImagePanel;

namespace SSMHDJobs
{
    public class LaneVerificationJob : BaseJob
    {
        public delegate void VerifyJobPortalEvent(string name);
        public event VerifyJobPortalEvent VerifyJobPortalClicked;

        LaneVerificationForm _verifyForm;
        Point _startLocation;

        #region LaneVerificationClass
        public LaneVerificationJob(ref Form parent) : base(ref parent)
        {
            _parent = parent;
        }

        public bool IsActive
        {
            get
            {
                if (_verifyForm != null)
                    return true;
                return false;
            }
            
        }

        public Point StartLocation
        {
            get 
            {
                return _startLocation; 
            }
            set { _startLocation = value; }
        }

        public Point LastLocation
        {
            get
            {
                if (_verifyForm != null)
                    return _verifyForm.ActualLocation;
                // With no open form, this gives the last value assigned to StartLocation, which is
                // (0,0) if it was never set.
                return StartLocation;
            }
        }

        public override int StartJob(Point pos)
        {
            if (_verifyForm == null)
            {
                _verifyForm = new LaneVerificationForm(ref _parent, pos, false, false, false);
                // A form that failed to load is disposed and dropped, so the next StartJob call
                // tries to build it again.
                if(_verifyForm.LoadFailure)
                {
                    _verifyForm.Dispose();
                    _verifyForm = null;
                    return 0;
                }
                _verifyForm._portals.PanelImageItemClick += PortalClicked;
                _verifyForm.Closed += VerifyFormClosed;
            }
            _verifyForm.BringToFront();
            _verifyForm.Show();
            _verifyForm.Update();
            return 1;            
        }

        private void VerifyFormClosed(object sender, EventArgs e)
        {
            QuitJob();
        }

        public override void QuitJob()
        {
            if (_verifyForm != null)
            {
                _verifyForm.Dispose();
                _verifyForm = null;
            }
        }

        private void PortalClicked(string name, int index)
        {
            // The && short-circuits, so the logging prompt appears only when someone listens for
            // the event; any answer other than Yes drops the click.
            if ((VerifyJobPortalClicked != null) && (_verifyForm.NotifyLoggingToBeSwitchedOff() == DialogResult.Yes))
            {
                // Only the Portal1 click stops the form's data thread before the event is raised;
                // other portal names skip this step.
                if (name == "Portal1")
                    _verifyForm.TerminateDataThread(10);

                VerifyJobPortalClicked(name);
            }
        }

        public void TerminateThread()
        {
            if (_verifyForm != null)
                _verifyForm.TerminateDataThread(10);
        }


        #endregion
    }
}
