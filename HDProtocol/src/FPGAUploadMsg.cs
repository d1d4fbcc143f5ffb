/*
 * Builds a 0x91 write request from a stream, marked ready only if StoreData succeeds and the
 * stored bytes pass the CRC and length checks.
 */
using System.IO;

namespace HDProtocol
{
	public class FPGAUploadMsg : BaseUpgradeMsg
	{
		public static int FPGA_NUM_CHARS_PER_LINE = 10;
		public static int FPGA_NUM_BYTES_PER_LINE = 8;
		public static int FPAA_NUM_CHARS_PER_BYTE = 4;

		public static int FPGA_NUM_CHARS_IN_HEADER = 197;
		public static int FPGA_NUM_LINES_IN_HEADER = 7;

		public FPGAUploadMsg(Stream stream)
		{
			RequestPacket.Payload.MsgID = 0x91;
			RequestPacket.Payload.MsgSubID = 0xff;
			RequestPacket.Payload.Access = AccessType.write;

			_dataReady = false;

			if ((StoreData(stream)) &&
				(IsDataArrCRCValid) &&
				(IsDataArrValidLength))

			{
				_dataReady = true;
			}

			return;
		}

		public bool IsDataArrValidLength
		{
			get
			{
				bool a = false;
				bool b = false;

				if (_dataArr.Length % 4 == 0)
				{
					a = true;
				}

				// At most 60416 words are allowed, so 241664 bytes is the largest accepted size;
				// 241668 bytes gives 60417 words and fails.
				if (_dataArr.Length / 4 <= 60416)
				{
					b = true;
				}

				if (a && b)
				{
					return true;
				}

				return false;
			}
		}

	}
}
