namespace Obdelin.SS125Protocol {
	
	using System;

	/// <summary>
	/// Represents an IP Header used in the communication with DSP
	/// </summary>
	public class Z1Header {
		/// <summary>
		/// 10 header bytes plus 1 CRC byte. The CRC is kept outside data and added last by Buffer.
		/// </summary>
		private const int BUFFER_LENGTH = 11;
		private byte crc;
		private byte[] data = new byte[10];
		
		/// <summary>
		/// Generates a Header with default data
		/// </summary>
		public Z1Header() {
			this.Init();
		}
		
		/// <summary>
		/// Make the Communications Z1 header... supposedly the order of args comes directly from the
		/// Z1 specification.  That being said the serialized version of the header may not look
		/// exactly as you'd think.
		/// </summary>
		public Z1Header(byte destNet, ushort destId, byte sourceNet, ushort sourceId, byte seqNum, byte payloadSz) { 
			this.Init();
			DestNet = destNet;
			DestID = destId;
			SourceID = sourceId;
			// Setters only change data, so the CRC must be regenerated after them, as this
			// constructor does.
			SourceNet = sourceNet;
			Sequence = seqNum;
			PayloadSz = payloadSz;
			GenerateCRC();
		} 

		/// <summary>
		/// Make the Communications Z1 header like the above but without source stuff
		/// </summary>
		public Z1Header(byte destNet, ushort destId, byte seqNum, byte payloadSz ) { 
			this.Init();
			DestNet = destNet;
			DestID = destId;
			Sequence = seqNum;
			PayloadSz = payloadSz;
			GenerateCRC();
		} 

		/// <summary>
		/// Sets the header with default info
		/// </summary>
		private void Init()	{
			data = new byte[10];
			// The two leading bytes are the fixed frame marker that Validate checks.
			data[0] = 0x5A;
			data[1] = 0x31;
			data[2] = 0x00;
			data[3] = 0x00;
			data[4] = 0x00;
			data[5] = 0x00;
			data[6] = 0x00;
			data[7] = 0x00;
			data[8] = 0x00;
			data[9] = 0x00;
			GenerateCRC();
		}
		
		/// <summary>
		/// Make an Z1 header from bytes
		/// </summary>
		/// <param name="bytes">message that should parse into a Z1 data header</param>
		public Z1Header(byte[] bytes) {
			// Taking the CRC from the bytes as received means ValidateCRC can detect corruption.
			// It is not recomputed here.
			Buffer = bytes;
		} // end Z1Header custructor
		
		public byte DestNet {
			get { return data[2]; }
			set { data[2] = value; }
		}

		// NOTE: Must have a minumum value of 3 for Laptop
		public ushort DestID {
			get {
				UInt16 id = (UInt16)data[3];
				id = (UInt16)(id << 8);
				return (UInt16)(id + data[4]);
			}
			set {
				// Big-endian: the high byte goes first. For example, 0x0103 becomes 01 03.
				data[3] = (byte)(value >> 8 );
				data[4] = (byte)(value & 0X00ff);
			}
		}

		public byte SourceNet {
			get { return data[5]; }
			set { data[5] = value; }
		}
		
		public ushort SourceID {
			get {
				UInt16 id = (UInt16)data[6];
				id = (UInt16)(id << 8);
				return (UInt16)(id + data[7]);
			}
			set {
				data[6] = (byte)(value >> 8 );
				data[7] = (byte)(value & 0X00ff);
			}
		}

		public byte Sequence {
			get { return data[8]; }
			set { data[8] = value; }
		}
		
		public byte PayloadSz {
			get { return data[9]; }
			set { data[9] = value; }
		}

		public byte CRC {
			get { return crc; }
			set { crc = value; }
		}
		
		public byte Length {
			get { return BUFFER_LENGTH;}
		}

		public byte[] Buffer {
			get {
				byte[] buffer = new byte[BUFFER_LENGTH];
				System.Array.Copy(data, buffer, data.Length);
				buffer[buffer.Length - 1] = CRC;
				return buffer;
			}
			set {
				if(value == null) {
					throw new SS125ProtocolException("A Z1 header initial buffer cannot be null");
				}
				if(value.Length != BUFFER_LENGTH) {
					throw new SS125ProtocolException(string.Format("A Z1 header expects initial buffer length {0}, but received {1}", BUFFER_LENGTH, value.Length));
				}
				
				// Requires exactly 11 bytes, with the CRC in the last byte.
				System.Array.Copy(value, data, 10);
				CRC = value[10];
			}
		}

		/// <summary>
		/// Method generates the CRC of the header for validation 
		/// </summary>
		public void GenerateCRC() {
			Z1CRC crcC = new Z1CRC(data);
			this.CRC = crcC.Value;
		}
		
		/// <summary>
		/// Method verifies the CRC of the header for validation 
		/// </summary>
		/// <returns>true if the crc is valid</returns>
		public bool ValidateCRC() {
			bool validated = false;
			Z1CRC crcCheck = new Z1CRC(data);
			if(crcCheck.Value == this.CRC) {
				validated = true;
			}
			return validated;
		}
		
		/// <summary>
		/// Validates the header and its data.
		/// </summary>
		public bool Validate() {
			// The marker bytes and the CRC must all match. Any field change after GenerateCRC
			// makes this fail until it is run again.
			bool validated = true;
			validated &= (data[0] == 0x5A);
			validated &= (data[1] == 0x31);
			validated &= this.ValidateCRC();
			
			return validated;
		}
	}
}
