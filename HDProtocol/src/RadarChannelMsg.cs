namespace HDProtocol
{   
    /// <summary>
    /// Class to get the radar channel information
    /// </summary>
    public class RadarChannelMsg : HDMsg
    {       
        /// <summary>
        /// Enumeration to represent the different channel selections
        /// </summary>
        public enum rdrChannel
        {
            /// <summary>
            /// Channel 1
            /// </summary>
            RDR_CH_1,
            /// <summary>
            /// Channel 2
            /// </summary>
            RDR_CH_2,
            /// <summary>
            /// Channel 3
            /// </summary>
            RDR_CH_3,
            /// <summary>
            /// Channel 4
            /// </summary>
            RDR_CH_4,
            /// <summary>
            /// Engineering use only. It will be a default channel and not changeable.
            /// </summary>
            RDR_CH_ENG_5,
            /// <summary>
            /// Manufactuer use only. It will be a default channel and not changeable.
            /// </summary>
            RDR_CH_MANUF_6,
            /// <summary>
            /// Channel 5
            /// </summary>
            RDR_CH_5,
            /// <summary>
            /// Channel 6
            /// </summary>
            RDR_CH_6,
            /// <summary>
            /// Channel 7
            /// </summary>
            RDR_CH_7,
            /// <summary>
            /// Channel 8
            /// </summary>
            RDR_CH_8,

            /// <summary>
            /// Unknown channel. Will occur if can not read the channel value
            /// from the device.
            /// </summary>
            RDR_CH_UNKNOWN,
            Channel1 = RDR_CH_1, Channel2 = RDR_CH_2, Channel3 = RDR_CH_3, Channel4 = RDR_CH_4,
            Channel5 = RDR_CH_5, Channel6 = RDR_CH_6, Channel7 = RDR_CH_7, Channel8 = RDR_CH_8,
            Extended5 = RDR_CH_ENG_5, MX = RDR_CH_MANUF_6
        };
        /// <summary>
        /// Contructor object to be able to construct the class and
        /// send the proper information when getting or setting information
        /// to the connected sensor.
        /// </summary>
        /// <param name="access">This paramater determines 
        /// whether the each property is getting or setting the 
        /// information to the connected sensor. It will set the 
        /// access type of the HDMsg.RequestPacket.Payload.Access</param>
        public RadarChannelMsg(AccessType access)
        {
            
            RequestPacket.Payload.MsgID = 22;
            RequestPacket.Payload.MsgSubID = 255;
            RequestPacket.Payload.Access = AccessType.read;

            if (access == AccessType.write)
            {
                RequestPacket.Payload.Access = AccessType.write;
                RequestPacket.Payload.Data = new byte[1];
            }
            // This replaces, rather than adds to, any inherited added timeout.
            AddedTimeout = 1000;
        }

        #region Properties
        /// <summary>
        /// Property to get and or set the channel
        /// </summary>
        public rdrChannel Channel
        {
            get
            {
                if (ResponsePacket.Payload == null 
                    || ResponsePacket.Payload.Data == null)
                {
                    // RDR_CH_UNKNOWN is returned only when there is no response. An unrecognised
                    // byte falls through to RDR_CH_1 below.
                    return rdrChannel.RDR_CH_UNKNOWN;
                }
                
                rdrChannel ch = rdrChannel.RDR_CH_1;

                switch (ResponsePacket.Payload.Data[0])
                {
                    case 0:
                        ch = RadarChannelMsg.rdrChannel.RDR_CH_1;
                        break;
                    case 1:
                        ch = RadarChannelMsg.rdrChannel.RDR_CH_2;
                        break;
                    case 2:
                        ch = RadarChannelMsg.rdrChannel.RDR_CH_3;
                        break;
                    case 3:
                        ch = RadarChannelMsg.rdrChannel.RDR_CH_4;
                        break;
                    case 4:
                        ch = RadarChannelMsg.rdrChannel.RDR_CH_ENG_5;
                        break;
                    case 5:
                        ch = RadarChannelMsg.rdrChannel.RDR_CH_MANUF_6;
                        break;
                    case 6:
                        ch = RadarChannelMsg.rdrChannel.RDR_CH_5;
                        break;
                    case 7:
                        ch = RadarChannelMsg.rdrChannel.RDR_CH_6;
                        break;
                    case 8:
                        ch = RadarChannelMsg.rdrChannel.RDR_CH_7;
                        break;
                    case 9:
                        ch = RadarChannelMsg.rdrChannel.RDR_CH_8;
                        break;
                    default:
                        ch = RadarChannelMsg.rdrChannel.RDR_CH_1;
                        break;
                }

                return ch;
            }
            set
            {
                if (RequestPacket.Payload.Data == null)
                {
                    RequestPacket.Payload.Data = new byte[1];
                }

                // This writes to the request packet only; the Channel getter keeps reporting the
                // response until a new one arrives.
                RequestPacket.Payload.Data[0] = (byte)(RdrGetChannelByte(value));
            }
        }
        #endregion 
        #region Methods
        /// <summary>
        /// Takes the channel value and returns the 
        /// corresponding byte that the sensor uses
        /// to represent that channel.
        /// </summary>
        /// <param name="channel">Value of the channel</param>
        /// <returns>Value of the corresponding byte</returns>
        public int RdrGetChannelByte(rdrChannel channel)
        {
            int result;
            // This must stay the exact inverse of the switch in the Channel getter. RDR_CH_UNKNOWN
            // maps to byte 0, the same byte as RDR_CH_1.
            switch (channel)
            {
                case rdrChannel.RDR_CH_1:
                    result = 0;
                    break;
                case rdrChannel.RDR_CH_2:
                    result = 1;
                    break;
                case rdrChannel.RDR_CH_3:
                    result = 2;
                    break;
                case rdrChannel.RDR_CH_4:
                    result = 3;
                    break;
                case rdrChannel.RDR_CH_ENG_5:
                    result = 4;
                    break;
                case rdrChannel.RDR_CH_MANUF_6:
                    result = 5;
                    break;
                case rdrChannel.RDR_CH_5:
                    result = 6;
                    break;
                case rdrChannel.RDR_CH_6:
                    result = 7;
                    break;
                case rdrChannel.RDR_CH_7:
                    result = 8;
                    break;
                case rdrChannel.RDR_CH_8:
                    result = 9;
                    break;
                default:
                    result = 0;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Takes the byte value and changes the Channel to the channel
        /// from the value.
        /// </summary>
        /// <param name="channel">Value of the channel</param>
        public void RdrSetChannelByte(byte channel)
        {

            // This goes through the Channel setter, so it changes the request and allocates its
            // buffer if needed. Bytes above 9 leave the request unchanged.
            switch (channel)
            {
                case 0:
                    Channel = rdrChannel.RDR_CH_1;
                    break;
                case 1:
                    Channel = rdrChannel.RDR_CH_2;
                    break;
                case 2:
                    Channel = rdrChannel.RDR_CH_3;
                    break;
                case 3:
                    Channel = rdrChannel.RDR_CH_4;
                    break;
                case 4:
                    Channel = rdrChannel.RDR_CH_ENG_5;
                    break;
                case 5:
                    Channel = rdrChannel.RDR_CH_MANUF_6;
                    break;
                case 6:
                    Channel = rdrChannel.RDR_CH_5;
                    break;
                case 7:
                    Channel = rdrChannel.RDR_CH_6;
                    break;
                case 8:
                    Channel = rdrChannel.RDR_CH_7;
                    break;
                case 9:
                    Channel = rdrChannel.RDR_CH_8;
                    break;
                default:
                    break;
            }
        }
        #endregion
    }
}
