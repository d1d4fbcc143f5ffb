namespace SSMHDCommunication
{
    /// <summary>
    /// The result of a password
    /// </summary>
    public enum PasswordResult
    {
        /// <summary>
        /// The TwinCAT password was found on the PC running CALDAVIO-HD and the current session has successfully logged into the gateway then the TwinCAT
        /// </summary>
        loggedIn = 0,
        /// <summary>
        /// Attempted to login to the gateway but failed
        /// </summary>
        loginFailed = 1,
        /// <summary>
        /// The password entered is valid
        /// </summary>
        valid = 2,
        /// <summary>
        /// The password entered is not valid
        /// </summary>
        invalid = 3,
        /// <summary>
        /// The user hit the cancel button when asked for the password
        /// </summary>
        canceled = 4,
        /// <summary>
        /// The user requested to reset the password
        /// </summary>
        forgot = 5
    }
}
