using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;

namespace HybridStore.Server.Encryption
{
    /// <summary>
    /// AES streams for the content a location stores. The stored form starts with one byte that
    /// says whether a salt follows: 0 = no salt (key and IV derive from the key alone, so equal
    /// content gives equal stored bytes), 1 = a random 16-byte salt follows, from which key and IV
    /// derive together with the key. Reading therefore needs no salt flag.
    /// </summary>
    public static class Crypto
    {
        private const byte NoSalt = 0;
        private const byte Salted = 1;
        private const int SaltSize = 16;
        private const int Iterations = 10000;

        public static Stream CreateCryptoStreamAESWrite(string key, Stream target, bool withSalt)
        {
            byte[] salt = withSalt ? RandomNumberGenerator.GetBytes(SaltSize) : Array.Empty<byte>();
            target.WriteByte(withSalt ? Salted : NoSalt);
            target.Write(salt, 0, salt.Length);
            return new CryptoStream(target, CreateAes(key, salt).CreateEncryptor(), CryptoStreamMode.Write);
        }

        public static Stream CreateCryptoStreamAESRead(string key, Stream source)
        {
            byte[] salt;
            switch (source.ReadByte())
            {
                case NoSalt:
                    salt = Array.Empty<byte>();
                    break;
                case Salted:
                    salt = new byte[SaltSize];
                    source.ReadExactly(salt, 0, SaltSize);
                    break;
                default:
                    throw new CryptographicException("The stored data does not start with an encryption header.");
            }
            return new CryptoStream(source, CreateAes(key, salt).CreateDecryptor(), CryptoStreamMode.Read);
        }

        /// <summary>
        /// Writes the last block of an encrypting stream, or the last block and trailer of a GZip
        /// stream, which GZip writes only when it is disposed (the locations create it with
        /// leaveOpen, so the target stays open).
        /// </summary>
        public static void FinalFlushStream(Stream stream)
        {
            switch (stream)
            {
                case CryptoStream crypto:
                    if (!crypto.HasFlushedFinalBlock)
                        crypto.FlushFinalBlock();
                    break;
                case GZipStream gzip:
                    gzip.Dispose();
                    break;
                default:
                    stream.Flush();
                    break;
            }
        }

        private static Aes CreateAes(string key, byte[] salt)
        {
            byte[] derived = Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(key), salt, Iterations, HashAlgorithmName.SHA256, 48);
            var aes = Aes.Create();
            aes.Key = derived.AsSpan(0, 32).ToArray();
            aes.IV = derived.AsSpan(32, 16).ToArray();
            return aes;
        }
    }
}
