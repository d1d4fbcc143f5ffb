// Stand-in for the sensor device, which is not rebuilt: a console program that listens on
// 127.0.0.1, takes the Z1 packets the program sends over its TCP link (or over a pseudo serial
// port socat joins to it: see README) and answers each one through the program's own virtual
// sensor, HDSimulator, at the address its file holds.
// Usage: SensorStandIn [port (default 10001)] [virtual sensor .sim file (default standin.sim)]
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using HDProtocol;

namespace SensorStandIn
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : 10001;
			string file = Path.GetFullPath(args.Length > 1 ? args[1] : "standin.sim");
			// A new file gets subnet 0, sensor ID 1 (the program refuses ID 0 when settings are saved).
			HDSimulator sensor = new HDSimulator(file, 1, 0);
			if (sensor.Start() == 1 && (sensor.SimulationId != 1 || sensor.SimulationSubnet != 0))
			{
				// The virtual sensor also answers the address it is made with: remake it with the file's.
				sensor.Stop();
				sensor = new HDSimulator(file, (ushort)sensor.SimulationId, (byte)sensor.SimulationSubnet);
			}
			if (sensor.Start() != 1)
			{
				Console.WriteLine("Virtual sensor " + file + " failed to start: error " + sensor._lastError);
				return 1;
			}
			TcpListener listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			Console.WriteLine("Sensor stand-in " + sensor.SimulationSubnet + "/" + sensor.SimulationId + " on 127.0.0.1:" + port);
			Listen(listener, sensor);
			return 0;
		}

		/// <summary>Serves one link at a time until the listener is stopped.</summary>
		public static void Listen(TcpListener listener, HDSimulator sensor)
		{
			while (true)
			{
				TcpClient client;
				try
				{
					client = listener.AcceptTcpClient();
				}
				catch (Exception)
				{
					return;		// listener stopped
				}
				using (client)
				{
					try
					{
						Serve(client.GetStream(), sensor);
					}
					catch (IOException) { }
				}
				sensor.Stop();
				sensor.Start();
			}
		}

		/// <summary>Answers each request packet on the stream until the link closes.</summary>
		private static void Serve(Stream link, HDSimulator sensor)
		{
			byte[] header = new byte[11];
			while (Read(link, header, 11, true))
			{
				// The size field holds the payload length less one.
				byte[] payload = new byte[header[9] + 1];
				if (!Read(link, payload, payload.Length, false))
					return;
				Z1Packet request = new Z1Packet(PacketMode.request);
				request.Payload = new Z1Payload(payload);
				request.Header = new Z1Header(header);
				Z1Packet reply = sensor.ProcessRequest(request);
				if (reply != null && reply.Buffer != null)
					link.Write(reply.Buffer, 0, reply.Length);
				// After a stored interval's first record (0x73) the sensor sends its further lane and
				// approach records unasked, then an empty one (sub-ID 0xFF) that ends them; the virtual
				// sensor hands them out on listen requests.
				if (request.Payload.MsgID == 0x73 && request.Payload.Access == HDMsg.AccessType.read && reply != null && reply.Payload.MsgSubID == 1)
				{
					request.Payload.Access = HDMsg.AccessType.listen;
					do
					{
						request.Header.Sequence++;
						reply = sensor.ProcessRequest(request);
						link.Write(reply.Buffer, 0, reply.Length);
					} while (reply.Payload.MsgSubID == 1);
				}
			}
		}

		/// <summary>Reads count bytes; for a header, after skipping anything before a packet's "Z1" start.</summary>
		private static bool Read(Stream link, byte[] buffer, int count, bool header)
		{
			for (int got = 0; got < count; )
			{
				int n = link.Read(buffer, got, count - got);
				if (n <= 0)
					return false;
				got += n;
				if (header && got >= 2 && (buffer[0] != 0x5a || buffer[1] != 0x31))
				{
					Array.Copy(buffer, 1, buffer, 0, --got);
				}
			}
			return true;
		}
	}
}
