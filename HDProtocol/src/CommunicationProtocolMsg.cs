/*
 * Reads or writes two protocol switches with message 16, where byte 0 enables the SS105 protocol,
 * byte 1 enables the RTMS protocol, and 1 means on. Each setter creates the 2-byte buffer if
 * needed and touches only its own byte, so the two can be set in either order.
 */
namespace HDProtocol
{
	public class CommunicationProtocolMsg : HDMsg  
	{
		public CommunicationProtocolMsg(AccessType access)
		{
			base.RequestPacket.Payload.MsgID = 16;
			base.RequestPacket.Payload.MsgSubID = 0xff;
			base.RequestPacket.Payload.Access = AccessType.read;
			if(access == AccessType.write)
			{
				base.RequestPacket.Payload.Access = AccessType.write;
				base.RequestPacket.Payload.Data = new byte[2];
			}
		}

		public bool SS105ProtocolEnabled
		{
			get
			{
				if(ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null) return false;
				// Only the exact value 1 reads as enabled.
				if(ResponsePacket.Payload.Data[0] == 1) return true;
				int val = ResponsePacket.Payload.Data[0];
				return false;
			}

			set
			{
				if(RequestPacket.Payload.Data == null)
					RequestPacket.Payload.Data = new byte[2];
				RequestPacket.Payload.Data[0] = 0;
				if(value)
				{
					RequestPacket.Payload.Data[0] = 1;
				}
			}
		}
		public bool RTMSProtocolEnabled
		{
			get
			{
				if(ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null) return false;
				if(ResponsePacket.Payload.Data[1] == 1) return true;
				int val = ResponsePacket.Payload.Data[1];
				return false;
			}

			set
			{
				if(RequestPacket.Payload.Data == null)
					RequestPacket.Payload.Data = new byte[2];
				RequestPacket.Payload.Data[1] = 0;
				if(value)
				{
					RequestPacket.Payload.Data[1] = 1;
				}
			}
		}

	}
}
