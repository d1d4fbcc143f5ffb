namespace Obdelin.SS125Protocol {
	/// <summary>
	/// Class for holding an SS+125's Lane Info which contains a Lane's ID and lane 
	/// description.
	/// </summary>
	/// This class is ok, it's just SS125 specific but not Multi specific which is 
	/// fine for now.
	public class SS125LaneInfo {
		private byte direction;
		private string description;
		
		public byte Direction {
			get {
				return this.direction;
			}
			set {
				this.direction = value;
			} 
		}
		
		public string Description {
			get {
				return this.description;
			}
			set {
				this.description = value;
			}
		}

        public SS125LaneInfo() { }
	}
}
