using System;
using System.Text;
using SSMHDLanguage;

namespace HDProtocol
{
    /// <summary>
    /// Get/Set the MsgID 0x2F info.
    /// </summary>
    public class RFHardwareInfoMsg : HDMsg
    {
        #region Constructor
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="access">Indicates if this is a request to read or write the data.</param>
        public RFHardwareInfoMsg(AccessType access) : base()
        {
            this.RequestPacket.Payload.MsgID = 47;   //0x2F
            this.RequestPacket.Payload.MsgSubID = 255;
            this.RequestPacket.Payload.Access = AccessType.read;
            if (access == AccessType.write)
            {
                // Writes use sub-ID 0xA6 instead of 0xFF. The firmware expects this pairing, so
                // keep it as it is.
                this.RequestPacket.Payload.MsgSubID = 166; // HEX A6 - This is odd. This disobeys the protocol. But this is the agreement between fw and dll team.
                this.RequestPacket.Payload.Access = AccessType.write;
                // The write payload is laid out as 4 date bytes (year 0-1, month 2, day 3), then
                // three 30-byte fields at offsets 4, 34 and 64, for 94 bytes in total.
                this.RequestPacket.Payload.Data = new byte[4 + 30 + 30 + 30];
            }
            // Extra time allowed for the reply, because the device does flash operations for this
            // command.
            this.AddedTimeout = 1000; // since there are flash operations in this command.
        }
        #endregion
        #region Attributes
        #region Year
        public Int32 Year
        {
            get
            {
                if (this.ResponsePacket.Payload != null && this.ResponsePacket.Payload.Data != null)
                {
                    // The year is two BCD bytes. For example, 0x20 0x14 decodes to 2014.
                    byte[] arr = { ResponsePacket.Payload.Data[0], ResponsePacket.Payload.Data[1] };
                    return BinaryCodedDecimalToInt(arr);    // Convert BCD array to Int
                }
                else
                    return 0;
            }
            set
            {
                // Values above 10000 become 2014 and values below 2013 become 2013. Anything in
                // between is stored as given.
                if (value > 10000)
                    value = 2014;
                else if (value < 2013)
                    value = 2013;

                // The year is stored as two BCD bytes, matching how reads decode it.
                RequestPacket.Payload.Data[0] = (byte)(((value / 1000 % 10) << 4) | (value / 100 % 10));
                RequestPacket.Payload.Data[1] = (byte)(((value / 10 % 10) << 4) | (value % 10));
            }
        }
        #endregion
        #region Month
        public Int32 Month
        {
            get
            {
                if (this.ResponsePacket.Payload != null && this.ResponsePacket.Payload.Data != null)
                {
                    byte[] arr = { ResponsePacket.Payload.Data[2] };
                    return BinaryCodedDecimalToInt(arr); // Convert BCD to Int
                }
                else
                    return 0;
            }
            set
            {
                if (value > 12)
                    value = 12;
                else if (value < 1)
                    value = 1;

                RequestPacket.Payload.Data[2] = (byte)(((value / 10) << 4) | (value % 10));
            }
        }
        #endregion
        #region Day
        public Int32 Day
        {
            get
            {
                if (this.ResponsePacket.Payload != null && this.ResponsePacket.Payload.Data != null)
                {
                    byte[] arr = { ResponsePacket.Payload.Data[3] };
                    return BinaryCodedDecimalToInt(arr); // Convert BCD to Int
                }
                else
                    return 0;
            }
            set
            {
                if (value > 31)
                    value = 31;
                else if (value < 1)
                    value = 1;

                RequestPacket.Payload.Data[3] = (byte)(((value / 10) << 4) | (value % 10));
            }
        }
        #endregion
        #region RFSerialNumber
        /// <summary>
        /// CreateString and the setter get no null guard, so the setter needs the write-mode
        /// buffer. On a read-mode message Data has not been allocated.
        /// </summary>
        public String RFSerialNumber
        {
            get
            {
                return CreateString(this.ResponsePacket.Payload.Data, 4, 30);
            }
            set
            {
                StoreBytesToBuffer(this.RequestPacket.Payload.Data, 4, 30, value);
            }
        }

        /// <summary>
        /// Byte-level access to the RFSerialNumber variable.
        /// </summary>
        /// <remarks>This property should be used when reading or writing the RFSerialNumber to the radar. It is not advisable to 
        /// change the length of the Byte array when setting the property.</remarks>
        public byte[] RFSerialNumberBytes
        {
            get
            {
                byte[] arr = new byte[30];
                arr.Initialize();
                if (this.ResponsePacket.Payload != null && this.ResponsePacket.Payload.Data != null)
                {
                    // A short reply leaves the remaining bytes zero instead of throwing.
                    for (int i = 0; i < 30 && 4 + i < this.ResponsePacket.Payload.Data.Length; i++)
                    {
                        arr[i] = this.ResponsePacket.Payload.Data[4 + i];
                    }
                }
                return arr;
            }
            set
            {
                if (value != null)
                {
                    // Input longer than 30 bytes is cut off. Shorter input leaves the rest of the
                    // field unchanged.
                    for (int i = 0; i < 30 && i < value.Length; i++)
                    {
                        this.RequestPacket.Payload.Data[4 + i] = value[i];
                    }
                }
            }
        }

        #endregion
        #region RFBoardType
        public String RFBoardType
        {
            get
            {
                return CreateString(this.ResponsePacket.Payload.Data, 34, 30);
            }
            set
            {
                StoreBytesToBuffer(this.RequestPacket.Payload.Data, 34, 30, value);
            }
        }

        /// <summary>
        /// Byte-level access to the RFBoardType variable.
        /// </summary>
        /// <remarks>This property should be used when reading or writing the RFBoardType to the radar. It is not advisable to 
        /// change the length of the Byte array when setting the property.</remarks>
        public byte[] RFBoardTypeBytes
        {
            get
            {
                byte[] arr = new byte[30];
                arr.Initialize();
                if (this.ResponsePacket.Payload != null && this.ResponsePacket.Payload.Data != null)
                {
                    // Same rule as the serial number: copy what the reply holds, up to 30 bytes
                    // from offset 34.
                    for (int i = 0; i < 30 && 34 + i < this.ResponsePacket.Payload.Data.Length; i++)
                    {
                        arr[i] = this.ResponsePacket.Payload.Data[34 + i];
                    }
                }
                return arr;
            }
            set
            {
                if (value != null)
                {
                    for (int i = 0; i < 30 && i < value.Length; i++)
                    {
                        this.RequestPacket.Payload.Data[34 + i] = value[i];
                    }
                }
            }
        }

        #endregion
        #region ExpansionSerialNumberString
        public String RFExpansionString
        {
            get
            {
                return CreateString(this.ResponsePacket.Payload.Data, 64, 30);
            }
            set
            {
                StoreBytesToBuffer(this.RequestPacket.Payload.Data, 64, 30, value);
            }
        }

        /// <summary>
        /// Byte-level access to the ExpansionSerialNumberString variable.
        /// </summary>
        /// <remarks>This property should be used when reading or writing the ExpansionSerialNumberString to the radar. It is not advisable to 
        /// change the length of the Byte array when setting the property.</remarks>
        public byte[] RFExpansionStringBytes
        {
            get
            {
                byte[] arr = new byte[30];
                arr.Initialize();
                if (this.ResponsePacket.Payload != null && this.ResponsePacket.Payload.Data != null)
                {
                    // Same rule again, for the field at offset 64.
                    for (int i = 0; i < 30 && 64 + i < this.ResponsePacket.Payload.Data.Length; i++)
                    {
                        arr[i] = this.ResponsePacket.Payload.Data[64 + i];
                    }
                }
                return arr;
            }
            set
            {
                if (value != null)
                {
                    for (int i = 0; i < 30 && i < value.Length; i++)
                    {
                        this.RequestPacket.Payload.Data[64 + i] = value[i];
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// When writing the RFHardwareInfo command back to the radar, if there is an error this
        /// flag will be true. Check for the error string.
        /// </summary>
        public Boolean Error
        {
            // The device signals an error reply with sub-ID 2. Any other sub-ID counts as success.
            get
            {
                // 2 is aways returned up in case this is an error-response command:
                if (this.ResponsePacket.Payload.MsgSubID == 2)
                    return true;
                else
                    return false;
            }
        }
        #endregion

        #region Support Methods
        /// <summary>
        /// Converts a decimal number to Binary Coded Decimal number.
        /// </summary>
        /// <param name="val">Integer to convert to BCD.</param>
        /// <returns>Byte Array containing BCD.</returns>
        private byte[] IntToBinaryCodedDecimal(int val)
        {
            // Counts decimal digits by raising a power of ten until it reaches val. For example,
            // val 2014 gives 4 digits.
            int size = 0;
            int bigness = 1;
            while (bigness < val)
            {
                bigness = bigness * 10;
                size++;
            }

            // Go 1 larger for an even multiple of 4 bits:
            if (size % 2 > 0)
                size++;

            int[] buffer = new int[size];
            int index = 0;

            // Collect the individual digits:
            bigness = val;
            for (int pow = size; pow > 0; pow--)
            {
                int digitSize = (int)Math.Pow(10, pow - 1);
                int temp = bigness / digitSize;
                bigness = bigness - (temp * digitSize);

                buffer[index++] = temp;
            }

            byte[] output = new byte[size / 2];

            // Pack the digits to bytes:
            index = 0;
            for (int i = 0; i < output.Length && index < buffer.Length; index = index + 2, i++)
            {
                // High nibble first. For example, the digits 2,0,1,4 become 0x20 0x14.
                output[i] = (byte)((buffer[index] << 4) | buffer[index + 1]);
            }

            return output;
        }

        /// <summary>
        /// Converts a Binary Coded Decimal Byte Array.
        /// </summary>
        /// <param name="arr">BCD Byte Array (little endian order).</param>
        /// <returns>Integer.</returns>
        private Int32 BinaryCodedDecimalToInt(byte[] arr)
        {
            int output = 0;

            byte tbyte = 0;
            int pow = 0;
            // Reverse order for Endian Default Encoding:
            for (int i = arr.Length - 1; i >= 0; i--)
            {
                tbyte = arr[i];
                output += (tbyte & 0x0F) * (int)(Math.Pow(10, pow++));
                output += (tbyte >> 4) * (int)(Math.Pow(10, pow++));
            }

            return output;
        }
        #endregion

    }
}
