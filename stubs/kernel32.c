/* Plain stand-in for Windows' kernel32, built as libkernel32.so: only the two calls that
   DataPUtilWrapper imports, LoadLibrary over dlopen and GetProcAddress over dlsym. */
#include <dlfcn.h>

void *LoadLibrary(const char *lpFileName)
{
    return dlopen(lpFileName, RTLD_NOW);
}

void *GetProcAddress(void *hModule, const char *procName)
{
    return dlsym(hModule, procName);
}
