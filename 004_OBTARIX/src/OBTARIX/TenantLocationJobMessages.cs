namespace OBTARIX {
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="TenantLocationList", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    internal class TenantLocationListRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public System.Guid clientId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public bool refresh;
        
        public TenantLocationListRequest() {
        }
        
        public TenantLocationListRequest(System.Guid clientId, bool refresh) {
            this.clientId = clientId;
            this.refresh = refresh;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="TenantLocationAdd", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    internal class TenantLocationAddRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public System.Guid clientId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public HybridStore.API.Config.HybridStoreLocation location;
        
        public TenantLocationAddRequest() {
        }
        
        public TenantLocationAddRequest(System.Guid clientId, HybridStore.API.Config.HybridStoreLocation location) {
            this.clientId = clientId;
            this.location = location;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="TenantLocationAddResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    internal class TenantLocationAddResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public int TenantLocationAddResult;
        
        public TenantLocationAddResponse() {
        }
        
        public TenantLocationAddResponse(int TenantLocationAddResult) {
            this.TenantLocationAddResult = TenantLocationAddResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="TenantLocationChange", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    internal class TenantLocationChangeRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public System.Guid clientId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public HybridStore.API.Config.HybridStoreLocation location;
        
        public TenantLocationChangeRequest() {
        }
        
        public TenantLocationChangeRequest(System.Guid clientId, HybridStore.API.Config.HybridStoreLocation location) {
            this.clientId = clientId;
            this.location = location;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="TenantJobList", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    internal class TenantJobListRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public System.Guid clientId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public bool refresh;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=2)]
        public bool allDetails;
        
        public TenantJobListRequest() {
        }
        
        public TenantJobListRequest(System.Guid clientId, bool refresh, bool allDetails) {
            this.clientId = clientId;
            this.refresh = refresh;
            this.allDetails = allDetails;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="TenantJobFind", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    internal class TenantJobFindRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public System.Guid clientId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public int jobId;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=2)]
        public bool refresh;
        
        public TenantJobFindRequest() {
        }
        
        public TenantJobFindRequest(System.Guid clientId, int jobId, bool refresh) {
            this.clientId = clientId;
            this.jobId = jobId;
            this.refresh = refresh;
        }
    }
}
