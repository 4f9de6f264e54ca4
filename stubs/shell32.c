/* Stand-in for Windows' shell32.dll, so that DragShrink runs on Linux under Mono.
   It holds SHFileOperationW for the two operations InteropSHFileOperation asks for:
   FO_DELETE (to the user's trash with FOF_ALLOWUNDO, else deleted) and FO_RENAME.
   Only the first path of each list is used. Returns 0 on success, non-zero on failure. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <sys/stat.h>

#define FO_DELETE 3
#define FO_RENAME 4
#define FOF_ALLOWUNDO 0x0040

typedef struct
{
    void *hwnd;
    unsigned int wFunc;
    const unsigned short *pFrom;
    const unsigned short *pTo;
    unsigned short fFlags;
    int fAnyOperationsAborted;
    void *hNameMappings;
    const unsigned short *lpszProgressTitle;
} SHFILEOPSTRUCTW;

/* UTF-16 to UTF-8 */
static void to_utf8(const unsigned short *s, char *out, size_t size)
{
    char *end = out + size - 4;
    for (; *s && out < end; s++)
    {
        unsigned int c = *s;
        if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000)
        {
            c = 0x10000 + ((c - 0xD800) << 10) + (*++s - 0xDC00);
        }
        if (c < 0x80)
        {
            *out++ = c;
        }
        else if (c < 0x800)
        {
            *out++ = 0xC0 | c >> 6;
            *out++ = 0x80 | (c & 0x3F);
        }
        else if (c < 0x10000)
        {
            *out++ = 0xE0 | c >> 12;
            *out++ = 0x80 | (c >> 6 & 0x3F);
            *out++ = 0x80 | (c & 0x3F);
        }
        else
        {
            *out++ = 0xF0 | c >> 18;
            *out++ = 0x80 | (c >> 12 & 0x3F);
            *out++ = 0x80 | (c >> 6 & 0x3F);
            *out++ = 0x80 | (c & 0x3F);
        }
    }
    *out = 0;
}

static int trash(const char *path)
{
    char dir[4096], dest[4096];
    const char *data = getenv("XDG_DATA_HOME");
    if (data && *data)
    {
        snprintf(dir, sizeof dir, "%s/Trash/files", data);
    }
    else
    {
        snprintf(dir, sizeof dir, "%s/.local/share/Trash/files", getenv("HOME"));
    }
    for (char *p = dir + 1; *p; p++)
    {
        if (*p == '/')
        {
            *p = 0;
            mkdir(dir, 0700);
            *p = '/';
        }
    }
    mkdir(dir, 0700);
    const char *name = strrchr(path, '/') ? strrchr(path, '/') + 1 : path;
    snprintf(dest, sizeof dest, "%s/%s", dir, name);
    for (int n = 2; access(dest, F_OK) == 0; n++)
    {
        snprintf(dest, sizeof dest, "%s/%s.%d", dir, name, n);
    }
    return rename(path, dest);
}

int SHFileOperationW(SHFILEOPSTRUCTW *op)
{
    char from[4096], to[4096];
    to_utf8(op->pFrom, from, sizeof from);
    switch (op->wFunc)
    {
        case FO_DELETE:
            return (op->fFlags & FOF_ALLOWUNDO) ? trash(from) != 0 : unlink(from) != 0;
        case FO_RENAME:
            to_utf8(op->pTo, to, sizeof to);
            return rename(from, to) != 0;
        default:
            return 1;
    }
}
