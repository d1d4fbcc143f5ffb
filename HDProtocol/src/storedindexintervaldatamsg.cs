using System.Collections;
using SSMHDLanguage;
namespace HDProtocol
{
	/// <summary>
	/// Summary description for StoredIndexIntervalDataMsg.
	/// </summary>
	public class StoredIndexIntervalDataMsg:HDMsg
	{
		#region Private Members
        ArrayList _data;
		#endregion
		public StoredIndexIntervalDataMsg()
		{
			this.RequestPacket.Payload.MsgID = 0x73;
			this.RequestPacket.Payload.MsgSubID = 0x01;
			this.RequestPacket.Payload.Access = AccessType.read;
			this.RequestPacket.Payload.Data = new byte[8];
            _data = new ArrayList();

            // Extra wait beyond the base timeout, since the sensor may answer with several
            // records.
            this.AddedTimeout = 1000;
		}
		#region Public Properties
		public int StoredIndex
		{
			get { 
				if(ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
					return 0;
				return HDMsg.CreateInt(ResponsePacket.Payload.Data,0,4);
			}
			set {
				// The same index goes into both 4-byte fields, so the request covers exactly one
				// interval.
				this.StoreBytesToBuffer(this.RequestPacket.Payload.Data,0,4,value);
				this.StoreBytesToBuffer(this.RequestPacket.Payload.Data,4,4,value); //we request back the same interval as requested (we are not looking for a particular stored index
			}
		}
		public int LaneOrApproachNum
		{
			get { 
				if(ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
					return 0;
				return CreateInt(ResponsePacket.Payload.Data,4,1);
			}
			set { 
				// Overwrites the first byte of the second index field written by StoredIndex, so
				// set this after StoredIndex.
				StoreBytesToBuffer(this.RequestPacket.Payload.Data,4,1,value);
			}
		}
		public int NumberOfLanes
		{
			get { 
				if(ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
					return 0;
				return CreateInt(ResponsePacket.Payload.Data,15,1);
			}
        }
        public int NumberOfApproaches
        {
            get
            {
                if (ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
                    return 0;
                return CreateInt(ResponsePacket.Payload.Data, 16, 1);
            }
        }

        public ArrayList Data
        {
            get { return _data; }
        }
		#endregion

		#region Public Methods
		/// <summary>
        /// Gets interval data for a stored index: the first record returned is the one of the initial response,
        /// followed by one record for each further lane and one for each approach.
        /// </summary>
        /// <param name="storedIndex">the interval or log number to return the data for</param>
		public bool Communicate(int storedIndex)
		{
			StoredIndex = storedIndex;
			this.RequestPacket.Payload.Access = AccessType.read;
			// Clears results from an earlier call, so Data only ever holds records from this
			// transfer.
			_data.Clear();
			if (Communicate())
			{
				_data.Add(new StoredIndexIntervalData(ResponsePacket.Payload.Data));
				// The first response already covers one lane, so only the rest are read here; zero
				// lanes skips the lane loop.
				int remainingLanes = NumberOfLanes - 1;
				int approaches = NumberOfApproaches;
				//the remaining records are pushed by the sensor
				this.RequestPacket.Payload.Access = AccessType.listen;
				if (remainingLanes > 0)
				{
					for (int i = 0; i < remainingLanes; i++)
					{
						// Each received record needs its own sequence number, including the
						// closing message.
						this.RequestPacket.Header.Sequence++;
						if (!Communicate())
							return false;
						_data.Add(new StoredIndexIntervalData(ResponsePacket.Payload.Data));
					}
				}
				if (approaches > 0)
				{
					for (int i = 0; i < approaches; i++)
					{
						this.RequestPacket.Header.Sequence++;
						if (!Communicate())
							return false;
						_data.Add(new StoredIndexIntervalData(ResponsePacket.Payload.Data));
					}
				}
				//the transfer ends with an empty message
				this.RequestPacket.Header.Sequence++;
				// Success needs sub ID 0xFF with no data; any other reply counts as failure.
				if (Communicate() && ResponsePacket.Payload.MsgSubID == 0xFF && ResponsePacket.Payload.Data == null)
					return true;
			}
			return false;
		}
		#endregion
    }
}
