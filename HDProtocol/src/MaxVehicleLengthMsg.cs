/*
 * A settings message with sub-ID 1 on top of the base class's access handling. It exposes the base
 * class's Float16Value as an integer maximum vehicle length.
 */
using System;
using SSMHDLanguage;

namespace HDProtocol
{
    public class MaxVehicleLengthMsg : ChangeExtraSettingsMsg
    {
        public MaxVehicleLengthMsg(AccessType access)
            : base(access)
        {
            this.RequestPacket.Payload.MsgSubID = 1;
        }

        #region Attributes
        #region MaxVehicleLength
        public Int32 MaxVehicleLength
        {
            get
            {
                return this.Float16Value;
            }
            set
            {
                this.Float16Value = value;
            }
        }
        #endregion
        #endregion
    }
}
