using System;
using System.Collections;
using System.Text;
using System.IO;

namespace DalviRia
{
	internal class Encrypt
	{
		public class Base64
		{
			public static string decodeBase64String(string strBase64)
			{
				byte[] bytes = Convert.FromBase64String(strBase64);
				// Bytes are decoded as UTF-8. Invalid Base64 input throws FormatException from
				// Convert.FromBase64String.
				return Encoding.GetEncoding("utf-8").GetString(bytes);
			}

			public static string encodeBase64String(string strSource)
			{
				// The text is encoded as UTF-8 before being converted to Base64, so it round-trips
				// through decodeBase64String.
				return System.Convert.ToBase64String(System.Text.Encoding.GetEncoding("utf-8").GetBytes(strSource));
			}
		}

		public class MD5
		{
			private const int S11 = 7;
			private const int S12 = 12;
			private const int S13 = 17;
			private const int S14 = 22;
			private const int S21 = 5;
			private const int S22 = 9;
			private const int S23 = 14;
			private const int S24 = 20;
			private const int S31 = 4;
			private const int S32 = 11;
			private const int S33 = 16;
			private const int S34 = 23;
			private const int S41 = 6;
			private const int S42 = 10;
			private const int S43 = 15;
			private const int S44 = 21;
			private static uint A;
			private static uint B;
			private static uint C;
			private static uint D;
			/// <summary>
			/// Appends two hex digits per byte, in lowercase or uppercase as requested. An empty
			/// array yields an empty string.
			/// </summary>
			public static string ArrayToHexString(byte[] array, bool uppercase)
			{
				string hex = "";
				string format = "x2";
				if (uppercase)
				{
					format = "X2";
				}
				byte[] bytes = array;
				for (int i = 0; i < bytes.Length; i++)
				{
					byte b = bytes[i];
					hex += b.ToString(format);
				}
				return hex;
			}
			private static uint F(uint x, uint y, uint z)
			{
				return (x & y) | (~x & z);
			}
			private static void FF(ref uint a, uint b, uint c, uint d, uint mj, int s, uint ti)
			{
				a += F(b, c, d) + mj + ti;
				// Left rotate by s bits. Every s passed in is between 4 and 23, so 32 - s is never
				// 32. A shift of 32 would be masked to 0 and the rotate would break.
				a = ((a << (s & 31)) | (a >> (32 - (s & 31))));
				a += b;
			}
			private static uint G(uint x, uint y, uint z)
			{
				return (x & z) | (y & ~z);
			}
			private static void GG(ref uint a, uint b, uint c, uint d, uint mj, int s, uint ti)
			{
				a += G(b, c, d) + mj + ti;
				a = ((a << (s & 31)) | (a >> (32 - (s & 31))));
				a += b;
			}
			private static uint H(uint x, uint y, uint z)
			{
				return x ^ y ^ z;
			}
			private static void HH(ref uint a, uint b, uint c, uint d, uint mj, int s, uint ti)
			{
				a += H(b, c, d) + mj + ti;
				a = ((a << (s & 31)) | (a >> (32 - (s & 31))));
				a += b;
			}
			private static uint I(uint x, uint y, uint z)
			{
				return y ^ (x | ~z);
			}
			private static void II(ref uint a, uint b, uint c, uint d, uint mj, int s, uint ti)
			{
				a += I(b, c, d) + mj + ti;
				a = ((a << (s & 31)) | (a >> (32 - (s & 31))));
				a += b;
			}
			private static uint[] MD5_Append(byte[] input)
			{
				int padLength = 0;
				int totalLength = 0;
				int inputLength = input.Length;
				// Padding fills each input up to a multiple of 64 bytes: data, one 0x80 byte,
				// zeros, then an 8-byte bit length. For a 3-byte input, remainder 3 gives
				// padLength 52 and totalLength 64, so 3 + 1 + 52 + 8 = 64.
				int remainder = inputLength % 64;
				if (remainder < 56)
				{
					padLength = 55 - remainder;
					totalLength = inputLength - remainder + 64;
				}
				else
				{
					// When the remainder is 56 to 63 the padding spills into an extra block.
					// For remainder 60: padLength = 63 - 60 + 56 = 59 and totalLength = 60 + 4
					// + 64 = 128, so 60 + 1 + 59 + 8 = 128.
					padLength = 63 - remainder + 56;
					totalLength = inputLength + 64 - remainder + 64;
				}
				ArrayList arrayList = new ArrayList(input);
				arrayList.Add((byte)128);
				for (int i = 0; i < padLength; i++)
				{
					arrayList.Add((byte)0);
				}
				// The length is stored in bits, least significant byte first. The long cast stops
				// the multiply by 8 from overflowing int for inputs over 256 MB.
				ulong bitLength = (ulong)((long)inputLength * 8L);
				byte value = (byte)(bitLength & 255uL);
				byte value2 = (byte)((bitLength >> 8) & 255uL);
				byte value3 = (byte)((bitLength >> 16) & 255uL);
				byte value4 = (byte)((bitLength >> 24) & 255uL);
				byte value5 = (byte)((bitLength >> 32) & 255uL);
				byte value6 = (byte)((bitLength >> 40) & 255uL);
				byte value7 = (byte)((bitLength >> 48) & 255uL);
				byte value8 = (byte)(bitLength >> 56);
				arrayList.Add(value);
				arrayList.Add(value2);
				arrayList.Add(value3);
				arrayList.Add(value4);
				arrayList.Add(value5);
				arrayList.Add(value6);
				arrayList.Add(value7);
				arrayList.Add(value8);
				byte[] padded = (byte[])arrayList.ToArray(typeof(byte));
				uint[] words = new uint[totalLength / 4];
				long byteIndex = 0L;
				long wordIndex = 0L;
				while (byteIndex < (long)totalLength)
				{
					// Bytes are packed little-endian, four to a word, so byte 0 lands in the low 8
					// bits. totalLength is always a multiple of 4 here, so byteIndex + 3 stays in
					// range.
					words[(int)wordIndex] = ((uint)padded[(int)byteIndex] | ((uint)padded[(int)(byteIndex + 1L)] << 8) | ((uint)padded[(int)(byteIndex + 2L)] << 16) | ((uint)padded[(int)(byteIndex + 3L)] << 24));
					wordIndex += 1L;
					byteIndex += 4L;
				}
				return words;
			}
			/// <summary>
			/// Standard MD5 initial chaining values.
			/// </summary>
			private static void MD5_Init()
			{
				A = 1732584193u;
				B = 4023233417u;
				C = 2562383102u;
				D = 271733878u;
			}
			private static uint[] MD5_Trasform(uint[] x)
			{
				// Each pass consumes one 16-word (64-byte) block. The caller must pass a length
				// that is a multiple of 16, or x[i + 15] goes past the end.
				for (int i = 0; i < x.Length; i += 16)
				{
					uint aa = MD5.A;
					uint bb = MD5.B;
					uint cc = MD5.C;
					uint dd = MD5.D;
					// The argument order rotates aa, dd, cc, bb on every step. The word indexes
					// and shift amounts follow a fixed schedule, so no call may be reordered or
					// dropped.
					MD5.FF(ref aa, bb, cc, dd, x[i], 7, 3614090360u);
					MD5.FF(ref dd, aa, bb, cc, x[i + 1], 12, 3905402710u);
					MD5.FF(ref cc, dd, aa, bb, x[i + 2], 17, 606105819u);
					MD5.FF(ref bb, cc, dd, aa, x[i + 3], 22, 3250441966u);
					MD5.FF(ref aa, bb, cc, dd, x[i + 4], 7, 4118548399u);
					MD5.FF(ref dd, aa, bb, cc, x[i + 5], 12, 1200080426u);
					MD5.FF(ref cc, dd, aa, bb, x[i + 6], 17, 2821735955u);
					MD5.FF(ref bb, cc, dd, aa, x[i + 7], 22, 4249261313u);
					MD5.FF(ref aa, bb, cc, dd, x[i + 8], 7, 1770035416u);
					MD5.FF(ref dd, aa, bb, cc, x[i + 9], 12, 2336552879u);
					MD5.FF(ref cc, dd, aa, bb, x[i + 10], 17, 4294925233u);
					MD5.FF(ref bb, cc, dd, aa, x[i + 11], 22, 2304563134u);
					MD5.FF(ref aa, bb, cc, dd, x[i + 12], 7, 1804603682u);
					MD5.FF(ref dd, aa, bb, cc, x[i + 13], 12, 4254626195u);
					MD5.FF(ref cc, dd, aa, bb, x[i + 14], 17, 2792965006u);
					MD5.FF(ref bb, cc, dd, aa, x[i + 15], 22, 1236535329u);
					MD5.GG(ref aa, bb, cc, dd, x[i + 1], 5, 4129170786u);
					MD5.GG(ref dd, aa, bb, cc, x[i + 6], 9, 3225465664u);
					MD5.GG(ref cc, dd, aa, bb, x[i + 11], 14, 643717713u);
					MD5.GG(ref bb, cc, dd, aa, x[i], 20, 3921069994u);
					MD5.GG(ref aa, bb, cc, dd, x[i + 5], 5, 3593408605u);
					MD5.GG(ref dd, aa, bb, cc, x[i + 10], 9, 38016083u);
					MD5.GG(ref cc, dd, aa, bb, x[i + 15], 14, 3634488961u);
					MD5.GG(ref bb, cc, dd, aa, x[i + 4], 20, 3889429448u);
					MD5.GG(ref aa, bb, cc, dd, x[i + 9], 5, 568446438u);
					MD5.GG(ref dd, aa, bb, cc, x[i + 14], 9, 3275163606u);
					MD5.GG(ref cc, dd, aa, bb, x[i + 3], 14, 4107603335u);
					MD5.GG(ref bb, cc, dd, aa, x[i + 8], 20, 1163531501u);
					MD5.GG(ref aa, bb, cc, dd, x[i + 13], 5, 2850285829u);
					MD5.GG(ref dd, aa, bb, cc, x[i + 2], 9, 4243563512u);
					MD5.GG(ref cc, dd, aa, bb, x[i + 7], 14, 1735328473u);
					MD5.GG(ref bb, cc, dd, aa, x[i + 12], 20, 2368359562u);
					MD5.HH(ref aa, bb, cc, dd, x[i + 5], 4, 4294588738u);
					MD5.HH(ref dd, aa, bb, cc, x[i + 8], 11, 2272392833u);
					MD5.HH(ref cc, dd, aa, bb, x[i + 11], 16, 1839030562u);
					MD5.HH(ref bb, cc, dd, aa, x[i + 14], 23, 4259657740u);
					MD5.HH(ref aa, bb, cc, dd, x[i + 1], 4, 2763975236u);
					MD5.HH(ref dd, aa, bb, cc, x[i + 4], 11, 1272893353u);
					MD5.HH(ref cc, dd, aa, bb, x[i + 7], 16, 4139469664u);
					MD5.HH(ref bb, cc, dd, aa, x[i + 10], 23, 3200236656u);
					MD5.HH(ref aa, bb, cc, dd, x[i + 13], 4, 681279174u);
					MD5.HH(ref dd, aa, bb, cc, x[i], 11, 3936430074u);
					MD5.HH(ref cc, dd, aa, bb, x[i + 3], 16, 3572445317u);
					MD5.HH(ref bb, cc, dd, aa, x[i + 6], 23, 76029189u);
					MD5.HH(ref aa, bb, cc, dd, x[i + 9], 4, 3654602809u);
					MD5.HH(ref dd, aa, bb, cc, x[i + 12], 11, 3873151461u);
					MD5.HH(ref cc, dd, aa, bb, x[i + 15], 16, 530742520u);
					MD5.HH(ref bb, cc, dd, aa, x[i + 2], 23, 3299628645u);
					MD5.II(ref aa, bb, cc, dd, x[i], 6, 4096336452u);
					MD5.II(ref dd, aa, bb, cc, x[i + 7], 10, 1126891415u);
					MD5.II(ref cc, dd, aa, bb, x[i + 14], 15, 2878612391u);
					MD5.II(ref bb, cc, dd, aa, x[i + 5], 21, 4237533241u);
					MD5.II(ref aa, bb, cc, dd, x[i + 12], 6, 1700485571u);
					MD5.II(ref dd, aa, bb, cc, x[i + 3], 10, 2399980690u);
					MD5.II(ref cc, dd, aa, bb, x[i + 10], 15, 4293915773u);
					MD5.II(ref bb, cc, dd, aa, x[i + 1], 21, 2240044497u);
					MD5.II(ref aa, bb, cc, dd, x[i + 8], 6, 1873313359u);
					MD5.II(ref dd, aa, bb, cc, x[i + 15], 10, 4264355552u);
					MD5.II(ref cc, dd, aa, bb, x[i + 6], 15, 2734768916u);
					MD5.II(ref bb, cc, dd, aa, x[i + 13], 21, 1309151649u);
					MD5.II(ref aa, bb, cc, dd, x[i + 4], 6, 4149444226u);
					MD5.II(ref dd, aa, bb, cc, x[i + 11], 10, 3174756917u);
					MD5.II(ref cc, dd, aa, bb, x[i + 2], 15, 718787259u);
					MD5.II(ref bb, cc, dd, aa, x[i + 9], 21, 3951481745u);
					// Chaining: the block's result is added into the running state, which the next
					// block starts from.
					MD5.A += aa;
					MD5.B += bb;
					MD5.C += cc;
					MD5.D += dd;
				}
				return new uint[]
				{
					MD5.A,
					MD5.B,
					MD5.C,
					MD5.D
				};
			}
			public static byte[] MD5Array(byte[] input)
			{
				// A, B, C and D are static and shared by every caller, so they must be reset
				// before each digest.
				MD5.MD5_Init();
				uint[] state = MD5.MD5_Trasform(MD5.MD5_Append(input));
				// The four state words are written out low byte first, giving the 16-byte digest.
				byte[] result = new byte[state.Length * 4];
				int i = 0;
				int j = 0;
				while (i < state.Length)
				{
					result[j] = (byte)(state[i] & 255u);
					result[j + 1] = (byte)((state[i] >> 8) & 255u);
					result[j + 2] = (byte)((state[i] >> 16) & 255u);
					result[j + 3] = (byte)(state[i] >> 24);
					i++;
					j += 4;
				}
				return result;
			}
			public static string MDFile(string fileName)
			{
				FileStream fileStream = File.Open(fileName, FileMode.Open, FileAccess.Read);
				// The whole file is read into memory at once. The (int) cast below limits this to
				// files under 2 GB.
				byte[] data = new byte[fileStream.Length];
				// One Read call is trusted to fill the buffer. Its return value is not checked.
				fileStream.Read(data, 0, (int)fileStream.Length);
				byte[] hash = MD5.MD5Array(data);
				fileStream.Close();
				return MD5.ArrayToHexString(hash, false);
			}
			public static string MDString(string message)
			{
				char[] chars = message.ToCharArray();
				byte[] bytes = new byte[chars.Length];
				for (int i = 0; i < chars.Length; i++)
				{
					// Each char is cast to a byte, which keeps only its low 8 bits. The digest
					// matches UTF-8 or ASCII hashing only for characters below 128.
					bytes[i] = (byte)chars[i];
				}
				byte[] hash = MD5.MD5Array(bytes);
				return MD5.ArrayToHexString(hash, false);
			}
			public static string Test(string message)
			{
				return "\r\nMD5 (" + message + ") = " + MD5.MDString(message);
			}
			public static string TestSuite()
			{
				string result = "";
				return (result + MD5.Test("") + MD5.Test("a") + MD5.Test("abc") + MD5.Test("message digest") + MD5.Test("abcdefghijklmnopqrstuvwxyz")) + MD5.Test("ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789") + MD5.Test("12345678901234567890123456789012345678901234567890123456789012345678901234567890");
			}
		}
	}
}
