/*
 * Exception for protocol failures that can carry an optional integer error code alongside the
 * usual message and inner exception.
 */
using System;

namespace Obdelin.SS125Protocol
{
	public class SS125ProtocolException : Exception
	{
		/// <summary>
		/// Set only by the constructors that take a code; the others leave it at 0, so 0 also means
		/// no code was given.
		/// </summary>
		private readonly int errorCode;

		public int ErrorCode
		{
			get { return errorCode; }
		}

		public SS125ProtocolException() : base()
		{
			// Nothing to do.
		}

		public SS125ProtocolException(string msg) : base(msg)
		{
			// Nothing to do.
		}

		public SS125ProtocolException(string msg, Exception exception) : base(msg, exception)
		{
			// Nothing to do.
		}

		public SS125ProtocolException(int code) : base()
		{
			this.errorCode = code;
		}

		public SS125ProtocolException(string msg, int code) : base(msg)
		{
			this.errorCode = code;
		}

		public SS125ProtocolException(string msg, int code, Exception exception) : base(msg, exception)
		{
			this.errorCode = code;
		}
	}
}
