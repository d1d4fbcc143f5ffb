using System;
using LorvoRa;
using LorvoRa.Time;

namespace HDProtocol
{
    /// <summary>Starts the upload of events from the HD.</summary>
    public class GetEventsMsg : HDMsg
    {
        /// <summary>
        /// These two flags are set as a side effect of reading Velocity_F. They keep their last
        /// values, true at start, when the reply has no data.
        /// </summary>
        private bool _validSpeed;
        private bool _negDirection;

        /// <summary>Constructor for the GetEventsMsg Class.</summary>
        public GetEventsMsg()
        {
            RequestPacket.Payload.MsgID = (byte)MsgIDType.getDataRecords;
            RequestPacket.Payload.MsgSubID = (int)DataSetID.events_a;
            RequestPacket.Payload.Access = AccessType.read;

            this._validSpeed = true;
            this._negDirection = true;
        }

        /// <summary>Gets whether the reply carries event data.</summary>
        public bool ValidEvent
        {
            get
            {
                if (ResponsePacket.Payload != null && (ResponsePacket.Payload.MsgSubID == (int)DataSetID.events || ResponsePacket.Payload.MsgSubID == (int)DataSetID.events_a))
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>Gets the UTC timestamp from a valid reply.</summary>
        public Timestamp Timestamp
        {
            get
            {
                if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
                {
                    return null;
                }

                byte[] byteTimestamp = new byte[8];
                for (int i = 0; i < byteTimestamp.Length; ++i)
                {
                    byteTimestamp[i] = ResponsePacket.Payload.Data[i];
                }
                Timestamp ts = new Timestamp(byteTimestamp, true);
                return ts;
            }
        }

        /// <summary>Gets the lane number from the response packet.</summary>
        public byte Lane
        {
            get
            {
                if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
                {
                    return 0;
                }
                return ResponsePacket.Payload.Data[8];
            }
        }

        /// <summary>Gets the Range of a measured vehicle as a float.</summary>
        public float Range_F
        {
            get
            {
                if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
                {
                    return 0.0f;
                }
                float range = CreateFloat(ResponsePacket.Payload.Data, 9, 2);
                // Metric and UK modes both deliver metres, and the result is always reported in
                // feet, so 10 m reads as 32.8.
                if (HDDriver.IsMetric || HDDriver.UseUKMeasurement)
                {
                    range *= 3.28084f;   // convert m to ft
                }
                return range;
            }
        }

        /// <summary>Gets the Range of a measured vehicle.</summary>
        public int Range
        {
            get
            {
                // Adding 0.5 and truncating rounds non-negative values, so 12.5 becomes 13.
                return (int)(Range_F + 0.5f);
            }
        }

        /// <summary>Gets the Duration of the measured event.</summary>
        public int Duration
        {
            get
            {
                if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
                {
                    return 0;
                }
                return CreateInt(ResponsePacket.Payload.Data, 11, 3);
            }
        }

        /// <summary>Gets the measured length of the vehicle as an int.</summary>
        public int Length
        {
            get
            {
                if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
                {
                    return 0;
                }
                // The length occupies bytes 18 and 19. Shorter replies report 0 instead of reading
                // past the end.
                if (ResponsePacket.Payload.Data.Length < 20)
                {
                    return 0;
                }
                float len = CreateFloat(ResponsePacket.Payload.Data, 18, 2);
                if (HDDriver.IsMetric || HDDriver.UseUKMeasurement)
                {
                    len *= 3.28084f;   // convert m to ft
                }
                return (int)len;
            }
        }

        /// <summary>Gets the measured length of the vehicle as a float.</summary>
        public float Length_F
        {
            get
            {
                if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
                {
                    return 0.0f;
                }
                if (ResponsePacket.Payload.Data.Length < 20)
                {
                    return 0.0f;
                }
                return CreateFloat(ResponsePacket.Payload.Data, 18, 2);
            }
        }

        /// <summary>Gets the Velocity of the measured vehicle as a float.</summary>
        public float Velocity_F
        {
            get
            {
                if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
                {
                    return 0.0f;
                }
                return CreateFloat(ResponsePacket.Payload.Data, 14, 3, ref this._validSpeed, ref this._negDirection);
            }
        }

        /// <summary>Gets the validity of the Velocity value.</summary>
        public bool ValidSpeed
        {
            get
            {
                // This read is done only to refresh _validSpeed. The value itself is discarded.
                float speed = this.Velocity_F;  // fill _validSpeed for us and set validity of Velocity value
                return this._validSpeed;
            }
        }

        /// <summary>Gets the direction orientation of the Velocity property.</summary>
        public bool IsDirectionNegative
        {
            get
            {
                // This read is done only to refresh _negDirection. The value itself is discarded.
                float speed = this.Velocity_F;  // fill _negDirection for us and set validity of Velocity value
                return this._negDirection;
            }
        }

        /// <summary>Gets the Velocity of the measured vehicle.</summary>
        public int Velocity
        {
            get
            {
                return (int)(Velocity_F + 0.5f);
            }
        }

        /// <summary>Gets the FHWA Classification of the measured vehicle.</summary>
        public int Classification
        {
            get
            {
                if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
                {
                    return 0;
                }
                // The class is a single byte at offset 17, between velocity (14 to 16) and length
                // (18 to 19).
                return CreateInt(ResponsePacket.Payload.Data, 17, 1);
            }
        }

        /// <summary>Gets the Centroid of the measured vehicle.</summary>
        public float Centroid
        {
            get
            {
                // The centroid needs bytes 20 to 22, so replies shorter than 23 bytes report 0.
                if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null || ResponsePacket.Payload.Data.Length < 23)
                {
                    return 0.0f;
                }
                return CreateFloat(ResponsePacket.Payload.Data, 20, 3);
            }
        }
        /// <summary>Decompress the response from an event-compressed download</summary>
        /// <returns>True when the communication succeeded.</returns>
        public override bool Communicate()
        {
            bool comOK = base.Communicate();

            // Only the events_a sub-ID is compressed. Replies tagged with plain events are left as
            // received.
            if (comOK && ResponsePacket.Payload.MsgSubID == (int)DataSetID.events_a)
            {
                //Description: decompress the data. Data is stored in 3 bytes. The first 3 bits of byte 1 are the number of bits the stored data was shifted to the right.
                // The next 5 bits of byte[1], and all other bits are part of the original data. The bit shift may cause a discontinuity between bytes (filled with bits of byte[i-2]).
                for (int i = 8; i < ResponsePacket.Payload.Data.Length; ++i)
                {
                    // Each byte is restored in place from the two bytes before it, which this loop
                    // has already restored, so the pass must run forward from index 8. The low 3
                    // bits of the previous byte give the shift count, 0 to 7.
                    int bits = ResponsePacket.Payload.Data[i - 1] & 7;
                    // When bits is 0 the mask is 0 and mask2 is 0, so the byte passes through
                    // unrotated and only the XOR applies.
                    int mask = 0xFF >> (8 - bits);

                    // The shift count gives the number of low bits that wrap to the top. With bits
                    // = 3, mask is 0x07 and byte 0xB5 (1011 0101) becomes 1010 0000 | 0001 0110 =
                    // 0xB6 before the XOR.
                    int mask2 = (ResponsePacket.Payload.Data[i] & mask) << (8 - bits);
                    int restoreByte = (ResponsePacket.Payload.Data[i] >> bits);
                    // The XOR uses Data[i-2] after it has been restored. Bytes 0 to 7 (the
                    // timestamp) are never altered and seed the chain.
                    ResponsePacket.Payload.Data[i] = (byte)((mask2 | restoreByte) ^ ResponsePacket.Payload.Data[i - 2]);

                }
            }

            return comOK;
        }
    }
}
