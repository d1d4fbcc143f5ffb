/*
 * Keeps a bounded, oldest-first history of numeric error codes, each with a one-byte id and a
 * timestamp, and turns each code into translated text for display. ErrorLog holds the records in a
 * fixed-size array plus a separate count. Adding to a full log shifts every record down one slot,
 * and resizing through MaxLogSz keeps the newest records. Every getter formats through
 * ErrorLogEntry.EntryAsString, which creates a CommErrors and calls ErrorToString, so all display
 * text comes from that one switch. Bad indexes and empty logs give an empty string or null instead
 * of an exception.
 */
using System;

using LorvoRa;
using LorvoRa.Time;
using SSMHDLanguage;



namespace HDProtocol
{    
    /// <summary>
    /// One log record: a code that selects its message in CommErrors, a one-byte id and the time it
    /// was logged; the fields are public, so any copy can be changed without an accessor.
    /// </summary>
    public struct ErrorLogEntry
    {
        /// <summary>
        /// Printed as a number right-aligned in 3 columns, which fits every byte value from 0 to
        /// 255 without widening the line.
        /// </summary>
        public byte _id;
        /// <summary>
        /// Printed right-aligned in a 5-wide column; string.Format alignment pads but never
        /// truncates, so a code of 6 or more characters, such as 123456 or -12345, widens that line
        /// instead of being cut.
        /// </summary>
        public Int32 _code;
        /// <summary>
        /// Holds a reference, so several entries built from the same Timestamp object share that
        /// one object.
        /// </summary>
        public Timestamp _timestamp;

        /// <summary>
        /// Entry is a value type, so copying it into the log array copies the code, id and
        /// timestamp reference together.
        /// </summary>
        public ErrorLogEntry(Int32 code, byte id, Timestamp stamp)
        {
            _code = code;
            _id = id;
            // A null stamp is replaced by a fresh Timestamp so EntryAsString can always format the
            // time without a null check.
            if (null != stamp)
            {
                // The caller's object is stored directly, not duplicated.
                _timestamp = stamp;
            }
            else
            {
                _timestamp = new Timestamp();
            }
        }

        /// <summary>
        /// Columns are timestamp, code right-aligned in 5, id right-aligned in 3, then the readable
        /// message for the code.
        /// </summary>
        public string EntryAsString()
        {
            // A new CommErrors is built per call only to reach ErrorToString; it keeps no state
            // between entries.
            CommErrors error = new CommErrors();
            // Example: code 7 with id 3 gives the timestamp string, then "    7" in the 5-wide
            // column and "  3" in the 3-wide column, then the translated UPGRADE_CRC_ERROR text.
            // Fixed runs of spaces separate the fields.
            return string.Format("   {0}      {1, 5}     {2, 3}     {3}", _timestamp.TimestampString(), _code.ToString(), _id.ToString(), error.ErrorToString(_code));
        }
    }

    /// <summary>
    /// Bounded log kept oldest first: index 0 is the oldest retained entry, index NumEntries - 1
    /// the newest.
    /// </summary>
    public class ErrorLog
    {
        /// <summary>
        /// Capacity; after the constructor or the MaxLogSz setter it always equals
        /// _entryArr.Length, because both set the two together.
        /// </summary>
        int _maxSz;
        /// <summary>
        /// Count of live entries packed from index 0 with no gaps; slots at or past this index hold
        /// stale or default values that no getter reads.
        /// </summary>
        int _numEntries;
        /// <summary>
        /// No wrap-around start index is kept, so the oldest entry is always at slot 0; this is why
        /// an add on a full log has to shift the whole array.
        /// </summary>
        ErrorLogEntry[] _entryArr;

        /// <summary>
        /// Capacity falls back to 255 unless maxEntries is in 1..999; zero, negative or 1000 and up
        /// all give 255.
        /// </summary>
        public ErrorLog(int maxEntries)
        {
            _maxSz = 255;
            if (maxEntries > 0 && maxEntries < 1000)
            {
                _maxSz = maxEntries;
            }

            _numEntries = 0;

            // Allocated once at full capacity, so adds before the log fills never reallocate.
            _entryArr = new ErrorLogEntry[_maxSz];
        }

        /// <summary>
        /// Capacity can change at run time; when shrinking below the current count the newest
        /// entries are kept.
        /// </summary>
        public int MaxLogSz
        {
            get { return _maxSz; }

            // The setter does not apply the constructor's 1..999 range; the value given is used
            // directly as the new array length.
            set
            {
                // With an empty log only the backing array and capacity are replaced, as there
                // are no entries to keep.
                if (_numEntries == 0)
                {
                    // Any stale entries left behind by ClearErrorLog are discarded with the old
                    // array.
                    _entryArr = new ErrorLogEntry[value];
                    _maxSz = value;
                }
                else
                {                    
                    // i is reused as the read index in both copy loops and then as the write index
                    // when copying back.
                    int i = 0;
                    ErrorLogEntry[] tempArr;
                   
                    // Shrinking keeps the last value entries, for example 10 entries resized to 4
                    // keeps old indexes 6 to 9 as 0 to 3.
                    if (value < _numEntries)
                    {
                        tempArr = new ErrorLogEntry[value];
                        int j = 0;
                        // Start index skips the oldest entries so the newest value of them fill
                        // the new array.
                        i = _numEntries - value;
                        for ( ; i < _numEntries; i++)
                        {
                            // j counts up from 0 while i walks the tail, so tempArr ends up
                            // exactly value long and completely filled.
                            tempArr[j++] = _entryArr[i];
                        }
                        // The count drops to the new capacity; a value of 0 takes the loop zero
                        // times and leaves an empty log.
                        _numEntries = value;
                    }
                    else
                    {
                        // Growing, or resizing to the current count, copies every entry in order.
                        tempArr = new ErrorLogEntry[_numEntries];
                        i = 0;
                        for (; i < _numEntries; i++)
                        {
                            tempArr[i] = _entryArr[i];
                        }
                    }

                    // The backing array is rebuilt at the new size and the saved entries are
                    // copied back starting at index 0.
                    _entryArr = new ErrorLogEntry[value];
                    // Capacity and array length are updated together so they stay equal.
                    _maxSz = value;

                    i = 0;
                    // tempArr.Length is the kept count in both branches: value when shrinking, the
                    // unchanged _numEntries otherwise, which is at most value. The copy-back
                    // therefore never runs past the new array.
                    for (;i < tempArr.Length; i++)
                    {
                        _entryArr[i] = tempArr[i];
                    }
                    
                }                
            }
        }

        /// <summary>
        /// Valid indexes for GetEntry and GetRangeOfEntries are 0 to NumEntries - 1; the count
        /// never exceeds MaxLogSz.
        /// </summary>
        public int NumEntries
        {
            get { return _numEntries; }
        }

        /// <summary>
        /// Only the count is reset; old entries stay in the array but are out of range for every
        /// getter and get overwritten by later adds.
        /// </summary>
        public void ClearErrorLog()
        {
            // Capacity and the backing array are left as they are, so the next add writes to slot
            // 0.
            _numEntries = 0;
        }
    
        /// <summary>
        /// When full, every entry shifts down one place, dropping the oldest, and the new one goes
        /// last; each add on a full log costs O(capacity).
        /// </summary>
        public void AddEntry(ErrorLogEntry entry)
        {
            // Worked case: capacity 3 holding A, B, C; adding D shifts the contents to B, C and
            // then writes D last, giving B, C, D with the count still 3.
            if (_numEntries >= _maxSz)
            {
                // Clamps the count in case it was left above the capacity, so the shift and
                // last-slot write stay in bounds.
                _numEntries = _maxSz;

                // The copy runs forward from the low end, so each slot is read before it is
                // overwritten.
                for (int j = 0; j < _numEntries - 1; j++)
                {
                    _entryArr[j] = _entryArr[j + 1];
                }
                // The count stays at capacity, so NumEntries never grows past MaxLogSz.
                _entryArr[_numEntries - 1] = entry;
            }
            else
            {
                // Not full, so the entry goes into the first free slot and the count then grows by
                // one.
                _entryArr[_numEntries] = entry;
                _numEntries++;
            }

        }
    
        /// <summary>
        /// Builds the entry with the struct constructor's null-stamp rule, then takes the same full
        /// or not-full path as the other overload.
        /// </summary>
        public void AddEntry(Int32 code, byte id, Timestamp stamp)
        {
            ErrorLogEntry entry = new ErrorLogEntry(code, id, stamp);
            this.AddEntry(entry);
        }

        /// <summary>
        /// Out-of-range indexes give an empty string, not an exception.
        /// </summary>
        public string GetEntry(int index)
        {
            // On an empty log every index fails this test, because _numEntries is 0.
            if(index >= 0 && index < _numEntries)
            {
                // Formatting happens on each call, so the text reflects the entry's fields as they
                // are at that moment.
                return _entryArr[index].EntryAsString();
            }
            // A real entry always starts with the format's leading spaces, so an empty result can
            // only mean the index was out of range.
            return "";
        }

        /// <summary>
        /// Both bounds are inclusive and may come in either order; 5,2 returns entries 2 to 5, four
        /// strings.
        /// </summary>
        public string[] GetRangeOfEntries(int first, int last)
        {           
            // Returns null when either bound is negative or not below NumEntries, including on an
            // empty log.
            if (first >= 0 && last >= 0 && first < _numEntries && last < _numEntries)
            {
                // Swapping the bounds makes the copy below always run upward from the lower index.
                if (first > last)
                {
                    Int32 temp = first;
                    first = last;
                    last = temp;
                }

                // Inclusive count: first 3 and last 3 give 3 - 3 + 1 = 1 string, and the largest
                // range, 0 to NumEntries - 1, gives NumEntries strings.
                int entries = last - first + 1;
                
                string[] errArr = new string[entries];

                for (int i = 0; i < entries; i++)
                {
                    // Element 0 of the result is the entry at the lower bound, so output keeps log
                    // order, oldest first.
                    errArr[i] = _entryArr[first + i].EntryAsString();
                }
                // The array is a fresh snapshot of strings; later adds or clears do not change it.
                return errArr;
            }
            return null;
        }

        /// <summary>
        /// An empty log gives null, not an empty array, so callers must check for null.
        /// </summary>
        public string[] GetAllEntries()
        {
            // Tests the count, not the array, so a cleared log returns null even though old
            // entries are still in the array.
            if (_numEntries > 0)
            {
                string[] errArr = new string[_numEntries];
                for (int i = 0; i < _numEntries; i++)
                {
                    // Result index matches log index, so element 0 is the oldest retained entry
                    // and the last element is the newest.
                    errArr[i] = _entryArr[i].EntryAsString();
                }
                return errArr;
            }
           // Same null-on-empty rule as GetRangeOfEntries, so callers of either method must check
           // for null.
           return null;
        }

    }

    /// <summary>
    /// Holds the last error code and message counters, and maps device, driver, link and virtual
    /// sensor codes to localized text.
    /// </summary>
    public class CommErrors
    {
        /// <summary>
        /// Changed only by the constructor and the LastError setter; LastErrorString reads it on
        /// every access.
        /// </summary>
        private Int32 _lastErrorCode;
        /// <summary>
        /// Counter with a public setter; nothing in this class increments it, so it only holds what
        /// callers assign.
        /// </summary>
        private Int32 _totalMessages;
        /// <summary>
        /// Counter with a public setter; like TotalMessages, it holds only what callers assign.
        /// </summary>
        private Int32 _errorCount;

        // Device Error codes
        public const Int32 SUCCESS = 0;
        /// <summary>
        /// Device codes are numbered 1 up in steps of one; the switch matches 0 to 50 by these
        /// names rather than by literal numbers.
        /// </summary>
        public const Int32 DATA_SIZE_ERROR = 1;
        public const Int32 BODY_CRC_ERROR = 2;
        public const Int32 READ_ONLY_ERROR = 3;
        public const Int32 UPGRADE_NOT_STARTED_ERROR = 4;
        public const Int32 SEQUENCE_ORDER_ERROR = 5;
        public const Int32 UPGRADE_SIZE_ERROR = 6;
        public const Int32 UPGRADE_CRC_ERROR = 7;
        public const Int32 UPGRADE_DSP_ONE_PACKET_ERROR = 8;
        public const Int32 UPGRADE_FPAA_UNABLE_TO_PROGRAM = 9;
        public const Int32 UPGRADE_CONFIG_SIZE_ERROR = 10;
        public const Int32 CONFIG_SAVE_ERROR = 11;
        public const Int32 INVALID_DDS_REG_ADDR = 12;
        public const Int32 INVALID_PLL_REG_ADDR = 13;
        public const Int32 PGA_GAIN_ERROR = 14;
        public const Int32 INTERVAL_INDEX_DOESNT_EXIST_ERROR = 15;
        public const Int32 INTERVAL_LANE_DOESNT_EXIST_ERROR = 16;
        public const Int32 INTERVAL_DATA_ACCESS_ERROR = 17;
        public const Int32 CHIRP_VALUE_OUT_OF_RANGE_ERROR = 18;
        public const Int32 INVALID_DATA_PUSH_STATE = 19;
        public const Int32 RTC_SET_ERROR = 20;
        public const Int32 SYS_TIME_STAMP_SYNCH_ERR0R = 21;
        public const Int32 INTERVAL_DATA_ERASE_ERROR = 22;
        public const Int32 FLASH_BUSY_ERROR = 23;
        public const Int32 INVALID_COM_PROTOCOL_STATE = 24;
        public const Int32 TOO_MANY_APPROACHES_TO_WRITE_ERROR = 25;
        public const Int32 TOO_MANY_LANES_TO_WRITE_ERROR = 26;
        public const Int32 RESULT_MAX_NUM_ANTENNA_ERROR = 27;
        public const Int32 RADAR_CHANNEL_OUT_OF_RANGE = 28;
        public const Int32 SENSOR_INVALID_ID_ERR = 29;
        public const Int32 LANE_CONFIG_AUTO_LANES_WRITE_ERR = 30;
        public const Int32 NUM_LANES_DIFFERENT_ERROR = 31;
        public const Int32 TOO_MANY_SAMP_REQUESTED_ERROR = 32;
        public const Int32 INVALID_BAUD_RATE_ERROR = 33;
        public const Int32 RESULT_NUM_RESULTS = 34;
        public const Int32 ADDRESS_OUT_OF_RANGE = 35;
        public const Int32 INTERVAL_TIME_OUT_OF_RANGE = 36;
        public const Int32 UPGRADE_FIRMWARE_SIZE_ERROR = 37;
        public const Int32 INCORRECT_PAYLOAD_SIZE_ERROR = 38;
        public const Int32 EXP_MOD_WRITE_ERROR = 39;
        public const Int32 NO_REPLAY_HARDWARE_ERROR = 40;
        public const Int32 INVALID_PARAMETER_ERROR = 41;
        public const Int32 INVALID_NUM_CLASSES_ERROR = 42;
        public const Int32 UNKNOWN_MSG_SUB_ID_ERROR = 43;
        public const Int32 RESULT_WRITE_ONLY_ERROR = 44;
        public const Int32 RESULT_READ_WRITE_FLAG_ERROR = 45;
        public const Int32 PWD_PROTECTION_ALREADY_ENABLED = 46;
        public const Int32 PWD_PROTECTION_NOT_ENABLED_LOGIN = 47;
        public const Int32 PWD_PROTECTION_ALREADY_LOGGED_IN = 48;
        public const Int32 PWD_PROTECTION_NOT_LOGGED_IN = 49;
        public const Int32 PWD_PROTECTION_NO_MATCH_ERROR = 50;
        public const Int32 LICENSING_SERIAL_NUM_MISMATCH = 51;
        public const Int32 FEATURE_NOT_LICENSED = 52;
        public const Int32 EXCEEDS_FEATURE_LICENSE = 53;
        public const Int32 LANE_OUTSIDE_BEAM_AREA = 54;
        public const Int32 LANES_REQUESTED_NOT_CONFIGURED = 55;
        public const Int32 NUMLANES_DOES_NOT_MATCH_SUBID = 56;
        public const Int32 LANE_CONFLICTS_CANNOT_BE_RESOLVED = 57;
        public const Int32 CANNOT_EXCEED_MAX_ALLOWED_ACTIVE_LANES = 58;
        public const Int32 VALUE_ALREADY_WRITTEN_ERROR = 59;
        public const Int32 WRITE_RF_HW_INFO_ERROR = 60;
        public const Int32 TXCVR_REQUIRES_V300_OR_LATER = 61;

        // HD Object error codes
        public const Int32 HD_CONNECTION_ESTABLISHED = 400;
        /// <summary>
        /// The HD object codes (400, then 500 to 506) are matched in the switch by literal number
        /// and get an "HD ERROR: " prefix.
        /// </summary>
        public const Int32 HD_INVALID_COMM_SETTINGS = 500;
        public const Int32 HD_INVALID_ENTRY_PT_INPUT = 501;
        public const Int32 HD_INVALID_ENTRY_PT_OUTPUT = 502;
        public const Int32 HD_INVALID_MESSAGE_RESULT = 503;
        public const Int32 HD_INVALID_PACKET_HEADER = 504;
        public const Int32 HD_INVALID_PACKET_PAYLOAD = 505;
        public const Int32 HD_RESPONSE_OUT_OF_SYNC = 506;
  
        // SolbeFen error codes
        public const Int32 WXERR_SERIALPORT_CLOSED = 1000;
        /// <summary>
        /// Codes 1000 to 1021 are matched by literal number and, apart from 1014, get a "WXERROR: "
        /// prefix.
        /// </summary>
        public const Int32 WXERR_RXBUFFER_TOOSMALL = 1001;
        public const Int32 WXERR_SERIALPORT_TIMEOUT = 1002;
        public const Int32 WXERR_BUFFER_DATA_OVERWRITE = 1003;
        public const Int32 WXERR_NO_RESPONSE = 1004;
        public const Int32 WXERR_PARTIAL_HEADER = 1005;
        public const Int32 WXERR_UNEXPECTED_HEADER = 1006;
        public const Int32 WXERR_CHECKSUM_ERROR = 1007;
        public const Int32 WXERR_PARTIAL_PAYLOAD = 1008;
        public const Int32 WXERR_PAYLOAD_ERROR = 1009;
        public const Int32 WXERR_RECONNECT_FAILURE = 1010;
        public const Int32 WXERR_REDETECT_FAILURE = 1011;
        public const Int32 WXERR_UPLOAD_FAILURE = 1012;
        public const Int32 WXERR_COMMAND_INIT_FAILURE = 1013;
        public const Int32 WXERR_COMMAND_NOT_PUSHED = 1014;
        public const Int32 WXERR_FAILURE = 1015;
        public const Int32 WXERR_INVALID = 1016;
        public const Int32 WXERR_PROTECTED_ERROR = 1017;
        public const Int32 WXERR_NETWORKPORT_CLOSED = 1018;
        public const Int32 WXERR_NETWORKPORT_TIMEOUT = 1019;
        public const Int32 WXERR_NETWORKPORT_ERROR = 1020;
        public const Int32 WXERR_SERIALPORT_UNAVAILABLE = 1021;
        
        // Virtual sensor errors
        public const Int32 HD_SIMULATE_REPLAYINVALID = 1100;
        /// <summary>
        /// Virtual sensor codes start at 1100, and their messages carry no prefix.
        /// </summary>
        public const Int32 HD_SIMULATE_STOREFILE = 1101;
        public const Int32 HD_SIMULATE_NOLANES_DEFINED = 1102;
        public const Int32 HD_SIMULATE_NORESPONSE = 1103;
        public const Int32 HD_SIMULATE_WRONGVERSION = 1104;
        public const Int32 HD_SIMULATE_INVALIDFILE = 1105;
        public const Int32 HD_SIMULATE_WRONGID = 1106;
        public const Int32 HD_SIMULATE_FILECREATION = 1107;
        public const Int32 HD_SIMULATE_FILEINUSE = 1108;

        /// <summary>
        /// A new instance starts with LastError 0, which ErrorToString reads as the Success
        /// message.
        /// </summary>
        public CommErrors()
        {
            _lastErrorCode = 0;
            _totalMessages = 0;
            _errorCount = 0;
        }

        /// <summary>
        /// A plain stored value; setting it does not change ErrorCount or TotalMessages.
        /// </summary>
        public Int32 LastError
        {
            get { return _lastErrorCode; }
            set { _lastErrorCode = value; }
        }

        /// <summary>
        /// Computed again on every read from the current LastError, so it follows later changes
        /// without being stored.
        /// </summary>
        public string LastErrorString
        {
            get { return this.ErrorToString(_lastErrorCode); }
        }

        public Int32 TotalMessages
        {
            get { return _totalMessages; }
            set { _totalMessages = value; }
        }

        public Int32 ErrorCount
        {
            get { return _errorCount; }
            set { _errorCount = value; }
        }   
    
        /// <summary>
        /// Every message passes through SSMHDStrings.STR for translation; a code with no case gives
        /// "Undefined error code." rather than an empty string.
        /// </summary>
        public string ErrorToString(Int32 error)
        {
            // This start value is overwritten by every branch, including default, so it is never
            // returned as is.
            string errStr = "";

            // C# rejects duplicate case labels, so a new literal case that repeats an existing
            // code, or equals a named constant's value, fails to build.
            switch (error)
            {
                // Cases up to 50 use the named constants, so renumbering a constant moves its
                // message with it.
                case SUCCESS:
                    errStr = SSMHDStrings.STR("Success");
                    break;
                case DATA_SIZE_ERROR:
                    errStr = SSMHDStrings.STR("Invalid data size on message.");
                    break;
                case BODY_CRC_ERROR:
                    errStr = SSMHDStrings.STR("Invalid CRC on message body.");
                    break;
                case READ_ONLY_ERROR:
                    errStr = SSMHDStrings.STR("Issued command is read only.");
                    break;
                case UPGRADE_NOT_STARTED_ERROR:
                    errStr = SSMHDStrings.STR("Failure starting upgrade.");
                    break;
                case SEQUENCE_ORDER_ERROR:
                    errStr = SSMHDStrings.STR("Invalid sequence order.");
                    break;
                case UPGRADE_SIZE_ERROR:
                    errStr = SSMHDStrings.STR("Invalid message size for upgrade.");
                    break;
                case UPGRADE_CRC_ERROR:
                    errStr = SSMHDStrings.STR("Invalid CRC on upgrade request.");
                    break;
                case UPGRADE_DSP_ONE_PACKET_ERROR:
                    errStr = SSMHDStrings.STR("Failure upgrading DSP one packet.");
                    break;
                case UPGRADE_FPAA_UNABLE_TO_PROGRAM:
                    errStr = SSMHDStrings.STR("Failure upgrading FPAA.");
                    break;
                case UPGRADE_CONFIG_SIZE_ERROR:
                    errStr = SSMHDStrings.STR("Invalid upgrade config size.");
                    break;
                case CONFIG_SAVE_ERROR:
                    errStr = SSMHDStrings.STR("Failure to save configuration.");
                    break;
                case INVALID_DDS_REG_ADDR:
                    errStr = SSMHDStrings.STR("Invalid DDS register address.");
                    break;
                case INVALID_PLL_REG_ADDR:
                    errStr = SSMHDStrings.STR("Invalid PLL register address.");
                    break;
                case PGA_GAIN_ERROR:
                    errStr = SSMHDStrings.STR("PGA gain failure.");
                    break;
                case INTERVAL_INDEX_DOESNT_EXIST_ERROR:
                    errStr = SSMHDStrings.STR("Interval index does not exist.");
                    break;
                case INTERVAL_LANE_DOESNT_EXIST_ERROR:
                    errStr = SSMHDStrings.STR("Interval lane/approach does not exist.");
                    break;
                case INTERVAL_DATA_ACCESS_ERROR:
                    errStr = SSMHDStrings.STR("Failure to access the requested interval");
                    break;
                case CHIRP_VALUE_OUT_OF_RANGE_ERROR:
                    errStr = SSMHDStrings.STR("Chirp value out of range.");
                    break;
                case INVALID_DATA_PUSH_STATE:
                    errStr = SSMHDStrings.STR("Invalid data push state");
                    break;
                case RTC_SET_ERROR:
                    errStr = SSMHDStrings.STR("RTC set error");
                    break;
                case SYS_TIME_STAMP_SYNCH_ERR0R:
                    errStr = SSMHDStrings.STR("Timestamp synchronization failure");
                    break;
                case INTERVAL_DATA_ERASE_ERROR:
                    errStr = SSMHDStrings.STR("Failure to erase interval data.");
                    break;
                case FLASH_BUSY_ERROR:
                    errStr = SSMHDStrings.STR("Flash busy, retry.");
                    break;
                case INVALID_COM_PROTOCOL_STATE:
                    errStr = SSMHDStrings.STR("Invalid comm protocol state.");
                    break;
                case TOO_MANY_APPROACHES_TO_WRITE_ERROR:
                    errStr = SSMHDStrings.STR("Number of approaches exceeds max.");
                    break;
                case TOO_MANY_LANES_TO_WRITE_ERROR:
                    errStr = SSMHDStrings.STR("Number of lanes exceeds max.");
                    break;
                case RESULT_MAX_NUM_ANTENNA_ERROR:
                    errStr = SSMHDStrings.STR("Max number of antennas error.");
                    break;
                case RADAR_CHANNEL_OUT_OF_RANGE:
                    errStr = SSMHDStrings.STR("Radar channel out of range error.");
                    break;
                case SENSOR_INVALID_ID_ERR:
                    errStr = SSMHDStrings.STR("Invalid sensor ID");
                    break;
                case LANE_CONFIG_AUTO_LANES_WRITE_ERR:
                    errStr = SSMHDStrings.STR("Auto config lane write error.");
                    break;
                case NUM_LANES_DIFFERENT_ERROR:
                    errStr = SSMHDStrings.STR("Number of lanes mismatch.");
                    break;
                case TOO_MANY_SAMP_REQUESTED_ERROR:
                    errStr = SSMHDStrings.STR("Request exceeded max samples.");
                    break;
                case INVALID_BAUD_RATE_ERROR:
                    errStr = SSMHDStrings.STR("Invalid baud rate.");
                    break;
                case RESULT_NUM_RESULTS:
                    errStr = SSMHDStrings.STR("Max Error Result returned.");
                    break;
                case ADDRESS_OUT_OF_RANGE:
                    errStr = SSMHDStrings.STR("Memory address out of range!");
                    break;
                case INTERVAL_TIME_OUT_OF_RANGE:
                    errStr = SSMHDStrings.STR("Requested Interval Time is out of range!");
                    break;
                case UPGRADE_FIRMWARE_SIZE_ERROR:
                    errStr = SSMHDStrings.STR("Invalid Firmware upgrade size!");
                    break;
                case INCORRECT_PAYLOAD_SIZE_ERROR:
                    errStr = SSMHDStrings.STR("Incorrect payload size!");
                    break;
                case EXP_MOD_WRITE_ERROR:
                    errStr = SSMHDStrings.STR("Exp Mod write error!");
                    break;
                case NO_REPLAY_HARDWARE_ERROR:
                    errStr = SSMHDStrings.STR("No Replay hardware installed!");
                    break;
                case INVALID_PARAMETER_ERROR:
                    errStr = SSMHDStrings.STR("Invalid Parameter!");
                    break;
                case INVALID_NUM_CLASSES_ERROR:
                    errStr = SSMHDStrings.STR("Invalid number of classes!");
                    break;
                case UNKNOWN_MSG_SUB_ID_ERROR:
                    errStr = SSMHDStrings.STR("Unknown message sub id!");
                    break;
                case RESULT_WRITE_ONLY_ERROR:
                    errStr = SSMHDStrings.STR("Write only error!");
                    break;
                case RESULT_READ_WRITE_FLAG_ERROR:
                    errStr = SSMHDStrings.STR("Read/Write flag error!");
                    break;
                case PWD_PROTECTION_ALREADY_ENABLED:
                    errStr = SSMHDStrings.STR("Password protection already enabled!");
                    break;
                case PWD_PROTECTION_NOT_ENABLED_LOGIN:
                    errStr = SSMHDStrings.STR("Failed to logon! Password protection not enabled!");
                    break;
                case PWD_PROTECTION_ALREADY_LOGGED_IN:
                    errStr = SSMHDStrings.STR("Already logged in!");
                    break;
                case PWD_PROTECTION_NOT_LOGGED_IN:
                    errStr = SSMHDStrings.STR("Not logged in!");
                    break;
                case PWD_PROTECTION_NO_MATCH_ERROR:
                    errStr = SSMHDStrings.STR("Invalid password!");
                    break;
                // From here cases use raw numbers, so they must be kept in step with the named
                // constants above.
                case 400:
                    // The prefix and the message are translated separately and joined, so each
                    // string needs its own translation entry.
                    errStr = SSMHDStrings.STR("HD ERROR: ") + SSMHDStrings.STR("***HD CONNECTION ESTABLISHED***");
                    break;
                case 500:
                    errStr = SSMHDStrings.STR("HD ERROR: ") + SSMHDStrings.STR("Invalid serSettings object");
                    break;
                case 501:
                    errStr = SSMHDStrings.STR("HD ERROR: ") + SSMHDStrings.STR("Invalid entry point input");
                    break;
                case 502:
                    errStr = SSMHDStrings.STR("HD ERROR: ") + SSMHDStrings.STR("Invalid entry point output");
                    break;
                case 503:
                    errStr = SSMHDStrings.STR("HD ERROR: ") + SSMHDStrings.STR("Invalid message result");
                    break;
                case 504:
                    errStr = SSMHDStrings.STR("HD ERROR: ") + SSMHDStrings.STR("Invalid packet header");
                    break;
                case 505:
                    errStr = SSMHDStrings.STR("HD ERROR: ") + SSMHDStrings.STR("Invalid packet payload");
                    break;
                case 506:
                    errStr = SSMHDStrings.STR("HD ERROR: ") + SSMHDStrings.STR("Response packet out of sync with request");
                    break;
                case 1000:
                    errStr = SSMHDStrings.STR("WXERROR: ") + SSMHDStrings.STR("Serial port closed");
                    break;
                case 1001:
                    errStr = SSMHDStrings.STR("WXERROR: ") + SSMHDStrings.STR("Rx buffer too small");
                    break;
                case 1002:
                    errStr = SSMHDStrings.STR("WXERROR: ") + SSMHDStrings.STR("Serial port timeout");
                    break;   
                case 1003:
                    errStr = SSMHDStrings.STR("WXERROR: ") + SSMHDStrings.STR("Buffered data overwritten");
                    break;
                case 1004:
                    errStr = SSMHDStrings.STR("WXERROR: ") + SSMHDStrings.STR("No response");
                    break;
                case 1005:
                    errStr = SSMHDStrings.STR("WXERROR: ") + SSMHDStrings.STR("Partial header");
                    break;
                case 1006:
                    errStr = SSMHDStrings.STR("WXERROR: ") + SSMHDStrings.STR("Unexpected header");
                    break;
                case 1007:
                    errStr = SSMHDStrings.STR("WXERROR: ") + SSMHDStrings.STR("Checksum error");
                    break;
                case 1008:
                    errStr = SSMHDStrings.STR("WXERROR: ") + SSMHDStrings.STR("Partial payload");
                    break;
                case 1009:
                    errStr = SSMHDStrings.STR("WXERROR: ") + SSMHDStrings.STR("Payload error");
                    break;
                case 1010:
                    errStr = SSMHDStrings.STR("WXERROR: ") + SSMHDStrings.STR("Reconnect failure");
                    break;
                case 1011:
                    errStr = SSMHDStrings.STR("WXERROR: ") + SSMHDStrings.STR("Re-detect failure");
                    break;
                case 1012:
                    errStr = SSMHDStrings.STR("WXERROR: ") + SSMHDStrings.STR("Upload failure");
                    break;
                case 1013:
                    errStr = SSMHDStrings.STR("WXERROR: ") + SSMHDStrings.STR("Command init failure");
                    break;
                // This code alone has no "WXERROR" prefix.
                case 1014:
                    errStr = SSMHDStrings.STR("Command not pushed");
                    break;
                case 1015:
                    errStr = SSMHDStrings.STR("WXERROR: ") + SSMHDStrings.STR("Failure");
                    break;
                case 1016:
                    errStr = SSMHDStrings.STR("WXERROR: ") + SSMHDStrings.STR("Invalid command or operation");
                    break;
                case 1017:
                    errStr = SSMHDStrings.STR("WXERROR: ") + SSMHDStrings.STR("Protected command or operation");
                    break;
                case 1018:
                    errStr = SSMHDStrings.STR("WXERROR: ") + SSMHDStrings.STR("Network port is closed");
                    break;
                case 1019:
                    errStr = SSMHDStrings.STR("WXERROR: ") + SSMHDStrings.STR("Network port timeout");
                    break;
                case 1020:
                    errStr = SSMHDStrings.STR("WXERROR: ") + SSMHDStrings.STR("Network port error");
                    break;
                case 1021:
                    errStr = SSMHDStrings.STR("WXERROR: ") + SSMHDStrings.STR("Serial port unavailable");
                    break;
                // Virtual Sensor error messages
                case 1100:
                    // Virtual sensor messages, like the default, are single translated strings
                    // with no prefix.
                    errStr = SSMHDStrings.STR("Replay unavailable in virtual sensor mode");
                    break;
                case 1101:
                    errStr = SSMHDStrings.STR("Failed to save virtual data to file");
                    break;
                case 1102:
                    errStr = SSMHDStrings.STR("There are no defined lanes");
                    break;
                case 1104:
                    errStr = SSMHDStrings.STR("Selected virtual sensor file is not supported. Select/create new file.");
                    break;
                case 1105:
                    errStr = SSMHDStrings.STR("Not a valid virtual sensor file");
                    break;
                case 1106:
                    errStr = SSMHDStrings.STR("Trying to connect with incorrect sensor subnet or id");
                    break;
                case 1107:
                    errStr = SSMHDStrings.STR("Unable to create virtual sensor file.");
                    break;
                case 1108:
                    errStr = SSMHDStrings.STR("Virtual sensor file being used by another process.");
                    break;

                // Other codes
                case 9999:
                    // 9999 lies outside every named range and has no constant in this class.
                    errStr = SSMHDStrings.STR("No response from sensor");
                    break;
                
                default:
                    errStr = SSMHDStrings.STR("Undefined error code.");
                    break;

            }

            // Callers always get the result of a SSMHDStrings.STR call, because every branch,
            // including default, assigns one.
            return errStr;
        }
    } 


    
}
