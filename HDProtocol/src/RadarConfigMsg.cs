namespace HDProtocol
{
    /// <summary>
    /// Class to read and set the radar configuration information 
    /// </summary>
    public class RadarConfigMsg : HDMsg
    {
        /// <summary>
        ///  Constructor to create a message to get the radar lane configuration information
        /// </summary>
        /// <param name="access">This paramater determines 
        /// whether the each property is getting or setting the 
        /// information to the connected sensor. It will set the 
        /// access type of the HDMsg.RequestPacket.Payload.Access</param>
        public RadarConfigMsg(AccessType access)
        {
            RequestPacket.Payload.MsgID = 6;
            RequestPacket.Payload.MsgSubID = 255;
            RequestPacket.Payload.Access = AccessType.read;

            if (access == AccessType.write)
            {
                RequestPacket.Payload.Access = AccessType.write;
            }
        }

        #region Properties

        /// <summary>
        /// Property to get and or set the configured lanes
        /// </summary>
        public int ConfiguredLanes
        {
            get
            {
                if (ResponsePacket.Payload == null
                    || ResponsePacket.Payload.Data == null)
                {
                    return 0;
                }
                // The lane count is the first response byte.
                return ResponsePacket.Payload.Data[0];
                
            }
            set
            {
                if (RequestPacket.Payload.Data == null)
                {
                    RequestPacket.Payload.Data = new byte[1];
                }
                // The cast keeps only the low 8 bits. For example, 300 is sent as 44.
                RequestPacket.Payload.Data[0] = (byte)value;
            }
        }
        #endregion
    }
}
