/*
 * Reads and writes per-lane tuning records for message 25. Byte 0 of the data holds the lane
 * count, and each lane then takes ten bytes holding five two-byte values. Reads decode from
 * ResponsePacket and writes encode into RequestPacket, so the getters show what the sensor
 * returned, not what was just set. TuningParams uses the ConfiguredLanes getter to size its
 * result, and its setter rebuilds the whole request buffer, replacing anything ConfiguredLanes
 * allocated. Two fields carry their own sign convention instead of the plain CreateFloat and
 * StoreBytesToBuffer encoding: a negative threshold in its first byte, and a loop size factor
 * offset by 128.
 */
using System.Windows.Forms;
namespace HDProtocol
{
    /// <summary>
    /// Class to get and set the radar tunning parameters.
    /// </summary>
    public class RadarTuningMsg : HDMsg
    {
        /// <summary>
        /// Constructor to create a message to request Radar tuning parameters.
        /// </summary>
        /// <param name="access">This paramater determines 
        /// whether the each property is getting or setting the 
        /// information to the connected sensor. It will set the 
        /// access type of the HDMsg.RequestPacket.Payload.Access</param>
        public RadarTuningMsg(AccessType access)
        {
            // Message 25 with sub-ID 255; access becomes write only for AccessType.write, and any
            // other value leaves it as read.
            RequestPacket.Payload.MsgID = 25;
            RequestPacket.Payload.MsgSubID = 255;
            //Always send a read access request first
            RequestPacket.Payload.Access = AccessType.read;

            if (access == AccessType.write)
            {
                RequestPacket.Payload.Access = AccessType.write;
            }
            // Assigned rather than added, so this replaces any extra timeout set before with 1000.
            AddedTimeout = 1000;
        }

        #region Properties
        /// <summary>
        /// Property to get and set the configured lanes
        /// </summary>
        public int ConfiguredLanes
        {
            // Lane count from response byte 0, from 0 to 255, or 0 when there is no response data.
            get
            {
                if (ResponsePacket.Payload == null
                    || ResponsePacket.Payload.Data == null)
                {
                    return 0;
                }
                return ResponsePacket.Payload.Data[0];
            }
            // Allocates only while request data is still null, sizing it as one count byte plus
            // ten per lane, so 4 lanes give 41 bytes. If data already exists, only byte 0 is
            // overwritten and the buffer keeps its length, so raising the count afterwards does
            // not make room for more lanes. The cast to byte wraps counts above 255.
            set
            {
                if (RequestPacket.Payload.Data == null)
                {
                    // Number of lanes configured and 
                    // 1 byte for count of lanes
                    // 10 bytes for each lanes
                    RequestPacket.Payload.Data = new byte[(value * 10)+1];
                }
                RequestPacket.Payload.Data[0] = (byte)value;
            }
        }

        /// <summary>
        /// Property to get and or set the tuning parameters.
        /// </summary>
        public RadarTuningParams[] TuningParams
        {
            get
            {

                if (ResponsePacket.Payload == null
                    || ResponsePacket.Payload.Data == null)
                {
                    return null;
                }
                // The array length comes from the ConfiguredLanes getter, that is response byte 0,
                // so the response must hold at least 1 + 10 × count bytes or indexing past the end
                // throws IndexOutOfRangeException.
                RadarTuningParams[] ret = new RadarTuningParams[ConfiguredLanes];

                for (int pCnt = 0; pCnt < ret.Length; pCnt++)
                {
                    // Lane data starts one byte after pCnt*10 because byte 0 is the count; lane 2,
                    // for example, uses bytes 21 to 30.
                    int pos = pCnt * 10;

                    ret[pCnt] = new RadarTuningParams();
                    // The threshold multiplier is a two byte float value.
                    // It can be negative.  Test the first byte to see if converting
                    // them there bytes from a float value returns a negative or
                    // not negative.  If not negative, then convert all two bytes from
                    // float, otherwise just set up the negative number manually.
                    if (ResponsePacket.Payload.Data[pos + 1] > 127)
                    {
                        // A first byte above 127 is read as a whole negative number, 256 minus the
                        // byte, negated: 251 gives -5. The second byte is not read on this path.
                        ret[pCnt].ThresholdMultiplier = (256
                            - ResponsePacket.Payload.Data[pos + 1]) * -1; ;
                    }
                    else
                    {
                        // Otherwise both bytes go through CreateFloat, the same decoding used for
                        // the other four fields.
                        ret[pCnt].ThresholdMultiplier = CreateFloat(
                         ResponsePacket.Payload.Data, pos + 1, 2);
                    }
                    // The remainder of the values are positive floats
                    ret[pCnt].SpeedMultiplier = CreateFloat(
                        ResponsePacket.Payload.Data, pos + 3, 2);
                    ret[pCnt].VolumeMultiplier = CreateFloat(
                        ResponsePacket.Payload.Data, pos + 5, 2);
                    ret[pCnt].MinGapMultiplier = CreateFloat(
                        ResponsePacket.Payload.Data, pos + 7, 2);
                    ret[pCnt].DefaultLoopSizeFactor = CreateFloat(
                        ResponsePacket.Payload.Data, pos + 9, 2);

                    // A decoded factor above 128 carries the offset the setter adds to negative
                    // values: 131 becomes 3 and then -3. Exactly 128 and anything below it stay
                    // positive.
                    if (ret[pCnt].DefaultLoopSizeFactor > 128)
                    {
                        ret[pCnt].DefaultLoopSizeFactor -= 128;
                        ret[pCnt].DefaultLoopSizeFactor *= -1;
                    }
                }

                // Each call builds new RadarTuningParams objects, so changing the returned array
                // does not alter the message until it is assigned back through the setter.
                return ret;
            }
            set
            {
                // A null array leaves the request data as it was.
                if (value == null)
                {
                    return;
                }
                // Always allocates a fresh buffer sized from the array, replacing any buffer the
                // ConfiguredLanes setter made; three lanes give 31 bytes, with byte 0 set to 3.
                RequestPacket.Payload.Data = new byte[(value.Length * 10) + 1];
                //Number of lanes configured and 
                //1 byte for count of lanes
                //10 bytes for each lane
                RequestPacket.Payload.Data[0] = (byte)value.Length;
                // Each lane is written at the offsets the getter reads: pos+1 threshold, pos+3
                // speed, pos+5 volume, pos+7 min gap and pos+9 loop size factor, two bytes each.
                for (int pCnt = 0; pCnt < value.Length; pCnt++)
                {

                    // Create the new RadarTuningParams array and data struct
                    if (value[pCnt] == null)
                    {
                        // Null entries are replaced in the caller's own array with default
                        // RadarTuningParams objects, so the caller sees them after the set.
                        value[pCnt] = new RadarTuningParams();
                    }
                    int pos = pCnt * 10;
                    // The threshold multiplier is a two byte float value.
                    // It can be negative.  Test the first byte to see if converting
                    // them there bytes from a float value returns a negative or
                    // not negative.  If not negative, then convert all two bytes from
                    // float, otherwise just set up the negative number manually.
                    if (value[pCnt].ThresholdMultiplier < 0)
                    {
                        // A negative threshold is truncated to int and stored as 256 plus that
                        // value in the first byte, with the second byte zero, matching the getter:
                        // -5 becomes 251, and -5.7 also becomes 251.
                        RequestPacket.Payload.Data[pos + 1] =
                            (byte)(256 + (int)value[pCnt].ThresholdMultiplier);
                        RequestPacket.Payload.Data[pos + 2] = 0;
                    }
                    else
                    {
                        // Non-negative thresholds also lose their fraction through the int cast
                        // before being stored as a float, so 3.7 is written as 3.0.
                        StoreBytesToBuffer(RequestPacket.Payload.Data, pos + 1,
                                2, (float)((int)value[pCnt].ThresholdMultiplier));
                    }
                    // The remainder of the values are positive floats
                    StoreBytesToBuffer(RequestPacket.Payload.Data,
                        pos + 3, 2, value[pCnt].SpeedMultiplier);
                    StoreBytesToBuffer(RequestPacket.Payload.Data,
                        pos + 5, 2, value[pCnt].VolumeMultiplier);
                    StoreBytesToBuffer(RequestPacket.Payload.Data,
                        pos + 7, 2, value[pCnt].MinGapMultiplier);
                    // A negative factor is changed in place on the caller's object to its
                    // magnitude plus 128, so -3 is written as 131 and the getter later turns 131
                    // back into -3. The caller's object still holds 131 after this setter returns.
                    if (value[pCnt].DefaultLoopSizeFactor < 0)
                    {
                        value[pCnt].DefaultLoopSizeFactor *= -1;
                        value[pCnt].DefaultLoopSizeFactor += 128;
                    }
                    StoreBytesToBuffer(RequestPacket.Payload.Data,
                        pos + 9, 2, value[pCnt].DefaultLoopSizeFactor);
                }
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Maps a value to a whole number from -20 to 20 by exact equality against a fixed table
        /// and returns it as a float. Any value not in the table, including one that differs only
        /// by rounding, returns 0, the same as an input of exactly 1.
        /// </summary>
        private float ConvertToDB(float fval)
        {
            int dbal = 0;

            // This first test stands apart from the else-if chain below; a match sets -20, and no
            // later test can match the same value, so the result stays -20.
            if (fval == 0.0078125f)
            {
                dbal = -20;
            }
            if (fval == 0.01171875f)
            {
                dbal = -19;
            }
            else if (fval == 0.015625f)
            {
                dbal = -18;
            }
            else if (fval == 0.01953125f)
            {
                dbal = -17;
            }
            else if (fval == 0.0234375f)
            {
                dbal = -16;
            }
            else if (fval == 0.03125f)
            {
                dbal = -15;
            }
            else if (fval == 0.0390625f)
            {
                dbal = -14;
            }
            else if (fval == 0.046875f)
            {
                dbal = -13;
            }
            else if (fval == 0.0625f)
            {
                dbal = -12;
            }
            else if (fval == 0.078125f)
            {
                dbal = -11;
            }
            else if (fval == 0.09765625f)
            {
                dbal = -10;
            }
            else if (fval == 0.125f)
            {
                dbal = -9;
            }
            else if (fval == 0.15625f)
            {
                dbal = -8;
            }
            else if (fval == 0.19921875f)
            {
                dbal = -7;
            }
            else if (fval == 0.25f)
            {
                dbal = -6;
            }
            else if (fval == 0.3125)
            {
                // From 0.3125 through 10.0 the comparisons use double literals, so fval is widened
                // to double before each test.
                dbal = -5;
            }
            else if (fval == 0.39453125)
            {
                dbal = -4;
            }
            else if (fval == 0.5)
            {
                dbal = -3;
            }
            else if (fval == 0.62890625)
            {
                dbal = -2;
            }
            else if (fval == 0.79296875)
            {
                dbal = -1;
            }
            else if (fval == 1)
            {
                dbal = 0;
            }
            else if (fval == 1.2578125)
            {
                dbal = 1;
            }
            else if (fval == 1.5820312)
            {
                dbal = 2;
            }
            else if (fval == 1.9921875)
            {
                dbal = 3;
            }
            else if (fval == 2.5117188)
            {
                dbal = 4;
            }
            else if (fval == 3.1601562)
            {
                dbal = 5;
            }
            else if (fval == 3.9804688)
            {
                dbal = 6;
            }
            else if (fval == 5.0117188)
            {
                dbal = 7;
            }
            else if (fval == 6.3085938)
            {
                dbal = 8;
            }
            else if (fval == 7.9414062)
            {
                dbal = 9;
            }
            else if (fval == 10.0)
            {
                dbal = 10;
            }
            else if (fval == 12.5859375f)
            {
                // From here on the literals are floats again, compared with no widening.
                dbal = 11;
            }
            else if (fval == 15.847656f)
            {
                dbal = 12;
            }
            else if (fval == 19.949219f)
            {
                dbal = 13;
            }
            else if (fval == 25.117188f)
            {
                dbal = 14;
            }
            else if (fval == 31.621094f)
            {
                dbal = 15;
            }
            else if (fval == 39.808594f)
            {
                dbal = 16;
            }
            else if (fval == 50.117188f)
            {
                dbal = 17;
            }
            else if (fval == 63.09375f)
            {
                dbal = 18;
            }
            else if (fval == 79.42969f)
            {
                dbal = 19;
            }
            else if (fval == 100.0f)
            {
                dbal = 20;
            }

            // An int from -20 to 20, or 0 when nothing matched, converted to float on return.
            return dbal;
        }

        /// <summary>
        /// Inverse table of ConvertToDB: each whole number from -20 to 20 maps to the float listed
        /// for it there, so ConvertFromDB(-3) gives 0.5f and ConvertFromDB(10) gives 10.0f.
        /// </summary>
        private float ConvertFromDB(int val)
        {
            // Starting at 1 means any input outside -20 to 20 returns 1, the same result as an
            // input of 0.
            float fval = 1;
            switch (val)
            {
                case -20:
                    fval = 0.0078125f;
                    break;
                case -19:
                    fval = 0.01171875f;
                    break;
                case -18:
                    fval = 0.015625f;
                    break;
                case -17:
                    fval = 0.01953125f;
                    break;
                case -16:
                    fval = 0.0234375f;
                    break;
                case -15:
                    fval = 0.03125f;
                    break;
                case -14:
                    fval = 0.0390625f;
                    break;
                case -13:
                    fval = 0.046875f;
                    break;
                case -12:
                    fval = 0.0625f;
                    break;
                case -11:
                    fval = 0.078125f;
                    break;
                case -10:
                    fval = 0.09765625f;
                    break;
                case -9:
                    fval = 0.125f;
                    break;
                case -8:
                    fval = 0.15625f;
                    break;
                case -7:
                    fval = 0.19921875f;
                    break;
                case -6:
                    fval = 0.25f;
                    break;
                case -5:
                    fval = 0.3125f;
                    break;
                case -4:
                    fval = 0.39453125f;
                    break;
                case -3:
                    fval = 0.5f;
                    break;
                case -2:
                    fval = 0.62890625f;
                    break;
                case -1:
                    fval = 0.79296875f;
                    break;
                case 0:
                    fval = 1;
                    break;
                case 1:
                    fval = 1.2578125f;
                    break;
                case 2:
                    fval = 1.5820312f;
                    break;
                case 3:
                    fval = 1.9921875f;
                    break;
                case 4:
                    fval = 2.5117188f;
                    break;
                case 5:
                    fval = 3.1601562f;
                    break;
                case 6:
                    fval = 3.9804688f;
                    break;
                case 7:
                    fval = 5.0117188f;
                    break;
                case 8:
                    fval = 6.3085938f;
                    break;
                case 9:
                    fval = 7.9414062f;
                    break;
                case 10:
                    fval = 10.0f;
                    break;
                case 11:
                    fval = 12.5859375f;
                    break;
                case 12:
                    fval = 15.847656f;
                    break;
                case 13:
                    fval = 19.949219f;
                    break;
                case 14:
                    fval = 25.117188f;
                    break;
                case 15:
                    fval = 31.621094f;
                    break;
                case 16:
                    fval = 39.808594f;
                    break;
                case 17:
                    fval = 50.117188f;
                    break;
                case 18:
                    fval = 63.09375f;
                    break;
                case 19:
                    fval = 79.42969f;
                    break;
                case 20:
                    fval = 100f;
                    break;
                // Inputs outside the table fall through here and keep the initial 1.
                default:
                    break;
            }

            return fval;
        }
        #endregion
    }
}
