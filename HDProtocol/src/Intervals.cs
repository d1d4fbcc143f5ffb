using System;
using System.Collections.Generic;

using LorvoRa.Time;
using WxCommunication;

namespace HDProtocol
{
    #region Collection Interval Data Message Class

    /// <summary>
    /// Interval Data Message target low-level functionality.
    /// Provides access to Lane, Approach, and Multiple Lane data collected by the HD.
    /// </summary>
    public class IntervalDataMsg : HDMsg
    {
        #region Class Members

        private bool _negative;
        private bool _valid;
        private string[] _dataFields;

        #endregion

        #region Constructors

        public IntervalDataMsg(DataType type)
        {
            this.RequestPacket.Payload.MsgID        = 114;
            // The sub-ID on the wire is the DataType value itself.
            this.RequestPacket.Payload.MsgSubID     = (byte)type;
            this.RequestPacket.Payload.Access       = AccessType.read;
            // The request carries the 3-byte interval index in bytes 0 to 2 and the lane or
            // approach number in byte 3.
            this.RequestPacket.Payload.Data         = new byte[4];
            this.AddedTimeout                       = 1000;
            this._dataFields = new string[] {"Name", "Speed", "Volume", "Occupancy", "Class", "85% Speed", "Headway", "Gap"};
        }

        #endregion

        #region Public Properties - States

        /// <summary>
        /// This reflects the index of the interval that the returned data was generated from.
        /// When it is used to retrieve data from the volatile storage, this is not the same thing as got/
        /// The retrieval of volatile intervals is requested by lane number or approach number, not interval index.
        /// </summary>
        public int IndexNumber {
            get {
                if (this.ResponsePacket.Payload == null || this.ResponsePacket.Payload.Data == null) {
                    return 0;
                }
                else {
                    // Response layout: index 0-2, lane 3, timestamp 4-11, duration 12-13, lanes
                    // 14, approaches 15, speed 16-18, volume 19-21, occupancy 22-23, 85th
                    // percentile speed 24-26, headway 27-29, gap 30-32, bins from 33.
                    return CreateInt(this.ResponsePacket.Payload.Data, 0, 3);
                }
            } set {
                StoreBytesToBuffer(this.RequestPacket.Payload.Data, 0, 3, value);
            }
        }

        /// <summary>
        /// All interval data are specific not only to the type of interval but to the lane or approach number
        /// as well.  When retrieving by lane number or by approach number, any valid lane or approach number may be given.
        ///
        /// However, when retreiving all data for a specific interval index, the lane or approach number returned will correspond
        /// to the lane number of the whole (given the interval type) data that was returned.  This is because all interval data
        /// comes from the lane channel.  Any intervals approach data is also lane data, but the "minimum" lane number is used to
        /// signify the approach data.  Any stage data would fit into the same category, but is currently not supported.
        /// </summary>
        public int LaneOrApproachNum {
            get {
                if (this.ResponsePacket.Payload == null || this.ResponsePacket.Payload.Data == null) {
                    return 0;
                }
                else {
                    return CreateInt(this.ResponsePacket.Payload.Data, 3, 1);
                }
            } set {
                StoreBytesToBuffer(this.RequestPacket.Payload.Data, 3, 1, value);
            }
        }

        /// <summary>
        /// From this we get the number of seconds since 1/1/1904, the universal time type.  The timestamp
        /// holds that value in an 8-byte integer.
        /// </summary>
        public LorvoRa.Time.Timestamp Timestamp {
            get {
                if (this.ResponsePacket.Payload == null || this.ResponsePacket.Payload.Data == null) {
                    return null;
                }
                else {
                    // The timestamp takes the 8 bytes after the index (bytes 0 to 2) and the lane
                    // number (byte 3).
                    int offset      = 4;
                    byte[] timedata = new byte[8];

                    for (int i = 0; i < timedata.Length; i++) {
                        // Bytes past the end of a short response stay zero, so the read never runs
                        // past the buffer.
                        if (i + offset < this.ResponsePacket.Payload.Data.Length) {
                            timedata[i] = this.ResponsePacket.Payload.Data[i + offset];
                        }
                    }

                    return new Timestamp(timedata, true);
                }
            }
        }

        /// <summary>
        /// This is the duration of the interval.  Normally, this will be set for the duration of the phase under volatile
        /// data requests as any one phase lasts for somewhere around one second.  For stored interval data, the interval duration
        /// may be set for a longer period of time, to as high as 3600 (1 hour) for a remote or for the database to it's default
        /// of 60 seconds probably for local usage.
        /// </summary>
        public int IntervalDuration {
            get {
                if (this.ResponsePacket.Payload == null || this.ResponsePacket.Payload.Data == null) {
                    return 0;
                }
                else {
                    return CreateInt(this.ResponsePacket.Payload.Data, 12, 2);
                }
            } set {
                this.StoreBytesToBuffer(this.RequestPacket.Payload.Data, 12, 2, value);
            }
        }

        /// <summary>
        /// The number of lanes defines the DAQ lane configuration.  Obviously, the valid lanes are between one and
        /// my highest lane number (Ma$Lanes).  If any lanes are set to Zero, then the response does not include data
        /// for those lanes.
        /// </summary>
        public int NumberOfLanes {
            get {
                if (this.ResponsePacket.Payload == null || this.ResponsePacket.Payload.Data == null) {
                    return 0;
                }
                else {
                    return CreateInt(this.ResponsePacket.Payload.Data, 14, 1);
                }
            } set {
                this.StoreBytesToBuffer(this.RequestPacket.Payload.Data, 14, 1, value);
            }
        }

        /// <summary>
        /// The number of approaches defines the DAQ approach configuration.  Obviously, the valid approaches are between one and
        /// my highest approach number (MaxApp).  If any lanes are set to Zero lanes, then the response does not include data
        /// for those lanes.
        ///
        /// Since the lanes are assigned to approaches, the approach data is really an average of the lanes.  Calculated in the
        /// same way as approach and lane data is derived from traffic data from the HD sensor.  Autoname these so they don't
        /// get confused.
        /// </summary>
        public int NumberOfApproaches {
            get {
                if (this.ResponsePacket.Payload == null || this.ResponsePacket.Payload.Data == null) {
                    return 0;
                }
                else {
                    return CreateInt(this.ResponsePacket.Payload.Data, 15, 1);
                }
            } set {
                this.StoreBytesToBuffer(this.RequestPacket.Payload.Data, 15, 1, value);
            }
        }

        /// <summary>
        /// The average speed is given here in Miles Per Hour.  Times by 2.23693629 to get the meters/s.
        /// This value has a possible range of -2047.8 MPH to +2047.8, with a fractional part of 0.2 MPH.
        /// </summary>
        public float AveSpeed_F {
            get {
                if (this.ResponsePacket.Payload == null || this.ResponsePacket.Payload.Data == null) {
                    return 0.0F;
                }
                else {
                    // The validity and sign flags are filled in as a side effect of the decode.
                    // The magnitude is then negated here when the sign flag is set.
                    float val = CreateFloat(this.ResponsePacket.Payload.Data, 16, 3, ref this._valid, ref this._negative);
                    if (this._negative) {
                        val *= -1.0F;
                    }

                    return val;
                }
            }
        }

        /// <summary>
        /// Duplication of the above, except rounded to closest integer.  Most things compare to the nearest
        /// MPH, so this is most likely to be accessed rather than the above.
        /// </summary>
        public int AveSpeed {
            get {
                float val = this.AveSpeed_F;
                // Rounds half away from zero. For example, 12.5 gives 13 and -12.5 gives -13;
                // truncation alone would move both toward zero.
                if (val > 0) {
                    val += 0.5F;
                } else {
                    val -= 0.5F;
                }

                return (int)val;
            }
        }

        /// <summary>
        /// The volume, in units of vehicles.  By truncating the value we get the total number of
        /// vehicles that broke the set speed layer of any given one of the sensor fields (max of 4).
        /// </summary>
        public int Volume {
            get {
                if (this.ResponsePacket.Payload == null || this.ResponsePacket.Payload.Data == null) {
                    return 0;
                }
                else {
                    return CreateInt(this.ResponsePacket.Payload.Data, 19, 3);
                }
            }
        }

        /// <summary>
        /// The average occupancy.  The occupancy as a percent is equal to the display percent.  However,
        /// the value is transmitted as a percentage * 100, so 90% is 9000 for example.  Since the max is
        /// 100%, the maximum value is 10000.
        /// </summary>
        public float AveOccupancy_F {
            get {
                if (this.ResponsePacket.Payload == null || this.ResponsePacket.Payload.Data == null) {
                    return 0.0F;
                }
                else {
                    return CreateFloat(this.ResponsePacket.Payload.Data, 22, 2);
                }
            }
        }

        /// <summary>
        /// Integer form of the above, rounded.
        /// </summary>
        public int AveOccupancy {
            get {
                // Adds 0.5 and truncates, which rounds correctly only for non-negative values. For
                // example, 42.6 gives 43.
                return (int)(this.AveOccupancy_F + 0.5F);
            }
        }

        /// <summary>
        /// Spped above which 85% of the traffic has gone.  Between -2048 and +2048 mph, with the fractional part
        /// having a range of 1/255.
        /// </summary>
        public float Speed85p_F {
            get {
                if (this.ResponsePacket.Payload == null || this.ResponsePacket.Payload.Data == null) {
                    return 0.0F;
                }
                else {
                    float val = CreateFloat(this.ResponsePacket.Payload.Data, 24, 3, ref this._valid, ref this._negative);
                    if (this._negative) {
                        val *= -1.0F;
                    }

                    return val;
                }
            }
        }

        /// <summary>
        /// Integer value of the above.  Rounds.
        /// </summary>
        public int Speed85p {
            get {
                float val = this.Speed85p_F;
                if (val > 0) {
                    val += 0.5F;
                } else {
                    val -= 0.5F;
                }

                return (int)val;
            }
        }

        /// <summary>
        /// Headway defined as the time interval between the start signal of a device mounted at the front of a vehicle
        /// and the start signal of a similar device mounted at the front of an immediately following vehicle.
        ///
        /// Stored as milliseconds by this property, and as formatted seconds by the one below.  255 seconds max in either.
        /// </summary>
        public int Headway_M {
            get {
                if (this.ResponsePacket.Payload == null || this.ResponsePacket.Payload.Data == null) {
                    return 0;
                }
                else {
                    return CreateInt(this.ResponsePacket.Payload.Data, 27, 3);
                }
            }
        }

        /// <summary>
        /// As above, except in seconds.
        /// </summary>
        public float Headway {
            get {
                // Converts milliseconds to seconds. For example, 1500 gives 1.5.
                return (float)((float)this.Headway_M / 1000.0F);
            }
        }

        /// <summary>
        /// Gap defined as the time interval between the end signal of a device mounted at the rear of a vehicle
        /// and the start signal of a similar device mounted at the front of an immediately following vehicle.
        ///
        /// Stored as milliseconds by this property, and as formatted seconds by the one below.  255 seconds max in either.
        /// </summary>
        public int Gap_M {
            get {
                if (this.ResponsePacket.Payload == null || this.ResponsePacket.Payload.Data == null) {
                    return 0;
                }
                else {
                    return CreateInt(this.ResponsePacket.Payload.Data, 30, 3);
                }
            }
        }

        public float Gap {
            get {
                // Converts milliseconds to seconds. For example, 250 gives 0.25.
                return (float)((float)this.Gap_M / 1000.0F);
            }
        }

        /// <summary>
        /// Data bins.  Each bin type can have any number of bins.  Below that, each bin is stored as 3 byte WORD.
        /// The scaling of each bin type varies.  For example, the speed bin type is saved as MPH with a precision of 0.2 MPH.
        /// </summary>
        public BinData[] BinsOfData {
            get {
                if (this.ResponsePacket.Payload == null || this.ResponsePacket.Payload.Data == null) {
                    return null;
                }
                else {
                    int offset = 33;
                    int binWidth = 3;
                    System.Collections.ArrayList binList = new System.Collections.ArrayList();                         // Because we don't know how many we will find, we have to use a dynamic array.

                    // Each bin type is scanned until we run out of message because the set is done or a termination byte is hit.
                    while (offset < this.ResponsePacket.Payload.Data.Length && this.ResponsePacket.Payload.Data[offset] > 0) {
                        // Each bin block is laid out as one type byte, one count byte, then count
                        // entries of three bytes each. A type byte of zero ends the list, as does
                        // reaching the end of the data.
                        int numBins = this.ResponsePacket.Payload.Data[offset + 1];
                        // The bins array is sized here because the Bins setter copies only into an
                        // array of the same length.
                        BinData bins = new BinData((BinByType)(this.ResponsePacket.Payload.Data[offset]), numBins);
                        int[] bdata = new int[numBins];

                        // For a given bin type, extract the bins, then save them and store the bin data in an object.
                        for (int i = 0; i < numBins; i++) {
                            // Entry i of a block starting at offset sits at offset + 2 + 3*i. For
                            // example, a block at 33 holding 4 bins has entries at 35, 38, 41 and
                            // 44.
                            bdata[i] = CreateInt(this.ResponsePacket.Payload.Data, offset+(i*binWidth)+2, binWidth);
                        }

                        // Save the values into the object, add it to the list of bins, and advance the offset.
                        bins.Bins = bdata;
                        binList.Add(bins);
                        // Skips the two header bytes plus the entries, so a block of 4 bins moves
                        // the offset from 33 to 47, where the next type byte is read.
                        offset += (numBins * binWidth) + 2;
                    }

                    // Now the packet is exhaused.  Convert the array list into a static bin array.
                    BinData[] retVal = null;
                    // When the first type byte is zero or the data ends before offset 33, the
                    // result is null, not an empty array.
                    if (binList.Count > 0) {
                        retVal = new BinData[binList.Count];
                        for (int i = 0; i < binList.Count; i++) {
                            retVal[i] = (BinData)binList[i];
                        }
                    }

                    return retVal;
                }
            }
        }

        #endregion

        #region Nested Member Type - Bin Type

        /// <summary>
        /// The kinds of binned data that can follow the interval values (length, speed or direction bins).
        /// </summary>
        public enum BinByType
        {
            length = 1,
            speed,
            direction,
            VEHICLE_SPEED = speed
        }

        #endregion

        #region Nested Member Type - Interval Type

        /// <summary>
        /// The interval data types.  data may be retrieved for either lane or approach numbers or for both, and in
        /// all cases applies to both volatile (most recently collected) and non-volatile (stored) records.  Add 3 to
        /// the lane subtypes to get the approach subtypes.
        /// </summary>
        public enum DataType {
            volatile_lane = 1,
            volatile_approach = 2,
            volatile_all = 3,
            saved_lane = 4,
            saved_approach = 5,
            saved_all = 6,
            push_data = 7
        }

        #endregion
    }

    #endregion

    #region Class: BinData

    /// <summary>
    /// A class for storing data specific to the bin type (i.e. speed bin).
    /// </summary>
    public class BinData {
        #region Class Members

        private IntervalDataMsg.BinByType _type;
        private int[] _bins;

        #endregion
        #region Constructors

        public BinData(IntervalDataMsg.BinByType type, int bins) {
            this._type = type;
            this._bins = new int[bins];
        }

        #endregion
        #region Public Properties

        public IntervalDataMsg.BinByType Type {
            get {
                return this._type;
            } set {
                this._type = value;
            }
        }

        public int[] Bins {
            get {
                return this._bins;
            } set {
                // Values are copied into the existing array, and only when the lengths match. An
                // array of any other length, or null, is ignored without an error.
                if (value != null && this._bins != null && value.Length == this._bins.Length) {
                    value.CopyTo(this._bins, 0);
                }
            }
        }

        #endregion
    }

    #endregion

    #region Class Collect Volatile Interval Indexes Message Class

    /// <summary>
    /// For messages that deal with retrieving lane data, stop indexes.  Returns the oldest and newest (current) interval indexes
    /// of the volatile (unsaved) intervals.
    /// </summary>
    public class NonVolatileIntervalIndexesMsg : HDMsg
    {

        #region Constructors

        public NonVolatileIntervalIndexesMsg()
        {
            this.RequestPacket.Payload.MsgID        = 117;
            this.RequestPacket.Payload.MsgSubID     = 0;
            this.RequestPacket.Payload.Access       = AccessType.read;
            this.AddedTimeout                       = 400;
        }

        #endregion

        #region Public Properties

        public int NewestIndex {
            get {
                if (this.ResponsePacket.Payload != null && this.ResponsePacket.Payload.Data != null) {
                    return CreateInt(this.ResponsePacket.Payload.Data, 0, 4);
                } else {
                    return 0;
                }
            } set {
                // Both index setters grow the request to 8 bytes first, so either one can be set
                // first without writing past the buffer.
                if (this.RequestPacket.Payload.Data == null || this.RequestPacket.Payload.Data.Length < 8) {
                    this.RequestPacket.Payload.Data = new byte[8];
                }

                // Newest takes request bytes 0 to 3 and Oldest takes bytes 4 to 7. The 8-byte
                // Timestamp shares these same bytes, so setting it overwrites both indexes, and
                // setting an index changes the timestamp.
                StoreBytesToBuffer(this.RequestPacket.Payload.Data, 0, 4, value);
            }
        }

        public int OldestIndex {
            get {
                if (this.ResponsePacket.Payload != null && this.ResponsePacket.Payload.Data != null) {
                    return CreateInt(this.ResponsePacket.Payload.Data, 4, 4);
                }
                else {
                    return 0;
                }
            } set {
                if (this.RequestPacket.Payload.Data == null || this.RequestPacket.Payload.Data.Length < 8) {
                    this.RequestPacket.Payload.Data = new byte[8];
                }

                StoreBytesToBuffer(this.RequestPacket.Payload.Data, 4, 4, value);
            }
        }

        public LorvoRa.Time.Timestamp Timestamp {
            get {
                // This getter reads back the request buffer, not the response, so it returns what
                // was last set here.
                if (this.RequestPacket.Payload == null || this.RequestPacket.Payload.Data == null) {
                    return null;
                }
                else {
                    int offset      = 0;
                    byte[] timedata = new byte[8];

                    for (int i = 0; i < timedata.Length; i++) {
                        if (i + offset < this.RequestPacket.Payload.Data.Length) {
                            timedata[i] = this.RequestPacket.Payload.Data[i + offset];
                        }
                    }

                    return new Timestamp(timedata, true);
                }
            } set {
                if (this.RequestPacket.Payload.Data == null || this.RequestPacket.Payload.Data.Length < 8) {
                    this.RequestPacket.Payload.Data = new byte[8];
                }

                // The value is converted to universal time before it is stored, so callers can
                // pass local time.
                Timestamp adjusted = value.ToUniversalTime();
                StoreBytesToBuffer(this.RequestPacket.Payload.Data, 0, 8, adjusted.Long);
            }
        }
        #endregion
    }

    #endregion

    #region Class: Sim Index By Timestamp Message Class

    /// <summary>
    /// Information about the collected intervals by radar lane.  Used in conjunction with the volatile storage
    /// to determine use of the Cumulative Flash Profile methodology.
    ///
    /// This class is intended to be used as a permanent member and read when needed.
    /// </summary>
    public class SimIndexByTimestampMsg : HDMsg
    {

        #region Constructors

        public SimIndexByTimestampMsg()
        {
            this.RequestPacket.Payload.MsgID        = 111;
            this.RequestPacket.Payload.MsgSubID     = 0;
            this.RequestPacket.Payload.Access       = AccessType.read;
            this.RequestPacket.Payload.Data         = new byte[8];
            this.AddedTimeout                       = 2000;
        }

        #endregion

        #region Public Properties

        public int IntervalIndex {
            get {
                if (this.ResponsePacket.Payload == null || this.ResponsePacket.Payload.Data == null) {
                    return 0;
                } else {
                    return CreateInt(this.ResponsePacket.Payload.Data, 0, 3);
                }
            } set {
                this.RequestPacket.Payload.Data = StoreBytesToBuffer(this.RequestPacket.Payload.Data, 0, 3, value);
            }
        }

        public LorvoRa.Time.Timestamp Timestamp {
            get {
                if (this.ResponsePacket.Payload == null || this.ResponsePacket.Payload.Data == null) {
                    return null;
                }
                else {
                    byte[] timedata = new byte[8];

                    for (int i = 0; i < timedata.Length; i++) {

                        // Reads bytes 0 to 7 with no length check, so the response has to hold at
                        // least 8 bytes.
                        timedata[i] = this.ResponsePacket.Payload.Data[i];
                    }

                    return new Timestamp(timedata);
                }
            } set {
                if (this.RequestPacket.Payload == null) {
                    return;
                }

                // The request holds only the 8-byte timestamp. IntervalIndex writes bytes 0 to 2
                // of the same buffer, so whichever setter runs last wins those bytes.
                this.RequestPacket.Payload.Data = StoreBytesToBuffer(this.RequestPacket.Payload.Data, 0, 8, value.Long);
            }
        }

        #endregion
    }
    #endregion

    #region Class Sim Interval Storage Message Class

    /// <summary>
    /// Information about the collected intervals by radar lane.  Used in conjunction with the volatile storage
    /// to determine use of the Cumulative Flash Profile methodology.
    ///
    /// This class is intended to be used as a permanent member and read when needed.
    /// </summary>
    public class SimIntervalStorageMsg : HDMsg
    {

        #region Constructors

        public SimIntervalStorageMsg()
        {
            this.RequestPacket.Payload.MsgID        = 106;
            this.RequestPacket.Payload.MsgSubID     = 0;
            this.RequestPacket.Payload.Access       = AccessType.read;
            // Layout: first timestamp 0-7, last timestamp 8-15, capacity 16-18, available 19-21,
            // percent used 22. That totals 23 bytes.
            this.RequestPacket.Payload.Data         = new byte[23];
        }

        #endregion

        #region Public Properties

        // Writable <3. What a shame no interface cheat exists for encapsulation outside of the library...

        public LorvoRa.Time.Timestamp FirstEntryTimestamp {
            get {
                if (this.ResponsePacket.Payload == null || this.ResponsePacket.Payload.Data == null) {
                    return null;
                }
                else {
                    byte[] timedata = new byte[8];

                    for (int i = 0; i < timedata.Length; i++) {

                        timedata[i] = this.ResponsePacket.Payload.Data[i];
                    }

                    return new Timestamp(timedata);
                }
            } set {
                // The write happens only when the buffer is longer than 8 bytes. A null value or a
                // short buffer leaves the request unchanged.
                if (value != null && this.RequestPacket.Payload != null
                    && this.RequestPacket.Payload.Data != null && this.RequestPacket.Payload.Data.Length > 8) {
                    this.RequestPacket.Payload.Data = StoreBytesToBuffer(this.RequestPacket.Payload.Data,
                        0, 8, value.Long);
                }
            }
        }

        public LorvoRa.Time.Timestamp LastEntryTimestamp {
            get {
                if (this.ResponsePacket.Payload == null || this.ResponsePacket.Payload.Data == null) {
                    return null;
                }
                else {
                    byte[] timedata = new byte[8];

                    for (int i = 0; i < timedata.Length; i++) {

                        // Reads bytes 8 to 15, so the response has to hold at least 16 bytes.
                        timedata[i] = this.ResponsePacket.Payload.Data[i + 8];
                    }

                    return new Timestamp(timedata);
                }
            } set {
                if (value != null && this.RequestPacket.Payload != null
                    && this.RequestPacket.Payload.Data != null && this.RequestPacket.Payload.Data.Length > 8) {
                    this.RequestPacket.Payload.Data = StoreBytesToBuffer(this.RequestPacket.Payload.Data,
                        8, 8, value.Long);
                }
            }
        }

        public int Capacity {
            get {
                if (this.ResponsePacket.Payload == null || this.ResponsePacket.Payload.Data == null) {
                    return 0;
                }
                else {
                    return CreateInt(this.ResponsePacket.Payload.Data, 16, 3);
                }
            } set {
                this.RequestPacket.Payload.Data = StoreBytesToBuffer(this.RequestPacket.Payload.Data, 16, 3, value);
            }
        }

        public int Available {
            get {
                if (this.ResponsePacket.Payload == null || this.ResponsePacket.Payload.Data == null) {
                    return 0;
                }
                else {
                    return CreateInt(this.ResponsePacket.Payload.Data, 19, 3);
                }
            } set {
                this.RequestPacket.Payload.Data = StoreBytesToBuffer(this.RequestPacket.Payload.Data, 19, 3, value);
            }
        }

        public int PercentUsed {
            get {
                if (this.ResponsePacket.Payload == null || this.ResponsePacket.Payload.Data == null) {
                    return 0;
                }
                else {
                    return CreateInt(this.ResponsePacket.Payload.Data, 22, 1);
                }
            } set {
                this.RequestPacket.Payload.Data = StoreBytesToBuffer(this.RequestPacket.Payload.Data, 22, 1, value);
            }
        }

        #endregion
    }

    #endregion

    #region Class Collect Sim Interval Data Message Class

    /// <summary>
    /// A target for either a "Known Good" simulation archival or a "Runtime" simulation archival.  Each instance provides
    /// access to one or the other of event records.
    /// </summary>
    public class SimulationEvents : HDMsg
    {
        #region Class Members

        private bool _validSpeed;
        private bool _negDirection;

        #endregion

        #region Constructors

        /// <summary>
        /// We cannot specifically require a subID or msgID, because we don't know what the msgID will always be.  Likewise
        /// for the subID, however, we need it to get the correct event.
        /// </summary>
        /// <param name="msgID"></param>
        public SimulationEvents(byte msgID)
        {
            this.RequestPacket.Payload.MsgID        = msgID;
            this.RequestPacket.Payload.MsgSubID     = 0;
            this.RequestPacket.Payload.Access       = AccessType.read;
            // Layout: timestamp 0-7, lane 8, range 9-10, duration 11-13, velocity 14-16,
            // classification 17, length 18-19, centroid 20-22.
            this.RequestPacket.Payload.Data         = new byte[23];
            this._validSpeed                        = true;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// A property to determine if the index which was input is a valid index
        /// or the first index "inside" the archive.
        /// </summary>
        public bool ValidEvent {
            get {
                // The device reports validity through the response sub-ID, where 1 means valid and
                // anything else means not valid.
                if (this.ResponsePacket.Payload != null && this.ResponsePacket.Payload.MsgSubID == 1) {
                    return true;
                } else {
                    return false;
                }
            } set {
                if (value) {
                    this.RequestPacket.Payload.MsgSubID = 1;
                } else {
                    this.RequestPacket.Payload.MsgSubID = 0;
                }
                // Setting validity also changes the speed-valid flag until the next Velocity_F
                // read replaces it.
                this._validSpeed = value;
            }
        }

        public LorvoRa.Time.Timestamp Timestamp {
            get {
                if (this.ResponsePacket.Payload == null || this.ResponsePacket.Payload.Data == null) {
                    return null;
                }
                else {
                    byte[] timedata = new byte[8];

                    for (int i = 0; i < timedata.Length; i++) {

                        timedata[i] = this.ResponsePacket.Payload.Data[i];
                    }

                    return new Timestamp(timedata);
                }
            } set {
                this.StoreBytesToBuffer(this.RequestPacket.Payload.Data, 0, 8, value.Long);
            }
        }

        public byte Lane {
            get {
                if (this.ResponsePacket.Payload == null || this.ResponsePacket.Payload.Data == null) {
                    return 0;
                }
                else {
                    return this.ResponsePacket.Payload.Data[8];
                }
            } set {
                this.RequestPacket.Payload.Data[8] = value;
            }
        }

        /// <summary>
        /// Range is sent in 8', but display is metric, so we base this on that metric, and the conversion from feet to meters.
        /// </summary>
        public float Range_F {
            get {
                if (this.ResponsePacket.Payload == null || this.ResponsePacket.Payload.Data == null) {
                    return 0;
                }
                else {
                    return CreateFloat(this.ResponsePacket.Payload.Data, 9, 2);
                }
            } set {
                StoreBytesToBuffer(this.RequestPacket.Payload.Data, 9, 2, value, false);
            }
        }

        /// <summary>
        /// Rounding to an integer forces it back to 8'.
        /// </summary>
        public int Range {
            get {
                // Adds 0.5 and truncates. For example, 12.5 gives 13.
                return (int)(this.Range_F + 0.5F);
            }
        }

        /// <summary>
        /// Okay just try to find a use for this one seriously.
        /// </summary>
        public float AveSpeed_d {
            get {
                return (int)(this.Range + 0.5F);
            }
        }

        /// <summary>
        /// This is the amount of time between the front and back of the vehicle.  In MS (1/1000)th of a second
        /// </summary>
        public int Duration {
            get {
                if (this.ResponsePacket.Payload == null || this.ResponsePacket.Payload.Data == null) {
                    return 0;
                }
                else {
                    return CreateInt(this.ResponsePacket.Payload.Data, 11, 3);
                }
            } set {
                this.StoreBytesToBuffer(this.RequestPacket.Payload.Data, 11, 3, value);
            }
        }

        /// <summary>
        /// This is the apparent length of the object (vehicle in the case of an event record).
        /// </summary>
        public float Length {
            get {
                // There is no null check here, unlike the other getters. The response payload and
                // data have to be present before this is read.
                return CreateFloat(this.ResponsePacket.Payload.Data, 18, 2);
            } set {
                StoreBytesToBuffer(this.RequestPacket.Payload.Data, 18, 2, value, false);
            }
        }

        /// <summary>
        /// This is the "centroid" of the object (vehicle in the case of an event record).  The center of mass.  Only used for
        /// standard "Event Records".
        /// </summary>
        public float Centroid {
            get {
                return CreateFloat(this.ResponsePacket.Payload.Data, 20, 3);
            } set {
                StoreBytesToBuffer(this.RequestPacket.Payload.Data, 20, 3, value, false);
            }
        }

        /// <summary>
        /// Values normally between -63.0 and +63.0 mph.  Anything less is impossible.  Anything more
        /// than 100mph is unlikely, as this is essentially a traffic application <g>.
        ///
        /// When error conditions appear, put the error flag in and don't do anything else with the variable,
        /// just return it.  Don't try to decode some of the error codes because they just mean the vehicle is
        /// so fast it got lost.
        /// </summary>
        public float Velocity_F {
            get {
                if (this.ResponsePacket.Payload == null || this.ResponsePacket.Payload.Data == null) {
                    return 0.0F;
                }
                else {
                    return CreateFloat(this.ResponsePacket.Payload.Data, 14, 3, ref this._validSpeed, ref this._negDirection);
                }
            } set {
                // The sign is applied from the stored direction flag, so a positive magnitude is
                // written as negative when IsDirectionNegative is true.
                StoreBytesToBuffer(this.RequestPacket.Payload.Data, 14, 3, (this._negDirection) ? -value : value, false);
            }
        }

        /// <summary>
        /// Round the floating point speed to whole integer speed.
        /// </summary>
        public int Velocity {
            get {
                // Adds 0.5 and truncates. For example, 30.6 gives 31; negative speeds round toward
                // zero.
                return (int)(this.Velocity_F + 0.5F);
            }
        }

        /// <summary>
        /// This is set to false if there is some sort of flagged error.  Otherwise, it is true (good because bad is False).
        /// </summary>
        public bool ValidSpeed {
            get {
                // Velocity_F is read first because decoding it is what refreshes the flag returned
                // here.
                float fspeed = this.Velocity_F;
                return this._validSpeed;
            }
        }

        public bool IsDirectionNegative {
            get {
                float fspeed = this.Velocity_F;
                return this._negDirection;
            } set {
                // Captures the speed under the old sign, changes the flag, then writes the speed
                // back so the stored value takes the new direction.
                float fspeed        = this.Velocity_F;
                this._negDirection  = value;
                this.Velocity_F     = fspeed;
            }
        }

        /// <summary>
        /// This is how they break out the client's counter
        /// </summary>
        public int Classification {
            get {
                if (this.ResponsePacket.Payload == null || this.ResponsePacket.Payload.Data == null) {
                    return 0;
                }
                else {
                    return CreateInt(this.ResponsePacket.Payload.Data, 17, 1);
                }
            } set {
                this.StoreBytesToBuffer(this.RequestPacket.Payload.Data, 17, 1, value);
            }
        }
        #endregion
    }

    #endregion

    #region Class Collect Sim Lane Data Message Class

    /// <summary>
    /// A target for either a "Known Good" simulation archival or a "Runtime" simulation archival.  Each instance provides
    /// access to one or the other of event records.
    /// </summary>
    public class SimulationLaneData : HDMsg
    {
        #region Class Members

        private bool _negative;
        private bool _valid;
        private string[] _dataFields;

        #endregion
        #region Constructors

        public SimulationLaneData(IntervalDataMsg.DataType type)
        {
            this.RequestPacket.Payload.MsgID = 114;
            this.RequestPacket.Payload.MsgSubID = (byte)type;
            this.RequestPacket.Payload.Access = AccessType.read;
            // This is a 245-byte request buffer, so the setters below can write the full response
            // layout, including bins from offset 33.
            this.RequestPacket.Payload.Data = new byte[245];
            this.RequestPacket.Payload.Data.Initialize();
            this.AddedTimeout = 1000;
            this._dataFields = new string[] { "Name", "Speed", "Volume", "Occupancy", "Class", "85% Speed", "Headway", "Gap" };
        }

        #endregion
        #region Public Properties - States

        /// <summary>
        /// This reflects the index of the interval that the returned data was generated from.
        /// When it is used to retrieve data from the volatile storage, this is not the same thing as got/
        /// The retrieval of volatile intervals is requested by lane number or approach number, not interval index.
        /// </summary>
        public int IndexNumber {
            get {
                if (this.ResponsePacket.Payload == null || this.ResponsePacket.Payload.Data == null) {
                    return 0;
                } else {
                    return CreateInt(this.ResponsePacket.Payload.Data, 0, 3);
                }
            } set {
                StoreBytesToBuffer(this.RequestPacket.Payload.Data, 0, 3, value);
            }
        }

        /// <summary>
        /// All interval data are specific not only to the type of interval but to the lane or approach number
        /// as well.  When retrieving by lane number or by approach number, any valid lane or approach number may be given.
        ///
        /// However, when retreiving all data for a specific interval index, the lane or approach number returned will correspond
        /// to the lane number of the whole (given the interval type) data that was returned.  This is because all interval data
        /// comes from the lane channel.  Any intervals approach data is also lane data, but the "minimum" lane number is used to
        /// signify the approach data.  Any stage data would fit into the same category, but is currently not supported.
        /// </summary>
        public int LaneOrApproachNum {
            get {
                if (this.ResponsePacket.Payload == null || this.ResponsePacket.Payload.Data == null) {
                    return 0;
                } else {
                    return CreateInt(this.ResponsePacket.Payload.Data, 3, 1);
                }
            } set {
                StoreBytesToBuffer(this.RequestPacket.Payload.Data, 3, 1, value);
            }
        }

        /// <summary>
        /// From this we get the number of seconds since 1/1/1904, the universal time type.  The timestamp
        /// holds that value in an 8-byte integer.
        /// </summary>
        public LorvoRa.Time.Timestamp Timestamp {
            get {
                if (this.ResponsePacket.Payload == null || this.ResponsePacket.Payload.Data == null) {
                    return null;
                } else {
                    int offset = 4;
                    byte[] timedata = new byte[8];

                    for (int i = 0; i < timedata.Length; i++) {
                        if (i + offset < this.ResponsePacket.Payload.Data.Length) {
                            timedata[i] = this.ResponsePacket.Payload.Data[i + offset];
                        }
                    }

                    return new Timestamp(timedata, true);
                }
            } set {
                // The write happens only when the buffer reaches past byte 12, so the 8 bytes at
                // offset 4 fit.
                if (value != null && this.RequestPacket.Payload != null
                    && this.RequestPacket.Payload.Data != null && this.RequestPacket.Payload.Data.Length > 12) {
                    this.RequestPacket.Payload.Data = StoreBytesToBuffer(this.RequestPacket.Payload.Data,
                        4, 8, value.Long);
                }
            }
        }

        /// <summary>
        /// This is the duration of the interval.  Normally, this will be set for the duration of the phase under volatile
        /// data requests as any one phase lasts for somewhere around one second.  For stored interval data, the interval duration
        /// may be set for a longer period of time, to as high as 3600 (1 hour) for a remote or for the database to it's default
        /// of 60 seconds probably for local usage.
        /// </summary>
        public int IntervalDuration {
            get {
                if (this.ResponsePacket.Payload == null || this.ResponsePacket.Payload.Data == null) {
                    return 0;
                } else {
                    return CreateInt(this.ResponsePacket.Payload.Data, 12, 2);
                }
            } set {
                this.StoreBytesToBuffer(this.RequestPacket.Payload.Data, 12, 2, value);
            }
        }

        /// <summary>
        /// The number of lanes defines the DAQ lane configuration.  Obviously, the valid lanes are between one and
        /// my highest lane number (MaxLan).  If any lanes are set to Zero, then the response does not include data
        /// for those lanes.
        /// </summary>
        public int NumberOfLanes {
            get {
                if (this.ResponsePacket.Payload == null || this.ResponsePacket.Payload.Data == null) {
                    return 0;
                } else {
                    return CreateInt(this.ResponsePacket.Payload.Data, 14, 1);
                }
            } set {
                this.StoreBytesToBuffer(this.RequestPacket.Payload.Data, 14, 1, value);
            }
        }

        /// <summary>
        /// The number of approaches defines the DAQ approach configuration.  Obviously, the valid approaches are between one and
        /// my highest approach number (MaxApp).  If any lanes are set to Zero lanes, then the response does not include data
        /// for those lanes.
        ///
        /// Since the lanes are assigned to approaches, the approach data is really an average of the lanes.  Calculated in the
        /// same way as approach and lane data is derived from traffic data from the HD sensor.  Autoname these so they don't
        /// get confused.
        /// </summary>
        public int NumberOfApproaches {
            get {
                if (this.ResponsePacket.Payload == null || this.ResponsePacket.Payload.Data == null) {
                    return 0;
                } else {
                    return CreateInt(this.ResponsePacket.Payload.Data, 15, 1);
                }
            } set {
                this.StoreBytesToBuffer(this.RequestPacket.Payload.Data, 15, 1, value);
            }
        }

        /// <summary>
        /// The average speed is given here in Miles Per Hour.  Times by 2.23693629 to get the meters/s.
        /// This value has a possible range of -2047.8 MPH to +2047.8, with a fractional part of 0.2 MPH.
        /// </summary>
        public float AveSpeed_F {
            get {
                if (this.ResponsePacket.Payload == null || this.ResponsePacket.Payload.Data == null) {
                    return 0.0F;
                } else {
                    float val = CreateFloat(this.ResponsePacket.Payload.Data, 16, 3, ref this._valid, ref this._negative);
                    if (this._negative) {
                        val *= -1.0F;
                    }
                    return val;
                }
            }
            set {
                byte[] msgdata = this.RequestPacket.Payload.Data;
                // The fraction goes into byte 18 as a count of 1/256ths. For example, 55.25 gives
                // byte 18 = 64, byte 16 = 0 and byte 17 = 55.
                msgdata[18] = (byte)((value - (int)value) * 256.0F);
                int intPart = (int)value;
                // The integer part is stored high byte first in bytes 16 and 17, the same bytes
                // the getter decodes.
                msgdata[16] = (byte)(intPart >> 8);
                msgdata[17] = (byte)(intPart & 0x00FF);
                this.RequestPacket.Payload.Data = msgdata;
            }
        }

        /// <summary>
        /// Duplication of the above, except rounded to closest integer.  Most things compare to the nearest
        /// MPH, so this is most likely to be accessed rather than the above.
        /// </summary>
        public int AveSpeed {
            get {
                float val = this.AveSpeed_F;
                if (val > 0) {
                    val += 0.5F;
                } else {
                    val -= 0.5F;
                }

                return (int)val;
            }
        }

        /// <summary>
        /// The volume, in units of vehicles.  By truncating the value we get the total number of
        /// vehicles that broke the set speed layer of any given one of the sensor fields (max of 4).
        /// </summary>
        public int Volume {
            get {
                if (this.ResponsePacket.Payload == null || this.ResponsePacket.Payload.Data == null) {
                    return 0;
                } else {
                    return CreateInt(this.ResponsePacket.Payload.Data, 19, 3);
                }
            } set {
                this.StoreBytesToBuffer(this.RequestPacket.Payload.Data, 19, 3, value);
            }
        }

        /// <summary>
        /// The average occupancy.  The occupancy as a percent is equal to the display percent.  However,
        /// the value is transmitted as a percentage * 100, so 90% is 9000 for example.  Since the max is
        /// 100%, the maximum value is 10000.
        /// </summary>
        public float AveOccupancy_F {
            get {
                if (this.ResponsePacket.Payload == null || this.ResponsePacket.Payload.Data == null) {
                    return 0.0F;
                } else {
                    return CreateFloat(this.ResponsePacket.Payload.Data, 22, 2);
                }
            } set {
                StoreBytesToBuffer(this.RequestPacket.Payload.Data, 22, 2, value, false);
            }
        }

        /// <summary>
        /// Integer form of the above, rounded.
        /// </summary>
        public int AveOccupancy {
            get {
                return (int)(this.AveOccupancy_F + 0.5F);
            }
        }

        /// <summary>
        /// Spped above which 85% of the traffic has gone.  Between -2048 and +2048 mph, with the fractional part
        /// having a range of 1/255.
        /// </summary>
        public float Speed85p_F {
            get {
                if (this.ResponsePacket.Payload == null || this.ResponsePacket.Payload.Data == null) {
                    return 0.0F;
                } else {
                    float val = CreateFloat(this.ResponsePacket.Payload.Data, 24, 3, ref this._valid, ref this._negative);
                    if (this._negative) {
                        val *= -1.0F;
                    }
                    return val;
                }
            }
            set {
                // Same layout as AveSpeed_F but at bytes 24 to 26: integer part high byte first,
                // then the fraction in 1/256ths in byte 26.
                this.RequestPacket.Payload.Data[24] = (byte)((int)value >> 8);
                this.RequestPacket.Payload.Data[25] = (byte)((int)value & 0x00FF);
                this.RequestPacket.Payload.Data[26] = (byte)((value - (int)value) * 256.0F);
            }
        }

        /// <summary>
        /// Integer value of the above.  Rounds.
        /// </summary>
        public int Speed85p {
            get {
                float val = this.Speed85p_F;
                if (val > 0) {
                    val += 0.5F;
                } else {
                    val -= 0.5F;
                }

                return (int)val;
            }
        }

        /// <summary>
        /// Headway defined as the time interval between the start signal of a device mounted at the front of a vehicle
        /// and the start signal of a similar device mounted at the front of an immediately following vehicle.
        ///
        /// Stored as milliseconds by this property, and as formatted seconds by the one below.  255 seconds max in either.
        /// </summary>
        public int Headway_M {
            get {
                if (this.ResponsePacket.Payload == null || this.ResponsePacket.Payload.Data == null) {
                    return 0;
                } else {
                    return CreateInt(this.ResponsePacket.Payload.Data, 27, 3);
                }
            } set {
                this.StoreBytesToBuffer(this.RequestPacket.Payload.Data, 27, 3, value);
            }
        }

        /// <summary>
        /// As above, except in seconds.
        /// </summary>
        public float Headway {
            get {
                return (float)((float)this.Headway_M / 1000.0F);
            }
        }

        /// <summary>
        /// Gap defined as the time interval between the end signal of a device mounted at the rear of a vehicle
        /// and the start signal of a similar device mounted at the front of an immediately following vehicle.
        ///
        /// Stored as milliseconds by this property, and as formatted seconds by the one below.  255 seconds max in either.
        /// </summary>
        public int Gap_M {
            get {
                if (this.ResponsePacket.Payload == null || this.ResponsePacket.Payload.Data == null) {
                    return 0;
                } else {
                    return CreateInt(this.ResponsePacket.Payload.Data, 30, 3);
                }
            } set {
                this.StoreBytesToBuffer(this.RequestPacket.Payload.Data, 30, 3, value);
            }
        }

        public float Gap {
            get {
                return (float)((float)this.Gap_M / 1000.0F);
            }
        }

        /// <summary>
        /// Data bins.  Each bin type can have any number of bins.  Below that, each bin is stored as 3 byte WORD.
        /// The scaling of each bin type varies.  For example, the speed bin type is saved as MPH with a precision of 0.2 MPH.
        /// </summary>
        public BinData[] BinByData {
            get {
                if (this.ResponsePacket.Payload == null || this.ResponsePacket.Payload.Data == null) {
                    return null;
                } else {
                    int offset = 33;
                    int binWidth = 3;
                    System.Collections.ArrayList binList = new System.Collections.ArrayList();                         // Because we don't know how many we will find, we have to use a dynamic array.

                    // Each bin type is scanned until we run out of message because the set is done or a termination byte is hit.
                    while (offset < this.ResponsePacket.Payload.Data.Length && this.ResponsePacket.Payload.Data[offset] > 0) {
                        int numBins = this.ResponsePacket.Payload.Data[offset + 1];
                        BinData bins = new BinData((IntervalDataMsg.BinByType)(this.ResponsePacket.Payload.Data[offset]), numBins);
                        int[] bdata = new int[numBins];

                        // For a given bin type, extract the bins, then save them and store the bin data in an object.
                        for (int i = 0; i < numBins; i++) {
                            bdata[i] = CreateInt(this.ResponsePacket.Payload.Data, offset + (i * binWidth) + 2, binWidth);
                        }

                        // Save the values into the object, add it to the list of bins, and advance the offset.
                        bins.Bins = bdata;
                        binList.Add(bins);
                        offset += (numBins * binWidth) + 2;
                    }

                    // Now the packet is exhaused.  Convert the array list into a static bin array.
                    BinData[] retVal = null;
                    if (binList.Count > 0) {
                        retVal = new BinData[binList.Count];
                        for (int i = 0; i < binList.Count; i++) {
                            retVal[i] = (BinData)binList[i];
                        }
                    }

                    return retVal;
                }
            }
            set { // String all ye see in preparation for transmission
                int offset = 33;
                int binWidth = 3;
                // Blocks are packed back to back from offset 33 in the same layout the getter
                // reads. The total, 33 plus the sum of (2 + 3*count) over all blocks, has to fit
                // in the 245-byte request buffer.
                for (int i = 0; i < value.Length; i++) {
                    this.StoreBytesToBuffer(this.RequestPacket.Payload.Data, offset, 1, (int)value[i].Type);
                    this.StoreBytesToBuffer(this.RequestPacket.Payload.Data, offset + 1, 1, value[i].Bins.Length);
                    for (int j = 0; j < value[i].Bins.Length; j++) {
                        int pos = offset + (j * binWidth) + 2;
                        this.StoreBytesToBuffer(this.RequestPacket.Payload.Data, pos, binWidth, value[i].Bins[j]);
                    }
                    // Advances past this block's header and entries so the next block starts right
                    // after it. For example, 3 bins move the offset from 33 to 44.
                    offset += (value[i].Bins.Length * binWidth) + 2;
                }
            }
        }

        #endregion
    }

    #endregion

    #region Class: Stored Index By Timestamp Message Class

    /// <summary>
    /// Information about the collected intervals by radar lane.  Used in conjunction with the volatile storage
    /// to determine use of the Cumulative Flash Profile methodology.
    ///
    /// This class is intended to be used as a permanent member and read when needed.
    /// </summary>
    public class StoredIndexByTimestampMsg : HDMsg
    {

        #region Constructors

        public StoredIndexByTimestampMsg() {
            this.RequestPacket.Payload.MsgID = 111;
            this.RequestPacket.Payload.MsgSubID = 0;
            this.RequestPacket.Payload.Access = AccessType.read;
            this.RequestPacket.Payload.Data = new byte[8];
            this.AddedTimeout = 2000;
        }

        #endregion
        #region Public Properties

        public int IntervalIndex {
            get {
                if (this.ResponsePacket.Payload == null || this.ResponsePacket.Payload.Data == null) {
                    return 0;
                } else {
                    return CreateInt(this.ResponsePacket.Payload.Data, 0, 3);
                }
            }
        }

        public LorvoRa.Time.Timestamp Timestamp {
            set {
                if (this.RequestPacket.Payload == null) {
                    return;
                }

                // Converted to universal time before storing, as in the non-volatile index
                // request.
                LorvoRa.Time.Timestamp adjusted = value.ToUniversalTime();
                this.RequestPacket.Payload.Data = StoreBytesToBuffer(this.RequestPacket.Payload.Data, 0, 8, adjusted.Long);
            }
        }

        #endregion
    }

    #endregion

    #region Class DAQ Configuration Message Class

    /// <summary>
    /// Determines the configuration of the daq.  This is the daq mode, tracker mode and sensor mode, which are a function
    /// of the capabilities and light status of the device.
    /// </summary>
    public class DAQConfigMsg : HDMsg {

        #region Constructors

        public DAQConfigMsg(AccessType access) {
            this.RequestPacket.Payload.MsgID = 196;
            this.RequestPacket.Payload.MsgSubID = 255;
            // The message always starts as a read and becomes a write only when write access is
            // passed in. Any other value leaves it as a read.
            this.RequestPacket.Payload.Access = AccessType.read;

            if (access == AccessType.write) {
                this.RequestPacket.Payload.Access = AccessType.write;
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The current (or set by the next read/write) configuration mode.
        ///
        /// 0 - DAQ OFF
        /// 1 - DAQ ON
        /// </summary>
        public int ConfigMode {
            get {
                if (this.ResponsePacket.Payload == null || this.ResponsePacket.Payload.Data == null) {
                    return 0;
                } else {
                    return CreateInt(this.ResponsePacket.Payload.Data, 0, 2);
                }
            } set {
                // The value is written only when the request buffer already holds at least 2
                // bytes. Otherwise it is dropped without an error.
                if (this.RequestPacket.Payload.Data != null && this.RequestPacket.Payload.Data.Length >= 2) {
                    this.StoreBytesToBuffer(this.RequestPacket.Payload.Data, 0, 2, value);
                }
            }
        }

        #endregion
    }

    #endregion

    #region Class Licensed Sensor Features Message Class

    /// <summary>
    /// A specialized non-standard message which is intended only for enabling access to higher-tier
    /// capabilities on sensors.
    /// </summary>
    public class LicensedSensorFeaturesWriteMsg : HDMsg {

        #region Constructors

        public LicensedSensorFeaturesWriteMsg() {
            this.RequestPacket.Payload.MsgID = 216;
            this.RequestPacket.Payload.MsgSubID = 255;
            this.RequestPacket.Payload.Access = AccessType.write;
            this.AddedTimeout = 2000;
        }

        #endregion

        #region Public Properties

        public byte[] LicenseData {
            get {
                if (this.RequestPacket.Payload == null || this.RequestPacket.Payload.Data == null) {
                    return null;
                } else {
                    // This returns the request buffer itself, not a copy.
                    return this.RequestPacket.Payload.Data;
                }
            } set {
                int len = value.Length;
                // The data is cut to at most 240 bytes. For example, a 300-byte value sends only
                // its first 240 bytes.
                if (len > 240) {
                    len = 240;
                }
                // A new array is allocated and filled, so later changes to the caller's array do
                // not alter the request.
                this.RequestPacket.Payload.Data = new byte[len];
                for (int i = 0; i < len; i++) {
                    this.RequestPacket.Payload.Data[i] = value[i];
                }
            }
        }

        #endregion
    }
    #endregion
}
