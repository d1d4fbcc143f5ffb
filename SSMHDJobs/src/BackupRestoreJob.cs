using System;
using System.Drawing;
using System.Windows.Forms;
using LorvoRa;
using SSMHDLanguage;

namespace SSMHDJobs
{
    /// <summary>
    /// Class for starting and ending the Backup Restore form
    /// </summary>
    public class BackupRestoreJob : BaseJob
    {
        /// <summary>
        /// Listeners receive only the item name. The index from the panel is dropped.
        /// </summary>
        public delegate void BackupRestoreJobPortalEvent(string name);
        public event BackupRestoreJobPortalEvent BackupRestoreJobPortalClicked;

        private BackupRestoreForm _backupRestoreForm;
        private Point _startLocation;

        public BackupRestoreJob(ref Form parent) : base(ref parent)
        {
            _parent = parent;
        }

        /// <summary>
        /// Returns whether the Backup Restore form is active or not
        /// </summary>
        public Boolean IsActive
        {
            get
            {
                // Active means a form instance is held. QuitJob clears it once the form closes.
                if (_backupRestoreForm != null)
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
        /// Location of form the last time Backup Restore was closed - used to adjust Jobs menu for reselection
        /// </summary>
        public Point LastLocation
        {
            get
            {
                // While the form is open this is its current position. After QuitJob it falls back
                // to StartLocation.
                if (_backupRestoreForm != null)
                {
                    return _backupRestoreForm.ActualLocation;
                }
                else
                {
                    return StartLocation;
                }
            }
        }

        /// <summary>
        /// Start Backup Restore and register for form closed event
        /// </summary>
        /// <returns></returns>
        public override int StartJob(Point pos)
        {
            // An open form is reused and only brought forward, so the handlers below are attached
            // once per form instance.
            if (_backupRestoreForm == null)
            {
                _backupRestoreForm = new BackupRestoreForm(ref _parent, pos, false, false, false);

                // A form that failed to load is disposed rather than kept, so the next StartJob
                // tries again. A return of 0 tells the caller nothing was shown.
                if (_backupRestoreForm.LoadFailure == true)
                {
                    _backupRestoreForm.Dispose();
                    _backupRestoreForm = null;
                    return 0;
                }

                _backupRestoreForm._portals.PanelImageItemClick += PortalClicked;
                _backupRestoreForm.Closed += BackupRestoreFormClosed;
            }

            _backupRestoreForm.BringToFront();
            _backupRestoreForm.Show();
            _backupRestoreForm.Update();

            // 1 means the form is showing, whether it is new or reused.
            return 1;
        }

        /// <summary>
        /// Wrap up BackupRestore form when BackupRestore closed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BackupRestoreFormClosed(object sender, EventArgs e)
        {
            // However the form is closed, it is disposed and the reference cleared, so IsActive
            // becomes false.
            QuitJob();
        }

        /// <summary>
        /// End Backup Restore
        /// </summary>
        public override void QuitJob()
        {
            // Repeated calls do nothing once the reference is null.
            if (_backupRestoreForm != null)
            {
                _backupRestoreForm.Dispose();
                _backupRestoreForm = null;
            }
        }

        /// <summary>
        /// When a portal selection is made, inform the listener of the portal selection
        /// </summary>
        /// <param name="name"></param>
        private void PortalClicked(string name, int index)
        {
            if (BackupRestoreJobPortalClicked != null)
            {
                BackupRestoreJobPortalClicked(name);
            }
        }
    }
}
