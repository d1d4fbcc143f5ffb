using System;

namespace Obdelin.SS125Protocol
{
	/// <summary>
	/// Parse the file VERSION string, messaging and displaying the date
	/// 
	/// Example File Format:
	///	[ OS_A 3.0.1 Wed Feb 11 17:19:25 2009 ]
	///	[ /IO/fpaaDriver.cpp:FpaaVersion() ]
	///	[ OS and FPAA v001.000.016 Built on 2009/02/11 17:19:25 ]<br/>
	/// [ OS and FPAA v001.000.017 Built on 2009/02/12 13:03:16 ]<br/>
	/// Example OS String
	/// FPAA: 0709T101:071009T4
	/// the leading 0709 refers to the FPAA API encoding a 2009 Sept release, the second half refers to the HW FPAA version
	/// 
	/// 0709 - release year i.e. 2009 September (i.e. every Sept ships up a unit)
	/// T101 - T for release'; 10 for version #10; 1 for revision 1 (i.e. 1.1) may track OS version
	///			unless app specific
	///			for this OS, all FPGA's should read 071110 to signify 1.1.0
	/// :  colon
	/// 071009T4	- Not relevant to this class being described
	/// </summary>
	[System.Serializable]
	public class FPGAVersion
	{
		public FPGAVersion()
		{
			this.Date = DateTime.MinValue;
		}

		public FPGAVersion(string version)
		{
			if (version.Length != 8)		// 071010 3
			{
				new ArgumentException("Version string is not 8 characters in length");
			}
			
			try
			{
				// Year and month come from the last four characters: "07071003" gives year 10,
				// month 0, which fails and leaves MinValue.
				int year = Int32.Parse(version.Substring(4, 2));
				// A single hex digit allows months 1 to 12 as 1 to C.
				int month = Convert.ToInt32(version.Substring(6, 1), 16);
				this.Date = new DateTime(year + 2000, month, 1);
			}
			catch (Exception e)
			{
				this.Date = DateTime.MinValue;
			}

			// Outside the try, so a non-digit last character throws out of the constructor.
			this.BuildNumber = Int32.Parse(version.Substring(7, 1));
		}

		public DateTime Date { get; set; }

		public int BuildNumber { get; set; }

		public string DisplayFull()
		{
			return string.Format("FPGA: {0} Build# {1}", this.GetDate(), this.BuildNumber);
		}

		public string DisplaySimple()
		{
			return string.Format("{0} Bld: {1}", this.GetDate(), this.BuildNumber);
		}

		private string GetDate()
		{
			if (this.Date > DateTime.MinValue)
			{
				return this.Date.ToString("yyyy-MM");
			}
			else
			{
				return "unknown";
			}
		}
	}
}
