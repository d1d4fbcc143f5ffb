/*
 * Builds a one-byte on/off configuration exchange for message 48. The constructor chooses read or
 * write access. The Enabled setter stores 1 or 0 in the request, and the getter interprets the
 * first byte of the response.
 */
using System;

namespace HDProtocol
{
    public class ZeroVolZeroSpeedConfigMsg : HDMsg
    {
        public ZeroVolZeroSpeedConfigMsg(AccessType access)
            : base()
        {
            this.RequestPacket.Payload.MsgID = 48;   //0x30
            this.RequestPacket.Payload.Access = AccessType.read;
            // Only write access gets a one-byte payload up front; a read request gets no buffer
            // here.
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
                // A missing response payload or data array reads as disabled. Any first byte other
                // than 1 also reads as false.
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
                // Every set assigns a fresh one-byte array and replaces any earlier buffer, so the
                // value can be set after a read-access construction.
                this.RequestPacket.Payload.Data = new byte[1];
                if (value)
                    this.RequestPacket.Payload.Data[0] = 1;
                else
                    this.RequestPacket.Payload.Data[0] = 0;
            }
        }
    }
}
