/*
 * Builds a request that reads or writes one enable/disable flag byte and turns the response's flag
 * byte into a bool. The constructor sets the message IDs and access. For a write, it primes the
 * flag through the GlobalPushState setter, which creates the one-byte request payload. The getter
 * reads only the response packet and the setter writes only the request packet.
 */
namespace HDProtocol
{
    ///<summary>
    ///Message HDLL_GPUSH.  Sets the push data enable/disable
    ///</summary>
    public class GlobalPushEnableDisableMsg: HDMsg
    {
        ///<summary>
        ///Constructor. HDMsg.
        ///</summary>
        public GlobalPushEnableDisableMsg(AccessType access)
        {

            this.RequestPacket.Payload.MsgID = 0x0D;
            this.RequestPacket.Payload.MsgSubID = 0xFF;
            this.RequestPacket.Payload.Access = AccessType.read;

            // Determine what operation we are requesting
            if (access == AccessType.write)
            {
                this.RequestPacket.Payload.Access = AccessType.write;
                // Priming false creates the one-byte payload, so a write request carries data
                // (disabled) even if the caller never sets the state.
                GlobalPushState = false;
            }
        }
        ///<summary>
        ///Gets or Sets the global push state.
        ///</summary>
        public bool GlobalPushState
        {
            get
            {
                // True only for a one-byte response holding exactly 1; a null payload, another
                // length or any other byte value (for example 2) gives false.
                if ((ResponsePacket.Payload != null) &&
                    (ResponsePacket.Payload.Data != null) &&
                    (ResponsePacket.Payload.Data.Length == 1) &&
                    (ResponsePacket.Payload.Data[0] == 0x01))
                {
                    return true;
                }
                return false;
            }
            set
            {
                if (RequestPacket.Payload.Data == null)
                {
                    RequestPacket.Payload.Data = new byte[1];
                }
                // Clearing first means setting false overwrites an earlier true.
                RequestPacket.Payload.Data[0] = 0;
                if (value == true)
                {
                    RequestPacket.Payload.Data[0] = 1;
                }
            }
        }
    }
}
