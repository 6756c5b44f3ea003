/*
 * Stand-in for the three kernel32 calls that VIcvApi makes (LoadLibrary, GetProcAddress,
 * FreeLibrary), over dlopen, dlsym and dlclose, for running the library under Mono on Linux.
 * VICVAPI.dll.config sends kernel32.dll here. As Windows looks in the program's folder first,
 * LoadLibrary looks first in the folder that holds this file, then where dlopen looks.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdio.h>
#include <string.h>

void *LoadLibrary(const char *name)
{
    Dl_info self;
    char path[4096];
    void *handle = NULL;

    if (dladdr((void *)LoadLibrary, &self) && self.dli_fname && strchr(self.dli_fname, '/')) {
        int folder = (int)(strrchr(self.dli_fname, '/') - self.dli_fname);
        snprintf(path, sizeof path, "%.*s/%s", folder, self.dli_fname, name);
        handle = dlopen(path, RTLD_NOW);
    }
    return handle ? handle : dlopen(name, RTLD_NOW);
}

void *GetProcAddress(void *module, const char *name)
{
    return dlsym(module, name);
}

int FreeLibrary(void *module)
{
    return dlclose(module) == 0;
}
