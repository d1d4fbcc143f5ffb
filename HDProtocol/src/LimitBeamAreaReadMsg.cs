using System;

namespace HDProtocol
{
    /// <summary>
    /// Class to read the beam width and beam offset of the sensor
    /// </summary>
    public class LimitBeamAreaReadMsg : HDMsg
    {
        /// <summary>
        /// Constructor to create a message to request 
        /// the beam width and beam offset of the sensor
        /// </summary>
        public LimitBeamAreaReadMsg()
        {
            // This shares message ID 37 with LimitBeamAreaWriteMsg; only the access type differs.
            RequestPacket.Payload.MsgID = 37;
            RequestPacket.Payload.MsgSubID = 255;
            RequestPacket.Payload.Access = AccessType.read;
        }
        /// <summary>
        /// Getter for a Beam Offset with two byte floating point value
        /// Offset byte 1
        /// Offset byte 2
        /// </summary>
        public Double BeamOffset
        {
            get
            {

                if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
                {
                    return 0.00;
                }
                // Both values need all four bytes, so a response of 2 or 3 bytes gives 0 even for
                // the offset.
                if (ResponsePacket.Payload.Data.Length >= 4)
                {
                    // This is an 8.8 fixed-point value: the whole part is in byte 0 and the
                    // fraction in 256ths is in byte 1. For example, bytes 3 and 128 give 3.5.
                    return ResponsePacket.Payload.Data[0] + (ResponsePacket.Payload.Data[1] / 256.0);
                }
                return 0.00;
            }
        }

        /// <summary>
        /// Getter for a Beam width with two byte floating point value
        /// Beam width byte 1
        /// Beam width byte 2
        /// </summary>
        public Double BeamWidth
        {
            get
            {
                if (ResponsePacket.Payload == null
                    || ResponsePacket.Payload.Data == null)
                {
                    return 0.00;
                }
                if (ResponsePacket.Payload.Data.Length >= 4)
                {
                    // The width uses the same 8.8 layout in bytes 2 and 3. For example, bytes 10
                    // and 64 give 10.25.
                    return ResponsePacket.Payload.Data[2] + (ResponsePacket.Payload.Data[3] / 256.0);
                }
                return 0.00;
            }
        }
    }
}
