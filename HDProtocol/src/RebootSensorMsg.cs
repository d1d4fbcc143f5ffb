namespace HDProtocol
{
    /// <summary>
    /// Class to reboot the connected sensor
    /// </summary>
    public class RebootSensorMsg : HDMsg
    {
        #region Constructor

        /// <summary>
        /// Constructor to create a message to reboot the sensor
        /// </summary>
        public RebootSensorMsg()
        {
            RequestPacket.Payload.MsgID = 20;
            RequestPacket.Payload.MsgSubID = 255;
            RequestPacket.Payload.Access = AccessType.write;

            // Extra time is required to send this message
            // It takes longer to respond.
            AddedTimeout = 5000;
        }
        #endregion
    }
}
