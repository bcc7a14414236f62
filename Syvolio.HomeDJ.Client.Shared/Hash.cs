/*
 * Gives the SHA-256 digest, always 32 bytes, of a byte array, using a new hasher for each call.
 */
using System.Security.Cryptography;

namespace Syvolio.HomeDJ.Client.Shared
{
    public static class Hash
    {
        /// <summary>SHA-256 of the data.</summary>
        public static byte[] ComputeHash(byte[] data)
        {
            using (var sha = SHA256.Create())
                return sha.ComputeHash(data);
        }
    }
}
