/*
 * Manages a single DataStorageForm as a job. StartJob lazily creates it at the given position,
 * disposes and forgets it if loading failed, and on success subscribes to the form's Portals click
 * event and its Closed event. Later StartJob calls skip creation and just raise, show and repaint
 * the existing form. When the form closes, QuitJob disposes it and nulls the field, so IsActive
 * turns false and LastLocation reverts to StartLocation. Portal clicks are re-raised as
 * StorageJobPortalClicked with just the name.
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
    public class DataStorageJob : BaseJob
    {
        //********************************************************************
        public DataStorageJob(ref Form parent) : base(ref parent) 
        {
            _parent = parent;
        }
        //********************************************************************
        public delegate void StorageJobPortalEvent(string name);
        public event StorageJobPortalEvent StorageJobPortalClicked;
        //********************************************************************
        public bool IsActive
        {
            get
            {
                return (null != _storageForm);
            }
        }
        //********************************************************************
        public Point StartLocation { get { return _startLocation; } set { _startLocation = value; } }
        public Point LastLocation { get { return (null == _storageForm) ? StartLocation : _storageForm.ActualLocation; } }
        //********************************************************************
        public override int StartJob(Point pos)
        {
            if (null == _storageForm)
            {
                _storageForm = new DataStorageForm(ref _parent, pos, false, false, false);
                // Returns 0 without leaving a form behind, so a later StartJob tries a fresh load.
                if (_storageForm.LoadFailure)
                {
                    _storageForm.Dispose();
                    _storageForm = null;
                    return 0;
                }
                _storageForm.Portals.PortalClick += new TextImagePanel.PanelImageItemEvent(PortalClicked);
                _storageForm.Closed += new System.EventHandler(StorageFormClosed);
            }
            // Runs for both a new and an existing form. Update forces the pending paint at once
            // instead of waiting for the message loop.
            _storageForm.BringToFront();
            _storageForm.Show();
            _storageForm.Update();
            return 1;
        }
        //********************************************************************
        void StorageFormClosed(Object sender, EventArgs e)
        {
            QuitJob();
        }
        //********************************************************************
        public override void QuitJob()
        {
            // Calling this with no form open, or a second time, does nothing.
            if (null != _storageForm)
            {
                _storageForm.Dispose();
                _storageForm = null;
            }
        }
        //********************************************************************
        void PortalClicked(string name, int index)
        {
            // The event is null when nobody has subscribed, and the click is then dropped.
            if (null != StorageJobPortalClicked)
            {
                StorageJobPortalClicked(name);
            }
        }
        //********************************************************************
        private DataStorageForm _storageForm; // Data Storage Screen
        private Point           _startLocation;
        //********************************************************************
    }
}
