/*
 * Builds 0x90 write requests: a code upload read from a stream, ready only if StoreData succeeds
 * and the CRC and length checks pass, or a sub-ID 0x0A request carrying the low bytes of year,
 * month and day.
 */
using System.IO;

namespace HDProtocol
{
	public class DSPCodeUploadMsg : BaseUpgradeMsg
	{
		public DSPCodeUploadMsg(Stream stream,
			long length)
		{
			RequestPacket.Payload.MsgID = 0x90;
			RequestPacket.Payload.MsgSubID = 0x00;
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

		public DSPCodeUploadMsg(int year, int month, int day)
		{
			RequestPacket.Payload.MsgID = 0x90;
			RequestPacket.Payload.MsgSubID = 0x0A;
			RequestPacket.Payload.Access = AccessType.write;

			RequestPacket.Payload.Data = new byte[3];

			RequestPacket.Payload.Data[0] = (byte)year;
			RequestPacket.Payload.Data[1] = (byte)month;
			RequestPacket.Payload.Data[2] = (byte)day;

			_dataReady = true;

			return;
		}

		/// <summary>
		/// Accepts only whole 4-byte words, up to 131072 words: 524288 bytes passes, while 524292
		/// bytes (131073 words) or 6 bytes fails.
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

				if (_dataArr.Length / 4 <= 131072)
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
