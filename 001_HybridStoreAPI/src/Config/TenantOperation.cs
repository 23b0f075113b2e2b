/*
 * Data contracts for tenants: a short form with running state, a full form with database settings
 * and per-user rights, and the user-rights pair itself.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace HybridStore.API.Config
{
  [DataContract]
  public class HybridStoreTenant
  {
    [DataMember]
    public System.Guid   AdminId;
    [DataMember]
    public string        Name;
    [DataMember]
    public bool          Running;
  }

  /// <summary>
  /// Repeats AdminId and Name from HybridStoreTenant instead of deriving from it, so the two types
  /// must be kept in step by hand.
  /// </summary>
  [DataContract]
  public class HybridStoreTenantFull
  {
    [DataMember]
    public System.Guid   AdminId;
    [DataMember]
    public string        Name;
    [DataMember]
    public string        DbType;
    [DataMember]
    public string        DbScheme;
    [DataMember]
    public string        DbConnectionString;
    [DataMember]
    public string        DbPassword;
    /// <summary>
    /// Each entry pairs a user GUID with that user's rights for this tenant.
    /// </summary>
    [DataMember]
    public List<HybridStoreTenantUser> TenantUser;
  }

  [DataContract]
  public class HybridStoreTenantUser
  {
    [DataMember]
    public System.Guid UserId;
    [DataMember]
    public HybridStoreRights Right;
  }
}
