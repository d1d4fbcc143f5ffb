using System;
using System.Collections.Generic;

namespace HDProtocol
{
	/// <summary>
	/// Payload layout is message ID, sub ID, access code, data bytes, then one checksum byte; four
	/// bytes is the minimum with no data.
	/// </summary>
	public class Z1Payload
	{
		// static constants
		private const int _NUMCOMMANDS = 4;

		// members
		private byte[] _buffer;
		private byte[] _data;
		private PacketMode _mode;

		public Z1Payload()
		{
			_mode = PacketMode.request;

			// This default is three bytes, below the four needed for a checksum, so a packet
			// holding it reports zero length.
			_buffer = new byte[3];
			_buffer[0] = 0x00;
			_buffer[1] = 0x00;
			_buffer[2] = 0x00;

			return;
		}

		public Z1Payload(PacketMode mode)
		{
			_mode = mode;

			_buffer = new byte[4];
			_buffer[0] = 0x00;
			_buffer[1] = 0x00;
			_buffer[2] = 0x00;

			return;
		}

		public Z1Payload(PacketMode mode, byte id, byte subid, byte access, byte[] data)
		{
			_mode = mode;

			if (data != null)
			{
				_buffer = new byte[data.Length + 4];
				_buffer[0] = id;
				_buffer[1] = subid;
				_buffer[2] = access;

				for (int i = 0; i < data.Length; i++)
				{
					_buffer[i + 3] = data[i];
				}
			}

			else
			{
				_buffer = new byte[4];
				_buffer[0] = id;
				_buffer[1] = subid;
				_buffer[2] = access;
				// With no data the fourth byte is the checksum slot, left at zero until
				// GenerateCRC runs.
				_buffer[3] = 0x00;
			}

			return;
		}

		public Z1Payload(byte[] payload)
		{
			if ((payload != null)
				&& (payload.Length >= 4))
			{
				_buffer = new byte[payload.Length];

				payload.CopyTo(_buffer, 0);

				// if data extended beyond buffer, put it in the data as well
				if (payload.Length > 4)
				{
					// Data is everything between the three leading fields and the trailing
					// checksum byte.
					_data = new byte[payload.Length - 4];

					for (int i = 0; i < _data.Length; i++)
					{
						_data[i] = payload[i + 3];
					}
				}
			}

			else
			{
				_buffer = new byte[4];
			}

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

		/// <summary>
		/// Data assigned later is copied in from index 3; the buffer is resized to fit the data
		/// whenever its length differs.
		/// </summary>
		public byte[] Buffer
		{
			get
			{
				if (_data != null)
				{
					if (_buffer.Length != (_data.Length + 4))
					{
						byte data0 = _buffer[0];
						byte data1 = _buffer[1];
						byte data2 = _buffer[2];

						// Resizing drops the old checksum byte, so the checksum must be regenerated
						// after this.
						_buffer = new byte[_data.Length + 4];

						_buffer[0] = data0;
						_buffer[1] = data1;
						_buffer[2] = data2;
					}

					_data.CopyTo(_buffer, 3);
				}

				return _buffer;
			}
		}

		public int Length
		{
			get
			{
				if (this.Buffer != null)
				{
					return this.Buffer.Length;
				}

				return 0;
			}
		}

		public byte MsgID
		{
			get
			{
				if (_buffer != null)
				{
					return _buffer[0];
				}

				return 0;
			}
			set
			{
				_buffer[0] = value;
			}
		}

		public byte MsgSubID
		{
			get
			{
				if ((_buffer != null)
					&& (_buffer.Length >= 2))
				{
					return _buffer[1];
				}

				return 0;
			}
			set
			{
				if ((_buffer != null)
					&& (_buffer.Length >= 2))
				{
					_buffer[1] = value;
				}
			}
		}

		public HDMsg.AccessType Access
		{
			get
			{
				if ((_buffer != null)
					&& (_buffer.Length >= 3))
				{
					// Any access code other than 1 or 2 reads back as read.
					if (_buffer[2] == 0x01)
					{
						return HDMsg.AccessType.write;
					}
					else if (_buffer[2] == 0x02)
					{
						return HDMsg.AccessType.listen;
					}
				}

				// default to read
				return HDMsg.AccessType.read;
			}
			set
			{
				if ((_buffer != null)
					&& (_buffer.Length >= 3))
				{
					_buffer[2] = 0x00;

					if (value == HDMsg.AccessType.write)
					{
						_buffer[2] = 0x01;
					}

					if (value == HDMsg.AccessType.listen)
					{
						_buffer[2] = 0x02;
					}
				}
			}
		}

		public byte CRC
		{
			get
			{
				if ((_buffer != null)
					&& (_buffer.Length >= 4))
				{
					return _buffer[_buffer.Length - 1];
				}

				return 0x00;
			}
			set
			{
				if ((_buffer != null)
					&& (_buffer.Length >= 4))
				{
					_buffer[_buffer.Length - 1] = value;
				}
			}
		}

		public byte[] Data
		{
			get
			{
				if (_data != null)
				{
					return _data;
				}

				return null;
			}
			set
			{
				_data = value;
			}
		}

		/// <summary>
		/// Call after the data is final and after reading Buffer, because Buffer may resize and
		/// overwrite bytes covered by the checksum.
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
			// The checksum covers every byte except the last; a buffer shorter than four bytes
			// makes CRC return 0 here.
			byte[] data = new byte[_buffer.Length - 1];

			for (int i = 0; i < (_buffer.Length - 1); i++)
			{
				data[i] = _buffer[i];
			}

			Z1CRC z1crc = new Z1CRC(data);

			if (this.CRC == z1crc.Value)
			{
				return true;
			}

			return false;
		}
	}

	// public enumerations
	public enum PacketMode
	{
		request,
		response
	}

	public enum LaneState
	{
		active,
		inactive,
		excluded,
		auto,
		undefined,
		ACTIVE = active, Enabled = active, enabled = active, UserLane = active, LANE_AUTO = active,
		INACTIVE = inactive, OFF = inactive, WizLane = inactive, suppression = inactive, LANE_AUTOBI = inactive,
		EXCLUDED = excluded, Excluded = excluded, exclusion = excluded, disabled = excluded, LANE_WORKING = excluded,
		AUTO = auto, AutoLane = auto, LANE_MANUAL = auto,
		UNDEFINED = undefined, ERROR = undefined, invalid = undefined, Shoulder = undefined, LANE_MASK = undefined,
		// display-only states of the lane editor, never sent to the sensor
		alignmentInvalid = 5, alignmentCalculating, colorCycing
	}

	public enum BinType
	{
		undefined,
		aLane,
		sLane,
		boundary,
		excluded,
		inactive,
		// sLane: a saved (active) lane, aLane: an automatic lane; lane: a value of its own that a
		// lane map (LaneList.GetBinTypeArr) gives no bin, so vehicles in saved lanes are shown
		lane,
		ACTIVE = sLane, AUTO = aLane, BOUNDARY = boundary, EXCLUDED = excluded, INACTIVE = inactive,
		UNDEFINED = undefined, empty = undefined
	}

	public enum CfgType
	{
		saved,
		automatic
	}

	public enum LaneDirection
	{
		right,
		left,
		both,
		undefined,
		RIGHT = right, INCOMING = right, INDETERMINATE = right, RightDirFrSide = right,
		LEFT = left, OUTGOING = left, APPROACHING = left, LeftDirFrSide = left, ForwardLeft = left,
		BOTH = both, BIDIRECTIONAL = both, BiDirectional = both, Bidirection = both, BothDir = both, DEPARTING = both,
		UNDEFINED = undefined, NONE = undefined
	}

	public enum RangeRelationship
	{
		lower,
		adjacentLower,
		intersectLower,
		itContainsThis,
		thisContainIt,
		intersectUpper,
		adjacentUpper,
		upper,
		identical,
		undetermined,
		// as seen from this lane: BELOW it touches the other's near edge, ABOVE the two are the
		// same, CONTAINED the other covers it, SPANNING it covers the other
		BELOW = adjacentLower, ABOVE = identical, CONTAINED = itContainsThis, SPANNING = thisContainIt,
		OVERLAP_LOW = intersectUpper, OVERLAP_HIGH = intersectLower
	}
}
