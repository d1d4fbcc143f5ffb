using System;

namespace Obdelin.SS125Protocol
{
	/// <summary>
	/// VersionInfo contains the DSP, FPGA, and FPAA version,
	/// each of which encodes the release date and HW/SW version
	/// </summary>
	[System.Serializable]
	public class VersionInfo
	{
		public VersionInfo(string osVersion)
		{
			this.OsVersion = osVersion;
			this.ParseVersion();
		}

		private void ParseVersion()
		{
			try
			{
				// Example:
				//	( 12070091 : 53080005 : 07073102 : 07072001 )
				string[] arr = this.OsVersion.Split(':');
			
				this.DspVersion		= new DspVersion(arr[0].Trim());
				this.AlgoVersion	= new AlgorithmVersion(arr[1].Trim());
				this.FpgaVersion	= new FPGAVersion(arr[2].Trim());
				this.FpaaVersion	= new FPAAVersion(arr[3].Trim());
			}
			catch {}
		}

		/// <summary>
		/// Returns the total OS version string
		/// </summary>
		public string OsVersion { get; set; }

		/// <summary>
		/// Returns the DSP chip API object
		/// </summary>
		public DspVersion DspVersion { get; set; }

		/// <summary>
		/// Returns the Algorithm Version object)
		/// </summary>
		public AlgorithmVersion AlgoVersion { get; set; }

		/// <summary>
		/// Returns the FPGA API version object
		/// </summary>
		public FPGAVersion FpgaVersion { get; set; }

		/// <summary>
		/// Returns the FPAA API version object
		/// </summary>
		public FPAAVersion FpaaVersion { get; set; }

		/// <summary>
		/// Detect 1.3+ sensors
		/// </summary>
		public bool IsOneDotThreeOrGreater { get { return this.DspVersion != null && this.DspVersion.IsOneDotThreeOrGreater; } }

		public string DisplayFull()
		{
			return string.Format("{0}, {1}, {2}, {3}",
				this.DspVersion == null ? "unknown" : this.DspVersion.DisplayFull(),
				this.AlgoVersion == null ? "unknown" : this.AlgoVersion.DisplayFull(),
				this.FpgaVersion == null ? "unknown" : this.FpgaVersion.DisplayFull(),
				this.FpaaVersion == null ? "unknown" : this.FpaaVersion.DisplayFull());
		}

		public string DisplaySimple()
		{
			return string.Format("{0}, {1}, {2}, {3}",
				this.DspVersion == null ? "unknown" : this.DspVersion.DisplaySimple(),
				this.AlgoVersion == null ? "unknown" : this.AlgoVersion.DisplaySimple(),
				this.FpgaVersion == null ? "unknown" : this.FpgaVersion.DisplaySimple(),
				this.FpaaVersion == null ? "unknown" : this.FpaaVersion.DisplaySimple());
		}
	}

	/// <summary>
	/// VersionDate contains the portins of a version string encoding
	/// a date, which includes the year, month, and day. It supports toString
	/// and returns the date as yyyy-MM-dd format.
	/// </summary>
	[System.Serializable]
	public class VersionDate
	{
		public VersionDate()
		{
			this.Date = DateTime.MinValue;
		}

		public VersionDate(string version)
		{
			this.Date = DateTime.MinValue;
			this.ParseVersion(version);
		}

		private void ParseVersion(string version)
		{
			try
			{
				// YYW DD
				// 053080 062907
				int year	= Int32.Parse(version.Substring(0, 2));
				// The third digit is read as hex and used as the month, so A to C give October to
				// December.
				int month	= Convert.ToInt32(version.Substring(2, 1), 16);
				int day		= Int32.Parse(version.Substring(3, 2));
				this.Date	= new DateTime(year + 2000, month, day);
			}
			catch (Exception e)
			{
				this.Date = DateTime.MinValue;
			}
		}

		public DateTime Date { get; set; }

		public override string ToString()
		{
			if (this.Date > DateTime.MinValue)
			{
				return this.Date.ToString("yyyy-MM-dd");
			}
			else
			{
				return "unknown";
			}
		}
	}


	/// <summary>
	/// DspVersion contains the DSPs version string, which contains the DSP api,
	/// hardware version, and what it thinks is the DSP chip.  We found in some
	/// OS 1.1.x version devices that the hw version part of the dsp string is
	/// not 7070, but instead something unexpected.  The Update OS procedure
	/// fails on these units due to this DSP check.  We think this issue occurred
	/// late in the hw 1.98 version release cycle.  It has been fixed already in
	/// the 1.99-4 version of hardware.
	/// </summary>
	[System.Serializable]
	public class DspVersion
	{
		public DspVersion(string version)
		{
			if (version.Length != 8)			// Format: YYW DDV HR D
			{
				new ArgumentException("Version string is not 8 characters in length");
			}

			// Date digits are taken from position 3 onward, not from the start of the string.
			this.VersionDate = new VersionDate(version.Substring(3, 5));

			try
			{
				// Runs after the date, so a bad hardware part does not affect the parsed date.
				this.HardwareMajorVersion = version.Substring(0, 1);
				this.HardwareMinorVersion = version.Substring(1, 1);
				this.Debug = version.Substring(2, 1).Equals("D");
			}
			catch (Exception e)
			{
				this.HardwareMajorVersion = "unknown";
				this.Debug = false;
			}

			// Releases dated on or after 2007-07-30 count as 1.3 or later; an unparsed date never
			// does.
			if (this.VersionDate.Date >= new DateTime(2007, 7, 30))
			{
				this.IsOneDotThreeOrGreater = true;
			}
		}

		public VersionDate VersionDate { get; set; }

		public string HardwareMajorVersion { get; set; }

		public string HardwareMinorVersion { get; set; }

		public bool Debug { get; set; }

		public bool IsOneDotThreeOrGreater { get; set; }

		public override string ToString()
		{
			return DisplayFull();
		}

		public string DisplayFull()
		{
			return string.Format("DSP: {0} HW v{1}.{2} Debug={3}", this.VersionDate, this.HardwareMajorVersion, this.HardwareMinorVersion, this.Debug);
		}

		public string DisplaySimple()
		{
			return this.VersionDate.ToString();
		}
	}


	[System.Serializable]
	public class AlgorithmVersion
	{
		public AlgorithmVersion(string version)
		{
			if (version.Length != 8)			// Format: YYW DDV HR D
			{
				new ArgumentException("Version string is not 8 characters in length");
			}

			this.VersionDate = new VersionDate(version.Substring(3, 5));

			try
			{
				// A "D" in the third position marks a diagnostic build.
				this.Diagnostic = version.Substring(2, 1).Equals("D");
			}
			catch (Exception e)
			{
				this.Diagnostic = false;
			}
		}

		public VersionDate VersionDate { get; set; }

		public bool Diagnostic { get; set; }

		public override string ToString()
		{
			return DisplayFull();
		}

		public string DisplayFull()
		{
			return string.Format("Algo: {0} Diagnostic={1}", this.VersionDate, this.Diagnostic);
		}

		public string DisplaySimple()
		{
			return this.VersionDate.ToString();
		}
	}
}
