/*
 * Runs the same lifecycle as the other job wrappers, here for a DataPushForm. StartJob creates the
 * form once, drops it on load failure, and hooks its portal-panel clicks and Closed event. QuitJob
 * disposes the form and clears the field that IsActive and LastLocation read. Click forwarding
 * differs: before a portal name is passed to PushJobPortalClicked, the form's own OK/Cancel click
 * handler is invoked.
 */
#region Using Directives

using System;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;

using LorvoRa;
using SSMHDLanguage;

#endregion

namespace SSMHDJobs
{
    public class DataPushJob : BaseJob
    {
        public DataPushJob(ref Form parent) : base(ref parent) 
        {
            _parent = parent;
        }
        //********************************************************************
        public bool IsActive
        {
            get
            {
                return (null != _pushForm);
            }
        }
        //********************************************************************
        public Point StartLocation { get { return _startLocation; } set { _startLocation = value; } }
        public Point LastLocation { get { return (null == _pushForm) ? StartLocation : _pushForm.ActualLocation; } }
        //********************************************************************
        public delegate void PushJobPortalEvent(string name);
        public event PushJobPortalEvent PushJobPortalClicked;
        //********************************************************************
        public override int StartJob(Point pos)
        {
            // Handlers are attached only when a new form is built, so repeated StartJob calls
            // don't subscribe twice.
            if (null == _pushForm)
            {
                _pushForm = new DataPushForm(ref _parent, pos, false, false, false);
                if (_pushForm.LoadFailure)
                {
                    _pushForm.Dispose();
                    _pushForm = null;
                    return 0;
                }
                _pushForm._portals.PanelImageItemClick += PortalClicked;
                // Any close of the form runs QuitJob, so the job does not keep holding a closed
                // form.
                _pushForm.Closed += PushFormClosed;
            }
            _pushForm.Update();
             _pushForm.BringToFront();
            _pushForm.Show();
            return 1;
        }
        //********************************************************************
        void PushFormClosed(Object sender, EventArgs e)
        {
            QuitJob();
        }
        //********************************************************************
        public override void QuitJob()
        {
            if (null != _pushForm)
            {
                _pushForm.Dispose();
                _pushForm = null;
            }
        }
        //********************************************************************
        void PortalClicked(string name, int index)
        {
            if (null != PushJobPortalClicked)
            {
                // This runs only when PushJobPortalClicked has a subscriber. The portal panel is
                // passed as sender with null event args, and whatever that handler does to the
                // form happens before listeners see the name. The panel's index argument is not
                // forwarded.
                _pushForm.OKCancelClick(_pushForm._portals, null);
                PushJobPortalClicked(name);
            }
        }
        //********************************************************************
        private DataPushForm  _pushForm;      // Push Screen
        private Point  _startLocation;
        //********************************************************************
    }
}
