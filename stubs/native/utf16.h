/* Shared by the native stand-ins in stubs/native (ludp.c, nativemodel.c); not a stand-in itself.
 * The program's DllImports with CharSet.Unicode pass UTF-16 strings (wchar_t on Windows, 2 bytes),
 * and their paths use the Windows separator: these helpers turn them into UTF-8 paths here. */
#ifndef STUBS_NATIVE_UTF16_H
#define STUBS_NATIVE_UTF16_H

#include <errno.h>
#include <stddef.h>
#include <stdint.h>
#include <string.h>
#include <sys/stat.h>

typedef uint16_t char16;

/* UTF-16 (NUL-terminated) to UTF-8, cut at cap - 1 bytes. A NULL string gives "". */
static void utf16_to_utf8(const char16 *s, char *out, size_t cap)
{
    size_t n = 0;
    while (s && *s && n + 4 < cap) {
        uint32_t c = *s++;
        if (c >= 0xD800 && c < 0xDC00 && *s >= 0xDC00 && *s < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*s++ - 0xDC00);
        if (c < 0x80) {
            out[n++] = (char)c;
        } else if (c < 0x800) {
            out[n++] = (char)(0xC0 | (c >> 6));
            out[n++] = (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            out[n++] = (char)(0xE0 | (c >> 12));
            out[n++] = (char)(0x80 | ((c >> 6) & 0x3F));
            out[n++] = (char)(0x80 | (c & 0x3F));
        } else {
            out[n++] = (char)(0xF0 | (c >> 18));
            out[n++] = (char)(0x80 | ((c >> 12) & 0x3F));
            out[n++] = (char)(0x80 | ((c >> 6) & 0x3F));
            out[n++] = (char)(0x80 | (c & 0x3F));
        }
    }
    out[n] = '\0';
}

/* ASCII text (ids) to UTF-16. */
static void ascii_to_utf16(const char *s, char16 *out, size_t cap)
{
    size_t n = 0;
    while (*s && n + 1 < cap)
        out[n++] = (unsigned char)*s++;
    out[n] = 0;
}

/* A UTF-16 Windows path to a UTF-8 path here: '\' becomes '/'. */
static void path_from_utf16(const char16 *s, char *out, size_t cap)
{
    utf16_to_utf8(s, out, cap);
    for (char *p = out; *p; p++)
        if (*p == '\\')
            *p = '/';
}

/* mkdir -p; 0 when the folder exists afterwards. */
static int make_dirs(const char *path)
{
    char buf[4096];
    size_t len = strlen(path);
    if (len == 0 || len >= sizeof buf)
        return -1;
    memcpy(buf, path, len + 1);
    for (char *p = buf + 1; *p; p++) {
        if (*p == '/') {
            *p = '\0';
            if (mkdir(buf, 0755) != 0 && errno != EEXIST)
                return -1;
            *p = '/';
        }
    }
    if (mkdir(buf, 0755) != 0 && errno != EEXIST)
        return -1;
    return 0;
}

#endif
