using System;
using SSMHDLanguage;

namespace HDProtocol
{
    /// <summary>
    /// Reads four 4-byte revision words, DSP, algorithm, FPGA and FPAA, at offsets 0, 4, 8 and 12.
    /// Each is shown as 8 hex digits.
    /// </summary>
    public class VersionInformationMsg : HDMsg
    {
        private static char[] hexDigits = {
     '0', '1', '2', '3', '4', '5', '6', '7',
     '8', '9', 'A', 'B', 'C', 'D', 'E', 'F'};

        private static string ToHexString(byte[] bytes)
        {
            // X2 keeps leading zeros, so bytes 01 0A 00 FF give "010A00FF".
            return String.Format("{0:X2}{1:X2}{2:X2}{3:X2}", bytes[0], bytes[1], bytes[2], bytes[3]);
        }

        public VersionInformationMsg()
        {
            this.RequestPacket.Payload.MsgID = 4;   //0x04
            this.RequestPacket.Payload.MsgSubID = 255;
            this.RequestPacket.Payload.Access = AccessType.read;
        }

        #region Properties
        #region DSP version
        public String DSPCodeRev
        {
            get
            {
                // Return N/A if the data is not there.
                // Do not try to format dev/release build only, since
                // they may be out of sync:
                String ret = "";
                byte[] arrDSP = new byte[4];

                // Each field checks that the reply reaches its own end, 4, 8, 12 or 16 bytes. A
                // short reply makes only the later fields show N/A.
                if (this.ResponsePacket.Payload.Data != null && this.ResponsePacket.Payload.Data.Length >= 4)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        arrDSP[i] = this.ResponsePacket.Payload.Data[i];
                    }
                    ret = ToHexString(arrDSP);
                }
                else
                    ret = SSMHDStrings.STR("N/A");

                return ret;
            }
        }
        #endregion
        #region Algorithm version
        public String AlgorithmRev
        {
            get
            {
                // Return N/A if the data is not there.
                // Do not try to format dev/release build only, since
                // they may be out of sync:
                String ret = "";
                byte[] arrAlg = new byte[4];

                if (this.ResponsePacket.Payload.Data != null && this.ResponsePacket.Payload.Data.Length >= 8)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        arrAlg[i] = this.ResponsePacket.Payload.Data[i + 4];
                    }
                    ret = ToHexString(arrAlg);
                }
                else
                    ret = SSMHDStrings.STR("N/A");

                return ret;
            }

        }
        #endregion
        #region FPGA version
        public String FPGAVersion
        {
            get
            {
                // Return N/A if the data is not there.
                // Do not try to format dev/release build only, since
                // they may be out of sync:
                String ret = "";
                byte[] arrFpga = new byte[4];

                // The FPGA word needs 12 bytes.
                if (this.ResponsePacket.Payload.Data != null && this.ResponsePacket.Payload.Data.Length >= 12)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        arrFpga[i] = this.ResponsePacket.Payload.Data[i + 8];
                    }
                    ret = ToHexString(arrFpga);
                }
                else
                    ret = SSMHDStrings.STR("N/A");


                return ret;
            }

        }
        #endregion
        #region FPAA version
        public String FPAAVersion
        {
            get
            {
                // Return N/A if the data is not there.
                // Do not try to format dev/release build only, since
                // they may be out of sync:
                String ret = "";
                byte[] arrFpaa = new byte[4];

                // The FPAA word is the last one and needs all 16 bytes.
                if (this.ResponsePacket.Payload.Data != null && this.ResponsePacket.Payload.Data.Length >= 16)
                {
                    for (int i = 0; i < 4; i++)
                    {
                        arrFpaa[i] = this.ResponsePacket.Payload.Data[i + 12];
                    }
                    ret = ToHexString(arrFpaa);

                }
                else
                    ret = SSMHDStrings.STR("N/A");

                return ret;
            }

        }
        #endregion
        #endregion
    }
}
