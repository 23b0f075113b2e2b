using System;
using System.ServiceModel;
using Grpc.Net.Client;

namespace HybridStoreTester
{
    /// <summary>
    /// The connection a job runs through: either the WCF client or the gRPC client, as chosen by
    /// TestMainForm.ConnectAny. Dispose closes the WCF client or the gRPC channel.
    /// </summary>
    class HsConnection : IDisposable
    {
        public HsConnection(OBTARIX.HybridStoreClient wcf, HybridStore.API.gRPC.IHybridStore grpc, GrpcChannel channel = null)
        {
            Wcf = wcf;
            Grpc = grpc;
            Channel = channel;
        }

        /// <summary>
        /// Mono runs the Task operations of a WCF client synchronously on the calling thread, and
        /// over HTTP they can wait for a continuation posted to that thread; the form therefore
        /// starts them through Task.Run, off the UI thread.
        /// </summary>
        public OBTARIX.HybridStoreClient Wcf { get; }

        public HybridStore.API.gRPC.IHybridStore Grpc { get; }

        /// <summary>
        /// The channel behind Grpc; it disposes its HTTP client with it.
        /// </summary>
        public GrpcChannel Channel { get; }

        public bool IsWcf => Wcf != null;

        public bool IsGrpc => Grpc != null;

        /// <summary>
        /// Transport and address for the reports, e.g. "WCF NetTcpBinding net.tcp://host:822/HybridStore".
        /// </summary>
        public string GetInfo()
        {
            if (IsWcf)
                return $"WCF {Wcf.Endpoint.Binding?.GetType().Name} {Wcf.Endpoint.Address?.Uri}";
            return "gRPC";
        }

        public void Dispose()
        {
            if (Wcf != null)
                CloseOrAbort(Wcf);
            Channel?.Dispose();
        }

        /// <summary>
        /// Closes a WCF client. A faulted client cannot be closed and is aborted instead, so the
        /// error of the call is the one reported.
        /// </summary>
        public static void CloseOrAbort(ICommunicationObject client)
        {
            try { client.Close(); }
            catch (Exception) { client.Abort(); }
        }
    }
}
