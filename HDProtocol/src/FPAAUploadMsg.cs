using System.IO;

namespace HDProtocol
{
	public class FPAAUploadMsg : BaseUpgradeMsg
	{
		public FPAAUploadMsg(Stream stream)
		{
			RequestPacket.Payload.MsgID = 0x92;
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

		/// <summary>
		/// Words of four bytes, capped at 1022 words (4088 bytes); 4090 bytes fails the first test,
		/// 4092 the second.
		/// </summary>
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

				if (_dataArr.Length / 4 <= 1022) // Since the buffer on the hardware is limited, we are not going to allow this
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
