/*
 * Coordinates eleven job screens so that only one stays open at a time. The constructor creates
 * every job against the same parent form and wires each job's portal event, except the settings
 * job's, to EnterPortal. EnterPortal reads where the current screen sits, stops the verify and
 * config job threads, and starts the requested job at that location. It then calls QuitJob on
 * every other job. GetCurrentLocation picks the first active job in a fixed order and falls back
 * to the parent form's location.
 */
namespace SSMHD
{
	using LorvoRa;
	using SSMHDCommunication;
	using SSMHDJobs;
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	public class PortalKeeper
	{
		private SettingsJob _settingsJob;
		private LaneConfigJob _configJob;
		private LaneVerificationJob _verifyJob;
		private DataDefinitionJob _definitionJob;
		private DataStorageJob _storageJob;
		private DataDownloadJob _downloadJob;
		private DataPushJob _pushJob;
		private BackupRestoreJob _backupRestoreJob;
		private LicenseJob _licenseJob;
		private PowerJob _powerJob;
		private IntervalDataJob _intervalDataJob;
		/// <summary>
		/// Used only as the fallback location when no job reports itself active.
		/// </summary>
		private BaseForm _parent;

		public PortalKeeper(ref Form parent)
		{
			// The parent must be a BaseForm; the direct cast throws InvalidCastException
			// otherwise.
			this._parent = (BaseForm) parent;
			// No portal event is subscribed for the settings job here, unlike the ten jobs below.
			this._settingsJob = new SettingsJob(ref parent);
			this._configJob = new LaneConfigJob(ref parent);
			// Each portal event is wired to EnterPortal, so a portal click inside any of these
			// jobs is routed back here to switch screens.
			this._configJob.ConfigJobPortalClicked += new LaneConfigJob.ConfigJobPortalEvent(this.EnterPortal);
			this._verifyJob = new LaneVerificationJob(ref parent);
			this._verifyJob.VerifyJobPortalClicked += new LaneVerificationJob.VerifyJobPortalEvent(this.EnterPortal);
			this._definitionJob = new DataDefinitionJob(ref parent);
			this._definitionJob.DefinitionJobPortalClicked += new DataDefinitionJob.DefinitionJobPortalEvent(this.EnterPortal);
			this._intervalDataJob = new IntervalDataJob(ref parent);
			this._intervalDataJob.IntervalDataJobPortalClicked += new IntervalDataJob.IntervalDataJobPortalEvent(this.EnterPortal);
			this._storageJob = new DataStorageJob(ref parent);
			this._storageJob.StorageJobPortalClicked += new DataStorageJob.StorageJobPortalEvent(this.EnterPortal);
			this._downloadJob = new DataDownloadJob(ref parent);
			this._downloadJob.DownloadJobPortalClicked += new DataDownloadJob.DownloadJobPortalEvent(this.EnterPortal);
			this._pushJob = new DataPushJob(ref parent);
			this._pushJob.PushJobPortalClicked += new DataPushJob.PushJobPortalEvent(this.EnterPortal);
			this._backupRestoreJob = new BackupRestoreJob(ref parent);
			this._backupRestoreJob.BackupRestoreJobPortalClicked += new BackupRestoreJob.BackupRestoreJobPortalEvent(this.EnterPortal);
			this._licenseJob = new LicenseJob(ref parent);
			this._licenseJob.LicenseJobPortalClicked += new LicenseJob.LicenseJobPortalEvent(this.EnterPortal);
			this._powerJob = new PowerJob(ref parent);
			this._powerJob.PowerJobPortalClicked += new PowerJob.PowerJobPortalEvent(this.EnterPortal);
		}

		/// <summary>
		/// Calls QuitJob on every job except the one passed as sender, compared by reference. A
		/// null or non-job sender quits all eleven. The EventHandler shape lets it be hooked to
		/// events; e is ignored.
		/// </summary>
		public void CloseOpenPortals(object sender, EventArgs e)
		{
			if (sender != this._settingsJob)
			{
				this._settingsJob.QuitJob();
			}
			if (sender != this._configJob)
			{
				this._configJob.QuitJob();
			}
			if (sender != this._verifyJob)
			{
				this._verifyJob.QuitJob();
			}
			if (sender != this._definitionJob)
			{
				this._definitionJob.QuitJob();
			}
			if (sender != this._storageJob)
			{
				this._storageJob.QuitJob();
			}
			if (sender != this._downloadJob)
			{
				this._downloadJob.QuitJob();
			}
			if (sender != this._pushJob)
			{
				this._pushJob.QuitJob();
			}
			if (sender != this._backupRestoreJob)
			{
				this._backupRestoreJob.QuitJob();
			}
			if (sender != this._licenseJob)
			{
				this._licenseJob.QuitJob();
			}
			if (sender != this._powerJob)
			{
				this._powerJob.QuitJob();
			}
			if (sender != this._intervalDataJob)
			{
				this._intervalDataJob.QuitJob();
			}
		}

		/// <summary>
		/// Maps "Settings" to the settings job and "Portal1" to "Portal10" to the config, verify,
		/// definition, storage, download, push, backup/restore, license, power and interval data
		/// jobs. An unknown name starts nothing and quits nothing, though threads are still
		/// terminated.
		/// </summary>
		public void EnterPortal(string name)
		{
			// The location is read before any thread is stopped or any job is quit, so the new job
			// opens where the previous active job last was.
			Point currentLocation = this.GetCurrentLocation();
			// Only the verify and config jobs have threads stopped, and this runs for every name,
			// including the one being re-entered.
			this.TerminateThreads();
			switch (name)
			{
				case "Settings":
					this._settingsJob.StartJob(currentLocation);
					// The new job starts first and is then passed as sender, so CloseOpenPortals
					// skips it and quits only the others.
					this.CloseOpenPortals(this._settingsJob, null);
					break;

				case "Portal1":
					this._configJob.StartJob(currentLocation);
					this.CloseOpenPortals(this._configJob, null);
					break;

				case "Portal2":
					this._verifyJob.StartJob(currentLocation);
					this.CloseOpenPortals(this._verifyJob, null);
					break;

				case "Portal3":
					this._definitionJob.StartJob(currentLocation);
					this.CloseOpenPortals(this._definitionJob, null);
					break;

				case "Portal4":
					this._storageJob.StartJob(currentLocation);
					this.CloseOpenPortals(this._storageJob, null);
					break;

				case "Portal5":
					this._downloadJob.StartJob(currentLocation);
					this.CloseOpenPortals(this._downloadJob, null);
					break;

				case "Portal6":
					this._pushJob.StartJob(currentLocation);
					this.CloseOpenPortals(this._pushJob, null);
					break;

				case "Portal7":
					this._backupRestoreJob.StartJob(currentLocation);
					this.CloseOpenPortals(this._backupRestoreJob, null);
					break;

				case "Portal8":
					this._licenseJob.StartJob(currentLocation);
					this.CloseOpenPortals(this._licenseJob, null);
					break;

				case "Portal9":
					this._powerJob.StartJob(currentLocation);
					this.CloseOpenPortals(this._powerJob, null);
					break;

				case "Portal10":
					this._intervalDataJob.StartJob(currentLocation);
					this.CloseOpenPortals(this._intervalDataJob, null);
					break;
			}
		}

		/// <summary>
		/// Checks run in a fixed order and the first active job wins; the interval data job is
		/// checked last. If none is active, the parent form's ActualLocation is returned.
		/// </summary>
		public Point GetCurrentLocation()
		{
			if (this._settingsJob.IsActive)
			{
				return this._settingsJob.LastLocation;
			}
			if (this._configJob.IsActive)
			{
				return this._configJob.LastLocation;
			}
			if (this._verifyJob.IsActive)
			{
				return this._verifyJob.LastLocation;
			}
			if (this._definitionJob.IsActive)
			{
				return this._definitionJob.LastLocation;
			}
			if (this._storageJob.IsActive)
			{
				return this._storageJob.LastLocation;
			}
			if (this._downloadJob.IsActive)
			{
				return this._downloadJob.LastLocation;
			}
			if (this._pushJob.IsActive)
			{
				return this._pushJob.LastLocation;
			}
			if (this._backupRestoreJob.IsActive)
			{
				return this._backupRestoreJob.LastLocation;
			}
			if (this._licenseJob.IsActive)
			{
				return this._licenseJob.LastLocation;
			}
			if (this._powerJob.IsActive)
			{
				return this._powerJob.LastLocation;
			}
			if (this._intervalDataJob.IsActive)
			{
				return this._intervalDataJob.LastLocation;
			}
			return this._parent.ActualLocation;
		}

		public void TerminateThreads()
		{
			// Both fields are set in the constructor; the null checks matter only if
			// TerminateThreads is reached before construction finishes.
			if (this._verifyJob != null)
			{
				this._verifyJob.TerminateThread();
			}
			if (this._configJob != null)
			{
				this._configJob.TerminateThread();
			}
		}
	}
}
