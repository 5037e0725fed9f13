/* Stand-in for kernel32's library loading (LoadLibraryA, GetProcAddress, FreeLibrary), which
   WindowsKernelUtils calls: over dlopen, dlsym and dlclose. */
#include <dlfcn.h>

void *LoadLibraryA(const char *fileName)
{
    return dlopen(fileName, RTLD_NOW);
}

void *GetProcAddress(void *module, const char *procName)
{
    return dlsym(module, procName);
}

int FreeLibrary(void *module)
{
    return dlclose(module) == 0;
}
