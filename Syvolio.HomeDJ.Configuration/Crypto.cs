using System;
using System.Security.Cryptography;
using System.Text;

namespace Syvolio.HomeDJ.Configuration
{
    /// <summary>
    /// Symmetric encryption shared by the home server, its workers, the configurator and the
    /// server they talk to: AES-256 (CBC, PKCS7 padding). Key and IV both derive from the key
    /// string, so the output holds no IV and one key string always gives the same bytes.
    /// </summary>
    public class Crypto
    {
        private readonly byte[] _key;
        private readonly byte[] _iv;

        public Crypto(string key)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(key);
            using (SHA256 sha = SHA256.Create())
                _key = sha.ComputeHash(bytes);
            using (MD5 md5 = MD5.Create())
                _iv = md5.ComputeHash(bytes);
        }

        private byte[] Transform(byte[] data, bool encrypt)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                using (ICryptoTransform t = encrypt ? aes.CreateEncryptor(_key, _iv) : aes.CreateDecryptor(_key, _iv))
                    return t.TransformFinalBlock(data, 0, data.Length);
            }
        }

        public byte[] Encrypt(byte[] data)
        {
            return Transform(data, true);
        }

        public byte[] Encrypt(string text)
        {
            return Encrypt(Encoding.UTF8.GetBytes(text));
        }

        public byte[] DecryptToByte(byte[] data)
        {
            return Transform(data, false);
        }

        public string EncryptToBase64(string text)
        {
            return Convert.ToBase64String(Encrypt(text));
        }

        public string DecryptFromBase64(string base64)
        {
            return Encoding.UTF8.GetString(DecryptToByte(Convert.FromBase64String(base64)));
        }

        public static string MachineName
        {
            get { return Environment.MachineName; }
        }

        /// <summary>
        /// File-name-safe MD5 of a value: base64 with each capital marked by "_" and lowered.
        /// </summary>
        public static string HashToFileName(string value)
        {
            string asciiValue;
            using (MD5 csp = MD5.Create())
                asciiValue = Convert.ToBase64String(csp.ComputeHash(Encoding.UTF8.GetBytes(value)));
            string hashString = string.Empty;
            foreach (char asciiValueChar in asciiValue)
                if (asciiValueChar >= 'A' && asciiValueChar <= 'Z')
                    hashString += "_" + asciiValueChar;
                else
                    hashString += asciiValueChar;
            return hashString.ToLower().Replace("=", "").Replace("\\", "").Replace("/", "").Replace("+", "_");
        }

        public static string HashToFileNameCI(string value)
        {
            return HashToFileName(value.ToLower());
        }

        /// <summary>
        /// Encoded (hashed, case-insensitive) name of a folder, with a numeric key of it.
        /// </summary>
        public static string GetFolderEncodedName(string folder, out long key)
        {
            using (MD5 md5 = MD5.Create())
                key = BitConverter.ToInt64(md5.ComputeHash(Encoding.UTF8.GetBytes(folder.ToLower())), 0);
            return HashToFileNameCI(folder);
        }
    }
}
