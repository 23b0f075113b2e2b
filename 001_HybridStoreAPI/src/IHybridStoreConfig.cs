/*
 * Declares the WCF administration contract: tenant statistics and database update, tenant user
 * lists, and list, add, change and remove operations for schemes, locations and jobs, plus job
 * status, scheduler control and tenant administration. Add operations return an int, and the
 * Remove, Find, GetStatus and scheduler calls take an int id. Only operations marked with
 * FaultContract declare HybridStoreFault; the statistic, user and admin operations do not.
 */
using HybridStore.API.Config;
using System;
using System.Collections.Generic;
using System.ServiceModel;

namespace HybridStore.API
{
    [ServiceContract]
    public interface IHybridStoreConfig
    {
        /// <summary>
        /// Keyed by tenantId, while the scheme, location and job operations take a clientId.
        /// </summary>
        [OperationContract]
        TenantStatistic TenantStatisticGet(Guid tenantId);

        [OperationContract]
        [FaultContract(typeof(HybridStoreFault))]
        bool TenantDatabaseUpdate(Guid tenantId, bool forceRun);

        [OperationContract]
        List<HybridStoreTenantUser> TenantUserList(Guid tenantId);

        [OperationContract]
        void TenantUserAdd(Guid tenantId, HybridStoreTenantUser user);

        [OperationContract]
        void TenantUserRemove(Guid tenantId, Guid userId);

        /// <summary>
        /// Takes a whole list, unlike Add and Remove, which change one user at a time.
        /// </summary>
        [OperationContract]
        void TenantUserSet(Guid tenantId, List<HybridStoreTenantUser> userList);

        [OperationContract]
        [FaultContract(typeof(HybridStoreFault))]
        List<HybridStoreScheme> TenantSchemeList(Guid clientId, bool refresh);

        [OperationContract]
        [FaultContract(typeof(HybridStoreFault))]
        int TenantSchemeAdd(Guid clientId, HybridStoreScheme scheme);

        [OperationContract]
        [FaultContract(typeof(HybridStoreFault))]
        void TenantSchemeRemove(Guid clientId, int schemeId);

        [OperationContract]
        [FaultContract(typeof(HybridStoreFault))]
        void TenantSchemeChange(Guid clientId, HybridStoreScheme scheme);

        [OperationContract]
        [FaultContract(typeof(HybridStoreFault))]
        List<HybridStoreLocation> TenantLocationList(Guid clientId, bool refresh);

        [OperationContract]
        [FaultContract(typeof(HybridStoreFault))]
        int TenantLocationAdd(Guid clientId, HybridStoreLocation location);

        [OperationContract]
        [FaultContract(typeof(HybridStoreFault))]
        void TenantLocationRemove(Guid clientId, int locationId);

        [OperationContract]
        [FaultContract(typeof(HybridStoreFault))]
        void TenantLocationChange(Guid clientId, HybridStoreLocation location);

        /// <summary>
        /// allDetails appears only here; TenantJobFind takes only the refresh flag.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(HybridStoreFault))]
        List<HybridStoreJob> TenantJobList(Guid clientId, bool refresh, bool allDetails);

        [OperationContract]
        [FaultContract(typeof(HybridStoreFault))]
        HybridStoreJob TenantJobFind(Guid clientId, int jobId, bool refresh);

        [OperationContract]
        [FaultContract(typeof(HybridStoreFault))]
        int TenantJobAdd(Guid clientId, HybridStoreJob job);

        [OperationContract]
        [FaultContract(typeof(HybridStoreFault))]
        void TenantJobRemove(Guid clientId, int jobId);

        [OperationContract]
        [FaultContract(typeof(HybridStoreFault))]
        void TenantJobChange(Guid clientId, HybridStoreJob job);

        [OperationContract]
        [FaultContract(typeof(HybridStoreFault))]
        JobStatus TenantJobGetStatus(Guid clientId, int jobId);

        [OperationContract]
        [FaultContract(typeof(HybridStoreFault))]
        void TenantJobStartScheduler(Guid clientId, int jobId);

        [OperationContract]
        [FaultContract(typeof(HybridStoreFault))]
        void TenantJobStopScheduler(Guid clientId, int jobId, bool wait);


        // Admin
        [OperationContract]
        List<HybridStoreTenant> AdminListTenants();

        /// <summary>
        /// Returns HybridStoreTenantFull, the type AdminCreateTenant takes, and not the
        /// HybridStoreTenant items that AdminListTenants returns.
        /// </summary>
        [OperationContract]
        HybridStoreTenantFull AdminGetTenant(Guid tenantId);

        /// <summary>
        /// Returns a Guid, the key type that the tenant operations above take as tenantId or
        /// clientId.
        /// </summary>
        [OperationContract]
        Guid AdminCreateTenant(HybridStoreTenantFull tenantId);
    }

}
