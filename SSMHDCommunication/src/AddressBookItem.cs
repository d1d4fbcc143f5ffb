/*
 * Holds one address-book entry for a device reached either over a serial port or over the network,
 * and converts it to and from a single '?'-delimited string. The string constructor hands the text
 * to fromString, which assigns through the Type and Baud setters so that those values are
 * normalized on the way in. toString writes the raw fields back out in the same order. _type
 * always stores the untranslated key "Serial" or "Internet" and is translated only when read
 * through Type. GetListItem turns the entry into a list row and can drop it by connection type.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SSMHDCommunication
{
	/// <summary>
	/// Structure for information stored on each address in the book.
	/// </summary>
	public class AddressBookItem
	{
		#region Fields

        private string _type;
        private string _subnet_id;
        private string _serialNum;
        private string _description;

        private string _ipAddress;
        private string _comPort;

        private string _ipPort;
        private string _baud;

        /// <summary>
        /// Public index that is only read here, where it becomes the suffix of Id_Tag.
        /// </summary>
        public int _idx;
		#endregion

		#region Constructors

		/// <summary>
		/// Default constructor
		/// </summary>
		public AddressBookItem()
		{
            // Only the description gets a value here; every other field stays null until it is
            // set, and the dialog's Item setter checks several of them for null.
            _description = "";
		}

		/// <summary>
		/// Constructor with serialized info as a parameter.
		/// </summary>
        public AddressBookItem( string info )
		{
			fromString( info );
		}
		#endregion

		#region Properties

        public string Id_Tag
        {
            // Joins the raw type key, the subnet/ID and the index, e.g. "Serial", "1/23" and 4
            // give "Serial1/23-4".
            get { return _type + _subnet_id + "-" + _idx; }
        }
        /// <summary>
        /// SensorId field
        /// </summary>
        public string SubnetID
        {
            get { return _subnet_id; }
            set { _subnet_id = value; }
        }

        /// <summary>
        /// Connection type field, in english
        /// </summary>
        public string Type
        {
            get { return SSMHDLanguage.SSMHDStrings.STR(_type); }
            // Accepts either the translated word or the untranslated key. Any other value leaves
            // _type unchanged, so an entry with an unknown type keeps only its first four fields
            // when parsed.
            set 
            { 
                LorvoRa.Language.BaseStrings.LoadLanguage( "Revert" );
				if( value == SSMHDLanguage.SSMHDStrings.STR("Serial") || LorvoRa.Language.BaseStrings.STR(value) == "Serial"  )
                    _type = "Serial";
				else if( value == SSMHDLanguage.SSMHDStrings.STR("Internet") || LorvoRa.Language.BaseStrings.STR(value) == "Internet"  )
                    _type = "Internet"; 
            }
        }

		/// <summary>
		/// Serial Number field
		/// </summary>
		public string Serial
		{
            get { return _serialNum; }
            set { _serialNum = value; }
		}

		/// <summary>
		/// Description field
		/// </summary>
		public string Description
		{
            get { return _description; }
            set { _description = value; }
		}
		
        /// <summary>
		/// Internet address field
		/// </summary>
		public string IP_Address
		{
            get { return _ipAddress; }
            set { _ipAddress = value; }
		}

        /// <summary>
        /// Internet port field
        /// </summary>
        public string IP_Port
        {
            get { return _ipPort; }
            set { _ipPort = value; }
        }


		/// <summary>
		/// COM Port field
		/// </summary>
        public string COM_Port
		{
            get { return _comPort; }
            set { _comPort = value; }
        }
		
		/// <summary>
		/// Baud Rate field
		/// </summary>
        public string Baud
		{
            get { return SSMHDLanguage.SSMHDStrings.STR(_baud); }
			set 
			{ 
				// The digits are extracted first, so "19200 bps" and "19200" both become "19200
				// bps". Any rate not listed, including the translated "Search", is stored as
				// "Search".
				switch( GetBaudNumber(value) )
				{
                    case "9600": _baud = "9600 bps"; break;
                    case "19200": _baud = "19200 bps"; break;
                    case "38400": _baud = "38400 bps"; break;
                    case "57600": _baud = "57600 bps"; break;
                    case "115200": _baud = "115200 bps"; break;
                    default: _baud = "Search"; break;
                }
			}
        }
        #endregion Properties

        /// <summary>
        /// Returns the value with every non-digit character removed, e.g. "57600 bps" gives
        /// "57600". The translated "Search" is returned unchanged so that the Baud setter falls
        /// through to its default case.
        /// </summary>
        private string GetBaudNumber( string value )
        {
            string str = value;
            if( value != SSMHDLanguage.SSMHDStrings.STR("Search") )
            {
                for ( int j = 0; j < str.Length; j++ )
                {
                    if ( Char.IsNumber( str[j] ) == false )
                    {
                        str = str.Replace( str[j], ' ' );
                    }
                }
                str = str.Replace( " ", "" );
            }
            return str;
        }

        public string FormatedSubnetID
        {
            get
            {
                // Expects "subnet/id" with two numeric parts. Int32.Parse throws on non-numeric
                // text, and a value without '/' fails when the second part is indexed.
                string[] pathways = _subnet_id.Split( '/' );
                int subnet_id = Int32.Parse( pathways[0] );
                int id = Int32.Parse( pathways[1] );
                // Zero-pads both parts, e.g. "1/23" becomes "001/00023".
                return string.Format( "{0:000}/{1:00000}", subnet_id, id );
            }
        } 
        
        /// <summary>
		/// Serializes the entire object into a string, so that it can be written to a file or setting.
		/// </summary>
        public string toString()
        {
            string sBuild = "";
            // Produces six fields: type, subnet/ID, serial, description, then either COM port and
            // baud or IP address and port. An entry with no type serializes to an empty string.
            if( _type == "Serial" )
            {
                // '?' is removed from the description because it is the field delimiter, and a
                // stray one would shift every later field when the entry is parsed back.
                sBuild = this._type + "?" + this._subnet_id + "?" + this._serialNum + "?"
                            + this._description.Replace( "?", "" ) + "?" + this._comPort + "?" + this._baud;
            }
            else if( _type == "Internet" )
            {
                sBuild = this._type + "?" + this._subnet_id + "?" + _serialNum + "?"
                    + this._description.Replace( "?", "" ) + "?" + this._ipAddress + "?" + this._ipPort;
            }

            return sBuild;
        }

		/// <summary>
		/// Deserializes the information into it's internal properties.
		/// </summary>
        /// <param name="info">the address book entry to be parsed.</param>
		private void fromString( string info )
		{
			List<string> parsed = new List<string>(info.Split( '?' ));

			// A seven-field string has an extra leading field, which is dropped so the remaining
			// six line up with the order toString writes.
			if( parsed.Count == 7 )
				parsed.RemoveAt( 0 );

			try
			{
				Type = parsed[0];
				SubnetID = parsed[1];
				Serial = parsed[2];
				Description = parsed[3];

				// Tests the stored key rather than the translated Type value, so the check is the
				// same in every language.
				if( _type == "Serial" )
				{
					COM_Port = parsed[4];
					Baud = parsed[5];
				}
				else if( _type == "Internet" )
				{
					IP_Address = parsed[4];
					IP_Port = parsed[5];
				}
			}
			catch( System.Exception ) // incorrectly formatted data will break important stuff.
			{
                // Reached when the text has fewer fields than the indexes read. Every field is
                // reset, including ones assigned before the failure, and the entry falls back to
                // an empty serial entry.
                _type = "Serial";
                _subnet_id = "";
                _serialNum = "";
                _description = "";
                _comPort = "";
                _baud = "";

                _ipAddress = "";
                _ipPort = "";
			}
		}

        /// <summary>
		/// Generates a ListViewItem that displays the important information from the addressbook entry.
		/// </summary>
		/// <returns></returns>
		public System.Windows.Forms.ListViewItem GetListItem( string filter )
		{
            // Builds ten columns: column 3 is filled below with connection details, and column 4
            // holds Id_Tag.
            System.Windows.Forms.ListViewItem item = new System.Windows.Forms.ListViewItem( new string[] { this.SubnetID, this.Description, this.Serial, null, this.Id_Tag, null, null, null, null, null } );

            // The filter is compared with the translated Type, and the translated "All" lets every
            // entry through. Otherwise null is returned, so callers must handle a missing row.
            if ( filter != SSMHDLanguage.SSMHDStrings.STR("All") && filter != Type )
                return null;

			if( _type == "Serial" )
			{
				item.ImageIndex = 0;
                // Adds the unit to older stored rates as a side effect, e.g. "9600" becomes "9600
                // bps". "Search" is left as it is.
                if ( !_baud.StartsWith( "Search" ) && !_baud.EndsWith( "bps" ) ) _baud = _baud.Trim() + " bps";
				item.SubItems[3].Text = String.Format( SSMHDLanguage.SSMHDStrings.STR("port")+":{0}   " + SSMHDLanguage.SSMHDStrings.STR("baud") + ":{1}", this.COM_Port, this.Baud );
			}
            else if( _type == "Internet" )
			{
				item.ImageIndex = 1;
				item.SubItems[3].Text = String.Format( SSMHDLanguage.SSMHDStrings.STR("ip")+":{0}   " + SSMHDLanguage.SSMHDStrings.STR("port") + ":{1}", this.IP_Address, this.IP_Port );
			}
			return item;
		}
	}
}
