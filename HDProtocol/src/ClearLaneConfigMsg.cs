/*
 * Builds a write for message 41 with a 2-byte payload that clears either every lane (sub ID 0xff,
 * payload left zero) or the range from first to last, each sent as one byte.
 */
using HDProtocol;


namespace HDProtocol
{
	public class ClearLaneConfigMsg : HDMsg
	{
		public ClearLaneConfigMsg(bool all, int first, int last)
		{
			base.RequestPacket.Payload.MsgID = 41;
			base.RequestPacket.Payload.Data = new byte[2];
			if(all)
			{
				base.RequestPacket.Payload.MsgSubID = 0xff;
			}
			else
			{
				base.RequestPacket.Payload.MsgSubID = 0;
				base.RequestPacket.Payload.Data[0] = (byte)first;
				base.RequestPacket.Payload.Data[1] = (byte)last;
			}
			
			base.RequestPacket.Payload.Access = AccessType.write;
		}
	}
}
