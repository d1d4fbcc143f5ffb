using System;
using WxCommunication;

namespace HDProtocol
{
	/// <summary>
	/// Message IDs of the data messages that name their ID by type. The simulator answers the
	/// same values.
	/// </summary>
	public enum MsgIDType : byte
	{
		getDataRecords = 102,
		getPresence = 104,
		getHistogramData = 105,
		getIntervalStorage = 106,
		getLaneData = 110,
		getIntervalByTimestamp = 112,
		getContinuum = 116,
		getGroupData = 118
	}

	/// <summary>
	/// Base of every message: a request packet addressed from the driver's current addresses, the
	/// response packet the driver returned, and the exchange through HDDriver.SendRequest.
	/// All multi-byte fields are big-endian.
	/// </summary>
	public class HDMsg
	{
		/// <summary>The access code travels as payload byte 2: read 0, write 1, listen 2.</summary>
		public enum AccessType
		{
			read = 0, Read = 0, READ = 0, get = 0, Get = 0, ACCESS_GET = 0, ACCESS_TYPE_READ_ONLY = 0,
			write = 1, Write = 1, WRITE = 1, set = 1, Set = 1, ACCESS_TYPE_WRITE = 1, Reset = 1,
			listen = 2
		}

		/// <summary>Sub-IDs of getDataRecords: plain event records, or the compressed reply.</summary>
		public enum DataSetID
		{
			events = 1,
			events_a = 2
		}

		/// <summary>Result given when no reply came.</summary>
		private const int _noResponse = 9999;

		private Z1Packet _requestPacket;
		private Z1Packet _responsePacket;
		private int _messageResult;
		private int _lastError;
		private bool _validResponse;

		static HDMsg()
		{
			// BulkIntervalDataMsg turns retries off for its exchange and back on afterwards, so
			// they are on by default.
			HDDriver.RetryEnabled = true;
		}

		public HDMsg()
		{
			_requestPacket = new Z1Packet(PacketMode.request);
			_requestPacket.Header.DestNet = HDDriver.DestNet;
			_requestPacket.Header.DestID = HDDriver.DestID;
			_requestPacket.Header.SourceNet = HDDriver.SourceNet;
			_requestPacket.Header.SourceID = HDDriver.SourceID;
			_responsePacket = new Z1Packet(PacketMode.response);
			AddedTimeout = 1000;
		}

		#region Properties
		public Z1Packet RequestPacket
		{
			get { return _requestPacket; }
		}

		/// <summary>The packet the driver returned; an empty response packet before or after a failed exchange.</summary>
		public Z1Packet ResponsePacket
		{
			get { return _responsePacket; }
		}

		/// <summary>Extra milliseconds of receive wait for this message.</summary>
		public int AddedTimeout { get; set; }

		/// <summary>For broadcasts nobody may answer: no receive wait, and no reply is not counted as an error.</summary>
		public bool IgnoreTimeout { get; set; }

		/// <summary>True when the last exchange got a reply with this MsgID that is not an error reply.</summary>
		public bool ValidResponse
		{
			get { return _validResponse; }
		}

		/// <summary>0 = OK, 9999 = no response, otherwise the code of the sensor's error reply.</summary>
		public int MessageResult
		{
			get { return _messageResult; }
		}

		/// <summary>The driver's error code after the last exchange.</summary>
		public int LastError
		{
			get { return _lastError; }
		}

		public string LastErrorString
		{
			get
			{
				if (_lastError == 0)
					return "";
				return new CommErrors().ErrorToString(_lastError);
			}
		}

		/// <summary>Later messages go to this subnet (after the sensor accepted a new one).</summary>
		public int ChangeCommSubnet
		{
			set { HDDriver.DestNet = (byte)value; }
		}

		/// <summary>Later messages go to this sensor ID (after the sensor accepted a new one).</summary>
		public int ChangeCommID
		{
			set { HDDriver.DestID = (ushort)value; }
		}
		#endregion

		#region Communication
		/// <summary>
		/// Sends the request through the driver and keeps its reply. Returns true for a reply
		/// without driver error and without an error reply from the sensor.
		/// </summary>
		public virtual bool Communicate()
		{
			// The payload is rebuilt from its parts, as a reused payload's buffer never shrinks.
			Z1Payload request = _requestPacket.Payload;
			_requestPacket.Payload = new Z1Payload(PacketMode.request, request.MsgID, request.MsgSubID, (byte)request.Access, request.Data);
			_requestPacket.Payload.GenerateCRC();

			// The driver takes this header as its own, so this is the number it counts from.
			_requestPacket.Header.Sequence = (byte)(HDDriver.SequenceNumber + 1);
			_requestPacket.Header.GenerateCRC();

			int baseDelay = HDDriver.WxCommSettings._portType == CommType.serial ? HDDriver.SerialTimeout : HDDriver.NetworkTimeout;
			HDDriver.RxUserDelay = IgnoreTimeout ? 0 : baseDelay + AddedTimeout;

			object reply = HDDriver.SendRequest(_requestPacket, false);
			_lastError = HDDriver.Errors.LastError;
			_validResponse = false;

			Z1Packet response = reply as Z1Packet;
			if (response != null)
			{
				_responsePacket = response;
				_messageResult = 0;
				// An error reply has sub-ID 2 and exactly two data bytes holding the code.
				Z1Payload payload = response.Payload;
				if (payload != null && payload.MsgSubID == 2 && payload.Data != null && payload.Data.Length == 2)
				{
					int code = (payload.Data[0] << 8) + payload.Data[1];
					if (request.MsgSubID != 2 || code == _lastError)
						_messageResult = code;
				}
				_validResponse = _lastError == 0 && _messageResult == 0 && payload != null && payload.MsgID == request.MsgID;
			}
			else
			{
				_responsePacket = new Z1Packet(PacketMode.response);
				_messageResult = _noResponse;
			}

			bool ok = response != null && _lastError == 0 && _messageResult == 0;
			HDDriver.Errors.TotalMessages++;
			if (!ok && !(IgnoreTimeout && response == null))
				HDDriver.Errors.ErrorCount++;
			return ok;
		}
		#endregion

		#region Byte Packing
		/// <summary>Big-endian unsigned integer of len bytes (1 to 4).</summary>
		public static int CreateInt(byte[] data, int offset, int len)
		{
			int value = 0;
			for (int i = 0; i < len; i++)
				value = (value << 8) | data[offset + i];
			return value;
		}

		/// <summary>
		/// A float of len bytes: 1 = whole number, 2 = 8.8 fixed point, 3 = speed format (magnitude
		/// only), 4 = IEEE single in machine order.
		/// </summary>
		public static float CreateFloat(byte[] data, int offset, int len)
		{
			bool valid = false;
			bool negative = false;
			return CreateFloat(data, offset, len, ref valid, ref negative);
		}

		/// <summary>
		/// As above; for the 3-byte speed format (bit 15 valid, bit 14 sign of a 14-bit two's
		/// complement whole part, then a 1/256 fraction byte) it also gives the valid and sign flags
		/// and returns the magnitude.
		/// </summary>
		public static float CreateFloat(byte[] data, int offset, int len, ref bool valid, ref bool negative)
		{
			switch (len)
			{
				case 1:
					return data[offset];
				case 2:
					return data[offset] + data[offset + 1] / 256f;
				case 3:
					int word = (data[offset] << 8) | data[offset + 1];
					valid = (word & 0x8000) != 0;
					negative = (word & 0x4000) != 0;
					int whole = word & 0x7FFF;
					if (negative)
						whole = ((whole ^ 0x3FFF) + 1) & 0x3FFF;
					return whole + data[offset + 2] / 256f;
				case 4:
					return BitConverter.ToSingle(data, offset);
			}
			return 0f;
		}

		/// <summary>ASCII text, one byte per character, up to the first zero byte.</summary>
		public static string CreateString(byte[] data, int offset, int len)
		{
			System.Text.StringBuilder text = new System.Text.StringBuilder();
			for (int i = offset; i < offset + len && i < data.Length && data[i] != 0; i++)
				text.Append((char)data[i]);
			return text.ToString();
		}

		/// <summary>Returns buf, or a grown copy of it when it is null or shorter than off + len.</summary>
		private static byte[] Fit(byte[] buf, int off, int len)
		{
			if (buf != null && buf.Length >= off + len)
				return buf;
			byte[] grown = new byte[off + len];
			if (buf != null)
				buf.CopyTo(grown, 0);
			return grown;
		}

		/// <summary>Stores value big-endian in len bytes; returns the buffer written (grown if it was too short).</summary>
		public byte[] StoreBytesToBuffer(byte[] buf, int off, int len, int value)
		{
			return StoreBytesToBuffer(buf, off, len, (long)value);
		}

		/// <summary>Stores value big-endian in len bytes (8 for a Timestamp.Long).</summary>
		public byte[] StoreBytesToBuffer(byte[] buf, int off, int len, long value)
		{
			buf = Fit(buf, off, len);
			for (int i = len - 1; i >= 0; i--)
			{
				buf[off + i] = (byte)value;
				value >>= 8;
			}
			return buf;
		}

		/// <summary>
		/// Stores a float in the layout CreateFloat reads. In 8.8 a signed negative value keeps its
		/// sign as 128 added to the whole part; the 3-byte format sets the valid flag.
		/// </summary>
		public static byte[] StoreBytesToBuffer(byte[] buf, int off, int len, float value, bool signed = false)
		{
			buf = Fit(buf, off, len);
			switch (len)
			{
				case 1:
					buf[off] = (byte)(int)value;
					break;
				case 2:
					if (signed && value < 0)
					{
						value = -value;
						buf[off] = (byte)(128 + (int)value);
					}
					else
						buf[off] = (byte)(int)value;
					buf[off + 1] = (byte)((value - (int)value) * 256);
					break;
				case 3:
					bool negative = value < 0;
					float magnitude = Math.Abs(value);
					int whole = (int)magnitude;
					int word = negative ? ((-whole) & 0x3FFF) | 0x4000 : whole & 0x3FFF;
					word |= 0x8000;
					buf[off] = (byte)(word >> 8);
					buf[off + 1] = (byte)word;
					buf[off + 2] = (byte)((magnitude - whole) * 256);
					break;
				case 4:
					BitConverter.GetBytes(value).CopyTo(buf, off);
					break;
			}
			return buf;
		}

		/// <summary>Stores text as one byte per character, zero padded or cut to len.</summary>
		public byte[] StoreBytesToBuffer(byte[] buf, int off, int len, string value)
		{
			buf = Fit(buf, off, len);
			for (int i = 0; i < len; i++)
				buf[off + i] = (value != null && i < value.Length) ? (byte)value[i] : (byte)0;
			return buf;
		}
		#endregion
	}
}
