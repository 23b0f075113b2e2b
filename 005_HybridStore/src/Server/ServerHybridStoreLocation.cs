/*
 * Pairs a configured location setting with its runtime location instance. Id and Name read from
 * the setting safely when it is null, and IsEqualSetting compares two settings field by field.
 */
using HybridStore.Server.HsLocation;
using HybridStore.API.Config;

namespace HybridStore.Server
{
    class ServerHybridStoreLocation
    {
        public HybridStoreLocation LocationSetting
        {
            get;
            set;
        }

        public int Id
        {
            get
            {
                return LocationSetting != null ? LocationSetting.LocationId : 0;
            }
        }

        public string Name
        {
            get
            {
                // "<not set>" means there is no setting at all; "<no name>" means a setting exists
                // but its Name is null.
                return LocationSetting != null ? (LocationSetting.Name ?? "<no name>") : "<not set>";
            }
        }

        public IHybridStoreLocation LocationInstance
        {
            get;
            set;
        }

        /// <summary>
        /// Returns true when both references are the same, including both null, and false when only
        /// one is null. Otherwise it compares id, name, type and the LocationDef arrays through
        /// ServerUtils.ArraysEqual. LocationInstance is never compared.
        /// </summary>
        public bool IsEqualSetting(HybridStoreLocation b)
        {
            HybridStoreLocation a = this.LocationSetting;

            if (a == b)
            {
                return true;
            }

            if (a == null || b == null)
            {
                return false;
            }

            return a.LocationId == b.LocationId &&
                   a.Name == b.Name &&
                   a.LocationType == b.LocationType &&
                   ServerUtils.ArraysEqual(a.LocationDef, b.LocationDef);
        }
    }
}
