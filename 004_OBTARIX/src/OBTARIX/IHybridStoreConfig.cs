namespace OBTARIX
{
    using System.ServiceModel;
    using System.CodeDom.Compiler;

    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [ServiceContractAttribute(ConfigurationName = "HS.IHybridStoreConfig")]
    internal interface IHybridStoreConfig
    {

        [OperationContract(Action = "http://tempuri.org/IHybridStoreConfig/TenantStatisticGet", ReplyAction = "http://tempuri.org/IHybridStoreConfig/TenantStatisticGetResponse")]
        TenantStatisticGetResponse TenantStatisticGet(TenantStatisticGetRequest request);

        [OperationContract(Action = "http://tempuri.org/IHybridStoreConfig/TenantStatisticGet", ReplyAction = "http://tempuri.org/IHybridStoreConfig/TenantStatisticGetResponse")]
        System.Threading.Tasks.Task<TenantStatisticGetResponse> TenantStatisticGetAsync(TenantStatisticGetRequest request);

        [OperationContract(Action = "http://tempuri.org/IHybridStoreConfig/TenantDatabaseUpdate", ReplyAction = "http://tempuri.org/IHybridStoreConfig/TenantDatabaseUpdateResponse")]
        [FaultContract(typeof(HybridStore.API.HybridStoreFault), Action = "http://tempuri.org/IHybridStoreConfig/TenantDatabaseUpdateHybridStoreFaultFault", Name = "HybridStoreFault", Namespace = "http://schemas.datacontract.org/2004/07/HybridStore.API")]
        TenantDatabaseUpdateResponse TenantDatabaseUpdate(TenantDatabaseUpdateRequest request);

        [OperationContract(Action = "http://tempuri.org/IHybridStoreConfig/TenantDatabaseUpdate", ReplyAction = "http://tempuri.org/IHybridStoreConfig/TenantDatabaseUpdateResponse")]
        System.Threading.Tasks.Task<TenantDatabaseUpdateResponse> TenantDatabaseUpdateAsync(TenantDatabaseUpdateRequest request);

        [OperationContract(Action = "http://tempuri.org/IHybridStoreConfig/TenantUserList", ReplyAction = "http://tempuri.org/IHybridStoreConfig/TenantUserListResponse")]
        TenantUserListResponse TenantUserList(TenantUserListRequest request);

        [OperationContract(Action = "http://tempuri.org/IHybridStoreConfig/TenantUserList", ReplyAction = "http://tempuri.org/IHybridStoreConfig/TenantUserListResponse")]
        System.Threading.Tasks.Task<TenantUserListResponse> TenantUserListAsync(TenantUserListRequest request);

        [OperationContract(Action = "http://tempuri.org/IHybridStoreConfig/TenantUserAdd", ReplyAction = "http://tempuri.org/IHybridStoreConfig/TenantUserAddResponse")]
        TenantUserAddResponse TenantUserAdd(TenantUserAddRequest request);

        [OperationContract(Action = "http://tempuri.org/IHybridStoreConfig/TenantUserAdd", ReplyAction = "http://tempuri.org/IHybridStoreConfig/TenantUserAddResponse")]
        System.Threading.Tasks.Task<TenantUserAddResponse> TenantUserAddAsync(TenantUserAddRequest request);

        [OperationContract(Action = "http://tempuri.org/IHybridStoreConfig/TenantUserRemove", ReplyAction = "http://tempuri.org/IHybridStoreConfig/TenantUserRemoveResponse")]
        TenantUserRemoveResponse TenantUserRemove(TenantUserRemoveRequest request);

        [OperationContract(Action = "http://tempuri.org/IHybridStoreConfig/TenantUserRemove", ReplyAction = "http://tempuri.org/IHybridStoreConfig/TenantUserRemoveResponse")]
        System.Threading.Tasks.Task<TenantUserRemoveResponse> TenantUserRemoveAsync(TenantUserRemoveRequest request);

        [OperationContract(Action = "http://tempuri.org/IHybridStoreConfig/TenantUserSet", ReplyAction = "http://tempuri.org/IHybridStoreConfig/TenantUserSetResponse")]
        TenantUserSetResponse TenantUserSet(TenantUserSetRequest request);

        [OperationContract(Action = "http://tempuri.org/IHybridStoreConfig/TenantUserSet", ReplyAction = "http://tempuri.org/IHybridStoreConfig/TenantUserSetResponse")]
        System.Threading.Tasks.Task<TenantUserSetResponse> TenantUserSetAsync(TenantUserSetRequest request);

        [OperationContract(Action = "http://tempuri.org/IHybridStoreConfig/TenantSchemeList", ReplyAction = "http://tempuri.org/IHybridStoreConfig/TenantSchemeListResponse")]
        [FaultContract(typeof(HybridStore.API.HybridStoreFault), Action = "http://tempuri.org/IHybridStoreConfig/TenantSchemeListHybridStoreFaultFault", Name = "HybridStoreFault", Namespace = "http://schemas.datacontract.org/2004/07/HybridStore.API")]
        TenantSchemeListResponse TenantSchemeList(TenantSchemeListRequest request);

        [OperationContract(Action = "http://tempuri.org/IHybridStoreConfig/TenantSchemeList", ReplyAction = "http://tempuri.org/IHybridStoreConfig/TenantSchemeListResponse")]
        System.Threading.Tasks.Task<TenantSchemeListResponse> TenantSchemeListAsync(TenantSchemeListRequest request);

        [OperationContract(Action = "http://tempuri.org/IHybridStoreConfig/TenantSchemeAdd", ReplyAction = "http://tempuri.org/IHybridStoreConfig/TenantSchemeAddResponse")]
        [FaultContract(typeof(HybridStore.API.HybridStoreFault), Action = "http://tempuri.org/IHybridStoreConfig/TenantSchemeAddHybridStoreFaultFault", Name = "HybridStoreFault", Namespace = "http://schemas.datacontract.org/2004/07/HybridStore.API")]
        TenantSchemeAddResponse TenantSchemeAdd(TenantSchemeAddRequest request);

        [OperationContract(Action = "http://tempuri.org/IHybridStoreConfig/TenantSchemeAdd", ReplyAction = "http://tempuri.org/IHybridStoreConfig/TenantSchemeAddResponse")]
        System.Threading.Tasks.Task<TenantSchemeAddResponse> TenantSchemeAddAsync(TenantSchemeAddRequest request);

        [OperationContract(Action = "http://tempuri.org/IHybridStoreConfig/TenantSchemeRemove", ReplyAction = "http://tempuri.org/IHybridStoreConfig/TenantSchemeRemoveResponse")]
        [FaultContract(typeof(HybridStore.API.HybridStoreFault), Action = "http://tempuri.org/IHybridStoreConfig/TenantSchemeRemoveHybridStoreFaultFault", Name = "HybridStoreFault", Namespace = "http://schemas.datacontract.org/2004/07/HybridStore.API")]
        TenantSchemeRemoveResponse TenantSchemeRemove(TenantSchemeRemoveRequest request);

        [OperationContract(Action = "http://tempuri.org/IHybridStoreConfig/TenantSchemeRemove", ReplyAction = "http://tempuri.org/IHybridStoreConfig/TenantSchemeRemoveResponse")]
        System.Threading.Tasks.Task<TenantSchemeRemoveResponse> TenantSchemeRemoveAsync(TenantSchemeRemoveRequest request);

        [OperationContract(Action = "http://tempuri.org/IHybridStoreConfig/TenantSchemeChange", ReplyAction = "http://tempuri.org/IHybridStoreConfig/TenantSchemeChangeResponse")]
        [FaultContract(typeof(HybridStore.API.HybridStoreFault), Action = "http://tempuri.org/IHybridStoreConfig/TenantSchemeChangeHybridStoreFaultFault", Name = "HybridStoreFault", Namespace = "http://schemas.datacontract.org/2004/07/HybridStore.API")]
        TenantSchemeChangeResponse TenantSchemeChange(TenantSchemeChangeRequest request);

        [OperationContract(Action = "http://tempuri.org/IHybridStoreConfig/TenantSchemeChange", ReplyAction = "http://tempuri.org/IHybridStoreConfig/TenantSchemeChangeResponse")]
        System.Threading.Tasks.Task<TenantSchemeChangeResponse> TenantSchemeChangeAsync(TenantSchemeChangeRequest request);

        [OperationContract(Action = "http://tempuri.org/IHybridStoreConfig/TenantLocationList", ReplyAction = "http://tempuri.org/IHybridStoreConfig/TenantLocationListResponse")]
        [FaultContract(typeof(HybridStore.API.HybridStoreFault), Action = "http://tempuri.org/IHybridStoreConfig/TenantLocationListHybridStoreFaultFault", Name = "HybridStoreFault", Namespace = "http://schemas.datacontract.org/2004/07/HybridStore.API")]
        TenantLocationListResponse TenantLocationList(TenantLocationListRequest request);

        [OperationContract(Action = "http://tempuri.org/IHybridStoreConfig/TenantLocationList", ReplyAction = "http://tempuri.org/IHybridStoreConfig/TenantLocationListResponse")]
        System.Threading.Tasks.Task<TenantLocationListResponse> TenantLocationListAsync(TenantLocationListRequest request);

        [OperationContract(Action = "http://tempuri.org/IHybridStoreConfig/TenantLocationAdd", ReplyAction = "http://tempuri.org/IHybridStoreConfig/TenantLocationAddResponse")]
        [FaultContract(typeof(HybridStore.API.HybridStoreFault), Action = "http://tempuri.org/IHybridStoreConfig/TenantLocationAddHybridStoreFaultFault", Name = "HybridStoreFault", Namespace = "http://schemas.datacontract.org/2004/07/HybridStore.API")]
        TenantLocationAddResponse TenantLocationAdd(TenantLocationAddRequest request);

        [OperationContract(Action = "http://tempuri.org/IHybridStoreConfig/TenantLocationAdd", ReplyAction = "http://tempuri.org/IHybridStoreConfig/TenantLocationAddResponse")]
        System.Threading.Tasks.Task<TenantLocationAddResponse> TenantLocationAddAsync(TenantLocationAddRequest request);

        [OperationContract(Action = "http://tempuri.org/IHybridStoreConfig/TenantLocationRemove", ReplyAction = "http://tempuri.org/IHybridStoreConfig/TenantLocationRemoveResponse")]
        [FaultContract(typeof(HybridStore.API.HybridStoreFault), Action = "http://tempuri.org/IHybridStoreConfig/TenantLocationRemoveHybridStoreFaultFault", Name = "HybridStoreFault", Namespace = "http://schemas.datacontract.org/2004/07/HybridStore.API")]
        TenantLocationRemoveResponse TenantLocationRemove(TenantLocationRemoveRequest request);

        [OperationContract(Action = "http://tempuri.org/IHybridStoreConfig/TenantLocationRemove", ReplyAction = "http://tempuri.org/IHybridStoreConfig/TenantLocationRemoveResponse")]
        System.Threading.Tasks.Task<TenantLocationRemoveResponse> TenantLocationRemoveAsync(TenantLocationRemoveRequest request);

        [OperationContract(Action = "http://tempuri.org/IHybridStoreConfig/TenantLocationChange", ReplyAction = "http://tempuri.org/IHybridStoreConfig/TenantLocationChangeResponse")]
        [FaultContract(typeof(HybridStore.API.HybridStoreFault), Action = "http://tempuri.org/IHybridStoreConfig/TenantLocationChangeHybridStoreFaultFault", Name = "HybridStoreFault", Namespace = "http://schemas.datacontract.org/2004/07/HybridStore.API")]
        TenantLocationChangeResponse TenantLocationChange(TenantLocationChangeRequest request);

        [OperationContract(Action = "http://tempuri.org/IHybridStoreConfig/TenantLocationChange", ReplyAction = "http://tempuri.org/IHybridStoreConfig/TenantLocationChangeResponse")]
        System.Threading.Tasks.Task<TenantLocationChangeResponse> TenantLocationChangeAsync(TenantLocationChangeRequest request);

        [OperationContract(Action = "http://tempuri.org/IHybridStoreConfig/TenantJobList", ReplyAction = "http://tempuri.org/IHybridStoreConfig/TenantJobListResponse")]
        [FaultContract(typeof(HybridStore.API.HybridStoreFault), Action = "http://tempuri.org/IHybridStoreConfig/TenantJobListHybridStoreFaultFault", Name = "HybridStoreFault", Namespace = "http://schemas.datacontract.org/2004/07/HybridStore.API")]
        TenantJobListResponse TenantJobList(TenantJobListRequest request);

        [OperationContract(Action = "http://tempuri.org/IHybridStoreConfig/TenantJobList", ReplyAction = "http://tempuri.org/IHybridStoreConfig/TenantJobListResponse")]
        System.Threading.Tasks.Task<TenantJobListResponse> TenantJobListAsync(TenantJobListRequest request);

        [OperationContract(Action = "http://tempuri.org/IHybridStoreConfig/TenantJobFind", ReplyAction = "http://tempuri.org/IHybridStoreConfig/TenantJobFindResponse")]
        [FaultContract(typeof(HybridStore.API.HybridStoreFault), Action = "http://tempuri.org/IHybridStoreConfig/TenantJobFindHybridStoreFaultFault", Name = "HybridStoreFault", Namespace = "http://schemas.datacontract.org/2004/07/HybridStore.API")]
        TenantJobFindResponse TenantJobFind(TenantJobFindRequest request);

        [OperationContract(Action = "http://tempuri.org/IHybridStoreConfig/TenantJobFind", ReplyAction = "http://tempuri.org/IHybridStoreConfig/TenantJobFindResponse")]
        System.Threading.Tasks.Task<TenantJobFindResponse> TenantJobFindAsync(TenantJobFindRequest request);

        [OperationContract(Action = "http://tempuri.org/IHybridStoreConfig/TenantJobAdd", ReplyAction = "http://tempuri.org/IHybridStoreConfig/TenantJobAddResponse")]
        [FaultContract(typeof(HybridStore.API.HybridStoreFault), Action = "http://tempuri.org/IHybridStoreConfig/TenantJobAddHybridStoreFaultFault", Name = "HybridStoreFault", Namespace = "http://schemas.datacontract.org/2004/07/HybridStore.API")]
        TenantJobAddResponse TenantJobAdd(TenantJobAddRequest request);

        [OperationContract(Action = "http://tempuri.org/IHybridStoreConfig/TenantJobAdd", ReplyAction = "http://tempuri.org/IHybridStoreConfig/TenantJobAddResponse")]
        System.Threading.Tasks.Task<TenantJobAddResponse> TenantJobAddAsync(TenantJobAddRequest request);

        [OperationContract(Action = "http://tempuri.org/IHybridStoreConfig/TenantJobRemove", ReplyAction = "http://tempuri.org/IHybridStoreConfig/TenantJobRemoveResponse")]
        [FaultContract(typeof(HybridStore.API.HybridStoreFault), Action = "http://tempuri.org/IHybridStoreConfig/TenantJobRemoveHybridStoreFaultFault", Name = "HybridStoreFault", Namespace = "http://schemas.datacontract.org/2004/07/HybridStore.API")]
        TenantJobRemoveResponse TenantJobRemove(TenantJobRemoveRequest request);

        [OperationContract(Action = "http://tempuri.org/IHybridStoreConfig/TenantJobRemove", ReplyAction = "http://tempuri.org/IHybridStoreConfig/TenantJobRemoveResponse")]
        System.Threading.Tasks.Task<TenantJobRemoveResponse> TenantJobRemoveAsync(TenantJobRemoveRequest request);

        [OperationContract(Action = "http://tempuri.org/IHybridStoreConfig/TenantJobChange", ReplyAction = "http://tempuri.org/IHybridStoreConfig/TenantJobChangeResponse")]
        [FaultContract(typeof(HybridStore.API.HybridStoreFault), Action = "http://tempuri.org/IHybridStoreConfig/TenantJobChangeHybridStoreFaultFault", Name = "HybridStoreFault", Namespace = "http://schemas.datacontract.org/2004/07/HybridStore.API")]
        TenantJobChangeResponse TenantJobChange(TenantJobChangeRequest request);

        [OperationContract(Action = "http://tempuri.org/IHybridStoreConfig/TenantJobChange", ReplyAction = "http://tempuri.org/IHybridStoreConfig/TenantJobChangeResponse")]
        System.Threading.Tasks.Task<TenantJobChangeResponse> TenantJobChangeAsync(TenantJobChangeRequest request);

        [OperationContract(Action = "http://tempuri.org/IHybridStoreConfig/TenantJobGetStatus", ReplyAction = "http://tempuri.org/IHybridStoreConfig/TenantJobGetStatusResponse")]
        [FaultContract(typeof(HybridStore.API.HybridStoreFault), Action = "http://tempuri.org/IHybridStoreConfig/TenantJobGetStatusHybridStoreFaultFault", Name = "HybridStoreFault", Namespace = "http://schemas.datacontract.org/2004/07/HybridStore.API")]
        TenantJobGetStatusResponse TenantJobGetStatus(TenantJobGetStatusRequest request);

        [OperationContract(Action = "http://tempuri.org/IHybridStoreConfig/TenantJobGetStatus", ReplyAction = "http://tempuri.org/IHybridStoreConfig/TenantJobGetStatusResponse")]
        System.Threading.Tasks.Task<TenantJobGetStatusResponse> TenantJobGetStatusAsync(TenantJobGetStatusRequest request);

        [OperationContract(Action = "http://tempuri.org/IHybridStoreConfig/TenantJobStartScheduler", ReplyAction = "http://tempuri.org/IHybridStoreConfig/TenantJobStartSchedulerResponse")]
        [FaultContract(typeof(HybridStore.API.HybridStoreFault), Action = "http://tempuri.org/IHybridStoreConfig/TenantJobStartSchedulerHybridStoreFaultFault", Name = "HybridStoreFault", Namespace = "http://schemas.datacontract.org/2004/07/HybridStore.API")]
        TenantJobStartSchedulerResponse TenantJobStartScheduler(TenantJobStartSchedulerRequest request);

        [OperationContract(Action = "http://tempuri.org/IHybridStoreConfig/TenantJobStartScheduler", ReplyAction = "http://tempuri.org/IHybridStoreConfig/TenantJobStartSchedulerResponse")]
        System.Threading.Tasks.Task<TenantJobStartSchedulerResponse> TenantJobStartSchedulerAsync(TenantJobStartSchedulerRequest request);

        [OperationContract(Action = "http://tempuri.org/IHybridStoreConfig/TenantJobStopScheduler", ReplyAction = "http://tempuri.org/IHybridStoreConfig/TenantJobStopSchedulerResponse")]
        [FaultContract(typeof(HybridStore.API.HybridStoreFault), Action = "http://tempuri.org/IHybridStoreConfig/TenantJobStopSchedulerHybridStoreFaultFault", Name = "HybridStoreFault", Namespace = "http://schemas.datacontract.org/2004/07/HybridStore.API")]
        TenantJobStopSchedulerResponse TenantJobStopScheduler(TenantJobStopSchedulerRequest request);

        [OperationContract(Action = "http://tempuri.org/IHybridStoreConfig/TenantJobStopScheduler", ReplyAction = "http://tempuri.org/IHybridStoreConfig/TenantJobStopSchedulerResponse")]
        System.Threading.Tasks.Task<TenantJobStopSchedulerResponse> TenantJobStopSchedulerAsync(TenantJobStopSchedulerRequest request);

        [OperationContract(Action = "http://tempuri.org/IHybridStoreConfig/AdminListTenants", ReplyAction = "http://tempuri.org/IHybridStoreConfig/AdminListTenantsResponse")]
        AdminListTenantsResponse AdminListTenants(AdminListTenantsRequest request);

        [OperationContract(Action = "http://tempuri.org/IHybridStoreConfig/AdminListTenants", ReplyAction = "http://tempuri.org/IHybridStoreConfig/AdminListTenantsResponse")]
        System.Threading.Tasks.Task<AdminListTenantsResponse> AdminListTenantsAsync(AdminListTenantsRequest request);

        [OperationContract(Action = "http://tempuri.org/IHybridStoreConfig/AdminGetTenant", ReplyAction = "http://tempuri.org/IHybridStoreConfig/AdminGetTenantResponse")]
        AdminGetTenantResponse AdminGetTenant(AdminGetTenantRequest request);

        [OperationContract(Action = "http://tempuri.org/IHybridStoreConfig/AdminGetTenant", ReplyAction = "http://tempuri.org/IHybridStoreConfig/AdminGetTenantResponse")]
        System.Threading.Tasks.Task<AdminGetTenantResponse> AdminGetTenantAsync(AdminGetTenantRequest request);

        [OperationContract(Action = "http://tempuri.org/IHybridStoreConfig/AdminCreateTenant", ReplyAction = "http://tempuri.org/IHybridStoreConfig/AdminCreateTenantResponse")]
        AdminCreateTenantResponse AdminCreateTenant(AdminCreateTenantRequest request);

        [OperationContract(Action = "http://tempuri.org/IHybridStoreConfig/AdminCreateTenant", ReplyAction = "http://tempuri.org/IHybridStoreConfig/AdminCreateTenantResponse")]
        System.Threading.Tasks.Task<AdminCreateTenantResponse> AdminCreateTenantAsync(AdminCreateTenantRequest request);
    }
}
