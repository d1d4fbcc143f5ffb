/*
 * Requests the same response layout that CurrentLaneDataMsg parses, but under message ID 0x6c;
 * this constructor runs after the base one and overwrites its 0x6b request header.
 */
using SSMHDLanguage;
namespace HDProtocol
{
    /// <summary>
    /// Summary description for CurrentApproachDataMsg.
    /// </summary>
    public class CurrentApproachDataMsg : CurrentLaneDataMsg
    {
        public CurrentApproachDataMsg()
        {
            this.RequestPacket.Payload.MsgID = 0x6c;
            this.RequestPacket.Payload.MsgSubID = 0x00;
            this.RequestPacket.Payload.Access = AccessType.read;
            this.RequestPacket.Payload.Data = new byte[3];
            this.AddedTimeout = 1000;
        }
        #region Public Properties
        #endregion
    }
}
