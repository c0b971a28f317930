/* A stand-in for the few kernel32.dll / msvcrt.dll calls the plug-in makes, for running the
   plug-in off Windows (Mono on Linux). Mapped in by ObjectBrowser.dll.config (dllmap). */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <fenv.h>
#include <pthread.h>
#include <stdlib.h>
#include <string.h>

/* The modules LoadLibrary loaded and not yet freed, each with its count: as on Windows, freeing a
   module that is no longer loaded fails instead of touching it. */
#define MAX_MODULES 64
static void *loaded[MAX_MODULES];
static int counts[MAX_MODULES];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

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
    if (h != NULL) {
        int i, free_slot = -1;
        pthread_mutex_lock(&lock);
        for (i = 0; i < MAX_MODULES && loaded[i] != h; i++)
            if (loaded[i] == NULL && free_slot < 0)
                free_slot = i;
        if (i < MAX_MODULES)
            counts[i]++;
        else if (free_slot >= 0) {
            loaded[free_slot] = h;
            counts[free_slot] = 1;
        }
        pthread_mutex_unlock(&lock);
    }
    return h;
}

int FreeLibrary(void *module)
{
    int i, ok = 0;
    if (module == NULL)
        return 0;
    pthread_mutex_lock(&lock);
    for (i = 0; i < MAX_MODULES; i++)
        if (loaded[i] == module) {
            ok = dlclose(module) == 0;
            if (--counts[i] == 0)
                loaded[i] = NULL;
            break;
        }
    pthread_mutex_unlock(&lock);
    return ok;
}

void _fpreset(void)
{
    fesetenv(FE_DFL_ENV);
}
