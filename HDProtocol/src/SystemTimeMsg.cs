/*
 * Reads or writes the sensor clock with message 14. The response's first eight bytes become a
 * Timestamp, and a written Timestamp is converted to UTC and stored as an eight-byte value.
 */
using LorvoRa.Time;

namespace HDProtocol
{
    public class SystemTimeMsg : HDMsg
    {
        public SystemTimeMsg(HDMsg.AccessType access)
        {
            RequestPacket.Payload.MsgID = 14;
            RequestPacket.Payload.MsgSubID = 0xFF;

            RequestPacket.Payload.Access = AccessType.read;
            if (access == AccessType.write)
                RequestPacket.Payload.Access = AccessType.write;
        }

        public LorvoRa.Time.Timestamp Timestamp
        {
            get
            {
                if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null) return null;

                // Only the first eight response bytes are copied; any later bytes are ignored.
                byte[] dataBytes = new byte[8];
                for (int i = 0; i < dataBytes.Length; i++)
                    dataBytes[i] = ResponsePacket.Payload.Data[i];
                return new LorvoRa.Time.Timestamp(dataBytes, true);
            }

            set
            {
                // Converted to universal time first so the sensor receives UTC.
                LorvoRa.Time.Timestamp utcTime = value.ToUniversalTime();
                RequestPacket.Payload.Data = StoreBytesToBuffer(RequestPacket.Payload.Data, 0, 8, utcTime.Long);
            }
        }
    }
}
