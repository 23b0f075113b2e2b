namespace OBTARIX
{
    using System.ServiceModel;
    using System.CodeDom.Compiler;
    using System.Diagnostics;


    /// <remarks/>
    [MessageContractAttribute(WrapperName="TenantUserAdd", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    internal class TenantUserAddRequest
    {
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public System.Guid tenantId;

        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public HybridStore.API.Config.HybridStoreTenantUser user;

        /// <remarks/>
        public TenantUserAddRequest()
        {
        }

        /// <remarks/>
        public TenantUserAddRequest(System.Guid tenantId, HybridStore.API.Config.HybridStoreTenantUser user)
        {
            this.tenantId = tenantId;
            this.user = user;
        }
    }
}
