/* A stand-in for the CAD host's exports that the plug-in reaches through
   GetModuleHandle(NULL) + GetProcAddress, for running the plug-in off Windows. Host.exe loads it
   with dlopen(RTLD_NOW | RTLD_GLOBAL) so its symbols join the process's global scope.
   Strings handed back are malloc'd: the plug-in frees them with Marshal.FreeCoTaskMem. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

static char *copy(const char *s)
{
    char *p = malloc(strlen(s) + 1);
    if (p != NULL)
        strcpy(p, s);
    return p;
}

/* a malloc'd copy of path with '\' turned into '/' */
static char *unix_path(const char *path)
{
    char *p = copy(path), *s;
    if (p != NULL)
        for (s = p; *s; s++)
            if (*s == '\\')
                *s = '/';
    return p;
}

static int file_exists(const char *path)
{
    char *p = unix_path(path);
    FILE *f = p ? fopen(p, "rb") : NULL;
    free(p);
    if (f == NULL)
        return 0;
    fclose(f);
    return 1;
}

/* the stand-in speaks English only: the text comes back unchanged */
int AdxTranslateStringFromEngToNat(const char *eng, char **nat, int forInterface)
{
    (void)forInterface;
    *nat = copy(eng ? eng : "");
    return 1;
}

int AdxGetDlgString(int id, char **text)
{
    if (id == 5086)
        *text = copy("Info");
    else if (id == 6629)
        *text = copy("http://localhost/objectbrowser-host-stand-in/info.html");
    else
        *text = copy(""); /* no such string */
    return 1;
}

int AdxPositObject(const char *path, const char *name, const char *code, const char *descr,
                   const char *value, double relHeight)
{
    printf("AdxPositObject: 3ds=\"%s\" name=\"%s\" code=\"%s\" description=\"%s\" value=\"%s\" "
           "relheight=%g exists=%s\n",
           path, name, code, descr, value, relHeight, file_exists(path) ? "yes" : "no");
    fflush(stdout);
    return 1;
}

int AdxRefreshPreviewInDC(const char *previewPath)
{
    printf("AdxRefreshPreviewInDC: \"%s\"\n", previewPath);
    fflush(stdout);
    return 1;
}

/* The host converts a SketchUp file; the stand-in writes a minimal 3DS file (main chunk with a
   version chunk and an empty editor chunk) beside it, same name with .3ds, and hands its path back. */
int AdxConvertSkpTo3DS(const char *skpPath, char **path3ds)
{
    static const unsigned char minimal[22] = {
        0x4D, 0x4D, 22, 0, 0, 0,        /* main chunk, 22 bytes */
        0x02, 0x00, 10, 0, 0, 0, 3, 0, 0, 0, /* version 3 */
        0x3D, 0x3D, 6, 0, 0, 0          /* empty editor chunk */
    };
    char *p, *out, *dot, *slash;
    FILE *f;

    if (!file_exists(skpPath))
        return 0;
    p = unix_path(skpPath);
    out = p ? malloc(strlen(p) + 5) : NULL;
    if (out == NULL) {
        free(p);
        return 0;
    }
    strcpy(out, p);
    free(p);
    dot = strrchr(out, '.');
    slash = strrchr(out, '/');
    if (dot != NULL && (slash == NULL || dot > slash))
        *dot = '\0';
    strcat(out, ".3ds");

    f = fopen(out, "wb");
    if (f == NULL) {
        free(out);
        return 0;
    }
    fwrite(minimal, 1, sizeof minimal, f);
    fclose(f);
    printf("AdxConvertSkpTo3DS: \"%s\" -> \"%s\"\n", skpPath, out);
    fflush(stdout);
    *path3ds = out;
    return 1;
}
