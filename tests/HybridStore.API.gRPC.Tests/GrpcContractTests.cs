/*
 * Checks the gRPC contract in three ways. A client proxy must build from IHybridStore. Every
 * [DataContract] message in the contract assembly must come through a protobuf-net deep clone
 * unchanged. The conversion extensions between gRPC and API types must keep every field value.
 * Fill builds instances with a distinct value per field from a shared counter, and Flat turns an
 * instance into a sorted name-to-JSON map, so objects of different types compare equal when their
 * field names and values match. StoreInMemory runs the streaming write and read in memory to check
 * that file data cut into parts arrives whole.
 */
using Grpc.Core;
using ProtoBuf.Grpc;
using ProtoBuf.Grpc.Client;
using ProtoBuf.Meta;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text.Json;
using System.Threading.Tasks;
using Xunit;

namespace HybridStore.API.gRPC.Tests;

public class GrpcContractTests
{
    [Fact]
    public void ClientFromTheInterfaceHasAMarshallerForEveryOperation()
    {
        // NoCallInvoker throws on every call, but no call is made here: the test passes when
        // building the proxy for the interface does not throw.
        var client = new NoCallInvoker().CreateGrpcService<gRPC.IHybridStore>();

        Assert.NotNull(client);
    }

    [Fact]
    public void EveryMessageSurvivesAProtobufRoundTrip()
    {
        // Every type with [DataContract] in the assembly of IHybridStore counts as a message, and
        // the fixed count makes an added or removed message fail here, so the number has to follow
        // the contract.
        var messages = typeof(gRPC.IHybridStore).Assembly.GetTypes().Where(t => t.GetCustomAttribute<DataContractAttribute>() != null).ToList();
        Assert.Equal(24, messages.Count);
        foreach (var type in messages)
        {
            var message = Fill(type);
            // DeepClone serializes and deserializes with the default model, so a field without a
            // protobuf member, or one that loses its value, shows up as a differing entry in the
            // flattened maps.
            var copy = RuntimeTypeModel.Default.DeepClone(message);

            Assert.Equal(Flat(message), Flat(copy));
        }
    }

    [Fact]
    public void ConversionsToApiKeepEveryValue()
    {
        // Held as object and iterated as dynamic so that each ToApi call binds at run time to the
        // overload for the request's actual type; the comparison also needs the gRPC and API types
        // to use the same field names.
        object[] requests = [Fill(typeof(gRPC.HsWriteRequestMetadata)), Fill(typeof(gRPC.HsReadRequest)), Fill(typeof(gRPC.HsReadRangeRequest)), Fill(typeof(gRPC.HsDuplicateRequest))];
        foreach (dynamic request in requests)
            Assert.Equal(Flat(request), Flat(GrpcConversionExtension.ToApi(request)));
    }

    [Fact]
    public void ConversionsToGrpcKeepEveryValue()
    {
        // The same dynamic dispatch, here choosing the ToGrpc overload for each API response type.
        object[] responses = [Fill(typeof(API.HsReadResponse)), Fill(typeof(API.HsInfoResponse)), Fill(typeof(API.HsVerificationResponse)), Fill(typeof(API.HsWriteResponse)), Fill(typeof(API.HsFilePart))];
        foreach (dynamic response in responses)
            Assert.Equal(Flat(response), Flat(GrpcConversionExtension.ToGrpc(response)));

        // HsReadRangeResponse is checked on its own because the gRPC message has no RangeSize
        // field, so that key is removed from the expected map before comparing.
        var range = (API.HsReadRangeResponse)Fill(typeof(API.HsReadRangeResponse));
        var expected = Flat(range);
        expected.Remove(nameof(range.RangeSize));
        Assert.Equal(expected, Flat(range.ToGrpc()));
    }

    [Fact]
    public async Task WriteFileAndReadAsyncStreamCarryTheDataInParts()
    {
        var service = new StoreInMemory();
        // 1300 KiB of data: ReadFile below cuts it into 512 KiB parts of 524288, 524288 and 282624
        // bytes, so the read crosses part boundaries and ends on a short part; seed 1 gives the
        // same bytes on every run.
        var data = new byte[1300 * 1024];
        new Random(1).NextBytes(data);

        var written = await service.WriteFile(new HsWriteRequestMetadata { Name = "a.bin", Size = data.Length }, new MemoryStream(data));
        var (metadata, stream) = await service.ReadAsyncStream(new gRPC.HsReadRequest { Id = written.Id });
        var read = new MemoryStream();
        // A 1000-byte buffer keeps each read smaller than a part, so many reads straddle two
        // parts.
        await stream.CopyToAsync(read, 1000);

        Assert.Equal(data, service.Data);
        // Name and stream length are compared as one tuple against what was written.
        Assert.Equal(("a.bin", data.Length), (metadata.Name, stream.Length));
        Assert.Equal(data, read.ToArray());
    }

    /// <summary>
    /// Shared by every Fill call and never reset, so each value filled in a run differs from the
    /// others; the tests need distinct values, not particular ones.
    /// </summary>
    static int counter;

    /// <summary>
    /// A message of the type with a distinct value in each serialized field, nested messages and
    /// lists included.
    /// </summary>
    static object Fill(Type type)
    {
        // Each call, nested ones included, takes the next counter value: filling a message with a
        // string and an int field takes n for the message, then gives "text" + (n+1) and n+2.
        var n = ++counter;
        if (type == typeof(string)) return "text" + n;
        if (type == typeof(int)) return n;
        // 1L << 40 puts every long above the int range, so a long cut to 32 bits would fail the
        // comparison.
        if (type == typeof(long)) return (1L << 40) + n;
        if (type == typeof(bool)) return true;
        // Only the first Guid component varies with n.
        if (type == typeof(Guid)) return new Guid(n, 1, 2, new byte[8]);
        // protobuf-net sends no DateTimeKind: values come back Unspecified
        if (type == typeof(DateTime)) return new DateTime(2030, 1, 2, 3, 4, 5).AddHours(n);
        if (type == typeof(byte[])) return new byte[] { (byte)n, 1, 2 };
        if (type == typeof(ReadOnlyMemory<byte>)) return new ReadOnlyMemory<byte>([(byte)n, 1, 2]);
        // Enums cycle through their defined values by n modulo their count, so two enum fields can
        // get the same value.
        if (type.IsEnum) return Enum.GetValues(type).GetValue(n % Enum.GetValues(type).Length);
        // Stream fields stay null; Fields leaves them out of the comparison as well.
        if (type == typeof(Stream)) return null;
        // Needs a public parameterless constructor; a list gets one element of its element type,
        // and any other type gets every field from Fields filled recursively.
        var value = Activator.CreateInstance(type);
        if (value is IList list)
            list.Add(Fill(type.GetGenericArguments()[0]));
        else
            foreach (var field in Fields(type))
                field.SetValue(value, Fill(field.FieldType));
        return value;
    }

    /// <summary>
    /// Public fields only, without Stream fields and DontDispose; Fill and Flat share this filter
    /// so both see the same set.
    /// </summary>
    static IEnumerable<FieldInfo> Fields(Type type) => type.GetFields().Where(f => f.FieldType != typeof(Stream) && f.Name != nameof(API.HsReadResponse.DontDispose));

    /// <summary>
    /// The serialized fields of a message by name, nested gRPC messages flattened, values as JSON.
    /// </summary>
    static SortedDictionary<string, string> Flat(object message, SortedDictionary<string, string> values = null)
    {
        // One map is passed down the recursion, so nested fields land beside their parent's;
        // values.Add throws on a name seen twice, so two nested messages with a same-named field
        // would fail the test.
        values ??= new SortedDictionary<string, string>();
        foreach (var field in Fields(message.GetType()))
        {
            var value = field.GetValue(message);
            // Only non-null values whose type is in the gRPC namespace are recursed into;
            // everything else, null nested messages included, is stored as JSON with fields
            // included.
            if (value != null && field.FieldType.Namespace == typeof(gRPC.IHybridStore).Namespace)
                Flat(value, values);
            else
                values.Add(field.Name, JsonSerializer.Serialize(value, new JsonSerializerOptions { IncludeFields = true }));
        }
        return values;
    }

    /// <summary>
    /// Lets CreateGrpcService build a client without a channel; every call method throws
    /// NotSupportedException.
    /// </summary>
    class NoCallInvoker : CallInvoker
    {
        public override TResponse BlockingUnaryCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string host, CallOptions options, TRequest request) => throw new NotSupportedException();
        public override AsyncUnaryCall<TResponse> AsyncUnaryCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string host, CallOptions options, TRequest request) => throw new NotSupportedException();
        public override AsyncServerStreamingCall<TResponse> AsyncServerStreamingCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string host, CallOptions options, TRequest request) => throw new NotSupportedException();
        public override AsyncClientStreamingCall<TRequest, TResponse> AsyncClientStreamingCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string host, CallOptions options) => throw new NotSupportedException();
        public override AsyncDuplexStreamingCall<TRequest, TResponse> AsyncDuplexStreamingCall<TRequest, TResponse>(Method<TRequest, TResponse> method, string host, CallOptions options) => throw new NotSupportedException();
    }

    /// <summary>
    /// The streaming operations as the server runs them: the write wraps the rest of the request
    /// stream in an AsyncStream and reads it synchronously, the read sends the metadata first.
    /// </summary>
    class StoreInMemory : gRPC.IHybridStore
    {
        /// <summary>
        /// Data and metadata hold the last file written and feed ReadFile, which needs a WriteFile
        /// first because it reads Data.Length.
        /// </summary>
        public byte[] Data;
        HsFileMetadata metadata;

        public async Task<gRPC.HsWriteResponse> WriteFile(IAsyncEnumerable<gRPC.HsWriteRequest> request, CallContext context = default)
        {
            // The first part must carry the metadata; its Data, or an empty array when null, seeds
            // the stream before more parts are pulled from the enumerator, and meta.Size gives the
            // number of bytes to expect.
            var parts = request.GetAsyncEnumerator();
            await parts.MoveNextAsync();
            var meta = parts.Current.Metadata;
            using var stream = new AsyncStream<gRPC.HsWriteRequest>(parts, meta.Size, parts.Current.Data ?? [], default);
            var copy = new MemoryStream();
            // The synchronous CopyTo runs on a pool thread through Task.Run.
            await Task.Run(() => stream.CopyTo(copy));
            (Data, metadata) = (copy.ToArray(), new HsFileMetadata { Name = meta.Name, Size = meta.Size });
            // The fixed id 7 is the one ReadFile answers with metadata.
            return new gRPC.HsWriteResponse { Id = 7 };
        }

        public async IAsyncEnumerable<gRPC.HsReadResponse> ReadFile(gRPC.HsReadRequest fileid, CallContext context = default)
        {
            // The first response holds only metadata, null for any id but 7; data follows in parts
            // of at most 512 KiB, the last one Data.Length - offset bytes long.
            yield return new gRPC.HsReadResponse { Metadata = fileid.Id == 7 ? metadata : null };
            for (var offset = 0; offset < Data.Length; offset += 512 * 1024)
                yield return new gRPC.HsReadResponse { Data = Data.AsMemory(offset, Math.Min(512 * 1024, Data.Length - offset)) };
            // Gives the async iterator an await.
            await Task.Yield();
        }

        /// <summary>
        /// Operations the tests do not call throw NotSupportedException.
        /// </summary>
        public IAsyncEnumerable<gRPC.HsReadRangeResponse> ReadFileRange(gRPC.HsReadRangeRequest fileid, CallContext context = default) => throw new NotSupportedException();
        public Task<gRPC.HsInfoResponse> ReadInfo(gRPC.HsReadRequest fileid, CallContext context = default) => throw new NotSupportedException();
        public Task<gRPC.HsVerificationResponse> VerifyFile(gRPC.HsReadRequest fileid, CallContext context = default) => throw new NotSupportedException();
        public Task<HsChangeRetentionTimeResponse> ChangeRetentionTime(HsChangeRetentionTimeRequest request, CallContext context = default) => throw new NotSupportedException();
        public Task<HsDeleteFileResponse> DeleteFile(HsDeleteFileRequest request, CallContext context = default) => throw new NotSupportedException();
        public Task<gRPC.HsWriteResponse> DuplicateFile(gRPC.HsDuplicateRequest info, CallContext context = default) => throw new NotSupportedException();
        public Task<HsUploadStartResponse> UploadStart(HsUploadStartRequest request, CallContext context = default) => throw new NotSupportedException();
        public Task UploadPart(HsUploadPartRequest request, CallContext context = default) => throw new NotSupportedException();
        public Task<gRPC.HsWriteResponse> WriteUploads(HsWriteUploadsRequest request, CallContext context = default) => throw new NotSupportedException();
        public Task<gRPC.HsFilePart> DownloadPart(gRPC.DownloadPartRequest request, CallContext context = default) => throw new NotSupportedException();
        public Task<HsSchemeInfoResponse> ListSchemes(HsSchemeInfoRequest request, CallContext context = default) => throw new NotSupportedException();
    }
}
