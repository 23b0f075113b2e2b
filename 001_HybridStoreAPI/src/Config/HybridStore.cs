/*
 * Maps a configuration section holding tenants, connection endpoints, a certificate string and a
 * pending-call limit onto typed properties. Each property is read and written through the base
 * indexer under the attribute name in its ConfigurationProperty. Endpoint elements are keyed by
 * address and user elements by GUID text, so entries with the same key collide. AddressExpanded
 * turns a stored endpoint address into a usable one by filling in the local host's FQDN and then
 * environment variables.
 */
using System;
using System.Configuration;
using Pam.Config;

namespace HybridStore.API.Config
{
  public class HybridStoreConfig : PamConfigSectionBase
  {
    [ConfigurationProperty("tenants", IsDefaultCollection = false, IsRequired = false)]
    [ConfigurationCollection(typeof(ConfigurationElementCollection<HybridStoreInstance>))]
    public ConfigurationElementCollection<HybridStoreInstance> HybridStoreTenants
    {
      get => (ConfigurationElementCollection<HybridStoreInstance>)this["tenants"];
      set => this["tenants"] = value;
    }



    [ConfigurationProperty("certificate", IsRequired = false)]
    public string Certificate
    {
      get => (string)this["certificate"];
      set => this["certificate"] = value;
    }

    /// <summary>
    /// The default of 90 applies when the attribute is absent from the section.
    /// </summary>
    [ConfigurationProperty("maxPendingCalls", IsRequired = false, DefaultValue = 90)]
    public int MaxPendingCalls
    {
      get => (int)this["maxPendingCalls"];
      set => this["maxPendingCalls"] = value;
    }


    [ConfigurationProperty("connections", IsDefaultCollection = false, IsRequired = false)]
    [ConfigurationCollection(typeof(ConfigurationElementCollection<HybridStoreEndpoint>))]
    public ConfigurationElementCollection<HybridStoreEndpoint> Connections
    {
      get => (ConfigurationElementCollection<HybridStoreEndpoint>)this["connections"];
      set => this["connections"] = value;
    }

    /// <summary>
    /// Both collections are replaced with new empty ones rather than emptied in place; Certificate
    /// and MaxPendingCalls keep their values.
    /// </summary>
    public void ClearAll()
    {
      HybridStoreTenants = new ConfigurationElementCollection<HybridStoreInstance>();
      Connections = new ConfigurationElementCollection<HybridStoreEndpoint>();
    }

    public bool HasTenants()
    {
      return HybridStoreTenants != null && HybridStoreTenants.Count > 0;
    }

    public bool HasConnections()
    {
      return Connections != null && Connections.Count > 0;
    }

    public override void Clean()
    {
    }
  }

  public class HybridStoreEndpoint : ConfigurationElementForCollection
  {
    [ConfigurationProperty("name", IsRequired = true)]
    public string Name
    {
      get => (string)this["name"];
      set => this["name"] = value;
    }

    [ConfigurationProperty("secure", IsRequired = false)]
    public bool Secure
    {
      get => (bool)this["secure"];
      set => this["secure"] = value;
    }

    [ConfigurationProperty("address", IsRequired = true)]
    public string Address
    {
      get => (string)this["address"];
      set => this["address"] = value;
    }

    [ConfigurationProperty("allowConfig", IsRequired = false)]
    public bool AllowConfig
    {
      get => (bool)this["allowConfig"];
      set => this["allowConfig"] = value;
    }


    [ConfigurationProperty("wcfTimeOutMinutes", IsRequired = false, DefaultValue = 60)]
    public int WcfTimeOut
    {
      get => (int)this["wcfTimeOutMinutes"];
      set => this["wcfTimeOutMinutes"] = value;
    }

    /// <summary>
    /// The key is Address, not Name, so two endpoints with the same name but different addresses
    /// are both kept.
    /// </summary>
    public override object GetElementKey()
    {
      return Address;
    }

    /// <summary>
    /// WcfTimeOut is not compared, so endpoints that differ only in timeout count as equal; string
    /// comparison is ordinal and case-sensitive.
    /// </summary>
    public bool EqualValues(HybridStoreEndpoint other)
    {
      if (other == null)
        return false;

      return
        string.Equals(Name, other.Name) &&
        string.Equals(Address, other.Address) &&
        Secure == other.Secure &&
        AllowConfig == other.AllowConfig;
    }

    /// <summary>
    /// Example: host "srv01" and domain "corp.local" give "srv01.corp.local". If the host name
    /// already contains the domain, nothing is appended. With an empty domain, the host name is
    /// returned without lowercasing.
    /// </summary>
    static string GetHostnameAndDomainName()
    {
      string domainName = System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties().DomainName ?? "";
      string hostName = System.Net.Dns.GetHostName();
      if (string.IsNullOrEmpty(domainName))
      {
        return hostName;
      }
      if (!hostName.Contains(domainName))
      {
        hostName = hostName + "." + domainName;
      }

      return hostName.ToLower();
    }

    /// <summary>
    /// Address with %COMPUTERNAMEFQDN% replaced by actual machine and domain name
    /// </summary>
    public string AddressExpanded
    {
      get
      {
        if (Address == null)
          return null;

        string ret = Address;
        // The placeholder is replaced before environment expansion, so a same-named environment
        // variable never supplies the FQDN.
        if (ret.Contains("%COMPUTERNAMEFQDN%"))
        {
          ret = ret.Replace("%COMPUTERNAMEFQDN%", GetHostnameAndDomainName());
        }

        ret = Environment.ExpandEnvironmentVariables(ret);

        return ret;
      }
    }
  }

  public class HybridStoreUser : ConfigurationElementForCollection
  {
    [ConfigurationProperty("guid", IsRequired = true)]
    public Guid Guid
    {
      get => (Guid)this["guid"];
      set => this["guid"] = value;
    }

    [ConfigurationProperty("rights", IsRequired = true)]
    public HybridStoreRights Rights
    {
      get => (HybridStoreRights)this["rights"];
      set => this["rights"] = value;
    }

    /// <summary>
    /// The key is the GUID in its default hyphenated string form.
    /// </summary>
    public override object GetElementKey()
    {
      return Guid.ToString();
    }
  }
}
