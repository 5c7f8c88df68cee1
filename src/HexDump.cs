using System;
using System.Text;

namespace PRIRORA.UtilsLib
{
	public static class HexDump
	{
		/// <unittest>Utils/HexDumpTest.cs::TestHexDump()</unittest>
		public static string Dump(byte[] bytes, int bytesPerLine = 16, int? dumpLenth = null)
		{
			if (bytes == null)
				return "<null>";

			int bytesLength = bytes.Length;
			if (dumpLenth != null)
			{
				// A length beyond the array is clamped; zero or negative yields an empty string.
				bytesLength = (int)dumpLenth;
				if (bytesLength > bytes.Length)
					bytesLength = bytes.Length;
			}

			char[] HexChars = "0123456789ABCDEF".ToCharArray();

			int firstHexColumn = 11  // 8 characters for the address + 3 spaces
								   ;

			// For 16 bytes per line: 11 + 48 + 1 + 2 = 62, so the text column starts at 62 and a
			// line holds 78 characters plus the newline.
			int firstCharColumn = firstHexColumn
								  + bytesPerLine * 3       // 2 hex characters and 1 space per byte
								  + (bytesPerLine - 1) / 8  // extra space every 8 bytes
								  + 2
								  ;

			int lineLength = firstCharColumn
							 + bytesPerLine
							 + Environment.NewLine.Length; // line break: 1 or 2 characters, depending on the platform

			// One buffer is reused; separator spaces are never overwritten, only address, hex and
			// text positions.
			char[] line = (new String(' ', lineLength - Environment.NewLine.Length) + Environment.NewLine).ToCharArray();

			// bytesPerLine must be positive; zero divides by zero here.
			StringBuilder result = new StringBuilder((bytesLength + bytesPerLine - 1) / bytesPerLine * lineLength);

			for (int i = 0; i < bytesLength; i += bytesPerLine)    // i is the index into the input buffer
			{
				line[0] = HexChars[i >> 28 & 0xF];
				line[1] = HexChars[i >> 24 & 0xF];
				line[2] = HexChars[i >> 20 & 0xF];
				line[3] = HexChars[i >> 16 & 0xF];
				line[4] = HexChars[i >> 12 & 0xF];
				line[5] = HexChars[i >> 8 & 0xF];
				line[6] = HexChars[i >> 4 & 0xF];
				line[7] = HexChars[i >> 0 & 0xF];

				int hexColumn = firstHexColumn;
				int charColumn = firstCharColumn;

				for (int j = 0; j < bytesPerLine; j++)     // j is the index of each byte within the current line
				{
					if (j > 0 && (j & 7) == 0)             // whenever index j is greater than 0 and 8 bytes have been printed, add 1 to hexColumn
						hexColumn++;

					// Blanking is needed because the buffer still holds the previous line's bytes.
					if (i + j >= bytesLength)              // past the end of the data: blank out the hex and char columns
					{
						line[hexColumn] = ' ';
						line[hexColumn + 1] = ' ';
						line[charColumn] = ' ';
					}
					else
					{
						byte b = bytes[i + j];
						line[hexColumn] = HexChars[b >> 4 & 0xF];
						line[hexColumn + 1] = HexChars[b & 0xF];
						// Control bytes print as U+00B7; others map to the char with the same
						// code.
						line[charColumn] = (b < 32 ? (char)183 : (char)b);     // not exactly a '.'
					}

					hexColumn += 3;                        // 2 hex characters and 1 space
					charColumn++;
				}
				result.Append(line);
			}

			return result.ToString();
		}

		public static string Dump(uint[] ints, int bytesPerLine = 16, int? dumpLenth = null)
		{
			byte[] buffer = new byte[ints.Length * 4];
			// Bytes follow machine byte order, and dumpLenth counts bytes, not uints.
			Buffer.BlockCopy(ints, 0, buffer, 0, buffer.Length);
			return Dump(buffer, bytesPerLine, dumpLenth);
		}

		public static bool IsEmpty(uint[] ints)
		{
			foreach (var i in ints)
			{
				if (i != 0)
				{
					return false;
				}
			}
			return true;
		}
	}
}
