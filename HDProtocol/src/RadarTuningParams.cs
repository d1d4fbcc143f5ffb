/*
 * Holds six tuning values: five float multipliers or factors and a direction-protection flag. The
 * parameterless constructor and the copy constructor given null set the same defaults: threshold
 * multiplier and loop-size factor 0, speed, volume and min-gap multipliers 1, and direction
 * protection on. Otherwise the copy constructor copies each value, so later changes to one
 * instance do not touch the other. The properties store whatever they are given, without range
 * checks.
 */
namespace HDProtocol
{
	public class RadarTuningParams
	{
		private float _thresholdMultiplier;
		private float _speedMultiplier;
		private float _defaultLoopSizeFactor;
		private float _volumeMultiplier;
		private float _minGapMultiplier;
		private bool _directionProtection;


		public RadarTuningParams()
		{
			_thresholdMultiplier = 0.0f;
			_speedMultiplier = 1.0f;
			_defaultLoopSizeFactor = 0.0f;
			_volumeMultiplier = 1.0f;
			_minGapMultiplier = 1.0f;
			_directionProtection = true; 
        }

		public RadarTuningParams(RadarTuningParams tuningParams)
		{
            // A null source yields the same defaults as the parameterless constructor instead of
            // throwing. The two default lists must be changed together.
            if (tuningParams == null)
            {
                _thresholdMultiplier = 0.0f;
                _speedMultiplier = 1.0f;
                _defaultLoopSizeFactor = 0.0f;
                _volumeMultiplier = 1.0f;
                _minGapMultiplier = 1.0f;
                _directionProtection = true;
                return;
            }
			_thresholdMultiplier = tuningParams.ThresholdMultiplier;
			_speedMultiplier = tuningParams.SpeedMultiplier;
			_defaultLoopSizeFactor = tuningParams.DefaultLoopSizeFactor;
			_volumeMultiplier = tuningParams.VolumeMultiplier;
			_minGapMultiplier = tuningParams.MinGapMultiplier;
			_directionProtection = tuningParams._directionProtection;
        }

		public float ThresholdMultiplier
		{
			get
			{
				return _thresholdMultiplier;
			}
			set
			{
				_thresholdMultiplier = value;
			}
		}

		public float SpeedMultiplier
		{
			get
			{
				return _speedMultiplier;
			}
			set
			{
				_speedMultiplier = value;
			}
		}

		public float DefaultLoopSizeFactor
		{
			get
			{
				return _defaultLoopSizeFactor;
			}
			set
			{
				_defaultLoopSizeFactor = value;
			}
		}

		public float VolumeMultiplier
		{
			get
			{
				return _volumeMultiplier;
			}
			set
			{
				_volumeMultiplier = value;
			}
		}

		public float MinGapMultiplier
		{
			get
			{
				return _minGapMultiplier;
			}
			set
			{
				_minGapMultiplier = value;
			}
		}

		public bool DirectionProtection
		{
			get
			{
				return _directionProtection;
			}
			set
			{
				_directionProtection = value;
			}
		}

	}
}
