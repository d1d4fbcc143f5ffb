namespace HDProtocol
{
	/// <summary>This message is sent to retrieve volatile data for the interval specified by the packet utc timestamp.
	/// If the interval is not present on the HD, a MsgIDError for Bad Parameter is returned.
	/// </summary>

	public class IndexedGroupDataMsg : IndexedLaneDataMsg
	{
		/// <summary>Constructor</summary>
		public IndexedGroupDataMsg()
			: base()
		{
			// The reply layout is inherited unchanged from IndexedLaneDataMsg. Only the message ID
			// differs.
			RequestPacket.Payload.MsgID = (byte)MsgIDType.getGroupData;
			RequestPacket.Payload.MsgSubID = 0;
			RequestPacket.Payload.Access = AccessType.read;
			// The extra timeout is set again here, to the same value as the base constructor.
			this.AddedTimeout = 1000;
		}
	}
}
