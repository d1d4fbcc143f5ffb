namespace Obdelin.SS125Protocol {

	using System;

	/// <summary>
	/// Represents a DataConfigurationResponse.  This class is the response to an request for info and 
	/// is not used to send info to the DSP
	/// </summary>
	public class DataConfigurationResponsePayload : Z1Payload {
		/// <summary>
		/// 29 bytes in total: 25 data bytes plus a 4-byte overhead.
		/// </summary>
		private const int BUFFER_LENGTH = 29;
		
		/// <summary>
		/// Class constructor.  Needed by the serializer.
		/// </summary>
		public DataConfigurationResponsePayload() : base() {
			this.Header.MessageId = 0x03;
			this.Header.ReadWrite = 0x00;
			this.data = new byte[25];
		}
		
		/// <summary>
		/// Class contstructor
		/// </summary>
		/// <param name="bytes">the initial underlying buffer for this payload</param>
		public DataConfigurationResponsePayload(byte[] bytes) : base() {
			this.Buffer = bytes;
		}
		
		protected override int GetBufferLength() {
			return BUFFER_LENGTH;
		}
		
		/// <summary>
		/// The output rate in minutes between when the SS+125 will push data out.
		/// Default is 5 minutes.  Acceptable values 0-71 where 0 is off
		/// </summary>
		public ushort Interval { 
			get {
				var val = new byte[2];
				// Interval uses the first two data bytes, passed through the ByteFormat
				// conversion.
				System.Array.Copy(this.data, val, 2);
				return (ushort)ByteFormat.ByteArrayToLong(val); 
			}
			set {
				var val = ByteFormat.LongToByteArray(value, 2);
				System.Array.Copy(val, this.data, 2);
			}
		}
	}
}
