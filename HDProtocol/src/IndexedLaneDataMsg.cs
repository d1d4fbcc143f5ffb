using System;
using LorvoRa;
using LorvoRa.Time;

namespace HDProtocol
{
	/// <summary>This message is sent to retrieve data for the specific record index</summary>
	public class IndexedLaneDataMsg : HDMsg
	{
		bool _negative, _valid;
		string[] _dataFields;

		/// <summary>Constructor for the IndexedLaneDataMsg Class.</summary>
		public IndexedLaneDataMsg()
		{
			RequestPacket.Payload.MsgID = (byte)MsgIDType.getLaneData;
			RequestPacket.Payload.MsgSubID = 0;
			RequestPacket.Payload.Access = AccessType.read;
			// The request starts at 3 bytes for the index. The setters below assign back the
			// buffer returned by StoreBytesToBuffer so later fields can extend it.
			RequestPacket.Payload.Data = new byte[3];
			this._dataFields = new string[]  { "Name", "Speed", "Volume", "Occupancy", "Class", "85% Speed", "Headway", "Gap" };
			this.AddedTimeout = 1000;
		}

		/// <summary>Gets and Sets the Record Index to retrieve with this object.</summary>
		public byte Index
		{
			get
			{
				if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
				{
					return 0;
				}
				// The getter reads the reply's sub-ID, while the setter writes the request's, so
				// the two need not match.
				return ResponsePacket.Payload.MsgSubID;
			}

			set
			{
				RequestPacket.Payload.MsgSubID = value;
			}
		}

		/// <summary>Gets the actual record index from the reply.</summary>
		public Int32 IndexNumber
		{
			get
			{
				if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
				{
					return 0;
				}
				return CreateInt(ResponsePacket.Payload.Data, 0, 3);
			}
			set
			{
				// The record index goes in request bytes 0 to 2, ahead of the timestamp at 3 to
				// 10.
				RequestPacket.Payload.Data = this.StoreBytesToBuffer(RequestPacket.Payload.Data, 0, 3, (int)value);
			}
		}

		/// <summary>Gets the interval timestamp from the valid reply.</summary>
		public Timestamp Timestamp
		{
			get
			{
				if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
				{
					return null;
				}

				byte[] byteTimestamp = new byte[8];
				for (int i = 0; i < byteTimestamp.Length; ++i)
				{
					byteTimestamp[i] = ResponsePacket.Payload.Data[i + 3];
				}
				Timestamp ts = new Timestamp(byteTimestamp, true);
				return ts;
			}
			set
			{
				// The timestamp is converted to UTC before storing, because the reply timestamp is
				// also read as UTC.
				Timestamp v = value.ToUniversalTime();
				RequestPacket.Payload.Data = this.StoreBytesToBuffer(RequestPacket.Payload.Data, 3, 8, v.Long);
			}
		}

		/// <summary>Gets the current average speed as float.</summary>
		public float AveSpeed_F
		{
			get
			{
				if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
				{
					return 0.0f;
				}
				// _valid and _negative are shared with Speed85p_F, so they reflect whichever speed
				// was read last.
				float speedf = CreateFloat(ResponsePacket.Payload.Data, 11, 3, ref this._valid, ref this._negative);
				if (this._negative)
				{
					speedf *= -1f;
				}
				return speedf;
			}

			set
			{
				RequestPacket.Payload.Data = StoreBytesToBuffer(RequestPacket.Payload.Data, 11, 3, value, false);
			}
		}

		/// <summary>Gets the current average speed.</summary>
		public Int32 AveSpeed
		{
			get
			{
				//add or subtract 0.5 to get proper rounding
				float f = this.AveSpeed_F;
				// The rounding is symmetric about zero: 12.5 gives 13 and -12.5 gives -13. An
				// exact 0 becomes -0.5, which truncates to 0.
				if (f > 0)
				{
					f = f + 0.5f;
				}
				else
				{
					f = f - 0.5f;
				}
				return (int)f;
			}
		}

		/// <summary>Gets the current volume.</summary>
		public Int32 Volume
		{
			get
			{
				if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
				{
					return 0;
				}
				return CreateInt(ResponsePacket.Payload.Data, 14, 3);
			}
		}

		/// <summary>Gets the current average occupancy as float.</summary>
		public float AveOccupancy_F
		{
			get
			{
				if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
				{
					return 0.0f;
				}
				float occf = CreateFloat(ResponsePacket.Payload.Data, 17, 2);
				return occf;
			}
		}

		/// <summary>Gets the current average occupancy.</summary>
		public Int32 AveOccupancy
		{
			get
			{
				return (Int32)(this.AveOccupancy_F + 0.5f);
			}
		}

		/// <summary>Gets a 4 entry array of the current classification counts.</summary>
		public Int32[] Classification
		{
			get
			{
				if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
				{
					return null;
				}
				// Four 3-byte counts occupy bytes 19 to 30, ending just before the 85th percentile
				// speed at 31.
				Int32 startByte = 19, numOf = 4, nBytesPer = 3;
				Int32[] result = new Int32[numOf];
				for (int i = 0; i < numOf; ++i)
				{
					int currLoc = startByte + (i * nBytesPer);
					result[i] = CreateInt(ResponsePacket.Payload.Data, currLoc, nBytesPer);
				}
				return result;
			}
		}

		/// <summary>Gets the current 85 percentile speed as float.</summary>
		public float Speed85p_F
		{
			get
			{
				if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
				{
					return 0.0f;
				}
				float speedf = CreateFloat(ResponsePacket.Payload.Data, 31, 3, ref this._valid, ref this._negative);
				if (this._negative)
				{
					speedf *= -1;
				}
				return speedf;
			}
		}

		/// <summary>Gets the current 85 percentile speed.</summary>
		public Int32 Speed85p
		{
			get
			{
				//add or subtract 0.5 to get proper rounding
				float f = Speed85p_F;
				if (f > 0)
				{
					f = f + 0.5f;
				}
				else
				{
					f = f - 0.5f;
				}
				return (int)f;
			}
		}

		/// <summary>Gets the headway, milliseconds Int32.
		/// </summary>
		public Int32 Headway_M
		{
			get
			{
				if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
				{
					return 0;
				}
				return CreateInt(ResponsePacket.Payload.Data, 34, 3);
			}
		}

		/// <summary>Gets the headway, in seconds float.
		/// </summary>
		public float Headway
		{
			get
			{
				// Headway arrives in milliseconds, so 1500 reads as 1.5 s.
				return Headway_M / 1000.0f;
			}
		}

		/// <summary>Gets the gap, milliseconds Int32.
		/// </summary>
		public Int32 Gap_M
		{
			get
			{
				if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
				{
					return 0;
				}
				return CreateInt(ResponsePacket.Payload.Data, 37, 3);
			}
		}

		/// <summary>Gets the gap, in seconds float.
		/// </summary>
		public float Gap
		{
			get
			{
				// Gap arrives in milliseconds, so 2250 reads as 2.25 s.
				return Gap_M / 1000.0f;
			}
		}
	}
}
