using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using HDProtocol;
using WxCommunication;
using Xunit;

namespace SSMHD.Tests
{
	/// <summary>HDMsg's byte encodings, and replies with a broken CRC over a TCP link on 127.0.0.1.</summary>
	[Collection("HDDriver")]
	public class HDProtocolTests : IDisposable
	{
		/// <summary>
		/// Set only by StartSensor; tests that never start it leave it null, which Dispose allows.
		/// </summary>
		private TcpListener _listener;

		public void Dispose()
		{
			HDDriver.Close();
			if (_listener != null)
				_listener.Stop();
		}

		[Fact]
		public void EightDotEightRoundTripsWithSign()
		{
			// "3.25 becomes 832" (0x0340)
			Assert.Equal(new byte[] { 3, 0x40 }, HDMsg.StoreBytesToBuffer(new byte[2], 0, 2, 3.25f));
			// The low byte 0x40 is 64/256 = 0.25, so the bytes 3 and 0x40 read back as 3.25.
			Assert.Equal(3.25f, HDMsg.CreateFloat(new byte[] { 3, 0x40 }, 0, 2));

			// the signed form, as SavedLaneMsg writes and reads it
			foreach (float value in new[] { -3.5f, 2.75f })
			{
				SavedLaneMsg msg = new SavedLaneMsg(0, HDMsg.AccessType.write);
				msg.DefaultLoopSizeAddFactor = value;
				// Copies the written request data into the response, so the getter reads back what
				// the setter stored without any sensor.
				msg.ResponsePacket.Payload.Data = msg.RequestPacket.Payload.Data;
				Assert.Equal(value, msg.DefaultLoopSizeAddFactor);
			}
		}

		[Fact]
		public void ThreeByteFloatRoundTripsWithSignAndValidFlag()
		{
			foreach (float value in new[] { 55.5f, -42.25f, -0.5f })
			{
				// A null buffer is passed, and the value is read back from offset 1 of the
				// returned array.
				byte[] data = HDMsg.StoreBytesToBuffer(null, 1, 3, value);
				bool valid = false, negative = false;
				// The magnitude comes back as the result and the sign only through the negative
				// flag: -42.25 gives 42.25 with negative true.
				Assert.Equal(Math.Abs(value), HDMsg.CreateFloat(data, 1, 3, ref valid, ref negative));
				Assert.True(valid);
				Assert.Equal(value < 0, negative);
				Assert.Equal(Math.Abs(value), HDMsg.CreateFloat(data, 1, 3));
			}

			// "0x7FFF gives 1 with direction 0", and without bit 15 the speed is not valid
			bool v = true, n = false;
			// v starts true and n starts false, so the asserts below show that the call set both
			// flags.
			Assert.Equal(1f, HDMsg.CreateFloat(new byte[] { 0x7F, 0xFF, 0 }, 0, 3, ref v, ref n));
			Assert.False(v);
			Assert.True(n);
		}

		/// <summary>A sensor stand-in on 127.0.0.1 that answers every request, breaking the CRC as asked.</summary>
		private void StartSensor(int corrupt)
		{
			// Port 0 lets the system pick a free port; the test reads it back from LocalEndpoint.
			_listener = new TcpListener(IPAddress.Loopback, 0);
			_listener.Start();
			new Thread(() =>
			{
				try
				{
					using (TcpClient client = _listener.AcceptTcpClient())
					{
						NetworkStream stream = client.GetStream();
						while (true)
						{
							Z1Header request = new Z1Header(Read(stream, 11));
							Z1Payload payload = new Z1Payload(Read(stream, request.PayloadSz));
							Z1Packet reply = new Z1Packet(PacketMode.response);
							reply.Header.DestNet = request.SourceNet;
							reply.Header.DestID = request.SourceID;
							reply.Header.SourceNet = request.DestNet;
							reply.Header.SourceID = request.DestID;
							// The reply carries the request's sequence plus one, and the request's
							// addresses swapped.
							reply.Header.Sequence = (byte)(request.Sequence + 1);
							reply.Payload = new Z1Payload(PacketMode.response, payload.MsgID, payload.MsgSubID, 0, new byte[] { 1 });
							reply.Payload.GenerateCRC();
							reply.Header.GenerateCRC();
							byte[] bytes = reply.Buffer;
							// Case 1 flips the last of the 11 header bytes, and case 2 flips the
							// last byte of the whole reply.
							if (corrupt == 1)
								bytes[10] ^= 0xFF;
							else if (corrupt == 2)
								bytes[bytes.Length - 1] ^= 0xFF;
							stream.Write(bytes, 0, bytes.Length);
						}
					}
				}
				catch (Exception) { }
			}) { IsBackground = true }.Start();
		}

		private static byte[] Read(NetworkStream stream, int count)
		{
			byte[] buf = new byte[count];
			// A zero-byte read means the driver closed the link; the IOException then ends the
			// responder thread through its catch.
			for (int got = 0, n; got < count; got += n)
				if ((n = stream.Read(buf, got, count - got)) == 0)
					throw new System.IO.IOException();
			return buf;
		}

		[Theory]
		[InlineData(0, 0)]
		[InlineData(1, 504)]	// header CRC
		[InlineData(2, 506)]	// payload CRC: 505 on each try, out of sync once the retries are spent
		public void ReplyWithBrokenCrcIsRejected(int corrupt, int error)
		{
			StartSensor(corrupt);
			WxCommPort.WxCommSettingsStruct settings = new WxCommPort.WxCommSettingsStruct(CommType.inet);
			settings._netAddress.AddressString = "127.0.0.1";
			settings._portNum.Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
			Assert.True(HDDriver.Open(settings));

			GlobalPushEnableDisableMsg msg = new GlobalPushEnableDisableMsg(HDMsg.AccessType.read);
			Assert.Equal(corrupt == 0, msg.Communicate());
			Assert.Equal(error, msg.LastError);
			Assert.Equal(corrupt == 0, msg.ValidResponse);
		}
	}
}
