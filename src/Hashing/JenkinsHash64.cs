/*
 * Computes a 64-bit Jenkins-style hash over three 32-bit registers. A first round seeds the
 * registers from the first two chars of regularity, from regular and from index. The name is then
 * read as UTF-16 code units packed two per uint, twelve bytes per round, and a tail switch handles
 * what is left. The result puts c in the low half and b in the high half.
 */
using System;

namespace PRIRORA.UtilsLib.Hashing
{
    public static class JenkinsHash64
    {
        //Adaptation of http://code.google.com/p/packrat/source/browse/trunk/file/Sources/RawPrj/DataFile/DataFileCommon.cs#72
        //for think cycle
        public static ulong Calculate(string name, string regularity, int regular, int index)
        {
            uint a, b;
            a = b = 0x9e3779b9;
            var c = 0xDEADBEEF;

            var charIndex = 0;

            // Only regularity[0] and regularity[1] are read, in that order, into the low and high
            // 16 bits, so regularity needs at least two chars or indexing throws.
            a += regularity[charIndex++] | (uint) regularity[charIndex] << 16;
            c += (uint) regular;
            b += (uint) index;

            Mix(ref a, ref b, ref c);

            // The length is counted in bytes, two per char. For example, a 7-char name is 14
            // bytes: one 12-byte round of six chars, with 2 bytes left for the tail.
            var length = name.Length * 2;
            var remainingLength = length;

            charIndex = 0;
            while (remainingLength >= 12)
            {
                a += name[charIndex++] | (uint) name[charIndex++] << 16;
                b += name[charIndex++] | (uint) name[charIndex++] << 16;
                c += name[charIndex++] | (uint) name[charIndex++] << 16;
                Mix(ref a, ref b, ref c);
                remainingLength -= 12;
            }

            // The total byte length is mixed into c before the tail is added.
            c += (uint) length;

            // The remainder is always even and below 12, so only cases 0 to 10 occur. Each case
            // jumps to case 0 for a single final Mix, and an empty name goes straight there.
            switch (remainingLength)
            {
                case 10:
                    a += name[charIndex++] | (uint) name[charIndex++] << 16;
                    b += name[charIndex++] | (uint) name[charIndex++] << 16;
                    // The last char of a 10-byte tail is shifted left 8 bits, which leaves c's low
                    // byte to the length added above.
                    c += (uint) name[charIndex] << 8;
                    goto case 0;
                case 8:
                    a += name[charIndex++] | (uint) name[charIndex++] << 16;
                    b += name[charIndex++] | (uint) name[charIndex] << 16;
                    goto case 0;
                case 6:
                    a += name[charIndex++] | (uint) name[charIndex++] << 16;
                    b += name[charIndex];
                    goto case 0;
                case 4:
                    a += name[charIndex++] | (uint) name[charIndex] << 16;
                    goto case 0;
                case 2:
                    a += name[charIndex];
                    goto case 0;
                case 0:
                    Mix(ref a, ref b, ref c);
                    break;
                default:
                    throw new InvalidOperationException("Unhandled remainder.");
            }

            unchecked
            {
                // c supplies bits 0 to 31 and b bits 32 to 63, and a is dropped.
                return c | (ulong) b << 32;
            }
        }

        /// <summary>
        /// Scrambles a, b and c in place through nine subtract, subtract and xor-shift steps. Their
        /// order matters because each step reads registers that were just updated.
        /// </summary>
        private static void Mix(ref uint a, ref uint b, ref uint c)
        {
            a -= b;
            a -= c;
            a ^= c >> 13;
            b -= c;
            b -= a;
            b ^= a << 8;
            c -= a;
            c -= b;
            c ^= b >> 13;
            a -= b;
            a -= c;
            a ^= c >> 12;
            b -= c;
            b -= a;
            b ^= a << 16;
            c -= a;
            c -= b;
            c ^= b >> 5;
            a -= b;
            a -= c;
            a ^= c >> 3;
            b -= c;
            b -= a;
            b ^= a << 10;
            c -= a;
            c -= b;
            c ^= b >> 15;
        }
    }
}
