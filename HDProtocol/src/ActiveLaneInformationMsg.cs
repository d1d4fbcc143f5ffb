/*
 * Builds and parses the active-lane message in one of two layouts. In both layouts the message
 * carries a list of lane descriptions, each followed by a direction byte. The layout is fixed at
 * construction in _isLegacy. The legacy layout has a one-byte header holding the lane count and
 * 8-byte descriptions. The newer layout has a three-byte header and 16-byte descriptions with two
 * bytes per character. The count properties read and write the header bytes and size the request
 * buffer, Lanes decodes or encodes the lane records, and ValidResponsePayload checks that the
 * response is long enough for the count its header states.
 */
using System;

namespace HDProtocol
{
	public class ActiveLaneInformationMsg : HDMsg
	{
		/// <summary>
		/// Every layout choice below branches on this flag, so it must be settled before any
		/// payload is built or read.
		/// </summary>
		bool _isLegacy;

		public ActiveLaneInformationMsg(AccessType access)
		{
			base.RequestPacket.Payload.Access = access;
			// This constructor always selects the legacy layout, whatever HDDriver.IsLegacy holds.
			_isLegacy = true;
			base.RequestPacket.Payload.MsgID = 23;
			base.RequestPacket.Payload.MsgSubID = 255;

			AddedTimeout = 1000;
		}

		public ActiveLaneInformationMsg(int subId, AccessType access)
		{
			base.RequestPacket.Payload.Access = access;

			// The layout follows the driver-wide HDDriver.IsLegacy flag as it stands when the
			// object is built.
			if(HDDriver.IsLegacy)
			{
				_isLegacy = true;
				base.RequestPacket.Payload.MsgID = 23;
				base.RequestPacket.Payload.MsgSubID = 255;
			}
			else
			{
				base.RequestPacket.Payload.MsgID = 39;
				base.RequestPacket.Payload.MsgSubID = 0;
				// Only subId 1 is passed through; any other value sends sub ID 0.
				if(subId == 1)
					base.RequestPacket.Payload.MsgSubID = 1;
			}

			AddedTimeout = 1000;
		}

		public bool IsLegacy
		{
			get { return _isLegacy; }
		}

		/// <summary>
		/// Verifies that ResponsePacket.Payload.Data is not null. And that if it is not null the length is long enough for the number of specified active lanes
		/// </summary>
		public bool ValidResponsePayload
		{
			get
			{
				if(ResponsePacket.Payload != null && ResponsePacket.Payload.Data != null)
				{
					if(_isLegacy)
					{
						if(ResponsePacket.Payload.Data.Length >=1)
						{
							// Legacy needs one count byte plus 9 bytes per lane (8 description, 1
							// direction); e.g. 2 lanes need 19 bytes.
							int len = (this.ActiveLanes * 9)+1;
							if(ResponsePacket.Payload.Data.Length >= len)
								return true;
						}
					}
					else
					{
						if(ResponsePacket.Payload.Data.Length >= 3)
						{
							// The newer layout needs 3 header bytes plus 17 per lane, counted from
							// the in-message lane count in byte 2; e.g. 2 lanes need 37 bytes.
							int len = (NumActiveLanesInMsg * 17) + 3;
							if(ResponsePacket.Payload.Data.Length >= len)
								return true;
						}
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Total number of lanes active in entire sensor (throughout entire approach)
		/// </summary>
		public byte ActiveLanes
		{
			get
			{
				// In legacy mode byte 0 serves as both the total count and the in-message count,
				// while the newer layout keeps the total in byte 1.
				if(IsLegacy)
				{
					if(ResponsePacket.Payload != null && ResponsePacket.Payload.Data.Length >=1)
						return ResponsePacket.Payload.Data[0];
				}
				else
				{
					if(ResponsePacket.Payload != null && ResponsePacket.Payload.Data.Length >= 1)
						return ResponsePacket.Payload.Data[1];
				}
				return 0;
			}
			set
			{
				if(IsLegacy)
				{
					// Grows the buffer to hold value lanes of 9 bytes each but never shrinks it,
					// so existing lane records survive.
					int len = (value*9)+1;
					if(RequestPacket.Payload.Data == null || RequestPacket.Payload.Data.Length < len)
						RequestPacket.Payload.Data = new byte[len];
					
					RequestPacket.Payload.Data[0] = value;
				}
				else
				{
					if(RequestPacket.Payload.Data == null || RequestPacket.Payload.Data.Length < 2)
					{
						// A buffer shorter than 2 bytes is replaced by a 3-byte header that keeps
						// the old byte 0 if there was one.
						byte lhs = 0;
						if(RequestPacket.Payload.Data != null && RequestPacket.Payload.Data.Length >= 1)
							lhs =RequestPacket.Payload.Data[0];
						RequestPacket.Payload.Data = new byte[3];
						RequestPacket.Payload.Data[0] = lhs;
					}
					// The setter writes byte 1, which is the byte the getter reads.
					RequestPacket.Payload.Data[1] = value;
				}
			}
		}

		/// <summary>
		/// Total number of lanes active in sensor in this packet
		/// </summary>
		public byte NumActiveLanesInMsg
		{
			get
			{
				if(IsLegacy)
				{
					if(ResponsePacket.Payload.Data != null && ResponsePacket.Payload.Data.Length > 0)
						return ResponsePacket.Payload.Data[0];
				}
				else
				{
					if(ResponsePacket.Payload.Data != null && ResponsePacket.Payload.Data.Length > 2)
						return ResponsePacket.Payload.Data[2];
				}
				return 0;
			}
			set
			{
				int len;
				if(IsLegacy)
				{
					// Same legacy sizing as ActiveLanes, since both counts share byte 0.
					len = (value * 9)+1;
					if(RequestPacket.Payload.Data == null || RequestPacket.Payload.Data.Length < len)
						RequestPacket.Payload.Data = new byte[len];
					
					RequestPacket.Payload.Data[0] = value;
				}
				else
				{
					// When the buffer is too short it is reallocated to 3 + 17*value bytes, e.g.
					// 37 for value 2, and header bytes 0 and 1 are carried over, each clamped to
					// at most 22.
					len = (value *17)+3;
					byte rhs = 0;
					byte lhs = 0;
					if(RequestPacket.Payload.Data == null || RequestPacket.Payload.Data.Length < len )
					{
						if(RequestPacket.Payload.Data != null && RequestPacket.Payload.Data.Length >= 1)
						{
							rhs = RequestPacket.Payload.Data[0];
							if(rhs >22) rhs = 22;
						}
						// Byte 1 is carried over only from a buffer that held the full 3-byte
						// header.
						if(RequestPacket.Payload.Data != null && RequestPacket.Payload.Data.Length >= 3)
						{
							lhs = RequestPacket.Payload.Data[1];
							if(lhs >22) lhs = 22;
						}
						RequestPacket.Payload.Data = new byte[len];
						RequestPacket.Payload.Data[0] = rhs;
						RequestPacket.Payload.Data[1] = lhs;
					}
					RequestPacket.Payload.Data[2] = value;
				}
			}
		}

		/// <summary>
		/// Returns the active lanes as an array of type ActiveLaneInformation[]
		/// For getting
		/// Length of array is equal to NumActiveLanes -
		/// Can return null if there's an invalid response
		/// </summary>
		public ActiveLaneInformation[] Lanes
		{
			get
			{
				// Returns null unless ValidResponse holds and the in-message count is positive.
				if(ValidResponse && NumActiveLanesInMsg>0)
				{
					
					int count = NumActiveLanesInMsg;
					ActiveLaneInformation[] lanes = new ActiveLaneInformation[(int)NumActiveLanesInMsg];
					if(IsLegacy)
					{
						int startByte;
						int directionByte;
						for (int i = 0; i < count; i++)
						{
							// Legacy record i has 8 description bytes from 1+9i and its direction
							// at 9+9i; e.g. lane 1 spans bytes 10 to 17 with direction at 18.
							startByte = 1 + (i * 9);
							directionByte = 9 + (i * 9);
							lanes[i] = new ActiveLaneInformation();
							lanes[i].Description = CreateString(ResponsePacket.Payload.Data,startByte,8);
							
							// Direction code 1 maps to 'L', 2 to 'B', and any other value to 'R'.
							if(ResponsePacket.Payload.Data[directionByte] == 1)
								lanes[i].Direction = 'L';
							else if(ResponsePacket.Payload.Data[directionByte] == 2)
								lanes[i].Direction = 'B';
							else
								lanes[i].Direction = 'R';
						}
					}
					else
					{
						int startByte;
						int directionByte;
						for (int i = 0; i < count; i++)
						{
							// Newer record i starts at 3+17i, and its direction byte sits 16 bytes
							// later at 19+17i.
							startByte = 3 + (i*17);
							directionByte = 19 + (i * 17);//name, type, active lanes in msg, start lane id, direction byte
							String str = "";
							// Reads 8 characters, each from a high-byte-first pair; e.g. bytes
							// 0x00, 0x41 give 'A'.
							for(int asciiByte=startByte+1;asciiByte<startByte+16;asciiByte+=2)
							{
								char ch = (char)(ResponsePacket.Payload.Data[asciiByte-1]);
								ch = (char)(ch << 8);
								ch = (char)(ch + ResponsePacket.Payload.Data[asciiByte]);
								str +=ch;
							}
							lanes[i] = new ActiveLaneInformation();
							lanes[i].Description = str;
							if(ResponsePacket.Payload.Data[directionByte] == 1)
								lanes[i].Direction = 'L';
							else if(ResponsePacket.Payload.Data[directionByte] == 2)
								lanes[i].Direction = 'B';
							else
								lanes[i].Direction = 'R';
						}
					}
					return lanes;
				}
				return null;
			}
			set
			{
				// size is the description width in bytes, and header is the number of leading
				// count bytes for the current layout.
				int size = 16;
				if(_isLegacy)
					size = 8;
				int header = 3;
				if(_isLegacy)
					header = 1;
				// Every lane takes a description of the given size plus one direction byte. For
				// example, 2 newer lanes take 3+2*17 = 37 bytes.
				base.RequestPacket.Payload.Data = new Byte[header+(value.Length*(size+1))];
				int pos = header; // array position. start after the header.
				int id = pos+size; // direction byte position, after the description
				
				for(int i=0;i<value.Length;i++)
				{
					string desc = value[i].Description;
					byte dir = 0;
					// 'R' and any unlisted character both encode as 0.
					switch(value[i].Direction)
					{
						case 'R':
							dir = 0;
							break;
						case 'L':
							dir = 1;
							break;
						case 'B':
							dir = 2;
							break;
					}
					if(_isLegacy)
					{
						StoreBytesToBuffer(RequestPacket.Payload.Data,pos,8,value[i].Description);
					}
					else
					{						
						// At most 8 characters are written; longer descriptions are cut, and
						// shorter ones leave the rest of the new buffer as zero bytes.
						for(int j=0;j<desc.Length && j<size/2;j++)
						{
							byte lhs = (byte)(desc[j] & 0xff);
							// Each character takes two bytes, the high byte first.
							byte rhs = (byte)((desc[j] & 0xff00)>>8);
							RequestPacket.Payload.Data[pos + (2*j)] = rhs;
							RequestPacket.Payload.Data[pos + (2*j) +1] = lhs;
						}
					}

					RequestPacket.Payload.Data[id] = dir;
					pos += (size+1);
					id = pos+size;
				}
				// The lane count goes in the last header byte, which is byte 0 in legacy and byte
				// 2 in the newer layout, where bytes 0 and 1 stay zero.
				RequestPacket.Payload.Data[header-1] = (byte)value.Length;
				// Legacy requests also carry the lane count in the sub ID.
				if(_isLegacy)
					RequestPacket.Payload.MsgSubID = (byte)value.Length;
			}
		}


	}
	/// <summary>
	/// Plain record of one lane's description and direction character ('L', 'B' or 'R') as produced
	/// and consumed by Lanes.
	/// </summary>
	public class ActiveLaneInformation
	{
		string _description;
		char _direction;
		public ActiveLaneInformation()
		{
		}
		public string Description
		{
			set{_description = value;}
			get{return _description;}
		}
		public char Direction
		{
			set{_direction = value; }
			get{return _direction; }
		}
	}
}
