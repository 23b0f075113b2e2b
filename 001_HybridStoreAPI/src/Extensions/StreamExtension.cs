using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace HybridStore.API.Extensions
{
    public static class StreamExtension
    {
        /// <summary>
        /// A null input becomes a new read-only, zero-length stream, so callers can read without a
        /// null check.
        /// </summary>
        public static Stream EmptyIfNull(this Stream stream)
        {
            // Returns an empty stream if the stream is null
            return stream ?? new MemoryStream(Array.Empty<byte>(), false);
        }
    }
}
