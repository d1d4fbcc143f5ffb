/*
 * Wraps a LaneConfigForm as a job with the same create-once, dispose-on-close lifecycle as the
 * other jobs, plus special handling of the Portal2 click. For that portal the job first runs the
 * form's OK/Cancel logic with SkipClose set and reads whether the form agreed to close. Only then
 * does it stop the form's threads and forward the click; if the form declined, the click is
 * swallowed. TerminateThread lets the owner stop those threads while a form exists.
 */
#region Using Directives

using System;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;

using LorvoRa;
using SSMHDLanguage;
using HDProtocol;
#endregion

namespace SSMHDJobs
{
    public class LaneConfigJob : BaseJob
    {
        //********************************************************************
        public LaneConfigJob(ref Form parent) : base(ref parent) 
        {
            _parent = parent;
        }
        //********************************************************************
        public delegate void ConfigJobPortalEvent(string name);
        public event ConfigJobPortalEvent ConfigJobPortalClicked;
        //********************************************************************
        public bool IsActive
        {
            get
            {
                return (null != _configForm);
            }
        }
        //********************************************************************
        public Point StartLocation { get { return _startLocation; } set { _startLocation = value; } }
        public Point LastLocation { get { return (null == _configForm) ? StartLocation : _configForm.ActualLocation; } }
        //********************************************************************
        public override int StartJob(Point pos)
        {
            if (null == _configForm)
            {
                _configForm = new LaneConfigForm(ref _parent, pos, false, false, false);
                if (_configForm.LoadFailure)
                {
                    _configForm.Dispose();
                    _configForm = null;
                    // Signals failure with 0 and leaves IsActive false.
                    return 0;
                }
                _configForm._portals.PanelImageItemClick += new TextImagePanel.PanelImageItemEvent(PortalClicked);
                // Closing the form disposes it via QuitJob, after which TerminateThread does
                // nothing.
                _configForm.Closed += ConfigFormClosed;
            }
            _configForm.BringToFront();
            _configForm.Show();
            _configForm.Update();
            return 1;
        }
        //********************************************************************
        void ConfigFormClosed(Object sender, EventArgs e)
        {
            QuitJob();
        }
        //********************************************************************
        public override void QuitJob()
        {
            if (null != _configForm)
            {
                _configForm.Dispose();
                _configForm = null;
            }
        }
        //********************************************************************
        void PortalClicked(string name, int index)
        {
            if (null != ConfigJobPortalClicked)
            {
                // Portal2 is gated: SkipClose is set before OkCancelButtonClick runs, and
                // CloseTheThing afterwards decides the path. If it is false, SkipClose is cleared
                // again and ConfigJobPortalClicked is not raised, so the user stays on the form.
                // If it is true, TerminateThreads(10) runs before the event fires. Any other name,
                // such as Portal1, is forwarded directly, and none of this runs when there are no
                // subscribers.
                if (name == "Portal2")
                {
                    _configForm.SkipClose = true;
                    _configForm.OkCancelButtonClick(_configForm._portals, null);
                    if (!_configForm.CloseTheThing)
                    {
                        _configForm.SkipClose = false;
                        return;
                    }
                    else
                    {
                        _configForm.TerminateThreads(10);
                    }
                }
                ConfigJobPortalClicked(name);
            }
        }
        //********************************************************************
        public void TerminateThread()
        {
            // Does nothing when no form exists, for example before StartJob or after the form has
            // closed.
            if(_configForm != null)  //Only if Lane Config is active
            {
                _configForm.TerminateThreads(10);
            }
            
        }
        //********************************************************************
        private LaneConfigForm _configForm; // Configuration Screen
        private Point          _startLocation;
        //********************************************************************
    }
}
