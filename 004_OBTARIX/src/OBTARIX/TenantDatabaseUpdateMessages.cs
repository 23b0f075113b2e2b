namespace OBTARIX
{
    using System.ServiceModel;
    using System.CodeDom.Compiler;
    using System.Diagnostics;


    /// <remarks/>
    [MessageContractAttribute(WrapperName="TenantDatabaseUpdate", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    internal class TenantDatabaseUpdateRequest
    {
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public System.Guid tenantId;

        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public bool forceRun;

        /// <remarks/>
        public TenantDatabaseUpdateRequest()
        {
        }

        /// <remarks/>
        public TenantDatabaseUpdateRequest(System.Guid tenantId, bool forceRun)
        {
            this.tenantId = tenantId;
            this.forceRun = forceRun;
        }
    }

    /// <remarks/>
    [MessageContractAttribute(WrapperName="TenantDatabaseUpdateResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    internal class TenantDatabaseUpdateResponse
    {
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public bool TenantDatabaseUpdateResult;

        /// <remarks/>
        public TenantDatabaseUpdateResponse()
        {
        }

        /// <remarks/>
        public TenantDatabaseUpdateResponse(bool TenantDatabaseUpdateResult)
        {
            this.TenantDatabaseUpdateResult = TenantDatabaseUpdateResult;
        }
    }
}
