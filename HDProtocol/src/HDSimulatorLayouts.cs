using System;
using System.Collections.Generic;

namespace HDProtocol
{
	/// <summary>
	/// The current sensors' message layouts, answered over the same state as their legacy
	/// counterparts, so that what is written through one layout reads back through the other:
	/// general configuration 0x2A (legacy 0), saved lanes 38 and their clear 41 (legacy 0x0C ranges,
	/// state and direction, 2 names, 25 tuning, 26 direction protection, 17 approaches), active
	/// lanes 39 (legacy 23) and approaches 0x28 (legacy 0x11). Text is UTF-16, high byte first, in
	/// the current layouts and one byte a character in the legacy ones.
	/// </summary>
	public partial class HDSimulator
	{
		private const int MaxLanes = 22;

		#region General configuration
		/// <summary>0x2A: orientation 0-1, location 2-65, description 66-129, serial 130-145, units 146.</summary>
		private byte[] General(bool write, byte[] data, ref byte sub, ref int error)
		{
			if (write)
			{
				if (data == null || data.Length < 147) { error = CommErrors.DATA_SIZE_ERROR; return null; }
				byte[] legacy = new byte[84];
				legacy[0] = sub;
				Array.Copy(data, 0, legacy, 1, 2);
				Narrow(data, 2, legacy, 3, 32);
				Narrow(data, 66, legacy, 35, 32);
				Array.Copy(data, 130, legacy, 67, 17);
				UnitsChanging(legacy);
				_store[0] = legacy;
				return data;
			}
			byte[] stored = Get(0, 0) ?? Default(0, 0);
			byte[] reply = new byte[147];
			sub = stored[0];
			Array.Copy(stored, 1, reply, 0, 2);
			Widen(stored, 3, reply, 2, 32);
			Widen(stored, 35, reply, 66, 32);
			Array.Copy(stored, 67, reply, 130, 17);
			return reply;
		}
		#endregion

		#region Lanes
		/// <summary>
		/// The saved lanes as msg 38 records (byte 0 is left for the lane count): ranges 1-4, state 5,
		/// direction 6, name 7-22, tuning 23-32, direction protection 33, approaches bitmap 34.
		/// </summary>
		private List<byte[]> SavedLanes()
		{
			byte[] cfg = Get(0x0C, 0) ?? Default(0x0C, 0);
			byte[] names = Get(2, 0) ?? Default(2, 0);
			byte[] tuning = Get(25, 0) ?? Default(25, 0);
			byte[] protection = Get(26, 0) ?? Default(26, 0);
			List<List<int>> approaches = ApproachLanes();
			List<byte[]> lanes = new List<byte[]>();
			for (int i = 0, active = 0; cfg.Length > 1 && i < cfg[1] && 2 + 6 * i + 5 < cfg.Length; i++)
			{
				byte[] r = new byte[35];
				Array.Copy(cfg, 2 + 6 * i, r, 1, 6);
				if (i < names[1] && 12 + 10 * i < names.Length)
					Widen(names, 4 + 10 * i, r, 7, 8);
				else
					Widen(System.Text.Encoding.ASCII.GetBytes("Lane " + (i + 1)), 0, r, 7, 8);
				if (i < tuning[1] && 11 + 10 * i < tuning.Length)
					Array.Copy(tuning, 2 + 10 * i, r, 23, 10);
				if (i < protection[1] && 2 + i < protection.Length)
					r[33] = protection[2 + i];
				if (r[5] == 0)
				{
					for (int j = 0; j < approaches.Count && j < 8; j++)
						if (approaches[j].Contains(active))
							r[34] |= (byte)(1 << j);
					active++;
				}
				lanes.Add(r);
			}
			return lanes;
		}

		/// <summary>Writes the lanes back into their legacy records; the auto-configured lanes and traffic start again.</summary>
		private void SaveLanes(List<byte[]> lanes)
		{
			int n = lanes.Count, active = 0;
			byte[] cfg = new byte[2 + 6 * n], names = new byte[3 + 10 * n], tuning = new byte[2 + 10 * n], protection = new byte[2 + n];
			cfg[1] = names[0] = names[1] = tuning[1] = protection[1] = (byte)n;
			tuning[0] = protection[0] = 0xFF;
			byte[] approaches = Get(17, 0) ?? Default(17, 0);
			int count = approaches[0];
			List<byte>[] members = new List<byte>[count];
			for (int j = 0; j < count; j++)
				members[j] = new List<byte>();
			for (int i = 0; i < n; i++)
			{
				byte[] r = lanes[i];
				Array.Copy(r, 1, cfg, 2 + 6 * i, 6);
				names[3 + 10 * i] = r[5];
				Narrow(r, 7, names, 4 + 10 * i, 8);
				names[12 + 10 * i] = r[6];
				Array.Copy(r, 23, tuning, 2 + 10 * i, 10);
				protection[2 + i] = r[33];
				if (r[5] != 0)
					continue;
				for (int j = 0; j < count && j < 8; j++)
					if ((r[34] & (1 << j)) != 0)
						members[j].Add((byte)active);
				active++;
			}
			names[2] = (byte)active;
			_store[0x0C << 8] = cfg;
			_store[2 << 8] = names;
			_store[25 << 8] = tuning;
			_store[26 << 8] = protection;
			List<byte> a = new List<byte>(approaches);
			a.RemoveRange(2 + 9 * count, a.Count - 2 - 9 * count);
			for (int j = 0; j < count; j++)
				a.Add((byte)members[j].Count);
			for (int j = 0; j < count; j++)
				a.AddRange(members[j]);
			_store[17 << 8] = a.ToArray();
			_store.Remove((0x0C << 8) | 1);
			ResetTraffic(false);
		}

		/// <summary>38: a read gives lane sub (byte 0 the lane count); each write adds the next lane.</summary>
		private byte[] SavedLane(bool write, byte sub, byte[] data, ref int error)
		{
			List<byte[]> lanes = SavedLanes();
			if (write)
			{
				if (data == null || data.Length < 35) { error = CommErrors.DATA_SIZE_ERROR; return null; }
				if (lanes.Count >= MaxLanes) { error = CommErrors.TOO_MANY_LANES_TO_WRITE_ERROR; return null; }
				byte[] lane = new byte[35];
				Array.Copy(data, lane, 35);
				lanes.Add(lane);
				SaveLanes(lanes);
				return data;
			}
			if (sub >= lanes.Count && sub > 0) { error = CommErrors.LANES_REQUESTED_NOT_CONFIGURED; return null; }
			byte[] reply = sub < lanes.Count ? lanes[sub] : new byte[35];
			reply[0] = (byte)lanes.Count;
			return reply;
		}

		/// <summary>41: sub-ID 0xFF clears every lane, else the lanes from data[0] to data[1].</summary>
		private byte[] ClearLanes(byte sub, byte[] data, ref int error)
		{
			List<byte[]> lanes = SavedLanes();
			if (sub == 0xFF)
				lanes.Clear();
			else if (data == null || data.Length < 2) { error = CommErrors.DATA_SIZE_ERROR; return null; }
			else
				for (int i = Math.Min(data[1], lanes.Count - 1); i >= data[0]; i--)
					lanes.RemoveAt(i);
			SaveLanes(lanes);
			return null;
		}

		/// <summary>
		/// Active lanes: 23 all of them (count, then name[8] and direction each), 39 eleven a sub-ID
		/// (configured count, active count, count in this reply, then name[16] and direction each).
		/// </summary>
		private byte[] ActiveLanes(bool legacy, byte sub)
		{
			List<byte[]> saved = SavedLanes(), lanes = saved.FindAll(r => r[5] == 0);
			int first = legacy ? 0 : 11 * sub;
			int count = legacy ? lanes.Count : Math.Max(0, Math.Min(11, lanes.Count - first));
			int start = legacy ? 1 : 3, size = legacy ? 9 : 17;
			byte[] d = new byte[start + size * count];
			if (legacy)
				d[0] = (byte)count;
			else
			{
				d[0] = (byte)saved.Count;
				d[1] = (byte)lanes.Count;
				d[2] = (byte)count;
			}
			for (int i = 0; i < count; i++)
			{
				byte[] r = lanes[first + i];
				if (legacy)
					Narrow(r, 7, d, start + size * i, 8);
				else
					Array.Copy(r, 7, d, start + size * i, 16);
				d[start + size * i + size - 1] = r[6];
			}
			return d;
		}
		#endregion

		#region Approaches
		/// <summary>
		/// 0x28 in the layout of 0x11 (sub-ID the approaches in the message): configured count,
		/// name[16] each, then directions, lane counts and lanes as in 0x11.
		/// </summary>
		private byte[] Approach(bool write, ref byte sub, byte[] data, ref int error)
		{
			if (write)
			{
				int n = sub;
				if (data == null || data.Length < 1 + 18 * n) { error = CommErrors.DATA_SIZE_ERROR; return null; }
				byte[] legacy = new byte[1 + data.Length - 8 * n];
				legacy[0] = sub;
				legacy[1] = data[0];
				Narrow(data, 1, legacy, 2, 8 * n);
				Array.Copy(data, 1 + 16 * n, legacy, 2 + 8 * n, data.Length - 1 - 16 * n);
				_store[17 << 8] = legacy;
				return data;
			}
			byte[] a = Get(17, 0) ?? Default(17, 0);
			int count = a[0];
			byte[] reply = new byte[a.Length - 1 + 8 * count];
			sub = a[0];
			reply[0] = a[1];
			Widen(a, 2, reply, 1, 8 * count);
			Array.Copy(a, 2 + 8 * count, reply, 1 + 16 * count, a.Length - 2 - 8 * count);
			return reply;
		}

		/// <summary>The active lane indices of each approach of 0x11 (none when no approach was written).</summary>
		private List<List<int>> ApproachLanes()
		{
			List<List<int>> result = new List<List<int>>();
			byte[] a = Get(17, 0) ?? Default(17, 0);
			int n = a[0], pos = 2 + 10 * n;
			for (int i = 0; i < n && 2 + 9 * n + i < a.Length; i++)
			{
				List<int> lanes = new List<int>();
				for (int k = 0; k < a[2 + 9 * n + i] && pos < a.Length; k++, pos++)
					lanes.Add(a[pos]);
				result.Add(lanes);
			}
			return result;
		}
		#endregion

		#region Text
		/// <summary>One-byte characters to UTF-16, high byte first.</summary>
		private static void Widen(byte[] from, int offset, byte[] to, int toOffset, int chars)
		{
			for (int k = 0; k < chars && offset + k < from.Length; k++)
			{
				to[toOffset + 2 * k] = 0;
				to[toOffset + 2 * k + 1] = from[offset + k];
			}
		}

		/// <summary>UTF-16, high byte first, to one-byte characters (the low byte).</summary>
		private static void Narrow(byte[] from, int offset, byte[] to, int toOffset, int chars)
		{
			for (int k = 0; k < chars && offset + 2 * k + 1 < from.Length; k++)
				to[toOffset + k] = from[offset + 2 * k + 1];
		}
		#endregion
	}
}
