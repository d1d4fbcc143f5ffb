/*
 * Splits a byte stream into packets, each an 11-byte header followed by a payload. ParseMessages
 * scans for the ASCII "Z1" marker, and GetNextZ1Packet reads a header and PayloadSz + 1 payload
 * bytes at that spot, keeping the packet only if both CRC checks pass. The Header and Payload
 * setters keep the header's PayloadSz in step with the payload.
 */
using System;
using System.Collections;

namespace Obdelin.SS125Protocol
{
	public class Z1Packet
	{
		private const int HeaderLength = 11;

		private Z1Header header;
		private Z1Payload payload;

		public Z1Packet()
		{
			Init();
		}

		public Z1Packet(byte[] bytes)
		{
			Init();
			Buffer = bytes;
		}

		private void Init()
		{
			Header = new Z1Header();
			Payload = new Z1Payload();
		}

		public Z1Header Header
		{
			get { return header; }
			set
			{
				// A null header or one under 4 bytes is ignored and the old header stays;
				// otherwise a new header is built from the given buffer.
				if (value != null && value.Buffer.Length >= 4)
				{
					header = new Z1Header(value.Buffer);
					if (payload != null && payload.Buffer.Length >= 4)
					{
						header.PayloadSz = (byte)(payload.Buffer.Length - 1);
					}
				}
			}
		}

		public Z1Payload Payload
		{
			get { return payload; }
			set
			{
				if (value != null)
				{
					payload = value;
					Header.PayloadSz = value.Length;
				}
			}
		}

		public byte[] Buffer
		{
			get
			{
				int length = Header.Buffer.Length + Payload.Buffer.Length;
				byte[] bytes = new byte[length];
				Array.Copy(Header.Buffer, bytes, Header.Buffer.Length);
				Array.Copy(Payload.Buffer, 0, bytes, Header.Buffer.Length, Payload.Buffer.Length);
				return bytes;
			}
			set
			{
				// Input under 15 bytes is ignored; otherwise bytes 0-10 become the header and the
				// rest the payload, so 20 bytes give a 9-byte payload. The parts' buffers are set
				// directly, so PayloadSz is not recomputed here.
				if (value != null && value.Length >= 15)
				{
					byte[] part = new byte[HeaderLength];
					Array.Copy(value, part, HeaderLength);
					Header.Buffer = part;
					part = new byte[value.Length - HeaderLength];
					Array.Copy(value, HeaderLength, part, 0, part.Length);
					Payload.Buffer = part;
				}
			}
		}

		public void GenerateCRC()
		{
			Header.GenerateCRC();
			Payload.GenerateCRC();
		}

		public bool ValidateCRC()
		{
			bool valid = true;
			// Uses &= instead of && so the payload check still runs when the header check fails.
			valid &= Header.ValidateCRC();
			valid &= Payload.ValidateCRC();
			return valid;
		}

		public static Z1Packet[] ParseMessages(byte[] data)
		{
			ArrayList packets = new ArrayList();
			int index = 0;
			while (true)
			{
				index = FindIndexOfNextZ1(data, index);
				Console.WriteLine("Index: {0}", index);
				if (index < 0)
				{
					break;
				}
				Z1Packet packet = GetNextZ1Packet(data, index);
				if (packet != null)
				{
					packets.Add(packet);
				}
				// Moves one byte past the marker whether or not a packet was found, so a "Z1"
				// inside an accepted packet is also tried.
				index++;
			}
			return (Z1Packet[])packets.ToArray(typeof(Z1Packet));
		}

		private static int FindIndexOfNextZ1(byte[] data, int index)
		{
			int found = -1;
			for (int i = index; i < data.Length; i++)
			{
				if (i < data.Length - 1 && data[i] == (byte)'Z' && data[i + 1] == (byte)'1')
				{
					found = i;
					break;
				}
			}
			return found;
		}

		private static Z1Packet GetNextZ1Packet(byte[] data, int index)
		{
			Z1Packet packet = null;
			byte[] bytes = new byte[0];
			if (data.Length - index >= HeaderLength)
			{
				bytes = new byte[HeaderLength];
				Array.Copy(data, index, bytes, 0, HeaderLength);
				Z1Header header = new Z1Header(bytes);
				// Needs PayloadSz + 1 bytes after the header; e.g. 30 bytes, index 5, PayloadSz
				// 10: 30 - 11 - 5 = 14 >= 11, so bytes 16-26 form the payload.
				if (header.ValidateCRC() && data.Length - HeaderLength - index >= header.PayloadSz + 1)
				{
					bytes = new byte[header.PayloadSz + 1];
					Array.Copy(data, index + HeaderLength, bytes, 0, bytes.Length);
					Z1Payload payload = new Z1Payload(bytes);
					if (payload.ValidateCRC())
					{
						packet = new Z1Packet();
						packet.Header = header;
						packet.Payload = payload;
					}
				}
			}
			return packet;
		}
	}
}
