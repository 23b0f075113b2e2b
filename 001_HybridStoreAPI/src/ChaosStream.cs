/*
 * Builds in-memory byte streams filled with random bytes, random printable ASCII text or a
 * repeated pattern. Callers can then stamp ASCII text at the current position, the end or a chosen
 * offset, and read bytes back. An MD5 digest of the whole content is computed on demand and
 * cached. The overridden Write, WriteByte and SetLength clear that cache, so the next read of
 * Md5Hash recomputes it.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Security.Cryptography;

namespace HybridStore.API
{
    public class ChaosStream : MemoryStream
    {
        /// <summary>
        /// Cached digest; null means it is not yet computed or the content has changed since.
        /// </summary>
        private byte[] md5Hash = null;

        public ChaosStream(int size) : this(size, false) { }

        /// <summary>
        /// Field initializers run before any constructor body, so the unseeded constructors use
        /// this generator and the seeded one replaces it.
        /// </summary>
        private Random random = new Random();

        public ChaosStream(int size, bool asciiOnly) : base(size)
        {
            // The capacity passed to the base constructor sizes the buffer that GetBuffer fills
            // below, and SetLength makes Length match it.
            SetLength(size);
            if (asciiOnly)
            {
                var bytes = base.GetBuffer();
                for (int i = 0; i < size; i++)
                {
                    // Every 180-byte line starts with CR LF. For size 400, bytes 0-1, 180-181 and
                    // 360-361 are CR LF, and the rest are random characters from space through
                    // 0x7D, because the upper bound of Random.Next is exclusive.
                    var m = i % 180;
                    if (m == 0)
                    {
                        bytes[i] = (byte)'\r';
                    }
                    else if (m == 1)
                    {
                        bytes[i] = (byte)'\n';
                    }
                    else
                    {
                        bytes[i] = (byte)random.Next(0x20, 0x7E);
                    }
                }
            }
            else
            {
                random.NextBytes(base.GetBuffer());
            }
        }

        public ChaosStream(int size, byte[] data)
        {
            // Appends whole copies of data until size is reached, then trims the overshoot: a
            // 4-byte pattern for size 10 writes 12 bytes and cuts them to 10.
            while (this.Length < size)
                this.Write(data, 0, data.Length);
            this.SetLength(size);
        }

        public ChaosStream(int size, int randomSeed, bool asciiOnly) : base(size)
        {
            // A fixed seed gives the same content on every run; this variant inserts no line
            // breaks.
            random = new Random(randomSeed);
            SetLength(size);
            if (asciiOnly)
            {
                var bytes = base.GetBuffer();
                for (int i = 0; i < size; i++)
                {
                    bytes[i] = (byte)random.Next(0x20, 0x7E);
                }
            }
            else
            {
                random.NextBytes(base.GetBuffer());
            }
        }

        public void WriteAscii(string text)
        {
            var data = Encoding.ASCII.GetBytes(text);
            this.Write(data, 0, data.Length);
        }

        public void WriteAsciiAtEnd(string text)
        {
            var data = Encoding.ASCII.GetBytes(text);
            // Overwrites the tail in place, so Length is unchanged: on a 100-byte stream, "END"
            // lands on bytes 97-99 and Position ends at 100.
            this.Seek(-1 * data.Length, SeekOrigin.End);
            this.Write(data, 0, data.Length);
        }

        public void WriteAsciiAtPos(string text, long position)
        {
            var lastPos = Position;
            Position = position;
            this.WriteAscii(text);
            Position = lastPos;
        }


        public override void Write(byte[] buffer, int offset, int count)
        {
            md5Hash = null;
            base.Write(buffer, offset, count);
        }

        public override void SetLength(long value)
        {
            md5Hash = null;
            base.SetLength(value);
        }

        public override void WriteByte(byte value)
        {
            md5Hash = null;
            base.WriteByte(value);
        }

        public byte[] ReadBytes(int count)
        {
            byte[] data = new byte[count];
            // Read returns fewer bytes near the end of the stream, so the array is trimmed to what
            // was read; at the end it comes back empty.
            int readed = this.Read(data, 0, count);
            if (readed != count)
                Array.Resize<byte>(ref data, readed);
            return data;
        }

        private string GetAsciiString()
        {
            byte[] data = this.ToArray();
            return Encoding.ASCII.GetString(data);
        }

        public byte[] Md5Hash
        {
            get
            {
                if (md5Hash == null)
                {
                    using MD5 md5 = MD5.Create();
                    // The hash always covers the whole stream. Computing it leaves Position at 0,
                    // not where the caller had it, while returning a cached hash leaves Position
                    // alone.
                    Position = 0;
                    md5Hash = md5.ComputeHash(this);
                    Position = 0;
                }

                return md5Hash;
            }
        }

        public string Md5HashString => ToHexString(Md5Hash);

        public static string ToHexString(byte[] data)
        {
            // Gives two uppercase hex digits per byte, so {0x0A, 0xFF} gives "0AFF".
            if (data == null || data.Length == 0) return string.Empty;
            
            var sb = new StringBuilder(data.Length * 2);
            for (var i = 0; i < data.Length; i++)
                sb.Append(data[i].ToString("X2"));
            return sb.ToString();
        }
    }
}
