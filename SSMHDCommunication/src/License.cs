using LorvoRa.Time;
using HDProtocol;

namespace SSMHDCommunication
{
	/// <summary>
	/// The features the connected sensor's licence record grants. Init reads the record; when
	/// there is none, nothing is granted.
	/// </summary>
	public class License
	{
		private static License _instance = new License();

		/// <summary>
		/// The one licence of the connected sensor
		/// </summary>
		public static License Instance
		{
			get { return _instance; }
		}

		private License()
		{
			Clear();
		}

		/// <summary>
		/// Reads the sensor's licence record and keeps what it grants
		/// </summary>
		public void Init()
		{
			LicensedFeaturesReadMsg msg = new LicensedFeaturesReadMsg();
			if ( !msg.Communicate() )
			{
				// No record read: nothing is granted.
				Clear();
				return;
			}
			SerialNumber = ( msg.SerialNumber == null ) ? "" : msg.SerialNumber;
			LicenseDate = ( msg.LicenseDate == null ) ? new Timestamp() : msg.LicenseDate;
			MaxLanesAllowed = msg.LicensedLanes;
			DualBeamSpeedAllowed = msg.DualBeamSpeed;
			FullBeamwidthAllowed = msg.FullBeamWidth;
			EventDataAllowed = msg.EventData;
			ApproachesAllowed = msg.Approaches;
			MaxClassBinsAllowed = msg.LicensedClasses;
			SpeedBinsAllowed = msg.LicensedSpeedBins;
			DirectionBinsAllowed = msg.DirectionBins;
			HeadwayAlllowed = msg.Headway;
			GapAllowed = msg.Gap;
			EightyFivePercentAllowed = msg.Speed85;
		}

		private void Clear()
		{
			SerialNumber = "";
			LicenseDate = new Timestamp();
			MaxLanesAllowed = 0;
			DualBeamSpeedAllowed = false;
			FullBeamwidthAllowed = false;
			EventDataAllowed = false;
			ApproachesAllowed = false;
			MaxClassBinsAllowed = 0;
			SpeedBinsAllowed = 0;
			DirectionBinsAllowed = false;
			HeadwayAlllowed = false;
			GapAllowed = false;
			EightyFivePercentAllowed = false;
		}

		#region Properties
		public string SerialNumber { get; private set; }
		public Timestamp LicenseDate { get; private set; }
		public int MaxLanesAllowed { get; private set; }
		public bool DualBeamSpeedAllowed { get; private set; }
		public bool FullBeamwidthAllowed { get; private set; }
		public bool EventDataAllowed { get; private set; }
		public bool ApproachesAllowed { get; private set; }
		public int MaxClassBinsAllowed { get; private set; }
		public int SpeedBinsAllowed { get; private set; }
		public bool DirectionBinsAllowed { get; private set; }
		public bool HeadwayAlllowed { get; private set; }
		public bool GapAllowed { get; private set; }
		public bool EightyFivePercentAllowed { get; private set; }
		#endregion // Properties
	}
}
