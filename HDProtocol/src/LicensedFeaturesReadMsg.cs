/*
 * Builds a read request for message 36 and, once a response payload is present, decodes a fixed
 * byte layout from it: a 16-byte serial string at offset 0, four time bytes at offset 16, then one
 * byte per license field from offset 20 through 32. Every property reads ResponsePacket on its
 * own, so no getter depends on another or on call order. All of them return empty values until a
 * response exists. Each getter checks that the payload reaches its own byte before indexing, so a
 * short response gives empty values field by field instead of throwing.
 */
using LorvoRa.Time;

namespace HDProtocol
{
    /// <summary>
    /// Class to get the list of licensed features
    /// </summary>
    public class LicensedFeaturesReadMsg : HDMsg
    {
        /// <summary>
        /// Constructor to create a message to request 
        /// the reading of licensed features available 
        /// with the current firmware
        /// </summary>
        public LicensedFeaturesReadMsg()
        {
            // Message 36 with sub-ID 255 and read access; the constructor sets no request data, so
            // only these header fields are set here.
            RequestPacket.Payload.MsgID = 36;
            RequestPacket.Payload.MsgSubID = 255;
            RequestPacket.Payload.Access = AccessType.read;
        }

        /// <summary>
        /// Bytes 0 to 15 of the response, passed to CreateString with length 16. Returns null when
        /// there is no payload or data at all, but an empty string when data exists and is shorter
        /// than 16 bytes, so callers can tell a missing response from a truncated one.
        /// </summary>
        public string SerialNumber
        {
            get
            {
                if (ResponsePacket.Payload == null
                    || ResponsePacket.Payload.Data == null)
                {
                    return null;
                }
                if (ResponsePacket.Payload.Data.Length >= 16)
                {
                    return CreateString(
                        ResponsePacket.Payload.Data, 0, 16);
                }
                return "";
            }
        }
        /// <summary>
        /// Built from response bytes 16 to 19, which go into the first four positions of an
        /// eight-byte buffer whose last four stay zero; that buffer is handed to the Timestamp
        /// constructor with false as its second argument. No payload gives null, while a payload
        /// shorter than 20 bytes gives a default-constructed Timestamp instead.
        /// </summary>
        public Timestamp LicenseDate
        {
            get
            {
                if (ResponsePacket.Payload == null
                    || ResponsePacket.Payload.Data == null)
                {
                    return null;
                }
                if (ResponsePacket.Payload.Data.Length >= 20)
                {
                    int index = 16;

                    // Create a byte array to construct the Timestamp obj.
                    byte[] bTime = new byte[8];
                    // Copies Data[16] through Data[19] into bTime[0] through bTime[3]; the length
                    // check above guarantees index 19 exists.
                    for (int i = 0; i < 4; i++)
                    {
                        bTime[i] = ResponsePacket.Payload.Data[index + i];
                    }

                    return new Timestamp(bTime, false);
                }
                return new Timestamp();
            }
        }
        /// <summary>
        /// Response byte 20 returned as a count from 0 to 255; zero is also what a missing or short
        /// payload yields, so a zero here does not tell "none licensed" apart from "no data".
        /// </summary>
        public int LicensedLanes
        {
            get
            {
                if (ResponsePacket.Payload == null
                    || ResponsePacket.Payload.Data == null)
                {
                    return 0;
                }
                if (ResponsePacket.Payload.Data.Length >= 21)
                {
                    return ResponsePacket.Payload.Data[20];
                }
                return 0;
            }
        }
        /// <summary>
        /// Flag in response byte 21, needing at least 22 bytes. The byte must be exactly 1 to read
        /// as true; 0, any other value such as 2, a short payload and a missing payload all give
        /// false. The same rule holds for each flag below, with the byte index and the required
        /// length moving up by one per property.
        /// </summary>
        public bool DualBeamSpeed
        {
            get
            {
                if (ResponsePacket.Payload == null
                    || ResponsePacket.Payload.Data == null)
                {
                    return false;
                }
                if (ResponsePacket.Payload.Data.Length >= 22)
                {
                    // The else-if on 0 returns the same value as the fall-through below, so only
                    // the test for 1 decides the result.
                    if (ResponsePacket.Payload.Data[21] == 1)
                    {
                        return true;
                    }
                    else if (ResponsePacket.Payload.Data[21] == 0)
                    {
                        return false;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Flag in byte 22, needing a payload of at least 23 bytes.
        /// </summary>
        public bool FullBeamWidth
        {
            get
            {
                if (ResponsePacket.Payload == null
                    || ResponsePacket.Payload.Data == null)
                {
                    return false;
                }
                if (ResponsePacket.Payload.Data.Length >= 23)
                {
                    if (ResponsePacket.Payload.Data[22] == 1)
                    {
                        return true;
                    }
                    else if (ResponsePacket.Payload.Data[22] == 0)
                    {
                        return false;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Flag in byte 23, needing at least 24 bytes.
        /// </summary>
        public bool EventData
        {
            get
            {
                if (ResponsePacket.Payload == null
                    || ResponsePacket.Payload.Data == null)
                {
                    return false;
                }
                if (ResponsePacket.Payload.Data.Length >= 24)
                {
                    if (ResponsePacket.Payload.Data[23] == 1)
                    {
                        return true;
                    }
                    else if (ResponsePacket.Payload.Data[23] == 0)
                    {
                        return false;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Flag in byte 24, needing at least 25 bytes.
        /// </summary>
        public bool Approaches
        {
            get
            {
                if (ResponsePacket.Payload == null
                    || ResponsePacket.Payload.Data == null)
                {
                    return false;
                }
                if (ResponsePacket.Payload.Data.Length >= 25)
                {
                    if (ResponsePacket.Payload.Data[24] == 1)
                    {
                        return true;
                    }
                    else if (ResponsePacket.Payload.Data[24] == 0)
                    {
                        return false;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Count in byte 25, read the same way as LicensedLanes: 0 to 255, with 0 also for missing
        /// or short data.
        /// </summary>
        public int LicensedClasses
        {
            get
            {
                if (ResponsePacket.Payload == null
                    || ResponsePacket.Payload.Data == null)
                {
                    return 0;
                }
                if (ResponsePacket.Payload.Data.Length >= 26)
                {
                    return ResponsePacket.Payload.Data[25];
                }
                return 0;
            }
        }
        /// <summary>
        /// Count in byte 26, needing a payload of at least 27 bytes.
        /// </summary>
        public int LicensedSpeedBins
        {
            get
            {
                if (ResponsePacket.Payload == null
                    || ResponsePacket.Payload.Data == null)
                {
                    return 0;
                }
                if (ResponsePacket.Payload.Data.Length >= 27)
                {
                    return ResponsePacket.Payload.Data[26];
                }
                return 0;
            }
        }
        /// <summary>
        /// Flag in byte 27, needing at least 28 bytes.
        /// </summary>
        public bool DirectionBins
        {
            get
            {
                if (ResponsePacket.Payload == null
                    || ResponsePacket.Payload.Data == null)
                {
                    return false;
                }
                if (ResponsePacket.Payload.Data.Length >= 28)
                {
                    if (ResponsePacket.Payload.Data[27] == 1)
                    {
                        return true;
                    }
                    else if (ResponsePacket.Payload.Data[27] == 0)
                    {
                        return false;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Flag in byte 28, needing at least 29 bytes.
        /// </summary>
        public bool Headway
        {
            get
            {
                if (ResponsePacket.Payload == null
                    || ResponsePacket.Payload.Data == null)
                {
                    return false;
                }
                if (ResponsePacket.Payload.Data.Length >= 29)
                {
                    if (ResponsePacket.Payload.Data[28] == 1)
                    {
                        return true;
                    }
                    else if (ResponsePacket.Payload.Data[28] == 0)
                    {
                        return false;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Flag in byte 29, needing at least 30 bytes.
        /// </summary>
        public bool Gap
        {
            get
            {
                if (ResponsePacket.Payload == null
                    || ResponsePacket.Payload.Data == null)
                {
                    return false;
                }
                if (ResponsePacket.Payload.Data.Length >= 30)
                {
                    if (ResponsePacket.Payload.Data[29] == 1)
                    {
                        return true;
                    }
                    else if (ResponsePacket.Payload.Data[29] == 0)
                    {
                        return false;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Flag in byte 30, needing at least 31 bytes.
        /// </summary>
        public bool Speed85
        {
            get
            {
                if (ResponsePacket.Payload == null
                    || ResponsePacket.Payload.Data == null)
                {
                    return false;
                }
                if (ResponsePacket.Payload.Data.Length >= 31)
                {
                    if (ResponsePacket.Payload.Data[30] == 1)
                    {
                        return true;
                    }
                    else if (ResponsePacket.Payload.Data[30] == 0)
                    {
                        return false;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Flag in byte 31, needing at least 32 bytes.
        /// </summary>
        public bool DataStorage
        {
            get
            {
                if (ResponsePacket.Payload == null
                    || ResponsePacket.Payload.Data == null)
                {
                    return false;
                }
                if (ResponsePacket.Payload.Data.Length >= 32)
                {
                    if (ResponsePacket.Payload.Data[31] == 1)
                    {
                        return true;
                    }
                    else if (ResponsePacket.Payload.Data[31] == 0)
                    {
                        return false;
                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Last field of the layout: byte 32, so a complete response is at least 33 bytes long;
        /// this class reads nothing past index 32.
        /// </summary>
        public bool DisplayLicense
        {
            get
            {
                if (ResponsePacket.Payload == null
                    || ResponsePacket.Payload.Data == null)
                {
                    return false;
                }
                if (ResponsePacket.Payload.Data.Length >= 33)
                {
                    if (ResponsePacket.Payload.Data[32] == 1)
                    {
                        return true;
                    }
                    else if (ResponsePacket.Payload.Data[32] == 0)
                    {
                        return false;
                    }
                }
                return false;
            }
        }
    }
}
