namespace Obdelin.SS125Protocol {
    /// <summary>
    /// Represents a GeneralConfigurationReadPayload.  Can be used for requests as well as responses.
    /// </summary>
	public class GeneralConfigurationReadPayload : Z1Payload {
		
		/// <summary>
		/// Creates an GeneralConfigurationReadPayload
		/// </summary>
		public GeneralConfigurationReadPayload() : base() {
			// Read request for general configuration, message id 0, read flag 0. No data bytes.
			this.Header.MessageId = 0x00;
			this.Header.ReadWrite = 0x00;
		}
		
		/// <summary>
		/// Creates an GeneralConfigurationReadPayload.
		/// </summary>
		/// <param name="bytes">the initial underlying buffer for this payload</param>
		public GeneralConfigurationReadPayload(byte[] bytes) : base(bytes) {}
	}
}
