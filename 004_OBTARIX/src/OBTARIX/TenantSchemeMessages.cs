namespace OBTARIX
{
    using System.ServiceModel;
    using System.CodeDom.Compiler;
    using System.Diagnostics;


    /// <remarks/>
    [MessageContractAttribute(WrapperName="TenantSchemeList", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    internal class TenantSchemeListRequest
    {
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public System.Guid clientId;

        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public bool refresh;

        /// <remarks/>
        public TenantSchemeListRequest()
        {
        }

        /// <remarks/>
        public TenantSchemeListRequest(System.Guid clientId, bool refresh)
        {
            this.clientId = clientId;
            this.refresh = refresh;
        }
    }

    /// <remarks/>
    [MessageContractAttribute(WrapperName="TenantSchemeAdd", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    internal class TenantSchemeAddRequest
    {
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public System.Guid clientId;

        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public HybridStore.API.Config.HybridStoreScheme scheme;

        /// <remarks/>
        public TenantSchemeAddRequest()
        {
        }

        /// <remarks/>
        public TenantSchemeAddRequest(System.Guid clientId, HybridStore.API.Config.HybridStoreScheme scheme)
        {
            this.clientId = clientId;
            this.scheme = scheme;
        }
    }

    /// <remarks/>
    [MessageContractAttribute(WrapperName="TenantSchemeAddResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    internal class TenantSchemeAddResponse
    {
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public int TenantSchemeAddResult;

        /// <remarks/>
        public TenantSchemeAddResponse()
        {
        }

        /// <remarks/>
        public TenantSchemeAddResponse(int TenantSchemeAddResult)
        {
            this.TenantSchemeAddResult = TenantSchemeAddResult;
        }
    }

    /// <remarks/>
    [MessageContractAttribute(WrapperName="TenantSchemeRemove", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    internal class TenantSchemeRemoveRequest
    {
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public System.Guid clientId;

        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public int schemeId;

        /// <remarks/>
        public TenantSchemeRemoveRequest()
        {
        }

        /// <remarks/>
        public TenantSchemeRemoveRequest(System.Guid clientId, int schemeId)
        {
            this.clientId = clientId;
            this.schemeId = schemeId;
        }
    }

    /// <remarks/>
    [MessageContractAttribute(WrapperName="TenantSchemeChange", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    internal class TenantSchemeChangeRequest
    {
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public System.Guid clientId;

        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public HybridStore.API.Config.HybridStoreScheme scheme;

        /// <remarks/>
        public TenantSchemeChangeRequest()
        {
        }

        /// <remarks/>
        public TenantSchemeChangeRequest(System.Guid clientId, HybridStore.API.Config.HybridStoreScheme scheme)
        {
            this.clientId = clientId;
            this.scheme = scheme;
        }
    }
}
