// Stand-in for the outside library's licence classes (Pam.License / Nornenia.License). There is no
// licence server here: the provider always refuses, and no licence object can be made.
using System;
using System.ComponentModel;

namespace Pam.License
{
    public class PamLicenseProvider : LicenseProvider
    {
        public override System.ComponentModel.License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
        {
            if (allowExceptions)
                throw new LicenseException(type, instance, "No valid licence: the licence provider always refuses.");
            return null;
        }
    }

    public sealed class PamLicense : System.ComponentModel.License
    {
        private PamLicense()
        {
        }

        public override string LicenseKey => string.Empty;

        public bool IsAllowedComputer => false;

        public bool IsAllowedDate => false;

        public PamLicenseModule FindModule(string name) => null;

        public override void Dispose()
        {
        }
    }

    public sealed class PamLicenseModule
    {
        private PamLicenseModule()
        {
        }

        public long GetValue(string key, long defaultValue) => defaultValue;
    }
}
