using System;
using System.Linq;
using System.Text;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Converts integers to byte collections and copies them into provided
    /// destination buffers, and back.
    /// </summary>
    public static class IntegerBufferCopy
    {
        /// <summary>
        /// Converts a number of the respective type and copies
        /// it into the target buffer.
        /// </summary>
        /// <param name="source">Source number.</param>
        /// <param name="destination">Destination byte array.</param>
        /// <param name="offset">Starting offset.</param>
        public static void CopyToByteArray(uint source, byte[] destination, int offset)
        {
            // Bytes are always written least significant first, whatever the host byte order; the
            // Reverse turns big-endian host output into that layout. Example: 0x12345678 at offset
            // 4 writes 78 56 34 12 into destination[4..7].
            var tempBuffer = BitConverter.GetBytes(source);
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(tempBuffer);
            }
            // destination needs offset + 4 bytes. A shorter array throws IndexOutOfRangeException
            // after the bytes that did fit have been written.
            int lengthCopied = 4;
            for (int byteIndex = 0; byteIndex < lengthCopied; byteIndex++)
            {
                destination[offset + byteIndex] = tempBuffer[byteIndex];
            }
        }

        public static void CopyToByteArray(long source, byte[] destination, int offset)
        {
            var tempBuffer = BitConverter.GetBytes(source);
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(tempBuffer);
            }
            // Same little-endian layout over 8 bytes; for example, 1 becomes 01 followed by seven
            // 00 bytes.
            int lengthCopied = 8;
            for (int byteIndex = 0; byteIndex < lengthCopied; byteIndex++)
            {
                destination[offset + byteIndex] = tempBuffer[byteIndex];
            }
        }

        public static void CopyToByteArray(ushort source, byte[] destination, int offset)
        {
            var tempBuffer = BitConverter.GetBytes(source);
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(tempBuffer);
            }
            // Two bytes: 0x1234 is written as 34 12.
            int lengthCopied = 2;
            for (int byteIndex = 0; byteIndex < lengthCopied; byteIndex++)
            {
                destination[offset + byteIndex] = tempBuffer[byteIndex];
            }

        }

        public static long CopyInt64FromByteArray(byte[] source, int offset)
        {
            var destination = new byte[8];
            // Reads the 8-byte little-endian layout written by CopyToByteArray(long). Fewer than 8
            // bytes after offset makes Array.Copy throw ArgumentException.
            Array.Copy(source, offset, destination, 0, 8);
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(destination);
            }
            return BitConverter.ToInt64(destination, 0);
        }

        /// <summary>
        /// Parses a number and converts it from an array of bytes.
        /// </summary>
        /// <param name="source">Source byte array.</param>
        /// <param name="offset">Starting offset in the array.</param>
        /// <returns>Converted number.</returns>
        public static ushort CopyUInt16FromByteArray(byte[] source, int offset)
        {
            var destination = new byte[2];
            // Inverse of CopyToByteArray(ushort): bytes 34 12 give 0x1234.
            Array.Copy(source, offset, destination, 0, 2);
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(destination);
            }

            return BitConverter.ToUInt16(destination, 0);
        }

        /// <summary>
        /// Parses a number and converts it from an array of bytes.
        /// </summary>
        /// <param name="source">Source byte array.</param>
        /// <param name="offset">Starting offset in the array.</param>
        /// <returns>Converted number.</returns>
        public static uint CopyUInt32FromByteArray(byte[] source, int offset)
        {
            var destination = new byte[4];
            // Inverse of CopyToByteArray(uint); the bytes are copied out so the conversion does
            // not depend on the caller's offset.
            Array.Copy(source, offset, destination, 0, 4);
            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(destination);
            }
            return BitConverter.ToUInt32(destination, 0);
        }
    }
}
