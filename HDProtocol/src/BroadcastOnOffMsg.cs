/*
 * Reads or sets a sensor's broadcast switch with message 10, where the sub ID picks the broadcast
 * type and one data byte carries on or off. The single-argument constructor always targets
 * destination ID 65535 on net 255 and sets IgnoreTimeout. The two-argument form does so only when
 * useDefaultID is true. A write request gets a one-byte payload, which MsgState's setter writes
 * into.
 */
namespace HDProtocol
{
	public class BroadcastOnOffMsg : HDMsg
	{
		public enum State{ off=0, on, Off = off, OFF = off, On = on, ON = on };
		public enum BroadcastType { broadcast=0, tempId, push, AllBroadcast = broadcast, TrafficView = tempId };

		public BroadcastOnOffMsg(AccessType access)
		{
			base.RequestPacket.Payload.MsgID = 10;
			base.RequestPacket.Payload.MsgSubID = 0;
			base.RequestPacket.Payload.Access = AccessType.read;
			base.RequestPacket.Header.DestID = 65535;
			base.RequestPacket.Header.DestNet = 255;
			
			if(access == AccessType.write)
			{
				base.RequestPacket.Payload.Access = AccessType.write;
				base.RequestPacket.Payload.Data = new byte[1];
			}
			base.IgnoreTimeout = true;
		}

		public BroadcastOnOffMsg(AccessType access, bool useDefaultID)
		{
			base.RequestPacket.Payload.MsgID = 10;
			base.RequestPacket.Payload.MsgSubID = 0;
			base.RequestPacket.Payload.Access = AccessType.read;
			if(useDefaultID)
			{
				base.RequestPacket.Header.DestID = 65535;
				base.RequestPacket.Header.DestNet = 255;
				base.IgnoreTimeout = true;
			}
			
			if(access == AccessType.write)
			{
				base.RequestPacket.Payload.Access = AccessType.write;
				base.RequestPacket.Payload.Data = new byte[1];
			}
		}

		public State MsgState
		{
			get
			{
				if(ResponsePacket.Payload ==null || ResponsePacket.Payload.Data==null) return State.off;
				// Any byte is cast straight to State, so values other than 0 and 1 pass through
				// without a name.
				return (State)ResponsePacket.Payload.Data[0];
			}
			set
			{
				// Relies on the one-byte payload made for write access; any value other than on
				// writes 0.
				if(value == State.on)
				{
					RequestPacket.Payload.Data[0] = 1;
					return;
				}
				RequestPacket.Payload.Data[0] = 0;
			}
		}
		public BroadcastType MsgType
		{
			set
			{
				RequestPacket.Payload.MsgSubID = (byte)value;
			}
		}

	}
}
