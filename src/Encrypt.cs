/*
 * Converts text to and from Base64 over UTF-8, and computes a hand-written MD5 digest returned as
 * lowercase hex for byte arrays, files and strings. Hashing runs in a fixed order. MD5Array resets
 * the static state A–D, MD5_Append pads the input and packs it into little-endian 32-bit words,
 * and MD5_Transform folds each 64-byte block into that state through four rounds of sixteen steps.
 * The final state is then unpacked into 16 bytes. Because A–D are static fields shared by every
 * call, each digest depends on MD5_Init running just before the transform.
 */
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
			/// <summary>
			/// The Base64 text is turned into bytes, which are then read as UTF-8; malformed Base64
			/// makes Convert.FromBase64String throw a FormatException.
			/// </summary>
			public static string decodeBase64String(string strBase64)
			{
				byte[] bytes = Convert.FromBase64String(strBase64);
				return Encoding.UTF8.GetString(bytes);
			}

			/// <summary>
			/// Inverse of decodeBase64String: the string's UTF-8 bytes are Base64-encoded, so a
			/// round trip returns the original text.
			/// </summary>
			public static string encodeBase64String(string strSource)
			{
				return Convert.ToBase64String(Encoding.UTF8.GetBytes(strSource));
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
			/// <summary>
			/// A–D hold the running 128-bit chaining state; MD5_Init sets it and MD5_Transform adds
			/// each block's result into it.
			/// </summary>
			private static uint A;
			private static uint B;
			private static uint C;
			private static uint D;
			/// <summary>
			/// Each byte becomes exactly two hex digits because "x2" pads, so 5 gives "05" and a
			/// 16-byte digest gives 32 characters; an empty array gives "".
			/// </summary>
			public static string ArrayToHexString(byte[] array, bool uppercase)
			{
				string hex = "";
				string format = "x2";
				if (uppercase)
				{
					format = "X2";
				}
				foreach (byte b in array)
				{
					hex += b.ToString(format);
				}
				return hex;
			}
			/// <summary>
			/// Bitwise select: where a bit of x is 1 the result takes y's bit, otherwise z's.
			/// </summary>
			private static uint F(uint x, uint y, uint z)
			{
				return (x & y) | (~x & z);
			}
			/// <summary>
			/// FF, GG, HH and II share one step: add the round function, message word mj and
			/// constant ti to a, rotate left by s, then add b. The shift amounts used here are all
			/// between 4 and 23, so neither shift in the rotate is 0 or 32. uint addition wraps
			/// modulo 2^32, which the step relies on.
			/// </summary>
			private static void FF(ref uint a, uint b, uint c, uint d, uint mj, int s, uint ti)
			{
				a += F(b, c, d) + mj + ti;
				a = (a << s) | (a >> (32 - s));
				a += b;
			}
			/// <summary>
			/// Bitwise select driven by z: where z's bit is 1 the result takes x's bit, otherwise
			/// y's.
			/// </summary>
			private static uint G(uint x, uint y, uint z)
			{
				return (x & z) | (y & ~z);
			}
			private static void GG(ref uint a, uint b, uint c, uint d, uint mj, int s, uint ti)
			{
				a += G(b, c, d) + mj + ti;
				a = (a << s) | (a >> (32 - s));
				a += b;
			}
			/// <summary>
			/// Parity of the three inputs, bit by bit.
			/// </summary>
			private static uint H(uint x, uint y, uint z)
			{
				return x ^ y ^ z;
			}
			private static void HH(ref uint a, uint b, uint c, uint d, uint mj, int s, uint ti)
			{
				a += H(b, c, d) + mj + ti;
				a = (a << s) | (a >> (32 - s));
				a += b;
			}
			/// <summary>
			/// Round-four mixing, y XOR (x OR NOT z).
			/// </summary>
			private static uint I(uint x, uint y, uint z)
			{
				return y ^ (x | ~z);
			}
			private static void II(ref uint a, uint b, uint c, uint d, uint mj, int s, uint ti)
			{
				a += I(b, c, d) + mj + ti;
				a = (a << s) | (a >> (32 - s));
				a += b;
			}
			/// <summary>
			/// Appends a 0x80 byte, then zero bytes until the length is 56 mod 64, then the input's
			/// bit length as 8 little-endian bytes, giving a multiple of 64. For 3 input bytes:
			/// remainder 3, padLength 52, totalLength 64, and 3+1+52+8 = 64. Empty input yields one
			/// 64-byte block.
			/// </summary>
			private static uint[] MD5_Append(byte[] input)
			{
				int padLength = 0;
				int totalLength = 0;
				int inputLength = input.Length;
				int remainder = inputLength % 64;
				// Remainder 55 is the largest that still fits in one block: padLength 0, and
				// 55+1+8 = 64.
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
				// The bit count is built in 64 bits, so multiplying the length by 8 cannot
				// overflow int, and it is then written lowest byte first.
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
				// Every four padded bytes become one word with the first byte lowest; totalLength
				// is a multiple of 64, so the word count is a multiple of 16, which MD5_Transform
				// needs.
				uint[] words = new uint[totalLength / 4];
				int byteIndex = 0;
				int wordIndex = 0;
				while (byteIndex < totalLength)
				{
					words[wordIndex] = (uint)padded[byteIndex] | ((uint)padded[byteIndex + 1] << 8) | ((uint)padded[byteIndex + 2] << 16) | ((uint)padded[byteIndex + 3] << 24);
					wordIndex++;
					byteIndex += 4;
				}
				return words;
			}
			/// <summary>
			/// Must precede every MD5_Transform, since the static state would otherwise carry over
			/// from the previous digest.
			/// </summary>
			private static void MD5_Init()
			{
				A = 1732584193u;
				B = 4023233417u;
				C = 2562383102u;
				D = 271733878u;
			}
			/// <summary>
			/// Handles 16 words per block, and the ref target rotates a, d, c, b from step to step.
			/// The message index runs k in round one, (1+5k) mod 16 in round two, (5+3k) mod 16 in
			/// round three and 7k mod 16 in round four. For example, round two reads 1, 6, 11, 0
			/// and so on.
			/// </summary>
			private static uint[] MD5_Transform(uint[] x)
			{
				for (int i = 0; i < x.Length; i += 16)
				{
					uint aa = MD5.A;
					uint bb = MD5.B;
					uint cc = MD5.C;
					uint dd = MD5.D;
					MD5.FF(ref aa, bb, cc, dd, x[i], S11, 3614090360u);
					MD5.FF(ref dd, aa, bb, cc, x[i + 1], S12, 3905402710u);
					MD5.FF(ref cc, dd, aa, bb, x[i + 2], S13, 606105819u);
					MD5.FF(ref bb, cc, dd, aa, x[i + 3], S14, 3250441966u);
					MD5.FF(ref aa, bb, cc, dd, x[i + 4], S11, 4118548399u);
					MD5.FF(ref dd, aa, bb, cc, x[i + 5], S12, 1200080426u);
					MD5.FF(ref cc, dd, aa, bb, x[i + 6], S13, 2821735955u);
					MD5.FF(ref bb, cc, dd, aa, x[i + 7], S14, 4249261313u);
					MD5.FF(ref aa, bb, cc, dd, x[i + 8], S11, 1770035416u);
					MD5.FF(ref dd, aa, bb, cc, x[i + 9], S12, 2336552879u);
					MD5.FF(ref cc, dd, aa, bb, x[i + 10], S13, 4294925233u);
					MD5.FF(ref bb, cc, dd, aa, x[i + 11], S14, 2304563134u);
					MD5.FF(ref aa, bb, cc, dd, x[i + 12], S11, 1804603682u);
					MD5.FF(ref dd, aa, bb, cc, x[i + 13], S12, 4254626195u);
					MD5.FF(ref cc, dd, aa, bb, x[i + 14], S13, 2792965006u);
					MD5.FF(ref bb, cc, dd, aa, x[i + 15], S14, 1236535329u);
					MD5.GG(ref aa, bb, cc, dd, x[i + 1], S21, 4129170786u);
					MD5.GG(ref dd, aa, bb, cc, x[i + 6], S22, 3225465664u);
					MD5.GG(ref cc, dd, aa, bb, x[i + 11], S23, 643717713u);
					MD5.GG(ref bb, cc, dd, aa, x[i], S24, 3921069994u);
					MD5.GG(ref aa, bb, cc, dd, x[i + 5], S21, 3593408605u);
					MD5.GG(ref dd, aa, bb, cc, x[i + 10], S22, 38016083u);
					MD5.GG(ref cc, dd, aa, bb, x[i + 15], S23, 3634488961u);
					MD5.GG(ref bb, cc, dd, aa, x[i + 4], S24, 3889429448u);
					MD5.GG(ref aa, bb, cc, dd, x[i + 9], S21, 568446438u);
					MD5.GG(ref dd, aa, bb, cc, x[i + 14], S22, 3275163606u);
					MD5.GG(ref cc, dd, aa, bb, x[i + 3], S23, 4107603335u);
					MD5.GG(ref bb, cc, dd, aa, x[i + 8], S24, 1163531501u);
					MD5.GG(ref aa, bb, cc, dd, x[i + 13], S21, 2850285829u);
					MD5.GG(ref dd, aa, bb, cc, x[i + 2], S22, 4243563512u);
					MD5.GG(ref cc, dd, aa, bb, x[i + 7], S23, 1735328473u);
					MD5.GG(ref bb, cc, dd, aa, x[i + 12], S24, 2368359562u);
					MD5.HH(ref aa, bb, cc, dd, x[i + 5], S31, 4294588738u);
					MD5.HH(ref dd, aa, bb, cc, x[i + 8], S32, 2272392833u);
					MD5.HH(ref cc, dd, aa, bb, x[i + 11], S33, 1839030562u);
					MD5.HH(ref bb, cc, dd, aa, x[i + 14], S34, 4259657740u);
					MD5.HH(ref aa, bb, cc, dd, x[i + 1], S31, 2763975236u);
					MD5.HH(ref dd, aa, bb, cc, x[i + 4], S32, 1272893353u);
					MD5.HH(ref cc, dd, aa, bb, x[i + 7], S33, 4139469664u);
					MD5.HH(ref bb, cc, dd, aa, x[i + 10], S34, 3200236656u);
					MD5.HH(ref aa, bb, cc, dd, x[i + 13], S31, 681279174u);
					MD5.HH(ref dd, aa, bb, cc, x[i], S32, 3936430074u);
					MD5.HH(ref cc, dd, aa, bb, x[i + 3], S33, 3572445317u);
					MD5.HH(ref bb, cc, dd, aa, x[i + 6], S34, 76029189u);
					MD5.HH(ref aa, bb, cc, dd, x[i + 9], S31, 3654602809u);
					MD5.HH(ref dd, aa, bb, cc, x[i + 12], S32, 3873151461u);
					MD5.HH(ref cc, dd, aa, bb, x[i + 15], S33, 530742520u);
					MD5.HH(ref bb, cc, dd, aa, x[i + 2], S34, 3299628645u);
					MD5.II(ref aa, bb, cc, dd, x[i], S41, 4096336452u);
					MD5.II(ref dd, aa, bb, cc, x[i + 7], S42, 1126891415u);
					MD5.II(ref cc, dd, aa, bb, x[i + 14], S43, 2878612391u);
					MD5.II(ref bb, cc, dd, aa, x[i + 5], S44, 4237533241u);
					MD5.II(ref aa, bb, cc, dd, x[i + 12], S41, 1700485571u);
					MD5.II(ref dd, aa, bb, cc, x[i + 3], S42, 2399980690u);
					MD5.II(ref cc, dd, aa, bb, x[i + 10], S43, 4293915773u);
					MD5.II(ref bb, cc, dd, aa, x[i + 1], S44, 2240044497u);
					MD5.II(ref aa, bb, cc, dd, x[i + 8], S41, 1873313359u);
					MD5.II(ref dd, aa, bb, cc, x[i + 15], S42, 4264355552u);
					MD5.II(ref cc, dd, aa, bb, x[i + 6], S43, 2734768916u);
					MD5.II(ref bb, cc, dd, aa, x[i + 13], S44, 1309151649u);
					MD5.II(ref aa, bb, cc, dd, x[i + 4], S41, 4149444226u);
					MD5.II(ref dd, aa, bb, cc, x[i + 11], S42, 3174756917u);
					MD5.II(ref cc, dd, aa, bb, x[i + 2], S43, 718787259u);
					MD5.II(ref bb, cc, dd, aa, x[i + 9], S44, 3951481745u);
					// Adding the block's result to the state from the start of the block chains
					// the blocks together; the order of blocks therefore changes the digest.
					MD5.A += aa;
					MD5.B += bb;
					MD5.C += cc;
					MD5.D += dd;
				}
				// A new array is returned, so callers do not hold a reference to the static
				// fields.
				return new uint[]
				{
					MD5.A,
					MD5.B,
					MD5.C,
					MD5.D
				};
			}
			/// <summary>
			/// Each state word is written lowest byte first, in the order A, B, C, D, giving the
			/// 16-byte digest.
			/// </summary>
			public static byte[] MD5Array(byte[] input)
			{
				MD5.MD5_Init();
				uint[] state = MD5.MD5_Transform(MD5.MD5_Append(input));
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
			/// <summary>
			/// The whole file is read into memory in one buffer sized from the stream length, which
			/// is cast to int for the read.
			/// </summary>
			public static string MDFile(string fileName)
			{
				FileStream fileStream = File.Open(fileName, FileMode.Open, FileAccess.Read);
				byte[] data = new byte[fileStream.Length];
				fileStream.Read(data, 0, (int)fileStream.Length);
				byte[] hash = MD5.MD5Array(data);
				fileStream.Close();
				return MD5.ArrayToHexString(hash, false);
			}
			/// <summary>
			/// Each char is cast to a byte, keeping only its low 8 bits. For ASCII text this gives
			/// the same bytes as UTF-8, but characters above U+00FF lose their high byte.
			/// </summary>
			public static string MDString(string message)
			{
				char[] chars = message.ToCharArray();
				byte[] bytes = new byte[chars.Length];
				for (int i = 0; i < chars.Length; i++)
				{
					bytes[i] = (byte)chars[i];
				}
				byte[] hash = MD5.MD5Array(bytes);
				return MD5.ArrayToHexString(hash, false);
			}
			public static string Test(string message)
			{
				return "\r\nMD5 (" + message + ") = " + MD5.MDString(message);
			}
			/// <summary>
			/// Concatenates a labelled line for each fixed input, from the empty string up to an
			/// 80-character string that needs two blocks, so padding across block boundaries is
			/// exercised.
			/// </summary>
			public static string TestSuite()
			{
				return MD5.Test("") + MD5.Test("a") + MD5.Test("abc") + MD5.Test("message digest") + MD5.Test("abcdefghijklmnopqrstuvwxyz") + MD5.Test("ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789") + MD5.Test("12345678901234567890123456789012345678901234567890123456789012345678901234567890");
			}
		}
	}
}
