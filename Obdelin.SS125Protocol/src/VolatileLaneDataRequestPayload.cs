/*
 * Builds the lane data read request, whose layout depends on whether the sensor OS is 1.3 or
 * newer. On 1.3 or newer it uses id 114 with a 4-byte body and puts the sub id in body byte 3.
 * Otherwise it uses id 107 with a 3-byte body and puts the sub id in the header. The first 3 body
 * bytes hold a big-endian lane index. The version flag is fixed at construction, and every setter
 * branches on it.
 */
using System;

namespace Obdelin.SS125Protocol
{
    public class VolatileLaneDataRequestPayload : Z1Payload
    {
        private readonly Boolean versionOneDotThree;
        private readonly int BUFFER_LENGTH = 7;	    // msg id, sub id, read write, index x 3

        public VolatileLaneDataRequestPayload(string osVersion)
        {
            this.versionOneDotThree = VolatileLaneDataResponsePayload.IsOneDotThreeOrGreater(osVersion);

            // the buffer is sized appropriately for OS version when first instantiated
            data = new byte[versionOneDotThree ? 4 : 3];
            Header.MessageId = (byte)(versionOneDotThree ? 114 : 107);

            // buffer may be bigger or smaller for 1.3 -- because of the volatile subid added
            this.BUFFER_LENGTH = versionOneDotThree ? 8 : 7;

            Header.ReadWrite = 0;
        }


        // instantiator for deserializing message buffer
        public VolatileLaneDataRequestPayload(byte[] bytes, bool isVersionOneDotThree)
        {
            this.versionOneDotThree = isVersionOneDotThree;

            // buffer may be bigger or smaller for 1.3 -- because the volatile subid added
            this.BUFFER_LENGTH = versionOneDotThree ? 8 : 7;

            // BUFFER_LENGTH must be set before this line, because the setter's length check calls
            // GetBufferLength and needs an exact match of 8 or 7 bytes.
            this.Buffer = bytes;
        }

        protected override int GetBufferLength()
        {
            return BUFFER_LENGTH;
        }

        public void SetMessageSubId(byte b)
        {
            if (versionOneDotThree)
            {
                // On 1.3 or newer the header sub id becomes 1 and the requested value goes to body
                // byte 3, which needs the 4-byte body.
                Header.MessageSubId = 1;
                this.data[3] = b;
            }
            else
            {
                Header.MessageSubId = b;
            }
        }

        public void SetNonVolatile(bool nonVolatile)
        {
            if (versionOneDotThree)
            {
                // 4 marks non-volatile and 1 marks volatile. Calling this after SetMessageSubId
                // overwrites that header value. On older versions nothing changes.
                Header.MessageSubId = (byte)(nonVolatile ? 4 : 1);
            }
        }

        public bool IsNonVolatile()
        {
            bool isNonVol = false;

            if ((versionOneDotThree == true) && (Header.MessageSubId == 4))
            {
                isNonVol = true;
            }

            return isNonVol;
        }

        public uint Index
        {
            get
            {
                return (uint)(ByteFormat.ByteArrayToLong(this.GetIndex()));
            }
            set
            {
                this.SetIndex(value);
            }
        }
        private byte[] GetIndex()
        {
            byte[] bytes = new byte[3];
            for (int i = 0; i < 3; i++)
            {
                bytes[i] = this.data[i];
            }

            return bytes;
        }
        private void SetIndex(uint index)
        {
            // Keeps only the low 3 bytes, in big-endian order: 0x010203 becomes 01 02 03, and
            // 0x1000000 becomes 00 00 00.
            byte[] temp = ByteFormat.LongToByteArray(index, 3);
            for (int i = 0; i < 3; i++)
            {
                this.data[i] = temp[i];
            }
        }

        public bool IsOneDotThree
        {
            get
            {
                return versionOneDotThree;
            }
        }
    }
}
