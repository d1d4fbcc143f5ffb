using System;

namespace SSMHDJobs
{
    /// <summary>
    /// The helpers class contains generic functions that don't really fit anywhere else
    /// </summary>
    public static class Helpers
    {
        #region Debug functions

        /// <summary>
        /// Formats a timestamped debug message
        /// </summary>
        /// <param name="item">Object whose text is used</param>
        public static void Debug(object item)
        { Debug(item.ToString()); }
        /// <summary>
        /// Formats a timestamped debug message
        /// </summary>
        /// <param name="text">Format string to use</param>
        /// <param name="args">Format string args</param>
        public static void Debug(string text, params Object[] args)
        {
            // A call with only text still passes an empty args array, not null, so it gets
            // formatted. Only an explicit null array skips formatting.
            if (args != null)
            {
                  // The text is always treated as a format string, so literal braces in it throw a
                  // FormatException. The timestamp uses local time with milliseconds.
                  string.Format("{0}:  {1}", DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss:fff"), string.Format(text, args));
             }
        }
        #endregion
    }
}
