namespace SSMHD
{
	using LorvoRa;
	using System;
	using System.Collections;
	using System.IO;

	/// <summary>
	/// Runs the "Upgrade" command line: one firmware check and upgrade per sensor named in the
	/// upgrade file. Each line of the file holds a sensor's positional connection arguments, as
	/// on the command line: Serial or Internet, sensor config, device ID, then the port and baud
	/// (Serial) or the IP address and port number (Internet). Blank lines and lines starting
	/// with '#' are skipped; "null" leaves a stored value unchanged.
	/// </summary>
	public class BulkUpgrade
	{
		private const string CommKey = @"Software\OBDELIN\SSMCE\COMM";

		private string _file;
		private ArrayList _sensors = new ArrayList();
		private ArrayList _results = new ArrayList();
		private int _current;

		public BulkUpgrade(string file)
		{
			_file = file;
		}

		/// <summary>
		/// Reads the file and hands the first sensor's settings to the registry. False when the
		/// file cannot be read or names no sensor.
		/// </summary>
		public bool startUpgrades()
		{
			try
			{
				foreach (string line in File.ReadAllLines(_file))
				{
					string[] args = line.Split((char[]) null, StringSplitOptions.RemoveEmptyEntries);
					if (args.Length > 0 && !args[0].StartsWith("#"))
						_sensors.Add(args);
				}
			}
			catch (Exception e)
			{
				Console.WriteLine("Cannot read upgrade file " + _file + ": " + e.Message);
				return false;
			}
			if (_sensors.Count == 0)
			{
				Console.WriteLine("No sensors in upgrade file " + _file);
				return false;
			}
			_current = 0;
			WriteSettings();
			return true;
		}

		public void logResult(string result)
		{
			_results.Add(result);
		}

		public bool finishedUpgrades()
		{
			return _current >= _sensors.Count - 1;
		}

		public void nextUpgrade()
		{
			_current++;
			WriteSettings();
		}

		public void reportResults()
		{
			for (int i = 0; i < _sensors.Count; i++)
			{
				string result = i < _results.Count ? (string) _results[i] : "No result";
				Console.WriteLine(String.Join(" ", (string[]) _sensors[i]) + ": " + result);
			}
		}

		/// <summary>
		/// Writes the current sensor's settings under the keys CommJob reads when it connects
		/// with new settings.
		/// </summary>
		private void WriteSettings()
		{
			string[] args = (string[]) _sensors[_current];
			Console.WriteLine("Upgrading " + String.Join(" ", args));
			string[] names;
			string path;
			if (args[0] == "Internet")
			{
				path = CommKey + @"\Network";
				names = new string[] { "ConnectionType", "SensorConfig", "DeviceID", "IPAddress", "PortNumber" };
			}
			else
			{
				path = CommKey + @"\Serial";
				names = new string[] { "ConnectionType", "SensorConfig", "DeviceID", "Port", "Baud" };
			}
			BaseRegistry reg = new BaseRegistry(BaseGlobals.FullFramework);
			for (int i = 0; i < args.Length && i < names.Length; i++)
			{
				if (args[i] == "null")
					continue;
				string value = names[i] == "Baud" ? args[i] + " bps" : args[i];
				reg.SetString(0x80000001, i < 3 ? CommKey : path, names[i], value);
			}
		}
	}
}
