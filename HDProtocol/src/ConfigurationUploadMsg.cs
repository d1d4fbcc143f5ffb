/*
 * Builds message 0x16, which reads a channel number or, with write access, writes one: Channel's
 * setter fills the request's single data byte, and its getter returns the first response data
 * byte, or 0 when no response data exists.
 */
namespace HDProtocol
{
	public class ConfigurationUploadMsg : HDMsg
	{
		public ConfigurationUploadMsg(AccessType access)
		{
			RequestPacket.Payload.MsgID = 0x16;
			RequestPacket.Payload.MsgSubID = 0xff;
			RequestPacket.Payload.Access = AccessType.read;

			if (access == AccessType.write)
			{
				RequestPacket.Payload.Access = AccessType.write;
				RequestPacket.Payload.Data = new byte[1];
			}

			return;
		}

		public int Channel
		{
			get
			{
				if ((this.ResponsePacket.Payload == null)
					|| (this.ResponsePacket.Payload.Data == null))
				{
					return 0;
				}

				return this.ResponsePacket.Payload.Data[0];
			}
			set
			{
				if (this.RequestPacket.Payload.Data == null)
				{
					this.RequestPacket.Payload.Data = new byte[1];
				}

				this.RequestPacket.Payload.Data[0] = (byte)value;
			}
		}

	}
}
