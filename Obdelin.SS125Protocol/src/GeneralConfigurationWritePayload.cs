namespace Obdelin.SS125Protocol {
    /// <summary>
    /// Represents a GeneralConfigurationWritePayload.  Can be used for requests as well as responses.
    /// </summary>
	public class GeneralConfigurationWritePayload : GeneralConfigurationResponsePayload {
		
		/// <summary>
		/// Creates an GeneralConfigurationWritePayload
		/// </summary>
		public GeneralConfigurationWritePayload() : base() {
			this.Header.MessageId = 0x00;
			this.Header.ReadWrite = 0x01;
		}
		
		/// <summary>
		/// Creates an GeneralConfigurationWritePayload.
		/// </summary>
		/// <param name="bytes">the initial underlying buffer for this payload</param>
		public GeneralConfigurationWritePayload(byte[] bytes) : base(bytes) {}
	}
}
