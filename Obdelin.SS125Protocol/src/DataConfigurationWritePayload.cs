namespace Obdelin.SS125Protocol {
    /// <summary>
    /// Represents a DataConfigurationWritePayload.  Can be used for requests as well as responses.
    /// </summary>
	public class DataConfigurationWritePayload : DataConfigurationResponsePayload {
		
		/// <summary>
		/// Creates an DataConfigurationWritePayload
		/// </summary>
		public DataConfigurationWritePayload() : base() {
			// Same message id as the read request. The write flag of 1 is the only difference, and
			// the data follows the response layout.
			this.Header.MessageId = 0x03;
			this.Header.ReadWrite = 0x01;
		}
		
		/// <summary>
		/// Creates an DataConfigurationWritePayload.
		/// </summary>
		/// <param name="bytes">the initial underlying buffer for this payload</param>
		public DataConfigurationWritePayload(byte[] bytes) : base(bytes) {}
	}
}
