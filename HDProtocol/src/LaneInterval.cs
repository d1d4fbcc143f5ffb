/*
 * Accumulates one lane's traffic figures over an interval: a running average speed, summed
 * occupancy time, a per-speed vehicle tally and three sets of bin counters. addVehicle folds in
 * one detection, the Increment methods bump bins that BinByData reports, and Occupancy, Gap,
 * Headway and Speed85 derive figures from the totals and a caller-supplied interval length.
 * addVehicle does not change the public _volume it divides by, so _volume must already count the
 * new vehicle.
 */
using System;
using System.Collections;
using LorvoRa;
using LorvoRa.Time;

namespace HDProtocol
{
	public class LaneInterval
	{
		private Timestamp _timestamp;
		private Timestamp _prevTime;
		private Hashtable _speedHash;
		
		private float _speed;
		public int _volume;
		private double _occupancy; //milliseconds
		public int _lanesInApproach = 1;

		public int[] _classification;
		public int[] _speedBins;
		public int[] _directionBins;
		public float _speed85;

		public LaneInterval(int classCount,int speedBinCount,int directionBinCount)
		{
			_classification = new int[classCount];
			for(int i=0;i<classCount;i++)
				_classification[i]=0;

			_speedBins = new int[speedBinCount];
			for(int i=0;i<speedBinCount;i++)
				_speedBins[i]=0;

			_directionBins = new int[directionBinCount];
			for(int i=0;i<directionBinCount;i++)
				_directionBins[i]=0;

			// Maps each exact speed value to the number of vehicles seen at it.
			_speedHash = new Hashtable();
		}

		public float AveSpeed { get{ return _speed; } }
		public BinData[] BinByData
		{
			get
			{
				ArrayList binArray = new ArrayList();
				if(_classification.Length>0)
				{
					// Only non-empty bin sets are reported, in length, speed, direction order.
					BinData bin = new BinData(IntervalDataMsg.BinByType.length,_classification.Length);
					bin.Bins = _classification;
					binArray.Add(bin);
				}
				if(_speedBins.Length>0)
				{
					BinData bin = new BinData(IntervalDataMsg.BinByType.speed,_speedBins.Length);
					bin.Bins = _speedBins;
					binArray.Add(bin);
				}
				if(_directionBins.Length>0)
				{
					BinData bin = new BinData(IntervalDataMsg.BinByType.direction,_directionBins.Length);
					bin.Bins = _directionBins;
					binArray.Add(bin);
				}
				BinData[] bn = new BinData[binArray.Count];
				for(int i=0;i<bn.Length;i++)
					bn[i] = (BinData)binArray[i];
				return bn;
			}
		}

		public float Speed85
		{
			get
			{
				// The target is 85% of volume truncated; e.g. 20 vehicles give 17.
				int count = (int)(_volume*.85);
				IEnumerator i = _speedHash.GetEnumerator();
				ArrayList speeds = new ArrayList(_speedHash.Count);
				ArrayList volumes = new ArrayList(_speedHash.Count);
				while(i.MoveNext())
				{
					DictionaryEntry d = (DictionaryEntry)i.Current;
					float s = (float)d.Key;
					int v = (int)d.Value;
					
					// Insertion sort keeps speeds ascending, with their counts held at the same
					// index.
					int index = speeds.Count;
					for(int x=0;x<speeds.Count;x++)
					{
						if(s<(float)speeds[x])
						{
							index = x;
							break;
						}
					}
					speeds.Insert(index,s);
					volumes.Insert(index,v);
				}

				int cs=0,n;
				// Walks the sorted counts until the running total reaches the target and picks the
				// speed at that index.
				for(n=0;n<volumes.Count;n++)
				{
					cs += (int)volumes[n];
					if(cs >= count)
					{
						cs=n;
						break;
					}
				}
				if(cs>volumes.Count) cs=volumes.Count-1;
				if(speeds.Count == 0) return 0;
				return (float)speeds[cs]; 
			}
		}
		public Timestamp IntervalTime { get{ return _timestamp; } }
		public int Volume { get{ return _volume; } }
		public void addVehicle(float speed, Timestamp time, int duration)
		{
			// With _speed 50 and _volume already 3, a speed of 65 gives (50*2+65)/3 = 55.
			_speed = ((_speed * (_volume -1)) + speed)/_volume;
			
			if(_timestamp==null)
				_timestamp = time;

			if(_prevTime != null)
			{
				long arrivalDuration = (time.Ticks - _prevTime.Ticks)/TimeSpan.TicksPerMillisecond;
			}

			_prevTime = time;
			_occupancy += duration;

			if(_speedHash.ContainsKey(speed))
			{
				_speedHash[speed] = ((int)_speedHash[speed]) + 1;
			}
			else
			{
				_speedHash.Add(speed,1);
			}
		}
		public float Occupancy(int interval)
		{
			if(interval==0) return 0f;
			// Summed duration as a percentage of the interval; e.g. 300 over 1000 gives 30.
			return ((float)(_occupancy / interval))*100F;
		}
		public int Gap(int interval)
		{
			if(_volume==0)return 0;
			// Unoccupied time shared per vehicle; e.g. (1000-300)/7 = 100.
			return (int)((interval - _occupancy) / _volume);
		}

		public int Headway(int interval)
		{
			if(_volume==0)return 0;
			// Integer division, so 1000/3 gives 333.
			return interval/_volume;
		}

		public void IncrementClassificationBin(int bin)
		{
			// A bin at or past the array length is ignored.
			if(_classification.Length>bin)
				_classification[bin]++;
		}
		public void IncrementSpeedBin(int bin)
		{
			if(_speedBins.Length>bin)
				_speedBins[bin]++;
		}
		public void IncrementDirectionBin(int bin)
		{
			if(_directionBins.Length>bin)
				_directionBins[bin]++;
		}

	}
}
