using System;

namespace HDProtocol
{
    /// <summary>
    /// Class to write the beam width and beam offset of the sensor
    /// </summary>
    public class LimitBeamAreaWriteMsg : HDMsg
    {
        /// <summary>
        /// Constructor to create a message to request 
        /// write the beam width and beam offset of the sensor
        /// </summary>
        public LimitBeamAreaWriteMsg()
        {
            RequestPacket.Payload.MsgID = 37;
            RequestPacket.Payload.MsgSubID = 255;
            RequestPacket.Payload.Access = AccessType.write;
            // The buffer is allocated here so the setters can write bytes 0 to 3 directly.
            RequestPacket.Payload.Data = new byte[4];
        }
        /// <summary>
        /// Getter and setter for a Beam Offset with two byte floating point value
        /// Beam offset byte 1
        /// Beam offset byte 2
        /// </summary>
        public Double BeamOffset
        {
            get
            {
                if (RequestPacket.Payload == null || RequestPacket.Payload.Data == null)
                {
                    return 0.00;
                }
                if (RequestPacket.Payload.Data.Length >= 4)
                {
                    return RequestPacket.Payload.Data[0] + (RequestPacket.Payload.Data[1] / 256.0);
                }
                return 0.00;
            }
            set
            {
                if (RequestPacket.Payload == null || RequestPacket.Payload.Data == null)
                {
                    return;
                }
                // The cast truncates toward zero to give the whole part.
                RequestPacket.Payload.Data[0] = (byte)value;
                // The fraction is stored in 256ths and truncated. For example, 3.75 gives bytes 3
                // and 192, while 3.7 gives bytes 3 and 179, which reads back as about 3.699.
                RequestPacket.Payload.Data[1] = (byte)((value - (byte)value) * 256);
            }
        }

        /// <summary>
        /// Getter and setter for a Beam width with two byte floating point value
        /// Beam width byte 1
        /// Beam width byte 2
        /// </summary>
        public Double BeamWidth
        {
            get
            {
                if (RequestPacket.Payload == null
                    || RequestPacket.Payload.Data == null)
                {
                    return 0.00;
                }
                if (RequestPacket.Payload.Data.Length >= 4)
                {
                    return RequestPacket.Payload.Data[2] + (RequestPacket.Payload.Data[3] / 256.0);
                }
                return 0.00;
            }
            set
            {
                if (RequestPacket.Payload == null
                    || RequestPacket.Payload.Data == null)
                {
                    return;
                }
                // The width uses the same encoding as the offset, in bytes 2 and 3.
                RequestPacket.Payload.Data[2] = (byte)value;
                RequestPacket.Payload.Data[3] = (byte)((value - (byte)value) * 256);
            }
        }
    }
}
