/*
 * Checks the text layout of HexDump. Each row holds an eight-digit hex offset, the bytes in hex
 * with an extra gap after the eighth, and a character column where control bytes show as a middle
 * dot. The tests also cover a custom length and row width, a null array, an array of uint and
 * IsEmpty.
 */
using System;
using System.Text;
using Xunit;

namespace PRIRORA.UtilsLib.Tests
{
    public class HexDumpTests
    {
        [Fact]
        public void DumpWritesOneRowPerSixteenBytesEachEndingInALineBreak()
        {
            var bytes = Encoding.ASCII.GetBytes("Hello, world! This is a hex dump test of 40 bytes.");

            // The 50 bytes fill rows of 16, 16, 16 and 2, and each row ends in a line break, so
            // splitting yields five parts with an empty last one.
            var rows = HexDump.Dump(bytes).Split(Environment.NewLine);

            Assert.Equal(5, rows.Length);
            Assert.Equal("00000000   48 65 6C 6C 6F 2C 20 77  6F 72 6C 64 21 20 54 68   Hello, world! Th", rows[0]);
            Assert.EndsWith("   is is a hex dump", rows[1]);
            // Offset 0x30 is byte 48. The two bytes leave 14 empty columns, which pad to 46 spaces
            // with the middle gap and the separator, and the character column is padded to 16.
            Assert.Equal("00000030   73 2E" + new string(' ', 46) + "s." + new string(' ', 14), rows[3]);
            Assert.Equal("", rows[4]);
        }

        [Fact]
        public void DumpHonoursLengthAndRowWidthAndMarksControlCharacters()
        {
            var dump = HexDump.Dump(new byte[] { 0x41, 0x01, 0x42, 0x43, 0x44 }, 4, 3);

            // Only three of the five bytes are dumped, in a row four bytes wide. Byte 01 shows as
            // a middle dot, and the empty fourth column pads both the hex and the characters.
            Assert.Equal("00000000   41 01 42      A\u00B7B " + Environment.NewLine, dump);
            Assert.Equal("<null>", HexDump.Dump((byte[])null));
            // The uint 1 is dumped lowest byte first.
            Assert.StartsWith("00000000   01 00 00 00 ", HexDump.Dump(new uint[] { 1 }));
            Assert.True(HexDump.IsEmpty(new uint[] { 0, 0 }));
            Assert.False(HexDump.IsEmpty(new uint[] { 0, 2 }));
        }
    }
}
