/*
 * Windows shell stand-in: replaces the two calls the plug-in makes into the Windows shell
 * (Shell32's SHGetFileInfo and User32's DestroyIcon, mapped here by
 * Alrelia.SurroundSCM.VSIPAdapter.dll.config) for its file and folder icons. Under Mono an icon
 * handle is a GDI+ bitmap of libgdiplus, so the icon is drawn as one: a plain page for a file,
 * a plain folder for a folder.
 */
#include <dlfcn.h>
#include <stdint.h>
#include <string.h>

#define SHGFI_LARGEICON 0x0
#define SHGFI_SMALLICON 0x1
#define FILE_ATTRIBUTE_DIRECTORY 0x10
#define PixelFormat32bppARGB 0x26200A

typedef struct {
    void *hIcon;
    int iIcon;
    unsigned dwAttributes;
    char szDisplayName[260];
    char szTypeName[80];
} SHFILEINFO;

typedef struct {
    unsigned version;
    void *debugCallback;
    int suppressBackgroundThread;
    int suppressExternalCodecs;
} GdiplusStartupInput;

static void *gdiplus(const char *name)
{
    static void *library;
    if (!library)
        library = dlopen("libgdiplus.so.0", RTLD_LAZY);
    return library ? dlsym(library, name) : NULL;
}

uintptr_t SHGetFileInfo(const char *path, unsigned attributes, SHFILEINFO *info, unsigned size, unsigned flags)
{
    int (*startup)(unsigned long *, const GdiplusStartupInput *, void *) = gdiplus("GdiplusStartup");
    int (*create)(int, int, int, int, unsigned char *, void **) = gdiplus("GdipCreateBitmapFromScan0");
    int (*setPixel)(void *, int, int, uint32_t) = gdiplus("GdipBitmapSetPixel");
    GdiplusStartupInput input = { 1, NULL, 0, 0 };
    unsigned long token;
    int side = flags & SHGFI_SMALLICON ? 16 : 32, folder = attributes & FILE_ATTRIBUTE_DIRECTORY;
    memset(info, 0, size);
    if (!startup || !create || !setPixel || startup(&token, &input, NULL) != 0 ||
        create(side, side, 0, PixelFormat32bppARGB, NULL, &info->hIcon) != 0)
        return 0;
    for (int y = side / 8; y < side - side / 8; y++)
        for (int x = side / 8; x < side - side / 8; x++) {
            int edge = y == side / 8 || x == side / 8 || y == side - side / 8 - 1 || x == side - side / 8 - 1;
            setPixel(info->hIcon, x, y, edge ? 0xFF606060u : folder ? 0xFFF0D060u : 0xFFFFFFFFu);
        }
    return 1;
}

int DestroyIcon(void *icon)
{
    int (*dispose)(void *) = gdiplus("GdipDisposeImage");
    return dispose && dispose(icon) == 0;
}
