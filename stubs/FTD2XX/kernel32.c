/*
 * Stand-in for the two Windows kernel32 calls (LoadLibrary, FreeLibrary) with which 348's Ftdi
 * wrapper loads the FTDI driver library before using it. LoadLibrary opens the named library with
 * dlopen, first beside this library (the program's folder), then on the usual search path.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <limits.h>
#include <stdio.h>
#include <string.h>

void *LoadLibrary(const char *name)
{
    Dl_info info;
    if (dladdr((void *)LoadLibrary, &info) != 0 && info.dli_fname != NULL)
    {
        char path[PATH_MAX];
        const char *slash = strrchr(info.dli_fname, '/');
        if (slash != NULL)
        {
            snprintf(path, sizeof path, "%.*s/%s", (int)(slash - info.dli_fname), info.dli_fname, name);
            void *handle = dlopen(path, RTLD_NOW);
            if (handle != NULL)
                return handle;
        }
    }
    return dlopen(name, RTLD_NOW);
}

int FreeLibrary(void *module)
{
    return module != NULL && dlclose(module) == 0;
}
