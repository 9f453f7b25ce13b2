/*
 * Stands in for the native wiping library ShredderVolume.dll (x86) / ShredderVolume64.dll (x64)
 * that Shredder imports (ShredderFilesApi.cs, ShredderFilesApix64.cs). A small working
 * replacement written from those callers: it keeps a list of queued paths and, on its own
 * thread, overwrites each file's content, deletes it and reports through the callbacks.
 * Built into libShredderVolume.so by Shredder/Shredder.csproj; Mono finds it through the
 * dllmap in Shredder.dll.config.
 */
#include <fcntl.h>
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

typedef int BOOL;
typedef uint16_t WCHAR;
#define TRUE 1
#define FALSE 0
/* The managed side declares the default convention: stdcall only on 32-bit Windows. */
#if defined(_WIN32) && defined(__i386__)
#define WINAPI __attribute__((stdcall))
#else
#define WINAPI
#endif

typedef BOOL (WINAPI *DeletedCallback)(const WCHAR *path);
typedef BOOL (WINAPI *ProgressCallback)(int progress);

/* A pass is a repeating 3-byte pattern (0xAABBCC) or RND for random data. */
#define RND (-1)
#define B(x) ((x) * 0x010101)
static const int P_FAST[] = { 0 /* replaced by the data byte */ };
static const int P_GOST[] = { B(0x00), RND };
static const int P_DOD_E[] = { B(0x00), B(0xFF), RND };
static const int P_SCHNEIER[] = { B(0xFF), B(0x00), RND, RND, RND, RND, RND };
static const int P_VSITR[] = { B(0x00), B(0xFF), B(0x00), B(0xFF), B(0x00), B(0xFF), B(0xAA) };
static const int P_DOD_ECE[] = { B(0x00), B(0xFF), RND, RND, B(0x00), B(0xFF), RND };
static const int P_GUTMANN[] = {
    RND, RND, RND, RND,
    B(0x55), B(0xAA), 0x924924, 0x492492, 0x249249, B(0x00), B(0x11), B(0x22), B(0x33),
    B(0x44), B(0x55), B(0x66), B(0x77), B(0x88), B(0x99), B(0xAA), B(0xBB), B(0xCC),
    B(0xDD), B(0xEE), B(0xFF), 0x924924, 0x492492, 0x249249, 0x6DB6DB, 0xB6DB6D, 0xDB6DB6,
    RND, RND, RND, RND };
static const int P_NORMAL[] = { RND };

struct job {
    WCHAR **files;
    int count;
    int method;
    unsigned char data;
    int final_pass;
    int rewrite;
    DeletedCallback on_deleted;
    ProgressCallback on_progress;
};

static pthread_mutex_t list_lock = PTHREAD_MUTEX_INITIALIZER;
static WCHAR **queued;
static int queued_count, queued_cap;
static int cur_method = 8, cur_final = 1, cur_rewrite = 1;
static unsigned char cur_data;

static pthread_t worker;
static int running;
static int cancelled;

static WCHAR *wdup(const WCHAR *s)
{
    size_t n = 0;
    while (s[n]) n++;
    WCHAR *d = malloc((n + 1) * sizeof(WCHAR));
    memcpy(d, s, (n + 1) * sizeof(WCHAR));
    return d;
}

/* UTF-16 (as marshalled for LPWStr) to UTF-8 for the file system calls. */
static char *to_utf8(const WCHAR *s)
{
    size_t n = 0;
    while (s[n]) n++;
    char *out = malloc(n * 3 + 1), *o = out;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80) *o++ = (char)c;
        else if (c < 0x800) { *o++ = 0xC0 | (c >> 6); *o++ = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { *o++ = 0xE0 | (c >> 12); *o++ = 0x80 | ((c >> 6) & 0x3F); *o++ = 0x80 | (c & 0x3F); }
        else { *o++ = 0xF0 | (c >> 18); *o++ = 0x80 | ((c >> 12) & 0x3F); *o++ = 0x80 | ((c >> 6) & 0x3F); *o++ = 0x80 | (c & 0x3F); }
    }
    *o = 0;
    return out;
}

static int is_cancelled(void) { return __atomic_load_n(&cancelled, __ATOMIC_SEQ_CST); }

static const int *passes_for(int method, int *n)
{
#define PASSES(a) (*n = sizeof a / sizeof *a, a)
    switch (method) {
    case 1: return PASSES(P_FAST);
    case 2: return PASSES(P_GOST);
    case 3: return PASSES(P_DOD_E);
    case 4: return PASSES(P_SCHNEIER);
    case 5: return PASSES(P_VSITR);
    case 6: return PASSES(P_DOD_ECE);
    case 7: return PASSES(P_GUTMANN);
    default: return PASSES(P_NORMAL);
    }
}

#define BUF_SIZE (3 * 16384)

/* Writes one pass over the whole file; returns 0 on a write error or when stopped. */
static int write_pass(int fd, off_t size, int pattern, uint64_t *rnd, unsigned char *buf)
{
    if (pattern != RND)
        for (int i = 0; i < BUF_SIZE; i += 3) {
            buf[i] = pattern >> 16; buf[i + 1] = pattern >> 8; buf[i + 2] = pattern;
        }
    if (lseek(fd, 0, SEEK_SET) != 0) return 0;
    for (off_t done = 0; done < size;) {
        if (is_cancelled()) return 0;
        if (pattern == RND)
            for (int i = 0; i < BUF_SIZE; i += 8) {
                *rnd ^= *rnd << 13; *rnd ^= *rnd >> 7; *rnd ^= *rnd << 17;
                memcpy(buf + i, rnd, 8);
            }
        size_t len = size - done < BUF_SIZE ? (size_t)(size - done) : BUF_SIZE;
        ssize_t w = write(fd, buf, len);
        if (w <= 0) return 0;
        done += w;
    }
    return fsync(fd) == 0;
}

/* Overwrites the file by the job's method, then removes it; returns 1 only if it is gone. */
static int shred(const struct job *j, const char *path, uint64_t *rnd, unsigned char *buf)
{
    int fd = open(path, O_WRONLY);
    if (fd < 0) return 0;
    struct stat st;
    int ok = fstat(fd, &st) == 0 && S_ISREG(st.st_mode);
    int n;
    const int *passes = passes_for(j->method, &n);
    for (int r = 0; ok && r < (j->rewrite > 0 ? j->rewrite : 1); r++)
        for (int p = 0; ok && p < n; p++)
            ok = write_pass(fd, st.st_size, passes == P_FAST ? B(j->data) : passes[p], rnd, buf);
    if (ok && j->final_pass)
        ok = write_pass(fd, st.st_size, B(j->data), rnd, buf);
    close(fd);
    return ok && !is_cancelled() && unlink(path) == 0;
}

static void *run(void *arg)
{
    struct job *j = arg;
    uint64_t rnd = (uint64_t)time(NULL) ^ (uint64_t)(uintptr_t)j ^ 0x9E3779B97F4A7C15ULL;
    unsigned char *buf = malloc(BUF_SIZE);
    BOOL want_deleted = TRUE;
    BOOL want_progress = j->on_progress(0);
    for (int i = 0; i < j->count && !is_cancelled(); i++) {
        char *path = to_utf8(j->files[i]);
        if (shred(j, path, &rnd, buf) && want_deleted)
            want_deleted = j->on_deleted(j->files[i]);
        free(path);
        if (want_progress)
            want_progress = j->on_progress((i + 1) * 100 / j->count);
    }
    /* The only end signal, sent once whether the run finished or was stopped. */
    j->on_progress(-1);
    for (int i = 0; i < j->count; i++) free(j->files[i]);
    free(j->files);
    free(buf);
    free(j);
    return NULL;
}

void WINAPI AddFile(const WCHAR *path)
{
    pthread_mutex_lock(&list_lock);
    if (queued_count == queued_cap) {
        queued_cap = queued_cap ? queued_cap * 2 : 16;
        queued = realloc(queued, queued_cap * sizeof(WCHAR *));
    }
    queued[queued_count++] = wdup(path);
    pthread_mutex_unlock(&list_lock);
}

void WINAPI ClearList(void)
{
    pthread_mutex_lock(&list_lock);
    for (int i = 0; i < queued_count; i++) free(queued[i]);
    queued_count = 0;
    pthread_mutex_unlock(&list_lock);
}

/* alg: a Shredder.DeleteMethods value; data: the byte of the fixed passes (FAST, final pass);
 * finalData: non-zero ends with one pass of data; rewrite: how often the method's passes run. */
void WINAPI SetMethod(int alg, unsigned char data, unsigned char finalData, uint16_t rewrite)
{
    pthread_mutex_lock(&list_lock);
    cur_method = alg;
    cur_data = data;
    cur_final = finalData;
    cur_rewrite = rewrite;
    pthread_mutex_unlock(&list_lock);
}

BOOL WINAPI StopShredderFiles(void)
{
    if (!running) return FALSE;
    __atomic_store_n(&cancelled, 1, __ATOMIC_SEQ_CST);
    pthread_join(worker, NULL);
    running = 0;
    return TRUE;
}

BOOL WINAPI StartShredderFiles(DeletedCallback onDeleted, ProgressCallback onProgress)
{
    /* A run that is ending on its own is waited for, not stopped. */
    if (running) {
        pthread_join(worker, NULL);
        running = 0;
    }
    struct job *j = calloc(1, sizeof *j);
    pthread_mutex_lock(&list_lock);
    j->count = queued_count;
    j->files = malloc((queued_count ? queued_count : 1) * sizeof(WCHAR *));
    /* The run takes the queue, so the next run holds only the paths added after this one. */
    for (int i = 0; i < queued_count; i++) j->files[i] = queued[i];
    queued_count = 0;
    j->method = cur_method;
    j->data = cur_data;
    j->final_pass = cur_final;
    j->rewrite = cur_rewrite;
    pthread_mutex_unlock(&list_lock);
    j->on_deleted = onDeleted;
    j->on_progress = onProgress;
    __atomic_store_n(&cancelled, 0, __ATOMIC_SEQ_CST);
    if (pthread_create(&worker, NULL, run, j) != 0) {
        for (int i = 0; i < j->count; i++) free(j->files[i]);
        free(j->files);
        free(j);
        return FALSE;
    }
    running = 1;
    return TRUE;
}
