namespace HDProtocol
{
    using System;
    
    ///<summary>
    ///Message HDLL_LANE_INFO.  Reports on a sensor's lane configurations.
    ///</summary>
    public class LaneInformationMsg: HDMsg
    {
        /// <summary>
        /// Number of Lanes
        /// </summary>
        private int _laneCount = -1;
        ///<summary>
        ///Constructor. HDMsg.
        ///</summary>
        public LaneInformationMsg(AccessType access)
        {
            _laneCount = -1;
            RequestPacket.Payload.MsgID = 0x02;
            RequestPacket.Payload.MsgSubID = 0xFF;
            RequestPacket.Payload.Access = AccessType.read;

            // Determine what operation we are requesting
            if (access == AccessType.write)
            {
                RequestPacket.Payload.Access = AccessType.write;
            }

            AddedTimeout = 1000;
        }
        ///<summary>
        ///Gets or Sets the number of configured lanes in the message.
        ///</summary>
        public byte ConfiguredLanes
        {
            get
            {
                if ((ResponsePacket.Payload == null) ||
                    (ResponsePacket.Payload.Data == null))
                {
                    return 0;
                }

                return ResponsePacket.Payload.Data[0];
            }
            set
            {
                // Make sure we have the appropriate size available
                if ((RequestPacket.Payload.Data == null) ||
                    (RequestPacket.Payload.Data.Length < 2))
                {
                    // Lane State + Lane Description + Lane Direction
                    // 1 byte + 8 bytes + 1 byte = 10 bytes for each Lane
                    // Plus 1 byte each for Configured and Active Lanes
                    RequestPacket.Payload.Data = new byte[2 + value * 10];
                }

                RequestPacket.Payload.Data[0] = value;
            }
        }
        ///<summary>
        ///Gets or Sets the number of active lanes in the message.
        ///</summary>
        public byte ActiveLanes
        {
            get
            {
                if ((ResponsePacket.Payload == null) ||
                    (ResponsePacket.Payload.Data == null))
                {
                    return 0;
                }

                return ResponsePacket.Payload.Data[1];
            }
            set
            {
                // Make sure we have the appropriate size available
                if ((RequestPacket.Payload.Data == null) ||
                    (RequestPacket.Payload.Data.Length < 2))
                {
                    // Lane State + Lane Description + Lane Direction
                    // 1 byte + 8 bytes + 1 byte = 10 bytes for each Lane
                    // Plus 1 byte each for Configured and Active Lanes
                    RequestPacket.Payload.Data = new byte[2 + value * 10];
                }
                RequestPacket.Payload.Data[1] = value;
            }
        }

        ///<summary>
        ///Gets or Sets the number of lanes to be reported on in the message.
        ///</summary>
        public byte LaneCount
        {
            get
            {
                if (ResponsePacket.Payload == null)
                {
                    // Valid lane counts are 0 to 22; without a response an unset count reads as 0.
                    if ((_laneCount < 0) || (_laneCount > 22))
                    {
                        return 0;
                    }
                }

                if ((_laneCount < 0) || (_laneCount > 22))
                {
                    // Check to see if the response packet contains
                    // the correct Lane Count, not just the stored value.
                    if ((ResponsePacket.Payload.MsgSubID > 0) &&
                        (ResponsePacket.Payload.MsgSubID <= 22))
                    {
                        _laneCount = ResponsePacket.Payload.MsgSubID;
                        return (byte)_laneCount;
                    }
                    else
                    {
                        return 0;
                    }
                }

                return (byte)_laneCount;
            }
            set
            {
                // A byte is never below 0; anything over 22 is clamped to 22 rather than rejected.
                if ((value < 0) || (value > 22))
                {
                    value = 22;
                }

                // Make sure we have the appropriate size
                if ((RequestPacket.Payload.Data == null) ||
                    (RequestPacket.Payload.Data.Length < 2))
                {
                    // Lane State + Lane Description + Lane Direction
                    // 1 byte + 8 bytes + 1 byte = 10 bytes for each Lane
                    // Plus 1 byte each for Configured and Active Lanes
                    RequestPacket.Payload.Data = new byte[2 + value * 10];
                }
                // The count goes into both MsgSubID and the cache, so a later read uses the
                // requested count instead of the reply's.
                _laneCount = RequestPacket.Payload.MsgSubID = value;
            }
        }
        ///<summary>
        ///Gets or Sets the lane information for each lane in the message.
        ///</summary>
        public LaneInformation[] Lanes
        {
            get
            {
                if ((ResponsePacket.Payload == null) ||
                    (ResponsePacket.Payload.Data == null))
                {
                    return null;
                }

                LaneInformation[] lanes = new LaneInformation[LaneCount];
                for (int i = 0; i < LaneCount; i++)
                {
                    lanes[i] = new LaneInformation();
                }

                for (int i = 0; i < LaneCount; i++)
                {
                    // Each lane takes 10 bytes after the two count bytes: state, 8 description
                    // bytes, direction; lane 1 sits at 12, 13 to 20 and 21.
                    int stateOffset = 2 + i * 10; // Lane State
                    int descOffset = 3 + i * 10; // Lane Description
                    int dirOffset = 11 + i * 10; // Lane Direction

                    // A short reply stops the loop, leaving later lanes as default objects with a
                    // null description.
                    if ((stateOffset >= ResponsePacket.Payload.Data.Length) ||
                        (descOffset >= ResponsePacket.Payload.Data.Length) ||
                        (dirOffset >= ResponsePacket.Payload.Data.Length))
                    {
                        // Exit now or we will get an Exception error
                        break;
                    }

                    lanes[i].State = ResponsePacket.Payload.Data[stateOffset];
                    int direction = ResponsePacket.Payload.Data[dirOffset];
                    // 1 is left and 2 is both; any other code reads as right.
                    if (direction == 1)
                    {
                        lanes[i].Direction = 'L';
                    }
                    else if (direction == 2)
                    {
                        lanes[i].Direction = 'B';
                    }
                    else
                    {
                        lanes[i].Direction = 'R';
                    }
                    lanes[i].Description = CreateString(ResponsePacket.Payload.Data, descOffset, 8);
                }

                return lanes;
            }
            set
            {
                // Make sure we have the appropriate size
                // Lane State + Lane Description + Lane Direction
                // 1 byte + 8 bytes + 1 byte = 10 bytes for each Lane
                // Plus 1 byte each for Configured and Active Lanes
                LaneCount = (byte)value.Length;
                // Replaced even if ConfiguredLanes or ActiveLanes was set before, so those values
                // are overwritten here.
                RequestPacket.Payload.Data = new byte[2 + LaneCount * 10];

                RequestPacket.Payload.Data[0] = LaneCount;

                // Set up the active lane size
                int activeLaneSize = 0;
                for (int i = 0; i < LaneCount; i++)
                {
                    int stateOffset = 2 + i * 10; // Lane State
                    int descOffset = 3 + i * 10; // Lane Description
                    int dirOffset = 11 + i * 10; // Lane Direction

                    // States 0 and 3 are counted as active in byte 1.
                    if ((value[i].State == 0) || (value[i].State == 3))
                    {
                        activeLaneSize++;
                    }

                    if ((stateOffset >= RequestPacket.Payload.Data.Length) ||
                        (descOffset >= RequestPacket.Payload.Data.Length) ||
                        (dirOffset >= RequestPacket.Payload.Data.Length))
                    {
                        // Exit now or we will get an Exception error
                        break;
                    }

                    StoreBytesToBuffer(RequestPacket.Payload.Data, stateOffset, 1, value[i].State);

                    // Copy at most 8 characters, the rest will be left as nulls
                    string tempString = "";
                    string description = value[i].Description;
                    // Description must not be null; it is cut to 8 characters and the rest of the
                    // field stays zero.
                    for (int j = 0; (j < description.Length) && (j < 8) && (tempString.Length < 8); j++)
                    {
                        tempString += (char)(description[j]);
                    }
                    StoreBytesToBuffer(RequestPacket.Payload.Data, descOffset, 8, tempString);

                    int direction = 0;
                    if (value[i].Direction == 'L')
                    {
                        direction = 1;
                    }
                    else if (value[i].Direction == 'B')
                    {
                        direction = 2;
                    }
                    RequestPacket.Payload.Data[dirOffset] = (byte)direction;
                }

                RequestPacket.Payload.Data[1] = (byte)activeLaneSize;
            }
        }
    }
    ///<summary>
    ///Simple object for providing lane information.
    ///</summary>
    public class LaneInformation
    {
        int _state; // HDConstants.LANE_xxx
        char _direction; // L (left), R (right)
        string _description;

        /// <summary>
        /// Constructor
        /// </summary>
        public LaneInformation() { }

        ///<summary>
        ///Gets or Sets the optional lane description
        ///</summary>
        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
            }
        }
        ///<summary>
        ///Gets or Sets the lane direction
        ///</summary>
        public char Direction
        {
            get
            {
                return _direction;
            }
            set
            {
                _direction = value;
            }
        }
        ///<summary>
        ///Gets or Sets the lane state (active, inactive, excluded).  Should be HDConstants.LANE_xxx type.
        ///</summary>
        public int State
        {
            get
            {
                return _state;
            }
            set
            {
                _state = value;
            }
        }
    }
}
