namespace HDProtocol
{
    ///<summary>
    ///Message HDLL_ID_CONFIG.  Used primarily for setting/getting the SlotSelect, RTMSID, SubnetID, and SensorID.
    ///</summary>
    public class IDConfigurationMsg : HDMsg
    {
        ///<summary>
        ///Constructor.  Sets up the request packet to retrieve the ID Configuration.
        ///</summary>
        public IDConfigurationMsg(AccessType access)
        {
            // Read the configured Sensor ID (RTMSID, SubnetID, SensorID)
            RequestPacket.Payload.MsgID = 0x01;
            // SlotSelect is carried in MsgSubID rather than in the data bytes.
            RequestPacket.Payload.MsgSubID = 0x00;
            RequestPacket.Payload.Access = AccessType.read;

            // Determine what operation we are requesting
            if (access == AccessType.write)
            {
                RequestPacket.Payload.Access = AccessType.write;
                // Write data: byte 0 RTMSID, byte 1 SubnetID, bytes 2 to 3 SensorID, so the
                // setters only work on a write message.
                RequestPacket.Payload.Data = new byte[4];
            }
            if (access == AccessType.listen)
            {
                RequestPacket.Payload.Access = AccessType.listen;
            }

            // HDLL_ID_CONFIG request is sent from PC Focus Connect
            // to query the starting port for each and every IP connected
            // device.  If the device takes longer than 200 ms, PC Focus Connect
            // Will think there is no device available

            // By default we are setting the AddedTimeout for 1 second already.
            // Increase this to 5 seconds.
            if (RequestPacket.Header.DestID == 0xFFFF)
            {
                AddedTimeout = 5000;
            }
        }
        ///<summary>
        ///Gets or Sets the SlotSelect of the sensor.
        ///</summary>
        public int SlotSelect
        {
            get
            {
                if ((ResponsePacket.Payload == null) || (ResponsePacket.Payload.Data == null))
                {
                    return 0;
                }

                // Read back from the response's MsgSubID, so it depends on the reply echoing that
                // field.
                return ResponsePacket.Payload.MsgSubID;
            }
            set
            {
                RequestPacket.Payload.MsgSubID = (byte)value;
            }
        }

        ///<summary>
        ///Gets or Sets the RTMSID of the sensor.
        ///</summary>
        public int RTMSID
        {
            get
            {
                if ((ResponsePacket.Payload == null) || (ResponsePacket.Payload.Data == null))
                {
                    return 0;
                }

                return ResponsePacket.Payload.Data[0];
            }
            set
            {
                RequestPacket.Payload.Data[0] = (byte)value;
            }
        }

        ///<summary>
        ///Gets or Sets the SubnetId of the sensor.
        ///</summary>
        public int SubnetID
        {
            get
            {
                if ((ResponsePacket.Payload == null) || (ResponsePacket.Payload.Data == null))
                {
                    return 0;
                }

                return ResponsePacket.Payload.Data[1];
            }
            set
            {
                RequestPacket.Payload.Data[1] = (byte)value;
            }
        }

        ///<summary>
        ///Gets or Sets the SensorID of the sensor.
        ///</summary>
        public int SensorID
        {
            get
            {
                if ((ResponsePacket.Payload == null) || (ResponsePacket.Payload.Data == null))
                {
                    return 0;
                }

                return CreateInt(ResponsePacket.Payload.Data, 2, 2);
            }
            set
            {
                // Translate the 16-bit int to bytes and store it into the buffer
                StoreBytesToBuffer(RequestPacket.Payload.Data, 2, 2, value);
            }
        }
    }
}
