/*
 * Three-state switch; Auto is zero, so a default value means Auto.
 */
using HybridStore.API.Config;

namespace HybridStore.API.HsLocation
{
    public enum OptionValue
    {
        Auto = 0,
        On = 1,
        Off = 2,
    }

}
