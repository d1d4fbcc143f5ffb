using System;


namespace SSMHDJobs
{
	/// <summary>
	/// Used to store information about the download files.
	/// </summary>
	public class CALDAVIOLogFile
	{
		/// <summary>
		/// Instantiates a new CALDAVIOLogFile which stores information about a files meta data.
		/// </summary>
		/// <param name="fullpath">The full directory path where the file is stored.</param>
		/// <param name="filename">The filename including extension. (.csv)</param>
		/// <param name="creationTime">The date and time the file was created, or in this case stored locally.</param>
		/// <param name="exported">True if the log file has been exported.</param>
		public CALDAVIOLogFile(string fullpath, string filename, DateTime creationTime, bool exported)
		{
			// The values are stored as given. Nothing checks the file on disk.
			Fullpath = fullpath;
			// Filename is the key used to match entries during rescans and single-file deletion.
			Filename = filename;
			DownloadDate = creationTime;
			// This reflects whether the companion file existed when the object was built, and is
			// not updated later.
			Exported = exported;
		}


		/// <summary>
		/// Gets or sets the filename including extension.
		/// </summary>
		public string Filename { get; set; }


		/// <summary>
		/// Gets or sets the full path of the source file.
		/// </summary>
		public string Fullpath { get; set; }


		/// <summary>
		/// Gets or sets the download date of the file.
		/// </summary>
		public DateTime DownloadDate { get; set; }


		/// <summary>
		/// Gets or sets whether the file has been exported.
		/// </summary>
		public bool Exported { get; set; }
	}
}
