namespace HDProtocol
{
    /**
     *  This class is a read only message that returns the UART that the processor is currently
     *  communicating with.  RS485 only works in RStream while RS232 only in HDStream.  For all other options you
     *  must read this msg to determine what the correct mode is.  If either RS485 or RS232 has had an I/O response
     *  then you will get that response.  Otherwise, the highest priority UART that communication is enabled on
     *  will be returned.  
     *  
     *  Typically you will know your current connection and this msg will not be required but it is provided
     *  if a call center is experiencing confusion as to what the current connection is.
     */
    public class UARTIDMsg : HDMsg
    {

        public UARTIDMsg()
        {
            RequestPacket.Payload.MsgID = 21;
            RequestPacket.Payload.MsgSubID = 0xFF;

            RequestPacket.Payload.Access = AccessType.read;
        }

        /// <summary>
        /// Returns a string naming the UART the processor is currently communicating with.
        /// </summary>
        public string CurrentID
        {
            get
            {
                if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null) return "Unknown";

                // Only the first data byte is read. A value of 2, or any value not listed, reads
                // as "Unknown", the same text as when no response arrived.
                switch (ResponsePacket.Payload.Data[0])
                {
                    case 0:
                        return "RS485";
                    case 1:
                        return "RS232";
                    case 3:
                        return "Exp1";
                    case 4:
                        return "Exp2";
                    default:
                        return "Unknown";
                }
            }
        }
    }
}
