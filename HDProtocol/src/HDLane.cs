using System;

namespace HDProtocol
{
	/// <summary>
	/// One lane of the lane list. Ranges are in sensor units: metres when the sensor reports
	/// metric or UK units, else feet. Bins are 1 ft wide, 0 to 249.
	/// </summary>
	public class HDLane
	{
		/// <summary>
		/// With metric or UK units, 10 m reads as 32.81 ft and falls in bin 33.
		/// </summary>
		private const double _feetPerMetre = 3.2808399;
		private const int _maxBin = 249;
		// The sensor supports 4 approaches.
		private const int _approachCount = 4;

		private string _description;
		private LaneState _state;
		private LaneDirection _direction;
		private double _nearRange;
		private double _farRange;
		private RadarTuningParams _tuningParams;
		private bool[] _approaches;

		public HDLane()
		{
			_description = "";
			_state = LaneState.undefined;
			_direction = LaneDirection.undefined;
			_tuningParams = new RadarTuningParams();
			_approaches = new bool[_approachCount];
		}

		public HDLane(HDLane lane)
		{
			_description = lane._description;
			_state = lane._state;
			_direction = lane._direction;
			_nearRange = lane._nearRange;
			_farRange = lane._farRange;
			// The tuning settings and approach flags are copied, so edits to the new lane leave
			// the source alone.
			_tuningParams = new RadarTuningParams(lane._tuningParams);
			_approaches = (bool[])lane._approaches.Clone();
		}

		public HDLane(string description, LaneState state, LaneDirection direction, double nearRange, double farRange,
			RadarTuningParams tuningParams, bool[] approaches)
		{
			_description = description;
			_state = state;
			_direction = direction;
			_nearRange = nearRange;
			_farRange = farRange;
			_tuningParams = new RadarTuningParams(tuningParams);
			// A null array gives four approaches, all false.
			_approaches = approaches != null ? (bool[])approaches.Clone() : new bool[_approachCount];
		}

		#region Properties
		public string Description
		{
			get { return _description; }
			set { _description = value; }
		}

		public LaneState State
		{
			get { return _state; }
			set { _state = value; }
		}

		public LaneDirection Direction
		{
			get { return _direction; }
			set { _direction = value; }
		}

		public double NearRange
		{
			get { return _nearRange; }
			set { _nearRange = value; }
		}

		public double FarRange
		{
			get { return _farRange; }
			set { _farRange = value; }
		}

		public RadarTuningParams TuningParams
		{
			get { return _tuningParams; }
			// The given object itself is stored, so the caller's later changes to it show here and
			// in the multiplier properties.
			set { _tuningParams = value; }
		}

		public bool[] Approaches
		{
			get { return _approaches; }
			set { _approaches = value; }
		}

		public float ThresholdMultiplier
		{
			get { return _tuningParams.ThresholdMultiplier; }
			set { _tuningParams.ThresholdMultiplier = value; }
		}

		public float SpeedMultiplier
		{
			get { return _tuningParams.SpeedMultiplier; }
			set { _tuningParams.SpeedMultiplier = value; }
		}

		public float VolumeMultiplier
		{
			get { return _tuningParams.VolumeMultiplier; }
			set { _tuningParams.VolumeMultiplier = value; }
		}

		public float MinGapMultiplier
		{
			get { return _tuningParams.MinGapMultiplier; }
			set { _tuningParams.MinGapMultiplier = value; }
		}

		public float DefaultLoopSizeFactor
		{
			get { return _tuningParams.DefaultLoopSizeFactor; }
			set { _tuningParams.DefaultLoopSizeFactor = value; }
		}

		public bool DirectionProtection
		{
			get { return _tuningParams.DirectionProtection; }
			set { _tuningParams.DirectionProtection = value; }
		}

		private static bool InMetres
		{
			// This is read from the driver on every call, so changing its unit settings changes
			// every lane's feet and bins while the stored ranges stay the same.
			get { return HDDriver.IsMetric || HDDriver.UseUKMeasurement; }
		}

		public double NearRangeInFeet
		{
			get { return InMetres ? _nearRange * _feetPerMetre : _nearRange; }
			set { _nearRange = InMetres ? value / _feetPerMetre : value; }
		}

		public double FarRangeInFeet
		{
			get { return InMetres ? _farRange * _feetPerMetre : _farRange; }
			set { _farRange = InMetres ? value / _feetPerMetre : value; }
		}

		private static int ToBin(double feet)
		{
			// Math.Round sends halves to the even neighbour, then the result is clamped to 0..249:
			// 12.5 ft gives bin 12, 13.5 gives 14, 260.2 gives 249 and -3 gives 0.
			return Math.Max(0, Math.Min(_maxBin, (int)Math.Round(feet)));
		}

		public int NearBin
		{
			get { return ToBin(NearRangeInFeet); }
		}

		public int FarBin
		{
			get { return ToBin(FarRangeInFeet); }
		}

		public int WidthAsBins
		{
			// This is negative when FarRange lies below NearRange; nothing here keeps the two in
			// order.
			get { return FarBin - NearBin; }
		}

		/// <summary>True when the description is empty or one of the names the program gives lanes itself.</summary>
		public bool IsDefaultName
		{
			get
			{
				// NUL and space padding at either end is ignored. "LANE_" followed by exactly two
				// characters, such as "LANE_03", counts as a default name.
				string name = (_description ?? "").Trim('\0', ' ');
				return name == "" || name == "NO_NAMES" || name == "DEFAULT" || name == "D" + SSMHDLanguage.SSMHDStrings.STR("DEFAULT")
					|| (name.StartsWith("LANE_") && name.Length == 7);
			}
		}
		#endregion

		#region Methods
		/// <summary>True when every setting of the two lanes is the same.</summary>
		public bool Compare(HDLane lane)
		{
			if (lane == null)
				return false;
			// Ranges and multipliers are compared exactly and the description untrimmed, so a
			// padded name differs even where IsDefaultName treats both alike.
			if (_description != lane._description || _state != lane._state || _direction != lane._direction
				|| _nearRange != lane._nearRange || _farRange != lane._farRange)
				return false;
			if (ThresholdMultiplier != lane.ThresholdMultiplier || SpeedMultiplier != lane.SpeedMultiplier
				|| VolumeMultiplier != lane.VolumeMultiplier || MinGapMultiplier != lane.MinGapMultiplier
				|| DefaultLoopSizeFactor != lane.DefaultLoopSizeFactor || DirectionProtection != lane.DirectionProtection)
				return false;
			if (_approaches.Length != lane._approaches.Length)
				return false;
			for (int i = 0; i < _approaches.Length; i++)
				if (_approaches[i] != lane._approaches[i])
					return false;
			return true;
		}

		/// <summary>Where this lane lies relative to the other one, by bins.</summary>
		public RangeRelationship GetRangeRelationship(HDLane lane)
		{
			// For example, 10–25 against 20–30 gives intersectLower, and 10–20 against 10–30 gives
			// itContainsThis. The lane must not be null.
			int near = NearBin, far = FarBin, itNear = lane.NearBin, itFar = lane.FarBin;
			if (near == itNear && far == itFar)
				return RangeRelationship.identical;
			if (far < itNear)
				return RangeRelationship.lower;
			// Adjacency is tested before containment, so a zero-width lane at 20–20 against one at
			// 20–30 reports adjacentLower, not itContainsThis.
			if (far == itNear)
				return RangeRelationship.adjacentLower;
			if (near > itFar)
				return RangeRelationship.upper;
			if (near == itFar)
				return RangeRelationship.adjacentUpper;
			if (itNear <= near && far <= itFar)
				return RangeRelationship.itContainsThis;
			if (near <= itNear && itFar <= far)
				return RangeRelationship.thisContainIt;
			if (near < itNear)
				return RangeRelationship.intersectLower;
			return RangeRelationship.intersectUpper;
		}
		#endregion
	}
}
