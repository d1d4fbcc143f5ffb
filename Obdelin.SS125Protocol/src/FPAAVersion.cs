namespace Obdelin.SS125Protocol {
	
    using System;

    /// <summary>
    /// This class is responsible for converting an FPAA numeric version number that is received from the SS+125 1.0x.x firmware
	/// and returning a workable string.
	/// </summary>
	[Serializable]
	public class FPAAVersion {

		/// <summary>
		/// Creates an FPAA Version object.
		/// </summary>
		/// <param name="version">FPAA version number as fecthed from the SS+125</param>
		public FPAAVersion(String version) { 
			// Only characters 3 to 7 are used as the version date. The first three are dropped.
			if (version.Length != 8) {
				throw new System.ArgumentException("Version string is not 8 characters in length");
			}			
			// ignor the first 3;
			this.VersionDate = new VersionDate(version.Substring(3, 5));
		} 

		/// <summary>
		/// The Version up and including the PCB Specifier
		/// </summary>
		public VersionDate VersionDate {
			get;set;
		}

		/// <summary>
		/// Formats a long version number of the FPAA as a string.
		/// </summary>
		/// <returns>A long formatted string representing the complete FPAA  revision.</returns>
		public string DisplayFull() {
			return string.Format("FPAA: {0}", this.VersionDate); 
		} 

		/// <summary>
		/// Formats a abbreviated version number of the FPAA as a string.
		/// </summary>
		/// <returns>A short formatted string representing the complete FPAA revision.</returns>
		public string DisplaySimple() {
			return this.VersionDate.ToString(); 
		}

	}
}
