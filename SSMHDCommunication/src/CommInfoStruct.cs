namespace SSMHDCommunication
{
	/// <summary>
	/// Common information about the current connection, shown by the connection info dialog
	/// </summary>
	public struct CommInfoStruct
	{
		/// <summary>
		/// Connection state
		/// </summary>
		public CommStatus _status;
		/// <summary>
		/// Connected device as "subnet/ID", e.g. "007/00042"
		/// </summary>
		public string _deviceId;
		/// <summary>
		/// Link speed text, e.g. "9600 bps", "network" or "virtual"
		/// </summary>
		public string _speed;
		/// <summary>
		/// When the connection was made
		/// </summary>
		public LorvoRa.Time.Timestamp _connectedTimestamp;
		/// <summary>
		/// Failed message count
		/// </summary>
		public int _failCnt;
		/// <summary>
		/// Failed messages as a share of all messages
		/// </summary>
		public float _failRate;
		/// <summary>
		/// Set by the monitor each cycle
		/// </summary>
		public bool _newInfo;
	}
}
