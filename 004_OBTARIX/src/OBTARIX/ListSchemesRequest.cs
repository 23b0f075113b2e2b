namespace OBTARIX
{
    using System.ServiceModel;
    using System.CodeDom.Compiler;
    using System.Diagnostics;


    /// <remarks/>
    [MessageContractAttribute(WrapperName="ListSchemes", WrapperNamespace="http://tempuri.org/", IsWrapped=true)]
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    internal class ListSchemesRequest
    {
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace = "http://tempuri.org/", Order = 0)]
        public string clientId;

        /// <remarks/>
        public ListSchemesRequest()
        {
        }

        /// <remarks/>
        public ListSchemesRequest(string clientId)
        {
            this.clientId = clientId;
        }
    }
}
