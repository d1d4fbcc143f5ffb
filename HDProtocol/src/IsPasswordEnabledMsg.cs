namespace HDProtocol
{
    ///<summary>
    ///Message HDLL_IS_PASSWORD_ENABLED.  Reads if password is enabled.
    ///</summary>
    public class IsPasswordEnabledMsg: HDMsg
    {
        ///<summary>
        ///Constructor. HDMsg.
        ///</summary>
        public IsPasswordEnabledMsg()
        {

            this.RequestPacket.Payload.MsgID = 0x1F;
            this.RequestPacket.Payload.MsgSubID = 0xFF;
            this.RequestPacket.Payload.Access = AccessType.read;
        }
        ///<summary>
        ///Gets the state of the password enabled flag
        ///</summary>
        public bool PasswordEnabled
        {
            get
            {
                // Only a one-byte reply is interpreted; any non-zero byte means enabled, and a
                // missing or odd-sized reply reads as disabled.
                if ((ResponsePacket.Payload.Data != null) &&
                    (ResponsePacket.Payload.Data.Length == 1))
                {
                    if (ResponsePacket.Payload.Data[0] == 0x00)
                    {
                        return false;
                    }
                    return true;
                }

                return false;
            }
        }
    }
}
