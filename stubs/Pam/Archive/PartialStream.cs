// Stand-in for the outside library's partial stream (Pam.Archive / Nornenia.Archive): a window of
// `length` bytes starting at `start` in another stream.
using System;
using System.IO;

namespace Pam.Archive
{
    public class PartialStream : Stream
    {
        private readonly Stream baseStream;
        private readonly long start;
        private readonly long length;
        private readonly bool disposeBase;
        private readonly bool writable;
        private long position;

        /// <summary>With moveToStart the base stream is moved to start (seeked, or read past when
        /// it cannot seek); without it an unseekable base must already stand there.</summary>
        public PartialStream(Stream baseStream, long start, long length, bool disposeBase, bool writable, bool moveToStart)
        {
            this.baseStream = baseStream;
            this.start = start;
            this.length = length;
            this.disposeBase = disposeBase;
            this.writable = writable;
            if (moveToStart)
            {
                if (baseStream.CanSeek)
                    baseStream.Position = start;
                else
                {
                    var skip = new byte[81920];
                    for (long left = start; left > 0;)
                    {
                        int read = baseStream.Read(skip, 0, (int)Math.Min(skip.Length, left));
                        if (read == 0) break;
                        left -= read;
                    }
                }
            }
        }

        public override bool CanRead => baseStream.CanRead;
        public override bool CanSeek => baseStream.CanSeek;
        public override bool CanWrite => writable && baseStream.CanWrite;

        /// <summary>The window, cut at the end of a seekable base stream.</summary>
        public override long Length => baseStream.CanSeek ? Math.Max(0, Math.Min(length, baseStream.Length - start)) : length;

        public override long Position
        {
            get => position;
            set => Seek(value, SeekOrigin.Begin);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            count = (int)Math.Min(count, Math.Max(0, length - position));
            if (count == 0) return 0;
            if (baseStream.CanSeek) baseStream.Position = start + position;
            int read = baseStream.Read(buffer, offset, count);
            position += read;
            return read;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (!CanWrite) throw new NotSupportedException("The partial stream is read-only.");
            if (position + count > length) throw new IOException("Writing past the end of the partial stream.");
            if (baseStream.CanSeek) baseStream.Position = start + position;
            baseStream.Write(buffer, offset, count);
            position += count;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            if (!CanSeek) throw new NotSupportedException("The base stream cannot seek.");
            var target = origin == SeekOrigin.Begin ? offset : origin == SeekOrigin.Current ? position + offset : Length + offset;
            if (target < 0) throw new IOException("Seeking before the start of the partial stream.");
            return position = target;
        }

        public override void Flush() => baseStream.Flush();

        public override void SetLength(long value) => throw new NotSupportedException();

        protected override void Dispose(bool disposing)
        {
            if (disposing && disposeBase) baseStream.Dispose();
            base.Dispose(disposing);
        }
    }
}
