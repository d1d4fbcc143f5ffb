namespace Obdelin.SS125Protocol {
    /// <summary>
    /// Represents a VersionReadPayload.  Can be used for requests as well as responses.
    /// </summary>
	public class VersionReadPayload : Z1Payload {
		
		/// <summary>
		/// Creates an VersionReadPayload
		/// </summary>
		public VersionReadPayload() : base() {
			// Version request, message id 4, read flag 0. No data bytes.
			this.Header.MessageId = 0x04;
			this.Header.ReadWrite = 0x00;
		}
		
		/// <summary>
		/// Creates an VersionReadPayload.
		/// </summary>
		/// <param name="bytes">the initial underlying buffer for this payload</param>
		public VersionReadPayload(byte[] bytes) : base(bytes) {}
	}
}
