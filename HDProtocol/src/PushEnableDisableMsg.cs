namespace HDProtocol
{
    /// <summary>
    /// Class to read and/or write push enable or disabled
    /// </summary>
    public class PushEnableDisableMsg : HDMsg
    {
        /// <summary>
        /// Constructor to create a message object to
        /// read and write weather the push is enabled or
        /// disabled.
        /// </summary>
        public PushEnableDisableMsg(AccessType access)
        {
            RequestPacket.Payload.MsgID = 13;
            RequestPacket.Payload.MsgSubID = 255;
            RequestPacket.Payload.Access = AccessType.read;

            if (access == AccessType.write)
            {
                RequestPacket.Payload.Access = AccessType.write;
                // Only write requests get a 1-byte buffer up front; read requests carry no data.
                RequestPacket.Payload.Data = new byte[1];
            }
        }

        #region Properties
        /// <summary>
        /// Property to return true or false if the
        /// push is enable.  
        /// True = push enabled, False = push disabled
        /// </summary>
        public bool Enabled
        {
            get
            {
                if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
                {
                    return false;
                }
                // Only 1 means enabled. A 0, any other byte, or no response at all all give false.
                if (ResponsePacket.Payload.Data[0] == 1)
                {
                    return true;
                }
                else if (ResponsePacket.Payload.Data[0] == 0)
                {
                    return false;
                }
                return false;
            }
            set
            {
                // This guards the case where the object was built for read but the setter is still
                // used.
                if (RequestPacket.Payload.Data == null)
                {
                    RequestPacket.Payload.Data = new byte[1];
                }
                RequestPacket.Payload.Data[0] = 0;
                if (value == true)
                {
                    RequestPacket.Payload.Data[0] = 1;
                }
            }
        }
        #endregion
    }
}
