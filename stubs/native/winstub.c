/* A stand-in for the few kernel32.dll / msvcrt.dll calls the plug-in makes, for running the
   plug-in off Windows (Mono on Linux). Mapped in by ObjectBrowser.dll.config (dllmap). */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <fenv.h>
#include <stdlib.h>
#include <string.h>

/* NULL: the process's main program (its global symbol scope); a name: an already loaded module. */
void *GetModuleHandle(const char *name)
{
    if (name == NULL)
        return dlopen(NULL, RTLD_NOW);
    return dlopen(name, RTLD_NOW | RTLD_NOLOAD);
}

void *GetProcAddress(void *module, const char *name)
{
    if (module == NULL || name == NULL)
        return NULL;
    return dlsym(module, name);
}

/* Windows paths may hold '\' separators. */
void *LoadLibrary(const char *path)
{
    char *p, *s;
    void *h;

    if (path == NULL)
        return NULL;
    p = strdup(path);
    if (p == NULL)
        return NULL;
    for (s = p; *s; s++)
        if (*s == '\\')
            *s = '/';
    h = dlopen(p, RTLD_NOW | RTLD_LOCAL);
    free(p);
    return h;
}

int FreeLibrary(void *module)
{
    if (module == NULL)
        return 0;
    return dlclose(module) == 0;
}

void _fpreset(void)
{
    fesetenv(FE_DFL_ENV);
}
