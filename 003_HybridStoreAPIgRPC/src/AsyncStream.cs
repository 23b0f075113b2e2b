/*
 * Adapts a sequence of gRPC messages into a forward-only Stream. ReadAsync hands out the current
 * chunk and pulls the next message from the enumerator only once that chunk is used up; Read
 * blocks on ReadAsync. Length reports the size the caller passed in, and Position counts the bytes
 * handed out so far.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace HybridStore.API.gRPC;

/// <summary>
/// Read-only stream over the data of a gRPC message stream: first the chunk already taken from the
/// first message, then the data of each following message. Disposing it disposes the source.
/// </summary>
public class AsyncStream<T> : Stream where T : IDataStream
{
    readonly IAsyncEnumerator<T> source;
    readonly long size;
    readonly CancellationToken cancellationToken;
    ReadOnlyMemory<byte> chunk;
    long position;
    /// <summary>
    /// Set once the enumerator reports its end, so later reads return 0 without calling
    /// MoveNextAsync again.
    /// </summary>
    bool ended;

    public AsyncStream(IAsyncEnumerator<T> source, long size, byte[] firstChunk, CancellationToken cancellationToken = default)
    {
        this.source = source;
        this.size = size;
        this.chunk = firstChunk;
        this.cancellationToken = cancellationToken;
    }

    public override bool CanRead => true;
    public override bool CanSeek => false;
    public override bool CanWrite => false;
    public override long Length => size;
    public override long Position { get => position; set => throw new NotSupportedException(); }

    public override int Read(byte[] buffer, int offset, int count)
    {
        return ReadAsync(buffer, offset, count, CancellationToken.None).GetAwaiter().GetResult();
    }

    public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancel)
    {
        // Loops instead of reading once, so a message with empty data is skipped rather than
        // returning 0, which a caller would take as the end of the stream.
        while (chunk.IsEmpty)
        {
            // Both the token given at construction and the per-call token are checked before each
            // pull.
            cancellationToken.ThrowIfCancellationRequested();
            cancel.ThrowIfCancellationRequested();
            if (ended || !await source.MoveNextAsync().ConfigureAwait(false))
            {
                ended = true;
                return 0;
            }
            chunk = source.Current.GetData();
        }

        // Copies from at most one chunk per call: with a 10-byte chunk and count 4, three calls
        // return 4, 4 and 2, and the fourth call fetches the next message.
        var length = Math.Min(count, chunk.Length);
        chunk.Slice(0, length).CopyTo(buffer.AsMemory(offset, length));
        chunk = chunk.Slice(length);
        position += length;
        return length;
    }

    public override void Flush() { }
    public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
    public override void SetLength(long value) => throw new NotSupportedException();
    public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

    protected override void Dispose(bool disposing)
    {
        // Disposes the enumerator synchronously, since Stream.Dispose cannot await.
        if (disposing)
            source.DisposeAsync().AsTask().GetAwaiter().GetResult();
        base.Dispose(disposing);
    }
}
