namespace HDProtocol
{
    /// <summary>
    /// Class to retrieving temp password
    /// </summary>
    public class RetrieveTempPasswordMsg : HDMsg
    {
        /// <summary>
        /// Constructor to create a message object to 
        /// retrieving the temporary password from the sensor
        /// </summary>
        public RetrieveTempPasswordMsg()
        {
            RequestPacket.Payload.MsgID = 35;
            RequestPacket.Payload.MsgSubID = 255;
            RequestPacket.Payload.Access = AccessType.read;
        }       

        #region Properties
        /// <summary>
        /// Gets the temporary password from the connected sensor
        /// </summary>
        public string TempPassword
        {
            get
            {
                if (ResponsePacket.Payload.Data.Length >= 1)
                {
                    // The first byte holds the password length, and the text starts at offset 1.
                    int len = (int)ResponsePacket.Payload.Data[0];
                    if (ResponsePacket.Payload.Data.Length >= len)
                    {
                        return CreateString(ResponsePacket.Payload.Data, 1, len);
                    }
                }
                return "";

            }
        }
        #endregion
    }
}
