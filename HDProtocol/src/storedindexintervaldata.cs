/*
 * Wraps one raw interval record and decodes it by fixed offsets: stored index at 0–3, lane or
 * approach number at 4, timestamp at 5–12, interval duration at 13–14, and lane and approach
 * counts at 15 and 16. Speed, volume, occupancy, 85th-percentile speed, headway and gap follow up
 * to byte 33, and bin groups start at byte 34. A null or empty array leaves _data null, and every
 * getter then returns 0 or null.
 */
using System.Collections;
using LorvoRa.Time;
using SSMHDLanguage;
namespace HDProtocol
{
    /// <summary>
    /// Summary description for StoredIndexIntervalDataMsg.
    /// </summary>
    public class StoredIndexIntervalData
    {
        #region Private Members

        byte[] _data;
        private bool _negative;
        private bool _valid;
        #endregion

        #region Constructors

        /// <summary>
        /// The array is kept as given, not copied, so later changes to it show through every
        /// getter.
        /// </summary>
        public StoredIndexIntervalData(byte[] data)
        {
            //set the data
            if (data != null && data.Length > 0)
                _data = data;
        }
        #endregion

        #region Public Properties
        public int StoredIndex
        {
            get
            {
                if (_data == null)
                    return 0;
                // Four bytes here, wider than the 3-byte index number in the live lane messages.
                return HDMsg.CreateInt(_data, 0, 4);
            }
        }
        public int LaneOrApproachNum
        {
            get
            {
                if (_data == null)
                    return 0;
                return HDMsg.CreateInt(_data, 4, 1);
            }
        }
        /// <summary>
        /// Gets the IcuTimestamp structure or null if there is not enough data in the message
        /// </summary>
        public Timestamp Timestamp
        {
            get
            {
                if (_data == null)
                    return null;
                int offset = 5;
                byte[] tempBuff = new byte[8];
                // Bytes past the end of _data stay 0, so a short record still yields a Timestamp
                // instead of an exception.
                for (int i = 0; i < tempBuff.Length; i++)
                {
                    //stay within bounds
                    if (i + offset < _data.Length)
                        tempBuff[i] = _data[i + offset];
                }
                return new Timestamp(tempBuff, true);
            }
        }
        public int IntervalDuration
        {
            get
            {
                if (_data == null)
                    return 0;
                return HDMsg.CreateInt(_data, 13, 2);
            }
        }
        public int NumberOfLanes
        {
            get
            {
                if (_data == null)
                    return 0;
                return HDMsg.CreateInt(_data, 15, 1);
            }
        }
        public int NumberOfApproaches
        {
            get
            {
                if (_data == null)
                    return 0;
                return HDMsg.CreateInt(_data, 16, 1);
            }
        }
        public float AveSpeed_F
        {
            get
            {
                if (_data == null)
                    return 0;
                // Three bytes at 17–19; the sign reported through _negative is applied right after
                // the call, and Speed85p_F shares the same flag.
                float ret = HDMsg.CreateFloat(_data, 17, 3, ref this._valid, ref this._negative);
                if (_negative)
                {
                    ret = ret * -1;
                }
                return ret;
            }
        }
        public int AveSpeed
        {
            get
            {
                float speed = AveSpeed_F;
                // Rounds half away from zero: 3.5 gives 4.0 and then 4, and -3.5 gives -4.0 and
                // then -4.
                if (speed > 0)
                {
                    speed += 0.5f;
                }
                else
                {
                    speed -= 0.5f;
                }
                return (int)(speed);
            }
        }
        public int Volume
        {
            get
            {
                if (_data == null)
                    return 0;
                return HDMsg.CreateInt(_data, 20, 3);
            }
        }
        public float AveOccupancy_F
        {
            get
            {
                if (_data == null)
                    return 0;
                return HDMsg.CreateFloat(_data, 23, 2);
            }
        }
        public int AveOccupancy
        {
            get
            {
                // Rounds a non-negative occupancy to the nearest whole number, e.g. 20.5 gives 21.
                return (int)(AveOccupancy_F + .5);
            }
        }
        public float Speed85p_F
        {
            get
            {
                if (_data == null)
                    return 0;
                float ret = HDMsg.CreateFloat(_data, 25, 3, ref this._valid, ref this._negative);
                if (_negative)
                {
                    ret = ret * -1;
                }
                return ret;
            }
        }
        public int Speed85p
        {
            get
            {
                float speed = Speed85p_F;
                if (speed > 0)
                {
                    speed += 0.5f;
                }
                else
                {
                    speed -= 0.5f;
                }
                return (int)(speed);
            }
        }

        public int Headway_M
        {
            get
            {
                if (_data == null)
                    return 0;
                return HDMsg.CreateInt(_data, 28, 3);
            }
        }
        public float Headway
        {
            get
            {
                // Divides by 1000, e.g. a Headway_M of 4000 gives 4.0.
                return (float)(Headway_M / 1000.0);
            }
        }
        public int Gap_M
        {
            get
            {
                if (_data == null)
                    return 0;
                return HDMsg.CreateInt(_data, 31, 3);
            }
        }
        public float Gap
        {
            get
            {
                return (float)(Gap_M / 1000.0);
            }
        }
        public BinData[] BinsOfData
        {
            get
            {
                //bin data are stored in a 2 bytes in the message we need to be careful of reading beyond the end of the message since not all bins are sent back.
                if (_data == null)
                    return null;
                // Bins start right after the gap field at 31–33.
                int pos = 34;
                int valLength = 3;
                IntervalDataMsg.BinByType tempType = IntervalDataMsg.BinByType.VEHICLE_SPEED;
                ArrayList bins = new ArrayList();
                // Each group is a type byte, a count byte and then that many 3-byte values. A type
                // byte of 0, or the end of the data, ends the scan.
                while ((pos < _data.Length) && (_data[pos] > 0))
                {
                    // The type byte is cast straight to IntervalDataMsg.BinByType.
                    tempType = (IntervalDataMsg.BinByType)_data[pos];
                    int numBins = _data[pos + 1];
                    BinData tempBin = new BinData(tempType, numBins);
                    int[] dataHolder = new int[numBins];
                    for (int j = 0; j < numBins; j++)
                    {
                        // Value j of the group at pos is read from pos + 2 + 3j.
                        dataHolder[j] = HDMsg.CreateInt(_data, pos + j * valLength + 2, valLength);
                    }
                    tempBin.Bins = dataHolder;
                    bins.Add(tempBin);
                    // Skips the two header bytes and all values, e.g. a group at 34 with 2 bins
                    // covers bytes 34–41, and the next group starts at 42.
                    pos += numBins * valLength + 2;
                }
                BinData[] rets = null;
                // With no groups, null is returned rather than an empty array.
                if (bins.Count > 0)
                {
                    rets = new BinData[bins.Count];
                    for (int i = 0; i < bins.Count; i++)
                    {
                        rets[i] = (BinData)bins[i];
                    }
                }
                return rets;
            }
        }
        #endregion
    }
}
