namespace HDProtocol
{
	/// <summary>
	/// Table-driven 8-bit checksum with polynomial 0x1C and a zero start value; an empty array
	/// gives 0.
	/// </summary>
	public class Z1CRC
	{

		// the complete crc
		private byte _value;

		// crc lookup table
		private byte[] _crcArr;

		public Z1CRC(byte[] data)
		{
			_value = 0;

			GenerateCrc8Table();

			CalculateCRC(data);

			return;
		}

		public byte Value
		{
			get
			{
				return _value;
			}
		}

		public void CalculateCRC(byte[] arr)
		{
			byte crc = 0;

			for (int i = 0; i < arr.Length; i++)
			{
				crc = CRC8(arr[i], crc);
			}

			_value = crc;

			return;
		}

		private byte CRC8(byte data,
			byte crc)
		{
			// The XOR result is always 0..255, so it always indexes inside the 256-entry table.
			int index = data ^ crc;

			crc = _crcArr[index];

			return crc;
		}

		private void GenerateCrc8Table()
		{
			_crcArr = new byte[256];

			byte r;
			byte POLYNOMIAL = 0x1C;

			// this will make several passes for each value_
			// to account for each bit (8 bits/value_)

			for (int value_ = 0; value_ <= 255; value_++)
			{
				r = (byte)value_;

				// Eight shifts per entry run every bit of the byte through the polynomial; the top
				// bit is tested before shifting out.
				for (int bit = 0; bit < 8; bit++)
				{
					if ((r & 0x80) != 0)	// bit 7 is set
					{
						r <<= 1;
						r ^= POLYNOMIAL;
					}
					else
					{
						r <<= 1;
					}
				}

				_crcArr[value_] = r;
			}

			return;
		}
	}
}
