/*
 * Owns at most one DataDownloadForm at a time and exposes it as a job that can be started,
 * re-shown and quit. StartJob builds the form on first use, discards it if it reports a load
 * failure, and otherwise hooks the form's portal clicks and its Closed event; later calls only
 * bring the existing form forward. Closing the form, by the user or through QuitJob, disposes it
 * and clears the field that IsActive and LastLocation read. Portal clicks leave the job as
 * DownloadJobPortalClicked, which carries only the portal name.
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
    public class DataDownloadJob : BaseJob
    {
        //********************************************************************
        public DataDownloadJob(ref Form parent) : base(ref parent) 
        {
            // This field is what StartJob passes by ref to the form constructor.
            _parent = parent;
        }
        //********************************************************************
        public delegate void DownloadJobPortalEvent(string name);
        public event DownloadJobPortalEvent DownloadJobPortalClicked;
        //********************************************************************
        public bool IsActive
        {
            get
            {
                return (null != _downloadForm);
            }
        }
        //********************************************************************
        public Point StartLocation { get { return _startLocation; } set { _startLocation = value; } }
        /// <summary>
        /// With no form open this falls back to StartLocation. StartJob itself places the form at
        /// its pos argument, not at StartLocation.
        /// </summary>
        public Point LastLocation { get { return (null == _downloadForm) ? StartLocation : _downloadForm.ActualLocation; } }
        //********************************************************************
        public override int StartJob(Point pos)
        {
            if (null == _downloadForm)
            {
                _downloadForm = new DataDownloadForm(ref _parent, pos, false, false, false);
                // On load failure the form is disposed and the field is reset, so IsActive stays
                // false. The return is 0 here and 1 once a form is shown.
                if (_downloadForm.LoadFailure)
                {
                    _downloadForm.Dispose();
                    _downloadForm = null;
                    return 0;
                }
                _downloadForm._portals.PortalClick += new TextImagePanel.PanelImageItemEvent(PortalClicked);
                _downloadForm.Closed += new System.EventHandler(DownloadFormClosed);
            }
            _downloadForm.BringToFront();
            _downloadForm.Show();
            _downloadForm.Update();
            return 1;
        }
        //********************************************************************
        void DownloadFormClosed(Object sender, EventArgs e)
        {
            QuitJob();
        }
        //********************************************************************
        public override void QuitJob()
        {
            if (null != _downloadForm)
            {
                _downloadForm.Dispose();
                _downloadForm = null;
            }
        }
        //********************************************************************
        void PortalClicked(string name, int index)
        {
            if (null != DownloadJobPortalClicked)
            {
                DownloadJobPortalClicked(name);
            }
        }
        //********************************************************************
        private DataDownloadForm _downloadForm; // Data Download Screen
        private Point            _startLocation;
        //********************************************************************
    }
}
