/*
 * Converts between the sensor's automatic-configuration lane list and a 250-entry bin map. The
 * payload holds a count byte followed by 6-byte lane records: near and far ranges, each as an
 * integer byte plus a 1/256 fraction byte, then a state code and a direction code. LanesArr
 * decodes and encodes these records. CfgArr's getter paints the decoded ranges onto bins. CfgArr's
 * setter scans a bin map for boundary and excluded runs and writes each run into the request as a
 * record of the same shape. Access is read unless write is asked for.
 */
using System;

namespace HDProtocol
{
	public class AutoCfgMsg : HDMsg
	{
		public AutoCfgMsg(AccessType access)
		{
			base.RequestPacket.Payload.MsgID = 12;
			base.RequestPacket.Payload.MsgSubID = 1;
			base.RequestPacket.Payload.Access = AccessType.read;
			if(access == AccessType.write)
				base.RequestPacket.Payload.Access = AccessType.write;

			AddedTimeout = 1000;
		}
	
		public BinType[] CfgArr
		{
			get
			{
				// Unpainted bins keep the enum's default value, and ranges are rounded to the
				// nearest bin, e.g. 12.6 to 13.
				BinType[] bins = new BinType[250];
				bins.Initialize();
				int laneCnt =NumLanes;
				if(laneCnt > 0)
				{
					for(int i=0; i<laneCnt;i++)
					{
						int near = (int)(LanesArr[i]._nearRange+0.5);
						int far = (int)(LanesArr[i]._farRange+0.5);
						BinType val = BinType.undefined;
						if(LanesArr[i]._state == LaneState.auto)
							val = BinType.aLane;
										
						// Only ranges with near above 0, far below 250 and near before far are
						// painted.
						if(near>0 && far<250 && near <far)
						{
							for(int x=near; x<=far;x++)
							{
								bins[x] = val;
							}
							// Excluded lanes don't have boundaries(they don't require them)
							if(val != BinType.excluded)
							{
								// The end bins are overwritten, so a range of 10 to 20 becomes a
								// boundary, nine lane bins, then a boundary.
								bins[near] = BinType.boundary;
								bins[far] = BinType.boundary;
							}
						}
					}
				}
				return bins;
			}
			set
			{

				// Scratch space for the records, enough for 30 records of 6 bytes.
				byte[] dataPnts = new byte[180];
				BinType secondLastVal = BinType.undefined;
				BinType lastVal = BinType.undefined;
				BinType nextVal = BinType.undefined;
				// state holds the start bin of an open run, or -1 while none is open.
				int state=-1; 
				int arrayPnts=0;
				int pnt=0;
				int dataPntPos=0;
				int last = value.Length-1;
				pnt= 0;

				for(;pnt<=last; pnt++)
				{
					secondLastVal = lastVal;
					lastVal = value[pnt];
					nextVal = BinType.undefined;
					if(pnt <last)
					{
						nextVal = value[pnt+1];
					}
					
					// A boundary bin, or the first bin of an excluded stretch, opens a run or, if
					// one is open, closes it at pnt.
					if(lastVal == BinType.boundary || (lastVal == BinType.excluded && secondLastVal!= BinType.excluded))
					{
						if(state ==-1)
						{
							state = pnt;
						}
						else
						{
							arrayPnts++;
							// The record is start bin, 0, end bin, 0, state, 0, where the zeros
							// fill the fraction positions of LanesArr's layout; e.g. lane bins
							// from 10 to 20 give 10,0,20,0,0,0, with state 1 when the bin before
							// the end is inactive.
							dataPnts[dataPntPos++] = (byte)state;
							dataPnts[dataPntPos++] = 0;
							dataPnts[dataPntPos++] = (byte)pnt;
							dataPnts[dataPntPos++] = 0;
							
							if(secondLastVal == BinType.inactive)
							{
								dataPnts[dataPntPos++] = 1;
							}
							else
							{
								dataPnts[dataPntPos++] = 0;
							}
							dataPnts[dataPntPos++] = 0;
							state = -1;
				
							if(lastVal == BinType.excluded)
							{
								if((secondLastVal == BinType.sLane ||
									secondLastVal == BinType.inactive ||
									secondLastVal == BinType.aLane ||
									secondLastVal == BinType.boundary )
								   )
								{
									// Sets state to the next bin and moves pnt onto it, so with
									// the loop's increment the scan resumes two bins on.
									state=pnt=pnt+1;
									continue;
								}
							}
							
							// When lane or inactive bins follow, the closing boundary also opens
							// the next run, so adjacent lanes share one boundary bin.
							if( nextVal == BinType.sLane ||
								nextVal == BinType.aLane ||
								nextVal == BinType.inactive
							  )
							{
								state = pnt;
							}
						}
					}
					else
					{
						// The last bin of an excluded stretch, where the next bin is not excluded,
						// closes an open run as a record with state byte 2.
						if(lastVal == BinType.excluded && nextVal != BinType.excluded)
						{
							if(state ==-1)
							{
								state = pnt;
							}
							else
							{
								arrayPnts++;
								dataPnts[dataPntPos++] = (byte)state;
								dataPnts[dataPntPos++] = 0;
								dataPnts[dataPntPos++] = (byte)pnt;
								dataPnts[dataPntPos++] = 0;
								dataPnts[dataPntPos++] = 2;
								dataPnts[dataPntPos++] = 0;
								state = -1;
							
								if(nextVal == BinType.sLane ||
									nextVal == BinType.aLane ||
									nextVal == BinType.inactive ||
									nextVal == BinType.excluded
								  )
								{
									state = pnt;
								}
							}
						}
					}
				} 
				
				// The request is a count byte followed by count*6 record bytes copied from the
				// scratch buffer; e.g. 2 runs give 13 bytes.
				base.RequestPacket.Payload.Data = new Byte[arrayPnts*6+1];
				RequestPacket.Payload.Data[0] = (byte)arrayPnts;
				pnt=1;
				for(;pnt<=arrayPnts*6;pnt++)
					RequestPacket.Payload.Data[pnt] = dataPnts[pnt-1];
	
			}
		}

		public int NumLanes
		{
			get
			{
				if(ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null)
					return 0;
				return ResponsePacket.Payload.Data[0];
			}
		}
		public LaneStruct[] LanesArr
		{
			get
			{
				LaneStruct[] lanes;
				if(ResponsePacket.Payload == null)
					return null;
				
				if(NumLanes >0)
				{
					lanes = new LaneStruct[NumLanes];
					int pos = 1;
					for(int i=0; i<NumLanes;i++)
					{
						// Each range is an integer byte plus a fraction byte in 1/256 units; e.g.
						// bytes 12, 128 give 12.5.
						double near = ResponsePacket.Payload.Data[pos++];
						near += ((double)ResponsePacket.Payload.Data[pos++])/256;
						double far = ResponsePacket.Payload.Data[pos++];
						far += ((double)ResponsePacket.Payload.Data[pos++])/256;
						
						LaneState state = LaneState.undefined;
						switch(ResponsePacket.Payload.Data[pos++])
						{
							case 0: state = LaneState.auto;
								break;
							case 1:	state = LaneState.auto;
								break;
							case 2:	state = LaneState.auto;
								break;
						}

						LaneDirection direction = LaneDirection.undefined;
						// Codes 0 and 1 map to right and left, and anything else stays undefined.
						switch(ResponsePacket.Payload.Data[pos++])
						{
							case 0: direction = LaneDirection.right;
								break;
							case 1: direction = LaneDirection.left;
								break;
						}

						lanes[i] = new LaneStruct(state,direction,near,far);
					}
					return lanes;
				}
				return null;
			}
			set
			{
				if(value != null)
				{
					RequestPacket.Payload.Data = new Byte[value.Length*6+1];
					RequestPacket.Payload.Data[0] = (byte)value.Length; 
					int pnt = 1;
					for(int i=0; i<value.Length; i++)
					{
						// Encoding reverses the decode: 12.5 yields 12, then (12.5-12)*256 = 128.
						RequestPacket.Payload.Data[pnt++] = (byte)value[i]._nearRange;
						int r = (int)value[i]._nearRange;
						r = (int)((value[i]._nearRange-r) *256);
						RequestPacket.Payload.Data[pnt++] = (byte)(r); 
						RequestPacket.Payload.Data[pnt++] = (byte)value[i]._farRange;
						r = (int)value[i]._farRange;
						r = (int)((value[i]._farRange-r) *256);
						RequestPacket.Payload.Data[pnt++] = (byte)(r); 
						byte st=0;
						// Active, inactive and excluded encode as 0, 1 and 2, and any other state
						// as 0; direction likewise falls back to 0.
						switch(value[i]._state)
						{
							case LaneState.active:
								st = 0;
								break;
							case LaneState.inactive:
								st = 1;
								break;
							case LaneState.excluded:
								st = 2;
								break;
						}
						RequestPacket.Payload.Data[pnt++] = st;
						byte d = 0;
						switch(value[i]._direction)
						{
							case LaneDirection.right:
								d = 0;
								break;
							case LaneDirection.left:
								d = 1;
								break;
						}
						RequestPacket.Payload.Data[pnt++] = d; 
					}
				}
			}

		}
	}
}
