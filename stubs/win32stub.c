/*
 * Stand-in for the Win32 DLLs gdi32 and kernel32, which Linux lacks: the calls
 * the player makes (CreateCompatibleDC, SelectObject, DeleteObject, DeleteDC, StretchBlt,
 * SetStretchBltMode, GetTickCount), done on Mono's own handles. Under Mono,
 * Graphics.GetHdc() hands out libgdiplus's GpGraphics and Bitmap.GetHbitmap()
 * a GpBitmap; a memory DC is a small record holding the selected object.
 * App.config maps gdi32.dll and kernel32.dll to this library.
 */
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <time.h>

typedef int GpStatus;
extern GpStatus GdipGetDC(void *graphics, void **hdc);
extern GpStatus GdipReleaseDC(void *graphics, void *hdc);
extern GpStatus GdipGetInterpolationMode(void *graphics, int *mode);
extern GpStatus GdipSetInterpolationMode(void *graphics, int mode);
extern GpStatus GdipDrawImageRectRectI(void *graphics, void *image, int dstx, int dsty, int dstwidth, int dstheight,
    int srcx, int srcy, int srcwidth, int srcheight, int srcUnit, void *attributes, void *callback, void *data);
extern GpStatus GdipDisposeImage(void *image);
extern GpStatus GdipGetImagePixelFormat(void *image, int *format);
extern GpStatus GdipGetImageWidth(void *image, unsigned *width);
extern GpStatus GdipGetImageHeight(void *image, unsigned *height);
typedef struct { int X, Y, Width, Height; } GpRect;
/* libgdiplus fills its own, longer record (palette, properties, dpi ...) behind these fields */
typedef struct { unsigned Width, Height; int Stride; int PixelFormat; void *Scan0; uintptr_t Reserved; char rest[128]; } BitmapData;
extern GpStatus GdipBitmapLockBits(void *bitmap, const GpRect *rect, unsigned flags, int format, BitmapData *data);
extern GpStatus GdipBitmapUnlockBits(void *bitmap, BitmapData *data);
extern GpStatus GdipCreateBitmapFromScan0(int width, int height, int stride, int format, void *scan0, void **bitmap);

#define STRETCH_DELETESCANS 3
#define STRETCH_HALFTONE 4
#define InterpolationModeNearestNeighbor 5
#define InterpolationModeHighQualityBilinear 6
#define UnitPixel 2
#define PixelFormat24bppRGB 0x21808
#define PixelFormat32bppARGB 0x26200A
#define ImageLockModeRead 1
#define ImageLockModeWrite 2

typedef struct memdc {
    struct memdc *next;
    void *object;
} memdc;

static memdc *dcs;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

/* The link that points at record h, or the list's end when h is no record of ours */
static memdc **link_of(void *h)
{
    memdc **p;
    for (p = &dcs; *p && *p != h; p = &(*p)->next)
        ;
    return p;
}

void *CreateCompatibleDC(void *hdc)
{
    memdc *d = calloc(1, sizeof(memdc));
    (void)hdc;
    if (!d)
        return NULL;
    pthread_mutex_lock(&lock);
    d->next = dcs;
    dcs = d;
    pthread_mutex_unlock(&lock);
    return d;
}

void *SelectObject(void *hdc, void *obj)
{
    void *old = NULL;
    memdc *d;
    pthread_mutex_lock(&lock);
    if ((d = *link_of(hdc))) {
        old = d->object;
        d->object = obj;
    }
    pthread_mutex_unlock(&lock);
    return old;
}

int DeleteDC(void *hdc)
{
    memdc **p;
    pthread_mutex_lock(&lock);
    p = link_of(hdc);
    if (!*p) {
        pthread_mutex_unlock(&lock);
        return 0;
    }
    *p = ((memdc *)hdc)->next;
    pthread_mutex_unlock(&lock);
    free(hdc);
    return 1;
}

/* As in Win32, a DC is no object: DeleteObject refuses it, and DeleteDC frees it */
int DeleteObject(void *h)
{
    int dc;
    if (!h)
        return 0;
    pthread_mutex_lock(&lock);
    dc = *link_of(h) != NULL;
    pthread_mutex_unlock(&lock);
    return !dc && GdipDisposeImage(h) == 0;
}

/* The destination is a Graphics whose DC is taken: libgdiplus refuses to draw on it
 * (ObjectBusy) until the DC is released, so release it around the call. */
int SetStretchBltMode(void *hdc, int mode)
{
    int old = 0;
    void *dc;
    if (GdipReleaseDC(hdc, hdc) != 0)
        return 0;
    GdipGetInterpolationMode(hdc, &old);
    GdipSetInterpolationMode(hdc, mode == STRETCH_HALFTONE ? InterpolationModeHighQualityBilinear : InterpolationModeNearestNeighbor);
    GdipGetDC(hdc, &dc);
    return old == InterpolationModeHighQualityBilinear ? STRETCH_HALFTONE : STRETCH_DELETESCANS;
}

/* libgdiplus 6.1 reads a 24-bit bitmap made on packed rows (a DIB such as the player's
 * frames) at four bytes a pixel, and hands such rows out unchanged when locked as 32-bit:
 * take the packed BGR rows that way, copy them into a 32-bit bitmap and draw that */
static GpStatus draw(void *dest, void *image, int x, int y, int w, int h, int sx, int sy, int sw, int sh)
{
    int format = 0, row, col;
    unsigned width = 0, height = 0;
    void *copy = NULL;
    BitmapData src = { 0 }, dst = { 0 };
    GpRect rect;
    GpStatus status;
    GdipGetImagePixelFormat(image, &format);
    if (format != PixelFormat24bppRGB)
        return GdipDrawImageRectRectI(dest, image, x, y, w, h, sx, sy, sw, sh, UnitPixel, NULL, NULL, NULL);
    GdipGetImageWidth(image, &width);
    GdipGetImageHeight(image, &height);
    rect.X = rect.Y = 0;
    rect.Width = (int)width;
    rect.Height = (int)height;
    if ((status = GdipBitmapLockBits(image, &rect, ImageLockModeRead, PixelFormat32bppARGB, &src)) != 0)
        return status;
    if ((status = GdipCreateBitmapFromScan0(rect.Width, rect.Height, 0, PixelFormat32bppARGB, NULL, &copy)) == 0
        && (status = GdipBitmapLockBits(copy, &rect, ImageLockModeWrite, PixelFormat32bppARGB, &dst)) == 0) {
        for (row = 0; row < rect.Height; row++) {
            const unsigned char *s = (const unsigned char *)src.Scan0 + (long)row * src.Stride;
            unsigned char *d = (unsigned char *)dst.Scan0 + (long)row * dst.Stride;
            for (col = 0; col < rect.Width; col++, s += 3, d += 4) {
                d[0] = s[0];
                d[1] = s[1];
                d[2] = s[2];
                d[3] = 255;
            }
        }
        GdipBitmapUnlockBits(copy, &dst);
        status = GdipDrawImageRectRectI(dest, copy, x, y, w, h, sx, sy, sw, sh, UnitPixel, NULL, NULL, NULL);
    }
    GdipBitmapUnlockBits(image, &src);
    if (copy)
        GdipDisposeImage(copy);
    return status;
}

int StretchBlt(void *dest, int x, int y, int w, int h, void *src, int sx, int sy, int sw, int sh, int rop)
{
    void *image = NULL, *dc;
    memdc *d;
    GpStatus status;
    (void)rop;
    pthread_mutex_lock(&lock);
    if ((d = *link_of(src)))
        image = d->object;
    pthread_mutex_unlock(&lock);
    if (!image || GdipReleaseDC(dest, dest) != 0)
        return 0;
    status = draw(dest, image, x, y, w, h, sx, sy, sw, sh);
    GdipGetDC(dest, &dc);
    return status == 0;
}

uint32_t GetTickCount(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (uint32_t)(ts.tv_sec * 1000 + ts.tv_nsec / 1000000);
}
