/*
 * Reads or writes classification boundaries for message 19, with the boundary count carried in the
 * sub ID and each boundary stored as a 2-byte value through HDMsg's float helpers.
 */
using HDProtocol;
using System.Collections;

namespace HDProtocol
{
	public class ClassificationConfigMsg : HDMsg  
	{
		public ClassificationConfigMsg(AccessType access)
		{
			base.RequestPacket.Payload.MsgID = 19;
			base.RequestPacket.Payload.Access = AccessType.read;
			if(access == AccessType.write)
				base.RequestPacket.Payload.Access = AccessType.write;
		}

		public int BoundaryCount
		{
			get
			{
				return ResponsePacket.Payload.MsgSubID;
			}
			set
			{
				RequestPacket.Payload.MsgSubID = (byte)value;
				// Setting the count also reallocates the request to 2 bytes per boundary, so it
				// must be set before ClassificationBoundaries.
				RequestPacket.Payload.Data = new byte[value*2];
			}
		}

		public float [] ClassificationBoundaries
		{
			get
			{
				if(ResponsePacket.Payload == null || ResponsePacket.Payload.Data == null) return new float[]{};
				ArrayList arr = new ArrayList();
				int stride = 2;
				for(int i=0;i<BoundaryCount;i++)
				{
					float val = HDMsg.CreateFloat(ResponsePacket.Payload.Data,i*stride,stride);
					// Non-positive boundaries are dropped, so the result can be shorter than
					// BoundaryCount.
					if(val <=0)continue;
					arr.Add(val);
				}
				float[] ray = new float[arr.Count];
				for(int i=0;i<arr.Count;i++)
					ray[i]=(float)arr[i];
				return ray;
			}
			set
			{
				int stride = 2;
				// Stops when either the input or the buffer runs out, so extra values are ignored.
				for(int i=0; i<value.Length &&
					RequestPacket.Payload.Data !=null && (i*stride + stride <= RequestPacket.Payload.Data.Length); i++)
				{
					HDMsg.StoreBytesToBuffer(RequestPacket.Payload.Data,i*stride,stride,value[i],false);
				}
			}

		}
	}
}
