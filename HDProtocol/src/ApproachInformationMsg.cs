namespace HDProtocol
{
    using System;
    using System.Linq;
    
    ///<summary>
    ///Message HDLL_APPROACH_INFO.  Reports on approach configurations.
    ///</summary>
    public class ApproachInformationMsg: HDMsg
    {
        private bool _isLegacy;
        /// <summary>
        /// Four approaches are requested through MsgSubID for both formats.
        /// </summary>
        private int MAX_APPROACHES = 4;
        
        ///<summary>
        ///Constructor. HDMsg.
        ///</summary>
        public ApproachInformationMsg(AccessType access)
        {
            RequestPacket.Payload.Access = access;

            // Test for legacy unit connection
            if (HDDriver.IsLegacy == true)
            {
                // Legacy support
                _isLegacy = true;
                RequestPacket.Payload.MsgID = 0x11;
                RequestPacket.Payload.MsgSubID = (byte)MAX_APPROACHES;
            }
            else
            {
                // New format
                RequestPacket.Payload.MsgID = 0x28;
                RequestPacket.Payload.MsgSubID = (byte)MAX_APPROACHES;
                _isLegacy = false;
            }

            AddedTimeout = 1000;
        }
        ///<summary>
        ///Gets or Sets the number of configured approaches.
        ///</summary>
        public byte NumConfiguredApproaches
        {
            get
            {
                if ((ResponsePacket.Payload != null) &&
                    (ResponsePacket.Payload.Data != null) &&
                    (ResponsePacket.Payload.Data.Length != 0))
                {
                    return ResponsePacket.Payload.Data[0];
                }
                return 0;
            }
            set
            {
                if ((ResponsePacket.Payload.Data != null) &&
                    (ResponsePacket.Payload.Data.Length != 0))
                {
                    ResponsePacket.Payload.Data[0] = value;
                }
                if ((RequestPacket.Payload.Data != null) &&
                    (RequestPacket.Payload.Data.Length != 0))
                {
                    RequestPacket.Payload.Data[0] = value;
                }
            }
        }
        ///<summary>
        ///Gets or Sets the number of approaches in the message.
        ///</summary>
        public byte NumApproachesInMsg
        {
            get
            {
                if ((ResponsePacket.Payload != null) &&
                    (ResponsePacket.Payload.Length > 0))
                {
                    return ResponsePacket.Payload.MsgSubID;
                }
                return 0;
            }
            set
            {
                if ((ResponsePacket.Payload != null) &&
                    (ResponsePacket.Payload.Length > 0))
                {
                    ResponsePacket.Payload.MsgSubID = value;
                }
                // No null check on the request payload here, unlike the response side.
                if ((RequestPacket.Payload.Length > 0))
                {
                    RequestPacket.Payload.MsgSubID = value;
                }
            }
        }
        ///<summary>
        ///Gets or Sets the approach description
        ///</summary>
        public string[] ApproachDescriptions
        {
            get
            {
                if ((ResponsePacket.Payload == null) ||
                    (ResponsePacket.Payload.Data == null))
                {
                    return null;
                }

                // Layout: byte 0 TMSID, then one description block per approach (8 bytes legacy,
                // 16 new), one direction byte each, one lanes-per-approach byte each, then the
                // lane numbers.
                string[] descriptions = new string[NumApproachesInMsg];

                // Legacy support
                int offset = 1; // Offset by the TMSID
                int size = 16; // size 16 total bytes for new format
                if (_isLegacy)
                {
                    size = 8; // size 8 total bytes for legacy format
                }

                for (int i = 0; i < descriptions.Length; i++)
                {
                    // Legacy support
                    if (_isLegacy)
                    {
                        descriptions[i] = CreateString(ResponsePacket.Payload.Data, offset + size * i, size);
                    }
                    // New style
                    else
                    {
                        string tempString = "";
                        // data[0] just skipped it

                        offset = 1 + size * i + 1; // TMSID stored in bytes 0 to NumApproaches

                        for (int j = offset; j < offset + 16; j += 2)
                        {
                            char ch = (char)ResponsePacket.Payload.Data[j - 1];
                            ch = (char)(ch << 8);
                            // Each pair is high byte then low byte, giving 8 characters from 16
                            // bytes.
                            ch = (char)(ch + ResponsePacket.Payload.Data[j]);
                            tempString += ch;
                        }
                        descriptions[i] = tempString;
                    }
                }

                return descriptions;
            }
            set
            {
                // Legacy support, setting maximum to 8
                // New format, maximum of 16
                // Reference see P2 HD Serial Protocol Specification v22.200, Sect 3.9.49, ApproachDescriptions
                int size = 8;

                int offset = 0;

                if (HDDriver.IsLegacy == true)
                {
                    // legacy offset
                    int roffset = 1;
                    // loffset points past the legacy description blocks: 1 + 8 *
                    // NumApproachesInMsg.
                    int loffset = roffset + size * NumApproachesInMsg;

                    offset = 0;
                    // Store each approach descriptions
                    for (; offset < value.Length; offset++)
                    {
                        string data = "";
                        string s = value[offset];
                        if (s != null)
                        {
                            for (int j = 0; (j < s.Length) && (j < size) && (data.Length < size); j++)
                            {
                                data += (char)s[j];
                            }
                            StoreBytesToBuffer(RequestPacket.Payload.Data,
                                            roffset, size, data);
                            // Increment the offset to point to the next description beginning
                            roffset += 8;

                            // Store this in the optional data
                            int tid = RequestPacket.Payload.Data[loffset];
                            StoreBytesToBuffer(RequestPacket.Payload.Data, loffset, 1, tid);
                        }
                    }
                }
                else
                {
                    offset = 1;
                    size = 16;
                    int tSize = 8; // total TMSID bytes

                    for (int ii = 0; ii < value.Length; ii++)
                    {
                        // point 1 bytes skipping for TMSID information for private use on HD sensor
                        offset = 1 + ii * size;

                        // Clear first in case it was set already
                        for (int jj = offset; jj < offset + size; jj++)
                        {
                            RequestPacket.Payload.Data[jj] = 0;
                        }

                        string tempString = value[ii] ?? "";
                        int counter = 0;

                        // Start at 1 = same thing as offset+0
                        for (int kk = offset; kk <= offset + size; kk += 2)
                        {
                            // tSize caps the string at 8 characters, so the write never reaches
                            // the byte at offset + size.
                            if ((counter < tempString.Length) && (counter < tSize))
                            {
                                byte data1 = (byte)(tempString[counter] & 0xFF);
                                byte data2 = (byte)(tempString[counter++] >> 8);

                                RequestPacket.Payload.Data[kk] = data2;
                                RequestPacket.Payload.Data[kk + 1] = data1;
                            }
                        }
                    }
                }
            }
        }
        ///<summary>
        ///Gets or Sets the Direction for each approach in the message.
        ///</summary>
        private byte[] ApproachDirection
        {
            get
            {
                byte[] direction = new byte[NumApproachesInMsg];

                // Skip the configured ApDesc
                int offset = NumApproachesInMsg * (_isLegacy ? 8 : 16) + 1;

                // Copy out the data portion from the response message
                for (int i = 0; i < direction.Length; i++) // Because this is out of order, we need to go through and save off each direction
                {
                    if ((ResponsePacket.Payload.Data != null) &&
                        (ResponsePacket.Payload.Data.Length > (i + offset)))
                    {
                        int tempDirection = ResponsePacket.Payload.Data[i + offset];
                        // Codes 1 and 5 mean left; every other value, including a missing byte,
                        // reads as right, so 'B' is never returned here.
                        switch (tempDirection)
                        {
                            case 0:
                                direction[i] = (byte)'R'; // Right - different from 'B'
                                break;
                            case 1:
                                direction[i] = (byte)'L'; // Left - different from 'B'
                                break;
                            case 4:
                                direction[i] = (byte)'R'; // Right
                                break;
                            case 5:
                                direction[i] = (byte)'L'; // Left
                                break;
                            default:
                                direction[i] = (byte)'R';
                                break;
                        }
                    }
                    else
                    {
                        direction[i] = (byte)'R';
                    }
                }
                return direction;
            }
            set
            {
                // Directions are placed after the TMSID and one description block per approach (8 bytes
                // legacy, 16 new), counted from the request's MsgSubID, which must be set before this runs.
                int size = RequestPacket.Payload.MsgSubID * (_isLegacy ? 8 : 16) + 1;

                // Increase size of the actual data array if necessary
                if (RequestPacket.Payload.Data.Length < value.Length + size)
                {
                    byte[] temp = RequestPacket.Payload.Data;
                    RequestPacket.Payload.Data = new byte[value.Length + size];

                    for (int i = 0; i < temp.Length && i < RequestPacket.Payload.Data.Length; i++)
                    {
                        RequestPacket.Payload.Data[i] = temp[i];
                    }
                }

                for (int i = 0; i < value.Length && (i + size) < RequestPacket.Payload.Data.Length; i++)
                {
                    RequestPacket.Payload.Data[i + size] = value[i]; // added 1 because already primed with TMSID
                }
            }
        }
        ///<summary>
        ///Gets or Sets the lanes per each approach in the message.
        ///</summary>
        private byte[] LanesPerApproach
        {
            get
            {
                if ((ResponsePacket.Payload == null) ||
                    (ResponsePacket.Payload.Data == null))
                {
                    return null;
                }

                byte[] lanes = new byte[NumApproachesInMsg];

                int size = 16; // size 16 total bytes for new format

                // Legacy support
                if (_isLegacy)
                {
                    size = 8; // size 8 total bytes for legacy format
                }

                // Lane counts follow the description blocks and the direction bytes: for 4
                // new-format approaches, 1 + 64 + 4 = 69.
                int offset = 1 + NumApproachesInMsg * size;

                // Skip the configured ApDesc
                offset += NumApproachesInMsg * 1;

                // Copy out the data portion from the response message
                for (int i = 0; i < lanes.Length; i++)
                {
                    if ((ResponsePacket.Payload.Data != null) &&
                        (ResponsePacket.Payload.Data.Length > (i + offset)))
                    {
                        lanes[i] = ResponsePacket.Payload.Data[i + offset];
                    }
                    else
                    {
                        lanes[i] = 0;
                    }
                }
                return lanes;
            }
            set
            {
                int size = 16; // size 16 total bytes for new format

                // Legacy support
                if (_isLegacy)
                {
                    size = 8; // size 8 total bytes for legacy format
                }

                // Uses value.Length as the approach count, so the array must have one entry per
                // approach in the message.
                int offset = 1 + value.Length * size;
                offset += value.Length * 1;
                // Put it into the message
                if (RequestPacket.Payload.Data != null)
                {
                    for (int i = 0; (i < value.Length) && (i + offset) < RequestPacket.Payload.Data.Length; i++)
                    {
                        RequestPacket.Payload.Data[offset + i] = value[i];
                    }
                }
            }
        }
        ///<summary>
        ///Gets or Sets the approach information for each approach in the message.
        ///</summary>
        public ApproachInformation[] Approaches
        {
            get
            {
                // Create holders for the information
                ApproachInformation[] approaches = new ApproachInformation[NumApproachesInMsg];
                string[] descriptions = ApproachDescriptions;
                byte[] direction = ApproachDirection;

                for (int i = 0; i < NumApproachesInMsg; i++)
                {
                    approaches[i] = new ApproachInformation();
                    approaches[i].Description = descriptions[i];
                    approaches[i].Direction = (char)direction[i];
                    approaches[i].Lanes = GetLanesInApproach(i);
                }

                return approaches;
            }
            set
            {
                int size = 16; // size 16 total bytes for new format

                // Legacy support
                if (_isLegacy)
                {
                    size = 8; // size 8 total bytes for legacy format
                }

                int numApproaches = value.Length;

                // TMSID, Lanes, Directions, and ApDesc are telegrapheds                        TMSID   LANES  DIR    ApDesc
                int packetSize = 1 + numApproaches * size + numApproaches * 1 + numApproaches * 1 + 1;

                // Size the packet appropriately
                byte[] lanesPerApproach = new byte[numApproaches];
                for (int i = 0; i < value.Length; i++)
                {
                    packetSize += value[i].Lanes.Length;
                    lanesPerApproach[i] = (byte)value[i].Lanes.Length;
                }

                // The buffer is replaced, so any earlier request data, including the TMSID byte,
                // resets to 0.
                RequestPacket.Payload.Data = new byte[packetSize];

                // Sets MsgSubID, which the direction setter later uses to find its offset, so this
                // must come before ApproachDirection is assigned.
                NumApproachesInMsg = (byte)numApproaches;
                // Written into the new buffer at 1 + size * n + n; the lane offsets below skip one
                // more byte per approach.
                LanesPerApproach = lanesPerApproach;

                // Store each approach
                string[] descriptions = new string[numApproaches];
                byte[] directions = new byte[numApproaches];

                for (int i = 0; i < numApproaches; i++)
                {
                    // 'L' is sent as code 1 and anything else as 0 (right), the codes the getter reads.
                    directions[i] = (byte)(value[i].Direction == 'L' ? 1 : 0);

                    descriptions[i] = value[i].Description;
                    // Store each approach description

                    byte[] lanes = new Byte[value[i].Lanes.Length];

                    for (int ii = 0; ii < lanes.Length; ii++)
                    {
                        lanes[ii] = (byte)value[i].Lanes[ii];
                    }

                    SetLanesInApproach(i, lanes, numApproaches, lanesPerApproach);
                }

                // Directions go in after the lanes; the descriptions come last because in the new
                // format their setter writes fixed 16-byte blocks.
                ApproachDirection = directions;
                ApproachDescriptions = descriptions;
            }
        }
        ///<summary>
        ///Gets the lanes in the specified approach.
        ///<param name="approach">the approach number</param>
        ///</summary>
        private int[] GetLanesInApproach(int approach)
        {
            int size = 16; // size 16 total bytes for new format

            // Legacy support
            if (_isLegacy)
            {
                size = 8; // size 8 total bytes for legacy format
            }

            // Lane numbers begin after the descriptions, the direction bytes and the lane-count
            // bytes, plus the counts of all earlier approaches.
            int offset = 1 + NumApproachesInMsg * size;

            // Skip the direction
            offset += NumApproachesInMsg * 1;

            // Skip the configured ApDesc
            offset += NumApproachesInMsg * 1;
            byte[] lanesPerApproach = LanesPerApproach;
            for (int i = 0; i < lanesPerApproach.Length && i < approach; i++)
            {
                offset += lanesPerApproach[i];
            }

            // Bytes missing from a short reply stay 0 in the returned array.
            int[] lanes = new int[lanesPerApproach[approach]];
            if (ResponsePacket.Payload.Data != null)
            {
                for (int i = 0; i < lanesPerApproach[approach] && ((i + offset < ResponsePacket.Payload.Data.Length)); i++)
                {
                    lanes[i] = ResponsePacket.Payload.Data[offset + i];
                }
            }

            return lanes;
        }
        ///<summary>
        ///Sets the lanes in the specified approach.
        ///<param name="approach">the approach number</param>
        ///<param name="lanes">the array of lanes for the approach</param>
        ///<param name="count">the total number of approaches in this message</param>
        ///<param name="lanesPerApproach">the array of lanes per approach for each approach</param>
        ///</summary>
        private void SetLanesInApproach(int approach, byte[] lanes, int count, byte[] lanesPerApproach)
        {
            int size = 16; // size 16 total bytes for new format

            // Legacy support
            if (_isLegacy)
            {
                size = 8; // size 8 total bytes for legacy format
            }

            int offset = 1 + count * size;

            // Skip the direction
            offset += count * 1;

            // Skip the configured ApDesc
            offset += count * 1;

            // Skip any lanes per approach before this one
            for (int i = 0; i < lanesPerApproach.Length && i < approach; i++)
            {
                offset += lanesPerApproach[i];
            }

            // Set the lanes
            if (RequestPacket.Payload.Data != null)
            {
                for (int i = 0; (i < lanes.Length) && ((i + offset) < RequestPacket.Payload.Data.Length); i++)
                {
                    RequestPacket.Payload.Data[offset + i] = lanes[i];
                }
            }
        }
    }
    ///<summary>
    ///Simple object for providing approach information.
    ///</summary>
    public class ApproachInformation
    {
        int[] _lanes;
        char _direction;
        string _description;

        ///<summary>
        ///Constructor
        ///</summary>
        public ApproachInformation()
        {
            // Lanes stays null until set; the Approaches setter reads Lanes.Length, so each entry
            // needs it set first.
            _lanes = null;
        }

        ///<summary>
        ///Gets or Sets the approach description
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
        ///Gets or Sets the approach direction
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
        ///Gets or Sets the lanes in the approach
        ///</summary>
        public int[] Lanes
        {
            get
            {
                return _lanes;
            }
            set
            {
                _lanes = value;
            }
        }
    }
}
