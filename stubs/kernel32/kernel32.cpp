// Stand-in for kernel32.dll, the Windows loader: the conversion library (004) calls LoadLibrary to load
// its engine from the folder given to CPDFConverter.InitLibrary. Here LoadLibrary is dlopen.
#include <dlfcn.h>

extern "C" void* LoadLibrary(const char* fileName)
{
    return fileName ? dlopen(fileName, RTLD_NOW | RTLD_GLOBAL) : nullptr;
}
