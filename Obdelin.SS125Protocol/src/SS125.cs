using System;
using System.Collections;

namespace Obdelin.SS125Protocol
{
	// This class contains all of the commonly used data to access a Z1 payload.
	// This includes use of the header, data fields, and CRC.
	public class Z1Payload
	{
		private const int BUFFER_LENGTH = 4;	// sub classes define this
		protected byte[] data = new byte[0];
		private byte crc;
		public Z1Payload()
		{
		}

		public Z1Payload(byte[] bytes)
		{
			this.Buffer = bytes;
		}

		public Z1Payload(byte id, byte subid, byte access, byte[] payloadData)
		{
			this.Header.MessageId = id;
			this.Header.MessageSubId = subid;
			this.Header.ReadWrite = access;
			if (payloadData != null)
			{
				this.data = payloadData;
			}
			else
			{
				this.data = new byte[0];
			}
		}


		// two read/write properties:
		private Z1PayloadHeader _header = new Z1PayloadHeader();
		public Z1PayloadHeader Header
		{
			get
			{
				return this._header;
			}
			set
			{
				this._header = value;
			}
		}


		// this beast serializes the header, body and CRC
		public byte[] Buffer
		{
			get
			{
				// Serialized layout is header, then body, then one trailing CRC byte, so a 4 byte
				// header and 2 byte body give a 7 byte buffer.
				int totalLength = this.Header.Buffer.Length + this.data.Length + 1;
				byte[] bytes = new byte[totalLength];
				System.Array.Copy(this.Header.Buffer, 0,	bytes, 0,								this.Header.Buffer.Length);
				System.Array.Copy(this.data,   0,			bytes, this.Header.Buffer.Length,		this.data.Length);
				bytes[totalLength - 1]	= this.crc;
				return(bytes);
			}
			set
			{
				// Subclass length rules run before any copying, so a rejected buffer leaves header
				// and body unchanged.
				this.CheckLength(value);
				System.Array.Copy(value, this.Header.Buffer, this.Header.Buffer.Length);
				// Everything between the header and the last byte becomes the body; a buffer of
				// exactly header length plus one gives an empty body.
				this.data = new byte[value.Length - this.Header.Buffer.Length - 1];
				System.Array.Copy(value, this.Header.Buffer.Length, this.data, 0, this.data.Length);
				this.crc = value[value.Length - 1];
			}
		}

		// this variable makes Buffer setter allow for payloads with bodies that vary in size
		private bool isVariableLength = false;
		public bool IsVariableLength
		{
			get
			{
				return this.isVariableLength;
			}
			set
			{
				this.isVariableLength = value;
			}
		}

		public byte Length
		{
			get
			{
				// Counts header and body but not the CRC byte, and wraps past 255 because of the
				// byte cast.
				return (byte)(this.Header.Buffer.Length +this.data.Length);
			}
		}




		// crc is calculated at com Layer by default, but can be edited
		public byte CRC
		{
			get
			{
				return(this.crc);
			}
			set
			{
				this.crc = value;
			}
		}
			
		// for special usage
		public byte[] Data
		{
			get
			{
				return(this.data);
			}
			set
			{
				this.data = value;
			}
		}

		// length of the original instance size
		virtual protected int GetBufferLength()
		{
			// The base class treats this as a minimum, not an exact size.
			return BUFFER_LENGTH;
		}

		// Two checks are done.
		// All bodies should be allowed to be longer than the buffer length.  This is because the CRC field is optional.
		// (opitonal CRC field could be considered another form of variable length bodies)
		// The helper also allows children with non-mandatory body fields to override this to allow shorter buffers.
		virtual protected void CheckLength(byte[] bytes)
		{
			if (bytes == null)
			{
				throw new SS125ProtocolException(string.Format("{0} buffer cannot be NULL", this.GetType().Name));
			}

			// Only an exact Z1Payload instance gets the minimum-length rule; every subclass falls
			// to the variable or fixed rules below.
			if (this.GetType().Name == "Z1Payload")
			{
				if (bytes.Length < this.GetBufferLength())
				{
					throw new SS125ProtocolException(string.Format("{0} expects initial buffer length {1}, but received {2}", this.GetType().Name, this.GetBufferLength(), bytes.Length));
				}
			}
			else if (this.IsVariableLength == true)
			{
				// Variable length payloads treat the buffer length as a maximum, so shorter
				// buffers pass.
				if (bytes.Length > this.GetBufferLength())
				{
					throw new SS125ProtocolException(string.Format("{0} expects initial buffer length {1}, but received {2}", this.GetType().Name, this.GetBufferLength(), bytes.Length));
				}
			}
			else if (bytes.Length != this.GetBufferLength())	// fixed width sublclass
			{
				throw new SS125ProtocolException(string.Format("{0} expects initial buffer length {1}, but received {2}", this.GetType().Name, this.GetBufferLength(), bytes.Length));
			}
		}

		// Helper, created when we know the payload is complete.           
		public void GenerateCRC()
		{
			Z1CRC crc = new Z1CRC(this.GetBufferWithoutCRC());
			this.crc = crc.Value;
		}

		// Helper function, regenerates CRC and compares with current value.
		public bool ValidateCRC()
		{
			bool valid;

			byte[] buffer  = this.GetBufferWithoutCRC();
			Z1CRC  genCRC  = new Z1CRC(buffer);

			if(this.crc == genCRC.Value)
				valid = true;
			else
				valid = false;

			return valid;
		}

		/// <summary>
		/// The CRC covers header and body only, never the CRC byte itself.
		/// </summary>
		private byte[] GetBufferWithoutCRC()
		{
			int bufferLength = this.Header.Buffer.Length + this.data.Length;
			byte[] bytes = new byte[bufferLength];
			System.Array.Copy(this.Header.Buffer, 0, bytes, 0, this.Header.Buffer.Length);
			System.Array.Copy(this.data, 0, bytes, this.Header.Buffer.Length, this.data.Length);
			return bytes;
		}

	}

	// Response Payload MessageID
	public class ResponsePayload : Z1Payload
	{
		/// <summary>
		/// Header plus the 2 byte result body, with the CRC byte counted in.
		/// </summary>
		private readonly int BUFFER_LENGTH = 6;

		public ResponsePayload()
		{
			this.data = new byte[2];
			this.Header.MessageId = 10;
			this.Header.ReadWrite = 1;
		}

		public ResponsePayload(byte[] bytes)
		{
			this.Buffer = bytes;
		}

		protected override int GetBufferLength()
		{
			return this.BUFFER_LENGTH;
		}

		// Helper function to translate the first bytes of the payload's message body.
		public ushort MessageResult
		{
			get
			{
				// Result is big endian: bytes 0x01, 0x02 read as 258.
				ushort messageResult = this.data[0];
				messageResult = (ushort)(messageResult << 8);
				messageResult = (ushort)(messageResult + this.data[1]);
				return(messageResult);
			}
			set
			{
				this.data[0] = (byte)(value >> 8);
				this.data[1] = (byte)(value & 0xFF);
			}
		}
	}

	public class SpeedBinConfigurationReadPayload : Z1Payload
	{
		public SpeedBinConfigurationReadPayload()
		{
			this.Header.MessageId = 29;
			this.Header.ReadWrite = 0;
		}

		public SpeedBinConfigurationReadPayload(byte[] bytes)
			: base(bytes)
		{

		}
	}

	public class SpeedBinConfigurationResponsePayload : Z1Payload
	{
		// buffer length only start out with this amount.  Since it's a variable length paylaod, the length is assigned on deserialization.
		private readonly int BUFFER_LENGTH = 34;
		private readonly int BODY_LENGTH = 30;

		/// <summary>
		/// Default body holds 15 two-byte bins.
		/// </summary>
		public SpeedBinConfigurationResponsePayload()
		{
			Header.MessageId = 29;
			Header.ReadWrite = 0;
			IsVariableLength = true;
			data = new byte[BODY_LENGTH];

		}
		public SpeedBinConfigurationResponsePayload(byte[] bytes)
		{
			// The expected length is set to whatever arrives before the Buffer setter checks it,
			// so any length passes the variable-length check.
			BUFFER_LENGTH = bytes.Length;
			Buffer = bytes;
		}

		// we don't overload CheckLength() because this class has a dynamic body

		public int SpeedBinCount
		{
			// The bin count travels in the header sub id, not in the body.
			get
			{
				return Header.MessageSubId;
			}
		}

		// overrides the length that gets assigned when payload gets deserialized
		override protected int GetBufferLength()
		{
			return BUFFER_LENGTH;
		}

		public float[] SpeedBinBoundries
		{
			get
			{
				// Each bin is 2 bytes, so a count of 3 reads body bytes 0 to 5; a count larger
				// than half the body length overruns it.
				float[] floatArray = new float[SpeedBinCount];
				byte[] floatAsArray = new byte[2];

				for (int i = 0; i < SpeedBinCount; i++)
				{
					Array.Copy(data, i * 2, floatAsArray, 0, 2);
					floatArray[i] = ByteFormat.BytesToFloat(floatAsArray);
				}

				return floatArray;
			}
			set
			{
				// Setting the bins rewrites the sub id and resizes the body to 2 bytes per value.
				Header.MessageSubId = (byte)value.Length;
				data = new byte[SpeedBinCount * 2];
				byte[] floatAsarray = new byte[2];

				for (int i = 0; i < SpeedBinCount; i++)
				{
					ByteFormat.FloatToBytes(value[i], floatAsarray);
					Array.Copy(floatAsarray, 0, data, i * 2, 2);
				}
			}
		}
	}

	// This serves as a base class for three tightly related payloads

	public class UpdateDspFirmwarePayload : Z1Payload
	{
		/// <summary>
		/// Largest body size for one firmware chunk; the last chunk may be shorter.
		/// </summary>
		private int bufMaxSize=240;
		public int BufMaxSize
		{
			get
			{
				return this.bufMaxSize;
			}
			set
			{
				this.bufMaxSize=value;
			}
		}

		public UpdateDspFirmwarePayload()
		{
			this.Header.MessageId=144;
			this.Header.ReadWrite=1;
		}
		public UpdateDspFirmwarePayload(byte[] bytes):base(bytes)
		{
		}

		public Z1Payload[] CreatePayloads(byte[] bytes)
		{
			ArrayList newPayloads = new ArrayList();

			// create individual payloads
			int byteArrayOffset = 0;
			// An empty image produces no payloads and an empty array.
			while (byteArrayOffset < bytes.Length)
			{
				// For a 500 byte image and the default 240: chunks of 240, 240 and 20.
				int byteCount = bytes.Length - byteArrayOffset >= this.BufMaxSize ? this.BufMaxSize : bytes.Length - byteArrayOffset;
				byte[] splitBytes = new byte[byteCount];
				Array.Copy(bytes, byteArrayOffset, splitBytes, 0, byteCount);

				// Builds the chunk as the same concrete type so DSP, FPGA and FPAA uploads keep
				// their own message id.
				Z1Payload bin = (Z1Payload)this.GetType().Assembly.CreateInstance(this.GetType().FullName);
				bin.Data = splitBytes;
				newPayloads.Add(bin);

				byteArrayOffset += byteCount;
			}

			// iterate thru array of newly created instances and set subID
			for (int i = 0; i < newPayloads.Count; i++)
			{
				// special case -- single (1 of 1)
				if (i == 0 && newPayloads.Count == 1)
					((Z1Payload)newPayloads[i]).Header.MessageSubId = 3;
					// special case -- first
				else if (i == 0 && newPayloads.Count > 1)
					((Z1Payload)newPayloads[i]).Header.MessageSubId = 0;
					// special case -- last
				else if (i > 0 && i == newPayloads.Count - 1)
					((Z1Payload)newPayloads[i]).Header.MessageSubId = 2;
					// default case -- intermediate
				else
					((Z1Payload)newPayloads[i]).Header.MessageSubId = 1;
				// The CRC is computed after the sub id is set, so it covers the header that is sent.
				((Z1Payload)newPayloads[i]).GenerateCRC();
			}
			return (Z1Payload[])newPayloads.ToArray(typeof(Z1Payload));
		}
	}

	public class UpdateFpgaFirmwarePayload : UpdateDspFirmwarePayload
	{
		public UpdateFpgaFirmwarePayload()
		{
			this.Header.MessageId = 145;
			this.Header.ReadWrite = 1;
		}

		public UpdateFpgaFirmwarePayload(byte[] bytes)
			: base(bytes)
		{

		}
	}

	public class UpdateFpaaFirmwarePayload : UpdateDspFirmwarePayload
	{
		public UpdateFpaaFirmwarePayload()
		{
			this.Header.MessageId = 146;
			this.Header.ReadWrite = 1;
		}

		public UpdateFpaaFirmwarePayload(byte[] bytes)
			: base(bytes)
		{

		}
	}

	public class ClassificationConfigurationReadPayload : Z1Payload
	{
		public ClassificationConfigurationReadPayload()
		{
			this.Header.MessageId = 19;
			this.Header.ReadWrite = 0;
		}

		public ClassificationConfigurationReadPayload(byte[] bytes)
			: base(bytes)
		{

		}
	}

	public class ClassificationConfigurationResponsePayload : Z1Payload
	{
		// buffer length only start out with this amount.  Since it's a variable length paylaod, the length is assigned on deserialization.
		private readonly int BUFFER_LENGTH = 20;

		public ClassificationConfigurationResponsePayload()
		{
			this.Header.MessageId = 19;
			this.Header.ReadWrite = 0;
			this.IsVariableLength = true;				// allows child payload bodies of non uniform size
			// Default body holds 8 two-byte boundaries.
			this.data = new byte[16];
		}

		public ClassificationConfigurationResponsePayload(byte[] bytes)
		{
			// The expected length follows the incoming buffer, so the variable-length check
			// accepts any size.
			this.BUFFER_LENGTH = bytes.Length;
			this.Buffer = bytes;
		}

		// we don't overload CheckLength() because this class has a dynamic body

		override protected int GetBufferLength()
		{
			return this.BUFFER_LENGTH;
		}

		public byte ClassificationCount
		{
			get
			{
				// The boundary count travels in the header sub id.
				return this.Header.MessageSubId;
			}
		}

		public float[] ClassificationBoundries
		{
			get
			{
				float[] tmp = new float[(int)this.ClassificationCount];
				byte[] floatAsArray = new byte[2];

				for (int i = 0 ; i < this.ClassificationCount ; i++)
				{
					Array.Copy(this.data, i*2, floatAsArray, 0, 2);
					tmp[i] = ByteFormat.BytesToFloat(floatAsArray);
				}

				return tmp;
			}
			set
			{
				// Setting the boundaries rewrites the sub id and resizes the body to 2 bytes per
				// value.
				this.Header.MessageSubId = (byte)value.Length;
				this.data = new byte[this.ClassificationCount*2];
				byte[] floatAsarray = new byte[2];

				for (int i = 0 ; i < this.ClassificationCount ; i++)
				{
					ByteFormat.FloatToBytes(value[i], floatAsarray);
					Array.Copy(floatAsarray, 0, this.data, i*2, 2);
				}

			}	// end set
		}
	}

	// This class, based on ICRC-8, calculates the CRC value of an arbitrary byte array.
	public class Z1CRC
	{
		private	byte	_value;
		private byte[]	_crcArr;

		// Use this constructor to have the CRC generated on instantiation.
		public Z1CRC(byte[] data)
		{
			this._value = 0;
			GenerateCrc8Table();
			this.CalculateCRC(data);
		}

		// read only
		public byte Value
		{
			get
			{
				return	this._value;
			}
		}
		
		// Main CRC function
		public void CalculateCRC(byte[] arr)
		{
			// CRC starts at zero, so an empty array yields 0.
			byte tempCRC = 0;

			//generate crc for entire buffer
			for(int i=0;i<arr.Length;i++)
			{
				tempCRC=CRC8(arr[i],tempCRC);
			}

			this._value = tempCRC;
		}
		
		// generate single byte CRC
		private byte CRC8(byte data,byte crc)          
		{
			// Table-driven CRC-8: each step indexes the table with the data byte XORed into the
			// running value.
			int temp = data ^ crc;
			crc=this._crcArr[temp];
			return crc;
		}

		// generate crc lookup table
		private void GenerateCrc8Table()		
		{
			_crcArr = new byte[256];	// new crc lookup table
			// The top x^8 term is implicit in the shift out of bit 7.
			byte crcPoly = 0x1C;		// coefficients of polynomial x^8+x^4+x^3+x^2

			for (int i = 0 ; i <= 255 ; i++)
			{
				byte tempCrc = (byte)i;
				for (int j = 0 ; j < 8 ; j++)
				{
					// When the top bit is set, it shifts out and the polynomial is XORed in;
					// otherwise it just shifts.
					if ((tempCrc & 0x80) != 0)
					{
						tempCrc = (byte)((byte)(tempCrc << 1)^crcPoly);
					}
					else
					{
						tempCrc = (byte)(tempCrc << 1);
					}	// end else
				} // end for

				this._crcArr[i]=tempCrc;
			} // end outer for
		} // end GenerateCrc8 Table

	}
}
