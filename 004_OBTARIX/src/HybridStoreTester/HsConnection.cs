using System;

namespace HybridStoreTester
{
    /// <summary>
    /// The connection a job runs through: either the WCF client or the gRPC client, as chosen by
    /// TestMainForm.ConnectAny.
    /// </summary>
    class HsConnection
    {
        public HsConnection(OBTARIX.HybridStoreClient wcf, HybridStore.API.gRPC.IHybridStore grpc)
        {
            Wcf = wcf;
            Grpc = grpc;
        }

        /// <summary>
        /// Mono runs the Task operations of a WCF client synchronously on the calling thread, and
        /// over HTTP they can wait for a continuation posted to that thread; the form therefore
        /// starts them through Task.Run, off the UI thread.
        /// </summary>
        public OBTARIX.HybridStoreClient Wcf { get; }

        public HybridStore.API.gRPC.IHybridStore Grpc { get; }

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
    }
}
