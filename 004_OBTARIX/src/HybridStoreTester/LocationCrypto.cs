using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace HybridStoreTester
{
    /// <summary>
    /// Reads the stored form of an encrypting location, as the server's
    /// HybridStore.Server.Encryption.Crypto writes it (that library is not built for .NET
    /// Framework): one byte 0 = no salt or 1 = a 16-byte salt follows, then AES-CBC with key and
    /// IV taken from PBKDF2-HMAC-SHA256 (10000 iterations) of the key and the salt.
    /// </summary>
    static class LocationCrypto
    {
        const int SaltSize = 16;
        const int Iterations = 10000;

        public static Stream CreateReadStream(string key, Stream source)
        {
            byte[] salt;
            switch (source.ReadByte())
            {
                case 0:
                    salt = new byte[0];
                    break;
                case 1:
                    salt = new byte[SaltSize];
                    if (source.Read(salt, 0, SaltSize) != SaltSize)
                        throw new CryptographicException("The stored data ends within the salt.");
                    break;
                default:
                    throw new CryptographicException("The stored data does not start with an encryption header.");
            }

            var derived = Pbkdf2(Encoding.UTF8.GetBytes(key), salt, 48);
            var aes = Aes.Create();
            aes.Key = derived.Take(32).ToArray();
            aes.IV = derived.Skip(32).ToArray();
            return new CryptoStream(source, aes.CreateDecryptor(), CryptoStreamMode.Read);
        }

        /// <summary>
        /// PBKDF2 (RFC 2898) with HMAC-SHA256; .NET Framework's Rfc2898DeriveBytes refuses the
        /// empty salt of the unsalted form.
        /// </summary>
        static byte[] Pbkdf2(byte[] password, byte[] salt, int length)
        {
            using var hmac = new HMACSHA256(password);
            var result = new byte[length];
            for (int block = 1, offset = 0; offset < length; block++, offset += hmac.HashSize / 8)
            {
                var u = hmac.ComputeHash(salt.Concat(new[] { (byte)(block >> 24), (byte)(block >> 16), (byte)(block >> 8), (byte)block }).ToArray());
                var t = (byte[])u.Clone();
                for (int i = 1; i < Iterations; i++)
                {
                    u = hmac.ComputeHash(u);
                    for (int j = 0; j < t.Length; j++)
                        t[j] ^= u[j];
                }
                Array.Copy(t, 0, result, offset, Math.Min(t.Length, length - offset));
            }
            return result;
        }
    }
}
