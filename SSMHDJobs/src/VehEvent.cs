/*
 * Holds one vehicle detection from a sensor message, with timestamps, lane, range, length, speed,
 * class and direction. The message constructors limit some values for display, and CurrentRect
 * keeps the latest and one earlier drawing rectangle for the vehicle. Several property setters
 * ignore values outside fixed ranges instead of storing them.
 */
using System;
using System.Drawing;

using HDProtocol;
using LorvoRa;
using LorvoRa.Time;

namespace SSMHDJobs
{
    /// <summary>
    /// Class describes an Event from the sensor, constructed when
    /// our sensor gets active event, gets event, or shows latest events
    /// </summary>
    public class VehEvent
    {
        private Timestamp _sensorTimestamp;
        private Timestamp _systemTimestamp;
        private byte _lane;
        /// <summary>
        /// Kept between 0 and 249 both by the message constructors and by the Range setter.
        /// </summary>
        private int _range;
        private int _length;
        private float _lengthFloat;
        /// <summary>
        /// Copy of _length limited to a drawable range. _length itself keeps the raw value.
        /// </summary>
        private int _displayLength;
        private float _speed;
        private bool _validSpeed;
        /// <summary>
        /// Stored with an offset of one, so 0 marks a classification outside 0 to 8; see the Class
        /// setter.
        /// </summary>
        private byte _class;
        /// <summary>
        /// 0 or 1. The message constructors set 1 when the sensor reports a negative direction.
        /// </summary>
        private byte _direction;
        private long _eventlistTickerStamp;
        private Rectangle _currentRect;
        private Rectangle _previousRect;

        /// <summary>
        /// Leaves all fields at zero and _validSpeed false, with both timestamps newly created.
        /// </summary>
        public VehEvent()
        {
            _lane = 0;
            _range = 0;
            _displayLength = 0;
            _speed = 0;
            _class = 0;
            _direction = 0;
            _length = 0;
            _lengthFloat = 0.0f;

            _eventlistTickerStamp = 0;

            _sensorTimestamp = new Timestamp();
            _systemTimestamp = new Timestamp();
        }

        /// <summary>
        /// Constructor for the event
        /// </summary>
        /// <param name="msg">GetEventsMsg that contains all event data</param>
        public VehEvent(GetEventsMsg msg)
        {
            _lane = msg.Lane;
            _range = msg.Range;
            // Ranges above 249 are held at 249, the largest value the Range setter accepts.
            if (_range > 249)
            {
                _range = 249;
            }
            // The raw length is kept in _length. The display copy is held between 5 and 75; for
            // example, a length of 3 displays as 5 and 90 as 75.
            _displayLength = _length = msg.Length;
            _lengthFloat = msg.Length_F;
            if (_displayLength < 5)
            {
                _displayLength = 5;
            }
            if (_displayLength > 75)
            {
                _displayLength = 75;
            }
            _speed = msg.Velocity_F;
            // Goes through the setter, so a classification of 3 is stored as 4 and anything above
            // 8 as 0.
            Class = (byte)msg.Classification;
            _direction = 0;
            if (msg.IsDirectionNegative == true)
                _direction = 1;
           
            _sensorTimestamp = new Timestamp(msg.Timestamp.Ticks);
            // Creating a new Timestamp here records the local arrival time separately from the
            // sensor's own time.
            _systemTimestamp = new Timestamp();
            _validSpeed = msg.ValidSpeed;
            Centroid = msg.Centroid;
        }

        /// <summary>
        /// Constructor for the event
        /// </summary>
        /// <param name="msg">GetActiveEventsMsg that contains all event data</param>
        public VehEvent(GetActiveEventsMsg msg)
        {
            _lane = msg.Lane;
            _range = msg.Range;
            if (_range > 249)
            {
                _range = 249;
            }
            _displayLength = _length = msg.Length;
            _lengthFloat = msg.Length_F;
            // Unlike the GetEventsMsg constructor, only the lower limit of 5 is applied here, and
            // Centroid is not set.
            if (_displayLength < 5)
            {
                _displayLength = 5;
            }
            _speed = msg.Velocity_F;
            Class = (byte)msg.Classification;
            _direction = 0;
            if (msg.IsDirectionNegative == true)
                _direction = 1;
            _sensorTimestamp = new Timestamp(msg.Timestamp.Ticks);
            _systemTimestamp = new Timestamp();
            _validSpeed = msg.ValidSpeed;
        }

        /// <summary>
        /// Current rect for drawing the vehicle
        /// </summary>
        public Rectangle CurrentRect
        {
            get { return _currentRect; }
            // Every assignment first moves the old current rectangle into _previousRect, so
            // setting A and then B leaves Current = B and Previous = A.
            set { _previousRect = new Rectangle(_currentRect.X, _currentRect.Y, _currentRect.Width, _currentRect.Height); _currentRect = new Rectangle(value.X, value.Y, value.Width, value.Height); }
        }

        /// <summary>
        /// Previous rect 
        /// </summary>
        public Rectangle PreviousRect
        {
            get { return _previousRect; }
            set { _previousRect = new Rectangle(value.X, value.Y, value.Width, value.Height); }
        }

        public long EventlistTickerStamp
        {
            get { return _eventlistTickerStamp; }
            set { _eventlistTickerStamp = value; }
        }

        public Timestamp SensorTimestamp
        {
            get { return _sensorTimestamp; }
            set { _sensorTimestamp = value; }
        }

        public Timestamp SystemTimestamp
        {
            get { return _systemTimestamp; }
            set { _systemTimestamp = value; }
        }

        public byte Lane
        {
            get { return _lane; }
            // Values above 22 are ignored and the old lane is kept.
            set { if (value >= 0 && value <= 22) _lane = value; }
        }

        public int Range
        {
            get { return _range; }
            // Values of 250 or more are ignored, matching the 249 limit in the constructors.
            set { if ((value >= 0) && (value < 250)) _range = value; }
        }

        public int DisplayLength
        {
            get { return _displayLength; }
            // Only 1 to 99 is accepted here, a wider range than the 5 to 75 the GetEventsMsg
            // constructor applies.
            set { if ((value > 0) && (value < 100)) _displayLength = value; }
        }

        public int Speed
        {
            // Rounds by adding 0.5 and truncating, so 42.5 gives 43 and 42.49 gives 42.
            get { return (int)(_speed + 0.5f); }
            set { _speed = value; }
        }

        public float Speed_F
        {
            get { return _speed; }
            set { _speed = value; }
        }

        public byte Class
        {
            get { return _class; }
            set
            {
                // Stores the value plus one: 0 becomes 1 and 8 becomes 9. Any value above 8 stores
                // 0.
                if (value >= 0 && value <= 8)
                {
                    _class = value;
                    _class += 1;
                }
                else
                    _class = 0;
            }
        }

        public byte Direction
        {
            get { return _direction; }
            // Any value other than 0 or 1 is ignored.
            set { if (value == 0 || value == 1) _direction = value; }
        }

        public float Centroid { get; set; }

        public bool ValidSpeed
        {
            get { return _validSpeed; }
            set { _validSpeed = value; }
        }

        public int Length
        {
            get { return _length; }
            set { _length = value; }
        }

        public float LengthFloat
        {
            get { return _lengthFloat; }
            set { _lengthFloat = value; }
        }

        /// <summary>
        /// Parse event packet
        /// </summary>
        /// <param name="data"></param>
        private void ParseEventPacket(byte[] data)
        {
            //timestamp takes 8 bytes
            _sensorTimestamp = new Timestamp(data);
            // Byte 8 holds the lane and byte 9 the range's whole part. These are written to the
            // fields directly, so the setters' range checks do not apply.
            _lane = data[8];
            _range = data[9];
            // Byte 10 is a fraction in 256ths; 128 or more (0.5 and up) rounds the range up by
            // one, while 127 leaves it.
            if ((float)(data[10] / 256f) >= 0.5)
                _range++;

            //speed takes three bytes
            float speed = (float)((data[11] << 8) + data[12] << 8) + data[13];
            speed /= 1000.0f;

            int tmpSpeed;
            tmpSpeed = data[14];
            tmpSpeed = tmpSpeed << 8;
            tmpSpeed += data[15];
            // Bit 15 of the 16-bit word in bytes 14 and 15 is the valid-speed flag.
            int validSpeed = 32768;
            _validSpeed = false;

            if ((tmpSpeed & validSpeed) != 0)
            {
                _validSpeed = true;
            }

            //get the part 16th part after the decimal
            int mask = 32767; //0111111111111111
            // The flag bit is removed, and bit 14 is then read as a sign for the 14-bit value
            // below it.
            tmpSpeed = (tmpSpeed & mask);
            int mask2 = 16384; //0100000000000000
            _direction = 1;

            // A set sign bit means a negative 14-bit two's-complement value: the lower bits are
            // inverted, one is added and the result is masked to get its magnitude. For example,
            // 0x7FFE gives 0x4001, then 0x4002, then 2, with direction 0. When the bit is clear
            // the value stays as it is and direction is 1; 0x8032 gives speed 50.
            if ((tmpSpeed & mask2) != 0)
            {
                tmpSpeed = tmpSpeed ^ 16383;
                tmpSpeed++;
                tmpSpeed = tmpSpeed & 16383;
                _direction = 0;
            }
            _speed = tmpSpeed;
            // Byte 16 is the speed's fractional part and rounds the speed up the same way as byte
            // 10 does for the range.
            if ((float)(data[16] / 256f) >= 0.5)
                _speed++;

            // Written to the field directly, so the one-step offset the Class setter adds is not
            // applied.
            _class = data[17];

            // Byte 18 is the length's whole part and byte 19 its fraction in 256ths, rounded the
            // same way. _displayLength is not updated.
            _length = data[18];
            if ((float)(data[19] / 256f) >= 0.5)
                _length++;
        }
    }
}
