namespace OBTARIX
{
    using System.ServiceModel;
    using System.CodeDom.Compiler;
    using System.Diagnostics;


    /// <remarks/>
    [MessageContractAttribute(WrapperName="TenantUserRemove", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    internal class TenantUserRemoveRequest
    {
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public System.Guid tenantId;

        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=1)]
        public System.Guid userId;

        /// <remarks/>
        public TenantUserRemoveRequest()
        {
        }

        /// <remarks/>
        public TenantUserRemoveRequest(System.Guid tenantId, System.Guid userId)
        {
            this.tenantId = tenantId;
            this.userId = userId;
        }
    }
}
