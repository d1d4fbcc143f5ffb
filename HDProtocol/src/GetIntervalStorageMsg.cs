using LorvoRa.Time;

namespace HDProtocol
{
	/// <summary>This message asks the ECM to return some key interval data storage parameters.
	/// 
	/// </summary>

	public class GetIntervalStorageMsg : HDMsg
	{

		/// <summary>Constructor for the GetIntervalStorageMsg Class</summary>
		public GetIntervalStorageMsg()
		{
			RequestPacket.Payload.MsgID = (byte)MsgIDType.getIntervalStorage;
			RequestPacket.Payload.MsgSubID = 0;
			RequestPacket.Payload.Access = AccessType.read;
		}

		/// <summary>Get the utc timestamp of the earliest stored interval.
		/// 
		/// </summary>
		public Timestamp FirstEntryTimestamp
		{
			get
			{
				// Reply layout: 0 to 7 first timestamp, 8 to 15 last timestamp, 16 to 18 capacity,
				// 19 to 21 available, 22 percent used.
				if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
				{
					return null;
				}

				byte[] byteTimestamp = new byte[8];
				for (int i = 0; i < byteTimestamp.Length; ++i)
				{
					byteTimestamp[i] = ResponsePacket.Payload.Data[i];
				}
				Timestamp ts = new Timestamp(byteTimestamp, true);
				return ts;
			}
		}

		/// <summary>Get the utc timestamp of the latest stored interval.
		/// 
		/// </summary>
		public Timestamp LastEntryTimestamp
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
					// The second 8-byte timestamp starts right after the first, at offset 8.
					byteTimestamp[i] = ResponsePacket.Payload.Data[i + 8];
				}
				Timestamp ts = new Timestamp(byteTimestamp, true);
				return ts;
			}
		}

		/// <summary>Get the total amount of storage allocated to interval data.
		/// 
		/// </summary>
		public int Capacity
		{
			get
			{
				if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
				{
					return 0;
				}
				return CreateInt(ResponsePacket.Payload.Data, 16, 3);
			}
		}

		/// <summary>Get the amount of storage currently available for interval data.
		/// 
		/// </summary>
		public int Available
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

		/// <summary>Get the percentage of interval storage space that has been used.
		/// 
		/// </summary>
		public int PercentUsed
		{
			get
			{
				if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
				{
					return 0;
				}
				// The percentage is one byte as sent by the device. It is not computed from
				// Capacity and Available.
				return CreateInt(ResponsePacket.Payload.Data, 22, 1);
			}
		}
	}
}
