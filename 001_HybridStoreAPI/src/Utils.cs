/*
 * Converts objects to and from JSON and XML, searches byte arrays, compares arrays and formats
 * numbers in a radix. JSON text passes through Encoding.Default both ways, so ToJSON and FromJSON
 * pair up. Every XML read and write takes its serializer from Serialization.GetXmlSerializer with
 * the same fixed list of extra types, so stored data and its reader use one type set. Empty or
 * null input mostly yields null or an empty result instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Pam.Utils;

namespace HybridStore.API
{
    public static class Utils
    {
        private const string digits = "0123456789abcdefghijklmnopqrstuvwxyz";

        public static string ToJSON<T>(T obj) where T : class
        {
            // A null object gives the empty string, which FromJSON maps back to null.
            if (obj == null)
                return "";

            var serializer = new DataContractJsonSerializer(typeof(T));
            using var ms = new MemoryStream();
            serializer.WriteObject(ms, obj);
            return Encoding.Default.GetString(ms.ToArray());
        }

        public static T? FromJSON<T>(string data) where T : class
        {
            if (string.IsNullOrEmpty(data))
                return null;

            var serializer = new DataContractJsonSerializer(typeof(T));
            using var ms = new MemoryStream(Encoding.Default.GetBytes(data));
            return serializer.ReadObject(ms) as T;
        }

        /// <summary>
        /// Returns true if running on Windows
        /// </summary>
        [System.Runtime.Versioning.SupportedOSPlatformGuard("windows")]
        public static bool IsWindows => RuntimeInformation.IsOSPlatform(OSPlatform.Windows);

        /// <summary>
        /// The types must not to be changed/added or removed!!!
        /// </summary>
        private static Type[] XmlSerializerExtraTypes()
        {
            // Every XML method in this class passes this list, so a change alters both how data is
            // written and how stored data is read back.
            return new List<Type>(new[] {
                typeof(DateTime[]),
                typeof(string[]),
                typeof(long[]),
                typeof(int[]),
                typeof(decimal[]),
                typeof(DateTime),
                typeof(string),
                typeof(long),
                typeof(int),
                typeof(decimal)
            }).ToArray();
        }

        public static T ReadXmlForStore<T>(string storeName, byte[] data) where T: class
        {
            try
            {
                var settings = ReadXmlData<T>(data);
                if (settings == null)
                    throw new ArgumentException(string.Format("Unable to init the store {0}, the settings are empty.", storeName));

                return settings;
            }
            catch (Exception ex)
            {
                // Every failure, including the empty-settings error thrown just above, is
                // rewrapped as a new ArgumentException naming the store, with the original kept as
                // the inner exception.
                throw new ArgumentException(string.Format("Unable to init the store {0}, the settings are invalid. {1}", storeName, ex.Message), ex);
            }
        }

        public static T? ReadXmlData<T>(this byte[] data) where T : class
        {
            // Empty input returns null without deserializing; ReadXmlForStore turns that null into
            // an error.
            if (data == null || data.Length == 0)
                return null;

            var serializerThisT = Serialization.GetXmlSerializer<T>(XmlSerializerExtraTypes());
            using var ms = new MemoryStream(data, writable: false);
            return (T)serializerThisT.Deserialize(ms);
        }

        public static T? ReadXmlDataFromFile<T>(string filePath) where T : class
        {
            if (string.IsNullOrEmpty(filePath))
                return null;

            // A missing file returns null like an empty path, so callers must handle null instead
            // of catching a file exception.
            if (!File.Exists(filePath))
                return null;

            var data = File.ReadAllBytes(filePath);
            return ReadXmlData<T>(data);
        }
        
        [return: NotNullIfNotNull("data")]
        public static byte[]? WriteXmlData<T>(this T data) where T : class
        {
            if (data == null)
                return null;

            var serializerThisT = Serialization.GetXmlSerializer<T>(XmlSerializerExtraTypes());
            using var ms = new MemoryStream();
            serializerThisT.Serialize(ms, data);
            return ms.ToArray();
        }

        public static void WriteXmlDataToFile<T>(string fullPath, T data) where T: class
        {
            if (data == null)
                return;

            var dir = Path.GetDirectoryName(fullPath) ?? string.Empty;
            // A bare file name has no directory part, so nothing is created and the file goes to
            // the current directory.
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            var xml = WriteXmlData(data) ?? new byte[0];
            File.WriteAllBytes(fullPath, xml);
        }

        /// <summary>
        /// Serializes an object into string using Xml serializer.
        /// </summary>
        /// <exception cref="Exception">Throws an exception on serializing failure.</exception>
        /// <typeparam name="T">Any class with the XML serialize attribute defined.</typeparam>
        /// <param name="data">Data object of type <typeparamref name="T"/></param>
        /// <returns>Returns the string with serialized representation of <typeparamref name="T"/> <paramref name="data"/> object or NULL if <paramref name="data"/> object is null.</returns>
        public static string? WriteXmlDataString<T>(T data) where T : class
        {
            if (data == null)
                return null;

            var serializerThisT = Serialization.GetXmlSerializer<T>(XmlSerializerExtraTypes());
            using var ms = new MemoryStream();
            serializerThisT.Serialize(ms, data);
            return Encoding.Default.GetString(ms.ToArray());
        }

        public static int FindBytes(byte[] data, string searchAsUtf8, int start = 0)
        {
            byte[] searchBytes = System.Text.Encoding.UTF8.GetBytes(searchAsUtf8);
            return FindBytes(data, searchBytes, start);
        }

        public static int FindBytes(byte[] data, byte[] searchBytes, int start = 0)
        {
            if (data == null || data.Length == 0)
                throw new ArgumentException("Data is null or empty!", "byte[] data");
            if (searchBytes == null || searchBytes.Length == 0)
                throw new ArgumentException("SearchBytes is null or empty!", "byte[] searchBytes");

            // Returns early when fewer bytes remain after start than the pattern holds.
            if (data.Length - start < searchBytes.Length)
                return -1;
            
            // Scans each start position up to the last one where the pattern still fits, checking
            // the first byte before the rest; for data "abcabd" and pattern "abd", position 0
            // fails at the third byte and position 3 matches, so 3 is returned.
            for (int d = start; d <= data.Length - searchBytes.Length; d++)
            {
                if (data[d] == searchBytes[0])
                {
                    bool found = true;
                    for (int s = 1; s <= searchBytes.Length - 1; s++)
                    {
                        if (data[d + s] != searchBytes[s])
                        {
                            found = false;
                            break;
                        }
                    }

                    if (found == true)
                        return d;
                }
            }

            return -1;
        }

        public static bool ArraysEqual<T>(T[]? a, T[]? b, int maxLen = -1) where T: IComparable<T>
        {
            // The same reference, including both null, counts as equal.
            if (a == b)
                return true;
            if (a == null || b == null)
                return false;
            // With maxLen set, only the first maxLen elements are compared and both arrays must be
            // at least that long: lengths 5 and 3 with maxLen 3 compare three elements, maxLen 4
            // returns false.
            if (maxLen >= 0)
            {
                if (a.Length < maxLen)
                    return false;
                if (b.Length < maxLen)
                    return false;
            }
            else
            {
                if (a.Length != b.Length)
                    return false;
                maxLen = a.Length;
            }

            var spanA = new ReadOnlySpan<T>(a, 0, maxLen);
            var spanB = new ReadOnlySpan<T>(b, 0, maxLen);
            return spanA.SequenceCompareTo(spanB) == 0;
        }
        
        public static string NumberToString(long decimalNumber, int length, int radix)
        {
            // The limit is the 36 characters in digits.
            if (radix < 2 || radix > digits.Length)
                throw new ArgumentException("The radix must be >= 2 and <= " + digits.Length.ToString());

            // Zero is padded to length, so length 0 gives an empty string.
            if (decimalNumber == 0)
                return new string('0', length);

            char[] numBuf = new char[64];
            int index = numBuf.Length - 1;
            long quotient = Math.Abs(decimalNumber);
            // Digits come out least significant first and fill the buffer from its end; 64 slots
            // hold the longest base-2 form of a long. For 255 in radix 16, the remainders 15 and
            // 15 write "ff".
            for (; quotient != 0; quotient /= radix)
            {
                int remainder = (int)(quotient % radix);
                numBuf[index--] = digits[remainder];
            }
            int charsWritten = numBuf.Length - index - 1;
            // Padding only widens the result; a number with more digits than length is never cut.
            // For 255, radix 16, length 4, two zeros make "00ff".
            if (charsWritten < length)
            {
                for (int add = charsWritten; add < length; add++)
                {
                    numBuf[numBuf.Length - add - 1] = '0';
                }
                index -= (length - charsWritten);
                charsWritten = length;
            }

            var result = new string(numBuf, index + 1, numBuf.Length - index - 1);
            // The sign is added after padding and not counted in length, so -255 with length 4 and
            // radix 16 gives "-00ff".
            if (decimalNumber < 0)
                result = "-" + result;
            return result;
        }
    }
}
