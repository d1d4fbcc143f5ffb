/*
 * Builds version request and response payloads, computes each CRC, and parses the buffers back to
 * check fields and CRC. A buffer one byte short is refused while parsing with
 * SS125ProtocolException. A buffer of the right length with one changed byte still parses but
 * fails ValidateCRC.
 */
using Obdelin.SS125Protocol;
using Xunit;

namespace SSMHD.Tests
{
	public class SS125ProtocolTests
	{
		[Fact]
		public void VersionRequestAndResponseRoundTripWithCrc()
		{
			var request = new VersionReadPayload();
			request.GenerateCRC();
			Assert.Equal(new byte[] { 0x04, 0x00, 0x00, request.CRC }, request.Buffer);
			Assert.True(new VersionReadPayload(request.Buffer).ValidateCRC());

			var sent = new VersionResponsePayload { DspCodeRev = 0x12070091, AlgorithmRev = 0x53080005, FpgaVersion = 0x07073102, FpaaVersion = 0x07072001 };
			sent.GenerateCRC();
			var parsed = new VersionResponsePayload(sent.Buffer);
			Assert.True(parsed.ValidateCRC());
			Assert.Equal(0x53080005u, parsed.AlgorithmRev);
			Assert.Equal(0x07072001u, parsed.FpaaVersion);
		}

		[Fact]
		public void WrongLengthOrBadCrcIsRejected()
		{
			var sent = new VersionResponsePayload { AlgorithmRev = 1 };
			sent.GenerateCRC();
			byte[] buffer = sent.Buffer;
			Assert.Throws<SS125ProtocolException>(() => new VersionResponsePayload(new byte[buffer.Length - 1]));
			buffer[5] ^= 0xFF;
			Assert.False(new VersionResponsePayload(buffer).ValidateCRC());
		}
	}
}
