/*
 * Pairs an 11-byte header with a payload and joins them header-first into one byte array. The
 * Header and Payload setters store new copies built from the given buffers, ignoring null or short
 * ones, and then write the payload size into the header; the header's CRC byte is left unchanged.
 */
using System;
using System.Collections.Generic;

namespace HDProtocol
{
	public class Z1Packet
	{
		// member variables
		private PacketMode _mode;
		private Z1Header _header;
		private Z1Payload _payload;

		public Z1Packet()
		{
			_mode = PacketMode.request;
			_header = new Z1Header();
			_payload = new Z1Payload(_mode);

			return;
		}

		public Z1Packet(PacketMode mode)
		{
			_mode = mode;
			_header = new Z1Header();
			_payload = new Z1Payload(_mode);

			return;
		}

		public PacketMode Mode
		{
			get
			{
				return _mode;
			}
			set
			{
				_mode = value;
			}
		}

		public Z1Header Header
		{
			get
			{
				return _header;
			}
			set
			{
				if ((value != null)
					&& (value.Buffer.Length >= 4))
				{
					_header = new Z1Header(value.Buffer);

					// check for a payload
					if ((_payload != null)
						&& (_payload.Buffer.Length >= 4))
					{
						// The size byte holds the payload length minus one: a 5-byte payload
						// stores 4, which the header's PayloadSz getter turns back into 5.
						_header.PayloadSz = (byte)(_payload.Buffer.Length - 1);
					}
				}

				return;
			}
		}

		public Z1Payload Payload
		{
			get
			{
				return _payload;
			}
			set
			{
				if ((value != null)
					&& (value.Buffer.Length >= 4))
				{
					_payload = new Z1Payload(value.Buffer);

					// check for a header
					if ((_header != null)
						&& (_payload.Buffer.Length >= 4))
					{
						_header.PayloadSz = (byte)(_payload.Buffer.Length - 1);
					}
				}

				return;
			}
		}

		public byte[] Buffer
		{
			get
			{
				if (Length > 0)
				{
					byte[] data = new byte[Length];

					_header.Buffer.CopyTo(data, 0);
					_payload.Buffer.CopyTo(data, (_header.Buffer.Length));

					return data;
				}

				return null;
			}
		}

		public int Length
		{
			get
			{
				int size = 0;

				if ((_header != null)
					&& (_header.Length == 11))
				{
					// count header
					size = 0x0b;
					// A missing payload, or one under 4 bytes, makes the whole length 0, so Buffer
					// returns null; a 5-byte payload gives 16.
					if ((_payload != null)
						&& (_payload.Length >= 4))
					{
						// count payload
						size += _payload.Length;
					}
					else
					{
						// payload size must be at least 4 to be valid
						size = 0;
					}
				}

				return size;
			}
		}
	}
}
