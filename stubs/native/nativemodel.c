/* Stand-in for NativeModel.dll, the program's native audio module (microphone and speaker-loopback
 * capture, the two-channel WAV recording, a few process helpers), called through
 * Evritra.Voice.Common/src/NativeModel/NativeMethods.cs (NativeModelWrapper). Built by build.sh
 * as libNativeModel.so. There are no audio devices here: capture plays the 16-bit PCM WAV file named
 * by the NATIVEMODEL_WAV environment variable, in real time, as both devices (left channel, or the
 * only one, is the microphone; right channel, or the same one, is the speaker), resampled to
 * 16 kHz. Every 100 ms the callback gets evt 2 (param = recorded milliseconds, 3200 bytes for each
 * channel) and evt 4 (param = intensity 0..100); source 1 keeps only the microphone, 2 only the
 * speaker. After the end of the file both devices give silence; if the file is gone the callback
 * gets evt 10 (device unavailable). The recording goes to savingPath as a 16 kHz 16-bit stereo WAV
 * (microphone left, speaker right) with the 46-byte header VoiceWavReader reads. */
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <time.h>
#include <unistd.h>
#include "utf16.h"

#define RATE 16000
#define FRAME_SAMPLES 1600 /* 100 ms, 3200 bytes */

typedef void (*capture_callback)(uint32_t evt, uint32_t param, void *pbuf, int32_t len, void *pbuf2, int32_t len2);

typedef struct {
    pthread_t thread;
    int stop;
    uint32_t source;
    char wav_path[4096];
    FILE *in;
    int in_channels, in_rate;
    uint32_t in_left; /* bytes of PCM data left */
    int16_t last_l, last_r;
    uint64_t in_frames, out_samples;
    FILE *out;
    uint32_t out_bytes;
} session;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static capture_callback callback;
static session *current;
static char appdata[4096];
static char event_path[4200];
static char16 uuid16[40];

/* Appends a line to <appdata>/log/NativeModel.log once InitAppdata has named the folder. */
static void log_line(const char *text)
{
    char path[4200];
    if (appdata[0] == '\0')
        return;
    snprintf(path, sizeof path, "%s/log/NativeModel.log", appdata);
    FILE *f = fopen(path, "a");
    if (f != NULL) {
        fprintf(f, "%s\n", text);
        fclose(f);
    }
}

static uint32_t rd32(const unsigned char *p) { return p[0] | p[1] << 8 | p[2] << 16 | (uint32_t)p[3] << 24; }

static void put16(unsigned char *p, uint32_t v) { p[0] = v & 0xFF; p[1] = (v >> 8) & 0xFF; }
static void put32(unsigned char *p, uint32_t v) { put16(p, v); put16(p + 2, v >> 16); }

/* Opens the WAV and leaves the stream at its data chunk; 0 on success. */
static int open_wav(session *s)
{
    unsigned char h[12], c[8], fmt[16];
    int have_fmt = 0;
    s->in = fopen(s->wav_path, "rb");
    if (s->in == NULL || fread(h, 1, 12, s->in) != 12 || memcmp(h, "RIFF", 4) || memcmp(h + 8, "WAVE", 4))
        return -1;
    while (fread(c, 1, 8, s->in) == 8) {
        uint32_t size = rd32(c + 4);
        if (!memcmp(c, "fmt ", 4) && size >= 16) {
            if (fread(fmt, 1, 16, s->in) != 16 || fseek(s->in, (long)(size - 16 + (size & 1)), SEEK_CUR))
                return -1;
            s->in_channels = fmt[2] | fmt[3] << 8;
            s->in_rate = (int)rd32(fmt + 4);
            have_fmt = (fmt[0] | fmt[1] << 8) == 1 && (fmt[14] | fmt[15] << 8) == 16 && s->in_channels > 0 && s->in_rate > 0;
            if (!have_fmt)
                return -1;
        } else if (!memcmp(c, "data", 4)) {
            s->in_left = size;
            return have_fmt ? 0 : -1;
        } else if (fseek(s->in, (long)(size + (size & 1)), SEEK_CUR)) {
            return -1;
        }
    }
    return -1;
}

/* Next output sample pair at 16 kHz; silence after the end of the data. */
static void next_sample(session *s, int16_t *l, int16_t *r)
{
    uint64_t want = s->out_samples * (uint64_t)s->in_rate / RATE;
    size_t frame_bytes = (size_t)s->in_channels * 2;
    unsigned char buf[64];
    while (s->in_frames <= want) {
        if (s->in_left < frame_bytes || frame_bytes > sizeof buf || fread(buf, 1, frame_bytes, s->in) != frame_bytes) {
            s->in_left = 0;
            s->last_l = s->last_r = 0;
            break;
        }
        s->in_left -= (uint32_t)frame_bytes;
        s->last_l = (int16_t)(buf[0] | buf[1] << 8);
        s->last_r = s->in_channels > 1 ? (int16_t)(buf[2] | buf[3] << 8) : s->last_l;
        s->in_frames++;
    }
    *l = s->last_l;
    *r = s->last_r;
    s->out_samples++;
}

/* Mean absolute amplitude scaled so a third of full scale reads 100, as the program's own meter. */
static uint32_t intensity(const int16_t *pcm, int n)
{
    double mean = 0;
    for (int i = 0; i < n; i++)
        mean += abs(pcm[i]);
    mean /= n;
    uint32_t v = (uint32_t)(mean * 300 / 32767);
    return v > 100 ? 100 : v;
}

static void write_header(session *s)
{
    unsigned char h[46];
    memcpy(h, "RIFF", 4);
    put32(h + 4, 38 + s->out_bytes);
    memcpy(h + 8, "WAVEfmt ", 8);
    put32(h + 16, 18);
    put16(h + 20, 1);            /* PCM */
    put16(h + 22, 2);            /* channels */
    put32(h + 24, RATE);
    put32(h + 28, RATE * 4);     /* bytes a second */
    put16(h + 32, 4);            /* block align */
    put16(h + 34, 16);           /* bits */
    put16(h + 36, 0);            /* cbSize */
    memcpy(h + 38, "data", 4);
    put32(h + 42, s->out_bytes);
    fseek(s->out, 0, SEEK_SET);
    fwrite(h, 1, sizeof h, s->out);
    fseek(s->out, 0, SEEK_END);
}

/* Calls the callback unless the session was stopped meanwhile; never holds the lock during the
 * call, since the program stops and uninitialises from inside it. */
static int deliver(session *s, uint32_t evt, uint32_t param, void *b1, int32_t l1, void *b2, int32_t l2)
{
    pthread_mutex_lock(&lock);
    capture_callback cb = s->stop ? NULL : callback;
    pthread_mutex_unlock(&lock);
    if (cb == NULL)
        return 0;
    cb(evt, param, b1, l1, b2, l2);
    return 1;
}

static void *capture(void *arg)
{
    session *s = arg;
    int16_t mic[FRAME_SAMPLES], spk[FRAME_SAMPLES], both[FRAME_SAMPLES * 2];
    struct timespec next;
    clock_gettime(CLOCK_MONOTONIC, &next);
    for (;;) {
        next.tv_nsec += 100000000L;
        if (next.tv_nsec >= 1000000000L) {
            next.tv_nsec -= 1000000000L;
            next.tv_sec++;
        }
        clock_nanosleep(CLOCK_MONOTONIC, TIMER_ABSTIME, &next, NULL);
        pthread_mutex_lock(&lock);
        int stop = s->stop;
        uint32_t source = s->source;
        pthread_mutex_unlock(&lock);
        if (stop)
            break;
        if (access(s->wav_path, R_OK) != 0) {
            deliver(s, 10, 1, NULL, 0, NULL, 0);
            break;
        }
        for (int i = 0; i < FRAME_SAMPLES; i++) {
            next_sample(s, &mic[i], &spk[i]);
            if (source == 2)
                mic[i] = 0;
            if (source == 1)
                spk[i] = 0;
            both[2 * i] = mic[i];
            both[2 * i + 1] = spk[i];
        }
        if (s->out != NULL && fwrite(both, 1, sizeof both, s->out) == sizeof both)
            s->out_bytes += sizeof both;
        uint32_t ms = (uint32_t)(s->out_samples * 1000 / RATE);
        uint32_t im = intensity(mic, FRAME_SAMPLES), is = intensity(spk, FRAME_SAMPLES);
        if (!deliver(s, 2, ms, mic, sizeof mic, spk, sizeof spk) || !deliver(s, 4, im > is ? im : is, NULL, 0, NULL, 0))
            break;
    }
    pthread_mutex_lock(&lock);
    if (current == s) {
        /* Ended by itself: no StopRecord waits for it, and the next one finds no session. */
        current = NULL;
        pthread_detach(s->thread);
    }
    pthread_mutex_unlock(&lock);
    if (s->out != NULL) {
        write_header(s);
        fclose(s->out);
    }
    fclose(s->in);
    free(s);
    return NULL;
}

/* Ends the current session; waits for it unless called from the capture thread itself. */
static void stop_session(void)
{
    pthread_mutex_lock(&lock);
    session *s = current;
    pthread_t thread = s != NULL ? s->thread : pthread_self();
    current = NULL;
    if (s != NULL)
        s->stop = 1;
    pthread_mutex_unlock(&lock);
    if (s == NULL)
        return;
    if (pthread_equal(thread, pthread_self()))
        pthread_detach(thread);
    else
        pthread_join(thread, NULL);
    log_line("StopRecord");
}

const char16 *GetDeviceUUID(void)
{
    char id[64] = "", uuid[40] = "";
    FILE *f = fopen("/etc/machine-id", "r");
    if (f == NULL)
        f = fopen("/var/lib/dbus/machine-id", "r");
    if (f != NULL) {
        if (fgets(id, sizeof id, f) == NULL)
            id[0] = '\0';
        fclose(f);
    }
    if (strspn(id, "0123456789abcdef") >= 32)
        snprintf(uuid, sizeof uuid, "%.8s-%.4s-%.4s-%.4s-%.12s", id, id + 8, id + 12, id + 16, id + 20);
    pthread_mutex_lock(&lock);
    ascii_to_utf16(uuid, uuid16, sizeof uuid16 / sizeof uuid16[0]);
    pthread_mutex_unlock(&lock);
    return uuid16;
}

void InitAppdata(const char16 *appDataPath, const char16 *productName, const char16 *version)
{
    char product[256], ver[64], text[400];
    pthread_mutex_lock(&lock);
    path_from_utf16(appDataPath, appdata, sizeof appdata);
    size_t len = strlen(appdata);
    while (len > 1 && appdata[len - 1] == '/')
        appdata[--len] = '\0';
    char logdir[4200];
    snprintf(logdir, sizeof logdir, "%s/log", appdata);
    if (appdata[0] == '\0' || make_dirs(logdir) != 0)
        appdata[0] = '\0';
    pthread_mutex_unlock(&lock);
    utf16_to_utf8(productName, product, sizeof product);
    utf16_to_utf8(version, ver, sizeof ver);
    snprintf(text, sizeof text, "InitAppdata %s %s", product, ver);
    log_line(text);
}

int Initial(capture_callback cb)
{
    pthread_mutex_lock(&lock);
    callback = cb;
    pthread_mutex_unlock(&lock);
    return cb != NULL;
}

void Uninitial(void)
{
    stop_session();
    pthread_mutex_lock(&lock);
    callback = NULL;
    pthread_mutex_unlock(&lock);
}

int StartRecord(uint32_t source, const char16 *inputDeviceId, const char16 *outputDeviceId, const char16 *savingPath)
{
    char out_path[4096], text[6000], in_id[500], out_id[500];
    const char *wav = getenv("NATIVEMODEL_WAV");
    stop_session();
    session *s = calloc(1, sizeof *s);
    if (s == NULL || callback == NULL || wav == NULL || strlen(wav) >= sizeof s->wav_path) {
        free(s);
        return 0;
    }
    strcpy(s->wav_path, wav);
    s->source = source;
    if (open_wav(s) != 0) {
        if (s->in != NULL)
            fclose(s->in);
        free(s);
        return 0;
    }
    path_from_utf16(savingPath, out_path, sizeof out_path);
    if (out_path[0] != '\0') {
        s->out = fopen(out_path, "w+b");
        if (s->out == NULL) {
            fclose(s->in);
            free(s);
            return 0;
        }
        write_header(s);
    }
    pthread_mutex_lock(&lock);
    current = s;
    if (pthread_create(&s->thread, NULL, capture, s) != 0) {
        current = NULL;
        pthread_mutex_unlock(&lock);
        if (s->out != NULL)
            fclose(s->out);
        fclose(s->in);
        free(s);
        return 0;
    }
    pthread_mutex_unlock(&lock);
    utf16_to_utf8(inputDeviceId, in_id, sizeof in_id);
    utf16_to_utf8(outputDeviceId, out_id, sizeof out_id);
    snprintf(text, sizeof text, "StartRecord %u %s | %s -> %s", source, in_id, out_id, out_path);
    log_line(text);
    return 1;
}

void StopRecord(void)
{
    stop_session();
}

/* There is one device of each kind here, the file; switching keeps it. */
int ChangeAudioDevice(uint32_t type, const char16 *deviceId)
{
    char id[500], text[600];
    utf16_to_utf8(deviceId, id, sizeof id);
    pthread_mutex_lock(&lock);
    int ok = current != NULL;
    pthread_mutex_unlock(&lock);
    snprintf(text, sizeof text, "ChangeAudioDevice %u %s", type, id);
    if (ok)
        log_line(text);
    return ok;
}

int ChangeAudioSource(uint32_t source)
{
    pthread_mutex_lock(&lock);
    int ok = current != NULL;
    if (ok)
        current->source = source;
    pthread_mutex_unlock(&lock);
    return ok;
}

/* A named event here is a file named after it in the runtime folder, holding its state. */
int CreateLifeCycleEvent(const char16 *name, int initialState)
{
    char n[512], *dir = getenv("XDG_RUNTIME_DIR");
    utf16_to_utf8(name, n, sizeof n);
    for (char *p = n; *p; p++)
        if (*p == '\\' || *p == '/')
            *p = '_';
    pthread_mutex_lock(&lock);
    snprintf(event_path, sizeof event_path, "%s/%s", dir != NULL && dir[0] ? dir : "/tmp", n);
    FILE *f = fopen(event_path, "w");
    if (f != NULL) {
        fprintf(f, "%d\n", initialState != 0);
        fclose(f);
    } else {
        event_path[0] = '\0';
    }
    pthread_mutex_unlock(&lock);
    return f != NULL;
}

void ReleaseLifeCycleEvent(void)
{
    pthread_mutex_lock(&lock);
    if (event_path[0] != '\0')
        unlink(event_path);
    event_path[0] = '\0';
    pthread_mutex_unlock(&lock);
}

/* No process here runs with a store package identity. */
int IsUwpApp(void)
{
    return 0;
}
