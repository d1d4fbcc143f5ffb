namespace HDProtocol
{
    /// <summary>
    /// Class to load the default settings on the sensor
    /// </summary>
    public class LoadDefaultConfigurationMsg : HDMsg
    {
        #region Constructor

        /// <summary>
        /// Constructor to create a message to load default settings on the sensor
        /// </summary>
        public LoadDefaultConfigurationMsg()
        {
            RequestPacket.Payload.MsgID = 9;
            RequestPacket.Payload.MsgSubID = 255;
            RequestPacket.Payload.Access = AccessType.write;
            // The += adds to the inherited timeout instead of replacing it, so this request waits
            // 4000 longer than the base timeout.
            AddedTimeout += 4000;
        }
        #endregion 
    }
}
