/* Stand-in for hclient.dll, the HID library of the smart key and meeting devices, called through
 * SmartMeetingWatchDog/src/HidHelper.cs. Built by build.sh as libhclient.so. There is no HID
 * here: the devices are the lines of the text file named by the HCLIENT_DEVICES environment
 * variable, read again by every HcDll_Init and HcDll_ReadDevice:
 *   device <VID> <PID> <UsagePage> [<serial> [<product name>]]   e.g. device 0x17EF 0xA03B 0xFF00 SN01 Key
 *   key <device index> <decimal report>                          a key report, in file order
 * Each key report is read once; lines appended while the program runs are read as they come.
 * HcDll_WriteDevice appends "write <device index> <byte>" to the same file. */
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MAX_DEVICES 64

typedef struct {
    char vid[16], pid[16], usage_page[16], serial[32], product[64];
    char info[128]; /* the JSON that HcDll_GetDeviceInfo answers */
} device;

typedef struct {
    pthread_mutex_t lock;
    int count;
    device devices[MAX_DEVICES];
    int keys_read[MAX_DEVICES]; /* key reports handed out, per device index */
} context;

typedef struct {
    int index;
    char report[32];
} read_handle;

/* DEVINFO as HidHelper marshals it: ANSI ByValTStr buffers and 4-byte ints. */
typedef struct {
    char models[512];
    int32_t idVendor;
    char vendor[64];
    int32_t bcdDevice;
    int32_t idProduct;
    char manufactuer[64];
    char product[64];
    char serialNum[32];
} DEVINFO;

static FILE *open_list(const char *mode)
{
    const char *path = getenv("HCLIENT_DEVICES");
    return path != NULL ? fopen(path, mode) : NULL;
}

void *HcDll_New(void)
{
    context *c = calloc(1, sizeof *c);
    if (c != NULL)
        pthread_mutex_init(&c->lock, NULL);
    return c;
}

int HcDll_Init(context *c)
{
    char line[512];
    pthread_mutex_lock(&c->lock);
    c->count = 0;
    FILE *f = open_list("r");
    while (f != NULL && c->count < MAX_DEVICES && fgets(line, sizeof line, f) != NULL) {
        device *d = &c->devices[c->count];
        int name = 0;
        memset(d, 0, sizeof *d);
        if (sscanf(line, "device %15s %15s %15s %31s %n", d->vid, d->pid, d->usage_page, d->serial, &name) < 3)
            continue;
        if (name > 0)
            snprintf(d->product, sizeof d->product, "%.*s", (int)strcspn(line + name, "\r\n"), line + name);
        char info[sizeof d->info];
        snprintf(info, sizeof info, "{\"VID\":\"%s\",\"PID\":\"%s\",\"UsagePage\":\"%s\"}", d->vid, d->pid, d->usage_page);
        memcpy(d->info, info, sizeof info);
        c->count++;
    }
    if (f != NULL)
        fclose(f);
    pthread_mutex_unlock(&c->lock);
    return 0;
}

int HcDll_GetDeviceCount(context *c)
{
    pthread_mutex_lock(&c->lock);
    int n = c->count;
    pthread_mutex_unlock(&c->lock);
    return n;
}

const char *HcDll_GetDeviceInfo(context *c, int index)
{
    pthread_mutex_lock(&c->lock);
    const char *info = index >= 0 && index < c->count ? c->devices[index].info : NULL;
    pthread_mutex_unlock(&c->lock);
    return info;
}

read_handle *HcDll_OpenReadDevice(context *c, int index, int reportId)
{
    (void)reportId;
    pthread_mutex_lock(&c->lock);
    read_handle *h = index >= 0 && index < c->count ? calloc(1, sizeof *h) : NULL;
    if (h != NULL)
        h->index = index;
    pthread_mutex_unlock(&c->lock);
    return h;
}

/* The next key report of the device not yet read, as a decimal string; NULL when there is none. */
const char *HcDll_ReadDevice(context *c, read_handle *h)
{
    char line[512];
    unsigned int index, report;
    const char *ret = NULL;
    if (h == NULL)
        return NULL;
    pthread_mutex_lock(&c->lock);
    FILE *f = open_list("r");
    int seen = 0;
    while (f != NULL && ret == NULL && fgets(line, sizeof line, f) != NULL) {
        if (sscanf(line, "key %u %u", &index, &report) == 2 && index == (unsigned int)h->index && seen++ == c->keys_read[h->index]) {
            c->keys_read[h->index]++;
            snprintf(h->report, sizeof h->report, "%u", report);
            ret = h->report;
        }
    }
    if (f != NULL)
        fclose(f);
    pthread_mutex_unlock(&c->lock);
    return ret;
}

int HcDll_CloseReadDevice(context *c, read_handle *h)
{
    (void)c;
    free(h);
    return 0;
}

int HcDll_WriteDevice(context *c, int index, unsigned char data)
{
    int ret = -1;
    pthread_mutex_lock(&c->lock);
    FILE *f = index >= 0 && index < c->count ? open_list("a") : NULL;
    if (f != NULL) {
        fprintf(f, "write %d %u\n", index, data);
        ret = fclose(f) == 0 ? 0 : -1;
    }
    pthread_mutex_unlock(&c->lock);
    return ret;
}

/* Fills the descriptor of the listed device with the caller's idVendor and idProduct; 1 if found. */
int HcDll_GetDevInfo(context *c, DEVINFO *info)
{
    int found = 0;
    pthread_mutex_lock(&c->lock);
    for (int i = 0; i < c->count && !found; i++) {
        device *d = &c->devices[i];
        if (strtol(d->vid, NULL, 16) == info->idVendor && strtol(d->pid, NULL, 16) == info->idProduct) {
            snprintf(info->product, sizeof info->product, "%s", d->product);
            snprintf(info->serialNum, sizeof info->serialNum, "%s", d->serial);
            found = 1;
        }
    }
    pthread_mutex_unlock(&c->lock);
    return found;
}
