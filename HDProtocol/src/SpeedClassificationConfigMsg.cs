namespace HDProtocol
{
    using System;
    using System.Collections;
    
    /**
     * This class is to configure custom speed classification zone boundaries.<br>
     * <br> 
     * Version 1.5.10. Inital version.<br>
     * <br> 
     */
    public class SpeedClassificationConfigMsg : HDMsg
    {
        /// <summary>
        /// Any access other than write falls back to read. The sub-ID is set later through
        /// BoundaryCount.
        /// </summary>
        public SpeedClassificationConfigMsg(AccessType access)
            : base()
        {
            RequestPacket.Payload.MsgID = 29;
            RequestPacket.Payload.Access = AccessType.read;

            if (access == AccessType.write)
            {
                RequestPacket.Payload.Access = AccessType.write;
            }
        }

        public int BoundaryCount
        {
            get
            {
                //The number of zones defined equals the number of zone boundaries entered. 
                return ResponsePacket.Payload.MsgSubID;
            }

            set
            {
                // The count must fit one byte, so values above 255 are truncated.
                RequestPacket.Payload.MsgSubID = (byte)value;
                // This replaces any earlier data with 2 bytes per boundary; for example, 3
                // boundaries give 6 bytes. Set this before SpeedBoundaries, whose setter only
                // writes into this buffer.
                RequestPacket.Payload.Data = new byte[value * 2];
            }
        }

        /// <summary>
        /// Read and return zone speed boundaries as an array skipping zero zone speed boundaries.
        /// </summary>
        public float[] SpeedBoundaries
        {
            get
            {
                if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
                    return new float[0];
                ArrayList sbs = new ArrayList();
                int step = 2;
                for (int i = 0; i < BoundaryCount; i++)
                {
                    // Boundaries whose two bytes lie past the received data are skipped rather
                    // than read.
                    if (((i * step) + 1) < ResponsePacket.Payload.Data.Length)
                    {
                        float sb = CreateFloat(ResponsePacket.Payload.Data, i * step, step);
                        // Dropping zero and negative entries means the result can be shorter than
                        // BoundaryCount, and its positions may not match the device slots.
                        if(sb > 0) //Eliminate any zero zone boundaries
                        {
                            sbs.Add(sb);
                        }
                    }
                }

                float[] zones = new float[sbs.Count];
                for(int c = 0; c < sbs.Count; c++)
                {
                    zones[c] = (float)sbs[c];
                }

                return zones;
            }

            set
            {
                int step = 2;
                for (int i = 0; i < value.Length; i++)
                {
                    // Values beyond the buffer allocated by BoundaryCount are ignored without
                    // error.
                    if (RequestPacket.Payload.Data != null && (i * step) + step <= RequestPacket.Payload.Data.Length)
                    {
                        StoreBytesToBuffer(RequestPacket.Payload.Data, i * step, step, value[i], false);
                    }
                }
            }
        }
    }
}
