/*
 * Reads or writes one 4-byte setting under message ID 49, viewed as a flag, an integer, a float or
 * a 16-bit fixed-point number. A write constructor allocates the 4-byte request, and the setters
 * overwrite its start through HDMsg's buffer helpers. The getters decode the response's leading
 * bytes.
 */
using System;

namespace HDProtocol
{
	public class ChangeExtraSettingsMsg : HDMsg
	{
		
		public ChangeExtraSettingsMsg(AccessType access)
		{
			base.RequestPacket.Payload.MsgID = 49;
			base.RequestPacket.Payload.Access = AccessType.read;
			if(access == AccessType.write)
			{
				base.RequestPacket.Payload.Access = AccessType.write;
				base.RequestPacket.Payload.Data = new byte[4];
			}
		}
		public bool Enabled
		{
			get
			{
				if(ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)return false;
				if(ResponsePacket.Payload.Data[0] == 1) return true;
				return false;
			}
			set
			{
				// Always replaces the buffer and stores 1 or 0 as a 4-byte integer, while the
				// getter checks byte 0 alone.
				RequestPacket.Payload.Data = new byte[4];
				if(value)
				{
					int size = 1;
					StoreBytesToBuffer(RequestPacket.Payload.Data,0,4,size);
				}
				else
				{
					int size = 0;
					StoreBytesToBuffer(RequestPacket.Payload.Data,0,4,size);
				}
			}
		}

		public int IntValue
		{
			get
			{
				if(ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)return 0;
				return HDMsg.CreateInt(ResponsePacket.Payload.Data,0,4);
			}
			set
			{
				if(RequestPacket.Payload.Data == null)
					RequestPacket.Payload.Data = new byte[4];
				StoreBytesToBuffer(RequestPacket.Payload.Data,0,4,value);
			}
		}
		public float FloatValue
		{
			get
			{
				if(ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)return 0;
				return System.BitConverter.ToSingle(ResponsePacket.Payload.Data,0);
			}
			set
			{
				if(RequestPacket.Payload.Data == null)
					RequestPacket.Payload.Data = new byte[4];
				HDMsg.StoreBytesToBuffer(RequestPacket.Payload.Data,0,4,value,false);
			}
		}

		public int Float16Value
		{
			get
			{
				float floatVal=0;
				if(ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)return 0;
				floatVal = HDMsg.CreateFloat(ResponsePacket.Payload.Data,0,2);
				// Turns the decoded value into 8.8 fixed point; e.g. 3.5 gives (3<<8)+128 = 896.
				return ((int)floatVal << 8) + (int)((floatVal - (int)floatVal)*256f);
			}
			set
			{
				// Writes only the first 2 bytes of an existing buffer of at least 4 bytes; without
				// one the value is dropped.
				if(RequestPacket.Payload.Data != null && RequestPacket.Payload.Data.Length >=4)
					StoreBytesToBuffer(RequestPacket.Payload.Data,0,2,value);
			}
		}
	}
}
