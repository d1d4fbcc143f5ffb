namespace HDProtocol
{
	/// <summary>This message asks the ECM to return vehicle presence data.
	/// 
	/// </summary>

	public class GetPresenceMsg : HDMsg
	{

		/// <summary>Constructor for the GetPresenceMsg Class.</summary>
		public GetPresenceMsg()
		{
			RequestPacket.Payload.MsgID = (byte)MsgIDType.getPresence;
			RequestPacket.Payload.MsgSubID = 0;
			RequestPacket.Payload.Access = AccessType.read;
		}

		/// <summary>Gets the Binary array of vehicle Presence values if an event is available.
		/// 
		/// </summary>
		public byte[] PresenceArr
		{
			get
			{
				if (ResponsePacket.Payload != null && ResponsePacket.Payload.Data != null)
				{
					// The payload array itself is returned, not a copy, so changes by a caller
					// alter the reply data.
					return ResponsePacket.Payload.Data;
				}
				return null;
			}
		}
	}
}
