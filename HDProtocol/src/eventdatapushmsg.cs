/*
 * Decodes an event record from the response to message ID 0x65, with the same byte offsets as
 * GetActiveEventsMsg: timestamp at 0–7, lane at 8, range at 9–10, duration at 11–13, velocity at
 * 14–16 and class at 17. Unlike that message, only sub ID 1 counts as a valid event, no unit
 * scaling is applied, and velocity is read without sign or validity flags.
 */
using System;
using SSMHDLanguage;
namespace HDProtocol
{
    /// <summary>
    /// Summary description for EventDataPushMsg.
    /// </summary>
    public class EventDataPushMsg : HDMsg
    {
        #region Constructors
        public EventDataPushMsg()
        {
            this.RequestPacket.Payload.MsgID = 0x65;
            this.RequestPacket.Payload.MsgSubID = 0x00;
            this.RequestPacket.Payload.Access = AccessType.read;
        }
        #endregion
        #region Public Properties
        public bool ValidEvent
        {
            get
            {
                // Any sub ID other than 1, or a missing payload, means no event.
                if (ResponsePacket.Payload != null && ResponsePacket.Payload.MsgSubID == 0x01)
                    return true;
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
                    // Copies the first eight data bytes for the Timestamp constructor.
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
                // A single raw byte, not passed through CreateInt.
                return ResponsePacket.Payload.Data[8];
            }
        }
        public float Range_F
        {
            get
            {
                if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
                    return 0;
                return HDMsg.CreateFloat(ResponsePacket.Payload.Data, 9, 2);
            }
        }
        public int Range
        {
            get
            {//0.5 is for rounding off
                // Adds 0.5 and then truncates, e.g. 9.5 gives 10 and 9.4 gives 9.
                return (int)(Range_F + 0.5f);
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
                // Uses the overload without flags, so no sign is applied to the velocity.
                return HDMsg.CreateFloat(ResponsePacket.Payload.Data, 14, 3);
            }
        }
        public int Velocity
        {
            get
            {//0.5 is for rounding off
                return (int)(Velocity_F + 0.5f);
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
        #endregion
    }
}
