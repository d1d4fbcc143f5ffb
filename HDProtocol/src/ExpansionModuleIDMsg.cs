/*
 * Asks for two expansion module identifiers with message 27 as a read. Each property returns one
 * byte of the response data: byte 0 for module 0 and byte 1 for module 1.
 */
using SSMHDLanguage;

namespace HDProtocol
{
    public class ExpansionModuleIDMsg : HDMsg
    {
        public ExpansionModuleIDMsg()
        {
            this.RequestPacket.Payload.MsgID = 27;   //0x1B
            this.RequestPacket.Payload.MsgSubID = 255;
            this.RequestPacket.Payload.Access = AccessType.read;
        }
        public int ExpModule0
        {
            get
            {
                // Both properties return 0xFF unless the response holds at least two data bytes.
                // For example, a one-byte reply gives 0xFF for module 0 too, even though its byte
                // is present.
                if (this.ResponsePacket.Payload == null || this.ResponsePacket.Payload.Data == null || this.ResponsePacket.Payload.Data.Length < 2)
                    return 0xFF;
                return this.ResponsePacket.Payload.Data[0];
            }
        }
        public int ExpModule1
        {
            get
            {
                if (this.ResponsePacket.Payload == null || this.ResponsePacket.Payload.Data == null || this.ResponsePacket.Payload.Data.Length < 2)
                    return 0xFF;
                return this.ResponsePacket.Payload.Data[1];
            }
        }
    }
}
