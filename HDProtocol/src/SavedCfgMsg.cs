namespace HDProtocol
{
    ///<summary>
    ///Message HDLL_SAVED_CFG_MSG.  This message is used for getting/setting the lane configuration.  Mainly used to optimize setup.
    ///</summary>
    public class SavedCfgMsg: HDMsg
    {
        ///<summary>
        ///Constructor. HDMsg.
        ///</summary>
        public SavedCfgMsg(AccessType access)
        {
            RequestPacket.Payload.MsgID = 0x0C;
            RequestPacket.Payload.MsgSubID = 0x00;
            RequestPacket.Payload.Access = AccessType.read;

            // Determine what operation we are requesting
            if (access == AccessType.write)
            {
                RequestPacket.Payload.Access = AccessType.write;
            }

            AddedTimeout = 1000;
        }
        ///<summary>
        ///Gets or Sets an entire array of bin types for the configuration.
        ///</summary>
        public BinType[] CfgArr
        {
            get
            {
                // 250 range bins; bins not covered by any lane stay at the enum's default value.
                BinType[] cfgArr = new BinType[250];

                // Clear it out
                cfgArr.Initialize();

                int numLanes = NumLanes;

                if (numLanes > 0)
                {
                    for (int i = 0; i < numLanes; i++)
                    {
                        // Fractional ranges are rounded to the nearest bin, so 12.5 gives bin 13.
                        int near = (int)(LanesArr[i]._nearRange + 0.5);
                        int far = (int)(LanesArr[i]._farRange + 0.5);

                        // Set the whole ZOZ for the lane
                        BinType state = BinType.undefined;
                        switch (LanesArr[i]._state)
                        {
                            case LaneState.active:
                                state = BinType.sLane;
                                break;
                            case LaneState.inactive:
                                state = BinType.inactive;
                                break;
                            case LaneState.excluded:
                                state = BinType.excluded;
                                break;

                        }

                        // Lanes whose rounded bounds fall outside 0 to 249 or are reversed are
                        // skipped and leave no bins set.
                        if ((near >= 0) && (far < 250) && (near <= far))
                        {
                            for (int j = near; j <= far; j++)
                            {
                                cfgArr[j] = state;
                            }

                            // Now set the boundaries
                            if (state != BinType.excluded)
                            {
                                cfgArr[near] = BinType.boundary;
                                cfgArr[far] = BinType.boundary;
                            }
                        }
                    }
                }

                return cfgArr;
            }
            set
            {

                // Room for 30 zones of 6 bytes each.
                byte[] configBytes = new byte[180];

                BinType prevBin = BinType.undefined;
                BinType currentBin = BinType.undefined;
                BinType nextBin = BinType.undefined;
                int zSt = -1;
                int numLanes = 0;
                int range = 0;
                int dataIndex = 0;

                int bcLen = value.Length - 1;

                for (range = 0; range <= bcLen; range++)
                {
                    prevBin = currentBin;
                    currentBin = value[range];
                    nextBin = BinType.undefined;
                    if (range < bcLen)
                    {
                        nextBin = value[range + 1];
                    }

                    // A boundary, or the first bin of an excluded run, opens a zone when none is
                    // open, else closes one from zSt to this bin.
                    if ((currentBin == BinType.boundary) ||
                        ((currentBin == BinType.excluded) && (prevBin != BinType.excluded)))
                    {
                        if (zSt == -1)
                        {
                            // this starts a new sequence
                            zSt = range;
                        }
                        else
                        { // this ends an existing sequence
                            numLanes++;
                            configBytes[dataIndex++] = (byte)zSt;
                            configBytes[dataIndex++] = 0; // clear the high byte, not being used
                            configBytes[dataIndex++] = (byte)range;
                            configBytes[dataIndex++] = 0; // clear the high byte, not being used
                            // The zone's state comes from the bin just before the closing one: 1
                            // for inactive, otherwise 0.
                            if (prevBin == BinType.inactive)
                            {
                                configBytes[dataIndex++] = 1;
                            }
                            else
                            {
                                configBytes[dataIndex++] = 0; // default code is active lane
                            }
                            configBytes[dataIndex++] = 0; // always 0
                            zSt = -1;

                            if (currentBin == BinType.excluded)
                            {
                                // reset the beginning to start the next zone
                                // if we already have the next bin type we can do it now
                                // otherwise we'll just set it to the start of the next segment
                                // and come around when we have current equal to that start
                                // for the loop to complete
                                switch (prevBin)
                                {
                                    case BinType.sLane:
                                    case BinType.inactive:
                                    case BinType.aLane:
                                    case BinType.boundary:
                                        // After an excluded run starts right behind a closed lane,
                                        // the next zone begins at the following bin and that bin
                                        // is skipped.
                                        zSt = range = range + 1;
                                        continue;
                                    default:
                                        break;
                                }
                            }

                            // A boundary shared by two adjacent lanes both closes the one and
                            // opens the next.
                            if ((nextBin == BinType.sLane) ||
                                (nextBin == BinType.aLane) ||
                                (nextBin == BinType.inactive))
                            {
                                zSt = range;
                            }
                        }
                    }
                    else if ((currentBin == BinType.excluded) && (nextBin != BinType.excluded))
                    {
                        if (zSt == -1)
                        { // this starts a new sequence
                            zSt = range;
                        }
                        else
                        { // this ends an existing sequence
                            numLanes++;
                            configBytes[dataIndex++] = (byte)zSt;
                            configBytes[dataIndex++] = 0; // clear the high byte, not being used
                            configBytes[dataIndex++] = (byte)range;
                            configBytes[dataIndex++] = 0; // clear the high byte, not being used
                            configBytes[dataIndex++] = 2;
                            configBytes[dataIndex++] = 0; // always 0
                            zSt = -1;

                            // reset the beginning to start the next zone
                            // if we already have the next bin type we can do it now
                            // otherwise we'll just set it to the start of the next segment
                            // and come around when we have current equal to that start
                            // for the loop to complete
                            if ((nextBin == BinType.sLane) ||
                                (nextBin == BinType.aLane) ||
                                (nextBin == BinType.inactive) ||
                                (nextBin == BinType.excluded))
                            {
                                zSt = range;
                            }
                        }
                    }
                }

                // Output: byte 0 holds the zone count, then 6 bytes per zone: near, 0, far, 0,
                // state, 0.
                RequestPacket.Payload.Data = new byte[numLanes * 6 + 1];

                // Fill sign configuration bytes in a temporary byte array
                byte[] tempConfigArray = new byte[(numLanes * 6) + 1];

                // Copies the zone bytes in one position up so that byte 0 is free for the count.
                for (range = 1; range < tempConfigArray.Length; range++)
                {
                    tempConfigArray[range] = configBytes[range - 1];
                }

                // now set config in the Request packet
                RequestPacket.Payload.Data = tempConfigArray;

                // Number of lanes
                RequestPacket.Payload.Data[0] = (byte)numLanes;
            }
        }
        ///<summary>
        ///Gets the number of lanes stored in the response message.
        ///</summary>
        public int NumLanes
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
        }
        ///<summary>
        ///Gets or Sets the lane configuration elements stored in the message as LaneStructures.
        ///</summary>
        public LaneStruct[] LanesArr
        {
            get
            {
                if (ResponsePacket.Payload == null)
                {
                    return null;
                }

                if (NumLanes > 0)
                {
                    LaneStruct[] m_lanesArr = new LaneStruct[NumLanes];

                    int dataIndex = 1;
                    for (int i = 0; i < NumLanes; i++)
                    {
                        // Each range is a whole byte plus a fraction byte in 1/256 steps, so 12
                        // and 128 give 12.5.
                        double near = ResponsePacket.Payload.Data[dataIndex++];
                        near += (double)ResponsePacket.Payload.Data[dataIndex++] / 256;

                        double far = ResponsePacket.Payload.Data[dataIndex++];
                        far += (double)ResponsePacket.Payload.Data[dataIndex++] / 256;

                        LaneState state = LaneState.undefined;
                        // State and direction codes outside 0 to 2 stay undefined.
                        switch (ResponsePacket.Payload.Data[dataIndex++])
                        {
                            case 0:
                                state = LaneState.active;
                                break;
                            case 1:
                                state = LaneState.inactive;
                                break;
                            case 2:
                                state = LaneState.excluded;
                                break;
                        }

                        LaneDirection direction = LaneDirection.undefined;
                        switch (ResponsePacket.Payload.Data[dataIndex++])
                        {
                            case 0:
                                direction = LaneDirection.right;
                                break;
                            case 1:
                                direction = LaneDirection.left;
                                break;
                            case 2:
                                direction = LaneDirection.both;
                                break;
                        }

                        m_lanesArr[i] = new LaneStruct(state, direction, near, far);
                    }
                    return m_lanesArr;
                }

                return null;
            }
            set
            {
                if (value != null)
                {
                    RequestPacket.Payload.Data = new byte[value.Length * 6 + 1];
                    RequestPacket.Payload.Data[0] = (byte)value.Length;

                    int dataIndex = 1;
                    for (int i = 0; i < value.Length; i++)
                    {
                        double near = value[i]._nearRange;
                        double far = value[i]._farRange;

                        RequestPacket.Payload.Data[dataIndex++] = (byte)near;
                        // The fraction is cut to 1/256 steps; ranges above 255 do not fit the
                        // whole byte.
                        RequestPacket.Payload.Data[dataIndex++] = (byte)((near - (byte)near) * 256);

                        RequestPacket.Payload.Data[dataIndex++] = (byte)far;
                        RequestPacket.Payload.Data[dataIndex++] = (byte)((far - (byte)far) * 256);

                        byte tempByte = 0;
                        // States and directions with no code here are written as 0, active and
                        // right.
                        switch (value[i]._state)
                        {
                            case LaneState.active:
                                tempByte = 0;
                                break;
                            case LaneState.inactive:
                                tempByte = 1;
                                break;
                            case LaneState.excluded:
                                tempByte = 2;
                                break;
                        }
                        RequestPacket.Payload.Data[dataIndex++] = tempByte;

                        tempByte = 0;
                        switch (value[i]._direction)
                        {
                            case LaneDirection.right:
                                tempByte = 0;
                                break;
                            case LaneDirection.left:
                                tempByte = 1;
                                break;
                            case LaneDirection.both:
                                tempByte = 2;
                                break;
                        }
                        RequestPacket.Payload.Data[dataIndex++] = tempByte;
                    }
                }
            }
        }
    }
}
