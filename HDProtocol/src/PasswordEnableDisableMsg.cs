namespace HDProtocol
{
    /// <summary>
    /// Class to enable or disable the password required
    /// to access the sensor remotely
    /// </summary>
    public class PasswordEnableDisableMsg : HDMsg
    {
        /// <summary>
        /// Constructor to create a message object
        /// </summary>
        /// <param name="access">access write or read</param>
        /// <param name="enabled">bool - weather the password is enabled or not</param>
        public PasswordEnableDisableMsg(AccessType access, bool enabled)
        {
            RequestPacket.Payload.MsgID = 31;
            RequestPacket.Payload.Access = access;

            // On write, the enabled state goes in the sub ID (1 or 0) and no data bytes are sent.
            // On read, the sub ID is left as the base class set it.
            if (access == AccessType.write)
            {
                if (enabled)
                {
                    RequestPacket.Payload.MsgSubID = 1;
                }
                else
                {
                    RequestPacket.Payload.MsgSubID = 0;
                }

                // On write, this assignment replaces the inherited added timeout rather than
                // adding to it.
                AddedTimeout = 2000;
            }
        }

        #region Properties
        /// <summary>
        /// Property to get or set the password enabled 
        /// status when getting information from the
        /// connected sensor and sending information
        /// to the sensor.
        /// </summary>
        public bool PasswordEnabled
        {
            get
            {
                // In read mode the state comes from the first response byte, where any nonzero
                // value counts as enabled. In write mode it is taken from the sub ID instead.
                if (RequestPacket.Payload.Access == AccessType.read)
                {
                    if (ResponsePacket.Payload.Data[0] == 0)
                    {
                        return false;
                    }
                    return true;
                }
                else
                {
                    if (RequestPacket.Payload.MsgSubID == 0)
                    {
                        return false;
                    }
                    return true;
                }
            }
            set
            {
                // In read mode the setter does nothing, because there the state lives in the
                // response.
                if (AccessType.write == RequestPacket.Payload.Access)
                {
                    if (value == false)
                    {
                        RequestPacket.Payload.MsgSubID = 0;
                    }
                    else
                    {
                        RequestPacket.Payload.MsgSubID = 1;
                    }
                }
            }
        }

        /// <summary>
        /// Property to return the password currently 
        /// programmed in the sensor
        /// </summary>
        public string Password
        {
            get
            {
                if (RequestPacket.Payload == null || RequestPacket.Payload.Data == null)
                {
                    return null;
                }
                string strPassword = "";

                // Loop through the bytes and append each
                // value to the string.
                for (int i = 0; i < RequestPacket.Payload.Data.Length; i++)
                {
                    // Each byte is cast to a char so the character is appended, not its decimal digits.
                    strPassword += (char)RequestPacket.Payload.Data[i];
                }
                SensorLoginMsg loginMsg = new SensorLoginMsg(AccessType.read);
                loginMsg.DecodePassword(strPassword);
                return strPassword;
            }
            set
            {
                // Encode the new program password. If it is the default
                // program password, then return the same string
                SensorLoginMsg loginMsg = new SensorLoginMsg(AccessType.read);
                // EncodePassword does the encoding; this setter only copies its result into the
                // payload.
                string newPasswordEncode = loginMsg.EncodePassword(value);

                // Create the instance variable that will hold the 
                // connected sensor password. If it is the default 
                // password, this string will be returned in its unencode form
                RequestPacket.Payload.Data = new byte[newPasswordEncode.Length];

                // Loop through and create the bytes from the passed string
                for (int i = 0; i < newPasswordEncode.Length; i++)
                {
                    // Each char is cast to a byte, so only its low 8 bits reach the sensor.
                    RequestPacket.Payload.Data[i] = (byte)newPasswordEncode[i];
                }
            }
        }
        #endregion
    }
}
