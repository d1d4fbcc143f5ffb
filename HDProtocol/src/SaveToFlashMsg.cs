using System;

namespace HDProtocol
{
    /**
     * This class is represents a write message that can be used to save the current database to EEPROM. <br>
     * <br> 
     *
     * Version 1.0.461.1. Initial version.<br> 
     * <br>
     */
    public class SaveToFlashMsg : HDMsg
    {
        /// <summary>
        /// Write-only request with sub-ID 0xFF. AddedTimeout gives this save 5000 more than the
        /// base wait for a reply.
        /// </summary>
        public SaveToFlashMsg()
        {
            RequestPacket.Payload.MsgID = 8;
            RequestPacket.Payload.MsgSubID = 0xFF;
            RequestPacket.Payload.Access = AccessType.write;

            AddedTimeout = 5000;
        }
    }
}
