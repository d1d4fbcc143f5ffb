/*
 * Builds the configuration request for message ID 3 and decodes its reply. DataConfigurationMsg
 * maps fixed byte offsets to typed properties: a 2-byte interval at 0, the mode byte at 2, three
 * 6-byte push slots at 3, 9 and 15, and two 2-byte loop values at 21 and 23. Getters read
 * ResponsePacket data and return 0, off or null when no reply data exists. Setters write into
 * RequestPacket data only when the buffer is long enough. DataPushConfiguration converts one
 * 6-byte slot to and from typed fields, and SensorId packs a subnet and a 16-bit id into the
 * slot's last three bytes.
 */
using System;

namespace HDProtocol
{
    /// <summary>
    /// Used to push events over serial port.
    /// </summary>
    public class DataConfigurationMsg : HDMsg
    {

        #region IntervalModeEnum
        /// <summary>
        /// The numeric values match the wire byte at payload offset 2.
        /// </summary>
        public enum IntervalModeValue
        {
            off = 0,
            loop = 1,
            fill_once = 2,
            /// <summary>
            /// The aliases share numbers with the first three names, so the switches below treat
            /// Disabled, WrapAround and StopOnFull exactly like off, loop and fill_once.
            /// </summary>
            Disabled = off, WrapAround = loop, StopOnFull = fill_once
        }
        #endregion

        #region Constructor
        /// <summary>
        /// The constructor never allocates Data. Each setter checks the buffer length and does
        /// nothing if it is too short, so the caller must supply a 25-byte buffer before writing.
        /// </summary>
        public DataConfigurationMsg(AccessType access)
        {
            // Message ID 3 with sub-ID 255 selects this configuration block in the request
            // payload.
            this.RequestPacket.Payload.MsgID = 3;
            this.RequestPacket.Payload.MsgSubID = 255;
            // Access starts as read, so any AccessType value other than write produces a read
            // request.
            this.RequestPacket.Payload.Access = AccessType.read;

            if (access == AccessType.write)
            {
                this.RequestPacket.Payload.Access = AccessType.write;
            }
        }
        #endregion

        #region Attributes
        #region DataInterval
        /// <summary>
        /// The getter hands the first two reply bytes to CreateInt. Without reply data it returns
        /// 0, which looks the same as a real interval of 0.
        /// </summary>
        public Int32 DataInterval
        {
            get
            {
                if (this.ResponsePacket.Payload != null && this.ResponsePacket.Payload.Data != null)
                    return CreateInt(this.ResponsePacket.Payload.Data, 0, 2);
                else
                    return 0;
            }
            set
            {
                // A buffer needs at least 2 bytes before offset 0 can take a 2-byte value.
                // Otherwise the assignment is dropped without any error.
                if (this.RequestPacket.Payload.Data != null && this.RequestPacket.Payload.Data.Length >= 2)
                    StoreBytesToBuffer(this.RequestPacket.Payload.Data, 0, 2, value);
            }
        }
        #endregion
        #region IntervalMode
        public IntervalModeValue IntervalMode
        {
            get
            {
                // Unknown mode bytes, like missing data, read as off.
                if (this.ResponsePacket.Payload != null && this.ResponsePacket.Payload.Data != null && this.ResponsePacket.Payload.Data.Length > 2)
                {
                    // The case values are the same numbers as the enum members, so decoding is a
                    // direct byte-to-member map.
                    switch (this.ResponsePacket.Payload.Data[2])
                    {
                        case 0:
                            return IntervalModeValue.off;
                        case 1:
                            return IntervalModeValue.loop;
                        case 2:
                            return IntervalModeValue.fill_once;
                        default:
                            return IntervalModeValue.off;
                    }
                }
                else
                    return IntervalModeValue.off;
            }
            set
            {
                // Index 2 is the third byte, hence the length of at least 3. A shorter or missing
                // buffer silently ignores the assignment.
                if (this.RequestPacket.Payload.Data != null && this.RequestPacket.Payload.Data.Length >= 3)
                {
                    switch (value)
                    {
                        case IntervalModeValue.off:
                            this.RequestPacket.Payload.Data[2] = 0;
                            break;
                        case IntervalModeValue.loop:
                            this.RequestPacket.Payload.Data[2] = 1;
                            break;
                        case IntervalModeValue.fill_once:
                            this.RequestPacket.Payload.Data[2] = 2;
                            break;
                        // A value cast from an out-of-range number, such as (IntervalModeValue)7,
                        // reaches this branch and leaves byte 2 unchanged.
                        default:
                            break;
                    }
                }
            }
        }
        #endregion
        #region EventPushCFG
        /// <summary>
        /// Each push configuration takes 6 bytes: event at offset 3, interval at 9, presence at 15.
        /// </summary>
        public DataPushConfiguration EventPushCFG
        {
            // Each read builds a new DataPushConfiguration from the reply bytes. Changing the
            // returned object does not touch the message; it must be assigned to the setter to
            // reach the request.
            get
            {
                if (ResponsePacket.Payload != null && ResponsePacket.Payload.Data != null)
                {
                    // The defaults set by this constructor are overwritten when PushConfig is
                    // assigned below, because the setter decodes all six bytes.
                    DataPushConfiguration dpCFG = new DataPushConfiguration();
                    byte[] pushConfig = new byte[6];

                    for (int i = 0; i < pushConfig.Length; i++)
                    {
                        // There is no length check, so a reply shorter than the field end throws.
                        pushConfig[i] = ResponsePacket.Payload.Data[i + 3];
                    }
                    // The object ends up holding the port, format, push flag and sensor id decoded
                    // from reply bytes 3 through 8.
                    dpCFG.PushConfig = pushConfig;
                    return dpCFG;
                }
                else
                    return null;
            }
            set
            {
                // A null value throws. The length check allows a buffer exactly i+3 long, one byte
                // short of the index written, so a very short buffer can still throw.
                for (int i = 0; i < value.PushConfig.Length; i++)
                {
                    if (i < 6 && this.RequestPacket.Payload.Data != null && this.RequestPacket.Payload.Data.Length >= i + 3)
                        RequestPacket.Payload.Data[i + 3] = value.PushConfig[i];
                    else
                        break;
                }
            }
        }
        #endregion
        #region IntervalPushCFG
        /// <summary>
        /// Same decoding as EventPushCFG, but for the slot at reply bytes 9 through 14, and with
        /// the same fresh-object rule on read.
        /// </summary>
        public DataPushConfiguration IntervalPushCFG
        {
            get
            {
                if (ResponsePacket.Payload != null && ResponsePacket.Payload.Data != null)
                {
                    DataPushConfiguration dpCFG = new DataPushConfiguration();
                    byte[] pushConfig = new byte[6];

                    for (int i = 0; i < pushConfig.Length; i++)
                    {
                        pushConfig[i] = ResponsePacket.Payload.Data[i + 9];
                    }
                    dpCFG.PushConfig = pushConfig;
                    return dpCFG;
                }
                else
                    return null;
            }
            set
            {
                // Writes request bytes 9 through 14 using the same stop-at-six rule as the event
                // slot.
                for (int i = 0; i < value.PushConfig.Length; i++)
                {
                    if (i < 6 && this.RequestPacket.Payload.Data != null && this.RequestPacket.Payload.Data.Length >= i + 9)
                        RequestPacket.Payload.Data[i + 9] = value.PushConfig[i];
                    else
                        break;
                }
            }
        }
        #endregion
        #region PresencePushCFG
        /// <summary>
        /// The third and last push slot, covering bytes 15 through 20, read and written with the
        /// same pattern as the other two.
        /// </summary>
        public DataPushConfiguration PresencePushCFG
        {
            get
            {
                if (ResponsePacket.Payload != null && ResponsePacket.Payload.Data != null)
                {
                    DataPushConfiguration dpCFG = new DataPushConfiguration();
                    byte[] pushConfig = new byte[6];

                    for (int i = 0; i < pushConfig.Length; i++)
                    {
                        pushConfig[i] = ResponsePacket.Payload.Data[i + 15];
                    }
                    dpCFG.PushConfig = pushConfig;
                    return dpCFG;
                }
                else
                    return null;
            }
            set
            {
                for (int i = 0; i < value.PushConfig.Length; i++)
                {
                    // The writes stop at index 20, the last byte before LoopSeparation starts at
                    // 21.
                    if (i < 6 && this.RequestPacket.Payload.Data != null && this.RequestPacket.Payload.Data.Length >= i + 15)
                        RequestPacket.Payload.Data[i + 15] = value.PushConfig[i];
                    else
                        break;
                }
            }
        }
        #endregion
        #region LoopSeparation
        public int LoopSeparation
        {
            get
            {
                if (this.ResponsePacket.Payload != null && this.ResponsePacket.Payload.Data != null)
                {
                    // The reply field spans bytes 21 and 22. The returned int is derived from the
                    // float produced here.
                    float temp = CreateFloat(this.ResponsePacket.Payload.Data, 21, 2);
                    // Turns the 2-byte value back into 8.8 fixed point. For example, 2.5 becomes
                    // (2<<8)+128 = 640.
                    return ((int)temp << 8) + (int)((temp - (int)temp) * 256);
                }
                else
                    return 0;
            }
            set
            {
                // The setter writes the raw int, so the caller passes the 8.8 value that the
                // getter returns.
                if (this.RequestPacket.Payload.Data != null && this.RequestPacket.Payload.Data.Length >= 23)
                    StoreBytesToBuffer(this.RequestPacket.Payload.Data, 21, 2, value);
            }
        }
        #endregion
        #region LoopSize
        public int LoopSize
        {
            get
            {
                if (this.ResponsePacket.Payload != null && this.ResponsePacket.Payload.Data != null)
                {
                    float temp = CreateFloat(this.ResponsePacket.Payload.Data, 23, 2);
                    // Same 8.8 packing as LoopSeparation, at offset 23.
                    return ((int)temp << 8) + (int)((temp - (int)temp) * 256);
                }
                else
                    return 0;
            }
            set
            {
                // Offset 23 plus 2 bytes ends at 25, the end of the whole layout. This is the only
                // setter that needs the full buffer.
                if (this.RequestPacket.Payload.Data != null && this.RequestPacket.Payload.Data.Length >= 25)
                    StoreBytesToBuffer(this.RequestPacket.Payload.Data, 23, 2, value);
            }
        }
        #endregion
        #endregion
    }

    /// <summary>
    /// Used by the DataConfigurationMsg class.
    /// </summary>
    public class DataPushConfiguration
    {
        #region PortEnum
        /// <summary>
        /// The numbers are not written to the wire directly. PushConfig maps rs232 to byte 1 and
        /// everything else to 0, which matches these values.
        /// </summary>
        public enum port
        {
            rs485 = 0,
            rs232 = 1
        }
        #endregion
        #region FormatEnum
        /// <summary>
        /// Each value equals the format byte stored at index 1 of a push slot, as the PushConfig
        /// switches show.
        /// </summary>
        public enum format
        {
            Z1 = 0,
            Z0_Simple = 1,
            Z0_Multidrop = 2,
            RTMS = 3,
            Z1_Variable = 4,
            Z4_Presence = 5,
            Z4_2Loop = 6,
            Z4_1Loop = 7,
            Z4_2LoopPulsed = 8,
            Z4_1LoopPulsed = 9,
            Z4_1LoopSpeed = 10,
            Z1_AllCentroidEvents = 11,
            Z1_ActiveCentroidEvents = 12,
            Z1_UnboundCentroidEvents = 13,
            /// <summary>
            /// These aliases reuse the numbers above. A switch case on the primary name therefore
            /// also catches the alias, and the getter needs no extra cases.
            /// </summary>
            HD = Z1, HD_INTERVAL = Z1_Variable, SS105_SIMPLE = Z0_Simple, SS105_MULTIDROP = Z0_Multidrop,
            Z4_PRESENCE = Z4_Presence, Z4 = Z4_2Loop, Z4_1_LOOP = Z4_1Loop, Z4_PULSED = Z4_2LoopPulsed,
            Z4_1_LOOP_PULSED = Z4_1LoopPulsed, Z4_1_LOOP_SPEED = Z4_1LoopSpeed, Z1_ALL_ALIGNMENT = Z1_AllCentroidEvents,
            Z1_ACTIVE_ALIGNMENT = Z1_ActiveCentroidEvents, Z1_UNBOUND_ALIGNMENT = Z1_UnboundCentroidEvents
        }
        #endregion

        #region Constructor
        /// <summary>
        /// With these defaults, a fresh object's PushConfig is 1, 4, 0, 0, 1, 2: RS-232, format 4,
        /// push off, and the default SensorId bytes.
        /// </summary>
        public DataPushConfiguration()
        {
            _outputPort = port.rs232;
            _dataFormat = format.Z1_Variable;
            _pushEnabled = false;
            _sensorId = new SensorId();
        }
        #endregion

        #region Attributes
        private port _outputPort;
        private format _dataFormat;
        private bool _pushEnabled;
        private SensorId _sensorId;
        #region OutputPort
        public port OutputPort
        {
            get
            {
                return _outputPort;
            }
            set
            {
                _outputPort = value;
            }
        }
        #endregion
        #region DataFormat
        public format DataFormat
        {
            get
            {
                return _dataFormat;
            }
            set
            {
                _dataFormat = value;
            }
        }
        #endregion
        #region PushEnabled
        public bool PushEnabled
        {
            get
            {
                return _pushEnabled;
            }
            set
            {
                _pushEnabled = value;
            }
        }
        #endregion
        #region PushReturnId
        /// <summary>
        /// The getter returns the stored object itself, so changes made through it show up in the
        /// next PushConfig read.
        /// </summary>
        public SensorId PushReturnId
        {
            get
            {
                return _sensorId;
            }
            set
            {
                _sensorId = value;
            }
        }
        #endregion
        #region PushConfig
        /// <summary>
        /// The layout is port, format, push flag, then 3 sensor-id bytes, matching the 6-byte slots
        /// in DataConfigurationMsg.
        /// </summary>
        public byte[] PushConfig
        {
            get
            {
                // The slot is rebuilt from the fields on every read, so the returned array can be
                // changed without affecting this object.
                byte[] arr = new byte[6];

                byte OutPort = 0;
                // Wire value 1 means RS-232. Any other value maps to RS-485 when decoding.
                if (_outputPort == port.rs232)
                    OutPort = 1;

                byte Format = 0;
                // A format cast from a number outside this list matches no case, so Format stays 0
                // and the slot is encoded as Z1.
                switch (_dataFormat)
                {
                    case format.Z1:
                        Format = 0;
                        break;
                    case format.Z0_Simple:
                        Format = 1;
                        break;
                    case format.Z0_Multidrop:
                        Format = 2;
                        break;
                    case format.RTMS:
                        Format = 3;
                        break;
                    case format.Z1_Variable:
                        Format = 4;
                        break;
                    case format.Z4_Presence:
                        Format = 5;
                        break;
                    case format.Z4_2Loop:
                        Format = 6;
                        break;
                    case format.Z4_1Loop:
                        Format = 7;
                        break;
                    case format.Z4_2LoopPulsed:
                        Format = 8;
                        break;
                    case format.Z4_1LoopPulsed:
                        Format = 9;
                        break;
                    case format.Z4_1LoopSpeed:
                        Format = 10;
                        break;
                    case format.Z1_AllCentroidEvents:
                        Format = 11;
                        break;
                    case format.Z1_ActiveCentroidEvents:
                        Format = 12;
                        break;
                    case format.Z1_UnboundCentroidEvents:
                        Format = 13;
                        break;
                }

                byte push = 0;
                // Push enabled is sent as exactly 1 and disabled as 0.
                if (_pushEnabled)
                    push = 1;

                arr[0] = OutPort;
                arr[1] = Format;
                arr[2] = push;

                // DataPush always returns three bytes, subnet then id high byte then id low byte,
                // which fill indexes 3 to 5.
                byte[] sensorArr = _sensorId.DataPush;
                arr[3] = sensorArr[0];
                arr[4] = sensorArr[1];
                arr[5] = sensorArr[2];

                return arr;
            }
            set
            {
                byte temp = 0;

                // Only byte 1 decodes to rs232. For example, both 0 and 7 decode to rs485.
                if (value[0] == 1)
                    _outputPort = port.rs232;
                else
                    _outputPort = port.rs485;


                temp = value[1];
                // Unknown format bytes leave the previous format in place.
                switch (temp)
                {
                    case 0:
                        _dataFormat = format.Z1;
                        break;
                    case 1:
                        _dataFormat = format.Z0_Simple;
                        break;
                    case 2:
                        _dataFormat = format.Z0_Multidrop;
                        break;
                    case 3:
                        _dataFormat = format.RTMS;
                        break;
                    case 4:
                        _dataFormat = format.Z1_Variable;
                        break;
                    case 5:
                        _dataFormat = format.Z4_Presence;
                        break;
                    case 6:
                        _dataFormat = format.Z4_2Loop;
                        break;
                    case 7:
                        _dataFormat = format.Z4_1Loop;
                        break;
                    case 8:
                        _dataFormat = format.Z4_2LoopPulsed;
                        break;
                    case 9:
                        _dataFormat = format.Z4_1LoopPulsed;
                        break;
                    case 10:
                        _dataFormat = format.Z4_1LoopSpeed;
                        break;
                    case 11:
                        _dataFormat = format.Z1_AllCentroidEvents;
                        break;
                    case 12:
                        _dataFormat = format.Z1_ActiveCentroidEvents;
                        break;
                    case 13:
                        _dataFormat = format.Z1_UnboundCentroidEvents;
                        break;
                }

                // Only the value 1 enables push. A byte of 2 or 255 reads as disabled.
                if (value[2] == 1)
                    _pushEnabled = true;
                else
                    _pushEnabled = false;

                // The three sensor bytes go into a separate 3-byte array, because
                // SensorId.DataPush accepts only an array of exactly that length.
                byte[] data = new byte[3];
                data[0] = value[3];
                data[1] = value[4];
                data[2] = value[5];
                // Needs a 6-byte array. A shorter one throws on the sensor bytes.
                _sensorId.DataPush = data;
            }
        }
        #endregion
        #endregion
    }

    /// <summary>
    /// A subnet byte and a 16-bit id. The default id 258 is sent as bytes 0x01 0x02.
    /// </summary>
    public class SensorId
    {
        /// <summary>
        /// Holds the subnet value sent first in the three-byte form.
        /// </summary>
        private byte _subnet;
        /// <summary>
        /// Holds the id, kept within 0 to 65535 by the Id setter and by the DataPush setter.
        /// </summary>
        private Int32 _id;

        public SensorId()
        {
            _subnet = 0;
            // 258 is 0x0102, which gives the high byte 1 and the low byte 2.
            _id = 258;
        }

        #region Subnet
        public byte Subnet
        {
            get
            {
                return _subnet;
            }
            set
            {
                _subnet = value;
            }
        }
        #endregion
        #region Id
        public Int32 Id
        {
            get
            {
                return _id;
            }
            set
            {
                // Keeps only the low 16 bits, because DataPush sends two id bytes.
                _id = value & 0xFFFF;
            }
        }
        #endregion
        #region DataPush
        public byte[] DataPush
        {
            get
            {
                byte[] arr = new byte[3];

                // Masking a byte with 0xFF changes nothing, so byte 0 is simply the subnet.
                arr[0] = (byte)(_subnet & 0xFF);
                // The id is sent high byte first. For example, id 0x1234 gives 0x12 at index 1 and
                // 0x34 at index 2.
                arr[1] = (byte)((_id & 0xFF00) >> 8);
                arr[2] = (byte)(_id & 0xFF);

                return arr;
            }
            set
            {
                // Arrays of any length other than 3 are ignored silently.
                if (value.Length == 3)
                {
                    _subnet = value[0];
                    // This reverses the getter's packing. The bytes 0x12 and 0x34 rebuild 0x1234,
                    // and the largest possible result is 65535.
                    _id = (value[1] << 8) + value[2];
                }
            }
        }
        #endregion
    }
}
