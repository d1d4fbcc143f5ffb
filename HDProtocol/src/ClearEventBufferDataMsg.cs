/*
 * Sets up a write request for message ID 0x6D with sub-ID 255; this class configures nothing else.
 */
namespace HDProtocol
{
    public class ClearEventBufferDataMsg : HDMsg
    {
        public ClearEventBufferDataMsg() 
        {
            RequestPacket.Payload.MsgID = 0x6D;
            RequestPacket.Payload.MsgSubID = 255;
            RequestPacket.Payload.Access = AccessType.write;
        }
 
    }
}
