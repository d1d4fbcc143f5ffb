using System;
using System.Text;

namespace Obdelin.SS125Protocol
{
	// Static helpers for converting between raw message bytes and values.
	public class ByteFormat
	{
		private ByteFormat()
		{
		}

		// two upper case hex digits for one byte
		public static string GetHexString(byte b)
		{
			byte high = (byte)(b >> 4);
			byte low = (byte)(b & 0x0F);
			// High and low nibbles are formatted separately so a byte below 0x10 keeps its leading
			// zero, giving "0A".
			return Convert.ToString(high, 16).ToUpper() + Convert.ToString(low, 16).ToUpper();
		}

		// hex digits for each byte, each followed by a space
		public static string GetHexString(byte[] data)
		{
			StringBuilder builder = new StringBuilder();
			foreach (byte b in data)
			{
				builder.Append(GetHexString(b) + " ");
			}
			return builder.ToString();
		}

		public static string GetHexString(byte[] data, int offset, int length)
		{
			byte[] part = new byte[length];
			Array.Copy(data, offset, part, 0, length);
			return GetHexString(part);
		}

		// Decodes the 8 byte sensor time.  Shorter buffers yield the current UTC time.
		public static DateTime GetDateTime(byte[] data)
		{
			// Bytes past the first 8 still feed ByteArrayToLong below, and more than 8 shift the
			// high bytes out of the 64-bit value.
			if (data.Length < 8)
			{
				return DateTime.UtcNow;
			}

			ulong value = ByteArrayToLong(data);

			// Fields from low bits up: 10 bit milliseconds, 6 second, 6 minute, 5 hour, 5 unused,
			// 5 day, 4 month, then the year.
			int millisecond = (int)(value & 0x3FF);
			value >>= 10;
			int second = (int)(value & 0x3F);
			value >>= 6;
			int minute = (int)(value & 0x3F);
			value >>= 6;
			int hour = (int)(value & 0x1F);
			value >>= 5;
			value >>= 5;		// unused field
			int day = (int)(value & 0x1F);
			value >>= 5;
			int month = (int)(value & 0x0F);
			value >>= 4;
			int year = (int)value;

			// An all-zero or dateless value yields DateTime.MinValue instead of throwing;
			// out-of-range hours or minutes still throw.
			if (year > 0 && month > 0 && day > 0)
			{
				return new DateTime(year, month, day, hour, minute, second, millisecond);
			}

			return new DateTime();
		}

		// big endian bytes to number
		public static ulong ByteArrayToLong(byte[] bytes)
		{
			ulong value = bytes[0];
			for (int i = 1; i < bytes.Length; i++)
			{
				// Big endian: 0x01, 0x00 gives 256.
				value = (value << 8) + bytes[i];
			}
			return value;
		}

		// number to big endian bytes of the given size
		public static byte[] LongToByteArray(ulong val, int size)
		{
			byte[] bytes = new byte[size];
			// Fills from the last byte, so bits above size*8 are dropped.
			for (int i = size - 1; i >= 0; i--)
			{
				bytes[i] = (byte)(val & 0xFF);
				val >>= 8;
			}
			return bytes;
		}

		// Encodes a time into the 8 byte sensor time.
		public static byte[] DateTimeToByteArray(DateTime dt)
		{
			// Field order must mirror GetDateTime; the unused 5 bits are written as zero.
			ulong value = (ulong)dt.Year;
			value = (value << 4) + (ulong)(dt.Month & 0x0F);
			value = (value << 5) + (ulong)(dt.Day & 0x1F);
			value <<= 5;		// unused field
			value = (value << 5) + (ulong)(dt.Hour & 0x1F);
			value = (value << 6) + (ulong)(dt.Minute & 0x3F);
			value = (value << 6) + (ulong)(dt.Second & 0x3F);
			value = (value << 10) + (ulong)(dt.Millisecond & 0x3FF);
			return LongToByteArray(value, 8);
		}

		// ASCII text up to the first zero byte
		public static string BytesToString(byte[] bytes)
		{
			StringBuilder builder = new StringBuilder();
			for (int i = 0; i < bytes.Length; i++)
			{
				if (bytes[i] == 0)
				{
					break;
				}
				builder.Append(Encoding.ASCII.GetString(bytes, i, 1));
			}
			return builder.ToString();
		}

		// 2 bytes: whole part and 1/256 fraction.
		// 3 bytes: signed whole part (bit 0x40 of the first byte is the sign) and 1/256 fraction.
		public static float BytesToFloat(byte[] bytes)
		{
			float result = 0f;

			if (bytes.Length == 2)
			{
				result = bytes[0];
				// Example: 0x0A, 0x80 reads as 10.5.
				result += bytes[1] / 256f;
			}
			else if (bytes.Length == 3)
			{
				bool negative = (bytes[0] & 0x40) == 0x40;
				ushort whole = (ushort)(((bytes[0] & 0x7F) << 8) + bytes[1]);
				if (negative)
				{
					// Sign-extends the 14 bit whole part into a 16 bit short.
					whole |= 0xC000;
				}
				result = (short)whole;

				float fraction = bytes[2] / 256f;
				// The fraction takes the sign, so a negative whole -3 with fraction 128 gives
				// -3.5.
				result += fraction * (negative ? -1 : 1);
			}

			return result;
		}

		public static byte[] FloatToBytes(float val, byte[] bytes)
		{
			if (bytes.Length == 2)
			{
				bytes[0] = (byte)val;
				// Truncates: 10.7 becomes 10 and 179, which reads back as about 10.699.
				bytes[1] = (byte)((val - bytes[0]) * 256f);
			}
			else if (bytes.Length == 3)
			{
				short whole = (short)val;
				bytes[0] = (byte)((whole >> 8) & 0x7F);
				bytes[1] = (byte)(whole & 0xFF);
				// The fraction is capped at 255 so 256 times a value near 1 cannot wrap to 0.
				bytes[2] = (byte)Math.Min(256f * Math.Abs(val - (int)val), 255f);
			}

			return bytes;
		}

		public static byte[] IntToBytes(short val, byte[] bytes)
		{
			if (bytes.Length == 2)
			{
				bytes[0] = (byte)(val >> 8);
				bytes[1] = (byte)(val & 0xFF);
			}
			else if (bytes.Length == 3)
			{
				bytes[0] = (byte)(val >> 8);
				bytes[1] = (byte)(val & 0xFF);
				bytes[2] = 0;
			}

			return bytes;
		}

		// network part of a multi-drop address
		public static byte GetDestNet(string s)
		{
			uint address = MultiDropStringToUInt32(s);
			return (byte)((address >> 16) & 0xFF);
		}

		// id part of a multi-drop address
		public static ushort GetDestId(string s)
		{
			uint address = MultiDropStringToUInt32(s);
			return (ushort)(address & 0xFFFF);
		}

		// Accepts "0x..." hex, "net/id" or plain decimal.
		public static uint MultiDropStringToUInt32(string s)
		{
			uint address;

			// Lower-casing lets "0X" prefixes match the hex branch.
			s = s.Trim().ToLower();
			if (s.StartsWith("0x"))
			{
				address = Convert.ToUInt32(s, 16);
			}
			else if (s.IndexOf('/') >= 0)
			{
				// Net must fit a byte and id 16 bits; "3/500" gives 0x000301F4.
				byte net = Convert.ToByte(s.Substring(0, s.IndexOf('/')), 10);
				ushort id = Convert.ToUInt16(s.Substring(s.IndexOf('/') + 1), 10);
				address = net;
				address <<= 16;
				address |= id;
			}
			else
			{
				address = Convert.ToUInt32(s, 10);
			}

			return address;
		}
	}
}
