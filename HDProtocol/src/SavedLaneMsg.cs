using System;

namespace HDProtocol
{
    /** 
     * This class represents the communication messages to read or write the HD Lane operational configuration. <br>
     * <br>
     * Version 1.2 (4/3/15). Added Threshold Multiplier feature.<br> 
     * Version 1.3 (11/4/15). Added Volume Multiplier feature.<br> 
     * Version 1.4 (4/7/16). Added speed multiplier.<br> 
     * Version 1.5 (5/9/16). Added minimum gap multiplier. <br> 
     * Version 1.6 (1/24/17). Added Default Loop Size add factor. <br> 
     * Version 1.7 (7/31/17). Added the Leave Direction Protection on/off. <br> 
     * Version 1.8 (10/25/18).Increased to 9 array elements.<br> 
     * Version 1.5.10.0 Added Classification Zones and Log Spacing Factors. <br> 
     * Version 1.9 (12/18/18). Altered description so that it is 8 UTF-16 characters in length and Added five new features. <br> 
     * Version 2.0 (02/25/19). Keep a smardt unit configured to protect even when reconfigured to a different unit number. <br> 
     * Version 2.1 (08/30/19). Added Wrong Way Controls to Zones. <br> 
     * Version 2.2 (06/22/20). Updated to support enhanced log spacing for smart units. <br> 
     * Version 2.3 (10/31/21). Updated to the read and write lane messages to receive and send zone and speed parameters. <br> 
     * --- Unreleased Version FD-7.0 = 2.3 ---
     * Version 2.4 (03/15/22). Updated to meet FD-8.0 specification. <br> 
     */
    public class SavedLaneMsg : HDMsg
    {
        #region Constructors

        /**
         * Communication message constructor for a read message.
         * 
         *
         * @param subId the subId is the lane number to read. Note a value of ALL_CONFIGURED_LANES (255) should not be used.
         * @param access must be set to AccessType.read.
         */
        public SavedLaneMsg(byte subId, AccessType access)
        {
            RequestPacket.Payload.MsgID = 38;
            RequestPacket.Payload.MsgSubID = subId;
            RequestPacket.Payload.Access = AccessType.read;

            if (access == AccessType.write)
            {
                RequestPacket.Payload.Access = AccessType.write;
                RequestPacket.Payload.Data = new byte[35];
            }

            AddedTimeout = 300;
        }

        /**
         * Communication message constructor for a write message.
         * 
         * @param subId the subId is the lane number to write.
         * @param lane the lane settings to write to the lane number.
         * Note a value of ALL_CONFIGURED_LANES (255) should not be used.
         * @param access must be set to AccessType.write.
         */
        public SavedLaneMsg(byte subId, HDLane lane, AccessType access)
        {
            RequestPacket.Payload.MsgID = 38;
            RequestPacket.Payload.MsgSubID = subId;
            RequestPacket.Payload.Access = AccessType.read;
            if (access == AccessType.write)
            {
                RequestPacket.Payload.Access = AccessType.write;
                RequestPacket.Payload.Data = new byte[35];


                Lane = lane;
            }

            AddedTimeout = 300;
        }
        #endregion

        #region Properties

        /// <summary>
        /// This field is required during a write message.<br>
        /// The field is the lane settings for the lane. Lane is the lane number specfied
        /// in the HDMsg constructor.
        /// </summary>
        public HDLane Lane
        {
            get
            {
                HDLane lane = new HDLane();
                lane.NearRange = NearBoundary;
                lane.FarRange = FarBoundary;
                lane.Description = Description;
                lane.State = State;
                lane.Direction = Direction;
                lane.TuningParams = TuningParameters;

                for (int i = 0; i < lane.Approaches.Length && i < 8; i++)
                {
                    lane.Approaches[i] = false;
                    if ((ApproachesBitmap & (1 << i)) > 0)
                        lane.Approaches[i] = true;
                }

                return lane;
            }

            set
            {
                if (value != null)
                {
                    NearBoundary = (float)value.NearRange;
                    FarBoundary = (float)value.FarRange;
                    Description = value.Description;
                    State = value.State;
                    Direction = value.Direction;

                    if (value.TuningParams != null)
                        TuningParameters = value.TuningParams;


                    ApproachesBitmap = 0;
                    byte approachBitmap = 0;
                    for (int i = 0; i < value.Approaches.Length && i < 8; i++)
                    {
                        if (value.Approaches[i])
                            approachBitmap |= (byte)(1 << i);
                    }

                    ApproachesBitmap = approachBitmap;
                }
            }
        }

        /// <summary>
        /// This field is not required during a messsage but is provided in the response.<br> 
        /// The field stores the number of configured lanes on the Smart HD.
        /// </summary>
        public int NumConfiguredLanes
        {
            get
            {
                int numConfiguredLanes = 0;
                if (ResponsePacket.Payload.Data != null && ResponsePacket.Payload.Data.Length > 0)
                {
                    numConfiguredLanes = ResponsePacket.Payload.Data[0];
                    if (numConfiguredLanes > 22) numConfiguredLanes = 22;
                }

                return numConfiguredLanes;
            }
        }

        /// <summary>
        /// This field is required during a write message.<br>
        /// The field stores the lane's near range boundary in meters.<br>
        /// </summary>
        public float NearBoundary
        {
            get
            {
                double boundary = 0;
                if (ResponsePacket.Payload.Data != null && ResponsePacket.Payload.Data.Length > 2)
                {
                    boundary = ResponsePacket.Payload.Data[1];
                    boundary += ResponsePacket.Payload.Data[2] / (Double)256;
                }

                return (float)boundary;
            }

            set
            {
                RequestPacket.Payload.Data[1] = (byte)value;
                RequestPacket.Payload.Data[2] = (byte)((value - (byte)value) * 256);
            }
        }

        /// <summary>
        /// This field is required during a write message.<br>
        /// The field stores the lane's far range boundary in meters.<br>
        /// </summary>
        public float FarBoundary
        {
            get
            {
                double boundary = 0;
                if (ResponsePacket.Payload.Data != null && ResponsePacket.Payload.Data.Length > 4)
                {
                    boundary = ResponsePacket.Payload.Data[3];
                    boundary += ResponsePacket.Payload.Data[4] / (Double)256;
                }

                return (float)boundary;
            }

            set
            {
                RequestPacket.Payload.Data[3] = (byte)value;
                RequestPacket.Payload.Data[4] = (byte)((value - (byte)value) * 256);
            }
        }

        /// <summary>
        /// This field is required during a write message.<br>
        /// The field stores the lane's state.<br>
        /// </summary>
        public LaneState State
        {
            get
            {
                LaneState state = LaneState.undefined;
                byte dataState = 255;
                if (ResponsePacket.Payload.Data != null && ResponsePacket.Payload.Data.Length > 5)
                    dataState = ResponsePacket.Payload.Data[5];

                if (dataState < 4)
                    state = (LaneState)dataState;
                return state;
            }

            set
            {
                RequestPacket.Payload.Data[5] = (byte)value;
            }
        }

        /// <summary>
        /// This field is required during a write message.<br>
        /// The field stores the lane's direction.<br>
        /// </summary>
        public LaneDirection Direction
        {
            get
            {
                LaneDirection direction = LaneDirection.undefined;

                byte dataDirection = 255;
                if (ResponsePacket.Payload.Data != null && ResponsePacket.Payload.Data.Length >= 6)
                    dataDirection = ResponsePacket.Payload.Data[6];

                if (dataDirection < 3)
                    direction = (LaneDirection)dataDirection;

                return direction;

            }

            set
            {
                RequestPacket.Payload.Data[6] = (byte)value;
            }
        }

        /// <summary>
        /// This field is required during a write message.<br>
        /// The field stores the lane's description.<br>
        /// </summary>
        public string Description
        {
            get
            {
                string desc = "";
                byte[] utf16Code = new byte[16];
                int subIndex = 7;
                int descLength = 16;

                int k = 0;
                if (ResponsePacket.Payload.Data != null && ResponsePacket.Payload.Data.Length > 22)
                {
                    for (int j = subIndex; j < subIndex + descLength; j++)
                        utf16Code[k++] = ResponsePacket.Payload.Data[j];

                    for (int j = 1; j < 16; j += 2)
                    {
                        int m = utf16Code[j];
                        int n = utf16Code[j - 1] << 8;

                        desc += ((char)(m + n)).ToString();
                    }
                }

                return desc;
            }

            set
            {
                int startIndex = 7;

                //Allow direct connect to adjust desctription, which is limited to 8 UFT-16 characters (16 bytes).
                int maxDescLength = 16; //8 UTF-16 characters.

                for (int i = startIndex; i < startIndex + maxDescLength; i++)
                    RequestPacket.Payload.Data[i] = 0;

                int j = 0;
                for (int i = startIndex; i < startIndex + maxDescLength; i += 2)
                {
                    RequestPacket.Payload.Data[i] = 0x00;

                    if (value != null && j < value.Length)
                    {
                        byte lspb = (byte)(value[j] & 0xFF);
                        byte mspb = (byte)(value[j++] >> 8);

                        RequestPacket.Payload.Data[i] = mspb;
                        RequestPacket.Payload.Data[i + 1] = lspb;
                    }
                }
            }
        }

        /// <summary>
        /// This field is required during a write message and is only used if the Smart HD Sensor is
        /// subject to vibration. <br>
        /// The field stores the vehicle detection threshold multiplier. The value can range from 0.50
        /// to 6.0 or from -0.50 to -6.0 depending on the Smart HD serial number. The entry can be rounded to
        /// one decimal place.<br>
        /// </summary>
        public float ThresholdMultiplier
        {
            get
            {
                float multi = 0.0f;
                if (ResponsePacket.Payload.Data != null && ResponsePacket.Payload.Data.Length > 24)
                {
                    multi = CreateFloat(ResponsePacket.Payload.Data, 23, 2);
                    if (multi > 127.0) multi = (256.0f - multi) * -1;
                }

                return multi;
            }

            set
            {
                StoreBytesToBuffer(RequestPacket.Payload.Data, 23, 2, value, false);
            }
        }

        /// <summary>
        /// This field is required during a write message and is only used if the Smart HD Sensor is
        /// subject to vibration. <br>
        /// The field stores the vehicle detection sensitivity to slow down multiplier. The value can range from 0.5
        /// to 4.0 or from -0.5 to -4.0 depending on the Smart HD serial number. The entry can be rounded to
        /// one decimal place.<br>
        /// </summary>
        public float SpeedMultiplier
        {
            get
            {
                if (ResponsePacket.Payload.Data != null && ResponsePacket.Payload.Data.Length > 26)
                {
                    return CreateFloat(ResponsePacket.Payload.Data, 25, 2);
                }

                return 0.0f;
            }

            set
            {
                StoreBytesToBuffer(RequestPacket.Payload.Data, 25, 2, value, false);
            }
        }

        /// <summary>
        /// This field is required during a write message and is only used if the Smart HD Sensor is
        /// subject to vibration. <br>
        /// The field stores the vehicle detection sensitivity to volume multiplier. The value can range from 0.5
        /// to 3.0 or from -0.5 to -3.0 depending on the Smart HD serial number. The entry can be rounded to
        /// one decimal place.<br>
        /// </summary>
        public float VolumeMultiplier
        {
            get
            {
                if (ResponsePacket.Payload.Data != null && ResponsePacket.Payload.Data.Length > 28)
                {
                    return CreateFloat(ResponsePacket.Payload.Data, 27, 2);
                }

                return 0.0f;
            }

            set
            {
                StoreBytesToBuffer(RequestPacket.Payload.Data, 27, 2, value, false);
            }
        }

        /// <summary>
        /// This field is required during a write message and is only used if the Smart HD Sensor is
        /// subject to vibration. <br>
        /// The field stores the vehicle detection sensitivity to minimum gap multiplier. The value can range from 0.5
        /// to 2.0 or from -0.5 to -3.0 depending on the Smart HD serial number. The entry can be rounded to
        /// one decimal place.<br>
        /// </summary>
        public float MinGapMultiplier
        {
            get
            {
                if (ResponsePacket.Payload.Data != null && ResponsePacket.Payload.Data.Length > 30)
                {
                    return CreateFloat(ResponsePacket.Payload.Data, 29, 2);
                }

                return 0.0f;
            }

            set
            {
                StoreBytesToBuffer(RequestPacket.Payload.Data, 29, 2, value, false);
            }
        }

        /// <summary>
        /// This field is required during a write message.<br>
        /// The field stores the minimum amount of additional seconds added to the vehicle detector holdover.<br>
        /// It can range from 0.00 to 1.27 seconds.
        /// </summary>
        public float DefaultLoopSizeAddFactor
        {
            get
            {
                float factor = 0.0f;
                if (ResponsePacket.Payload.Data != null && ResponsePacket.Payload.Data.Length > 32)
                {
                    factor = CreateFloat(ResponsePacket.Payload.Data, 31, 2);
                    if (factor > 128.0) factor = (factor - 128.0f) * -1;
                }

                return factor;
            }

            set
            {
                StoreBytesToBuffer(RequestPacket.Payload.Data, 31, 2, value, true);
            }
        }

        /// <summary>
        /// This field is whether direction protection is on or off.
        /// DP = 0 means direction protection off.
        /// DP = 1 means direction protection on.
        /// </summary>
        public bool DirectionProtection
        {
            get
            {
                if (ResponsePacket.Payload.Data != null && ResponsePacket.Payload.Data.Length > 33)
                {
                    if (ResponsePacket.Payload.Data[33] == 1)
                        return true;
                }

                return false;
            }

            set
            {
                RequestPacket.Payload.Data[33] = 0;
                if (value)
                    RequestPacket.Payload.Data[33] = 1;
            }
        }

        /// <summary>
        /// This field is a bitmap indicating which approaches are enabled.
        /// A value of 0 means all approaches are disabled.
        /// </summary>
        public byte ApproachesBitmap
        {
            get
            {
                if (ResponsePacket.Payload.Data != null && ResponsePacket.Payload.Data.Length > 34)
                {
                    return ResponsePacket.Payload.Data[34];
                }

                return 0;
            }

            set
            {
                RequestPacket.Payload.Data[34] = value;
            }
        }

        /// <summary>
        /// This field provides a defined set of radar tuning parameters for a given application.
        /// </summary>
        public RadarTuningParams TuningParameters
        {
            get
            {
                return new RadarTuningParams() { ThresholdMultiplier = ThresholdMultiplier,
                                                 VolumeMultiplier = VolumeMultiplier,
                                                 SpeedMultiplier = SpeedMultiplier,
                                                 DefaultLoopSizeFactor = DefaultLoopSizeAddFactor,
                                                 MinGapMultiplier = MinGapMultiplier,
                                                 DirectionProtection = DirectionProtection };
            }

            set
            {
                ThresholdMultiplier = value.ThresholdMultiplier;
                VolumeMultiplier = value.VolumeMultiplier;
                SpeedMultiplier = value.SpeedMultiplier;
                DefaultLoopSizeAddFactor = value.DefaultLoopSizeFactor;
                MinGapMultiplier = value.MinGapMultiplier;
                DirectionProtection = value.DirectionProtection;
            }
        }
        #endregion
    }
}
