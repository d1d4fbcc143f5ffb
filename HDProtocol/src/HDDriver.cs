/*
 * Exchanges Z1 request and response packets with a sensor, either over a WxCommPort or, when the
 * settings name the virtual port type, through an in-process HDSimulator. Callers Open with a
 * WxCommSettingsStruct, then call SendRequest with a Z1Payload or a full Z1Packet. SendRequest
 * takes the shared mutex and routes the request to EntryPoint, which reads byte counts and
 * realigns on the "Z1" marker, or to EntryPointBulk, which assembles frames from chunks returned
 * by ReceiveBulk. One request packet and one response packet are kept for the whole process, so
 * header properties such as DestNet write straight into the next request. Error codes go into
 * shared CommErrors objects and an ErrorLog, and Close stops the simulator or closes the port.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Threading;
using WxCommunication;
using LorvoRa;

namespace HDProtocol
{
	/// <summary>
	/// Plain holder for a lane's state, direction and near and far range; the constructor copies
	/// the four values unchanged.
	/// </summary>
	public struct LaneStruct
	{
		public LaneState _state;
		public LaneDirection _direction;
		public double _nearRange;
		public double _farRange;

		public LaneStruct(LaneState state, LaneDirection dir, double near, double far)
		{
			_state = state;
			_direction = dir;
			_nearRange = near;
			_farRange = far;
		}
	}

	/// <summary>
	/// Every member is static, so there is a single driver state per process, shared by all
	/// callers.
	/// </summary>
	public class HDDriver
	{
		public const int _negativeSpeedBinVersion = 805393187;

		/// <summary>
		/// Public and shared, so code outside this class reaches the same port object that Open,
		/// SendRequest and Close use.
		/// </summary>
		public static WxCommPort _port;
		
		// Device Error Info
		private static CommErrors _commErrors;
		/// <summary>
		/// Holds the raw sensor version; the year, month and day fields below are derived from it
		/// only in the SensorDigitalVersion setter.
		/// </summary>
		private static int _sensorDigitalVersion = 0;
		private static int _sensorYear = 0;
		private static int _sensorMonth = 0;
		private static int _sensorDay = 0; 

		// CALDAVIO Bulid Version
		private static readonly System.Version _caldavioBuildNumber = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
		private static readonly int _major_version = _caldavioBuildNumber.Major;
		
		private static readonly int _minor_version = _caldavioBuildNumber.Minor;
		
		private static readonly int _build_version = _caldavioBuildNumber.Build;
		
		public static string SpecialBuildVersion = "";				// allows a number to be inserted as a special build marker

		/// <summary>
		/// Reused across calls: the header properties read and write it, and EntryPoint either
		/// replaces only its payload or replaces the whole packet.
		/// </summary>
		private static Z1Packet _requestPacket;
		/// <summary>
		/// Overwritten by every received header and payload; LastResponseID and ValidateResponse
		/// read whatever it holds last.
		/// </summary>
		private static Z1Packet _responsePacket;
		/// <summary>
		/// When non-null, OpenPort, ClosePort and EntryPoint use the simulator instead of the port;
		/// WxCommSettings creates it and ClosePort clears it.
		/// </summary>
		private static HDSimulator _simulator;
        /// <summary>
        /// Exposed through CompatibleVersions, which returns this same array rather than a copy.
        /// </summary>
        private static string[] _compatibleVersions =   {  "1.4.0", "1.4.1", "1.4.2", "1.4.3", "1.4.4", "1.5.0", 
                                                           "2.0.0", "2.0.1", "2.0.2", "2.0.3", "2.0.4", 
                                                           "2.1.0", "2.1.5", 
                                                           "3.0.0", "3.0.1", "3.0.2",
                                                           "4.0.0", "4.1.0", "4.1.1",
                                                           "4.2", "4.3", "4.4"
                                                        };                  

		// Helper Members
		private static ArrayList _bulkBuffer = null;
		/// <summary>
		/// Separate from _commErrors: this one holds the code reported by the public Open and
		/// SendRequest, while _commErrors holds the low-level code of the current exchange.
		/// </summary>
		private static CommErrors _errors;
		/// <summary>
		/// Receives failures from Open and SendRequest, and is exposed as RouterErrorLog.
		/// </summary>
		private static ErrorLog _errorLog;
		/// <summary>
		/// Serialises Open, SendRequest, Close, AdjustSerialBaudrate and DecrementSequenceNumber;
		/// the plain properties do not take it.
		/// </summary>
		private static Mutex _mutex;
		private static bool _isOpen = false;
		/// <summary>
		/// Limits exposed read-only through ClassMax, MetricClassMax, SpeedMax and MetricSpeedMax.
		/// </summary>
		private const int _classMax = 120;
		private const double _metricClassMax = 36.5;
		private const int _speedMax = 145;
		private const int _metricSpeedMax = 233;
		private static bool _commandLineUpdate = false;
		/// <summary>
		/// Stored flag only; the UseUKMeasurement getter ignores it while IsMetric is true.
		/// </summary>
		private static bool _useUKmeasurement = false;

		/// <summary>
		/// This static constructor sets up the local machine network addressing,
		/// communication channels and response structures.  Addressing is based
		/// current machine running CALDAVIO.
		/// </summary>
		static HDDriver()
		{
			_port = new WxCommPort();
			_commErrors = new CommErrors();
			_commErrors.LastError = 0;
			// Both packets are created once here, so header fields set through the properties
			// persist from one request to the next.
			_requestPacket = new Z1Packet(PacketMode.request);
			_responsePacket = new Z1Packet(PacketMode.response);
			SensorModel = "HD";
			_errors = new CommErrors();
			_errorLog = new ErrorLog(255);
			_mutex = new Mutex();
		}

		#region Special Access Properties
		/// <summary>
		/// Writes go straight into the shared request header, so they apply to the next
		/// payload-only request, but a full Z1Packet input replaces the header.
		/// </summary>
		public static byte DestNet
		{
			get { return  _requestPacket.Header.DestNet; }
			set { _requestPacket.Header.DestNet = value; }
		}

		public static ushort DestID
		{
			get { return _requestPacket.Header.DestID; }
			set { _requestPacket.Header.DestID = value; }
		}

		public static byte SourceNet
		{
			get { return _requestPacket.Header.SourceNet; }
			set { _requestPacket.Header.SourceNet = value; }
		}

		public static ushort SourceID
		{
			get { return _requestPacket.Header.SourceID; }
			set { _requestPacket.Header.SourceID = value; }
		}

		public static byte SequenceNumber
		{
			get { return _requestPacket.Header.Sequence; }
			set
			{
				if (value > 255 || value < 0)
					value = 0;
				_requestPacket.Header.Sequence = value;
			}
		}

		public static int SerialTimeout
		{ get; set; }

		public static int NetworkTimeout
		{ get; set; }

		// used to specify the file used when communicating with a virtual sensor
		public static string VirtualSensorFile
		{ get; set; }
		#endregion

		/// <summary>
		/// This property returns the last error from the communication channel.
		/// </summary>
		public static int LastError
		{
			get { return _commErrors.LastError; }
		}

		/// <summary>
		/// This property returns the MsgID in the last request.
		/// </summary>
		public static byte LastRequestID
		{
			get { return _requestPacket.Payload.MsgID; }
		}

		/// <summary>
		/// This property returns the MsgID in the last response.
		/// </summary>
		public static byte LastResponseID
		{
			get { return _responsePacket.Payload.MsgID; }
		}

		/// <summary>
		/// Enable/Disable the driver retry capability.
		/// </summary>
		public static bool RetryEnabled { get; set; }

		/// <summary>
		/// A virtual port type builds a new HDSimulator from the port name and from the DestID and
		/// DestNet in force at that moment, so set the addresses first. Other port types only
		/// update the port settings.
		/// </summary>
		public static WxCommPort.WxCommSettingsStruct WxCommSettings
		{
			get { return _port.SettingsStruct; }
			set
			{
				if (value._portType == CommType.TEMP_DEBUG_VIRTUAL)
				{
					_port.SettingsStruct = value;
					_simulator = new HDSimulator(value._portName, DestID, DestNet);

					_simulator.InitString = value._initString;
				}
				else
				{
					_port.SettingsStruct = value;
				}

			}
		}

		public static bool MonitorFlag { get; set; }

		public static bool StatusFlag { get; set; }

		public static ErrorLog RouterErrorLog
		{
			get { return _errorLog; }
		}

		public static CommErrors Errors
		{
			get { return _errors; }
		}

		/// <summary>
		/// Added to every receive timeout that EntryPoint and EntryPointBulk compute, on top of
		/// twice the expected byte count.
		/// </summary>
		public static int RxUserDelay
		{
			get
			{
				if (_port != null)
					return _port.RxUserDelay;
				else
					return 0;
			}
			set { if (_port != null) _port.RxUserDelay = value; }
		}

		public static bool IsOpen
		{
			get { return _isOpen; }
		}

		public static string[] CompatibleVersions
		{
			get { return _compatibleVersions; }
		}
		
		
		/// <summary>
		/// The settings struct is a value type, so the modified copy has to be written back, and
		/// the live port buffer size is updated as well.
		/// </summary>
		public static uint ChangeRxBufferSize
		{
			set
			{
				WxCommPort.WxCommSettingsStruct s = WxCommSettings;
				s._rxBufSize = value;
				_port.SettingsStruct = s;
				_port.RxBufSize = value;
			}
		}
		
		public static bool SuspendPing { get; set; }
		
		public static bool BaudRateChanged { get; set; }
		
		public static bool CancelUpload { get; set; }

		public static bool IsMetric { get; set; }

		public static string SensorModel { get; set; }

		public static bool IsLegacy { get; set; }

		/// <summary>
		/// Dereferences _simulator, so it is usable only while a simulator exists; for example,
		/// subnet 7 and id 42 give "007/00042".
		/// </summary>
		public static string VirtualSensorSubnetAndID
		{
			get { return _simulator.SimulationSubnet.ToString().PadLeft(3, '0') + "/" + _simulator.SimulationId.ToString().PadLeft(5, '0'); }
		}

		public static bool CommandLineUpdate
		{
			get { return _commandLineUpdate; }
			set { _commandLineUpdate = value; }
		}

		public static bool UseUKMeasurement
		{
			get
			{
				if (IsMetric)
					return false;
				else
					return _useUKmeasurement;
			}
			set { _useUKmeasurement = value; }
		}

		public static int SpeedMax
		{
			get { return _speedMax; }
		}

		public static int MetricSpeedMax
		{
			get { return _metricSpeedMax; }
		}

		public static int ClassMax
		{
			get { return _classMax; }
		}

		public static double MetricClassMax
		{
			get { return _metricClassMax; }
		}

		/// <summary>
		/// Returns 1 when the real port opens. On the simulator path it returns Start's result, or
		/// 0 when the simulator is already running, and Open counts only 1 as success.
		/// </summary>
		private static int OpenPort()
		{
			if (_simulator != null)
			{
				if (!_simulator.IsRunning)
				{
					int result = _simulator.Start();
					_commErrors.LastError = _simulator._lastError;
					return result;
				}
				else
					return 0;
			}
			else
			{
				if (_port.OpenPort() == 1)
				{
					return 1;
				}
				else
				{
					_commErrors.LastError = (int)_port.LastError;
					return 0;
				}
			}
		}
		/// <summary>
		/// Stops the simulator if it is running and drops it; Open assigns WxCommSettings every
		/// time, so virtual settings create a fresh simulator on the next Open.
		/// </summary>
		private static int ClosePort()
		{
			int result = 0;

			if (_simulator != null)
			{
				if (_simulator.IsRunning)
					result = _simulator.Stop();
				_simulator = null;
			}
			else
			{
				result = _port.ClosePort();
			}

			return result;
		}

		/// <summary>
		/// This entry point method executes the routing helper functions.
		/// </summary>
		/// <param name="input">The request (a payload to be added to a new a packet or a packet from the app)</param>
		/// <param name="code">If the function returns null, this error code will
		/// contain an explanation for the error.</param>
		/// <returns>A response packet (a payload for a new packet or a full
		/// packet to pass back to the session layer app).</returns>
		private static object EntryPoint(object input, ref int code)
		{
			// The increment wraps 255 to 0 through byte conversion. With a full Z1Packet input,
			// the header copied from the caller overwrites this sequence number.
			_commErrors.LastError = 0;
			SequenceNumber++;

			// A Z1Payload input keeps the existing header, including its addresses and sequence. A
			// Z1Packet input builds a new packet with PayloadSz set to the payload buffer length
			// minus one, so a 12-byte buffer gives 11. Any other type fails with 501, and a null
			// input throws on GetType.
			if (input.GetType() == _requestPacket.Payload.GetType())
				_requestPacket.Payload = new Z1Payload(((Z1Payload)input).Buffer);
			else if (input.GetType() == _requestPacket.GetType())
			{
				_requestPacket = new Z1Packet(((Z1Packet)input).Mode);
				_requestPacket.Payload = ((Z1Packet)input).Payload;
				_requestPacket.Header.Buffer = ((Z1Packet)input).Header.Buffer;
				_requestPacket.Header.PayloadSz = (byte)(_requestPacket.Payload.Buffer.Length - 1);
			}
			else
			{
				code = _commErrors.LastError = 501;
				return null;
			}

			// Checks both CRCs before anything is sent; on failure LastError already holds 504 or
			// 505 from ValidateRequest.
			if (!ValidateRequest())
			{
				code = _commErrors.LastError;
				return null;
			}

			// The simulator path does no port I/O and no retries. A null response gives code 35
			// except for MsgID 21, which returns null with code 0. A 2-byte sub-ID 2 reply is
			// returned but also sets its big-endian value as the code, so bytes 0x01, 0xF7 give
			// 503.
			if (_simulator != null && _simulator.IsRunning)
			{

				Z1Packet simulationResponse = _simulator.ProcessRequest(_requestPacket);
				if (simulationResponse == null)
				{
					if (_requestPacket.Payload.MsgID != 21)
						code = _commErrors.LastError = 35;
					return simulationResponse;
				}

				if (simulationResponse != null && simulationResponse.Payload != null && simulationResponse.Payload.Data != null &&
					simulationResponse.Payload.Data.Length == 2 && simulationResponse.Payload.MsgSubID == 2)
				{
					code = _commErrors.LastError = (simulationResponse.Payload.Data[0] << 8) + simulationResponse.Payload.Data[1];
				}

				return simulationResponse;
			}

			// if simulator is null, do the normal port work
			int tries = 0;
			bool retry;
			do
			{
				retry = false;
				int received_sz = 0;
				// In this method 0 means success and 1015 means not yet succeeded.
				int send_result = 1015;
				// Access values below 2 flush stale input and transmit; listen access skips
				// sending and only waits for a response.
				if ((int)_requestPacket.Payload.Access < 2)
				{
					received_sz = (int)_port.FlushRxBuffer();
					if (_port.Send(_requestPacket.Buffer, _requestPacket.Length) > 0)
						send_result = 0;
					else
					{
						code = _commErrors.LastError = 1015;
						if (_port.LastError != WxError.WX_COMM_NO_ERROR)
							code = (int)_port.LastError;
						return null;
					}
				}
				if (send_result == 0 || _requestPacket.Payload.Access == HDMsg.AccessType.listen)
				{
					// A response header is 11 bytes; for example, a 20-byte request with an
					// RxUserDelay of 100 gives a timeout of 140.
					byte[] rawPacket = new byte[11];
					_port.RxTimeout = _requestPacket.Length * 2 + _port.RxUserDelay;
					send_result = 1015;
					received_sz = _port.Receive(ref rawPacket, 11);

					// A short header read skips recovery and the parsing below, so the loop ends
					// and the port's own error is returned with null.
					if (received_sz == 11)
					{
						send_result = 0;

						// loop while the correct number of bytes are received AND (recursion IS ENABLED OR the magic packet has been found or too many packets have been received in this attempt fragment)
						for (int recursion_breaker = 0; received_sz > 0 && recursion_breaker < 25; received_sz = _port.Receive(ref rawPacket, 11))
						{
							++recursion_breaker;
							string raw_str = "";
							for (int i = 0; i < rawPacket.Length; ++i)													// convert the raw_bytes into a string
								raw_str += (char)rawPacket[i];

							// Cleared on each block, so only an error set on the block that ends
							// the loop reaches the check after it.
							code = _commErrors.LastError = 0;

							// There are three cases: the marker is at 0, so the header is aligned
							// and the loop breaks; the marker is later in the block, so the block
							// is shifted and topped up; or there is no marker, so only a lone
							// trailing 'Z' is followed up.
							int found_index = raw_str.IndexOf("Z1");														// MAIN GOAL is to find this
							if (found_index < 0)																			// broken packet index -2 (no Z delimiter)
							{
								// The 'Z' is the last byte, so the '1' may be the next byte; the
								// next 9 bytes then complete a header of 'Z', '1' and 9 bytes.
								if (raw_str.IndexOf("Z") == rawPacket.Length - 1)											// broken packet index -1 (no 1 data of 'Z1')
								{
									send_result = 1015;
									received_sz = _port.Receive(ref rawPacket, 1);											// read the last byte
									if (received_sz > 0 && rawPacket[0] == 0x31)											// if last byte is a 1
									{
										// read the rest of the packet
										byte[] last_9 = new byte[9];
										send_result = 1015;
										received_sz = _port.Receive(ref last_9, 9);											// read the rest of the packet
										// The continue runs the loop's Receive, so an incomplete
										// tail makes the next 11 bytes the new candidate block.
										if (received_sz != 9) continue;														// either err'd or overfilled

										send_result = 0;																	// REQUIRED (append to the end)
										received_sz = 11;

										// Rebuilds the header in place as 'Z' (0x5A), '1' (0x31)
										// and then the 9 bytes just read.
										rawPacket[0] = 0x5A;																// now copy the remainder over
										rawPacket[1] = 0x31;
										last_9.CopyTo(rawPacket, 2);
										break;																				// finished packet regrouping
									}
									else
										code = _commErrors.LastError = 503;													//indicate recursive error
								}
								else
									code = _commErrors.LastError = 503;													//indicate recursive error
							}
							else if (found_index > 0)																		// broken packet index 0, but data before (recursive magic right here)
							{
								// Drops the bytes before the marker; for example, a marker at
								// index 4 keeps 7 bytes and reads 4 more.
								raw_str = raw_str.Substring(found_index);													// consume the stuff up to the magic packet
								int remaining = 11 - raw_str.Length;
								byte[] remainder = new byte[remaining];
								send_result = 1015;
								received_sz = _port.Receive(ref remainder, remaining);										// create array to recall send_result and receive
								if (received_sz == remaining)
								{
									send_result = 0;																		// clear all the recursive error indicators
									received_sz = rawPacket.Length;

									// Puts the kept chars at the front and the newly read bytes
									// after them, giving one aligned 11-byte header.
									for (int i = 0; i < raw_str.Length; ++i)												// add the chars (first part) to the start of the base packet
										rawPacket[i] = (byte)raw_str[i];
									remainder.CopyTo(rawPacket, raw_str.Length);											// now copy the remainder over
									break;																					// finished packet regrouping
								}
								else
									code = _commErrors.LastError = 503;														// caught by the ! returns packet on error
							}
							else if (found_index == 0)																		// broken packet index 0 (STD)   = NEW PACKET - hybrid with Z1 assumed
								break;																						// so break the loop to continue normal processing
						}

						// A 503 left by the last block examined abandons the exchange.
						if (code != 0)
						{
							send_result = 1015;
							return null;
						}
					} // END OF BROKEN PACKET RECOVERY

					// Reached only with a full, aligned header, which must pass its CRC before its
					// PayloadSz decides how many payload bytes to read and how long to wait.
					if (send_result == 0 && received_sz == 11)
					{
						rawPacket.CopyTo(_responsePacket.Header.Buffer, 0);
						if (!_responsePacket.Header.ValidateCRC())
						{
							code = _commErrors.LastError = 504;
							return null;
						}

						rawPacket = new byte[_responsePacket.Header.PayloadSz];
						_port.RxTimeout = _responsePacket.Header.PayloadSz * 2 + _port.RxUserDelay;
						send_result = 1015;
						received_sz = _port.Receive(ref rawPacket, _responsePacket.Header.PayloadSz);
						// The payload object is built even after a short read, but only a read of
						// exactly PayloadSz bytes goes on to validation.
						_responsePacket.Payload = new Z1Payload(rawPacket);

						if (received_sz == _responsePacket.Header.PayloadSz)
						{
							send_result = 0;
							if (ValidateResponse())
							{
								// Answers in the caller's form: the payload alone, or a new packet
								// carrying the response header buffer and payload.
								if (input.GetType() == _requestPacket.Payload.GetType())
									return _responsePacket.Payload;
								else if (input.GetType() == _requestPacket.GetType())
								{
									Z1Packet ret =
										new Z1Packet(_responsePacket.Mode);
									ret.Header.Buffer = _responsePacket.Header.Buffer;
									ret.Payload = _responsePacket.Payload;
									return ret;
								}
							}
							else if (RetryEnabled && tries < 12)
							{
								retry = true;
								tries++;
							}
						}

						// A port error is recorded but does not cancel a pending retry; with no
						// port error and no retry the result is 506.
						if (_port.LastError != WxError.WX_COMM_NO_ERROR)
							code = _commErrors.LastError = (int)_port.LastError;
						else if (!retry)
						{
							code = _commErrors.LastError = 506;
							return null;
						}
					}
				}
			} while (retry);

			// catch if this was a while loop break and err code is none
			code = _commErrors.LastError = (int)_port.LastError;
			return null;
		}


		private static object EntryPointBulk(object input, ref int code)
		{
			ArrayList tmpList;

			_commErrors.LastError = 0;
			SequenceNumber++;
			// Created once with capacity 1401, and each entry is an ArrayList of bytes filled by
			// ReceiveBulk. It is cleared only before a send, so listen access first consumes
			// chunks left from the previous call.
			if (_bulkBuffer == null)
				_bulkBuffer = new ArrayList(1401);

			if (input.GetType() == _requestPacket.Payload.GetType())
				_requestPacket.Payload = new Z1Payload(((Z1Payload)input).Buffer);
			else if (input.GetType() == _requestPacket.GetType())
			{
				_requestPacket = new Z1Packet(((Z1Packet)input).Mode);
				_requestPacket.Payload = ((Z1Packet)input).Payload;
				_requestPacket.Header.Buffer = ((Z1Packet)input).Header.Buffer;
				_requestPacket.Header.PayloadSz = (byte)(_requestPacket.Payload.Buffer.Length - 1);
			}
			else
			{
				code = _commErrors.LastError = 501;
				return null;
			}

			if (!ValidateRequest())
			{
				code = _commErrors.LastError;
				return null;
			}

			// Carries incomplete bytes from one pass of the loop to the next; while it is non-null
			// no new send happens.
			tmpList = null;
			bool retry;
			do
			{
				retry = false;
				// In this method 1 means sent, the opposite convention from EntryPoint.
				int send_result = (tmpList != null) ? 1 : 0;
				if ((int)_requestPacket.Payload.Access < 2 && tmpList == null)
				{
					_port.FlushRxBuffer();
					_bulkBuffer.Clear();
					if (_port.Send(_requestPacket.Buffer, _requestPacket.Length) > 0)
						send_result = 1;
					else
					{
						code = _commErrors.LastError = 1015;
						if (_port.LastError != WxError.WX_COMM_NO_ERROR)
							code = (int)_port.LastError;
						return null;
					}
				}
				if (send_result == 1 || _requestPacket.Payload.Access == HDMsg.AccessType.listen)
				{
					byte[] rawPacket = new byte[11];
					_port.RxTimeout = _requestPacket.Length * 2 + _port.RxUserDelay;

					// Asks the port for data only when no chunks are queued, so queued chunks are
					// used up first.
					if (_bulkBuffer.Count == 0)
						send_result = (int)_port.ReceiveBulk(ref rawPacket, 1, ref _bulkBuffer);

					if (_bulkBuffer.Count > 0)
					{
						ArrayList tmp = (ArrayList)_bulkBuffer[0];

						if (tmpList != null)
						{
							// A carried-over partial frame followed by a chunk that starts with
							// 'Z' (0x5A) is taken as a new frame starting, so the exchange fails
							// with 506.
							if ((byte)tmp[0] == 0x5A)
							{
								code = _commErrors.LastError = 506;
								return null;
							}
							tmp.InsertRange(0, tmpList);
							tmpList = null;
						}
						_bulkBuffer.RemoveAt(0);

						// A chunk shorter than a header with nothing more queued is kept, and the
						// loop passes again to receive more bytes.
						if (tmp.Count < 11 && _bulkBuffer.Count == 0)
						{
							tmpList = tmp;
							retry = true;
						}
						else
						{
							for (int i = 0; i < 11 && tmp.Count > 0; ++i)
							{
								rawPacket[i] = (byte)tmp[0];
								tmp.RemoveAt(0);
							}
							rawPacket.CopyTo(_responsePacket.Header.Buffer, 0);

							if (!_responsePacket.Header.ValidateCRC())
							{
								code = _commErrors.LastError = 504;
								return null;
							}

							// When the payload is incomplete, the header bytes are put back in
							// front in reverse so that the original order is kept, and the whole
							// frame is retried.
							if (tmp.Count < _responsePacket.Header.PayloadSz && _bulkBuffer.Count == 0)
							{
								tmpList = tmp;
								for (int i = rawPacket.Length - 1; i >= 0; --i)
									tmpList.Insert(0, rawPacket[i]);
								retry = true;
							}
							else
							{
								rawPacket = new byte[_responsePacket.Header.PayloadSz];

								// Bytes beyond PayloadSz stay in the local chunk and are dropped
								// when this pass ends.
								for (int i = 0; i < rawPacket.Length && tmp.Count > 0; ++i)
								{
									rawPacket[i] = (byte)tmp[0];
									tmp.RemoveAt(0);
								}
								_responsePacket.Payload = new Z1Payload(rawPacket);

								if (ValidateResponse())
								{
									if (input.GetType() == _requestPacket.Payload.GetType())
										return _responsePacket.Payload;
									else if (input.GetType() == _requestPacket.GetType())
									{
										Z1Packet ret = new Z1Packet(_responsePacket.Mode);
										ret.Header.Buffer = _responsePacket.Header.Buffer;
										ret.Payload = _responsePacket.Payload;
										return ret;
									}
								}
								else if ((byte)(_requestPacket.Header.Sequence + 1) != _responsePacket.Header.Sequence)
								{
									if (input.GetType() == _requestPacket.Payload.GetType())
										return _responsePacket.Payload;
									else if (input.GetType() == _requestPacket.GetType())
									{
										Z1Packet ret =
											new Z1Packet(
												_responsePacket.Mode);
										ret.Header.Buffer = _responsePacket.Header.Buffer;
										ret.Payload = _responsePacket.Payload;
										return ret;
									}
								}
							}
						}
					}

					if (_port.LastError != WxError.WX_COMM_NO_ERROR)
						code = _commErrors.LastError = (int)_port.LastError;
					else if (!retry)
					{
						code = _commErrors.LastError = 506;
						return null;
					}
				}
			} while (retry);

			// catch if this was a while loop break and err code is none
			code = _commErrors.LastError = (int)_port.LastError;
			return null;
		}

		#region Interface Methods
		/// <summary>
		/// Runs before any send: a header CRC failure gives 504 and a payload CRC failure gives
		/// 505.
		/// </summary>
		public static bool ValidateRequest()
		{
			if (!_requestPacket.Header.ValidateCRC())
			{
				_commErrors.LastError = 504;
				return false;
			}

			if (!_requestPacket.Payload.ValidateCRC())
			{
				_commErrors.LastError = 505;
				return false;
			}

			return true;
		}

		public static bool ValidateResponse()
		{
			// Every check is computed first, and the first failure in the fixed order below picks
			// the code. Request DestNet 255 or DestID 65535 accepts any responder. The sequence
			// must be the request's plus one, wrapped in a byte, so 255 expects 0.
			bool ver_match = false;
			bool mid_match = false;
			bool snet_match = false;
			bool sid_match = false;
			bool seq_match = false;
			bool hdr_sz_match = false;
			bool hdr_crc_match = false;
			bool payload_crc_match = false;

			// Version Check
			if (_requestPacket.Header.Version == _responsePacket.Header.Version)
				ver_match = true;

			// Message ID Check
			if (_requestPacket.Payload.MsgID == _responsePacket.Payload.MsgID)
				mid_match = true;

			// Destination and Source Net Bytes Check
			if (_requestPacket.Header.SourceNet == _responsePacket.Header.DestNet)
				if (_requestPacket.Header.DestNet == 255 ||
					_requestPacket.Header.DestNet == _responsePacket.Header.SourceNet)
					snet_match = true;

			// Destination and Source ID's Check
			if (_requestPacket.Header.SourceID == _responsePacket.Header.DestID)
				if (_requestPacket.Header.DestID == 65535 ||
					_requestPacket.Header.DestID == _responsePacket.Header.SourceID)
					sid_match = true;

			// Sequence Check
			if ((byte)(_requestPacket.Header.Sequence + 1) == _responsePacket.Header.Sequence)
				seq_match = true;

			// Header PayloadSz Check
			if (_responsePacket.Header.PayloadSz == _responsePacket.Payload.Length)
				hdr_sz_match = true;

			// Header CRC Check
			if (_responsePacket.Header.ValidateCRC())
				hdr_crc_match = true;

			// Payload CRC Check
			if (_responsePacket.Payload.ValidateCRC())
				payload_crc_match = true;

			// Version, address, sequence and header CRC mismatches give 504, while message ID,
			// size and payload CRC mismatches give 505.
			if (!ver_match)
			{
				_commErrors.LastError = 504;
				return false;
			}
			else if (!mid_match)
			{
				_commErrors.LastError = 505;
				return false;
			}
			else if (!snet_match)
			{
				_commErrors.LastError = 504;
				return false;
			}
			else if (!sid_match)
			{
				_commErrors.LastError = 504;
				return false;
			}
			else if (!seq_match)
			{
				_commErrors.LastError = 504;
				return false;
			}
			else if (!hdr_sz_match)
			{
				_commErrors.LastError = 505;
				return false;
			}
			else if (!hdr_crc_match)
			{
				_commErrors.LastError = 504;
				return false;
			}
			else if (!payload_crc_match)
			{
				_commErrors.LastError = 505;
				return false;
			}
			else
				return true;
		}

		public static void Dispose()
		{
			Close();
		}

		/// <summary>
		/// Settings of any type other than WxCommSettingsStruct are logged with 500 and refused.
		/// Assigning WxCommSettings below rebuilds the simulator for virtual types before OpenPort
		/// runs.
		/// </summary>
		public static bool Open(object settings)
		{
			_errors.LastError = 0;
			_mutex.WaitOne();
			_isOpen = false;
			WxCommPort.WxCommSettingsStruct valid = new WxCommPort.WxCommSettingsStruct(CommType.SERIAL);
			if (settings.GetType() != valid.GetType())
			{
				_errorLog.AddEntry(_errors.LastError = 500, 0x00, null); // Bad/Unsupported struct format
				_mutex.ReleaseMutex();
				return _isOpen;
			}
			if (_port.PortStatus != PortState.OPEN)
				_port.ClosePort();
			WxCommSettings = (WxCommPort.WxCommSettingsStruct)settings;
			if (OpenPort() == 1)
				_isOpen = true;
			else
			{
				// Copies the low-level code into Errors and logs it with message ID 0, since there
				// is no request.
				Errors.LastError = LastError;
				_errorLog.AddEntry(LastError, 0x00, null);
			}

			_mutex.ReleaseMutex();
			return _isOpen;
		}

		/// <summary>
		/// The whole exchange runs under the mutex. A failure returns null, stores the code in
		/// Errors and logs it with the request's MsgID. MonitorFlag is set on every call, and
		/// StatusFlag reflects success.
		/// </summary>
		public static object SendRequest(object input, bool bulk)
		{
			_mutex.WaitOne();
			_errors.LastError = 0;

			int ret = 0;
			byte lastReq = 0xFF;
			object response = new object();
			if (bulk)
				response = EntryPointBulk(input, ref ret);
			else
				response = EntryPoint(input, ref ret);
			lastReq = LastRequestID;
			MonitorFlag = true;
			_errors.LastError = ret;
			if (_errors.LastError != 0)
			{
				_errorLog.AddEntry(ret, lastReq, null);
				StatusFlag = false;
			}
			else
			{
				StatusFlag = true;
			}
			_mutex.ReleaseMutex();

			return response;
		}

		/// <summary>
		/// Always returns false, which is the new open state.
		/// </summary>
		public static bool Close()
		{
			_mutex.WaitOne();
			_isOpen = false;
			ClosePort();
			_mutex.ReleaseMutex();
			return _isOpen;
		}
		#endregion

		// used for SWITCH BAUD RATE
		#region Special Testing Routines
		public static void AdjustSerialBaudrate(SerialComm.Baud newRate)
		{
			// Changes the live port rate under the mutex, flags BaudRateChanged, and stores the
			// rate text followed by " bps".
			_mutex.WaitOne();
			_port.PortBaud = newRate;
			BaudRateChanged = true;

			// The rate text is stored in the user registry hive.
			string value = SerialComm.BaudToRate(newRate) + " bps";
			BaseRegistry reg = new BaseRegistry(BaseGlobals.FullFramework);
			reg.SetString(0x80000001, @"Software\OBDELIN\SSMCE\COMM\Serial", "Baud", value);
			_mutex.ReleaseMutex();
		}

		/// <summary>
		/// Undoes one increment, wrapping 0 to 255; because each request increments first, the next
		/// request reuses the previous number.
		/// </summary>
		public static void DecrementSequenceNumber()
		{
			_mutex.WaitOne();
			SequenceNumber--;
			_mutex.ReleaseMutex();
		}
		#endregion

		#region Methods used to report CALDAVIO Build Version Information

		public static string CALDAVIOBuildVersion
		{
			get { return "v" + _caldavioBuildNumber.ToString(2); }
		}
		public static int CALDAVIOBuildMajorVersion
		{
			get { return _major_version; }
		}

		public static System.Version CALDAVIOBuildNumber
		{
			get { return _caldavioBuildNumber; }
		}

		#endregion

		#region Methods setting Sensor Version Information
		/// <summary>
		/// The masks are not shifted, so each part keeps its bit position: 0x12345 gives year
		/// 0x12000, month 0x300 and day 0x45.
		/// </summary>
		public static int SensorDigitalVersion
		{
			get { return _sensorDigitalVersion; }
			set
			{
				_sensorDigitalVersion = value;
				_sensorYear = _sensorDigitalVersion & 0xFF000;
				_sensorMonth = _sensorDigitalVersion & 0x00F00;
				_sensorDay = _sensorDigitalVersion & 0x000FF;
			}
		}
		#endregion

		#region Methods for checking CALDAVIO currently  running version


			
		/// <summary>
		/// Compares major, then minor, then build; running 4.3.10 returns true for (4, 3, 5) and
		/// false for (4, 4, 0).
		/// </summary>
		public static bool isAtLeastVersion(int major, int minor, int build)
		{

			// which releases are needed to be supported
			if (_major_version > major) return true;
			else if (_major_version == major && _minor_version > minor) return true;
			else if (_major_version == major && _minor_version == minor && _build_version >= build) return true;

			return false;
		}
		/// <summary>
		/// Compares the masked fields in year, month, day order, so the arguments must use the same
		/// unshifted positions; month 3 must be passed as 0x300.
		/// </summary>
		public static bool sensorIsAtLeastVersion(int year, int month, int day)
		{

			// which releases are needed to be supported
			if (_sensorYear > year) return true;
			else if (_sensorYear == year && _sensorMonth > month) return true;
			else if (_sensorYear == year && _sensorMonth == month && _sensorDay >= day) return true;

			return false;
		}

		public static bool IsNegativeSpeedBinVersion()
		{
			return false;
		}

		#endregion
	}
}
