using ProtoBuf.Grpc;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace HybridStore.API.gRPC;

/// <summary>
/// Client helpers that turn the streaming operations of <see cref="IHybridStore"/> into a call with
/// a Stream: the first message carries the metadata, the others the data in parts.
/// </summary>
public static class HybridStoreClientExtension
{
    /// <summary>
    /// Size of the data parts sent, the same as the server sends on reads.
    /// </summary>
    const int PartSize = 1024 * 512;

    public static Task<HsWriteResponse> WriteFile(this IHybridStore client, HsWriteRequestMetadata metadata, Stream data, CallContext context = default)
    {
        return client.WriteFile(WriteParts(metadata, data, context.CancellationToken), context);
    }

    static async IAsyncEnumerable<HsWriteRequest> WriteParts(HsWriteRequestMetadata metadata, Stream data, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        yield return new HsWriteRequest { Metadata = metadata };
        for (; ; )
        {
            var part = new byte[PartSize];
            var length = await data.ReadAsync(part, 0, part.Length, cancellationToken).ConfigureAwait(false);
            if (length <= 0)
                yield break;
            Array.Resize(ref part, length);
            yield return new HsWriteRequest { Data = part };
        }
    }

    /// <summary>
    /// Starts ReadFile and returns the metadata of its first message and a stream over the data of
    /// the others; disposing the stream ends the call.
    /// </summary>
    public static async Task<(HsFileMetadata, Stream)> ReadAsyncStream(this IHybridStore client, HsReadRequest request, CallContext context = default)
    {
        var parts = client.ReadFile(request, context).GetAsyncEnumerator(context.CancellationToken);
        var first = await parts.MoveNextAsync().ConfigureAwait(false) ? parts.Current : null;
        return (first?.Metadata, new AsyncStream<HsReadResponse>(parts, first?.Metadata?.Size ?? 0, first?.Data.ToArray() ?? Array.Empty<byte>(), context.CancellationToken));
    }
}
