/*
 * Sends message 7 as a read and cuts the response data into three consecutive 8-byte fields:
 * power-up at offset 0, power-down at offset 8 and reboot at offset 16. Each getter copies its
 * slice into a fresh array and passes it with true to the Timestamp constructor. If the response
 * has no payload or data, each getter returns a default-constructed Timestamp instead.
 */
namespace HDProtocol
{
    /// <summary>
    /// Implements the MsgID 0x07 Get Power Event. Returns the power up,
    /// power down and reboot timestamps of the response.
    /// </summary>
    public class GetPowerEventMsg : HDMsg
    {

        #region Constructor
        public GetPowerEventMsg()
        {
            this.RequestPacket.Payload.MsgID = 7;
            this.RequestPacket.Payload.MsgSubID = 255;
            this.RequestPacket.Payload.Access = AccessType.read;
        }
        #endregion

        #region Attributes
        #region Power Up
        public LorvoRa.Time.Timestamp PowerUp
        {
            get
            {
                if (ResponsePacket.Payload != null && ResponsePacket.Payload.Data != null)
                {
                    // The field is copied into its own 8-byte array so the Timestamp constructor
                    // sees only these bytes and not the rest of the response.
                    byte[] tempArr = new byte[8];
                    for (int i = 0; i < tempArr.Length; i++)
                    {
                        tempArr[i] = ResponsePacket.Payload.Data[i];
                    }
                    return new LorvoRa.Time.Timestamp(tempArr, true);
                }
                else
                    return new LorvoRa.Time.Timestamp();
            }
        }
        #endregion
        #region Power Down
        public LorvoRa.Time.Timestamp PowerDown
        {
            get
            {
                if (ResponsePacket.Payload != null && ResponsePacket.Payload.Data != null)
                {
                    byte[] tempArr = new byte[8];
                    for (int i = 0; i < tempArr.Length; i++)
                    {
                        // The offset of 8 skips the power-up field. For example, i = 0 reads
                        // Data[8] and i = 7 reads Data[15].
                        tempArr[i] = ResponsePacket.Payload.Data[i + 8];
                    }
                    return new LorvoRa.Time.Timestamp(tempArr, true);
                }
                else
                    return new LorvoRa.Time.Timestamp();
            }
        }
        #endregion
        #region Reboot
        public LorvoRa.Time.Timestamp Reboot
        {
            get
            {
                if (ResponsePacket.Payload != null && ResponsePacket.Payload.Data != null)
                {
                    byte[] tempArr = new byte[8];
                    for (int i = 0; i < tempArr.Length; i++)
                    {
                        // The offset of 16 skips the two earlier 8-byte fields, so this getter
                        // reads Data[16] through Data[23].
                        tempArr[i] = ResponsePacket.Payload.Data[i + 16];
                    }
                    return new LorvoRa.Time.Timestamp(tempArr, true);
                }
                else
                    return new LorvoRa.Time.Timestamp();
            }
        }
        #endregion
        #endregion
    }
}
