/*
 * Sends a write request with message ID 15 and sub ID 255, carrying no payload data.
 */
namespace HDProtocol
{
	public class AutoConfigResetMsg : HDMsg
	{
		public AutoConfigResetMsg()
		{
			base.RequestPacket.Payload.MsgID = 15;
			base.RequestPacket.Payload.MsgSubID = 255;
			base.RequestPacket.Payload.Access = AccessType.write;

		}
	}
}
