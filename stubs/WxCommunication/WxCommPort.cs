// Stand-in: replaces the maker's outside WxCommunication library, which can't be had.
// Serial links go through System.IO.Ports.SerialPort, network ("inet") links through a TCP stream.
// A pseudo-terminal (socat), which Mono's SerialPort can't open, is read as a plain device stream.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Net.Sockets;
using System.Threading;

namespace WxCommunication
{
	/// <summary>Host name or IP address of a network sensor.</summary>
	public struct NetAddress
	{
		public string AddressString { get; set; }
	}

	/// <summary>TCP port of a network sensor.</summary>
	public struct NetPort
	{
		public int Port { get; set; }
	}

	public class WxCommPort
	{
		public struct WxCommSettingsStruct
		{
			public CommType _portType;
			public string _portName;
			public SerialComm.Baud _portBaud;
			public SerialComm.Handshake _portFlow;
			public SerialComm.Parity _portParity;
			public SerialComm.StopBits _portStopBits;
			public int _portByteSize;
			public TargetNetwork _targetNet;
			public string _initString;
			public uint _rxBufSize;
			public int _rxTimeout;
			public int _rxUserTimeout;
			public NetAddress _netAddress;
			public NetPort _portNum;

			public WxCommSettingsStruct(CommType type)
			{
				_portType = type;
				_portName = "";
				_portBaud = SerialComm.Baud.baud9600;
				_portFlow = SerialComm.Handshake.none;
				_portParity = SerialComm.Parity.None;
				_portStopBits = SerialComm.StopBits.One;
				_portByteSize = 8;
				_targetNet = TargetNetwork.isolatedSensor;
				_initString = null;
				_rxBufSize = 9216;
				_rxTimeout = 300;
				_rxUserTimeout = 300;
				_netAddress = new NetAddress { AddressString = "" };
				_portNum = new NetPort { Port = 10001 };
			}
		}

		private WxCommSettingsStruct _settings = new WxCommSettingsStruct(CommType.serial);
		private SerialPort _serial;
		private TcpClient _tcp;
		private NetworkStream _stream;
		private FileStream _device;		// a serial device SerialPort can't open (Unix), fed to _rx by _reader
		private Thread _reader;
		private readonly List<byte> _rx = new List<byte>();
		private WxError _lastError = WxError.WX_COMM_NO_ERROR;

		public WxCommPort()
		{
			RxUserDelay = _settings._rxUserTimeout;
			RxTimeout = _settings._rxTimeout;
		}

		/// <summary>Stored settings, applied at the next OpenPort.</summary>
		public WxCommSettingsStruct SettingsStruct
		{
			get { return _settings; }
			set
			{
				_settings = value;
				RxUserDelay = value._rxUserTimeout;
			}
		}

		/// <summary>Milliseconds the next Receive waits.</summary>
		public int RxTimeout { get; set; }

		/// <summary>Extra milliseconds added to each receive wait.</summary>
		public int RxUserDelay { get; set; }

		public WxError LastError
		{
			get { return _lastError; }
		}

		public uint RxBufSize
		{
			set
			{
				_settings._rxBufSize = value;
				if (_serial != null && !_serial.IsOpen)
					_serial.ReadBufferSize = (int)value;
			}
		}

		public PortState PortStatus
		{
			get
			{
				if ((_serial != null && _serial.IsOpen) || (_tcp != null && _tcp.Connected) || _device != null)
					return PortState.OPEN;
				return PortState.CLOSED;
			}
		}

		/// <summary>Setting it while open changes the live rate.</summary>
		public SerialComm.Baud PortBaud
		{
			get { return _settings._portBaud; }
			set
			{
				_settings._portBaud = value;
				if (_serial != null && _serial.IsOpen)
					_serial.BaudRate = (int)value;
			}
		}

		private bool IsNetwork
		{
			get { return _settings._portType == CommType.inet; }
		}

		/// <summary>Opens the port with the stored settings, closing it first if open. 1 = ok, else 0.</summary>
		public int OpenPort()
		{
			_lastError = WxError.WX_COMM_NO_ERROR;
			ClosePort();
			try
			{
				if (IsNetwork)
				{
					_tcp = new TcpClient();
					_tcp.NoDelay = true;
					IAsyncResult ar = _tcp.BeginConnect(_settings._netAddress.AddressString, _settings._portNum.Port, null, null);
					if (!ar.AsyncWaitHandle.WaitOne(5000) || !_tcp.Connected)
					{
						_tcp.Close();
						_tcp = null;
						_lastError = WxError.WX_COMM_NETWORK_ERROR;
						return 0;
					}
					_tcp.EndConnect(ar);
					_stream = _tcp.GetStream();
				}
				else
				{
					string name = _settings._portName ?? "";
					if (name.StartsWith("//./") || name.StartsWith(@"\\.\"))
						name = name.Substring(4);
					name = name.TrimEnd(':');
					_serial = new SerialPort(name, (int)_settings._portBaud, (Parity)(int)_settings._portParity,
						_settings._portByteSize > 0 ? _settings._portByteSize : 8, (StopBits)(int)_settings._portStopBits);
					_serial.Handshake = _settings._portFlow == SerialComm.Handshake.hardware ? Handshake.RequestToSend : Handshake.None;
					if (_settings._rxBufSize > 0)
						_serial.ReadBufferSize = (int)_settings._rxBufSize;
					try
					{
						_serial.Open();
					}
					catch (Exception) when (Environment.OSVersion.Platform == PlatformID.Unix)
					{
						// Mono's SerialPort reads the modem lines, which a pseudo-terminal refuses.
						_serial = null;
						_device = new FileStream(name, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
						_reader = new Thread(ReadDevice) { IsBackground = true };
						_reader.Start(_device);
					}
				}
			}
			catch (Exception)
			{
				CloseQuietly();
				_lastError = IsNetwork ? WxError.WX_COMM_NETWORK_ERROR : WxError.WX_COMM_SERIAL_UNAVAILABLE;
				return 0;
			}
			return 1;
		}

		/// <summary>Closes the port; harmless when closed.</summary>
		public int ClosePort()
		{
			CloseQuietly();
			return 1;
		}

		private void CloseQuietly()
		{
			try { if (_serial != null) _serial.Close(); } catch (Exception) { }
			try { if (_stream != null) _stream.Close(); } catch (Exception) { }
			try { if (_tcp != null) _tcp.Close(); } catch (Exception) { }
			try { if (_device != null) _device.Close(); } catch (Exception) { }
			if (_reader != null)
				_reader.Abort();	// a read blocked on the closed device would take the next link's bytes
			_serial = null;
			_stream = null;
			_tcp = null;
			_device = null;
			_reader = null;
			lock (_rx)
				_rx.Clear();
		}

		/// <summary>Feeds _rx from a device opened as a plain stream until it is closed.</summary>
		private void ReadDevice(object stream)
		{
			FileStream device = (FileStream)stream;
			byte[] tmp = new byte[4096];
			try
			{
				for (int n; (n = device.Read(tmp, 0, tmp.Length)) > 0; )
					lock (_rx)
						if (_device == device)
							_rx.AddRange(new ArraySegment<byte>(tmp, 0, n));
			}
			catch (Exception)
			{
			}
		}

		/// <summary>Sends len bytes; returns the count sent, or 0 with LastError set.</summary>
		public int Send(byte[] buf, int len)
		{
			_lastError = WxError.WX_COMM_NO_ERROR;
			try
			{
				if (IsNetwork)
				{
					if (_stream == null)
					{
						_lastError = WxError.WX_COMM_NETWORK_CLOSED;
						return 0;
					}
					_stream.Write(buf, 0, len);
				}
				else if (_device != null)
					_device.Write(buf, 0, len);
				else
				{
					if (_serial == null || !_serial.IsOpen)
					{
						_lastError = WxError.WX_COMM_SERIAL_CLOSED;
						return 0;
					}
					_serial.Write(buf, 0, len);
				}
			}
			catch (Exception)
			{
				_lastError = IsNetwork ? WxError.WX_COMM_NETWORK_ERROR : WxError.WX_COMM_FAILURE;
				return 0;
			}
			return len;
		}

		/// <summary>Reads up to one chunk of what is available, waiting until the deadline.</summary>
		private int ReadSome(byte[] buf, int offset, int count, DateTime deadline)
		{
			int left = (int)(deadline - DateTime.Now).TotalMilliseconds;
			if (left <= 0)
				return 0;
			if (IsNetwork)
			{
				if (_stream == null)
					throw new IOException();
				if (!_stream.DataAvailable)
				{
					if (!_tcp.Client.Poll(Math.Min(left, 50) * 1000, SelectMode.SelectRead))
						return 0;
					if (_tcp.Client.Available == 0)
						throw new IOException();	// the peer closed the connection
				}
				return _stream.Read(buf, offset, Math.Min(count, Math.Max(1, _tcp.Client.Available)));
			}
			if (_device != null)
			{
				lock (_rx)
				{
					count = Math.Min(count, _rx.Count);
					_rx.CopyTo(0, buf, offset, count);
					_rx.RemoveRange(0, count);
				}
				if (count == 0)
					Thread.Sleep(Math.Min(left, 5));
				return count;
			}
			if (_serial == null || !_serial.IsOpen)
				throw new IOException();
			if (_serial.BytesToRead == 0)
			{
				Thread.Sleep(Math.Min(left, 5));
				return 0;
			}
			return _serial.Read(buf, offset, Math.Min(count, _serial.BytesToRead));
		}

		/// <summary>
		/// Waits up to RxTimeout ms for count bytes and places them at buf[0]. Returns the number
		/// read; fewer than count means a timeout, with LastError set.
		/// </summary>
		public int Receive(ref byte[] buf, int count)
		{
			_lastError = WxError.WX_COMM_NO_ERROR;
			if (buf == null || buf.Length < count)
			{
				_lastError = WxError.WX_COMM_RX_BUFFER_TOO_SMALL;
				return 0;
			}
			DateTime deadline = DateTime.Now.AddMilliseconds(RxTimeout);
			int got = 0;
			try
			{
				while (got < count && DateTime.Now < deadline)
					got += ReadSome(buf, got, count - got, deadline);
			}
			catch (Exception)
			{
				_lastError = IsNetwork ? WxError.WX_COMM_NETWORK_CLOSED : WxError.WX_COMM_SERIAL_CLOSED;
				return got;
			}
			if (got < count)
				_lastError = IsNetwork ? WxError.WX_COMM_NETWORK_TIMEOUT : WxError.WX_COMM_SERIAL_TIMEOUT;
			return got;
		}

		/// <summary>
		/// Reads what arrives within RxTimeout (at least min bytes, if they come) and appends it to
		/// chunks as ArrayLists of boxed bytes, a new chunk at each "Z1" packet start. Returns the
		/// byte count.
		/// </summary>
		public uint ReceiveBulk(ref byte[] buf, int min, ref ArrayList chunks)
		{
			_lastError = WxError.WX_COMM_NO_ERROR;
			if (chunks == null)
				chunks = new ArrayList();
			byte[] tmp = new byte[4096];
			int total = 0;
			DateTime deadline = DateTime.Now.AddMilliseconds(RxTimeout);
			ArrayList current = null;
			byte prev = 0;
			try
			{
				while (DateTime.Now < deadline)
				{
					int n = ReadSome(tmp, 0, tmp.Length, deadline);
					for (int i = 0; i < n; i++)
					{
						if (current == null)
						{
							current = new ArrayList();
							chunks.Add(current);
						}
						else if (tmp[i] == 0x31 && prev == 0x5A && current.Count > 1)
						{
							// a "Z1" inside the chunk starts the next packet
							current.RemoveAt(current.Count - 1);
							current = new ArrayList();
							chunks.Add(current);
							current.Add((byte)0x5A);
						}
						current.Add(tmp[i]);
						prev = tmp[i];
					}
					total += n;
					if (total >= min && n == 0)
						break;
				}
			}
			catch (Exception)
			{
				_lastError = IsNetwork ? WxError.WX_COMM_NETWORK_CLOSED : WxError.WX_COMM_SERIAL_CLOSED;
			}
			if (total < min && _lastError == WxError.WX_COMM_NO_ERROR)
				_lastError = IsNetwork ? WxError.WX_COMM_NETWORK_TIMEOUT : WxError.WX_COMM_SERIAL_TIMEOUT;
			return (uint)total;
		}

		/// <summary>Discards pending input; returns how many bytes were dropped.</summary>
		public uint FlushRxBuffer()
		{
			_lastError = WxError.WX_COMM_NO_ERROR;
			uint count = 0;
			try
			{
				if (IsNetwork)
				{
					byte[] tmp = new byte[4096];
					while (_stream != null && _stream.DataAvailable)
						count += (uint)_stream.Read(tmp, 0, tmp.Length);
				}
				else if (_device != null)
				{
					lock (_rx)
					{
						count = (uint)_rx.Count;
						_rx.Clear();
					}
				}
				else if (_serial != null && _serial.IsOpen)
				{
					count = (uint)_serial.BytesToRead;
					_serial.DiscardInBuffer();
				}
			}
			catch (Exception)
			{
				_lastError = IsNetwork ? WxError.WX_COMM_NETWORK_CLOSED : WxError.WX_COMM_SERIAL_CLOSED;
			}
			return count;
		}
	}
}
