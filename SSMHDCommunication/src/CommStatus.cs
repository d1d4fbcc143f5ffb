namespace SSMHDCommunication
{
    /// <summary>
    /// The connection status of the gateway
    /// </summary>
    public enum CommStatus
    {
        /// <summary>
        /// Not connected to the gateway
        /// </summary>
        disconnected = 0,
        Disconnected = 0,
        /// <summary>
        /// Attempting to connect to the gateway
        /// </summary>
        connecting = 1,
        Connecting = 1, Synchronizing = 1,
        /// <summary>
        /// Successfully connected to the gateway
        /// </summary>
        connected = 2,
        Communicating = 2,
        /// <summary>
        /// Attempting to disconnect from the gateway
        /// </summary>
        disconnecting = 3,
        /// <summary>
        /// No response from the gateway
        /// </summary>
        noresponse = 4,
        /// <summary>
        /// Canceling the last operation, waiting for the gateway to end it's response
        /// </summary>
        canceling = 5,
        /// <summary>
        /// Gateway status undefined
        /// </summary>
        undefined = 6
    }
}
