/*
 * Keeps a growing list of vehicle events, each stamped on arrival with the list's millisecond
 * ticker, and reports how old each event is and whether it is still inside a distance window.
 * AddNewEvent stamps and appends each event. IsEventInWindow turns the window distance in feet and
 * the event's own speed into a time limit, then compares that limit with the age from
 * GetEventSystemAge. RemoveOldEvents uses that test to drop expired events. The constructor calls
 * ResetTimeline, so the ticker exists before the first event is stamped.
 */
using LorvoRa.Time;

namespace SSMHDJobs
{
    public class VehEventlist
    {
        #region PRIVATE MEMBER STUFF

        /// <summary>
        /// Number of stored events; every change sets it to _eventsArr.Length, or to 0 when the
        /// array is dropped.
        /// </summary>
        private int _count;
        private VehEvent[] _eventsArr;
        /// <summary>
        /// Window length in feet; the constructor sets it to 240.
        /// </summary>
        private int _windowDistance;
      
        public Ticker _ticker; //System "Since program started" timer

        /// <summary>
        /// Reference point that GetEventSensorAge compares each event's sensor timestamp against.
        /// </summary>
        private Timestamp _sensorBaseTime;   //Sensor's "Since started" timer

        #endregion

        #region PUBLIC METHODS

        public VehEventlist()
        {
            this._count = 0;
            this._windowDistance = 240;

            ResetTimeline();
        }
  
        public int Count
        {
            get { return this._count; }
        }

        public Timestamp SensorBaseTime
        {
            get { return this._sensorBaseTime; }
            set { this._sensorBaseTime = value; }
        }

        public long TimeElapsed
        {
            get { return this._ticker.MillisecondTicks; }
        }

        public int WindowDistance
        {
            get { return this._windowDistance; }
            set { this._windowDistance = value; }
        }
       
        public void ResetTimeline()
        {
            // Replaces the ticker; events already stored keep stamps taken from the previous
            // ticker, so their ages are then read against the new one.
            this._ticker = new Ticker();
        }

        public bool AddNewEvent(VehEvent veh)
        {
            if (veh == null)
                return false;

            //Stamp each incoming event with a timestamp
            veh.EventlistTickerStamp = this._ticker.MillisecondTicks;

            //Empty, get the first
            if (this._eventsArr == null || this._count == 0)
            {
                // The first event, or the first after EmptyList or after every event was removed,
                // starts a one-slot array.
                this._eventsArr = new VehEvent[1];
                this._eventsArr[0] = veh;
                this._count = 1;

                return true;
            }

            //Subsequent events get shifted in
            int oldLen = this._eventsArr.Length;
            
            //Create a bigger temp array
            VehEvent[] tempArr = new VehEvent[oldLen+1];
      
            //fill the Temp with the events
            for (int i = 0; i < oldLen; i++)
            {
                tempArr[i] = this._eventsArr[i];
            }
            tempArr[oldLen] = veh;

            // The array grows by exactly one slot per call, so each add copies every stored event;
            // order is arrival order, with the newest last.
            this._eventsArr = new VehEvent[oldLen + 1];
            for(int i = 0; i < (oldLen + 1); i++)
            {
                this._eventsArr[i] = tempArr[i];
            }

            this._count = this._eventsArr.Length;

            return true;
        }

        public void UpdateEvent(int index, VehEvent veh)
        {
            if (this._eventsArr == null || this._count == 0)
            {
                return;
            }

            // Indexes at or past Count are ignored; a null veh is stored as given.
            if (index >= this._count)
            {
                return;
            }

            this._eventsArr[index] = veh;
        }

        public void RemoveEvent(int index)
        {
            if (this._eventsArr == null || this._count == 0)
            {
                return;
            }

            if (index >= this._count)
            {
                return;
            }

            //Remove this Event from the main array

            //First, create and copy all events but the index one
            VehEvent[] tmp = new VehEvent[this._eventsArr.Length-1];

            // j is the write position in tmp; it trails i by one after the skipped index, so tmp
            // keeps the other events in their original order.
            int j = 0;

            for (int i = 0; i < this._eventsArr.Length; i++)
            {
                if (i == index)
                    continue;

                tmp[j] = this._eventsArr[i];
                j++;               
            }

            //Then create an array and copy them into it.
            this._eventsArr = new VehEvent[tmp.Length];
            this._count = this._eventsArr.Length;

            tmp.CopyTo(this._eventsArr, 0);            
        }

        public int RemoveOldEvents()
        {
            int result = 0;

            if (this._eventsArr == null || this._count == 0)
            {
                return result;
            }

            //Remove all Events that are outside the time window.
            int len1 = this._eventsArr.Length;

            // tmp is sized for the case where every event survives; only its first j slots are
            // filled.
            VehEvent[] tmp = new VehEvent[len1];
            int j = 0;

            for (int i = 0; i < len1; i++)
            {
                // Each event is judged on its own age and speed, so survivors keep their relative
                // order but need not be a leading run of the list.
                bool inTime = IsEventInWindow(i);
                if (!inTime)
                {
                    result++;
                    continue;
                }

                tmp[j] = this._eventsArr[i];
                j++;
            }

            // Nothing expired, so the array is left untouched.
            if (result == 0)
                return 0;

            // Every event expired; the list becomes empty, the same state EmptyList produces.
            if (result >= len1)
            {
                this._eventsArr = null;
                this._count = 0;

                return result;
            }

            if ((result > 0) && (result < len1))
            {
                this._eventsArr = null;
                this._eventsArr = new VehEvent[j];

                for (int i = 0; i < j; i++)
                {
                    this._eventsArr[i] = tmp[i];
                }
            }

            this._count = this._eventsArr.Length;

            return result;
        }

        public void EmptyList()
        {
            this._count = 0;
            this._eventsArr = null;
        }

        public VehEvent GetEvent(int index)
        {
            if ((this._eventsArr == null) || (this._count == 0))
            {
                return null;
            }

            // An index past the end yields a fresh default VehEvent rather than null; null comes
            // back only when the list is empty.
            if (this._eventsArr.Length > index)
            {
                return this._eventsArr[index];
            }

            return new VehEvent(); 
        }

        public int GetEventSystemAge(int index)
        {
            if ((this._eventsArr == null) || (this._count == 0) || (index < 0))
            {
                return -1;
            }

            if ((index >= this._eventsArr.Length) || (this._eventsArr[index] == null))
            {
                return -1;
            }

            // Age is the ticker's current milliseconds minus the stamp set in AddNewEvent; e.g.
            // stamped at 5000 and read at 7500 gives 2500.
            long diff = this._ticker.MillisecondTicks - this._eventsArr[index].EventlistTickerStamp;

            return (int)diff;
        }

        public int GetEventSensorAge(int index)
        {
            if ((this._eventsArr == null) || (this._count == 0) || (index < 0))
            {
                return -1;
            }

            if (index >= this._eventsArr.Length)
            {
                return -1;
            }

            Timestamp sensorT = this._eventsArr[index].SensorTimestamp;
            // sensorDif is the event's sensor time past SensorBaseTime in milliseconds, and the
            // result is the ticker's current value minus that offset; e.g. an offset of 1200 with
            // the ticker at 10000 returns 8800.
            if (this.SensorBaseTime.CompareTimestamp(sensorT) >= 0)
            {
                long sensorDif = sensorT.TicksAsMilliseconds -
                    this.SensorBaseTime.TicksAsMilliseconds;

                long sysDif = this._ticker.MillisecondTicks - sensorDif;

                return (int)sysDif;
            }

            //This event came BEFORE the first event that we started
            //our systemsensor_basetime to, remove it.
            RemoveEvent(index);

            // After the removal, every later event shifts down one index, and 0 is returned
            // instead of an age.
            return 0;
        }

        /// <summary>
        /// Global WINDOW distance in feet
        /// </summary>
        public bool IsEventInWindow(int index)
        {
            if ((this._eventsArr == null) || ( this._count == 0))
            {
                return false;
            }

            //Get age of event in milliseconds:
            int sysAge = GetEventSystemAge(index);

            // Speed is taken as miles per hour; when IsMetric is set it is scaled by 0.62137, the
            // kilometre-to-mile factor, before the limits below are applied.
            float speed = this._eventsArr[index].Speed;

            //Calc window distance in milliseconds
            if (HDProtocol.HDDriver.IsMetric)
            {
                //Convert to miles
                speed *= 0.62137f;
            }

            //Speed is smallest by default, if we do not have speed then assume smallest speed
            if (speed <= 0)
                speed = 20;

            //Max speed is 100
            if (speed > 100)
                speed = 100;

            // 1 mile = 5280 feet. Calculate window in milliseconds.
            int winMs = (int)((3600000L * this._windowDistance) / (speed * 5280));

            // winMs is the time to cover the window at that speed: 240 ft at 60 mph gives
            // 864,000,000 / 316,800 = 2727 ms, a missing speed uses 20 mph for 8181 ms, and 100
            // mph gives 1636 ms. An age of -1 from GetEventSystemAge also passes this test.
            if (sysAge <= winMs)
            {
                return true;
            }

            return false;
        }

        #endregion
    }
}
