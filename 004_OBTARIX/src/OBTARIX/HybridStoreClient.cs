namespace OBTARIX
{
    using System.ServiceModel;
    using System.CodeDom.Compiler;
    using System.Threading.Tasks;


    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    internal class HybridStoreClient : System.ServiceModel.ClientBase<IHybridStore>, IHybridStore
    {
        /// <remarks/>
        public HybridStoreClient(EndpointConfiguration endpointConfiguration) : 
                base(HybridStoreClient.GetBindingForEndpoint(endpointConfiguration), HybridStoreClient.GetEndpointAddress(endpointConfiguration))
        {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        /// <remarks/>
        public HybridStoreClient(EndpointConfiguration endpointConfiguration, string remoteAddress) : 
                base(HybridStoreClient.GetBindingForEndpoint(endpointConfiguration), new System.ServiceModel.EndpointAddress(remoteAddress))
        {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        /// <remarks/>
        public HybridStoreClient(EndpointConfiguration endpointConfiguration, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(HybridStoreClient.GetBindingForEndpoint(endpointConfiguration), remoteAddress)
        {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        /// <remarks/>
        public HybridStoreClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress)
        {
        }

        /// <remarks/>
        public HsWriteResponse WriteFile(HsWriteRequest request)
        {
            return base.Channel.WriteFile(request);
        }
        
        /// <remarks/>
        public Task<HsWriteResponse> WriteFileAsync(HsWriteRequest request)
        {
            return base.Channel.WriteFileAsync(request);
        }
        
        /// <remarks/>
        public HsReadResponse ReadFile(HsReadRequest request)
        {
            return base.Channel.ReadFile(request);
        }
        
        /// <remarks/>
        public Task<HsReadResponse> ReadFileAsync(HsReadRequest request)
        {
            return base.Channel.ReadFileAsync(request);
        }
        
        /// <remarks/>
        public HsReadRangeResponse ReadFileRange(HsReadRangeRequest request)
        {
            return base.Channel.ReadFileRange(request);
        }
        
        /// <remarks/>
        public Task<HsReadRangeResponse> ReadFileRangeAsync(HsReadRangeRequest request)
        {
            return base.Channel.ReadFileRangeAsync(request);
        }

        /// <remarks/>
        public HsInfoResponse ReadInfo(HsReadRequest request)
        {
            return base.Channel.ReadInfo(request);
        }
        
        /// <remarks/>
        public Task<HsInfoResponse> ReadInfoAsync(HsReadRequest request)
        {
            return base.Channel.ReadInfoAsync(request);
        }

        /// <remarks/>
        public HsVerificationResponse VerifyFile(HsReadRequest request)
        {
            return base.Channel.VerifyFile(request);
        }
        
        /// <remarks/>
        public Task<HsVerificationResponse> VerifyFileAsync(HsReadRequest request)
        {
            return base.Channel.VerifyFileAsync(request);
        }
        
        /// <remarks/>
        public ChangeRetentionTimeResponse ChangeRetentionTime(ChangeRetentionTimeRequest request)
        {
            return base.Channel.ChangeRetentionTime(request);
        }
        
        /// <remarks/>
        public Task<ChangeRetentionTimeResponse> ChangeRetentionTimeAsync(ChangeRetentionTimeRequest request)
        {
            return base.Channel.ChangeRetentionTimeAsync(request);
        }

        /// <remarks/>
        public DeleteFileResponse DeleteFile(DeleteFileRequest request)
        {
            return base.Channel.DeleteFile(request);
        }
        
        /// <remarks/>
        public Task<DeleteFileResponse> DeleteFileAsync(DeleteFileRequest request)
        {
            return base.Channel.DeleteFileAsync(request);
        }
        
        /// <remarks/>
        public HsWriteResponse DuplicateFile(HsDuplicateRequest request)
        {
            return base.Channel.DuplicateFile(request);
        }
        
        /// <remarks/>
        public Task<HsWriteResponse> DuplicateFileAsync(HsDuplicateRequest request)
        {
            return base.Channel.DuplicateFileAsync(request);
        }

        /// <remarks/>
        public UploadStartResponse UploadStart(UploadStartRequest request)
        {
            return base.Channel.UploadStart(request);
        }
        
        /// <remarks/>
        public Task<UploadStartResponse> UploadStartAsync(UploadStartRequest request)
        {
            return base.Channel.UploadStartAsync(request);
        }
        
        /// <remarks/>
        public UploadPartResponse UploadPart(UploadPartRequest request)
        {
            return base.Channel.UploadPart(request);
        }
        
        /// <remarks/>
        public Task<UploadPartResponse> UploadPartAsync(UploadPartRequest request)
        {
            return base.Channel.UploadPartAsync(request);
        }
        
        /// <remarks/>
        public WriteUploadsResponse WriteUploads(WriteUploadsRequest request)
        {
            return base.Channel.WriteUploads(request);
        }
        
        /// <remarks/>
        public Task<WriteUploadsResponse> WriteUploadsAsync(WriteUploadsRequest request)
        {
            return base.Channel.WriteUploadsAsync(request);
        }
        
        /// <remarks/>
        public DownloadPartResponse DownloadPart(DownloadPartRequest request)
        {
            return base.Channel.DownloadPart(request);
        }
        
        /// <remarks/>
        public Task<DownloadPartResponse> DownloadPartAsync(DownloadPartRequest request)
        {
            return base.Channel.DownloadPartAsync(request);
        }

        /// <remarks/>
        public ListSchemesResponse ListSchemes(ListSchemesRequest request)
        {
            return base.Channel.ListSchemes(request);
        }
        
        /// <remarks/>
        public Task<ListSchemesResponse> ListSchemesAsync(ListSchemesRequest request)
        {
            return base.Channel.ListSchemesAsync(request);
        }
        
        /// <remarks/>
        public virtual System.Threading.Tasks.Task OpenAsync()
        {
            return System.Threading.Tasks.Task.Factory.FromAsync(((System.ServiceModel.ICommunicationObject)(this)).BeginOpen(null, null), new System.Action<System.IAsyncResult>(((System.ServiceModel.ICommunicationObject)(this)).EndOpen));
        }
        
        private static System.ServiceModel.Channels.Binding GetBindingForEndpoint(EndpointConfiguration endpointConfiguration)
        {
            if ((endpointConfiguration == EndpointConfiguration.BasicHttpBinding_IHybridStore))
            {
                System.ServiceModel.BasicHttpBinding result = new System.ServiceModel.BasicHttpBinding();
                result.MaxBufferSize = int.MaxValue;
                result.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
                result.MaxReceivedMessageSize = 2147483647;
                result.AllowCookies = true;
                return result;
            }
            if ((endpointConfiguration == EndpointConfiguration.NetTcpBinding_IHybridStore))
            {
                System.ServiceModel.NetTcpBinding result = new System.ServiceModel.NetTcpBinding();
                result.MaxBufferSize = int.MaxValue;
                result.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
                result.MaxReceivedMessageSize = 2147483647;
                result.TransferMode = System.ServiceModel.TransferMode.Streamed;
                result.Security.Mode = System.ServiceModel.SecurityMode.None;
                return result;
            }
            throw new System.InvalidOperationException(string.Format("Could not find endpoint with name \'{0}\'.", endpointConfiguration));
        }

        private static System.ServiceModel.EndpointAddress GetEndpointAddress(EndpointConfiguration endpointConfiguration)
        {
            if ((endpointConfiguration == EndpointConfiguration.BasicHttpBinding_IHybridStore))
            {
                return new System.ServiceModel.EndpointAddress("http://store-server.example:821/HybridStore");
            }
            if ((endpointConfiguration == EndpointConfiguration.NetTcpBinding_IHybridStore))
            {
                return new System.ServiceModel.EndpointAddress("net.tcp://store-server.example:822/HybridStore");
            }
            throw new System.InvalidOperationException(string.Format("Could not find endpoint with name \'{0}\'.", endpointConfiguration));
        }

        /// <remarks/>
        public enum EndpointConfiguration
        {
            /// <remarks/>
            BasicHttpBinding_IHybridStore,
            
            /// <remarks/>
            NetTcpBinding_IHybridStore,
        }
    }
}
