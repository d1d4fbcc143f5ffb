/*
 * Builds a one-byte on/off exchange for message 30. The constructor sets the message ID and the
 * access type. The Enabled setter writes the flag into the request data, and the getter reads it
 * from the first byte of the response data.
 */
using System;

namespace HDProtocol
{
    public class DirectionClassificationConfigMsg : HDMsg
    {
        public DirectionClassificationConfigMsg(AccessType access)
            : base()
        {
            this.RequestPacket.Payload.MsgID = 30;   //0x1E
            this.RequestPacket.Payload.Access = AccessType.read;
            // Only write access gets a one-byte data buffer here. A read request gets no buffer
            // from this constructor.
            if (access == AccessType.write)
            {
                this.RequestPacket.Payload.Access = AccessType.write;
                this.RequestPacket.Payload.Data = new byte[1];
            }
        }
        public Boolean Enabled
        {
            get
            {
                // A missing payload or data array reads as false. Only a first byte of exactly 1
                // reads as true, so values such as 2 or 255 also give false.
                if (this.ResponsePacket.Payload != null && this.ResponsePacket.Payload.Data != null)
                {
                    if (this.ResponsePacket.Payload.Data[0] == 1)
                        return true;
                    else
                        return false;
                }
                else
                    return false;
            }
            set
            {
                // Each set assigns a new one-byte array, so the setter works even on a message
                // built with read access.
                this.RequestPacket.Payload.Data = new byte[1];
                if (value)
                    this.RequestPacket.Payload.Data[0] = 1;
                else
                    this.RequestPacket.Payload.Data[0] = 0;
            }
        }
    }
}
