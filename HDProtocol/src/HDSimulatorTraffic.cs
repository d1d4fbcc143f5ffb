using System;
using System.Collections.Generic;

namespace HDProtocol
{
	/// <summary>
	/// The virtual sensor's traffic: plain vehicles in the configured lanes at the .sim file's flow
	/// and speed (regular in the Diagnostic style, random in the Real Time Traffic style), and the
	/// interval records that follow from them.
	/// </summary>
	public partial class HDSimulator
	{
		private const int Capacity = 100000;		// stored intervals
		private static readonly int[] _flowPerHour = { 300, 900, 1800 };	// vehicles per lane and hour

		private Queue<byte[]> _events = new Queue<byte[]>();
		private DateTime[] _nextVehicle, _lastVehicle;
		private int[] _seen;
		private DateTime _trafficStart;
		private bool _autoReset;
		private Queue<byte[]> _records = new Queue<byte[]>();	// interval records waiting for listen requests

		#region Lanes and units
		/// <summary>Lanes of the saved configuration (msg 12 sub 0): near, far (8.8 raw), state, direction.</summary>
		private List<int[]> Lanes(bool activeOnly)
		{
			byte[] cfg = Get(0x0C, 0) ?? Default(0x0C, 0);
			List<int[]> lanes = new List<int[]>();
			for (int i = 0; cfg.Length > 1 && i < cfg[1] && 2 + 6 * i + 5 < cfg.Length; i++)
			{
				int p = 2 + 6 * i;
				if (!activeOnly || cfg[p + 4] == 0)
					lanes.Add(new int[] { (cfg[p] << 8) | cfg[p + 1], (cfg[p + 2] << 8) | cfg[p + 3], cfg[p + 4], cfg[p + 5] });
			}
			return lanes;
		}

		/// <summary>Units byte of the general configuration: 0 English, 1 metric, 2 UK.</summary>
		private int Units
		{
			get
			{
				byte[] general = Get(0, 0);
				return general != null && general.Length > 83 ? general[83] : 0;
			}
		}

		/// <summary>
		/// A general configuration write (record as kept: sub, then data) that switches between feet
		/// (0) and metres (1, 2): the kept lanes (msg 12 sub 0 and 1) stay where they are on the road,
		/// so their ranges are given in the new unit.
		/// </summary>
		private void UnitsChanging(byte[] general)
		{
			int units = general.Length > 83 ? general[83] : 0;
			if ((units == 0) == (Units == 0))
				return;
			double factor = units == 0 ? 3.2808399 : 1 / 3.2808399;
			for (int keySub = 0; keySub < 2; keySub++)
			{
				byte[] cfg = Get(0x0C, keySub) ?? (keySub == 0 ? Default(0x0C, 0) : null);
				for (int i = 0; cfg != null && cfg.Length > 1 && i < cfg[1] && 2 + 6 * i + 5 < cfg.Length; i++)
					for (int p = 2 + 6 * i; p < 6 + 6 * i; p += 2)
					{
						int raw = Math.Min(0xFFFF, (int)(((cfg[p] << 8) | cfg[p + 1]) * factor + 0.5));
						cfg[p] = (byte)(raw >> 8);
						cfg[p + 1] = (byte)raw;
					}
				if (cfg != null)
					_store[(0x0C << 8) | keySub] = cfg;
			}
		}

		/// <summary>The file's average speed in the sensor's speed unit (mph, km/h when metric).</summary>
		private double SensorSpeed
		{
			get
			{
				bool metric = Units == 1;
				if (SpeedInKph == metric)
					return Speed;
				return metric ? Speed * 1.609344 : Speed / 1.609344;
			}
		}

		/// <summary>Metres or feet per sensor range unit.</summary>
		private double FeetPerUnit
		{
			get { return Units == 0 ? 1.0 : 3.2808399; }
		}

		private void ResetTraffic(bool autoConfig)
		{
			_events.Clear();
			_nextVehicle = null;
			_trafficStart = Now;
			if (autoConfig)
			{
				_autoReset = true;
				_lastReset = DateTime.UtcNow;
				_store.Remove((0x0C << 8) | 1);
			}
		}
		#endregion

		#region Generated replies
		private byte[] Traffic(byte id, ref byte sub, HDMsg.AccessType access, byte[] data, ref int error)
		{
			List<int[]> lanes = Lanes(true);
			if (id == 18)		// auto-configuration play (1) / pause (0)
				return new byte[] { (byte)((Get(18, 0) ?? new byte[] { 0xFF, 1 })[1]) };
			if (id == 0x0C)		// auto-configured lanes: the saved lanes once auto-configuration has settled
			{
				byte[] auto = Get(0x0C, 1);
				if (auto == null)
				{
					byte[] saved = Get(0x0C, 0) ?? Default(0x0C, 0);
					bool paused = (Get(18, 0) ?? new byte[] { 0xFF, 1 })[1] == 0;
					if (_autoReset && (paused || DateTime.UtcNow < _lastReset.AddSeconds(10)))
					{
						sub = 1;
						return new byte[] { 0 };
					}
					_autoReset = false;
					auto = saved;
				}
				sub = 1;
				byte[] result = new byte[auto.Length - 1];
				Array.Copy(auto, 1, result, 0, result.Length);
				return result;
			}
			if (id == (byte)MsgIDType.getIntervalStorage || id == 117 || id == 0x73)
				return Storage(id, ref sub, access, data, ref error);
			if (id == 114)
				return Interval(sub, data, lanes, ref error);
			if (lanes.Count == 0 && id == (byte)MsgIDType.getPresence)
			{
				error = CommErrors.HD_SIMULATE_NOLANES_DEFINED;
				return null;
			}
			if (id == (byte)MsgIDType.getHistogramData)
			{
				// one peak per lane at its centre bin, growing with the vehicles seen since the last reset
				if (lanes.Count == 0)
					return null;
				Generate(lanes);
				byte[] peaks = new byte[2 * Math.Min(32, lanes.Count)];
				for (int i = 0; i < peaks.Length / 2; i++)
				{
					peaks[2 * i] = (byte)Math.Min(249, (int)((lanes[i][0] + lanes[i][1]) / 512.0 * FeetPerUnit + 0.5));
					peaks[2 * i + 1] = (byte)Math.Min(32, 1 + _seen[i]);
				}
				return peaks;
			}
			Generate(lanes);
			if (id == (byte)MsgIDType.getPresence)
			{
				// a lane is occupied while a vehicle generated in the last half second passes
				byte[] presence = new byte[lanes.Count];
				for (int i = 0; i < lanes.Count; i++)
					presence[i] = (byte)(Now - _lastVehicle[i] < TimeSpan.FromMilliseconds(500) ? 1 : 0);
				return presence;
			}
			if (id == 0x6B || id == 0x6C)	// current lane / approach data: the newest complete interval
				return Current(id, sub, lanes, ref error);

			// vehicle events: getDataRecords (plain or events_a) and 0x67 / 0x65 active events
			if (_events.Count == 0)
			{
				sub = 0;
				return null;
			}
			byte[] record = _events.Dequeue();
			bool encoded = id == (byte)MsgIDType.getDataRecords ? sub == (byte)HDMsg.DataSetID.events_a : sub == 2;
			if (id == (byte)MsgIDType.getDataRecords)
				sub = encoded ? (byte)HDMsg.DataSetID.events_a : (byte)HDMsg.DataSetID.events;
			else
				sub = (byte)(encoded ? 2 : 1);
			return encoded ? Encode(record) : record;
		}

		private DateTime _lastReset = DateTime.MinValue;

		/// <summary>Queues the vehicles that have passed since the last request.</summary>
		private void Generate(List<int[]> lanes)
		{
			DateTime now = Now;
			double headway = 3600.0 / _flowPerHour[Flow];
			if (_nextVehicle == null || _nextVehicle.Length != lanes.Count)
			{
				DateTime from = _nextVehicle == null ? _trafficStart : now;
				_nextVehicle = new DateTime[lanes.Count];
				_lastVehicle = new DateTime[lanes.Count];
				_seen = new int[lanes.Count];
				for (int i = 0; i < lanes.Count; i++)	// lanes in rotation
					_nextVehicle[i] = from.AddSeconds(headway * (i + 1) / lanes.Count);
			}
			for (int i = 0; i < lanes.Count; i++)
			{
				while (_nextVehicle[i] <= now)
				{
					if (_events.Count >= 50)
						_events.Dequeue();
					_events.Enqueue(Vehicle(_nextVehicle[i], i, lanes[i]));
					_lastVehicle[i] = _nextVehicle[i];
					_seen[i]++;
					double gap = Style == 0 ? headway : -headway * Math.Log(1.0 - _random.NextDouble());
					_nextVehicle[i] = _nextVehicle[i].AddSeconds(Math.Max(0.5, gap));
				}
			}
		}

		/// <summary>One 23-byte event record as GetEventsMsg reads it.</summary>
		private byte[] Vehicle(DateTime time, int laneIndex, int[] lane)
		{
			double speed = SensorSpeed, length = 18;	// ft
			if (Style == 1)
			{
				speed *= 1 + 0.1 * (_random.NextDouble() + _random.NextDouble() - 1);
				length = _random.Next(10) < 8 ? 14 + _random.Next(8) : 30 + _random.Next(40);
			}
			double lengthUnits = length / FeetPerUnit;
			int direction = lane[3] == 2 ? _random.Next(2) : lane[3];		// left lanes move the negative way
			double range = (lane[0] + lane[1]) / 512.0;
			double ms = (length + 6) / (speed * (Units == 1 ? 0.911344 : 1.466667)) * 1000;

			byte[] e = new byte[23];
			PackTime(time).CopyTo(e, 0);
			e[8] = (byte)laneIndex;
			Put(e, 9, 2, (int)(range * 256));
			Put(e, 11, 3, (int)ms);
			Put(e, 14, 3, Speed3((int)Math.Round(speed), direction == 1) << 8);
			e[17] = (byte)ClassOf(lengthUnits, 19);
			Put(e, 18, 2, (int)(lengthUnits * 256));
			Put(e, 20, 3, Speed3(Style == 0 ? 1 : _random.Next(5), false) << 8);		// centroid
			return e;
		}

		/// <summary>Word of the 3-byte float: bit 15 valid, bit 14 sign, 15-bit two's complement.</summary>
		private static int Speed3(int value, bool negative)
		{
			return 0x8000 | ((negative ? -value : value) & 0x7FFF);
		}

		/// <summary>The events_a form: each byte from 8 on is XORed with the plain byte two before and rotated
		/// left by the low 3 bits of the plain byte before it, which GetEventsMsg undoes.</summary>
		private static byte[] Encode(byte[] plain)
		{
			byte[] e = (byte[])plain.Clone();
			for (int i = 8; i < plain.Length; i++)
			{
				int bits = plain[i - 1] & 7;
				int x = plain[i] ^ plain[i - 2];
				e[i] = (byte)(((x << bits) | (x >> (8 - bits))) & 0xFF);
			}
			return e;
		}

		/// <summary>Bin of a value among the boundaries of msg 19 (length) or 29 (speed).</summary>
		private int ClassOf(double value, int msg)
		{
			byte[] b = Bounds(msg);
			int count = b.Length / 2;
			for (int i = 0; i < count; i++)
				if (value < b[2 * i] + b[2 * i + 1] / 256.0)
					return i;
			return Math.Max(0, count - 1);
		}

		private byte[] Bounds(int msg)
		{
			byte[] stored = Get(msg, 0) ?? Default((byte)msg, 0) ?? new byte[1];
			byte[] b = new byte[Math.Min(stored.Length - 1, 2 * stored[0])];
			Array.Copy(stored, 1, b, 0, b.Length);
			return b;
		}
		#endregion

		#region Intervals
		private int IntervalLength
		{
			get
			{
				byte[] cfg = Get(3, 0) ?? Default(3, 0);
				int length = (cfg[1] << 8) | cfg[2];
				return length > 0 ? length : 60;
			}
		}

		private int StorageMode
		{
			get { return (Get(3, 0) ?? Default(3, 0))[3]; }
		}

		/// <summary>Oldest and newest stored index; newest &lt; oldest when nothing is stored.</summary>
		private void Stored(out int oldest, out int newest)
		{
			DateTime end = StorageMode == 0 ? _storageEnd : Now;
			long count = Math.Max(0, (long)Math.Floor((end - _epoch).TotalSeconds / IntervalLength));
			oldest = 0;
			newest = (int)count - 1;
			if (count > Capacity)
			{
				if (StorageMode == 2 || (StorageMode == 0 && _storageFull))
					newest = Capacity - 1;
				else
					oldest = (int)count - Capacity;
			}
		}

		private DateTime _storageEnd;
		private bool _storageFull;

		/// <summary>Called before msg 3 is written: storage switched on starts a new record, switched off stops it.</summary>
		private void StorageChanging(byte[] newConfig)
		{
			int oldMode = StorageMode, oldLength = IntervalLength;
			int newMode = newConfig != null && newConfig.Length > 2 ? newConfig[2] : oldMode;
			int newLength = newConfig != null && newConfig.Length > 1 ? (newConfig[0] << 8) | newConfig[1] : oldLength;
			if ((oldMode == 0 && newMode != 0) || newLength != oldLength)
				_epoch = WholeSeconds(Now);
			else if (oldMode != 0 && newMode == 0)
			{
				_storageEnd = Now;
				_storageFull = oldMode == 2;
			}
		}

		private static DateTime WholeSeconds(DateTime t)
		{
			return new DateTime(t.Ticks - t.Ticks % TimeSpan.TicksPerSecond, DateTimeKind.Utc);
		}

		private byte[] Storage(byte id, ref byte sub, HDMsg.AccessType access, byte[] data, ref int error)
		{
			int oldest, newest, length = IntervalLength;
			Stored(out oldest, out newest);
			if (id == (byte)MsgIDType.getIntervalStorage)
			{
				int count = newest - oldest + 1;
				byte[] none = PackTime(new DateTime(1999, 1, 1, 17, 0, 0, DateTimeKind.Local).ToUniversalTime());
				byte[] reply = new byte[23];
				(count > 0 ? PackTime(_epoch.AddSeconds((double)oldest * length)) : none).CopyTo(reply, 0);
				(count > 0 ? PackTime(_epoch.AddSeconds((double)newest * length)) : none).CopyTo(reply, 8);
				Put(reply, 16, 3, Capacity);
				Put(reply, 19, 3, Capacity - count);
				reply[22] = (byte)(count * 100L / Capacity);
				return reply;
			}
			if (id == 117)		// index of the interval holding a time, and the oldest index
			{
				if (data == null || data.Length < 8) { error = CommErrors.DATA_SIZE_ERROR; return null; }
				if (newest < oldest) { error = CommErrors.INTERVAL_INDEX_DOESNT_EXIST_ERROR; return null; }
				double at = Math.Floor((UnpackTime(data, 0) - _epoch).TotalSeconds / length);
				int index = (int)Math.Max(oldest, Math.Min(newest, at));
				byte[] reply = new byte[8];
				Put(reply, 0, 4, index);
				Put(reply, 4, 4, oldest);
				return reply;
			}
			// 0x73: one record per lane, then per approach; the rest are sent on listen requests
			if (access == HDMsg.AccessType.listen)
			{
				sub = 0xFF;
				if (_records.Count == 0)
					return null;
				sub = 1;
				return _records.Dequeue();
			}
			if (data == null || data.Length < 4) { error = CommErrors.DATA_SIZE_ERROR; return null; }
			int wanted = (data[0] << 24) | (data[1] << 16) | (data[2] << 8) | data[3];
			if (wanted < oldest || wanted > newest) { error = CommErrors.INTERVAL_INDEX_DOESNT_EXIST_ERROR; return null; }
			_records = new Queue<byte[]>(Records(wanted, _epoch.AddSeconds((double)wanted * length), Lanes(true), 5, 4));
			if (_records.Count == 0) { error = CommErrors.HD_SIMULATE_NOLANES_DEFINED; return null; }
			sub = 1;
			return _records.Dequeue();
		}

		/// <summary>
		/// msg 114 in IntervalDataMsg's layout: sub 1 / 2 the newest complete interval of a lane / an
		/// approach (request byte 3), sub 4 / 5 a stored interval (request bytes 0-2) of a lane / an approach.
		/// </summary>
		private byte[] Interval(byte sub, byte[] data, List<int[]> lanes, ref int error)
		{
			if (data == null || data.Length < 4) { error = CommErrors.DATA_SIZE_ERROR; return null; }
			if (sub != 1 && sub != 2 && sub != 4 && sub != 5) { error = CommErrors.UNKNOWN_MSG_SUB_ID_ERROR; return null; }
			int index, oldest, newest;
			DateTime start;
			if (sub <= 2)
				Live(out index, out start);
			else
			{
				Stored(out oldest, out newest);
				index = (data[0] << 16) | (data[1] << 8) | data[2];
				if (index < oldest || index > newest) { error = CommErrors.INTERVAL_INDEX_DOESNT_EXIST_ERROR; return null; }
				start = _epoch.AddSeconds((double)index * IntervalLength);
			}
			List<byte[]> records = Records(index, start, lanes, 4, 3);
			int n = data[3] + (sub == 2 || sub == 5 ? lanes.Count : 0);
			if (n >= records.Count || (sub != 2 && sub != 5 && data[3] >= lanes.Count)) { error = CommErrors.INTERVAL_LANE_DOESNT_EXIST_ERROR; return null; }
			return records[n];
		}

		/// <summary>The newest complete interval on the sensor clock (volatile data, kept with or without storage).</summary>
		private void Live(out int index, out DateTime start)
		{
			long length = IntervalLength * TimeSpan.TicksPerSecond;
			long ticks = Now.Ticks / length * length - length;
			start = new DateTime(ticks, DateTimeKind.Utc);
			index = (int)(ticks / length & 0xFFFFFF);
		}

		/// <summary>msg 0x6B / 0x6C: the newest complete interval, lane (or approach) in the sub-ID.</summary>
		private byte[] Current(byte id, byte sub, List<int[]> lanes, ref int error)
		{
			int index;
			DateTime start;
			Live(out index, out start);
			List<byte[]> records = Records(index, start, lanes, 5, 4);
			int lane = (id == 0x6C ? lanes.Count : 0) + sub;
			if (lane >= records.Count || (id == 0x6B && sub >= lanes.Count))
			{
				error = CommErrors.UNKNOWN_MSG_SUB_ID_ERROR;
				return null;
			}
			// CurrentLaneDataMsg: lane 0-2, ts 3-10, speed 11-13, volume 14-16, occupancy 17-18,
			// four class counts 19-30, 85% 31-33, headway 34-36, gap 37-39
			byte[] r = records[lane], c = new byte[40];
			Put(c, 0, 3, sub);
			Array.Copy(r, 5, c, 3, 8);
			Array.Copy(r, 17, c, 11, 8);
			Array.Copy(r, 25, c, 31, 9);
			int pos = 34;
			if (r[pos] == 1)
				Array.Copy(r, pos + 2, c, 19, Math.Min(12, 3 * r[pos + 1]));
			return c;
		}

		/// <summary>
		/// The records of one interval: per lane, then per approach. Layout (offsets for the stored
		/// form; the volatile form has a 3-byte index and starts each field one byte earlier):
		/// index, lane/approach, ts, duration, lanes, approaches, speed, volume, occupancy, 85%,
		/// headway, gap, bin blocks (type, n, n x 3 bytes), 0. Values are seeded by index and lane,
		/// so the same interval reads the same every time.
		/// </summary>
		private List<byte[]> Records(int index, DateTime start, List<int[]> lanes, int tsOffset, int indexBytes)
		{
			int length = IntervalLength;
			List<int[]> values = new List<int[]>();		// volume, speed, bins...
			for (int lane = 0; lane < lanes.Count; lane++)
				values.Add(LaneValues(index, lane, lanes[lane], length));
			List<List<int>> approaches = Approaches(lanes.Count);
			List<byte[]> records = new List<byte[]>();
			for (int n = 0; n < lanes.Count + approaches.Count; n++)
			{
				int[] v;
				if (n < lanes.Count)
					v = values[n];
				else
				{
					v = new int[values[0].Length];
					int speedSum = 0;
					foreach (int lane in approaches[n - lanes.Count])
					{
						for (int k = 0; k < v.Length; k++)
							v[k] += values[lane][k];
						speedSum += values[lane][1] * values[lane][0];
					}
					v[1] = v[0] > 0 ? speedSum / v[0] : 0;
					v[2] = v[2] / Math.Max(1, approaches[n - lanes.Count].Count);
				}
				byte[] a = new byte[tsOffset + 29];
				Put(a, 0, indexBytes, index);
				a[indexBytes] = (byte)(n < lanes.Count ? n : n - lanes.Count);
				PackTime(start).CopyTo(a, tsOffset);
				int p = tsOffset + 8;
				Put(a, p, 2, length);
				a[p + 2] = (byte)lanes.Count;
				a[p + 3] = (byte)approaches.Count;
				bool negative = n < lanes.Count && lanes[n][3] == 1;
				Put(a, p + 4, 3, v[0] > 0 ? Speed3(v[1], negative) << 8 : 0);
				Put(a, p + 7, 3, v[0]);
				Put(a, p + 10, 2, v[2]);
				Put(a, p + 12, 3, v[0] > 0 ? Speed3(v[1] * 11 / 10, negative) << 8 : 0);
				Put(a, p + 15, 3, v[0] > 0 ? length * 1000 / v[0] : 0);
				Put(a, p + 18, 3, v[0] > 0 ? Math.Max(0, length * 1000 / v[0] - v[3]) : 0);
				List<byte> r = new List<byte>(a);
				int bin = 4;
				foreach (int type in new int[] { 1, 2, 3 })
				{
					int count = type == 1 ? Bounds(19).Length / 2 : type == 2 ? Bounds(29).Length / 2 : DirectionBins ? 2 : 0;
					if (count == 0)
						continue;
					r.Add((byte)type);
					r.Add((byte)count);
					for (int k = 0; k < count; k++, bin++)
					{
						r.Add((byte)(v[bin] >> 16));
						r.Add((byte)(v[bin] >> 8));
						r.Add((byte)v[bin]);
					}
				}
				r.Add(0);
				records.Add(r.ToArray());
			}
			return records;
		}

		private bool DirectionBins
		{
			get
			{
				byte[] d = Get(30, 0);
				return d != null && d.Length > 1 && d[1] == 1;
			}
		}

		/// <summary>volume, speed, occupancy (8.8 %), occupied ms, then class, speed and direction bin counts.</summary>
		private int[] LaneValues(int index, int lane, int[] laneCfg, int length)
		{
			Random r = new Random(index * 31 + lane * 7919 + 17);
			double mean = _flowPerHour[Flow] * length / 3600.0;
			int volume = Style == 0 ? (int)Math.Round(mean) : Math.Max(0, (int)Math.Round(mean * (0.8 + 0.4 * r.NextDouble())));
			double speed = SensorSpeed * (Style == 0 ? 1 : 0.95 + 0.1 * r.NextDouble());
			double seconds = volume * 24.0 / (speed * (Units == 1 ? 0.911344 : 1.466667));	// 18 ft vehicle + 6 ft loop
			int classes = Bounds(19).Length / 2, speeds = Bounds(29).Length / 2;
			int[] v = new int[4 + classes + speeds + 2];
			v[0] = volume;
			v[1] = (int)Math.Round(speed);
			v[2] = (int)Math.Min(100 * 256, seconds / length * 100 * 256);
			v[3] = (int)(seconds * 1000);
			if (classes > 0)
				v[4 + ClassOf(18 / FeetPerUnit, 19)] = volume;
			if (speeds > 0)
				v[4 + classes + ClassOf(speed, 29)] = volume;
			v[4 + classes + speeds] = volume;		// all in the lane's own direction
			return v;
		}

		/// <summary>Active lanes (0-based) of each approach of msg 17 that has lanes.</summary>
		private List<List<int>> Approaches(int laneCount)
		{
			List<List<int>> result = new List<List<int>>();
			foreach (List<int> approach in ApproachLanes())
			{
				List<int> lanes = approach.FindAll(lane => lane < laneCount);
				if (lanes.Count > 0)
					result.Add(lanes);
			}
			return result;
		}

		private static void Put(byte[] b, int offset, int length, int value)
		{
			for (int i = length - 1; i >= 0; i--, value >>= 8)
				b[offset + i] = (byte)value;
		}
		#endregion
	}
}
