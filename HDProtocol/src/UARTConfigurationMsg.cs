/*
 * Reads or writes the sensor's serial-port settings with message 5. Request and response payloads
 * share one fixed layout: bytes 0-3 hold a one-byte baud setting for UARTs 0 to 3, bytes 4-11 hold
 * four two-byte turnaround times, bytes 12-14 hold three handshake flags, and bytes 15-17 hold
 * three termination flags. Getters decode the response packet, while setters patch an existing
 * request buffer, which this class never allocates.
 */
namespace HDProtocol
{
    public class UARTConfigurationMsg : HDMsg
    {
        /// <summary>
        /// Any access other than write is sent as a read.
        /// </summary>
        public UARTConfigurationMsg(AccessType access)
        {
            RequestPacket.Payload.MsgID = 5;
            RequestPacket.Payload.MsgSubID = 0xFF;

            RequestPacket.Payload.Access = AccessType.read;
            if (access == AccessType.write)
                RequestPacket.Payload.Access = AccessType.write;
        }

        public int UART0BaudRate
        {
            get
            {
                // With no payload or data the getter returns 0, the same as a real zero setting.
                // The raw byte is returned without translation to a baud rate.
                if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null) return 0;
                return ResponsePacket.Payload.Data[0];
            }

            set
            {
                // Writes only when the request buffer exists and reaches this offset. Otherwise
                // the value is dropped, so a too-short buffer leaves the setting unchanged in the
                // message.
                if (RequestPacket.Payload.Data != null && RequestPacket.Payload.Data.Length >= 1)
                    RequestPacket.Payload.Data[0] = (byte)value;
            }
        }

        /// <summary>
        /// Second baud byte, at offset 1, with the same null and length rules as UART 0.
        /// </summary>
        public int UART1BaudRate
        {
            get
            {
                if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null) return 0;
                return ResponsePacket.Payload.Data[1];
            }

            set
            {
                if (RequestPacket.Payload.Data != null && RequestPacket.Payload.Data.Length >= 2)
                    RequestPacket.Payload.Data[1] = (byte)value;
            }
        }

        public int UART2BaudRate
        {
            get
            {
                if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null) return 0;
                return ResponsePacket.Payload.Data[2];
            }

            set
            {
                if (RequestPacket.Payload.Data != null && RequestPacket.Payload.Data.Length >= 3)
                    RequestPacket.Payload.Data[2] = (byte)value;
            }
        }

        /// <summary>
        /// Baud byte for UART 3, at offset 3; the setter needs a buffer of at least 4 bytes.
        /// </summary>
        public int UART3BaudRate
        {
            get
            {
                if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null) return 0;
                return ResponsePacket.Payload.Data[3];
            }

            set
            {
                if (RequestPacket.Payload.Data != null && RequestPacket.Payload.Data.Length >= 4)
                    RequestPacket.Payload.Data[3] = (byte)value;
            }
        }

        /// <summary>
        /// Turnaround times are two-byte values read with CreateInt, starting at offsets 4, 6, 8
        /// and 10 for UARTs 0 to 3.
        /// </summary>
        public int UART0TurnAroundTime
        {
            get
            {
                if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null) return 0;
                return CreateInt(ResponsePacket.Payload.Data, 4, 2);
            }

            set
            {
                // Needs at least 6 bytes so that offsets 4 and 5 both fit. StoreBytesToBuffer
                // writes the value into them, and its return value is not used here.
                if (RequestPacket.Payload.Data != null && RequestPacket.Payload.Data.Length >= 6)
                    StoreBytesToBuffer(RequestPacket.Payload.Data, 4, 2, value);
            }
        }

        public int UART1TurnAroundTime
        {
            get
            {
                if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null) return 0;
                return CreateInt(ResponsePacket.Payload.Data, 6, 2);
            }

            set
            {
                if (RequestPacket.Payload.Data != null && RequestPacket.Payload.Data.Length >= 8)
                    StoreBytesToBuffer(RequestPacket.Payload.Data, 6, 2, value);
            }
        }

        public int UART2TurnAroundTime
        {
            get
            {
                if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null) return 0;
                return CreateInt(ResponsePacket.Payload.Data, 8, 2);
            }

            set
            {
                if (RequestPacket.Payload.Data != null && RequestPacket.Payload.Data.Length >= 10)
                    StoreBytesToBuffer(RequestPacket.Payload.Data, 8, 2, value);
            }
        }

        /// <summary>
        /// Last turnaround field, in bytes 10 and 11; the setter needs a 12-byte buffer.
        /// </summary>
        public int UART3TurnAroundTime
        {
            get
            {
                if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null) return 0;
                return CreateInt(ResponsePacket.Payload.Data, 10, 2);
            }

            set
            {
                if (RequestPacket.Payload.Data != null && RequestPacket.Payload.Data.Length >= 12)
                    StoreBytesToBuffer(RequestPacket.Payload.Data, 10, 2, value);
            }
        }

        /// <summary>
        /// Handshake flags follow at bytes 12 to 14 as single raw bytes: RS-232 first, then the two
        /// expansion ports.
        /// </summary>
        public int RS232HWHandshake
        {
            get
            {
                if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null) return 0;
                return ResponsePacket.Payload.Data[12];
            }

            set
            {
                // The int is narrowed to a byte, so only its low eight bits are stored; for
                // example, 257 is written as 1.
                if (RequestPacket.Payload.Data != null && RequestPacket.Payload.Data.Length >= 13)
                    RequestPacket.Payload.Data[12] = (byte)value;
            }
        }

        public int ExpPort0HWHandshake
        {
            get
            {
                if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null) return 0;
                return ResponsePacket.Payload.Data[13];
            }

            set
            {
                if (RequestPacket.Payload.Data != null && RequestPacket.Payload.Data.Length >= 14)
                    RequestPacket.Payload.Data[13] = (byte)value;
            }
        }

        public int ExpPort1HWHandshake
        {
            get
            {
                if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null) return 0;
                return ResponsePacket.Payload.Data[14];
            }

            set
            {
                if (RequestPacket.Payload.Data != null && RequestPacket.Payload.Data.Length >= 15)
                    RequestPacket.Payload.Data[14] = (byte)value;
            }
        }

        /// <summary>
        /// Termination flags occupy bytes 15 to 17. Byte 17 is the last field, so an 18-byte
        /// request buffer lets every setter write.
        /// </summary>
        public int RS485Termination
        {
            get
            {
                if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null) return 0;
                return ResponsePacket.Payload.Data[15];
            }

            set
            {
                // Written only when the buffer holds at least 16 bytes, which reaches offset 15.
                if (RequestPacket.Payload.Data != null && RequestPacket.Payload.Data.Length >= 16)
                    RequestPacket.Payload.Data[15] = (byte)value;
            }
        }

        public int ExpPort0Termination
        {
            get
            {
                if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null) return 0;
                return ResponsePacket.Payload.Data[16];
            }

            set
            {
                if (RequestPacket.Payload.Data != null && RequestPacket.Payload.Data.Length >= 17)
                    RequestPacket.Payload.Data[16] = (byte)value;
            }
        }

        public int ExpPort1Termination
        {
            get
            {
                if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null) return 0;
                return ResponsePacket.Payload.Data[17];
            }

            set
            {
                if (RequestPacket.Payload.Data != null && RequestPacket.Payload.Data.Length >= 18)
                    RequestPacket.Payload.Data[17] = (byte)value;
            }
        }
    }
}
