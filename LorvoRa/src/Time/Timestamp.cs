using System;
using System.Globalization;

namespace LorvoRa.Time
{
    /// <summary>
    /// A point in time as the sensor sends it: 8 bytes, a big-endian value whose fields run from the
    /// low bits up as milliseconds (10 bits), seconds (6), minutes (6), hours (5), unused (5),
    /// day (5), month (4) and the year in the rest.
    /// </summary>
    public class Timestamp
    {
        private DateTime _time;

        #region Constructors
        /// <summary>The current system time.</summary>
        public Timestamp()
        {
            _time = DateTime.Now;
        }

        /// <summary>Decodes the first 8 bytes as they are, with no time zone conversion.</summary>
        public Timestamp(byte[] data) : this(data, false)
        {
        }

        /// <summary>Decodes the first 8 bytes; utc = true converts the sensor's universal time to local time.</summary>
        public Timestamp(byte[] data, bool utc)
        {
            ulong value = 0;
            for (int i = 0; i < 8; i++)
                value = (value << 8) + (i < data.Length ? data[i] : (byte)0);
            _time = Unpack(value);
            if (utc && _time != DateTime.MinValue)
                _time = DateTime.SpecifyKind(DateTime.SpecifyKind(_time, DateTimeKind.Utc).ToLocalTime(), DateTimeKind.Unspecified);
        }

        public Timestamp(long ticks)
        {
            _time = new DateTime(ticks);
        }

        public Timestamp(DateTime time)
        {
            _time = DateTime.SpecifyKind(time, DateTimeKind.Unspecified);
        }

        public Timestamp(int year, int month, int day, int hour, int minute, int second, int millisecond)
        {
            _time = new DateTime(year, month, day, hour, minute, second, millisecond);
        }
        #endregion

        #region Packing
        private static DateTime Unpack(ulong value)
        {
            int millisecond = (int)(value & 0x3FF); value >>= 10;
            int second = (int)(value & 0x3F); value >>= 6;
            int minute = (int)(value & 0x3F); value >>= 6;
            int hour = (int)(value & 0x1F); value >>= 5;
            value >>= 5; // unused field
            int day = (int)(value & 0x1F); value >>= 5;
            int month = (int)(value & 0x0F); value >>= 4;
            int year = (int)value;
            try
            {
                return new DateTime(year, month, day, hour, minute, second, millisecond);
            }
            catch (ArgumentOutOfRangeException)
            {
                // An empty or damaged value has no date.
                return DateTime.MinValue;
            }
        }

        /// <summary>The packed 8-byte value of this time (see the class summary).</summary>
        public long Long
        {
            get
            {
                ulong value = (ulong)_time.Year;
                value = (value << 4) + (ulong)(_time.Month & 0x0F);
                value = (value << 5) + (ulong)(_time.Day & 0x1F);
                value <<= 5; // unused field
                value = (value << 5) + (ulong)(_time.Hour & 0x1F);
                value = (value << 6) + (ulong)(_time.Minute & 0x3F);
                value = (value << 6) + (ulong)(_time.Second & 0x3F);
                value = (value << 10) + (ulong)(_time.Millisecond & 0x3FF);
                return (long)value;
            }
        }
        #endregion

        #region Properties
        public int Year { get { return _time.Year; } }
        public int Month { get { return _time.Month; } }
        public int Day { get { return _time.Day; } }
        public int Hour { get { return _time.Hour; } }
        public int Minute { get { return _time.Minute; } }
        public int Second { get { return _time.Second; } }
        public int Millisecond { get { return _time.Millisecond; } }
        /// <summary>100 ns units, as DateTime.Ticks.</summary>
        public long Ticks { get { return _time.Ticks; } }
        public long TicksAsMilliseconds { get { return _time.Ticks / TimeSpan.TicksPerMillisecond; } }
        #endregion

        #region Methods
        public void SetDateTime(DateTime time)
        {
            _time = DateTime.SpecifyKind(time, DateTimeKind.Unspecified);
        }

        /// <summary>This local time as universal time.</summary>
        public Timestamp ToUniversalTime()
        {
            return new Timestamp(DateTime.SpecifyKind(_time, DateTimeKind.Local).ToUniversalTime());
        }

        /// <summary>Less than 0 when this is earlier than ts, 0 when equal, more than 0 when later.</summary>
        public int CompareTimestamp(Timestamp ts)
        {
            return _time.Ticks.CompareTo(ts.Ticks);
        }

        /// <summary>"MM/DD/YYYY" with the given separator.</summary>
        public string MMDDYYYY(char separator)
        {
            return _time.Month.ToString("00") + separator + _time.Day.ToString("00") + separator + _time.Year.ToString("0000");
        }

        /// <summary>"17:00:00" in 24 hour form, else "5:00:00 PM".</summary>
        public string TimeString(bool twentyFourHours, bool SIP)
        {
            return _time.ToString(twentyFourHours ? "HH:mm:ss" : "h:mm:ss tt", CultureInfo.InvariantCulture);
        }

        /// <summary>"January 1, 1999".</summary>
        public string MonthDayYearString()
        {
            return _time.ToString("MMMM d, yyyy", CultureInfo.InvariantCulture);
        }

        public string RegionalShortDateString()
        {
            return _time.ToString("d", CultureInfo.CurrentCulture);
        }

        public string RegionalTimeString()
        {
            return _time.ToString("T", CultureInfo.CurrentCulture);
        }

        /// <summary>"MM/DD/YYYY HH:mm:ss.fff".</summary>
        public string TimestampString()
        {
            return MMDDYYYY('/') + " " + _time.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }

        public override string ToString()
        {
            return TimestampString();
        }
        #endregion
    }
}
