namespace Obdelin.SS125Protocol {
	
	using System;
	using System.Text;

	/// <summary>
	/// Represents an GeneralConfigurationResponsePayload.  This class is the response
	/// to an request for info and is not used to send info to the DSP
	/// </summary>
	public class GeneralConfigurationResponsePayload : Z1Payload {
		/// <summary>
		/// 87 bytes in total: 83 data bytes plus a 4-byte overhead.
		/// </summary>
		private readonly int BUFFER_LENGTH = 87;
		
		/// <summary>
		/// Class constructor.
		/// </summary>
		public GeneralConfigurationResponsePayload() : base() {
			this.Header.MessageId = 0x00;
			this.Header.ReadWrite = 0x00;
			// Layout: orientation 2, location 32, description 32, serial number 16, units 1, which
			// adds up to 83.
			this.data = new byte[83];
		}
		
		/// <summary>
		/// Class contstructor
		/// </summary>
		/// <param name="bytes">the initial underlying buffer for this payload</param>
		public GeneralConfigurationResponsePayload(byte[] bytes) : base() {
			this.Buffer = bytes;
		}
		
		protected override int GetBufferLength() {
			return this.BUFFER_LENGTH;
		}
		
		public String Orientation {
			get {
				var orientation = new Byte[2];
				System.Array.Copy(this.data, orientation, 2);
				return ByteFormat.BytesToString(orientation);
			}
			set {
				byte[] orientation = Encoding.ASCII.GetBytes(value);
 				// Longer input is cut to the field size. Shorter input is followed by zero bytes
 				// up to the field size.
 				System.Array.Clear(this.data, 0, 2);
 				System.Array.Copy(orientation, this.data, ((orientation.Length >= 2) ? 2 : orientation.Length));
			}
		}
		
		public String Location {
			get {
				var location = new Byte[32];
				System.Array.Copy(this.data, 2, location, 0, 32);
				return ByteFormat.BytesToString(location);
			}
			set {
				byte[] location = Encoding.ASCII.GetBytes(value);
				System.Array.Clear(this.data, 2, 32);
				System.Array.Copy(location, 0, this.data, 2, ((location.Length >= 32) ? 32 : location.Length));
			}
		}
		
		public String Description {
			get {
				var description = new Byte[32];
				System.Array.Copy(this.data, 34, description, 0, 32);
				// Description and serial number are trimmed when read. Orientation and location
				// are not.
				return ByteFormat.BytesToString(description).Trim();
			}
			set {
				byte[] description = Encoding.ASCII.GetBytes(value);
				System.Array.Clear(this.data, 34, 32);
				System.Array.Copy(description, 0, this.data, 34, ((description.Length >= 32) ? 32 : description.Length));
			}
		}
		
		public String SerialNumber {
			get {
				var sn = new Byte[16];
				System.Array.Copy(this.data, 66, sn, 0, 16);
				return ByteFormat.BytesToString(sn).Trim();
			}
			set {
				byte[] sn = Encoding.ASCII.GetBytes(value);
				System.Array.Clear(this.data, 66, 16);
				System.Array.Copy(sn, 0, this.data, 66, ((sn.Length >= 16) ? 16 : sn.Length));
			}
		}

		public Byte Units {
			get { return this.data[82]; }
			set { this.data[82] = value; }
		}
	}
}
