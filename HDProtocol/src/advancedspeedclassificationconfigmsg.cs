/*
 * Reads or writes speed-bin boundaries in one of two payload layouts, chosen each time
 * HDDriver.IsNegativeSpeedBinVersion() is asked. In the newer layout the request sub ID carries a
 * message type, data byte 0 holds the boundary count, and each boundary is a 3-byte field from
 * byte 1. In the older layout the sub ID itself is the count, and each boundary is a 2-byte field
 * from byte 0. When writing, BoundaryCount must be set before SpeedBoundaries, because it
 * allocates the request data that the boundaries are stored into.
 */
using System;
using System.Collections;
using SSMHDLanguage;
namespace HDProtocol
{
	/// <summary>
	/// Summary description for SpeedClassificationConfigMsg.
	/// </summary>
	[CLSCompliant(false)]
	public class AdvancedSpeedClassificationConfigMsg:HDMsg
    {
        /// <summary>
        /// Message type placed in the request sub ID when BoundaryCount is set in the newer layout.
        /// </summary>
        public static int SPEED_BIN_WITH_NEGATIVE = 1;
        /// <summary>
        /// Boundaries start after the count byte at offset 0.
        /// </summary>
        private static int BOUNDARY_OFFSET = 1;
        private static int FLOAT_LENGTH = 3;
        public AdvancedSpeedClassificationConfigMsg(HDMsg.AccessType access)
        {
            //messages for both front stop bar and traditional sensors
            this.RequestPacket.Payload.MsgID = 0x1d;

            if (!HDDriver.IsNegativeSpeedBinVersion())
            {
                 this.RequestPacket.Payload.MsgID = 29; 
            }

            this.RequestPacket.Payload.Access = AccessType.read;

            // Only write is carried through; any other access value leaves the request as a read.
            if (access == AccessType.write)
                this.RequestPacket.Payload.Access = AccessType.write;

        }

        public int MessageType
        {
            get
            {
                return this.ResponsePacket.Payload.MsgSubID;
            }
            set
            {
                // In the older layout the sub ID holds the count, so a message type set here is
                // ignored.
                if (HDDriver.IsNegativeSpeedBinVersion())
                {
                     this.RequestPacket.Payload.MsgSubID = (byte)value;
                }
            }
        }

        public int BoundaryCount
        {
            get
            {
                if (HDDriver.IsNegativeSpeedBinVersion())
                {
                    if (ResponsePacket.Payload.Data == null)
                        return 0;
                    return ResponsePacket.Payload.Data[0];
                }
                else
                {
                    return ResponsePacket.Payload.MsgSubID;
                }
            }
            set
            {
                if (HDDriver.IsNegativeSpeedBinVersion())
                {
                    // Data is only allocated when absent: a count of 4 gives 4 * 3 + 1 = 13 bytes.
                    // An existing buffer is kept at whatever size it already has.
                    if (RequestPacket.Payload.Data == null)
                        RequestPacket.Payload.Data = new byte[value * FLOAT_LENGTH + 1];
                    RequestPacket.Payload.Data[0] = (byte)value;
                    this.MessageType = SPEED_BIN_WITH_NEGATIVE;
                }
                else
                {
                    this.RequestPacket.Payload.MsgSubID = (byte)value;
                    // The older layout always reallocates, e.g. a count of 5 gives 10 zeroed
                    // bytes, dropping any boundaries stored earlier.
                    this.RequestPacket.Payload.Data = new byte[value * 2];
                }
            }
        }
		public float[] SpeedBoundaries
		{
			get
            {

               if (HDDriver.IsNegativeSpeedBinVersion())
                {
                    if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
                        return new float[0];

                    ArrayList boundaries = new ArrayList();
                    int fieldLength = FLOAT_LENGTH;
                    // Field i occupies bytes 3i+1 to 3i+3. With 13 data bytes, i = 3 passes the
                    // check because 10 < 12 and reads bytes 10–12. Fields that would run past the
                    // end are skipped, so fewer values than BoundaryCount can come back.
                    for (int i = 0; i < BoundaryCount; i++)
                    {
                        //make sure we have enough room to unpack the next field
                        if (i * fieldLength + 1 < ResponsePacket.Payload.Data.Length - BOUNDARY_OFFSET)
                        {
                            float tempField = CreateFloat(ResponsePacket.Payload.Data, i * fieldLength + BOUNDARY_OFFSET, fieldLength);
                            boundaries.Add(tempField);
                        }
                    }
                    float[] rets = new float[boundaries.Count];
                    for (int i = 0; i < boundaries.Count; i++)
                    {
                        rets[i] = (float)boundaries[i];
                    }
                    return rets;
                }
                else
                {
                    if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
                        return new float[0];

                    ArrayList boundaries = new ArrayList();
                    int fieldLength = 2;
                    for (int i = 0; i < BoundaryCount; i++)
                    {
                        //make sure we have enough room to unpack the next field
                        if (i * fieldLength + 1 < ResponsePacket.Payload.Data.Length)
                        {
                            float tempField = CreateFloat(ResponsePacket.Payload.Data, i * fieldLength, fieldLength);
                            // Zero and negative 2-byte values are dropped, so the result can be
                            // shorter than the count in the sub ID.
                            if (tempField > 0)
                                boundaries.Add(tempField);
                        }
                    }
                    float[] rets = new float[boundaries.Count];
                    for (int i = 0; i < boundaries.Count; i++)
                    {
                        rets[i] = (float)boundaries[i];
                    }
                    return rets;
                }
			}
			set
            {
                if (HDDriver.IsNegativeSpeedBinVersion())
                {
                    int fieldLength = FLOAT_LENGTH;
                    // The loop stops at the first value whose 3-byte field would not fit after the
                    // count byte; later values are not stored, and a null buffer stops the loop at
                    // once.
                    for (int i = 0; i < value.Length; i++)
                    {
                        if (RequestPacket.Payload.Data != null)
                        {
                            //make sure we have enough room to unpack the next field
                            if (i * fieldLength + fieldLength <= RequestPacket.Payload.Data.Length - BOUNDARY_OFFSET)
                            {
                                HDMsg.StoreBytesToBuffer(RequestPacket.Payload.Data, i * fieldLength + BOUNDARY_OFFSET, fieldLength, value[i], false);
                            }
                            else
                                return;
                        }
                        else
                            return;
                    }
                }
                else
                {
                    int fieldLength = 2;
                    for (int i = 0; i < value.Length; i++)
                    {
                        if (RequestPacket.Payload.Data != null)
                        {
                            //make sure we have enough room to unpack the next field
                            if (i * fieldLength + fieldLength <= RequestPacket.Payload.Data.Length)
                            {
                                HDMsg.StoreBytesToBuffer(RequestPacket.Payload.Data, i * fieldLength, fieldLength, value[i], false);
                            }
                            else
                                return;
                        }
                        else
                            return;
                    }
                }
			}
		}
	}
}
