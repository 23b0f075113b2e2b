/*
 * Stand-in for the Centera device and its client SDK, as far as CenteraLocation
 * (005_HybridStore/src/Server/HsLocation/CenteraLocation.cs) calls them. Built by gcc into
 * libcentera.so during the 005 build.
 *
 * A pool is a folder named by the pool address: the address "a,b?file.pea" lists access nodes
 * (folders, absolute or relative to the working directory; the first existing one is used, as
 * the first node that answers) and, after '?', the authentication file, which must be readable.
 * A clip is the file clips/<clip id>; each of its tags holds one blob, embedded in the clip file
 * when it is smaller than the pool's "embedded_threshold" option, else stored as blobs/<blob id>.
 * A clip id is a hash of the written clip. Writing an opened clip again stores a new clip with a
 * new id and leaves the old one. A clip is deleted only after its retention period (seconds after
 * the write, -1 = forever) has run out. The connection cache options are kept; the stand-in has
 * no connections to cache. Errors set a per-thread code and text.
 */
#include <errno.h>
#include <limits.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

#define ERR_POOL_OPEN -10001
#define ERR_CLIP_NOT_FOUND -10002
#define ERR_RETENTION -10003
#define ERR_IO -10004
#define ERR_PARAM -10005
#define ERR_TAG_NOT_FOUND -10006

typedef struct pool {
    char dir[PATH_MAX];
    long long embedded_threshold, connection_cache_size, connection_cache_timeout;
} pool_t;

typedef struct tag {
    struct tag *next;
    pool_t *pool;
    char name[256];
    long long size;
    unsigned char *data;     /* embedded blob */
    char blob[64];           /* stored blob id, "" when embedded or not yet written */
    char tmp[PATH_MAX + 80];   /* blob being written */
    FILE *out;
    unsigned long long hash;
} tag_t;

typedef struct clip {
    pool_t *pool;
    char name[256];
    long long retention;
    tag_t *tags;
} clip_t;

static __thread int last_error;
static __thread char last_text[512];
static unsigned long long counter;

static int fail(int code, const char *fmt, ...)
{
    va_list args;
    va_start(args, fmt);
    vsnprintf(last_text, sizeof last_text, fmt, args);
    va_end(args);
    last_error = code;
    return code;
}

static unsigned long long fnv(unsigned long long h, const void *data, size_t len)
{
    const unsigned char *p = data;
    while (len--)
        h = (h ^ *p++) * 1099511628211ULL;
    return h;
}

/* A hash of the content and of a value that no other write gets. */
static void make_id(char *id, unsigned long long content)
{
    struct timespec now;
    clock_gettime(CLOCK_REALTIME, &now);
    unsigned long long nonce[3] = { (unsigned long long)now.tv_sec * 1000000000ULL + now.tv_nsec,
                                    (unsigned long long)getpid(), __sync_add_and_fetch(&counter, 1) };
    unsigned long long h = fnv(14695981039346656037ULL, nonce, sizeof nonce);
    sprintf(id, "%016llX%016llX", content, fnv(h, &content, sizeof content));
}

static int valid_id(const char *id)
{
    size_t n = strlen(id);
    return n > 0 && n < 64 && strspn(id, "0123456789ABCDEF") == n;
}

int centera_last_error(void) { return last_error; }

void centera_last_error_text(char *text, int size)
{
    snprintf(text, size, "%s", last_text);
}

pool_t *centera_pool_open(const char *address)
{
    char nodes[PATH_MAX * 2];
    struct stat st;
    snprintf(nodes, sizeof nodes, "%s", address ? address : "");
    char *auth = strchr(nodes, '?');
    if (auth) {
        *auth++ = 0;
        FILE *f = fopen(auth, "rb");
        if (!f) {
            fail(ERR_POOL_OPEN, "the authentication file '%s' cannot be read: %s", auth, strerror(errno));
            return NULL;
        }
        fclose(f);
    }
    for (char *save, *node = strtok_r(nodes, ",", &save); node; node = strtok_r(NULL, ",", &save)) {
        while (*node == ' ')
            node++;
        if (*node == 0 || stat(node, &st) != 0 || !S_ISDIR(st.st_mode))
            continue;
        pool_t *pool = calloc(1, sizeof *pool);
        char sub[PATH_MAX + 8];
        snprintf(pool->dir, sizeof pool->dir, "%s", node);
        snprintf(sub, sizeof sub, "%s/clips", node);
        mkdir(sub, 0777);
        snprintf(sub, sizeof sub, "%s/blobs", node);
        mkdir(sub, 0777);
        last_error = 0;
        return pool;
    }
    fail(ERR_POOL_OPEN, "no access node of the pool '%s' answers", address ? address : "");
    return NULL;
}

void centera_pool_close(pool_t *pool) { free(pool); }

int centera_pool_set_option(pool_t *pool, const char *name, long long value)
{
    if (value < 0)
        return fail(ERR_PARAM, "the option '%s' cannot be negative", name);
    if (strcmp(name, "embedded_threshold") == 0)
        pool->embedded_threshold = value;
    else if (strcmp(name, "connection_cache_size") == 0)
        pool->connection_cache_size = value;
    else if (strcmp(name, "connection_cache_timeout") == 0)
        pool->connection_cache_timeout = value;
    else
        return fail(ERR_PARAM, "unknown option '%s'", name);
    return 0;
}

clip_t *centera_clip_create(pool_t *pool, const char *name)
{
    clip_t *clip = calloc(1, sizeof *clip);
    clip->pool = pool;
    snprintf(clip->name, sizeof clip->name, "%s", name ? name : "");
    return clip;
}

int centera_clip_set_retention(clip_t *clip, long long seconds)
{
    if (seconds < -1)
        return fail(ERR_PARAM, "invalid retention period %lld", seconds);
    clip->retention = seconds;
    return 0;
}

tag_t *centera_tag_create(clip_t *clip, const char *name)
{
    tag_t *tag = calloc(1, sizeof *tag), **last = &clip->tags;
    tag->pool = clip->pool;
    snprintf(tag->name, sizeof tag->name, "%s", name);
    tag->hash = 14695981039346656037ULL;
    snprintf(tag->tmp, sizeof tag->tmp, "%s/blobs/.%d.%llu", clip->pool->dir, (int)getpid(), __sync_add_and_fetch(&counter, 1));
    if (!(tag->out = fopen(tag->tmp, "wb"))) {
        fail(ERR_IO, "cannot create '%s': %s", tag->tmp, strerror(errno));
        free(tag);
        return NULL;
    }
    while (*last)
        last = &(*last)->next;
    return *last = tag;
}

int centera_tag_blob_write(tag_t *tag, const unsigned char *buffer, int offset, int count)
{
    if (!tag->out)
        return fail(ERR_PARAM, "the blob of tag '%s' is already written", tag->name);
    if (fwrite(buffer + offset, 1, count, tag->out) != (size_t)count)
        return fail(ERR_IO, "cannot write '%s': %s", tag->tmp, strerror(errno));
    tag->hash = fnv(tag->hash, buffer + offset, count);
    tag->size += count;
    return 0;
}

/* Finishes a written blob: embedded below the threshold, else kept as a blob file. */
static int finish_blob(pool_t *pool, tag_t *tag)
{
    int rc = fclose(tag->out);
    tag->out = NULL;
    if (rc != 0)
        return fail(ERR_IO, "cannot write '%s': %s", tag->tmp, strerror(errno));
    if (tag->size < pool->embedded_threshold) {
        FILE *in = fopen(tag->tmp, "rb");
        tag->data = malloc(tag->size + 1);
        size_t got = in ? fread(tag->data, 1, tag->size, in) : 0;
        if (in)
            fclose(in);
        unlink(tag->tmp);
        return got == (size_t)tag->size ? 0 : fail(ERR_IO, "cannot read back '%s'", tag->tmp);
    }
    char path[PATH_MAX + 80];
    make_id(tag->blob, tag->hash);
    snprintf(path, sizeof path, "%s/blobs/%s", pool->dir, tag->blob);
    if (rename(tag->tmp, path) != 0)
        return fail(ERR_IO, "cannot store '%s': %s", path, strerror(errno));
    return 0;
}

/* Gives a blob kept from an opened clip a second name, for the new clip that refers to it. */
static int share_blob(pool_t *pool, tag_t *tag)
{
    char from[PATH_MAX + 80], to[PATH_MAX + 80], id[64];
    make_id(id, tag->hash);
    snprintf(from, sizeof from, "%s/blobs/%s", pool->dir, tag->blob);
    snprintf(to, sizeof to, "%s/blobs/%s", pool->dir, id);
    if (link(from, to) != 0)
        return fail(ERR_IO, "cannot link '%s': %s", from, strerror(errno));
    strcpy(tag->blob, id);
    return 0;
}

int centera_clip_write(clip_t *clip, char *clip_id, int size)
{
    pool_t *pool = clip->pool;
    char tmp[PATH_MAX + 80], path[PATH_MAX + 80], id[64];
    int rc = 0;
    for (tag_t *tag = clip->tags; tag && rc == 0; tag = tag->next)
        rc = tag->out ? finish_blob(pool, tag) : tag->blob[0] ? share_blob(pool, tag) : 0;
    if (rc != 0)
        return rc;

    snprintf(tmp, sizeof tmp, "%s/clips/.%d.%llu", pool->dir, (int)getpid(), __sync_add_and_fetch(&counter, 1));
    FILE *out = fopen(tmp, "wb");
    if (!out)
        return fail(ERR_IO, "cannot create '%s': %s", tmp, strerror(errno));
    fprintf(out, "clip\n%s\n%lld %lld\n", clip->name, (long long)time(NULL), clip->retention);
    for (tag_t *tag = clip->tags; tag; tag = tag->next) {
        fprintf(out, "%s\n%lld %s\n", tag->name, tag->size, tag->blob[0] ? tag->blob : "-");
        if (!tag->blob[0])
            fwrite(tag->data, 1, tag->size, out);
    }
    if (fclose(out) != 0)
        return fail(ERR_IO, "cannot write '%s': %s", tmp, strerror(errno));

    /* the id is a hash of the clip file as written */
    unsigned long long hash = 14695981039346656037ULL;
    unsigned char buf[65536];
    size_t got;
    FILE *in = fopen(tmp, "rb");
    while (in && (got = fread(buf, 1, sizeof buf, in)) > 0)
        hash = fnv(hash, buf, got);
    if (in)
        fclose(in);
    make_id(id, hash);
    snprintf(path, sizeof path, "%s/clips/%s", pool->dir, id);
    if (rename(tmp, path) != 0)
        return fail(ERR_IO, "cannot store '%s': %s", path, strerror(errno));
    snprintf(clip_id, size, "%s", id);
    return 0;
}

void centera_clip_close(clip_t *clip)
{
    if (!clip)
        return;
    for (tag_t *tag = clip->tags, *next; tag; tag = next) {
        next = tag->next;
        if (tag->out) {
            fclose(tag->out);
            unlink(tag->tmp);
        }
        free(tag->data);
        free(tag);
    }
    free(clip);
}

/* Reads the clip file; each tag gets its embedded data or its blob id. */
static clip_t *read_clip(pool_t *pool, const char *clip_id, long long *written)
{
    char path[PATH_MAX + 80], line[512];
    if (!valid_id(clip_id)) {
        fail(ERR_CLIP_NOT_FOUND, "'%s' is no clip id", clip_id);
        return NULL;
    }
    snprintf(path, sizeof path, "%s/clips/%s", pool->dir, clip_id);
    FILE *in = fopen(path, "rb");
    if (!in) {
        fail(errno == ENOENT ? ERR_CLIP_NOT_FOUND : ERR_IO, "cannot open the clip '%s': %s", clip_id, strerror(errno));
        return NULL;
    }
    clip_t *clip = centera_clip_create(pool, "");
    int ok = fgets(line, sizeof line, in) && strcmp(line, "clip\n") == 0 && fgets(clip->name, sizeof clip->name, in)
             && fscanf(in, "%lld %lld\n", written, &clip->retention) == 2;
    clip->name[strcspn(clip->name, "\n")] = 0;
    for (tag_t **last = &clip->tags; ok && fgets(line, sizeof line, in); last = &(*last)->next) {
        tag_t *tag = *last = calloc(1, sizeof *tag);
        tag->pool = pool;
        snprintf(tag->name, sizeof tag->name, "%.*s", (int)strcspn(line, "\n"), line);
        ok = fscanf(in, "%lld %63s", &tag->size, tag->blob) == 2 && fgetc(in) == '\n';
        if (ok && strcmp(tag->blob, "-") == 0) {
            tag->blob[0] = 0;
            tag->data = malloc(tag->size + 1);
            ok = fread(tag->data, 1, tag->size, in) == (size_t)tag->size;
        }
    }
    fclose(in);
    if (!ok) {
        centera_clip_close(clip);
        fail(ERR_IO, "the clip '%s' is damaged", clip_id);
        return NULL;
    }
    return clip;
}

clip_t *centera_clip_open(pool_t *pool, const char *clip_id)
{
    long long written;
    return read_clip(pool, clip_id, &written);
}

tag_t *centera_clip_get_tag(clip_t *clip, const char *name)
{
    for (tag_t *tag = clip->tags; tag; tag = tag->next)
        if (strcmp(tag->name, name) == 0)
            return tag;
    fail(ERR_TAG_NOT_FOUND, "the clip has no tag '%s'", name);
    return NULL;
}

long long centera_tag_blob_size(tag_t *tag) { return tag->size; }

int centera_tag_blob_read(tag_t *tag, unsigned char *buffer, int offset, int count, long long position)
{
    if (position >= tag->size || count <= 0)
        return 0;
    if (count > tag->size - position)
        count = (int)(tag->size - position);
    if (!tag->blob[0]) {
        memcpy(buffer + offset, tag->data + position, count);
        return count;
    }
    char path[PATH_MAX + 80];
    snprintf(path, sizeof path, "%s/blobs/%s", tag->pool->dir, tag->blob);
    FILE *in = fopen(path, "rb");
    size_t got = in && fseeko(in, position, SEEK_SET) == 0 ? fread(buffer + offset, 1, count, in) : 0;
    if (in)
        fclose(in);
    return got == (size_t)count ? count : fail(ERR_IO, "cannot read the blob '%s'", tag->blob);
}

int centera_clip_delete(pool_t *pool, const char *clip_id)
{
    long long written;
    char path[PATH_MAX + 80];
    clip_t *clip = read_clip(pool, clip_id, &written);
    if (!clip)
        return last_error;
    int rc = 0;
    if (clip->retention == -1 || written + clip->retention > (long long)time(NULL)) {
        rc = fail(ERR_RETENTION, "the clip '%s' is under retention", clip_id);
    } else {
        for (tag_t *tag = clip->tags; tag; tag = tag->next) {
            snprintf(path, sizeof path, "%s/blobs/%s", pool->dir, tag->blob);
            if (tag->blob[0])
                unlink(path);
        }
        snprintf(path, sizeof path, "%s/clips/%s", pool->dir, clip_id);
        if (unlink(path) != 0)
            rc = fail(ERR_IO, "cannot delete the clip '%s': %s", clip_id, strerror(errno));
    }
    centera_clip_close(clip);
    return rc;
}
