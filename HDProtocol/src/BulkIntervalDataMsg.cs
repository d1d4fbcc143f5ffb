/*
 * Builds a read request with message ID 0x73 and decodes the reply's interval record from fixed
 * byte offsets in the response payload. Setters write index and lane values into the request's
 * data buffer before Communicate sends it. Getters read the response afterward and return 0, -1 or
 * null when no payload or data has arrived. The reply holds a 4-byte index and a 1-byte lane, an
 * 8-byte timestamp, per-interval totals from byte 13, and a run of bin blocks from byte 34.
 * Communicate widens the driver's receive buffer and suspends retries around the exchange.
 */
using System;
using System.Collections;

using LorvoRa.Time;

namespace HDProtocol {

    public class BulkIntervalDataMsg : HDMsg {
        /// <summary>
        /// _negative and _valid are written through ref by CreateFloat on every AveSpeed_F or
        /// Speed85p_F read, so they only describe the most recent of those reads.
        /// </summary>
        private bool    _negative;
        private bool    _valid;
        private string[] _dataFields;

        public BulkIntervalDataMsg() {
            RequestPacket.Payload.MsgID = 0x73;
            RequestPacket.Payload.MsgSubID = 1;
            RequestPacket.Payload.Access = AccessType.read;
            // Eight request bytes hold the newest index at 0 to 3 and the oldest index at 4 to 7,
            // with LaneOrApproachNum sharing byte 4.
            RequestPacket.Payload.Data = new Byte[8];
            AddedTimeout = 1000;
            _dataFields = new string[] {
                "Name", "Speed", "Volume", "Occupancy", "Class", "85% Speed", "Headway", "Gap"
            };
        }

        /// <summary>
        /// Write-only: true restores the constructor's default sub-ID 1, and false selects sub-ID
        /// 0.
        /// </summary>
        public bool QueryByStorageIndex {
            set {
                if (value == true) {
                    RequestPacket.Payload.MsgSubID = 1;
                }
                else {
                    RequestPacket.Payload.MsgSubID = 0;
                }
            }
        }

        public int IntervalIndex {
            get {
                if ((null == this.ResponsePacket.Payload) || (null == this.ResponsePacket.Payload.Data))
                    return 0;

                // Reads the same bytes 0 to 3 as NewestIndexNumber; LaneIndex and
                // LaneOrApproachNum likewise both read byte 4.
                return CreateInt(ResponsePacket.Payload.Data, 0, 4);
            }
        }

        public int LaneIndex {
            get
            {
                // Unlike the other getters, an absent reply yields -1 rather than 0, which keeps
                // it distinct from lane 0.
                if ((null == ResponsePacket.Payload) || (null == ResponsePacket.Payload.Data))
                    return -1;

                return CreateInt(ResponsePacket.Payload.Data, 4, 1);
            }
        }

        public int NewestIndexNumber {
            get {
                if ((null == this.ResponsePacket.Payload) || (null == this.ResponsePacket.Payload.Data))
                    return 0;

                return CreateInt(ResponsePacket.Payload.Data, 0, 4);
            }
            set {
                // The setter fills the request buffer while the getter reads the response, so a
                // value set here is not what the getter returns.
                StoreBytesToBuffer(RequestPacket.Payload.Data, 0, 4, value);
            }
        }

        public int OldestIndexNumber {
            get {
                if ((null == this.ResponsePacket.Payload) || (null == this.ResponsePacket.Payload.Data))
                    return 0;

                return CreateInt(ResponsePacket.Payload.Data, 4, 4);
            }
            set {
                StoreBytesToBuffer(RequestPacket.Payload.Data, 4, 4, value);
            }
        }

        public int LaneOrApproachNum {
            get {
                if ((null == this.ResponsePacket.Payload) || (null == this.ResponsePacket.Payload.Data))
                    return 0;

                return CreateInt(ResponsePacket.Payload.Data, 4, 1);
            }
            set {
                // Byte 4 is also the first byte of OldestIndexNumber, so whichever of the two
                // setters runs last decides that byte.
                StoreBytesToBuffer(RequestPacket.Payload.Data, 4, 1, value);
            }
        }

        public Timestamp Timestamp {
            get {
                if ((null == ResponsePacket.Payload) || (null == ResponsePacket.Payload.Data))
                    return null;

                // The timestamp sits at bytes 5 to 12, right after the 4-byte index and the 1-byte
                // lane.
                int offset = 5;

                byte[] temp = new byte[8];
                for (int i = 0; i < temp.Length; i++) {
                    // Positions past the end of a short payload stay zero instead of throwing;
                    // with a 9-byte payload only temp[0] to temp[3] are copied.
                    if ((i + offset) < ResponsePacket.Payload.Data.Length)
                        temp[i] = ResponsePacket.Payload.Data[i + offset];
                }

                return new Timestamp(temp, true);
            }
        }

        public int IntervalDuration {
            get {
                if ((null == ResponsePacket.Payload) || (null == ResponsePacket.Payload.Data))
                    return 0;

                return CreateInt(ResponsePacket.Payload.Data, 13, 2);
            }
            set {
                StoreBytesToBuffer(RequestPacket.Payload.Data, 13, 2, value);
            }
        }

        public int NumberOfLanes {
            get {
                if ((null == ResponsePacket.Payload) || (null == ResponsePacket.Payload.Data))
                    return 0;

                return CreateInt(ResponsePacket.Payload.Data, 15, 1);
            }
            set {
                StoreBytesToBuffer(RequestPacket.Payload.Data, 15, 1, value);
            }
        }

        public int NumberOfApproaches {
            get {
                if ((null == ResponsePacket.Payload) || (null == ResponsePacket.Payload.Data))
                    return 0;

                return CreateInt(ResponsePacket.Payload.Data, 16, 1);
            }
            set {
                StoreBytesToBuffer(RequestPacket.Payload.Data, 16, 1, value);
            }
        }

        public float AveSpeed_F {
            get {
                if ((null == ResponsePacket.Payload) || (null == ResponsePacket.Payload.Data))
                    return 0.0f;

                // The sign comes back through _negative rather than in the value, so it is applied
                // here.
                float aveSpeed = CreateFloat(ResponsePacket.Payload.Data, 17, 3, ref _valid, ref _negative);
                if (_negative == true)
                    aveSpeed *= -1.0f;

                return aveSpeed;
            }
        }

        public int AveSpeed {
            get {
                float aveSpeed = AveSpeed_F;
                // Rounds half away from zero by adding or subtracting 0.5 and truncating, so 42.6
                // becomes 43 and -42.6 becomes -43; 0 goes to -0.5, which truncates to 0.
                if (aveSpeed > 0.0f)
                    aveSpeed += 0.5f;
                else
                    aveSpeed -= 0.5f;

                return (int)aveSpeed;
            }           
        }

        public int Volume {
            get {
                if ((null == ResponsePacket.Payload) || (null == ResponsePacket.Payload.Data))
                    return 0;

                return CreateInt(ResponsePacket.Payload.Data, 20, 3);
            }
        }

        public float AveOccupancy_F {
            get {
                if ((null == ResponsePacket.Payload) || (null == ResponsePacket.Payload.Data))
                    return 0.0f;

                return CreateFloat(ResponsePacket.Payload.Data, 23, 2);
            }
        }

        public int AveOccupancy {
            get {
                // Only adds 0.5 before truncating, so 12.5 gives 13 and 12.4 gives 12.
                return (int)(AveOccupancy_F + 0.5f);
            }
        }

        public float Speed85p_F {
            get {
                if ((null == ResponsePacket.Payload) || (null == ResponsePacket.Payload.Data))
                    return 0.0f;

                float speed85p = CreateFloat(ResponsePacket.Payload.Data, 25, 3, ref _valid, ref _negative);
                if (_negative == true)
                    speed85p *= -1.0f;

                return speed85p;
            }
        }

        public int Speed85p {
            get {
                float speed85p = Speed85p_F;
                // Same half-away-from-zero rounding as AveSpeed.
                if (speed85p > 0.0f)
                    speed85p += 0.5f;
                else
                    speed85p -= 0.5f;

                return (int)speed85p;
            }
        }

        public int Headway_M {
            get {
                if ((null == ResponsePacket.Payload) || (null == ResponsePacket.Payload.Data))
                    return 0;

                return CreateInt(ResponsePacket.Payload.Data, 28, 3);
            }
        }

        public float Headway {
            get {
                // Scales the 3-byte raw value down by 1000, so a raw 2500 becomes 2.5.
                return ((float)Headway_M / 1000.0f);
            }
        }

        public int Gap_M {
            get {
                if ((null == ResponsePacket.Payload) || (null == ResponsePacket.Payload.Data))
                    return 0;

                return CreateInt(ResponsePacket.Payload.Data, 31, 3);
            }
        }

        public float Gap {
            get {
                // Same scaling as Headway, so a raw 1200 gives 1.2.
                return ((float)Gap_M / 1000.0f);
            }
        }

        public BinData[] BinsOfData {
            get {
                if ((null == ResponsePacket.Payload) || (null == ResponsePacket.Payload.Data))
                    return null;

                // Bin blocks start at byte 34, right after the gap field at 31 to 33. Each block
                // is a type byte, a count byte, then that many 3-byte values.
                int offset = 34;
                int byteDataSz = 3;
                ArrayList tempBinList = new ArrayList();

                // A zero type byte or the end of the payload ends the list.
                while (offset < ResponsePacket.Payload.Data.Length && ResponsePacket.Payload.Data[offset] > 0) {
                    int numBins = ResponsePacket.Payload.Data[offset + 1];
                    BinData tempBinData = new BinData((IntervalDataMsg.BinByType)ResponsePacket.Payload.Data[offset], numBins);
                    int[] tempArr = new int[numBins];

                    for (int i = 0; i < numBins; i++)
                        tempArr[i] = CreateInt(ResponsePacket.Payload.Data, offset + i * byteDataSz + 2, byteDataSz);

                    tempBinData.Bins = tempArr;

                    tempBinList.Add(tempBinData);

                    // Skips the 2 header bytes and the values, so in that example the next block
                    // starts at 34 + 9 + 2 = 45.
                    offset = offset + numBins * byteDataSz + 2;
                }

                // Stays null when no block was read, so callers get null rather than an empty
                // array.
                BinData[] retBinData = null;

                if (tempBinList.Count > 0) {
                    retBinData = new BinData[tempBinList.Count];

                    for (int i = 0; i < tempBinList.Count; i++)
                        retBinData[i] = (BinData)tempBinList[i];
                }

                return retBinData;
            }
        }


        public override bool Communicate() {

            // Retries are off only for this exchange and are switched back on after the base call
            // returns.
            HDDriver.RetryEnabled = false;
            // The receive buffer is only raised to 165000 when it is smaller; a larger setting is
            // left as it is.
            if (HDDriver.WxCommSettings._rxBufSize < 165000u) {
                HDDriver.ChangeRxBufferSize = 165000u;
            }
            bool retVal = base.Communicate();
            HDDriver.RetryEnabled = true;                  
            
            return retVal;
        }
    }
}
