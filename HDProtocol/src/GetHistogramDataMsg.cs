namespace HDProtocol
{
	/// <summary>This message asks the ECM to return histogram data.
	/// </summary>

	public class GetHistogramDataMsg : HDMsg
	{
		int[] _peaksBinArr;
		int[] _peaksSizeArr;

		/// <summary>Constructor for the GetHistogramDataMsg Class.</summary>
		public GetHistogramDataMsg()
		{
			RequestPacket.Payload.MsgID = (byte)MsgIDType.getHistogramData;
			RequestPacket.Payload.MsgSubID = 0;
			RequestPacket.Payload.Access = AccessType.read;

			this._peaksBinArr = new int[32];
			this._peaksSizeArr = new int[32];
			for (int i = 0; i < 32; ++i)
			{
				this._peaksBinArr[i] = this._peaksSizeArr[i] = 0;
			}
		}

		/// <summary>Get the histogram's BinArr if successful.
		/// 
		/// </summary>
		public int[] PeaksBinArr
		{
			get
			{
				if (ResponsePacket.Payload != null && ResponsePacket.Payload.Data != null)
				{
					// The reply is interleaved as bin/size pairs: bins sit at even offsets and
					// sizes at odd ones. At most 32 pairs, 64 bytes, are read.
					for (int dst = 0, src = 0;
						src < ResponsePacket.Payload.Data.Length && dst < this._peaksBinArr.Length;
						++dst, src += 2)
					{
						// The same array is reused and returned on each call. Entries past a
						// shorter reply keep their previous contents, and callers share the
						// instance.
						this._peaksBinArr[dst] = ResponsePacket.Payload.Data[src];
					}
				}
				return this._peaksBinArr;
			}
		}

		/// <summary>Get the histogram's SizeArr if successful.
		/// 
		/// </summary>
		public int[] PeaksSizeArr
		{
			get
			{
				if (ResponsePacket.Payload != null && ResponsePacket.Payload.Data != null)
				{
					for (int dst = 0, src = 1;
						src < ResponsePacket.Payload.Data.Length && dst < this._peaksSizeArr.Length;
						++dst, src += 2)
					{
						// Sizes come from the odd byte of each pair, so a reply of odd length
						// yields one more bin than sizes.
						this._peaksSizeArr[dst] = ResponsePacket.Payload.Data[src];
					}
				}
				return this._peaksSizeArr;
			}
		}
	}
}
