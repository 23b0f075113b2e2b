// Stand-in for the outside library's MD5 checksum value (Pam.Archive / Nornenia.Archive): a 16-byte
// MD5 hash with its upper-case hex and binary forms.
using System;
using System.IO;
using System.Security.Cryptography;

namespace Pam.Archive
{
    public class Md5Value : IEquatable<Md5Value>
    {
        private readonly byte[] value;

        public Md5Value(byte[] value)
        {
            if (value == null || value.Length != 16)
                throw new ArgumentException("An MD5 value has 16 bytes.", nameof(value));
            this.value = (byte[])value.Clone();
        }

        /// <summary>Takes the 32 hex digits of an MD5 value, in either case.</summary>
        public Md5Value(string hex) : this(FromHex(hex))
        {
        }

        public byte[] AsBinary => (byte[])value.Clone();

        public string AsString => BitConverter.ToString(value).Replace("-", "");

        /// <summary>Hashes the whole stream from its start and rewinds it afterwards.</summary>
        public static Md5Value CreateMD5(Stream stream) => CreateMD5(stream, true);

        /// <summary>With fromStart the stream is hashed from position 0 and rewound afterwards;
        /// without it the stream is read from where it stands and never seeked.</summary>
        public static Md5Value CreateMD5(Stream stream, bool fromStart)
        {
            if (fromStart) stream.Position = 0;
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(stream);
                if (fromStart) stream.Position = 0;
                return new Md5Value(hash);
            }
        }

        private static byte[] FromHex(string hex)
        {
            if (hex == null || hex.Length != 32)
                throw new FormatException($"'{hex}' is no MD5 value of 32 hex digits.");
            var result = new byte[16];
            for (int i = 0; i < 16; i++)
                result[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            return result;
        }

        public bool Equals(Md5Value other)
        {
            if (other is null) return false;
            for (int i = 0; i < 16; i++)
                if (value[i] != other.value[i]) return false;
            return true;
        }

        public override bool Equals(object obj) => Equals(obj as Md5Value);

        public override int GetHashCode() => BitConverter.ToInt32(value, 0);

        public override string ToString() => AsString;

        public static bool operator ==(Md5Value left, Md5Value right) => left is null ? right is null : left.Equals(right);

        public static bool operator !=(Md5Value left, Md5Value right) => !(left == right);

        public static implicit operator string(Md5Value md5) => md5?.AsString;

        public static explicit operator Md5Value(string hex) => hex == null ? null : new Md5Value(hex);
    }
}
