/*
 * Sets up a write request for message ID 0x64 with sub-ID 255 and an AddedTimeout of 5000, five
 * times that of BulkIntervalDataMsg.
 */
namespace HDProtocol
{
    public class ClearStoredIntervalDataMsg : HDMsg
    {
        public ClearStoredIntervalDataMsg()
        {
            RequestPacket.Payload.MsgID     = 0x64; //100
            RequestPacket.Payload.MsgSubID  = 255;
            RequestPacket.Payload.Access    = AccessType.write;
            AddedTimeout = 5000;
        }
    }
}
