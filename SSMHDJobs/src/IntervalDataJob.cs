/*
 * Runs the interval data screen as a job. StartJob builds the form only when none exists, drops it
 * again when its first read failed, and wires its portal clicks and its Closed event; later calls
 * just bring the existing form forward. QuitJob, also reached when the user closes the form,
 * disposes it and clears the field, so the next StartJob builds a fresh form.
 */
#region Using Directives

using System;
using System.Drawing;
using System.Windows.Forms;

using LorvoRa;
using SSMHDLanguage;
using HDProtocol;

#endregion

namespace SSMHDJobs
{
    /// <summary>
    /// Owns at most one interval data form; a non-null form field marks the job as active.
    /// </summary>
    public class IntervalDataJob : BaseJob
    {
        //********************************************************************
        public IntervalDataJob(ref Form parent) : base(ref parent) 
        {
            _parent = parent;
        }
        //********************************************************************
        public delegate void IntervalDataJobPortalEvent(string name);
        public event IntervalDataJobPortalEvent IntervalDataJobPortalClicked;
        //********************************************************************
        public bool IsActive
        {
            get
            {
                return (null != _intervalDataForm);
            }
        }
        //********************************************************************
        public Point StartLocation { get { return _startLocation; } set { _startLocation = value; } }
        /// <summary>
        /// With no form open this falls back to StartLocation.
        /// </summary>
        public Point LastLocation { get { return (null == _intervalDataForm) ? StartLocation : _intervalDataForm.ActualLocation; } }
        //********************************************************************
        public override int StartJob(Point pos)
        {
            // With a form already open, pos is ignored and that form is only brought forward.
            if (null == _intervalDataForm)
            {
                _intervalDataForm = new IntervalDataForm(ref _parent, pos, false, false, false);
                if (_intervalDataForm.LoadFailure)
                {
                    _intervalDataForm.Dispose();
                    _intervalDataForm = null;
                    // 0 reports that no form is shown; the normal path returns 1.
                    return 0;
                }
                // Handlers are attached only to a new form, so repeated StartJob calls never
                // attach them twice.
                _intervalDataForm.Portals.PortalClick += new TextImagePanel.PanelImageItemEvent(PortalClicked);
                _intervalDataForm.Closed += new System.EventHandler(IntervalDataFormClosed);
            }
            _intervalDataForm.BringToFront();
            _intervalDataForm.Show();
            _intervalDataForm.Update();
            return 1;
        }
        //********************************************************************
        void IntervalDataFormClosed(Object sender, EventArgs e)
        {
            QuitJob();
        }
        //********************************************************************
        public override void QuitJob()
        {
            // The null check lets QuitJob run more than once, for instance after the Closed
            // handler has already run.
            if (null != _intervalDataForm)
            {
                _intervalDataForm.Dispose();
                _intervalDataForm = null;
            }
        }
        //********************************************************************
        void PortalClicked(string name, int index)
        {
            // Only the portal name is passed on; the index is dropped.
            if (null != IntervalDataJobPortalClicked)
            {
                IntervalDataJobPortalClicked(name);
            }
        }
        //********************************************************************
        private IntervalDataForm _intervalDataForm; // Interval Data Screen
        private Point           _startLocation;
        //********************************************************************
    }
}
