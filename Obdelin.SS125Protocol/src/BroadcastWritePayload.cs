/*
 * Builds or parses a Z1 message with id 10 in write mode whose one-byte body is exposed as
 * DataFlag.
 */
using System;

namespace Obdelin.SS125Protocol
{
    public class BroadcastWritePayload : Z1Payload
    {
        private readonly int BUFFER_LENGTH = 4;

        public BroadcastWritePayload()
        {
            this.data = new byte[1];
            this.Header.MessageId = 10;
            this.Header.ReadWrite = 1;
        }

        public BroadcastWritePayload(byte[] bytes)
        {
            // The inherited setter rejects any buffer that is not exactly 4 bytes long, then
            // splits it into header, body and CRC.
            this.Buffer = bytes;
        }

        protected override int GetBufferLength()
        {
            return BUFFER_LENGTH;
        }

        public byte DataFlag
        {
            get
            {
                return data[0];
            }
            set
            {
                this.data[0] = value;
            }
        }
    }
}
