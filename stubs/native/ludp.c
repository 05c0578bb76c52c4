/* Stand-in for ludp.dll, the program's usage-telemetry library, called through
 * Evritra.Voice.Common/src/LUDP/NativeMethods.cs (LudpWapper). Built by build.sh as libludp.so.
 * Written from the callers' side, only the entry points the program calls: initialize2 takes the
 * LUDP_CONFIG and creates its cache folder, trackEvent2 appends each event it is given to
 * <CacheDir>/events.jsonl (one JSON object a line), getDeviceID answers this machine's id, kept in
 * <CacheDir>/deviceid (a random UUID made on first use), finish ends tracking. Nothing is sent. */
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include "utf16.h"

/* LUDP_CONFIG as LudpWapper marshals it (sequential, UTF-16 strings, bool as a 4-byte BOOL). */
typedef struct {
    const char16 *AppToken;
    const char16 *AppVersionName;
    uint32_t AppVersionCode;
    const char16 *CacheDir;
    const char16 *Channel;
    const char16 *ProxyServer;
    int32_t CustomProxy;
    int32_t LogLevel;
    uint32_t CacheMaxSize;
} LUDP_CONFIG;

/* NativeMethods.TrackEvent's pairs: two BSTRs (pointers to UTF-16 text). */
typedef struct {
    const char16 *Key;
    const char16 *Value;
} ParamPair;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static char cache_dir[4096];
static int initialized;
static char16 device_id[64];

static void json_string(FILE *f, const char16 *s)
{
    char buf[8192];
    utf16_to_utf8(s, buf, sizeof buf);
    fputc('"', f);
    for (const unsigned char *p = (const unsigned char *)buf; *p; p++) {
        if (*p == '"' || *p == '\\')
            fprintf(f, "\\%c", *p);
        else if (*p < 0x20)
            fprintf(f, "\\u%04x", *p);
        else
            fputc(*p, f);
    }
    fputc('"', f);
}

int initialize2(void *hwnd, const LUDP_CONFIG *config)
{
    (void)hwnd;
    if (config == NULL || config->CacheDir == NULL)
        return -1;
    pthread_mutex_lock(&lock);
    path_from_utf16(config->CacheDir, cache_dir, sizeof cache_dir);
    size_t len = strlen(cache_dir);
    while (len > 1 && cache_dir[len - 1] == '/')
        cache_dir[--len] = '\0';
    initialized = make_dirs(cache_dir) == 0;
    device_id[0] = 0;
    pthread_mutex_unlock(&lock);
    return initialized ? 0 : -1;
}

int trackEvent2(const char16 *category, const char16 *action, const char16 *label, int value,
                int pairCount, const ParamPair *pairs)
{
    char path[4200];
    int ret = -1;
    pthread_mutex_lock(&lock);
    if (initialized) {
        snprintf(path, sizeof path, "%s/events.jsonl", cache_dir);
        FILE *f = fopen(path, "a");
        if (f != NULL) {
            fputs("{\"category\":", f);
            json_string(f, category);
            fputs(",\"action\":", f);
            json_string(f, action);
            fputs(",\"label\":", f);
            json_string(f, label);
            fprintf(f, ",\"value\":%d,\"params\":{", value);
            for (int i = 0; i < pairCount; i++) {
                if (i > 0)
                    fputc(',', f);
                json_string(f, pairs[i].Key);
                fputc(':', f);
                json_string(f, pairs[i].Value);
            }
            fputs("}}\n", f);
            ret = fclose(f) == 0 ? 0 : -1;
        }
    }
    pthread_mutex_unlock(&lock);
    return ret;
}

/* The id lives in static memory that stays with this library, as the caller expects. */
const char16 *getDeviceID(void)
{
    const char16 *ret = NULL;
    pthread_mutex_lock(&lock);
    if (initialized && device_id[0] == 0) {
        char path[4200], id[40] = "";
        snprintf(path, sizeof path, "%s/deviceid", cache_dir);
        FILE *f = fopen(path, "r");
        if (f != NULL) {
            if (fgets(id, sizeof id, f) == NULL)
                id[0] = '\0';
            id[strcspn(id, "\r\n")] = '\0';
            fclose(f);
        }
        if (id[0] == '\0') {
            unsigned char r[16] = {0};
            FILE *u = fopen("/dev/urandom", "rb");
            if (u != NULL) {
                if (fread(r, 1, sizeof r, u) != sizeof r)
                    memset(r, 0, sizeof r);
                fclose(u);
            }
            r[6] = (r[6] & 0x0F) | 0x40;
            r[8] = (r[8] & 0x3F) | 0x80;
            snprintf(id, sizeof id, "%02x%02x%02x%02x-%02x%02x-%02x%02x-%02x%02x-%02x%02x%02x%02x%02x%02x",
                     r[0], r[1], r[2], r[3], r[4], r[5], r[6], r[7], r[8], r[9], r[10], r[11], r[12], r[13], r[14], r[15]);
            f = fopen(path, "w");
            if (f != NULL) {
                fprintf(f, "%s\n", id);
                fclose(f);
            }
        }
        ascii_to_utf16(id, device_id, sizeof device_id / sizeof device_id[0]);
    }
    if (initialized)
        ret = device_id;
    pthread_mutex_unlock(&lock);
    return ret;
}

int finish(int sync)
{
    (void)sync;
    pthread_mutex_lock(&lock);
    initialized = 0;
    pthread_mutex_unlock(&lock);
    return 0;
}
