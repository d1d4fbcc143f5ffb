namespace Obdelin.SS125Protocol {
	
	using System;
	using System.Collections;
    using System.Text;

	/// <summary>
	/// Represents a LaneInfoResponsePayload.  This class is the response to an request for info and 
	/// is not used to send info to the DSP
	/// </summary>
    public class LaneInfoResponsePayload : Z1Payload {

        /// <summary>
        /// Class constructor.  Needed by the serializer.
        /// </summary>
		public LaneInfoResponsePayload() : base() {
			this.Header.MessageId = 0x17;
			this.Header.ReadWrite = 0x00;
			this.data = new byte[0];
		}

        /// <summary>
        /// Class contstructor
        /// </summary>
        /// <param name="bytes">the initial underlying buffer for this payload</param>
		public LaneInfoResponsePayload(byte[] bytes) : base()
        {
			Buffer = bytes;
		}

        protected override void CheckLength(byte[] bytes) {
            // Expected size: 9 bytes per lane from the sub id, plus 5. For example, 3 lanes give
            // 32 bytes.
            Console.WriteLine("LaneInfoResponsePayload.CheckLength()");

            Z1PayloadHeader head = new Z1PayloadHeader();
            // The lane count is read from the first 3 bytes before the length is checked, so at
            // least 3 bytes must be present.
            System.Array.Copy(bytes, head.Buffer, head.Buffer.Length);
            int expectedLength = (head.MessageSubId * (8 + 1)) + 5; // 8 character ASCII lane name, 1 byte direction, + header 5 
            Console.WriteLine("expectedLength {0}",expectedLength);

			if(bytes.Length != expectedLength) {
				// The message reports GetBufferLength() rather than the expected length computed
				// above.
				throw new SS125ProtocolException(string.Format("{0} expects initial buffer length {1}, but received {2}", this.GetType().Name, this.GetBufferLength(), bytes.Length));
			}
        }
        
        /// <summary>
        ///  Number of lanes returned in this response
        /// </summary>
		public Byte LanesReturned
		{
			get { return Header.MessageSubId; }
			set { Header.MessageSubId = value; }
		}

        /// <summary>
        /// Total number of active lanes supported by the SS125
        /// </summary>
		public Byte ActiveLaneCount
        {
            get { return this.data[0]; }
            set { this.data[0] = value; }
        }

        /// <summary>
        /// Array of lane information
        /// </summary>
        public SS125LaneInfo[] Ss125Lanes {
			get {
				ArrayList lanes = new ArrayList();
				Byte[] buffer = new Byte[8];
                for (int idx = 0; idx < this.LanesReturned; idx++)
				{
					SS125LaneInfo lane = new SS125LaneInfo();
					// Each lane takes 9 bytes after the ActiveLaneCount byte: an 8-byte name, then
					// 1 direction byte, so lane i's direction is at 9+9i.
					lane.Direction = this.data[9 + (idx * 9)];
                    Array.Copy(this.data, 1 + (idx * 9), buffer, 0, 8);
                    lane.Description = ByteFormat.BytesToString(buffer);
					lanes.Add(lane);
				}
				return (SS125LaneInfo[])lanes.ToArray(typeof(SS125LaneInfo));
			}
			set {
				if (value.Length > 10) {
					throw new SS125ProtocolException("LaneInfoResponsePayload cannot have more than ten lanes");
				}
                // Replacing data clears ActiveLaneCount, which must be set again after this.
                this.data = new byte[(value.Length * 9) + 1];
				for (int idx = 0; idx < value.Length; idx++)
				{
                    this.data[9 + (idx * 9)] = value[idx].Direction;
					byte[] name = Encoding.ASCII.GetBytes(value[idx].Description);
					System.Array.Copy(name, 0, this.data, 1 + (idx * 9), ((name.Length >= 8) ? 8 : name.Length));
				}
                // The lane count travels in the header sub id, not in the data.
                this.LanesReturned = (Byte)value.Length;
			}
		}
	}
}
