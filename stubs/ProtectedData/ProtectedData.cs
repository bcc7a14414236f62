// Stands in for Windows DPAPI, System.Security.Cryptography.ProtectedData (and DataProtectionScope).
// DPAPI does not work for .NET on Linux, and what Mono protects cannot be read by a .NET process. This one
// encrypts with AES-256-CBC and authenticates with HMAC-SHA256 (the entropy included), using a random key made
// once and kept in Databases/settings.key beside the databases, so the configurator (Mono) and the workers (.NET)
// read each other's protected settings. The scope is not used: the key is machine-wide, like LocalMachine.
using System.Security.Cryptography;

namespace Privelix.LocalStorage;

internal enum DataProtectionScope { CurrentUser = 0, LocalMachine = 1 }

internal static class ProtectedData
{
    // Read on each call: the Databases folder follows the installation root.
    private static byte[] LoadKey()
    {
        string path = Path.Combine(LocalDatabase.DirectoryPath, "settings.key");
        if (!File.Exists(path))
        {
            Directory.CreateDirectory(LocalDatabase.DirectoryPath);
            string temp = path + "." + Guid.NewGuid().ToString("N");
            byte[] created = new byte[64];
            using (var random = RandomNumberGenerator.Create()) random.GetBytes(created);
            File.WriteAllBytes(temp, created);
            try { File.Move(temp, path); }
            catch (IOException) when (File.Exists(path)) { File.Delete(temp); }
        }
        byte[] value = File.ReadAllBytes(path);
        if (value.Length != 64) throw new CryptographicException("The settings key file is damaged: " + path);
        return value;
    }

    private static byte[] Mac(byte[] key, byte[]? entropy, byte[] data, int count)
    {
        using var hmac = new HMACSHA256(key.Skip(32).ToArray());
        byte[] extra = entropy ?? [];
        hmac.TransformBlock(extra, 0, extra.Length, null, 0);
        hmac.TransformFinalBlock(data, 0, count);
        return hmac.Hash!;
    }

    public static byte[] Protect(byte[] userData, byte[]? optionalEntropy, DataProtectionScope scope)
    {
        byte[] key = LoadKey();
        using var aes = Aes.Create();
        aes.Key = key.Take(32).ToArray();
        aes.GenerateIV();
        using var encryptor = aes.CreateEncryptor();
        byte[] cipher = encryptor.TransformFinalBlock(userData, 0, userData.Length);
        byte[] result = new byte[16 + cipher.Length + 32];
        aes.IV.CopyTo(result, 0);
        cipher.CopyTo(result, 16);
        Mac(key, optionalEntropy, result, 16 + cipher.Length).CopyTo(result, 16 + cipher.Length);
        return result;
    }

    public static byte[] Unprotect(byte[] encryptedData, byte[]? optionalEntropy, DataProtectionScope scope)
    {
        int length = encryptedData.Length - 32;
        if (length < 32) throw new CryptographicException("The protected data is invalid.");
        byte[] key = LoadKey();
        byte[] mac = Mac(key, optionalEntropy, encryptedData, length);
        int difference = 0;
        for (int index = 0; index < 32; index++) difference |= mac[index] ^ encryptedData[length + index];
        if (difference != 0) throw new CryptographicException("The protected data is invalid or was protected with another key.");
        using var aes = Aes.Create();
        aes.Key = key.Take(32).ToArray();
        aes.IV = encryptedData.Take(16).ToArray();
        using var decryptor = aes.CreateDecryptor();
        return decryptor.TransformFinalBlock(encryptedData, 16, length - 16);
    }
}
