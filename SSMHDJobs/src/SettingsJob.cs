/*
 * Runs one settings window as a job. StartJob creates the SettingsForm on its first call, or
 * reuses the open one, and then brings it to the front and shows it. Closing the form calls
 * QuitJob, which disposes the form and clears the reference, so the next StartJob builds a new
 * one. IsActive and LastLocation read that reference.
 */
using LorvoRa;
using System.Drawing;
using System.Windows.Forms;

namespace SSMHDJobs
{
    public class SettingsJob : BaseJob
    {
        #region Private Variables

        private SettingsForm _settingsForm = null;
        private Point _startLocation;

        #endregion Private Variables

        #region Constructor

        public SettingsJob(ref Form parent) : base(ref parent)
        {
            _parent = parent;
        }

        #endregion

        #region Properties

        public bool IsActive => _settingsForm != null ? true : false;

        public Point StartLocation
        {
            get => _startLocation;
            set => _startLocation = value;
        }

        public Point LastLocation => _settingsForm != null ? _settingsForm.ActualLocation : StartLocation;
        

        #endregion Properties

        #region Job Control

        public override int StartJob(Point pos)
        {
            if (_settingsForm == null)
            {
                _settingsForm = new SettingsForm(ref _parent, pos, false, false, false);

                // A form that failed to load is disposed and dropped, and StartJob returns 0; a
                // return of 1 means the form is showing.
                if (_settingsForm.LoadFailure)
                {
                    _settingsForm.Dispose();
                    _settingsForm = null;
                    return 0;
                }

                // This handler is attached only when the form is created, so reopening an existing
                // form adds no second handler.
                _settingsForm.Closed += new System.EventHandler(SettingsFormClosed);
            }

            _settingsForm.BringToFront();
            _settingsForm.Show();
            _settingsForm.Update();

            return 1;
        }

        private void SettingsFormClosed(object sender, System.EventArgs e)
        {
            QuitJob();
        }

        public override void QuitJob()
        {
            // The null check makes a repeated call do nothing once the form is gone.
            if(_settingsForm != null)
            {
                _settingsForm.Dispose();
                _settingsForm = null;
            }
        }

        #endregion Job Control
    }
}
