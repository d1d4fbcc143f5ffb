using System;

namespace HDProtocol
{
	/// <summary>
	/// Fixed 11-byte frame header: two version bytes, routing fields, sequence, payload size, then
	/// a checksum over the first ten bytes.
	/// </summary>
	public class Z1Header
	{
		// member variables
		private byte[] _buffer;

		public Z1Header()
		{
			_buffer = new byte[11];

			// set the version
			_buffer[0] = 0x5a;
			_buffer[1] = 0x31;

			// set the default for the rest
			_buffer[2] = 0x00; // destination network
			_buffer[3] = 0x00; // destination id 16bit high byte
			_buffer[4] = 0x00; // destination id 16bit low byte
			_buffer[5] = 0x00; // source network
			_buffer[6] = 0x00; // source id 16bit high byte
			_buffer[7] = 0x00; // source id 16bit low byte
			_buffer[8] = 0x00; // sequence number
			_buffer[9] = 0x00; // payload size

			// get the crc
			byte[] data = new byte[10];

			for (int i = 0; i < 10; i++)
			{
				data[i] = _buffer[i];
			}

			Z1CRC z1crc = new Z1CRC(data);

			_buffer[10] = z1crc.Value;

			return;
		}

		public Z1Header(byte destNet,
			ushort destID,
			byte sourceNet,
			ushort sourceID,
			byte seqNum,
			byte payloadSz)
		{
			_buffer = new byte[11];

			// set the version
			_buffer[0] = 0x5a;
			_buffer[1] = 0x31;

			// the rest
			_buffer[2] = destNet; // destination network
			// Multi-byte IDs are stored high byte first.
			_buffer[3] = (byte)(destID >> 8); // destination id 16bit high byte
			_buffer[4] = (byte)(destID & 0xff); // destination id 16bit low byte
			_buffer[5] = sourceNet; // source network
			_buffer[6] = (byte)(sourceID >> 8); // source id 16bit high byte
			_buffer[7] = (byte)(sourceID & 0xff); // source id 16bit low byte
			_buffer[8] = seqNum; // sequence number
			_buffer[9] = payloadSz; // payload size

			// get the crc
			byte[] data = new byte[10];

			for (int i = 0; i < 10; i++)
			{
				data[i] = _buffer[i];
			}

			Z1CRC z1crc = new Z1CRC(data);

			_buffer[10] = z1crc.Value;

			return;
		}

		/// <summary>
		/// Header bytes 0 and 1 of the input are ignored and the fixed version written instead;
		/// missing bytes become zero and the checksum is copied, not recomputed.
		/// </summary>
		public Z1Header(byte[] header)
		{
			_buffer = new byte[11];

			// set the version
			_buffer[0] = 0x5a;
			_buffer[1] = 0x31;

			// set the rest to be 0
			for (int i = 2; i < 11; i++)
			{
				_buffer[i] = 0x00;

				if (i < header.Length)
				{
					_buffer[i] = header[i];
				}
			}

			return;
		}

		public ushort Version
		{
			get
			{
				// This constant differs from the version bytes 0x5A 0x31 actually written into the
				// buffer.
				return 0x5A39;
			}
		}

		public byte DestNet
		{
			get
			{
				return _buffer[2];
			}
			set
			{
				_buffer[2] = value;
			}
		}

		public ushort DestID
		{
			get
			{
				return (ushort)(((ushort)_buffer[3] << 8) + _buffer[4]);
			}
			set
			{
				_buffer[3] = (byte)(value >> 8);
				_buffer[4] = (byte)(value & 0xff);
			}
		}

		public byte SourceNet
		{
			get
			{
				return _buffer[5];
			}
			set
			{
				_buffer[5] = value;
			}
		}

		public ushort SourceID
		{
			get
			{
				return (ushort)(((ushort)_buffer[6] << 8) + _buffer[7]);
			}
			set
			{
				_buffer[6] = (byte)(value >> 8);
				_buffer[7] = (byte)(value & 0xff);
			}
		}

		public byte Sequence
		{
			get
			{
				return _buffer[8];
			}
			set
			{
				_buffer[8] = value;
			}
		}

		/// <summary>
		/// Reading adds one to the stored byte while writing stores the value as given, so a set
		/// followed by a get is off by one; 255 read back wraps to 0.
		/// </summary>
		public byte PayloadSz
		{
			get
			{
				return (byte)(_buffer[9] + 1);
			}
			set
			{
				_buffer[9] = value;
			}
		}

		public byte CRC
		{
			get
			{
				return _buffer[10];
			}
			set
			{
				_buffer[10] = value;
			}
		}

		public int Length
		{
			get
			{
				return 11;
			}
		}

		/// <summary>
		/// The getter hands out the live array, so writes through it change this header; the setter
		/// copies into a fresh 11-byte array, padding with zeros or dropping extra bytes.
		/// </summary>
		public byte[] Buffer
		{
			get
			{
				return _buffer;
			}
			set
			{
				_buffer = new byte[11];

				for (int i = 0; i < 11; i++)
				{
					_buffer[i] = 0;

					if (i < value.Length)
					{
						_buffer[i] = value[i];
					}
				}

				return;
			}
		}

		/// <summary>
		/// Call after changing any field, because the setters do not refresh the checksum.
		/// </summary>
		public void GenerateCRC()
		{
			byte[] data = new byte[_buffer.Length - 1];

			for (int i = 0; i < (_buffer.Length - 1); i++)
			{
				data[i] = _buffer[i];
			}

			Z1CRC z1crc = new Z1CRC(data);

			_buffer[_buffer.Length - 1] = z1crc.Value;

			return;
		}

		public bool ValidateCRC()
		{
			// Always true here, since every path keeps the buffer at 11 bytes.
			if (_buffer.Length >= 11)
			{
				byte[] data = new byte[10];

				for (int i = 0; i < 10; i++)
				{
					data[i] = _buffer[i];
				}

				Z1CRC z1crc = new Z1CRC(data);

				if (z1crc.Value == this.CRC)
				{
					return true;
				}
			}

			return false;
		}
	}
}
