using System.Collections;
using LorvoRa.Time;

namespace HDProtocol
{
	/// <summary>This message is sent to retrieve volatile data for the interval specified by the packet utc timestamp.
	/// If the interval is not present on the HD, a MsgIDError for Bad Parameter is returned.
	/// </summary>

	public class IntervalDataByTimestampMsg : HDMsg
	{

		#region Public Member Data and Classes

		/// <summary>Class defining the byte breakdown of intervalByTimestamp MsgSubID's</summary>
		public enum DataType
		{
			/// <summary>The MsgSubID for 'Get volatile data for the specified lane.'</summary>
			volatile_lane = 1,

			/// <summary>The MsgSubID for 'Get volatile data for the specified approach.'</summary>
			volatile_approach = 2,

			/// <summary>The MsgSubID for 'Get volatile data for all approaches and lanes.'</summary>
			volatile_all = 3,

			/// <summary>The MsgSubID for 'Get saved data for the specified lane.'</summary>
			saved_lane = 4,

			/// <summary>The MsgSubID for 'Get saved data for the specified approach.'</summary>
			saved_approach = 5,

			/// <summary>The MsgSubID for 'Get saved data for all approaches and lanes.'</summary>
			saved_all = 6,

			/// <summary>The MsgSubID for 'Push data (used by the HD Profiler utility).'</summary>
			push_data = 7,
		}

		#endregion

		bool _negative, _valid;
		string[] _dataFields;

		#region Constructor

		/// <summary>Constructor.
		/// DataType tells whether the result is in lane or approach format, and whether it
		/// comes from volatile memory (dynamically created from incoming vehicle events) or
		/// permanent memory (stored on the HD flash memory).
		/// </summary>
		/// <param name="type">An enum of Data Types.</param>
		public IntervalDataByTimestampMsg(DataType type)
		{
			RequestPacket.Payload.MsgID = (byte)MsgIDType.getIntervalByTimestamp;
			// The DataType value is sent directly as the sub-ID, so the enum numbers must match
			// the device's codes.
			RequestPacket.Payload.MsgSubID = (byte)type;
			RequestPacket.Payload.Access = AccessType.read;
			// The request holds 9 bytes: an 8-byte timestamp at 0 to 7 and a lane or approach
			// number at 8.
			RequestPacket.Payload.Data = new byte[9];
			this.AddedTimeout = 1000;
			this._dataFields = new string[]  { "Name", "Speed", "Volume", "Occupancy", "Class", "85% Speed", "Headway", "Gap" };
		}

		#endregion

		/// <summary>Sets the Timestamp value to retrieve with this object.</summary>
		public Timestamp AtTimestamp
		{
			set
			{
				if (RequestPacket.Payload == null || RequestPacket.Payload.Data == null)
				{
					return;
				}

				// The value is written as given, with no UTC conversion in this setter.
				RequestPacket.Payload.Data = this.StoreBytesToBuffer(RequestPacket.Payload.Data, 0, 8, value.Long);
			}
		}

		/// <summary>Gets the lane number this record contains, and Sets the lane to request.</summary>
		public int LaneOrApproachNum
		{
			get
			{
				if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
				{
					return 0;
				}
				// In the reply, offset 3 holds the lane or approach number, just before the
				// timestamp at offset 4. The request holds it at offset 8.
				return CreateInt(ResponsePacket.Payload.Data, 3, 1);
			}
			set
			{
				this.StoreBytesToBuffer(RequestPacket.Payload.Data, 8, 1, value);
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

				// Since the begginning of the received message would contain the request confirmation, We need to skip them.
				int IndexStart = 4;

				byte[] byteTimestamp = new byte[8];
				for (int i = 0; i < byteTimestamp.Length; ++i)
				{
					// Bytes past the end of a short reply are left at zero rather than raising an
					// error.
					if ((i + IndexStart) < ResponsePacket.Payload.Data.Length)
					{
						byteTimestamp[i] = ResponsePacket.Payload.Data[i + IndexStart];
					}
				}
				Timestamp ts = new Timestamp(byteTimestamp, true);
				return ts;
			}
		}

		/// <summary>Gets the interval duration from the valid reply.</summary>
		public int IntervalDuration
		{
			get
			{
				if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
				{
					return 0;
				}
				// Reply layout from here: 12 to 13 duration, 14 lanes, 15 approaches, 16 to 18
				// speed, 19 to 21 volume, 22 to 23 occupancy, 24 to 26 85th percentile, 27 to 29
				// headway, 30 to 32 gap. Bins start at 33.
				return CreateInt(ResponsePacket.Payload.Data, 12, 2);
			}
			set
			{
				// Setters that discard the returned buffer leave the request at its 9-byte length.
				this.StoreBytesToBuffer(RequestPacket.Payload.Data, 12, 2, value);
			}
		}

		/// <summary>Gets the actual number of lanes this interval contains data for.</summary>
		public int NumberOfLanes
		{
			get
			{
				if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
				{
					return 0;
				}
				return CreateInt(ResponsePacket.Payload.Data, 14, 1);
			}
			set
			{
				this.StoreBytesToBuffer(RequestPacket.Payload.Data, 14, 1, value);
			}
		}

		/// <summary>Gets the actual number of approaches this interval contains data for.</summary>
		public int NumberOfApproaches
		{
			get
			{
				if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
				{
					return 0;
				}
				return CreateInt(ResponsePacket.Payload.Data, 15, 1);
			}
			set
			{
				this.StoreBytesToBuffer(RequestPacket.Payload.Data, 15, 1, value);
			}
		}

		/// <summary>Gets the average speed as a float.</summary>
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
				float speedf = CreateFloat(ResponsePacket.Payload.Data, 16, 3, ref this._valid, ref this._negative);
				if (this._negative)
				{
					speedf *= -1f;
				}
				return speedf;
			}
		}

		/// <summary>Gets the average speed after rounding.</summary>
		public int AveSpeed
		{
			get
			{
				//add or subtract 0.5 to get proper rounding
				float f = this.AveSpeed_F;
				// The rounding is symmetric about zero: 12.5 gives 13 and -12.5 gives -13.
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
		public int Volume
		{
			get
			{
				if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
				{
					return 0;
				}
				return CreateInt(ResponsePacket.Payload.Data, 19, 3);
			}
		}

		/// <summary>Gets the average occupancy as a float.</summary>
		public float AveOccupancy_F
		{
			get
			{
				if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
				{
					return 0.0f;
				}
				return CreateFloat(ResponsePacket.Payload.Data, 22, 2);
			}
		}

		/// <summary>Gets the average occupancy after rounding.</summary>
		public int AveOccupancy
		{
			get
			{
				return (int)(AveOccupancy_F + 0.5f);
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
				float speedf = CreateFloat(ResponsePacket.Payload.Data, 24, 3, ref this._valid, ref this._negative);
				if (this._negative)
				{
					speedf *= -1;
				}
				return speedf;
			}
		}

		/// <summary>Gets the current 85 percentile speed.</summary>
		public int Speed85p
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

		/// <summary>Gets the headway, milliseconds as an integer.
		/// </summary>
		public int Headway_M
		{
			get
			{
				if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
				{
					return 0;
				}
				return CreateInt(ResponsePacket.Payload.Data, 27, 3);
			}
		}

		/// <summary>Gets the headway, in seconds as a float.
		/// </summary>
		public float Headway
		{
			get
			{
				// Headway arrives in milliseconds, so 1500 reads as 1.5 s.
				return Headway_M / 1000.0f;
			}
		}

		/// <summary>Gets the gap, milliseconds as an integer.
		/// </summary>
		public int Gap_M
		{
			get
			{
				if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
				{
					return 0;
				}
				return CreateInt(ResponsePacket.Payload.Data, 30, 3);
			}
		}

		/// <summary>Gets the gap, in seconds as a float.
		/// </summary>
		public float Gap
		{
			get
			{
				// Gap arrives in milliseconds, so 2250 reads as 2.25 s.
				return Gap_M / 1000.0f;
			}
		}

		/// <summary>Gets the data bins as an array.</summary>
		public BinData[] BinsOfData
		{
			get
			{
				if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
				{
					return null;
				}
				int indx = 33;
				int numberBytes = 3;

				ArrayList al = new ArrayList();

				// Bins form a chain of blocks: a type byte, a count byte, then count 3-byte
				// values. A type byte of 0 or the end of the data stops the scan.
				while (indx < ResponsePacket.Payload.Data.Length && ResponsePacket.Payload.Data[indx] > 0)
				{
					// The count is not checked against the remaining length, so each block relies
					// on the device sending all of its values.
					int nValuesInArr = ResponsePacket.Payload.Data[indx + 1];
					BinData bd = new BinData((IntervalDataMsg.BinByType)ResponsePacket.Payload.Data[indx], nValuesInArr);

					int[] intArr = new int[nValuesInArr];
					for (int binIndex = 0; binIndex < nValuesInArr; ++binIndex)
					{
						intArr[binIndex] = CreateInt(ResponsePacket.Payload.Data, indx + (binIndex * numberBytes) + 2, numberBytes);
					}
					bd.Bins = intArr;

					al.Add(bd);

					// Each block occupies 2 + 3 × count bytes, so a block with 3 values at 33 puts
					// the next type byte at 44.
					indx += (nValuesInArr * numberBytes) + 2;
				}   // end while

				// The result is null, not an empty array, when no bin block is present.
				BinData[] bdArr = null;

				if (al.Count > 0)
				{
					bdArr = new BinData[al.Count];
					for (int binIndex = 0; binIndex < al.Count; ++binIndex)
					{
						bdArr[binIndex] = (BinData)al[binIndex];
					}
				}

				return bdArr;
			}
		}
	}
}
