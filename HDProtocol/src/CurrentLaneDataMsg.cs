/*
 * Builds a read request for message ID 0x6b and decodes the response payload by fixed byte
 * offsets. The layout is a 3-byte index number at 0, an 8-byte timestamp at 3, then speed, volume,
 * occupancy, four class counts, 85th-percentile speed, headway and gap up to byte 39. Each getter
 * returns 0 or null until a response with data has arrived.
 */
using System;
using SSMHDLanguage;
namespace HDProtocol
{
	/// <summary>
	/// Summary description for CurrentLaneDataMsg.
	/// </summary>
	public class CurrentLaneDataMsg:HDMsg
	{
		#region Private Members
			/// <summary>
			/// Passed by ref to CreateFloat from both AveSpeed_F and Speed85p_F and checked right
			/// after each call, so it only describes the field just read.
			/// </summary>
			private bool _negative;
			private bool _valid;
			//data fields may be included in future iterations of this msg class
			string[] _dataFields;
		#endregion
		public CurrentLaneDataMsg()
		{
			this.RequestPacket.Payload.MsgID = 0x6b;
			this.RequestPacket.Payload.MsgSubID = 0x00;
			this.RequestPacket.Payload.Access = AccessType.read;
			// Three bytes hold the index number written by the IndexNumber setter at offsets 0–2.
			this.RequestPacket.Payload.Data = new byte[3];
            this.AddedTimeout = 1000;
			//set up data fields
			_dataFields = new string[]{"Name","Speed","Volume","Occupancy","Class","85% Speed","Headway","Gap"};

		}
		#region Public Properties
		public byte Index
		{
			// Reads the sub ID of the response, while the setter writes the sub ID of the request,
			// so a value set here is not returned by the getter until a response arrives.
			get { 
                if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
                    return 0;
                return this.ResponsePacket.Payload.MsgSubID;
            }
			set { 
                this.RequestPacket.Payload.MsgSubID = value;
            }
		}
		public int IndexNumber
		{
			get { 
				if(ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
					return 0;
				return CreateInt(ResponsePacket.Payload.Data,0,3);
			}
			set { StoreBytesToBuffer(this.RequestPacket.Payload.Data,0,3,value);}
		}
		/// <summary>
		/// Gets the IcuTimestamp structure or null if there is not enough data in the message
		/// </summary>
		public LorvoRa.Time.Timestamp Timestamp
		{
			get{
                if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
					return null;
				int offset = 3;
				byte[] tempBuff = new byte[8];
				for(int i=0;i<tempBuff.Length;i++)
				{
					tempBuff[i] = ResponsePacket.Payload.Data[i+offset];
				  }
				return new LorvoRa.Time.Timestamp(tempBuff,true);
            }
		}
		public float AveSpeed_F
		{
			get{ 
				if(ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
					return 0;
				// The 3-byte speed sits at offsets 11–13; the sign reported through _negative is
				// applied right after the call.
				float ret = HDMsg.CreateFloat(ResponsePacket.Payload.Data,11,3,ref this._valid, ref this._negative);
				if(_negative)
				{
					ret = ret * -1;
				}
				return ret;
			}
		}
        public int AveSpeed
		{
			get{ 
				float speed = AveSpeed_F;
				// Rounds half away from zero before the cast truncates: 42.6 becomes 43.1 and then
				// 43, and -42.6 becomes -43.1 and then -43. A value of 0 takes the else branch,
				// and -0.5 truncates back to 0.
				if (speed > 0 )
				{
					speed += .5f;
				}
				else
				{
					speed -= .5f;
				}
				return (int)(speed);
            }
		}
		public int Volume
		{
			get{ 
				if(ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
					return 0;
				return CreateInt(ResponsePacket.Payload.Data,14,3);
			}
		}
		public float AveOccupancy_F
		{
			get{ 
				if(ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
					return 0;
				return HDMsg.CreateFloat(ResponsePacket.Payload.Data,17,2);
			}
		}
		public int AveOccupancy
		{
            get
            {
                // Adding 0.5 and then truncating rounds a non-negative occupancy to the nearest
                // whole number, e.g. 12.5 gives 13.
                return (int)(AveOccupancy_F+.5);
			}
		}
		public int[] Classification
		{
			get{ 
				if(ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
					return null;
				// Class i is read from byte 19 + 3i: offsets 19, 22, 25 and 28, ending at byte 30.
				int pos = 19;
				int numClass = 4;
				int valLength = 3;
				int[] rets = new int[numClass];
				for(int i=0;i<numClass;i++)
				{
					int index = pos + (i*valLength);
					rets[i] = CreateInt(ResponsePacket.Payload.Data,index,valLength);
				}
				return rets;
			}
		}
		public float Speed85p_F
		{
			get{ 
				if(ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
					return 0;
				float ret = HDMsg.CreateFloat(ResponsePacket.Payload.Data,31,3,ref this._valid, ref this._negative);
				if(_negative)
				{
					ret = ret * -1;
				}
				return ret;
			}
		}
		public int Speed85p
		{
			get{
				float speed = Speed85p_F;
				if (speed > 0 )
				{
					speed += .5f;
				}
				else
				{
					speed -= .5f;
				}
				return (int)(speed);
            }
		}
		
		public int Headway_M
		{
			get{
				if(ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
					return 0;
				return CreateInt(ResponsePacket.Payload.Data,34,3);
			}
		}
        public float Headway
        {
            get
            {
                // Divides the raw integer by 1000, e.g. a Headway_M of 2500 gives 2.5.
                return (float)(Headway_M / 1000.0);
            }
        }
		public int Gap_M
		{
			get{
				if(ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
					return 0;
				return CreateInt(ResponsePacket.Payload.Data,37,3);
			}
        }
        public float Gap
        {
            get
            {
                return (float)(Gap_M / 1000.0);
            }
        }
		#endregion
	}
}
