namespace OBTARIX
{
    using System.ServiceModel;
    using System.CodeDom.Compiler;
    using System.Diagnostics;


    /// <remarks/>
    [MessageContractAttribute(WrapperName="DownloadPart", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    internal class DownloadPartRequest
    {
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://tempuri.org/", Order = 0)]
        public string clientId;

        /// <remarks/>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public long fileId;
        
        /// <remarks/>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=2)]
        public int flags;
        
        /// <remarks/>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=3)]
        public long offset;
        
        /// <remarks/>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=4)]
        public int size;
        
        /// <remarks/>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=5)]
        public bool finish;

        /// <remarks/>
        public DownloadPartRequest()
        {
        }

        /// <remarks/>
        public DownloadPartRequest(string clientId, long fileId, int flags, long offset, int size, bool finish)
        {
            this.clientId = clientId;
            this.fileId = fileId;
            this.flags = flags;
            this.offset = offset;
            this.size = size;
            this.finish = finish;
        }
    }
}
