/*
 * Builds a write request for message 33 that carries an old and a new password. Each password is
 * encoded through SensorLoginMsg.EncodePassword and stored as a length byte followed by one byte
 * per character. OldPassword and NewPassword read these fields back from the request buffer, so
 * they reflect what SetPassword last wrote.
 */
using System;

namespace HDProtocol
{
	public class ChangePasswordMsg : HDMsg
	{
		public ChangePasswordMsg()
		{
			base.RequestPacket.Payload.MsgID = 33;
			base.RequestPacket.Payload.MsgSubID = 0xff;
			base.RequestPacket.Payload.Access = AccessType.write;

			AddedTimeout = 2000;
		}

		public string OldPassword
		{
			get
			{
				string pwd = "";
				if(RequestPacket.Payload == null || RequestPacket.Payload.Data == null) return pwd;
				for(int i=0;i< RequestPacket.Payload.Data[0];i++)
				{
					// Each byte is cast to a char so the character is appended, not its decimal digits.
					pwd += (char)RequestPacket.Payload.Data[i+1];
				}
				return pwd;
			}
		}
		public string NewPassword
		{
			get
			{
				if(RequestPacket.Payload == null || RequestPacket.Payload.Data == null) return null;

				// The new password's length byte sits right after the old password's bytes.
				int pos = RequestPacket.Payload.Data[0]+1;
				string newPwd = "";
				for(int i=0;i<RequestPacket.Payload.Data[pos];i++)
				{
					newPwd += (char)RequestPacket.Payload.Data[pos+1+i];
				}
				return newPwd;
			}
		}
		
		public void SetPassword(string oldPassword, string newPassword)
		{
			SensorLoginMsg msg = new SensorLoginMsg(AccessType.read);
			string oldAscii = msg.EncodePassword(oldPassword);
			string newAscii = msg.EncodePassword(newPassword);

			// The layout is old length, old bytes, new length, new bytes; e.g. encoded lengths 3
			// and 4 give 9 bytes with the new length at index 4.
			RequestPacket.Payload.Data = new Byte[oldAscii.Length + newAscii.Length + 2];
			RequestPacket.Payload.Data[0] = (byte)oldAscii.Length;
			RequestPacket.Payload.Data[oldAscii.Length+1] = (byte)newAscii.Length;
			int pos=1;
			for(int i=0;i<oldAscii.Length;i++)
			{
				// Each character is cut to its low byte.
				RequestPacket.Payload.Data[i+pos] = (byte)oldAscii[i];
			}
			pos =oldAscii.Length +2;
			for(int i=0;i<newAscii.Length;i++)
			{
				RequestPacket.Payload.Data[i+pos] = (byte)newAscii[i];
			}
		}


	}
}
