/*
 * Stand-in for Shlwapi.dll, built by the build with gcc as libShlwapi.dll.so so that
 * FilePathLocation's DllImport resolves on Linux: PathIsDirectoryEmpty on a POSIX directory.
 */
#include <dirent.h>
#include <string.h>
#include "utf16.h"

/* TRUE only for an existing directory without entries other than "." and "..". */
int PathIsDirectoryEmpty(const uint16_t *directory)
{
    char *path = utf16_to_utf8(directory);
    DIR *dir = path ? opendir(path) : 0;
    free(path);
    if (!dir) return 0;
    int empty = 1;
    struct dirent *entry;
    while ((entry = readdir(dir)) != 0)
    {
        if (strcmp(entry->d_name, ".") != 0 && strcmp(entry->d_name, "..") != 0)
        {
            empty = 0;
            break;
        }
    }
    closedir(dir);
    return empty;
}
