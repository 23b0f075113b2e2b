// Stand-in for the outside library's MD5-calculating write stream (Pam.Archive / Nornenia.Archive):
// passes writes on to an inner stream and hashes them on the way.
using System;
using System.IO;
using System.Security.Cryptography;

namespace Pam.Archive
{
    public class Md5CalculatingWriteStream : Stream
    {
        private readonly MD5 md5 = MD5.Create();
        private readonly bool deleteable;
        private Stream inner;
        private Md5Value hash;

        /// <summary>A deleteable wrapper may be disposed (as a wrapping stream does when it is
        /// disposed) without closing the inner stream, which Detach then hands on; otherwise
        /// disposing closes the inner stream too.</summary>
        public Md5CalculatingWriteStream(Stream inner, bool deleteable)
        {
            this.inner = inner;
            this.deleteable = deleteable;
        }

        private Md5Value Finish()
        {
            if (hash == null)
            {
                md5.TransformFinalBlock(Array.Empty<byte>(), 0, 0);
                hash = new Md5Value(md5.Hash);
            }
            return hash;
        }

        /// <summary>Ends the hashing: nothing more can be written.</summary>
        public string GetHashHex() => Finish().AsString;

        /// <summary>Ends the hashing and hands the inner stream to the caller, who disposes it.</summary>
        public Stream Detach()
        {
            Finish();
            var result = inner;
            inner = null;
            return result;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (hash != null || inner == null) throw new ObjectDisposedException(nameof(Md5CalculatingWriteStream));
            md5.TransformBlock(buffer, offset, count, null, 0);
            inner.Write(buffer, offset, count);
        }

        public override bool CanRead => false;
        public override bool CanSeek => false;
        public override bool CanWrite => hash == null && inner != null;
        public override long Length => inner.Length;

        public override long Position
        {
            get => inner.Position;
            set => throw new NotSupportedException();
        }

        public override void Flush() => inner?.Flush();

        public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();

        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

        public override void SetLength(long value) => throw new NotSupportedException();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Finish();
                if (!deleteable) inner?.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
