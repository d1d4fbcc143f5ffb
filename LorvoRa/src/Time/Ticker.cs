using System.Diagnostics;

namespace LorvoRa.Time
{
    /// <summary>
    /// Counts milliseconds from the moment it was created.
    /// </summary>
    public class Ticker
    {
        private readonly Stopwatch _watch = Stopwatch.StartNew();

        /// <summary>Milliseconds since this ticker was created.</summary>
        public long MillisecondTicks { get { return _watch.ElapsedMilliseconds; } }
    }
}
