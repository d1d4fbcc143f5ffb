namespace Obdelin.SS125Protocol {
    /// <summary>
    /// Represents a DataConfigurationReadPayload.  Can be used for requests as well as responses.
    /// </summary>
	public class DataConfigurationReadPayload : Z1Payload {
		
		/// <summary>
		/// Creates an DataConfigurationReadPayload
		/// </summary>
		public DataConfigurationReadPayload() : base() {
			// Read request for data configuration, message id 3, read flag 0.
			this.Header.MessageId = 0x03;
			this.Header.ReadWrite = 0x00;
		}
		
		/// <summary>
		/// Creates an DataConfigurationReadPayload.
		/// </summary>
		/// <param name="bytes">the initial underlying buffer for this payload</param>
		public DataConfigurationReadPayload(byte[] bytes) : base(bytes) {}
	}
}
