using System;
using System.IO;
using System.Security.Cryptography;
using HybridStore.API;
using Pam.Archive;

namespace HybridStore.Server
{
    /// <summary>
    /// Helpers of the server and its locations: byte and flag tests, copying and checking data
    /// against its MD5 checksum, temporary file names.
    /// </summary>
    public static class ServerUtils
    {
        public static bool ArraysEqual(byte[] a, byte[] b) => Utils.ArraysEqual(a, b);

        /// <summary>
        /// Compares the first length bytes.
        /// </summary>
        public static bool ArraysEqual(byte[] a, byte[] b, int length) => Utils.ArraysEqual(a, b, length);

        public static bool IsFlagSet(int flags, HybridStoreOptions flag) => ((HybridStoreOptions)flags).HasFlag(flag);

        /// <summary>
        /// Copies src to its end into dst and returns the MD5 of the copied data; throws when it
        /// differs from expectedMd5 (if given) or the length from expectedSize (if above 0).
        /// </summary>
        public static Md5Value CopyWithCheck(Stream src, Stream dst, string expectedMd5, long expectedSize)
        {
            using (var md5 = MD5.Create())
            {
                var buffer = new byte[81920];
                long copied = 0;
                int read;
                while ((read = src.Read(buffer, 0, buffer.Length)) > 0)
                {
                    md5.TransformBlock(buffer, 0, read, null, 0);
                    dst.Write(buffer, 0, read);
                    copied += read;
                }
                md5.TransformFinalBlock(buffer, 0, 0);
                var result = new Md5Value(md5.Hash);
                if (!string.IsNullOrEmpty(expectedMd5) && result != new Md5Value(expectedMd5))
                    throw new HybridStoreException(HybridStoreStatus.CheckSumError, "The checksum of the data is '{0}', but should be '{1}'!", result.AsString, expectedMd5);
                if (expectedSize > 0 && copied != expectedSize)
                    throw new HybridStoreException(HybridStoreStatus.CheckSumError, "The size of the data is {0}, but should be {1}!", copied, expectedSize);
                return result;
            }
        }

        /// <summary>
        /// Reads the stream from its position to the end; throws when its MD5 differs from expected
        /// (if given).
        /// </summary>
        public static void CheckFile(Stream data, Md5Value expected)
        {
            var actual = Md5Value.CreateMD5(data, false);
            if (expected != null && actual != expected)
                throw new HybridStoreException(HybridStoreStatus.CheckSumError, "The checksum of the file is '{0}', but should be '{1}'!", actual.AsString, expected.AsString);
        }

        /// <summary>
        /// A new unique file name in dir, which is created if missing.
        /// </summary>
        public static string GetTempFile(string dir)
        {
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, Guid.NewGuid().ToString("N") + ".tmp");
        }

        /// <summary>
        /// Base64 that may lack its trailing '=' padding.
        /// </summary>
        public static byte[] FromBase64StringAutoPadding(string text) => Convert.FromBase64String(text.PadRight(text.Length + (4 - text.Length % 4) % 4, '='));

        public static string ToDisplayString(this DateTime date) => RetentionTime.ToDisplayString(date);
    }
}
