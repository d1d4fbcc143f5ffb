/*
 * Wraps a DataDefinitionForm in a job that creates the form at most once, reports whether it is
 * open and passes clicks on its portal images on to subscribers. StartJob builds the form, hooks
 * its events and shows it. Closing the form goes through QuitJob, which disposes the form and
 * clears the reference. The next StartJob therefore builds a fresh form.
 */
using LorvoRa;
using System.Windows.Forms;
using System.Drawing;

namespace SSMHDJobs {
    public class DataDefinitionJob : BaseJob {
        private DataDefinitionForm _definitionsForm = null;

        private Point _startLocation;

        public delegate void DefinitionJobPortalEvent(string name);
        public event DefinitionJobPortalEvent DefinitionJobPortalClicked;

        /// <summary>
        /// True exactly while a form instance is held, which lasts from a successful StartJob until
        /// QuitJob.
        /// </summary>
        public bool IsActive {
            get {
                if (_definitionsForm != null)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Returns the starting (i.e., default) location for this form in 
        /// terms of a Point data structure containing this form's top-left
        /// coordinates.
        /// </summary>
        public Point StartLocation {
            get {
                return _startLocation;
            }
            set {
                _startLocation = value;
            }
        }

        /// <summary>
        /// Returns the last location for this form in terms of a Point 
        /// data structure containing this form's last top-left coordinates.
        /// </summary>
        public Point LastLocation {
            // Falls back to StartLocation once the form has been disposed or was never created.
            get {
                if (_definitionsForm != null)
                    return _definitionsForm.ActualLocation;

                return StartLocation;
            }
        }

        public DataDefinitionJob(ref Form parent) : base(ref parent) {
            _parent = parent;
        }

        /// <summary>
        /// Returns 0 when the new form reports LoadFailure; that form is disposed and nothing is
        /// shown. Otherwise returns 1. When a form already exists, pos is ignored and the existing
        /// form is simply raised and shown.
        /// </summary>
        public override int StartJob(Point pos) {
            if (_definitionsForm == null) {
                _definitionsForm = new DataDefinitionForm(ref _parent, pos, false, false, false);

                if(_definitionsForm.LoadFailure) {
                    _definitionsForm.Dispose();
                    _definitionsForm = null;

                    return 0;
                }

                _definitionsForm._portals.PanelImageItemClick += PortalClicked;
                _definitionsForm.Closed += DefinitionsFormClosed;
            }

            _definitionsForm.BringToFront();
            _definitionsForm.Show();
            _definitionsForm.Update();

            return 1;
        }

        private void DefinitionsFormClosed(object sender, System.EventArgs e) {
            QuitJob();
        }

        public override void QuitJob() {
            if (_definitionsForm != null) {
                _definitionsForm.Dispose();
                _definitionsForm = null;
            }
        }

        private void PortalClicked(string name, int index) {
            if(DefinitionJobPortalClicked != null) {
                // The form's OK/Cancel handler runs with the portal panel as sender before
                // subscribers receive the name. Nothing happens at all when there is no
                // subscriber.
                _definitionsForm.OKCancelClick(_definitionsForm._portals, null);
                DefinitionJobPortalClicked(name);
            }
        }
    }
}
