/*
 * Stand-in for Mpr.dll (Windows network-share connections), built by the build with gcc as
 * libMpr.dll.so so that FilePathLocation's DllImports resolve on Linux. Connecting a Windows share
 * with a user and password is a service of the Windows host that this machine does not have, so
 * WNetAddConnection2 refuses with "operation not supported" (the code's Win32Exception shows that
 * message); WNetCancelConnection2 has no connection to cancel and reports success.
 */
#include <errno.h>
#include <stdint.h>

int WNetAddConnection2(void *netResource, const uint16_t *password, const uint16_t *user, uint32_t flags)
{
    (void)netResource; (void)password; (void)user; (void)flags;
    return EOPNOTSUPP;
}

uint32_t WNetCancelConnection2(const uint16_t *name, uint32_t flags, int force)
{
    (void)name; (void)flags; (void)force;
    return 0;
}
