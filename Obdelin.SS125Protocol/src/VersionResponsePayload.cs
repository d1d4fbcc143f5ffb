namespace Obdelin.SS125Protocol {

	using System;

	/// <summary>
	/// Represents a VersionResponse.  This class is the response to an request for info and 
	/// is not used to send info to the DSP
	/// </summary>
	public class VersionResponsePayload : Z1Payload {
		private const int BUFFER_LENGTH = 20;
		
		/// <summary>
		/// Class constructor.  Needed by the serializer.
		/// </summary>
		public VersionResponsePayload() : base() {
			this.Header.MessageId = 0x04;
			this.Header.ReadWrite = 0x00;
			// Four 4-byte fields: DSP code, algorithm, FPGA and FPAA, which adds up to 16.
			this.data = new byte[16];
		}
		
		/// <summary>
		/// Class contstructor
		/// </summary>
		/// <param name="bytes">the initial underlying buffer for this payload</param>
		public VersionResponsePayload(byte[] bytes) : base() {
			this.Buffer = bytes;
		}
		
		protected override int GetBufferLength() {
			return BUFFER_LENGTH;
		}
		
		/// <summary>
		/// Not currently used
		/// </summary>
		public UInt32 DspCodeRev { 
			get {
				var val = new byte[4];
				System.Array.Copy(this.data, 0, val, 0, 4);
				return (UInt32)ByteFormat.ByteArrayToLong(val);
			}
			set {
				var val = ByteFormat.LongToByteArray(value, 4);
				System.Array.Copy(val, 0, this.data, 0, 4);
			}
		}

		/// <summary>
		/// The DSP revision major, minor, and revision concatenated together with
		/// the major number being the most significant nibble.
		/// </summary>
		public UInt32 AlgorithmRev { 
			get {
				var val = new byte[4];
				System.Array.Copy(this.data, 4, val, 0, 4);
				return (UInt32)ByteFormat.ByteArrayToLong(val); 
			}
			set {
				var val = ByteFormat.LongToByteArray(value, 4);
				System.Array.Copy(val, 0, this.data, 4, 4);
			}
		}

		/// <summary>
        /// Returns the date of sensor based upon the FPGA Version.
		/// </summary>
		public UInt32 FpgaVersion { 
			get {
				var val = new byte[4];
				System.Array.Copy(this.data, 8, val, 0, 4);
				return (UInt32)ByteFormat.ByteArrayToLong(val); 
			}
			set {
				var val = ByteFormat.LongToByteArray(value, 4);
				System.Array.Copy(val, 0, this.data, 8, 4);
			}
		}

		public UInt32 FpaaVersion { 
			get {
				var val = new byte[4];
				System.Array.Copy(this.data, 12, val, 0, 4);
				return (UInt32)ByteFormat.ByteArrayToLong(val); 
			}
			set {
				var val = ByteFormat.LongToByteArray(value, 4);
				System.Array.Copy(val, 0, this.data, 12, 4);
			}
		}
	}
}
