namespace Obdelin.SS125Protocol {
    /// <summary>
    /// Represents a header of a DSP payload message.
    /// </summary>
    public class Z1PayloadHeader {
        /// <summary>
        /// Three bytes: message id, sub id and read/write flag.
        /// </summary>
        byte[] buffer = new byte[3];

        /// <summary>
        /// Class constructor. Needed by the serializer to instantiate the object.
        /// </summary>
        public Z1PayloadHeader() : base() { }

        /// <summary>
        /// Class contstructor
        /// </summary>
        /// <param name="bytes">the initial underlying buffer for this payload</param>
        public Z1PayloadHeader(byte[] bytes) {
            this.Buffer = bytes;
        }

        /// <summary>
        /// Getter/Setter for the buffer
        /// </summary>
        public byte[] Buffer {
            get { return this.buffer; }
            set {
                // Null or wrong-length input is ignored and the previous buffer is kept. A valid
                // array is stored by reference, not copied.
                if (value != null && value.Length == 3) {
                    this.buffer = value;
                }
            }
        }

        /// <summary>
        /// Message ID, command for the Config Payload( <see cref="Command"/>)
        /// </summary>
        public byte MessageId {
            get { return this.buffer[0]; }
            set { this.buffer[0] = value; }
        }

        /// <summary>
        /// Message subid, lane id for a request lane data
        /// </summary>
        public byte MessageSubId {
            get { return this.buffer[1]; }
            set { this.buffer[1] = value; }
        }

        /// <summary>
        /// Read or Write for the incoming config settings
        /// </summary>
        public byte ReadWrite {
            get { return this.buffer[2]; }
            set { this.buffer[2] = value; }
        }
    }
}
