/*
 * Formats a byte count as short text in 1024-based units, keeping a leading minus for negative
 * counts.
 */
using System;
using System.Globalization;

namespace PRIRORA.UtilsLib.Strings
{
    public static class MemoryStrings
    {
        public static string GetSizeReadable(long bytes)
        {
            String negativePrefix = bytes < 0 ? "-" : "";
            // Math.Abs throws OverflowException for long.MinValue.
            bytes = Math.Abs(bytes);

            double readable;
            string suffix;

            #region if statements
            if (bytes >= 0x1000000000000000)
            {
                suffix = "EB";
                readable = bytes >> 50;
            }
            else if (bytes >= 0x4000000000000)
            {
                suffix = "PB";
                readable = bytes >> 40;
            }
            else if (bytes >= 0x10000000000)
            {
                suffix = "TB";
                readable = bytes >> 30;
            }
            else if (bytes >= 0x40000000)
            {
                suffix = "GB";
                readable = bytes >> 20;
            }
            else if (bytes >= 0x100000)
            {
                suffix = "MB";
                readable = bytes >> 10;
            }
            else if (bytes >= 0x400)
            {
                suffix = "KB";
                readable = bytes;
            }
            else
            {
                // Below 1024, the count is printed whole with a space; for example, -512 gives
                // "-512 B".
                return bytes.ToString(negativePrefix + "0 B", CultureInfo.InvariantCulture); // Byte Case 
            }
            #endregion
            // Each branch shifted by ten bits fewer than its unit, and this division supplies the
            // last ten. For example, 3,145,728 bytes becomes 3072, then 3, printed as "3MB", and
            // 1536 becomes "1.5KB".
            readable /= 1024;

            return negativePrefix + readable.ToString("0.###", CultureInfo.InvariantCulture) + suffix;
        }
    }
}
