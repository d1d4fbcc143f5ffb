/*
 * Reads active events with message ID 0x67, sub ID 2, and decodes the event record from the
 * response payload. For sub ID 2, Communicate first undoes the byte scrambling in place. The
 * getters then see plain bytes: timestamp at 0–7, lane at 8, range at 9–10, duration at 11–13,
 * velocity at 14–16, class at 17 and, when at least 20 bytes arrived, length at 18–19. Velocity is
 * returned unsigned; its sign and validity are kept in two flags that each velocity read updates.
 */
using System;
using SSMHDLanguage;
namespace HDProtocol
{
    /// <summary>
    /// Summary description for GetActiveEventsMsg.
    /// </summary>
    public class GetActiveEventsMsg : HDMsg
    {
        #region Private Members
            /// <summary>
            /// Both flags start true and are passed by ref to CreateFloat in Velocity_F. They keep
            /// their last value whenever Velocity_F returns early because no data arrived.
            /// </summary>
            bool _validSpeed;
            bool _negDirection;
        #endregion
        #region Constructors
        public GetActiveEventsMsg()
        {
            this.RequestPacket.Payload.MsgID = 0x67;
            this.RequestPacket.Payload.MsgSubID = 0x02;
            this.RequestPacket.Payload.Access = AccessType.read;
            this._validSpeed = true;
            this._negDirection = true;
        }
        #endregion
        #region Public Properties
        public bool ValidEvent
        {
            get
            {
                if (ResponsePacket.Payload != null)
                {
                    //if we have retrieved a MsgSubID equal to 1 or 2 then we have some context to take a closer look at.
                    if (ResponsePacket.Payload.MsgSubID == 0x01 || ResponsePacket.Payload.MsgSubID == 0x02)
                        return true;
                }
                return false;
            }
        }
        public LorvoRa.Time.Timestamp Timestamp
        {
            get
            {
                if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
                    return null;
                byte[] tempBuff = new byte[8];
                for (int i = 0; i < tempBuff.Length; i++)
                {
                    tempBuff[i] = ResponsePacket.Payload.Data[i];
                }
                return new LorvoRa.Time.Timestamp(tempBuff, true);
            }
        }
        public byte Lane
        {
            get
            {
                if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
                    return 0;
                return ResponsePacket.Payload.Data[8];
            }
        }
        public float Range_F
        {
            get
            {
                if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
                    return 0;
                float range = HDMsg.CreateFloat(ResponsePacket.Payload.Data, 9, 2);
                // With either unit setting the 2-byte value is multiplied by 3.28084; otherwise it
                // is returned as read.
                if (HDDriver.IsMetric || HDDriver.UseUKMeasurement)
                {
                    range *= 3.28084f;
                }
                return range;
                
            }
        }
        public int Range
        {
            get
            {//0.5 is for rounding off
                // Adds 0.5 before truncating, which rounds a non-negative range to the nearest
                // whole number, e.g. 12.5 gives 13.
                return (int)(Range_F + 0.5f);
            }
        }
        public float AveSpeed_d
        {
            get
            {//0.5 is for rounding off
                return (int)(Range + 0.5f);
            }
        }
        public int Duration
        {
            get
            {
                if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
                    return 0;
                return HDMsg.CreateInt(ResponsePacket.Payload.Data, 11, 3);
            }
        }
        public float Velocity_F
        {
            get
            {
                if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
                    return 0;
                // Unlike the lane data messages, no sign is applied here; callers read
                // IsDirectionNegative for it.
                return HDMsg.CreateFloat(ResponsePacket.Payload.Data, 14, 3, ref this._validSpeed, ref this._negDirection);
            }
        }
        public int Velocity
        {
            get
            {//0.5 is for rounding off
                return (int)(Velocity_F + 0.5f);
            }
        }
        public bool ValidSpeed
        {
            get
            {
                //reading the velocity refreshes the validity flag
                float velocity = Velocity_F;
                // Before any data, or when Velocity_F returns early, this is still the
                // constructor's true or the value from the last read.
                return _validSpeed;
            }
        }
        public bool IsDirectionNegative
        {
            get
            {
                //reading the velocity refreshes the direction flag
                float velocity = Velocity_F;
                return _negDirection;
            }
        }
        public int Classification
        {
            get
            {
                if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
                    return 0;
                return HDMsg.CreateInt(ResponsePacket.Payload.Data, 17, 1);
            }
        }
        /// <summary>
        /// Length supported in IDRA version 1.4 and higher. 
        /// iDRA protocol >= 1.4
        /// </summary>
        public int Length
        {
            get
            {
                // Without bytes 18–19 there is no length field, so 0 is returned instead of
                // reading past the end.
                if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null || ResponsePacket.Payload.Data.Length < 20)
                    return 0;
                float length = HDMsg.CreateFloat(ResponsePacket.Payload.Data, 18, 2);
                if (HDDriver.IsMetric || HDDriver.UseUKMeasurement)
                {
                    length *= 3.28084f;
                }
                // Truncates rather than rounds, e.g. a scaled length of 15.9 gives 15.
                return (int)length;
            }
        }
        public float Length_F
        {
            get
            {
                if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null || ResponsePacket.Payload.Data.Length < 20)
                    return 0;
                return HDMsg.CreateFloat(ResponsePacket.Payload.Data, 18, 2);
            }
        }
        #endregion
        #region Public Methods
        public override bool Communicate()
        {
            bool retVal = base.Communicate();
            // Only sub ID 2 responses are decoded here; any other sub ID leaves the data as
            // received.
            if (retVal && ResponsePacket.Payload.MsgSubID == 2)
            {
                //special handling is required for MsgSubID = 2
                //each byte from the 8th on has been rotated by a bit count taken from the previous byte
                //plus has been XORd with the (N-2)nd byte
                //convert the data back in the forloop
                for (int i = 8; i < ResponsePacket.Payload.Data.Length; i++)
                {
                    // Bytes are decoded in ascending order, so Data[i-1] and Data[i-2] already
                    // hold decoded values; bytes 6 and 7 are never changed. Reversing the loop
                    // would feed scrambled bytes into the key. Example: with a low-bit count of 3
                    // and the byte 0xB1, mask1 is 0x07, shiftLeft is 0x20 and shiftRight is 0x16,
                    // giving 0x36 (a right rotation by 3) before the XOR. A count of 0 gives mask1
                    // = 0 and leaves the byte unrotated.
                    int nbits = ResponsePacket.Payload.Data[i - 1] & 0x07; //mask to get lower 3 bits
                    int mask1 = 0xff >> (8 - nbits);
                    int shiftLeft = (ResponsePacket.Payload.Data[i] & mask1) << (8 - nbits);
                    int shiftRight = ResponsePacket.Payload.Data[i] >> nbits;
                    ResponsePacket.Payload.Data[i] = (byte)((shiftLeft | shiftRight) ^ ResponsePacket.Payload.Data[i - 2]);
                }
            }
            return retVal;
        }
        #endregion
    }
}
