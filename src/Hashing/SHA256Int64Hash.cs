using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace PRIRORA.UtilsLib.Hashing
{
    /// <summary>
    /// Reduces SHA-256 of the UTF-16 string to a long. The instance holds one provider and is not
    /// safe for concurrent calls; the static method creates a provider per call.
    /// </summary>
    public class SHA256Int64Hash : IDisposable
    {
        private readonly SHA256 m_serviceProvider = new SHA256CryptoServiceProvider();

        public long GetInt64HashCode(string strText)
        {
            return GetIntHash(strText, m_serviceProvider);
        }

        public static long GetInt64HashCodeUtil(string strText)
        {
            using (var provider = new SHA256CryptoServiceProvider())
            {
                return GetIntHash(strText, provider);
            }
        }

        private static long GetIntHash(string strText, SHA256 provider)
        {
            long retIntHash = 0;

            // Null and empty strings both hash to 0.
            if (strText != null && strText.Length > 0)
            {
                //Call Text Encoding to convert the string text into a byte array
                var arrData = Encoding.Unicode.GetBytes(strText);

                //Initialize the hashing process by chunking up the string into a 256-bit
                //hashed message digest so the we can quickly compare different digest
                //values, this way we can determine if two strings are identical or not.
                //If two digests are identical then the strings are the same.
                var hashText = provider.ComputeHash(arrData);

                //XOR the 32 bytes of the 256-bit hash into 4 64-bit longs (3rd Party tool, TextUtility.cs)
                retIntHash = new[] {0, 8, 16, 24}.Select(i => BitConverter.ToInt64(hashText, i))
                    .Aggregate((x, y) => x ^ y);
            }

            return retIntHash;
        }

        protected virtual void Dispose(bool canDisposeManagedResources)
        {
            if (canDisposeManagedResources)
            {
                m_serviceProvider?.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
