/*
 * Requests message ID 0x71 and decodes the response with the same offsets as CurrentLaneDataMsg
 * for bytes 0–39, plus a lane count at byte 40 and an approach count at byte 41. Getters return 0
 * or null until a response with data has arrived. The two signed speed getters share the _valid
 * and _negative flags through CreateFloat, so those flags describe whichever speed was read last.
 */
using System;
using SSMHDLanguage;
namespace HDProtocol
{
	/// <summary>
	/// Summary description for CurrentApproachDataMsg.
	/// </summary>
	public class CurrentLaneApproachDataMsg:HDMsg
    {
        #region Private Members
        /// <summary>
        /// Passed by ref to CreateFloat and checked right after it in AveSpeed_F and Speed85p_F to
        /// flip the sign.
        /// </summary>
        private bool _negative;
        private bool _valid;
        //data fields may be included in future iterations of this msg class
        string[] _dataFields;
        #endregion
		public CurrentLaneApproachDataMsg()
		{
			this.RequestPacket.Payload.MsgID = 0x71;
			// The sub ID stays 0xFF until the Index setter replaces it.
			this.RequestPacket.Payload.MsgSubID = 0xFF;
			this.RequestPacket.Payload.Access = AccessType.read;//does not do much
			this.RequestPacket.Payload.Data = new byte[3];//does not do much
            this.AddedTimeout = 1000;//give it a bit of extra time
			//set up data fields
			_dataFields = new string[]{"Name","Speed","Volume","Occupancy","Class","85% Speed","Headway","Gap"};

		}
		#region Public Properties
		public byte Index
		{
			get { 
				if(ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
					return 0;
				// Comes from the response sub ID, while the setter changes the request sub ID.
				return this.ResponsePacket.Payload.MsgSubID;
			}
			set { this.RequestPacket.Payload.MsgSubID = value;}
		}
		public int IndexNumber
		{
			get { 
				if(ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
					return 0;
				return HDMsg.CreateInt(ResponsePacket.Payload.Data,0,3);
			}
			// The 3-byte request buffer from the constructor covers offsets 0–2, so this setter
			// keeps the original buffer, unlike the setters at bytes 40 and 41.
			set { StoreBytesToBuffer(this.RequestPacket.Payload.Data,0,3,value);}
		}
		public int NumberOfLanes
		{
			get { 
				if(ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
					return 0;
				// A single byte at offset 40, just past the gap field at 37–39.
				return HDMsg.CreateInt(ResponsePacket.Payload.Data,40,1);
			}
			// The request data starts 3 bytes long, so these setters keep the grown buffer that
			// StoreBytesToBuffer returns.
			set { this.RequestPacket.Payload.Data = StoreBytesToBuffer(this.RequestPacket.Payload.Data,40,1,value);}
		}
		public int NumberOfApproaches
		{
			get { 
				if(ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
					return 0;
				return HDMsg.CreateInt(ResponsePacket.Payload.Data,41,1);
			}
			set { this.RequestPacket.Payload.Data = StoreBytesToBuffer(this.RequestPacket.Payload.Data,41,1,value);}
		}
        /// <summary>
        /// Gets the IcuTimestamp structure or null if there is not enough data in the message
        /// </summary>
        public LorvoRa.Time.Timestamp Timestamp
        {
            get
            {
                if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
                    return null;
                int offset = 3;
                byte[] tempBuff = new byte[8];
                for (int i = 0; i < tempBuff.Length; i++)
                {
                    // Copies bytes 3–10 into an 8-byte buffer for the Timestamp constructor.
                    tempBuff[i] = ResponsePacket.Payload.Data[i + offset];
                }
                return new LorvoRa.Time.Timestamp(tempBuff, true);
            }
        }
        public float AveSpeed_F
		{
			get{ 
				if(ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
					return 0;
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
            get
            {
                float speed = AveSpeed_F;
                // Rounds half away from zero: 7.5 gives 8.0 and then 8, and -7.5 gives -8.0 and
                // then -8. A value of 0 becomes -0.5 and truncates to 0.
                if (speed > 0)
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
				return HDMsg.CreateInt(ResponsePacket.Payload.Data,14,3);
			}
		}
		public float AveOccupancy_F
		{
			get
			{ 
				if(ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
					return 0;
				return HDMsg.CreateFloat(ResponsePacket.Payload.Data,17,2);
			}
		}
		public int AveOccupancy
		{
			get
			{
                // Rounds a non-negative occupancy to the nearest whole number, e.g. 33.4 gives
                // 33.9 and then 33.
                return (int)(AveOccupancy_F+.5);
            }
		}
		public int[] Classification
		{
			get
			{ 
				if(ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
					return null;
				int pos = 19;
				int numClass = 4;
				int valLength = 3;
				int[] rets = new int[numClass];
				for(int i=0;i<numClass;i++)
				{
					// Class i is read from byte 19 + 3i, covering bytes 19–30.
					int index = pos + (i*valLength);
					rets[i] = HDMsg.CreateInt(ResponsePacket.Payload.Data,index,valLength);
				}
				return rets;
			}
        }
        public float Speed85p_F
        {
            get
            {
                if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
                    return 0;
                // The 85th-percentile speed is 3 bytes at 31–33, signed the same way as
                // AveSpeed_F.
                float ret = HDMsg.CreateFloat(ResponsePacket.Payload.Data, 31, 3, ref this._valid, ref this._negative);
                if (_negative)
                {
                    ret = ret * -1;
                }
                return ret;
            }
        }
        public int Speed85p
        {
            get
            {
                float speed = Speed85p_F;
                if (speed > 0)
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
			get
			{ 
				if(ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
					return 0;
				return HDMsg.CreateInt(ResponsePacket.Payload.Data,34,3);
			}
        }
        public float Headway
        {
            get
            {
                return (float)(Headway_M / 1000.0);
            }
        }
        public int Gap_M
        {
            get
            {
                if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
                    return 0;
                return HDMsg.CreateInt(ResponsePacket.Payload.Data, 37, 3);
            }
        }
        public float Gap
        {
            get
            {
                // Divides by 1000, e.g. a Gap_M of 1250 gives 1.25.
                return (float)(Gap_M / 1000.0);
            }
        }
		#endregion
	}
}
