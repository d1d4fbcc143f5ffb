using HDProtocol;

namespace HDProtocol
{
    /**
     * This class is a read-only message that represents the sensor alignment status and magnitude. <br>
     * <br> 
     *
     * Version 1.5.11. Initial version.<br> 
     * <br>
     */
    public class SensorAlignmentStatusMsg : HDMsg
    {
        public SensorAlignmentStatusMsg()
        {
            RequestPacket.Payload.MsgID = 6;
            RequestPacket.Payload.MsgSubID = 0xFF;

            RequestPacket.Payload.Access = AccessType.read;
        }

        /// <summary>
        /// This property returns the alignment direction. 0 is up or relax; 1 is down or tighten.
        /// </summary>
        public int Direction
        {
            get
            {
                // With no response payload this returns 0, which cannot be told apart from a real
                // "up or relax" reading.
                if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null) return 0;
                return ResponsePacket.Payload.Data[0];
            }
        }

        /// <summary>
        /// This property returns the alignment magnitude.
        /// </summary>
        public uint Magnitude
        {
            get
            {
                if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null) return 0;
                // The magnitude is the two bytes at offsets 1 and 2, after the direction byte at
                // offset 0.
                return (uint)CreateInt(ResponsePacket.Payload.Data, 1, 2);
            }
        }
    }
}
