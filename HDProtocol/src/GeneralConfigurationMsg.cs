namespace HDProtocol
{
    using System;
    using System.Linq;
    
    ///<summary>
    ///Message HDLL_GEN_CONFIG.  Primarily used to get the sensor's serial number.  However, this message does have the capability of returning the sensor's orientation and label.
    ///</summary>
    public class GeneralConfigurationMsg: HDMsg
    {
        /// <summary>
        /// Values of the units byte: 0 English, 1 metric, 2 UK.
        /// </summary>
        public enum Unit { English = 0, Metric = 1, Reserved = 2 }
        /// <summary>
        /// Chosen once in the constructor from HDDriver.IsLegacy; every offset and length below
        /// depends on it, so a message built before the connection type is known keeps the wrong
        /// layout.
        /// </summary>
        private bool _isLegacy;
        /// <summary>
        /// New payload length
        /// </summary>
        private int _payloadLength = 147;
        /// <summary>
        /// Legacy payload length
        /// </summary>
        private int _legacyPayloadLength = 83;
        ///<summary>
        ///Constructor. HDMsg.
        ///</summary>
        public GeneralConfigurationMsg(HDMsg.AccessType access)
        {
            // Test for legacy unit connection
            _isLegacy = false;
            if (HDDriver.IsLegacy == true)
            {
                _isLegacy = true;
            }

            // If a legacy unit, 
            if (_isLegacy == true)
            {
                this.RequestPacket.Payload.MsgID = 0; // General config
            }
            else
            {
                // The legacy and new formats use different message IDs, so the ID must match the
                // layout picked for _isLegacy.
                this.RequestPacket.Payload.MsgID = 0x2A;
            }
            this.RequestPacket.Payload.MsgSubID = 0xFF;
            this.RequestPacket.Payload.Access = AccessType.read;

            // Determine what operation we are requesting
            if (access == AccessType.write)
            {
                this.RequestPacket.Payload.Access = AccessType.write;
                // Legacy support
                if (_isLegacy == true)
                {
                    // Only a write gets a data buffer; a read request carries no data, so the
                    // setters below must not be called on a read message.
                    this.RequestPacket.Payload.Data = new byte[_legacyPayloadLength];
                }
                // New style
                else
                {
                    this.RequestPacket.Payload.Data = new byte[_payloadLength];
                }
            }

            AddedTimeout = 1000;
        }
        ///<summary>
        ///Returns weather the sensor is using legacy message formats or not.  Set by the Constructor.
        ///</summary>
        public bool IsLegacy
        {
            get
            {
                return _isLegacy;
            }
        }
        ///<summary>
        ///Returns the expected payload length of this messge.  This length is only used in the constructor to initialize the data buffer.
        ///</summary>
        public int PayloadLength
        {
            get
            {
                if (_isLegacy == true)
                {
                    return _legacyPayloadLength;
                }

                return _payloadLength;
            }
        }
        ///<summary>
        ///Gets or Sets the sensor orientation.  This is for informational purposes only as the
        ///sensor's orientation is set by a physical pin, not requests sent over the communication interface.
        ///</summary>
        public string Orientation
        {
            get
            {
                if (ValidResponsePayload == true)
                {
                    return CreateString(ResponsePacket.Payload.Data, 0, 2);
                }
                return null;
            }
            set
            {
                // Translate the string to bytes and store it into the buffer
                StoreBytesToBuffer(RequestPacket.Payload.Data, 0, 2, value);
            }
        }
        ///<summary>
        ///Gets or Sets the 32 byte location string.
        ///</summary>
        public string Location
        {
            get
            {
                if (ValidResponsePayload == true)
                {
                    // Legacy support
                    if (_isLegacy == true)
                    {
                        return CreateString(ResponsePacket.Payload.Data, 2, 32);
                    }

                    //Convert 16 bit format to 8 bit
                    string tempString = "";
                    // The new format stores the location as 32 two-byte characters, high byte
                    // first, in bytes 2 to 65.
                    byte[] data = new byte[64];

                    // Skip the start
                    int count = 0;
                    for (int i = 2; i < 2 + 64; i++)
                    {
                        data[count++] = ResponsePacket.Payload.Data[i];
                    }

                    // Convert 16 bit to 8 bit for now
                    for (int i = 1; i < 64; i += 2)
                    {
                        int d1 = data[i];
                        int d2 = data[i - 1] << 8;
                        tempString += Convert.ToChar(d1 + d2);
                    }

                    return tempString;
                }
                return "";
            }
            set
            {
                // Legacy support
                if (_isLegacy == true)
                {
                    // Translate the string to bytes and store it into the buffer
                    StoreBytesToBuffer(RequestPacket.Payload.Data, 2, 32, value);
                }

                // New style
                else
                {
                    // Shift the input 8 bit String to fit into 16 bits
                    int count = 0;
                    // Every pair is zeroed first so a shorter string doesn't leave stale
                    // characters from an earlier value; characters past 32 are dropped.
                    for (int i = 2; i + 1 < 2 + 64; i += 2)
                    {
                        // Clear out the bytes
                        RequestPacket.Payload.Data[i] = 0;
                        RequestPacket.Payload.Data[i + 1] = 0;

                        if (count < value.Length)
                        {
                            byte data1 = (byte)(value[count] & 0xFF);
                            // Splits the UTF-16 char into high and low bytes, written high first
                            // to match the getter.
                            byte data2 = (byte)(value[count++] >> 8);

                            RequestPacket.Payload.Data[i] = data2;
                            RequestPacket.Payload.Data[i + 1] = data1;
                        }
                    }
                }
            }
        }

        ///<summary>
        ///Gets or Sets the 32 byte description string.
        ///</summary>
        public string Description
        {
            get
            {
                if (ValidResponsePayload == true)
                {
                    // Legacy support
                    if (_isLegacy == true)
                    {
                        return CreateString(ResponsePacket.Payload.Data, 34, 32);
                    }

                    //Convert 16 bit format to 8 bit
                    string tempString = "";
                    byte[] data = new byte[64];

                    // Skip the start
                    int count = 0;
                    // The description follows the location, so it sits in bytes 66 to 129 in the
                    // new format.
                    for (int i = 2 + 64; i < 2 + 128; i++)
                    {
                        data[count++] = ResponsePacket.Payload.Data[i];
                    }

                    // Convert 16 bit to 8 bit for now
                    for (int i = 1; i < 64; i += 2)
                    {
                        int d1 = data[i];
                        int d2 = data[i - 1] << 8;
                        tempString += Convert.ToChar(d1 + d2);
                    }

                    return tempString;
                }
                return "";
            }
            set
            {
                // Legacy support
                if (_isLegacy == true)
                {
                    // Translate the string to bytes and store it into the buffer
                    StoreBytesToBuffer(RequestPacket.Payload.Data, 34, 32, value);
                }
                // New style
                else
                {
                    // Shift the input 8 bit String to fit into 16 bits
                    int count = 0;
                    for (int i = 2 + 64; i + 1 < 2 + 128; i += 2)
                    {
                        // Clear out the bytes
                        RequestPacket.Payload.Data[i] = 0;
                        RequestPacket.Payload.Data[i + 1] = 0;

                        if (count < value.Length)
                        {
                            byte data1 = (byte)(value[count] & 0xFF);
                            byte data2 = (byte)(value[count++] >> 8);

                            RequestPacket.Payload.Data[i] = data2;
                            RequestPacket.Payload.Data[i + 1] = data1;
                        }
                    }
                }
            }
        }

        ///<summary>
        ///Gets or Sets the 16 byte serial number string.
        ///</summary>
        public string SerialNumber
        {
            get
            {
                if (ValidResponsePayload == true)
                {
                    // Legacy support
                    if (_isLegacy == true)
                    {
                        return CreateString(ResponsePacket.Payload.Data, 66, 16);
                    }

                    // The serial number comes after the two 64-byte strings in the new format (2 +
                    // 64 + 64 = 130) and stays 8-bit.
                    return CreateString(ResponsePacket.Payload.Data, 130, 16);

                }
                return null;
            }
            set
            {
                // Legacy support
                if (_isLegacy == true)
                {
                    // Translate the string to bytes and store it into the buffer
                    StoreBytesToBuffer(RequestPacket.Payload.Data, 66, 16, value);
                }
                // New style
                else
                {
                    // Translate the string to bytes and store it into the buffer
                    StoreBytesToBuffer(RequestPacket.Payload.Data, 130, 16, value);
                }
            }
        }

        ///<summary>
        ///Gets or Sets the units the sensor is using.  0 - English, 1 - Metric, 2 - UK
        ///</summary>
        public byte Units
        {
            get
            {
                if (ValidResponsePayload == true)
                {
                    byte tempUnit = 0;
                    // Legacy support
                    if (_isLegacy == true)
                    {
                        tempUnit = ResponsePacket.Payload.Data[82];
                    }
                    // New style
                    else
                    {
                        tempUnit = ResponsePacket.Payload.Data[146];
                    }

                    // Make sure the unit we get is valid
                    switch (tempUnit)
                    {
                        case 0x01:
                        case 0x06:
                        case 0x08:
                        case 0x0A:
                            tempUnit = 0x01;
                            break;
                        case 0x02:
                            tempUnit = 0x02;
                            break;
                        default:
                            // English
                            tempUnit = 0x00;
                            break;
                    }

                    return tempUnit;
                }
                return 0;
            }
            set
            {

                // Legacy support
                if (_isLegacy == true)
                {
                    RequestPacket.Payload.Data[82] = value;
                }
                // New style
                else
                {
                    RequestPacket.Payload.Data[146] = value;
                }
            }
        }

        ///<summary>
        ///Test method to determine if this message has a valid payload from the sensor
        ///</summary>
        public bool ValidResponsePayload
        {
            get
            {
                // A response counts as valid only when its length matches the layout in use
                // exactly; a legacy reply read with a new-format message is rejected rather than
                // misparsed.
                if ((ResponsePacket.Payload != null) &&
                    (ResponsePacket.Payload.Data != null))
                {
                    // Legacy support
                    if (_isLegacy == true)
                    {
                        if (ResponsePacket.Payload.Data.Length == _legacyPayloadLength)
                        {
                            return true;
                        }
                    }
                    // New style
                    else
                    {
                        if (ResponsePacket.Payload.Data.Length == _payloadLength)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        public override bool Communicate()
        {
            if (base.Communicate() == true)
            {
                if (RequestPacket.Payload.Access == AccessType.read)
                {
                    // Default is English
                    HDDriver.IsMetric = false;
                    HDDriver.UseUKMeasurement = false;

                    if (Units == 0x01)
                    {
                        HDDriver.IsMetric = true;
                    }
                    else if (Units == 0x02)
                    {
                        HDDriver.UseUKMeasurement = true;
                    }

                    // SerialNumber is null without a valid response; a successful Communicate is
                    // relied on here to have filled it.
                    if (SerialNumber.StartsWith("SS125"))
                    {
                        HDDriver.SensorModel = "SS125";
                    }
                    else if (SerialNumber.StartsWith("SS126"))
                    {
                        HDDriver.SensorModel = "SS126";
                    }
                }
                else if (RequestPacket.Payload.Access == AccessType.write)
                {
                    // A write takes the units from the request it sent, not the normalised getter,
                    // so only raw 1 or 2 change the flags.
                    byte tempUnit = 0;
                    // Legacy support
                    if (_isLegacy == true)
                    {
                        tempUnit = RequestPacket.Payload.Data[82];
                    }
                    // New style
                    else
                    {
                        tempUnit = RequestPacket.Payload.Data[146];
                    }

                    // Default is English
                    HDDriver.IsMetric = false;
                    HDDriver.UseUKMeasurement = false;

                    // Make sure the unit we get is valid
                    if (tempUnit == 0x01)
                    {
                        HDDriver.IsMetric = true;
                    }
                    else if (tempUnit == 0x02)
                    {
                        HDDriver.UseUKMeasurement = true;
                    }
                }
                return true;
            }
            return false;
        }
    }
}
