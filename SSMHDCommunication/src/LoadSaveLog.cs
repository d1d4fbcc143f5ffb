using System;
using System.Collections.Generic;
using System.IO;

namespace SSMHDCommunication
{
	/// <summary>
	/// Key/value file that backup writes and restore reads, one "key=value" pair a line.
	/// Opened with "read" the file is loaded at once; opened with "write" it starts empty and
	/// reaches the disk only through SaveFile.
	/// </summary>
	public class LoadSaveLog
	{
		#region variables
		private string _fileName;
		private List<string> _keys;
		private Dictionary<string, string> _values;
		#endregion // variables

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="fileName">backup file</param>
		/// <param name="mode">"read" loads the file (a missing file throws); anything else starts empty</param>
		public LoadSaveLog( string fileName, string mode )
		{
			_fileName = fileName;
			_keys = new List<string>();
			_values = new Dictionary<string, string>();

			if ( mode == "read" )
			{
				using ( StreamReader reader = new StreamReader( fileName ) )
				{
					string line;
					while ( ( line = reader.ReadLine() ) != null )
					{
						int split = line.IndexOf( '=' );
						if ( split > 0 )
						{
							SetStringData( line.Substring( 0, split ), line.Substring( split + 1 ) );
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets the text stored under key, "" when the key is missing
		/// </summary>
		/// <param name="key"></param>
		/// <param name="category">set to whether the key was found</param>
		public string GetStringData( string key, ref bool category )
		{
			string value;
			category = _values.TryGetValue( key, out value );
			return ( category ? value : "" );
		}

		/// <summary>
		/// Gets the flag stored under key, false when the key is missing
		/// </summary>
		public bool GetBoolData( string key, ref bool category )
		{
			return ( GetStringData( key, ref category ).ToLower() == "true" );
		}

		/// <summary>
		/// Stores text under key, replacing an earlier value
		/// </summary>
		public void SetStringData( string key, string value )
		{
			if ( !_values.ContainsKey( key ) )
			{
				_keys.Add( key );
			}
			_values[key] = ( value == null ) ? "" : value;
		}

		/// <summary>
		/// Stores a flag under key
		/// </summary>
		public void SetStringData( string key, bool value )
		{
			SetStringData( key, value.ToString() );
		}

		/// <summary>
		/// Writes every stored pair to the file
		/// </summary>
		/// <returns>true once written; a write failure throws</returns>
		public bool SaveFile()
		{
			using ( StreamWriter writer = new StreamWriter( _fileName, false ) )
			{
				foreach ( string key in _keys )
				{
					writer.WriteLine( key + "=" + _values[key] );
				}
			}
			return ( true );
		}
	}
}
