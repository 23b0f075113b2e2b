/*
 * Stand-in for the Windows file API of kernel32.dll, built by the build with gcc as
 * libkernel32.dll.so so that MultipleFileStream's DllImports resolve on Linux.
 * Only the functions the code calls: CreateFile (opens the path with open(2) and returns the
 * descriptor as the handle) and SetFileTime (sets the file times with futimens(2)).
 * Windows share modes have no POSIX counterpart and are not enforced; a creation time cannot be
 * set on Linux and is left as it is. Errors leave errno set, which the runtime hands to
 * Marshal.GetLastWin32Error.
 */
#define _GNU_SOURCE
#include <errno.h>
#include <fcntl.h>
#include <stdint.h>
#include <sys/stat.h>
#include <time.h>
#include "utf16.h"

#define GENERIC_READ 0x80000000u
#define GENERIC_WRITE 0x40000000u
#define FILE_ATTRIBUTE_READONLY 0x1u
/* FILETIME: 100-ns intervals since 1601-01-01; 11644473600 s lie between 1601 and 1970. */
#define EPOCH_DIFF_100NS 116444736000000000LL

intptr_t CreateFile(const uint16_t *name, uint32_t access, uint32_t share, void *security,
                    uint32_t disposition, uint32_t attributes, void *templ)
{
    int flags;
    (void)share; (void)security; (void)templ;
    if ((access & GENERIC_READ) && (access & GENERIC_WRITE))
        flags = O_RDWR;
    else if (access & GENERIC_WRITE)
        flags = O_WRONLY;
    else
        flags = O_RDONLY; /* GENERIC_READ, or attribute access only */

    switch (disposition) /* FileMode values are the Win32 creation dispositions */
    {
    case 1: flags |= O_CREAT | O_EXCL; break;  /* CREATE_NEW */
    case 2: flags |= O_CREAT | O_TRUNC; break; /* CREATE_ALWAYS */
    case 3: break;                             /* OPEN_EXISTING */
    case 4: flags |= O_CREAT; break;           /* OPEN_ALWAYS */
    case 5: flags |= O_TRUNC; break;           /* TRUNCATE_EXISTING */
    default: errno = EINVAL; return -1;
    }
    /* A read-only attribute on a new file becomes a mode without write permission. */
    mode_t mode = (attributes & FILE_ATTRIBUTE_READONLY) ? 0444 : 0666;
    char *path = utf16_to_utf8(name);
    if (!path) { errno = ENOMEM; return -1; }
    int fd = open(path, flags | O_CLOEXEC, mode);
    int err = errno;
    free(path);
    errno = err;
    return fd < 0 ? -1 : fd;
}

static void to_timespec(const int64_t *filetime, struct timespec *ts)
{
    if (filetime == 0)
    {
        ts->tv_sec = 0;
        ts->tv_nsec = UTIME_OMIT;
        return;
    }
    int64_t t = *filetime - EPOCH_DIFF_100NS;
    int64_t sec = t / 10000000, rest = t % 10000000;
    if (rest < 0) { rest += 10000000; sec--; }
    ts->tv_sec = (time_t)sec;
    ts->tv_nsec = (long)(rest * 100);
}

/* Returns non-zero on success, as the Win32 BOOL does; a null pointer leaves that time unchanged. */
int SetFileTime(intptr_t handle, const int64_t *creation, const int64_t *lastAccess, const int64_t *lastWrite)
{
    struct timespec times[2];
    (void)creation;
    to_timespec(lastAccess, &times[0]);
    to_timespec(lastWrite, &times[1]);
    return futimens((int)handle, times) == 0;
}
