// Stand-in: replaces the maker's outside WxCommunication library, which can't be had.
// Only the types and members the program calls are given here.
namespace WxCommunication
{
	/// <summary>Link kind. The spellings callers use are aliases of one value each.</summary>
	public enum CommType
	{
		serial = 0, SERIAL = 0, Serial = 0,
		inet = 1, NETWORK = 1, Cloud = 1, cloud = 1,
		virt = 2, VIRTUAL = 2, Virtual = 2, TEMP_DEBUG_VIRTUAL = 2
	}

	/// <summary>Port errors; the values equal the CommErrors codes of HDProtocol's ErrorLog.</summary>
	public enum WxError
	{
		WX_COMM_NO_ERROR = 0,
		WX_COMM_SERIAL_CLOSED = 1000,
		WX_COMM_RX_BUFFER_TOO_SMALL = 1001,
		WX_COMM_SERIAL_TIMEOUT = 1002,
		WX_COMM_FAILURE = 1015,
		WX_COMM_INVALID = 1016,
		WX_COMM_NETWORK_CLOSED = 1018,
		WX_COMM_NETWORK_TIMEOUT = 1019,
		WX_COMM_NETWORK_ERROR = 1020,
		WX_COMM_SERIAL_UNAVAILABLE = 1021
	}

	public enum PortState { CLOSED, OPEN }

	public enum TargetNetwork
	{
		isolatedSensor = 0, Normal = 0,
		specificSensor = 1, Multidrop = 1
	}

	/// <summary>Serial line settings.</summary>
	public class SerialComm
	{
		public enum Baud
		{
			baudInvalid = 0, UNSPECIFIED = 0,
			baud9600 = 9600, BAUD9600 = 9600, BAUD_9600 = 9600, Baud9600 = 9600, S9600 = 9600,
			baud19200 = 19200, BAUD19200 = 19200, BAUD_19200 = 19200, Baud19200 = 19200, S19200 = 19200,
			baud38400 = 38400, BAUD38400 = 38400, BAUD_38400 = 38400, Baud38400 = 38400, S38400 = 38400,
			baud57600 = 57600, BAUD57600 = 57600, BAUD_57600 = 57600, Baud57600 = 57600, S57600 = 57600,
			baud115200 = 115200, BAUD115200 = 115200, BAUD_115200 = 115200, Baud115200 = 115200, S115200 = 115200,
			Baud230400 = 230400,
			Baud460800 = 460800,
			Baud921600 = 921600,
			baudSentinel = -1
		}

		public enum Handshake { none = 0, None = 0, hardware = 1, RequestToSend = 1 }

		public enum Parity { None = 0, Odd = 1, Even = 2, Mark = 3, Space = 4 }

		public enum StopBits { None = 0, One = 1, Two = 2, OnePointFive = 3 }

		/// <summary>The rate as text ("9600"); an enum with aliases has no fixed ToString name.</summary>
		public static string BaudToRate(Baud baud)
		{
			return ((int)baud).ToString();
		}
	}
}
