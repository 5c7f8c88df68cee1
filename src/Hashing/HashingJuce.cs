/*
 * Hashes a string by folding each UTF-16 char into a 64-bit polynomial with multiplier 101.
 */
namespace PRIRORA.UtilsLib.Hashing
{
    public static class HashingJuce
    {
        public static long GetJuceHash(string str)
        {
            long hash = 0;
            foreach (var c in str)
            {
                hash = 101 * hash + c;
            }

            return hash;
        }
    }
}
