namespace OBTARIX
{
    using System.ServiceModel;
    using System.CodeDom.Compiler;
    using System.Diagnostics;


    /// <remarks/>
    [MessageContractAttribute(WrapperName="TenantStatisticGet", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    internal class TenantStatisticGetRequest
    {
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public System.Guid tenantId;

        /// <remarks/>
        public TenantStatisticGetRequest()
        {
        }

        /// <remarks/>
        public TenantStatisticGetRequest(System.Guid tenantId)
        {
            this.tenantId = tenantId;
        }
    }

    /// <remarks/>
    [MessageContractAttribute(WrapperName="TenantStatisticGetResponse", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    internal class TenantStatisticGetResponse
    {
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://tempuri.org/", Order=0)]
        public HybridStore.API.TenantStatistic TenantStatisticGetResult;

        /// <remarks/>
        public TenantStatisticGetResponse()
        {
        }

        /// <remarks/>
        public TenantStatisticGetResponse(HybridStore.API.TenantStatistic TenantStatisticGetResult)
        {
            this.TenantStatisticGetResult = TenantStatisticGetResult;
        }
    }
}
