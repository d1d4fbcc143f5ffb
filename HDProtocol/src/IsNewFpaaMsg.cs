/*
 * Sends message 50 as a read and reports true only when the first byte of the response data equals
 * 1.
 */
using SSMHDLanguage;
namespace HDProtocol
{
    public class IsNewFpaaMsg : HDMsg
    {
        public IsNewFpaaMsg()
        {
            this.RequestPacket.Payload.MsgID = 50;   //0x32
            this.RequestPacket.Payload.MsgSubID = 255;
            this.RequestPacket.Payload.Access = AccessType.read;
        }
        public bool NewFpaa
        {
            get
            {
                return (this.ResponsePacket.Payload.Data[0] == 1);
            }
        }
    }
}
