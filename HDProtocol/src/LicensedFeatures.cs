/*
 * Unpacks a license feature bitmask into flags and counts, and parses a slash-separated
 * month/day/year license date into a Timestamp, with a null or empty date replaced by a fixed
 * default.
 */
using System;
using LorvoRa.Time;

namespace HDProtocol
{
	internal class LicensedFeatures
	{
		public bool _beamWidth, _dualBeamSpeed, _eventData, _dataStorage;
		public bool _allowDowngrades, _headway, _gap, _speed85;
		public int _classBins, _speedBins;
		public bool _approaches;
		public int _lanes;
		public bool _directionBins;
		public uint _features;
		public Timestamp _licenseDate;

		public LicensedFeatures(uint features, string date)
		{
			if(date == null || date == "")
				date = "12/23/2010";

			string[] dateSplit = date.Split(new char[]{'/'});
			// Expects three numeric parts and passes them to Timestamp in the order part 2, part
			// 0, part 1.
			_licenseDate = new Timestamp(int.Parse(dateSplit[2]),int.Parse(dateSplit[0]),int.Parse(dateSplit[1]),0,0,0,0);

			_features = features;

			if((features & 0x1u) == 0x1u)
				_beamWidth = true;
			if((features & 0x2u) == 0x2u)
				_dualBeamSpeed = true;
			if((features & 0x4u) == 0x4u)
				_eventData = true;
			if((features & 0x8u) == 0x8u)
				_dataStorage = true;
			if((features & 0x10u) == 0x10u)
				_allowDowngrades = true;
			if((features & 0x20u) == 0x20u)
				_headway = true;
			if((features & 0x40u) == 0x40u)
				_gap = true;
			if((features & 0x80u) == 0x80u)
				_speed85 = true;

			// Bits 8 to 10 give the class bin count minus one; e.g. 0x300 gives 4.
			int classbin = ((int)features & 0x700)>>8;
			_classBins = classbin+1;

			// Bits 11 to 14 give the speed bin count minus one, but a zero field leaves _speedBins
			// at 0.
			int speedbin = ((int)features & 0x7800)>>11;
			if(speedbin>0)
				_speedBins = speedbin+1;

			if((features & 0x8000u) == 0x8000u)
				_approaches = true;

			// Bits 16 to 20 give the lane count, capped at 22.
			int lanes = ((int)features & 0x1F0000)>>16;
			if(lanes >22)
				_lanes = 22;
			else
				_lanes = lanes; 
			
			if((features & 0x200000u) == 0x200000u)
				_directionBins = true;
			
		}
	}
}
