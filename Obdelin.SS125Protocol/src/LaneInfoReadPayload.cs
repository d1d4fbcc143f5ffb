namespace Obdelin.SS125Protocol {

    /// <summary>
    /// Represents a SS+125 LaneInfoReadPayload.
    /// </summary>
	public class LaneInfoReadPayload : Z1Payload {

		/// <summary>
        /// Class constructor
		/// </summary>
		public LaneInfoReadPayload() : base() {
			// Lane info request, message id 0x17.
			this.Header.MessageId = 0x17;
			this.Header.ReadWrite = 0x00; 
		} 
		
		/// <summary>
        /// Creates an LaneInfoReadPayload.
		/// </summary>
        /// <param name="bytes">the initial underlying buffer for this payload</param>
		public LaneInfoReadPayload(byte[] bytes) : base(bytes){}
	}
}
