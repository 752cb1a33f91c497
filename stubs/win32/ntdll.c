/* Stand-in for ntdll.dll's RtlGetVersion on Linux: reports the Windows version in the environment
   variable WINDOWS_VERSION ("6.1.7601"), by default 10.0.19045. */
#include <stdio.h>
#include <stdlib.h>

typedef struct
{
    unsigned int size, major, minor, build, platform;
} VersionInfo;

int RtlGetVersion(VersionInfo *info)
{
    const char *version = getenv("WINDOWS_VERSION");
    info->major = 10;
    info->minor = 0;
    info->build = 19045;
    if (version != NULL)
    {
        sscanf(version, "%u.%u.%u", &info->major, &info->minor, &info->build);
    }
    info->platform = 2;
    return 0;
}
