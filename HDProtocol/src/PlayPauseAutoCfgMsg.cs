namespace HDProtocol
{
    /// <summary>
    /// Class to get if the radar is in play or pause mode
    /// </summary>
    public class PlayPauseAutoCfgMsg : HDMsg
    {
        /// <summary>
        /// Contructor object to be able to construct the class and
        /// read the play pause mode of the radar.
        /// </summary>
        /// <param name="access">This paramater determines 
        /// whether the each property is getting or setting the 
        /// information to the connected sensor. It will set the 
        /// access type of the HDMsg.RequestPacket.Payload.Access</param>
        public PlayPauseAutoCfgMsg(AccessType access)
        {
            RequestPacket.Payload.MsgID = 18;
            RequestPacket.Payload.MsgSubID = 255;
            // The access starts as read and becomes write only when write is passed; any other
            // access value behaves as read.
            RequestPacket.Payload.Access = AccessType.read;

            if (access == AccessType.write)
            {
                RequestPacket.Payload.Access = AccessType.write;
            }
        }

        #region Properties
        /// <summary>
        /// Property if pause mode is set
        /// </summary>
        public bool Pause
        {
            get
            {
                if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
                {
                    return false;
                }
                // Wire values are 0 for pause and 1 for play. Any other byte makes both Pause and
                // Play return false.
                if (ResponsePacket.Payload.Data[0] == 0)
                {
                    return true;
                }
                else if (ResponsePacket.Payload.Data[0] == 1)
                {
                    return false;
                }
                return false;
            }
            set
            {
                // The buffer is created on first use, because the constructor does not allocate
                // one even for write.
                if (RequestPacket.Payload.Data == null)
                {
                    RequestPacket.Payload.Data = new byte[1];
                }
                // Set to play
                RequestPacket.Payload.Data[0] = 1;

                if (value == true)
                {
                    // Set to pause                    
                    RequestPacket.Payload.Data[0] = 0;
                }
            }
        }

        /// <summary>
        /// Property if play mode is set
        /// </summary>
        public bool Play
        {
            get
            {
                if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
                {
                    return false;
                }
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
                if (RequestPacket.Payload.Data == null)
                {
                    RequestPacket.Payload.Data = new byte[1];
                }
                // Set to pause
                RequestPacket.Payload.Data[0] = 0;
                if (value == true)
                {
                    // Play all the time
                    RequestPacket.Payload.Data[0] = 1;
                }
            }
        }
        #endregion
    }
}
