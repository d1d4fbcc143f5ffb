using System;
using System.Collections.Generic;
using System.Text;

namespace HDProtocol
{
	/// <summary>
	/// What the virtual sensor answers to a firmware upgrade: the RF hardware record (msg 47), the
	/// FPAA variant (msg 50) and the DSP, FPGA and FPAA uploads (0x90-0x92). An upload is taken in
	/// chunks (sub 0 first, 1 middle, 2 last, 3 all in one); the whole image must end in its CRC32
	/// (as BaseUpgradeMsg computes it), else it is refused. A completed image installs the revision
	/// words it starts with (DSP image: DSP and algorithm words; FPGA and FPAA: one word) into the
	/// version record that VersionInformationMsg (msg 4) reads.
	/// </summary>
	public partial class HDSimulator
	{
		#region Members
		private int _uploadId;							// message of the upload in progress, 0 when none
		private List<byte> _image = new List<byte>();	// chunks received so far
		#endregion

		#region Requests
		private byte[] Upgrade(byte id, ref byte sub, bool write, byte[] data, ref int error)
		{
			if (id == 50)		// FPAA variant: this sensor carries the standard FPAA
			{
				if (write) { error = CommErrors.READ_ONLY_ERROR; return null; }
				return new byte[] { 0 };
			}
			if (id == 47)		// RF hardware record: date (BCD), serial, board type, expansion
			{
				if (write)
				{
					if (data == null || data.Length < 94) { error = CommErrors.DATA_SIZE_ERROR; return null; }
					_store[47 << 8] = Concat(new byte[] { 0xFF }, data);
					if (!Save()) error = CommErrors.HD_SIMULATE_STOREFILE;
					return data;
				}
				byte[] stored = Get(47, 0);
				if (stored != null)
				{
					sub = stored[0];
					byte[] record = new byte[stored.Length - 1];
					Array.Copy(stored, 1, record, 0, record.Length);
					return record;
				}
				byte[] rf = new byte[94];
				rf[0] = Bcd(_epoch.Year / 100);
				rf[1] = Bcd(_epoch.Year % 100);
				rf[2] = Bcd(_epoch.Month);
				rf[3] = Bcd(_epoch.Day);
				Encoding.ASCII.GetBytes(_serial).CopyTo(rf, 4);
				Encoding.ASCII.GetBytes("HD_TTTTTTTTTTT").CopyTo(rf, 34);
				return rf;
			}

			// DSP, FPGA or FPAA upload
			if (!write) { error = CommErrors.RESULT_WRITE_ONLY_ERROR; return null; }
			if (id == 0x90 && sub == 0x0A)
				return null;		// date of the DSP image to come
			if (sub > 3) { error = CommErrors.UNKNOWN_MSG_SUB_ID_ERROR; return null; }
			if (sub == 0 || sub == 3)
			{
				_uploadId = id;
				_image.Clear();
			}
			else if (_uploadId != id)
			{
				error = CommErrors.UPGRADE_NOT_STARTED_ERROR;
				return null;
			}
			if (data != null)
				_image.AddRange(data);
			if (sub < 2)
				return null;

			byte[] image = _image.ToArray();
			_uploadId = 0;
			_image.Clear();
			if (image.Length < 8 || image.Length % 4 != 0 || ImageCrc(image) != (uint)((image[image.Length - 4] << 24) | (image[image.Length - 3] << 16) | (image[image.Length - 2] << 8) | image[image.Length - 1]))
			{
				error = CommErrors.UPGRADE_CRC_ERROR;
				return null;
			}

			// msg 4 layout: reply sub, then the DSP, algorithm, FPGA and FPAA words
			byte[] version = Get(4, 0) ?? Default(4, 0xFF);
			if (version.Length < 17)
				Array.Resize(ref version, 17);
			if (id == 0x90)
				Array.Copy(image, 0, version, 1, 8);
			else
				Array.Copy(image, 0, version, id == 0x91 ? 9 : 13, 4);
			_store[4 << 8] = version;
			if (!Save()) error = CommErrors.HD_SIMULATE_STOREFILE;
			return null;
		}
		#endregion

		#region Helpers
		/// <summary>The image CRC BaseUpgradeMsg puts in the last 4 bytes: CRC-32 of the 32-bit words before it, low byte first.</summary>
		private static uint ImageCrc(byte[] image)
		{
			uint crc = 0xFFFFFFFF;
			for (int j = 0; j < image.Length - 4; j += 4)
			{
				for (int k = 3; k >= 0; k--)
				{
					crc ^= image[j + k];
					for (int b = 0; b < 8; b++)
						crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
				}
			}
			return crc;
		}

		private static byte Bcd(int value)
		{
			return (byte)(((value / 10) << 4) | (value % 10));
		}
		#endregion
	}
}
