/* A stand-in for the 3D conversion engine at3dx.dll, for running the plug-in off Windows.
   It renders nothing: it remembers the model last read (a checksum of its bytes, and the bytes
   themselves when they came from a 3DS file) and writes a one-colour BMP or a 3DS file from it.
   Each At3dModule loads its own copy of this library, so the state below is per instance. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define IN_3DSTUDIO 6
#define OUT_3DSTUDIO_BINARY 8
#define OUT_BMP 18

static int has_model;            /* a model was read since the last clear */
static unsigned long model_sum;  /* FNV-1a checksum of the model's bytes */
static unsigned char *model_3ds; /* the bytes of a model read from a 3DS file, else NULL */
static long model_3ds_len;
static int pic_w = 200, pic_h = 200;
static void *parent;
static double camera_distance = 1.0;

static unsigned long checksum(const unsigned char *p, long n)
{
    unsigned long h = 2166136261UL;
    long i;
    for (i = 0; i < n; i++)
        h = ((h ^ p[i]) * 16777619UL) & 0xFFFFFFFFUL;
    return h;
}

static void forget_model(void)
{
    free(model_3ds);
    model_3ds = NULL;
    model_3ds_len = 0;
    has_model = 0;
    model_sum = 0;
}

/* a copy of path with '\' turned into '/'; the caller frees it */
static char *unix_path(const char *path)
{
    char *p, *s;
    if (path == NULL)
        return NULL;
    p = malloc(strlen(path) + 1);
    if (p == NULL)
        return NULL;
    strcpy(p, path);
    for (s = p; *s; s++)
        if (*s == '\\')
            *s = '/';
    return p;
}

static void put16(unsigned char *b, unsigned v) { b[0] = v & 0xFF; b[1] = (v >> 8) & 0xFF; }
static void put32(unsigned char *b, unsigned long v)
{
    put16(b, (unsigned)(v & 0xFFFF));
    put16(b + 2, (unsigned)((v >> 16) & 0xFFFF));
}

static void write_bmp(FILE *f)
{
    unsigned char head[54], *row;
    unsigned char r = 200, g = 200, b = 200; /* light grey when no model */
    long stride = ((long)pic_w * 3 + 3) / 4 * 4;
    int x, y;

    if (has_model) {
        /* keep the colour in a middle range so it shows on white and black alike */
        r = (unsigned char)(40 + (model_sum & 0xFF) % 176);
        g = (unsigned char)(40 + ((model_sum >> 8) & 0xFF) % 176);
        b = (unsigned char)(40 + ((model_sum >> 16) & 0xFF) % 176);
    }
    memset(head, 0, sizeof head);
    head[0] = 'B';
    head[1] = 'M';
    put32(head + 2, 54 + stride * pic_h); /* file size */
    put32(head + 10, 54);                 /* pixel data offset */
    put32(head + 14, 40);                 /* BITMAPINFOHEADER size */
    put32(head + 18, (unsigned long)pic_w);
    put32(head + 22, (unsigned long)pic_h);
    put16(head + 26, 1);                  /* planes */
    put16(head + 28, 24);                 /* bits per pixel */
    put32(head + 34, stride * pic_h);     /* image size */
    put32(head + 38, 2835);               /* 72 dpi */
    put32(head + 42, 2835);
    fwrite(head, 1, sizeof head, f);

    row = calloc(1, stride);
    if (row == NULL)
        return;
    for (x = 0; x < pic_w; x++) {
        row[x * 3] = b;
        row[x * 3 + 1] = g;
        row[x * 3 + 2] = r;
    }
    for (y = 0; y < pic_h; y++)
        fwrite(row, 1, stride, f);
    free(row);
}

static void write_3ds(FILE *f)
{
    unsigned char m[22];

    if (model_3ds != NULL) {
        fwrite(model_3ds, 1, model_3ds_len, f);
        return;
    }
    /* main chunk 0x4D4D: version chunk 0x0002 (3) and an empty editor chunk 0x3D3D */
    put16(m, 0x4D4D);
    put32(m + 2, 22);
    put16(m + 6, 0x0002);
    put32(m + 8, 10);
    put32(m + 12, 3);
    put16(m + 16, 0x3D3D);
    put32(m + 18, 6);
    fwrite(m, 1, sizeof m, f);
}

void At3d_Clear(void) { forget_model(); }
int At3d_Start(void) { return 1; }
int At3d_Stop(void) { forget_model(); return 1; }

int At3d_Read(int type, const char *path, double d)
{
    char *p = unix_path(path);
    FILE *f;
    unsigned char *buf = NULL;
    long n = 0, cap = 0;
    size_t got;

    (void)d;
    f = p ? fopen(p, "rb") : NULL;
    free(p);
    if (f == NULL)
        return 0;
    for (;;) {
        if (n == cap) {
            unsigned char *nb = realloc(buf, cap ? cap * 2 : 65536);
            if (nb == NULL) {
                free(buf);
                fclose(f);
                return 0;
            }
            buf = nb;
            cap = cap ? cap * 2 : 65536;
        }
        got = fread(buf + n, 1, cap - n, f);
        if (got == 0)
            break;
        n += (long)got;
    }
    fclose(f);

    forget_model();
    has_model = 1;
    model_sum = checksum(buf, n);
    if (type == IN_3DSTUDIO) {
        model_3ds = buf;
        model_3ds_len = n;
    } else {
        free(buf);
    }
    return 1;
}

int At3d_BufferRead(int type, double d, const char *data, int len)
{
    (void)type;
    (void)d;
    if (data == NULL || len <= 0 || data[0] == '\0')
        return 0;
    forget_model();
    has_model = 1;
    model_sum = checksum((const unsigned char *)data, (long)strlen(data));
    return 1;
}

void At3d_Write(int type, const char *path, double d)
{
    char *p;
    FILE *f;

    (void)d;
    if (type != OUT_BMP && type != OUT_3DSTUDIO_BINARY)
        return;
    p = unix_path(path);
    f = p ? fopen(p, "wb") : NULL;
    free(p);
    if (f == NULL)
        return;
    if (type == OUT_BMP)
        write_bmp(f);
    else
        write_3ds(f);
    fclose(f);
}

void At3d_Size(int w, int h)
{
    if (w > 0 && h > 0) {
        pic_w = w;
        pic_h = h;
    }
}

void *At3d_SetParent(void *window)
{
    void *old = parent;
    parent = window;
    return old;
}

int At3d_SetCameraDistance(double d) { camera_distance = d; return 1; }

int At3d_GetCameraDistance(double *ds)
{
    if (ds == NULL)
        return 0;
    ds[0] = camera_distance;
    return 1;
}

/* the rest only steer drawing, which the stand-in does not do */
void At3d_FormStyle(int style) { (void)style; }
int At3d_PreBufferWrite(int type) { (void)type; return 0; }
void At3d_BufferWrite(int type, double d, char *buf, int len) { (void)type; (void)d; (void)buf; (void)len; }
void At3d_Show(void) {}
void At3d_Hide(void) {}
int At3d_SetLayerTransform(const char *layer, float *m) { (void)layer; (void)m; return 0; }
int At3d_LayerCount(void) { return 0; }
void At3d_Position(int x, int y) { (void)x; (void)y; }
void At3d_WriteFlag(int flag, int on) { (void)flag; (void)on; }
void At3d_RotateCamera(int mode, double a, double b, double c) { (void)mode; (void)a; (void)b; (void)c; }
void At3d_PaintSolid(void) {}
void At3d_PaintShaded(void) {}
void At3d_DrawWireframe(void) {}
void At3d_ZoomIn(void) {}
void At3d_ZoomOut(void) {}
void At3d_VertNormAllCalculate(void) {}
void At3d_RenderOpenGLScene(void) {}
int At3d_SetColorMap(int index, float *colors) { (void)index; (void)colors; return 0; }
void At3d_MergeObjects(int mode) { (void)mode; }
