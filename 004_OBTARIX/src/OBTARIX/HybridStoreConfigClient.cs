namespace OBTARIX
{
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    internal class HybridStoreConfigClient : System.ServiceModel.ClientBase<OBTARIX.IHybridStoreConfig>, OBTARIX.IHybridStoreConfig
    {
        
        public HybridStoreConfigClient() : 
                base(GetDefaultBinding(), GetDefaultEndpointAddress())
        {
            this.Endpoint.Name = EndpointConfiguration.NetTcpBinding_IHybridStoreConfig.ToString();
        }
        
        public HybridStoreConfigClient(EndpointConfiguration endpointConfiguration) : 
                base(GetBindingForEndpoint(endpointConfiguration), GetEndpointAddress(endpointConfiguration))
        {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        public HybridStoreConfigClient(EndpointConfiguration endpointConfiguration, string remoteAddress) : 
                base(GetBindingForEndpoint(endpointConfiguration), new System.ServiceModel.EndpointAddress(remoteAddress))
        {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        public HybridStoreConfigClient(EndpointConfiguration endpointConfiguration, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(GetBindingForEndpoint(endpointConfiguration), remoteAddress)
        {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        public HybridStoreConfigClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress)
        {
        }
        
        public OBTARIX.TenantStatisticGetResponse TenantStatisticGet(OBTARIX.TenantStatisticGetRequest request)
        {
            return base.Channel.TenantStatisticGet(request);
        }
        
        public System.Threading.Tasks.Task<OBTARIX.TenantStatisticGetResponse> TenantStatisticGetAsync(OBTARIX.TenantStatisticGetRequest request)
        {
            return base.Channel.TenantStatisticGetAsync(request);
        }
        
        public OBTARIX.TenantDatabaseUpdateResponse TenantDatabaseUpdate(OBTARIX.TenantDatabaseUpdateRequest request)
        {
            return base.Channel.TenantDatabaseUpdate(request);
        }
        
        public System.Threading.Tasks.Task<OBTARIX.TenantDatabaseUpdateResponse> TenantDatabaseUpdateAsync(OBTARIX.TenantDatabaseUpdateRequest request)
        {
            return base.Channel.TenantDatabaseUpdateAsync(request);
        }
        
        public OBTARIX.TenantUserListResponse TenantUserList(OBTARIX.TenantUserListRequest request)
        {
            return base.Channel.TenantUserList(request);
        }
        
        public System.Threading.Tasks.Task<OBTARIX.TenantUserListResponse> TenantUserListAsync(OBTARIX.TenantUserListRequest request)
        {
            return base.Channel.TenantUserListAsync(request);
        }
        
        public OBTARIX.TenantUserAddResponse TenantUserAdd(OBTARIX.TenantUserAddRequest request)
        {
            return base.Channel.TenantUserAdd(request);
        }
        
        public System.Threading.Tasks.Task<OBTARIX.TenantUserAddResponse> TenantUserAddAsync(OBTARIX.TenantUserAddRequest request)
        {
            return base.Channel.TenantUserAddAsync(request);
        }
        
        public OBTARIX.TenantUserRemoveResponse TenantUserRemove(OBTARIX.TenantUserRemoveRequest request)
        {
            return base.Channel.TenantUserRemove(request);
        }
        
        public System.Threading.Tasks.Task<OBTARIX.TenantUserRemoveResponse> TenantUserRemoveAsync(OBTARIX.TenantUserRemoveRequest request)
        {
            return base.Channel.TenantUserRemoveAsync(request);
        }
        
        public OBTARIX.TenantUserSetResponse TenantUserSet(OBTARIX.TenantUserSetRequest request)
        {
            return base.Channel.TenantUserSet(request);
        }
        
        public System.Threading.Tasks.Task<OBTARIX.TenantUserSetResponse> TenantUserSetAsync(OBTARIX.TenantUserSetRequest request)
        {
            return base.Channel.TenantUserSetAsync(request);
        }
        
        public OBTARIX.TenantSchemeListResponse TenantSchemeList(OBTARIX.TenantSchemeListRequest request)
        {
            return base.Channel.TenantSchemeList(request);
        }
        
        public System.Threading.Tasks.Task<OBTARIX.TenantSchemeListResponse> TenantSchemeListAsync(OBTARIX.TenantSchemeListRequest request)
        {
            return base.Channel.TenantSchemeListAsync(request);
        }
        
        public OBTARIX.TenantSchemeAddResponse TenantSchemeAdd(OBTARIX.TenantSchemeAddRequest request)
        {
            return base.Channel.TenantSchemeAdd(request);
        }
        
        public System.Threading.Tasks.Task<OBTARIX.TenantSchemeAddResponse> TenantSchemeAddAsync(OBTARIX.TenantSchemeAddRequest request)
        {
            return base.Channel.TenantSchemeAddAsync(request);
        }
        
        public OBTARIX.TenantSchemeRemoveResponse TenantSchemeRemove(OBTARIX.TenantSchemeRemoveRequest request)
        {
            return base.Channel.TenantSchemeRemove(request);
        }
        
        public System.Threading.Tasks.Task<OBTARIX.TenantSchemeRemoveResponse> TenantSchemeRemoveAsync(OBTARIX.TenantSchemeRemoveRequest request)
        {
            return base.Channel.TenantSchemeRemoveAsync(request);
        }
        
        public OBTARIX.TenantSchemeChangeResponse TenantSchemeChange(OBTARIX.TenantSchemeChangeRequest request)
        {
            return base.Channel.TenantSchemeChange(request);
        }
        
        public System.Threading.Tasks.Task<OBTARIX.TenantSchemeChangeResponse> TenantSchemeChangeAsync(OBTARIX.TenantSchemeChangeRequest request)
        {
            return base.Channel.TenantSchemeChangeAsync(request);
        }
        
        public OBTARIX.TenantLocationListResponse TenantLocationList(OBTARIX.TenantLocationListRequest request)
        {
            return base.Channel.TenantLocationList(request);
        }
        
        public System.Threading.Tasks.Task<OBTARIX.TenantLocationListResponse> TenantLocationListAsync(OBTARIX.TenantLocationListRequest request)
        {
            return base.Channel.TenantLocationListAsync(request);
        }
        
        public OBTARIX.TenantLocationAddResponse TenantLocationAdd(OBTARIX.TenantLocationAddRequest request)
        {
            return base.Channel.TenantLocationAdd(request);
        }
        
        public System.Threading.Tasks.Task<OBTARIX.TenantLocationAddResponse> TenantLocationAddAsync(OBTARIX.TenantLocationAddRequest request)
        {
            return base.Channel.TenantLocationAddAsync(request);
        }
        
        public OBTARIX.TenantLocationRemoveResponse TenantLocationRemove(OBTARIX.TenantLocationRemoveRequest request)
        {
            return base.Channel.TenantLocationRemove(request);
        }
        
        public System.Threading.Tasks.Task<OBTARIX.TenantLocationRemoveResponse> TenantLocationRemoveAsync(OBTARIX.TenantLocationRemoveRequest request)
        {
            return base.Channel.TenantLocationRemoveAsync(request);
        }
        
        public OBTARIX.TenantLocationChangeResponse TenantLocationChange(OBTARIX.TenantLocationChangeRequest request)
        {
            return base.Channel.TenantLocationChange(request);
        }
        
        public System.Threading.Tasks.Task<OBTARIX.TenantLocationChangeResponse> TenantLocationChangeAsync(OBTARIX.TenantLocationChangeRequest request)
        {
            return base.Channel.TenantLocationChangeAsync(request);
        }
        
        public OBTARIX.TenantJobListResponse TenantJobList(OBTARIX.TenantJobListRequest request)
        {
            return base.Channel.TenantJobList(request);
        }
        
        public System.Threading.Tasks.Task<OBTARIX.TenantJobListResponse> TenantJobListAsync(OBTARIX.TenantJobListRequest request)
        {
            return base.Channel.TenantJobListAsync(request);
        }
        
        public OBTARIX.TenantJobFindResponse TenantJobFind(OBTARIX.TenantJobFindRequest request)
        {
            return base.Channel.TenantJobFind(request);
        }
        
        public System.Threading.Tasks.Task<OBTARIX.TenantJobFindResponse> TenantJobFindAsync(OBTARIX.TenantJobFindRequest request)
        {
            return base.Channel.TenantJobFindAsync(request);
        }
        
        public OBTARIX.TenantJobAddResponse TenantJobAdd(OBTARIX.TenantJobAddRequest request)
        {
            return base.Channel.TenantJobAdd(request);
        }
        
        public System.Threading.Tasks.Task<OBTARIX.TenantJobAddResponse> TenantJobAddAsync(OBTARIX.TenantJobAddRequest request)
        {
            return base.Channel.TenantJobAddAsync(request);
        }
        
        public OBTARIX.TenantJobRemoveResponse TenantJobRemove(OBTARIX.TenantJobRemoveRequest request)
        {
            return base.Channel.TenantJobRemove(request);
        }
        
        public System.Threading.Tasks.Task<OBTARIX.TenantJobRemoveResponse> TenantJobRemoveAsync(OBTARIX.TenantJobRemoveRequest request)
        {
            return base.Channel.TenantJobRemoveAsync(request);
        }
        
        public OBTARIX.TenantJobChangeResponse TenantJobChange(OBTARIX.TenantJobChangeRequest request)
        {
            return base.Channel.TenantJobChange(request);
        }
        
        public System.Threading.Tasks.Task<OBTARIX.TenantJobChangeResponse> TenantJobChangeAsync(OBTARIX.TenantJobChangeRequest request)
        {
            return base.Channel.TenantJobChangeAsync(request);
        }
        
        public OBTARIX.TenantJobGetStatusResponse TenantJobGetStatus(OBTARIX.TenantJobGetStatusRequest request)
        {
            return base.Channel.TenantJobGetStatus(request);
        }
        
        public System.Threading.Tasks.Task<OBTARIX.TenantJobGetStatusResponse> TenantJobGetStatusAsync(OBTARIX.TenantJobGetStatusRequest request)
        {
            return base.Channel.TenantJobGetStatusAsync(request);
        }
        
        public OBTARIX.TenantJobStartSchedulerResponse TenantJobStartScheduler(OBTARIX.TenantJobStartSchedulerRequest request)
        {
            return base.Channel.TenantJobStartScheduler(request);
        }
        
        public System.Threading.Tasks.Task<OBTARIX.TenantJobStartSchedulerResponse> TenantJobStartSchedulerAsync(OBTARIX.TenantJobStartSchedulerRequest request)
        {
            return base.Channel.TenantJobStartSchedulerAsync(request);
        }
        
        public OBTARIX.TenantJobStopSchedulerResponse TenantJobStopScheduler(OBTARIX.TenantJobStopSchedulerRequest request)
        {
            return base.Channel.TenantJobStopScheduler(request);
        }
        
        public System.Threading.Tasks.Task<OBTARIX.TenantJobStopSchedulerResponse> TenantJobStopSchedulerAsync(OBTARIX.TenantJobStopSchedulerRequest request)
        {
            return base.Channel.TenantJobStopSchedulerAsync(request);
        }
        
        public OBTARIX.AdminListTenantsResponse AdminListTenants(OBTARIX.AdminListTenantsRequest request)
        {
            return base.Channel.AdminListTenants(request);
        }
        
        public System.Threading.Tasks.Task<OBTARIX.AdminListTenantsResponse> AdminListTenantsAsync(OBTARIX.AdminListTenantsRequest request)
        {
            return base.Channel.AdminListTenantsAsync(request);
        }
        
        public OBTARIX.AdminGetTenantResponse AdminGetTenant(OBTARIX.AdminGetTenantRequest request)
        {
            return base.Channel.AdminGetTenant(request);
        }
        
        public System.Threading.Tasks.Task<OBTARIX.AdminGetTenantResponse> AdminGetTenantAsync(OBTARIX.AdminGetTenantRequest request)
        {
            return base.Channel.AdminGetTenantAsync(request);
        }
        
        public OBTARIX.AdminCreateTenantResponse AdminCreateTenant(OBTARIX.AdminCreateTenantRequest request)
        {
            return base.Channel.AdminCreateTenant(request);
        }
        
        public System.Threading.Tasks.Task<OBTARIX.AdminCreateTenantResponse> AdminCreateTenantAsync(OBTARIX.AdminCreateTenantRequest request)
        {
            return base.Channel.AdminCreateTenantAsync(request);
        }
        
        public virtual System.Threading.Tasks.Task OpenAsync()
        {
            return System.Threading.Tasks.Task.Factory.FromAsync(((System.ServiceModel.ICommunicationObject)(this)).BeginOpen(null, null), new System.Action<System.IAsyncResult>(((System.ServiceModel.ICommunicationObject)(this)).EndOpen));
        }
        
        private static System.ServiceModel.Channels.Binding GetBindingForEndpoint(EndpointConfiguration endpointConfiguration)
        {
            if ((endpointConfiguration == EndpointConfiguration.NetTcpBinding_IHybridStoreConfig))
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
            if ((endpointConfiguration == EndpointConfiguration.NetTcpBinding_IHybridStoreConfig))
            {
                return new System.ServiceModel.EndpointAddress("net.tcp://config-server.example:822/HybridStore/config");
            }
            throw new System.InvalidOperationException(string.Format("Could not find endpoint with name \'{0}\'.", endpointConfiguration));
        }
        
        private static System.ServiceModel.Channels.Binding GetDefaultBinding()
        {
            return GetBindingForEndpoint(EndpointConfiguration.NetTcpBinding_IHybridStoreConfig);
        }
        
        private static System.ServiceModel.EndpointAddress GetDefaultEndpointAddress()
        {
            return GetEndpointAddress(EndpointConfiguration.NetTcpBinding_IHybridStoreConfig);
        }
        
        public enum EndpointConfiguration
        {
            
            NetTcpBinding_IHybridStoreConfig,
        }
    }
}
