using System;

namespace HDProtocol
{
    /// <summary>
    /// Class to set the time out for the password.
    /// </summary>
    public class PasswordInactivityTimeoutMsg : HDMsg
    {
        /// <summary>
        /// Constructor to create a message object to 
        /// set the time of inactivity after using a
        /// password to remotely access the sensor.
        /// </summary>
        /// <param name="access">This paramater determines 
        /// whether the each property is getting or setting the 
        /// information to the connected sensor. It will set the 
        /// access type of the HDMsg.RequestPacket.Payload.Access</param>
        public PasswordInactivityTimeoutMsg(AccessType access)
        {            
            // One message class serves both access types. Which packet InactivityTimeout reads
            // depends on the access passed in here.
            RequestPacket.Payload.MsgID = 34;
            RequestPacket.Payload.MsgSubID = 255;
            RequestPacket.Payload.Access = access;
        }

        #region Properties
        /// <summary>
        /// Property to get and or set the password inactivity
        /// timeout. This property will get the value from the 
        /// connected sensor and set the RequestPacket.Payload.Data
        /// to new changed value.
        /// </summary>
        public Int32 InactivityTimeout
        {
            get
            {
                // In read mode the value comes from the sensor's response; in write mode it is
                // what was last set on the request.
                if (RequestPacket.Payload.Access == AccessType.read)
                {
                    return CreateInt(ResponsePacket.Payload.Data, 0, 2);
                }
                else
                {
                    return CreateInt(RequestPacket.Payload.Data, 0, 2);
                }
            }
            set
            {
                // In read mode the setter does nothing.
                if (AccessType.write == RequestPacket.Payload.Access)
                {
                    // The setter replaces the data with a fresh 2-byte buffer, holding the timeout
                    // at offset 0.
                    RequestPacket.Payload.Data = new byte[2];
                    StoreBytesToBuffer(RequestPacket.Payload.Data, 0, 2, value);
                }
            }
        }
        #endregion
    }
}
