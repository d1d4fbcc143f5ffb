namespace HDProtocol
{
    /// <summary>
    /// Class to get and set the advanced radar tuning parmeters.
    /// </summary>
    public class RadarTuningMsg2 : HDMsg
    {
        /// <summary>
        /// Constructor to create a message to request 
        /// Advanced Radar tuning parameters
        /// </summary>
        /// <param name="access">This paramater determines 
        /// whether the each property is getting or setting the 
        /// information to the connected sensor. It will set the 
        /// access type of the HDMsg.RequestPacket.Payload.Access</param>
        public RadarTuningMsg2(AccessType access)
        {
            RequestPacket.Payload.MsgID = 26;
            RequestPacket.Payload.MsgSubID = 255;
            RequestPacket.Payload.Access = AccessType.read;

            if (access == AccessType.write)
            {
                RequestPacket.Payload.Access = AccessType.write;
            }
            // This replaces any inherited added timeout instead of adding to it.
            AddedTimeout = 1000;
        }

        #region Properties
        /// <summary>
        /// Property to get and set the configured lanes
        /// </summary>
        public int ConfiguredLanes
        {
            get
            {
                if (ResponsePacket.Payload == null 
                    || ResponsePacket.Payload.Data == null)
                {
                    return 0;
                }
                return ResponsePacket.Payload.Data[0];
            }
            set
            {
                if (RequestPacket.Payload.Data == null)
                {
                    // Number of lanes configured and 
                    // 1 byte for count of lanes
                    RequestPacket.Payload.Data = new byte[value + 1];
                }
                RequestPacket.Payload.Data[0] = (byte)value;
            }
        }

        /// <summary>
        /// Property to get and set the parameters
        /// </summary>
        public bool[] TuningParams
        {
            get
            {
                if (ResponsePacket.Payload == null 
                    || ResponsePacket.Payload.Data == null)
                {
                    return null;
                }
                // The lane count comes from response byte 0, followed by one flag byte per lane,
                // where any nonzero byte is true.
                bool[] rVal = new bool[ConfiguredLanes];
                for (int i = 0; i < rVal.Length; i++)
                {
                    if (ResponsePacket.Payload.Data[1 + i] == 0)
                    {
                        rVal[i] = false;
                    }
                    else
                    {
                        rVal[i] = true;
                    }
                }
                return rVal;
            }
            set
            {
                if (value == null)
                {
                    return;
                }
                // Number of lanes configured and 
                //1 byte for count of lanes
                RequestPacket.Payload.Data = new byte[value.Length + 1];

                RequestPacket.Payload.Data[0] = (byte)(value.Length);
                for (int i = 0; i < value.Length; i++)
                {
                    if (value[i] == false)
                    {
                        RequestPacket.Payload.Data[1 + i] = 0;
                    }
                    else
                    {
                        RequestPacket.Payload.Data[1 + i] = 1;
                    }
                }
            }
        } 
        #endregion
    }
}
