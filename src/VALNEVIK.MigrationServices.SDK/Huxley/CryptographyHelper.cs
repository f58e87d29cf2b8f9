using System.Security.Cryptography;

namespace VALNEVIK.Huxley.Utilities.Cryptography
{
    public static class CryptographyHelper
    {
        /// <summary>
        /// Computes the MD5 hash of count bytes of the buffer, starting at offset.
        /// </summary>
        public static byte[] GetMd5Hash(byte[] buffer, int offset, int count)
        {
            // A new MD5 instance per call, disposed at once, so no hash state is shared between
            // calls.
            using (var md5 = MD5.Create())
            {
                return md5.ComputeHash(buffer, offset, count);
            }
        }
    }
}
