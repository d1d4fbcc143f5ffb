/*
 * Defines the sensor time messages on id 14. The read request has an empty body, and the
 * response's 8-byte body holds the packed date and time. The write request reuses the response
 * layout with ReadWrite set to 1. Each type parses bytes through the Buffer setter inherited from
 * Z1Payload, which checks the length first.
 */
using System;

namespace Obdelin.SS125Protocol
{
    public class GetSensorTimeRequestPayload : Z1Payload
    {
        private readonly int BUFFER_LENGTH = 4;		// 4 bytes: id, subid, access

        public GetSensorTimeRequestPayload()
        {
            this.data = new byte[0];
            this.Header.MessageId = 14;
            this.Header.MessageSubId = 0;
            this.Header.ReadWrite = 0;
        }

        public GetSensorTimeRequestPayload(byte[] bytes)
        {
            // This check runs before deserializing. The inherited check also expects 4, because
            // GetBufferLength is not overridden here.
            if (bytes.Length != BUFFER_LENGTH)
            {
                throw new SS125ProtocolException(string.Format("GetSensorTime payload expects initial buffer length {0}, but received {1}", BUFFER_LENGTH, bytes.Length));
            }

            this.Buffer = bytes;
        }
    }


    // Message ID: 14, Sub-ID: 0, Read/Write: 0
    public class GetSensorTimeResponsePayload : Z1Payload
    {
        private readonly int BUFFER_LENGTH = 12;

        public GetSensorTimeResponsePayload()
        {
            this.Init();
        }
        public GetSensorTimeResponsePayload(byte[] bytes)
        {
            this.Buffer = bytes;
        }

        protected override int GetBufferLength()
        {
            return BUFFER_LENGTH;
        }

        private void Init()
        {
            this.data = new byte[8];
            this.Header.MessageId = 14;
            this.Header.ReadWrite = 0;
        }

        // Sensor time is encoded to 8 bytes.
        public DateTime SensorDateTime
        {
            get
            {
                // A body shorter than 8 bytes yields the default DateTime instead of an exception.
                DateTime dateTime = new DateTime();

                if (this.data.Length >= 8)
                    dateTime = ByteFormat.GetDateTime(this.data);

                return dateTime;
            }
            set
            {
                // Replaces the body with a new 8-byte array in the same packing that the getter
                // decodes.
                this.data = ByteFormat.DateTimeToByteArray(value);
            }
        }
    }

    public class SensorTimeWriteRequestPayload : GetSensorTimeResponsePayload
    {
        private readonly int BUFFER_LENGTH = 12;

        public SensorTimeWriteRequestPayload()
            : base()
        {
            // base() has already run Init, which set ReadWrite to 0, so this assignment must come
            // after it.
            this.Header.ReadWrite = 1;
        }

        public SensorTimeWriteRequestPayload(byte[] bytes)
            : base(bytes)
        {
            // base(bytes) deserializes first, and its setter already compares the length against
            // the inherited value of 12.
            if (bytes.Length != BUFFER_LENGTH)
            {
                throw new SS125ProtocolException(string.Format("Sensor time WRITE payload expects initial buffer length {0}, but received {1}", BUFFER_LENGTH, bytes.Length));
            }
        }
    }
}
