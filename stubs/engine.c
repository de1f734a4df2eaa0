/* Stand-in for the native playback engine that RSPMP3Net extracts from its resource
 * Resource1.rspov and calls through its one entry point, interface1. The real engine is not
 * here. This one follows shared/ENGINE.md: it decodes MP3 with Debian's libmpg123, reads PCM
 * .wav itself, and plays on a thread paced to real time into a null output device (nothing is
 * heard). Effects that only the device would apply are kept and reported on the debug queue. */
#define _GNU_SOURCE
#include <math.h>
#include <mpg123.h>
#include <netdb.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

#define BUFCAP 300

static pthread_mutex_t mx = PTHREAD_MUTEX_INITIALIZER;

/* ---------- helpers ---------- */

/* Writes s into a caller's buffer of cap bytes as a C string. */
static void put(intptr_t buf, size_t cap, const char *s)
{
    if (buf) snprintf((char *)buf, cap, "%s", s ? s : "");
}

/* Copies a path, turning the control's '\' into '/'. */
static void unixpath(char *dst, size_t cap, const char *src)
{
    char *p;
    snprintf(dst, cap, "%s", src ? src : "");
    for (p = dst; *p; p++) if (*p == '\\') *p = '/';
}

static unsigned char *read_file(const char *path, size_t *len)
{
    char p[4096];
    FILE *f;
    unsigned char *d;
    long n;
    unixpath(p, sizeof p, path);
    if (!(f = fopen(p, "rb"))) return NULL;
    fseek(f, 0, SEEK_END);
    n = ftell(f);
    fseek(f, 0, SEEK_SET);
    d = malloc(n > 0 ? n : 1);
    if (n < 0 || fread(d, 1, n, f) != (size_t)n) { free(d); fclose(f); return NULL; }
    fclose(f);
    *len = n;
    return d;
}

static int write_file(const char *path, const unsigned char *a, size_t na,
                      const unsigned char *b, size_t nb)
{
    char p[4096];
    FILE *f;
    int ok;
    unixpath(p, sizeof p, path);
    if (!(f = fopen(p, "wb"))) return 0;
    ok = fwrite(a, 1, na, f) == na && fwrite(b, 1, nb, f) == nb;
    return fclose(f) == 0 && ok;
}

static char *latin1_to_utf8(const unsigned char *s, size_t n)
{
    char *o = malloc(n * 2 + 1), *q = o;
    size_t i;
    for (i = 0; i < n && s[i]; i++) {
        if (s[i] < 0x80) *q++ = s[i];
        else { *q++ = 0xC0 | (s[i] >> 6); *q++ = 0x80 | (s[i] & 0x3F); }
    }
    *q = 0;
    return o;
}

/* Next code point of a UTF-8 string, advancing *s. */
static unsigned utf8_next(const unsigned char **s)
{
    const unsigned char *p = *s;
    unsigned c = *p++;
    int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
    if (more) c &= 0x3F >> more;
    while (more-- && (*p & 0xC0) == 0x80) c = (c << 6) | (*p++ & 0x3F);
    *s = p;
    return c;
}

static char *put_utf8(char *q, unsigned c)
{
    if (c < 0x80) *q++ = c;
    else if (c < 0x800) { *q++ = 0xC0 | (c >> 6); *q++ = 0x80 | (c & 0x3F); }
    else if (c < 0x10000) { *q++ = 0xE0 | (c >> 12); *q++ = 0x80 | ((c >> 6) & 0x3F); *q++ = 0x80 | (c & 0x3F); }
    else { *q++ = 0xF0 | (c >> 18); *q++ = 0x80 | ((c >> 12) & 0x3F); *q++ = 0x80 | ((c >> 6) & 0x3F); *q++ = 0x80 | (c & 0x3F); }
    return q;
}

/* UTF-8 to Latin-1 within cap bytes; returns 0 when a character does not fit Latin-1. */
static int utf8_to_latin1(const char *s, unsigned char *out, size_t cap)
{
    const unsigned char *p = (const unsigned char *)s;
    size_t n = 0;
    int ok = 1;
    while (*p) {
        unsigned c = utf8_next(&p);
        if (c > 0xFF) { ok = 0; c = '?'; }
        if (n < cap) out[n++] = c;
    }
    if (n < cap) memset(out + n, 0, cap - n);
    return ok;
}

/* ---------- debug queue and kept settings ---------- */

static char *dbg[256];
static int ndbg;

static void report(const char *fmt, ...)
{
    char line[BUFCAP];
    va_list ap;
    va_start(ap, fmt);
    vsnprintf(line, sizeof line, fmt, ap);
    va_end(ap);
    if (ndbg < 256) dbg[ndbg++] = strdup(line);
}

static struct { char cmd[32]; int a, b; } kept[64];

/* Keeps a setting that only the device would act on, and reports it. */
static void keep(const char *cmd, int a, int b)
{
    int i;
    for (i = 0; i < 64 && kept[i].cmd[0] && strcmp(kept[i].cmd, cmd); i++) ;
    if (i == 64) i = 63;
    snprintf(kept[i].cmd, sizeof kept[i].cmd, "%s", cmd);
    kept[i].a = a;
    kept[i].b = b;
    report("%s %d %d", cmd, a, b);
}

/* ---------- settings ---------- */

static void settings_path(char *p, size_t cap)
{
    const char *x = getenv("XDG_CONFIG_HOME"), *h = getenv("HOME");
    char dir[3000];
    if (x && *x) snprintf(dir, sizeof dir, "%s", x);
    else snprintf(dir, sizeof dir, "%s/.config", h ? h : "/tmp");
    mkdir(dir, 0755);
    snprintf(p, cap, "%s/mp3engine-stand-in.conf", dir);
}

/* Copies the value of key into out; 0 when found, 1 when unknown. */
static int settings_get(const char *key, char *out, size_t cap)
{
    char p[4096], line[4096];
    size_t k = strlen(key);
    FILE *f;
    int rc = 1;
    settings_path(p, sizeof p);
    if (!(f = fopen(p, "r"))) return 1;
    while (fgets(line, sizeof line, f)) {
        line[strcspn(line, "\n")] = 0;
        if (!strncmp(line, key, k) && line[k] == '=') {
            snprintf(out, cap, "%s", line + k + 1);
            rc = 0;
        }
    }
    fclose(f);
    return rc;
}

static void settings_save(const char *key, const char *value)
{
    char p[4096], t[4200], line[4096];
    size_t k = strlen(key);
    FILE *f, *o;
    settings_path(p, sizeof p);
    snprintf(t, sizeof t, "%s.new", p);
    if (!(o = fopen(t, "w"))) return;
    if ((f = fopen(p, "r"))) {
        while (fgets(line, sizeof line, f))
            if (strncmp(line, key, k) || line[k] != '=') fputs(line, o);
        fclose(f);
    }
    fprintf(o, "%s=%s\n", key, value);
    fclose(o);
    rename(t, p);
}

/* ---------- sources: a file in memory, or an http stream read as it goes ---------- */

static char password[256];
static int encrypt_on;

/* The stand-in's own encryption: bytes XORed with a keystream seeded from the password. */
static uint64_t key_seed(const char *pw)
{
    uint64_t h = 1469598103934665603ULL;
    while (*pw) h = (h ^ (unsigned char)*pw++) * 1099511628211ULL;
    return h ? h : 1;
}

static void key_xor(unsigned char *p, size_t n, uint64_t *state)
{
    size_t i;
    for (i = 0; i < n; i++) {
        uint64_t x = *state;
        x ^= x >> 12; x ^= x << 25; x ^= x >> 27;
        *state = x;
        p[i] ^= (unsigned char)((x * 2685821657736338717ULL) >> 56);
    }
}

struct src {
    unsigned char *data;
    size_t len, cap, pos;
    int fd;                     /* >= 0 while an http stream is still being read */
    int stream;
    FILE *save;
    int crypt;
    uint64_t key;
};

static void src_append(struct src *s, const unsigned char *p, size_t n)
{
    if (s->len + n > s->cap) {
        s->cap = (s->len + n) * 2;
        s->data = realloc(s->data, s->cap);
    }
    memcpy(s->data + s->len, p, n);
    if (s->crypt) key_xor(s->data + s->len, n, &s->key);
    if (s->save) fwrite(s->data + s->len, 1, n, s->save);
    s->len += n;
}

/* Reads the stream until len reaches want or the stream ends. */
static void src_fill(struct src *s, size_t want)
{
    unsigned char buf[16384];
    while (s->fd >= 0 && s->len < want) {
        ssize_t r = recv(s->fd, buf, sizeof buf, 0);
        if (r <= 0) {
            close(s->fd);
            s->fd = -1;
            if (s->save) { fclose(s->save); s->save = NULL; }
            break;
        }
        src_append(s, buf, r);
    }
}

static void src_close(struct src *s)
{
    if (s->fd >= 0) close(s->fd);
    if (s->save) fclose(s->save);
    free(s->data);
    memset(s, 0, sizeof *s);
    s->fd = -1;
}

static ssize_t src_read(void *h, void *buf, size_t n)
{
    struct src *s = h;
    if (s->pos + n > s->len) src_fill(s, s->pos + n);
    if (s->pos >= s->len) return 0;
    if (n > s->len - s->pos) n = s->len - s->pos;
    memcpy(buf, s->data + s->pos, n);
    s->pos += n;
    return n;
}

static off_t src_seek(void *h, off_t off, int whence)
{
    struct src *s = h;
    off_t p = whence == SEEK_SET ? off : whence == SEEK_CUR ? (off_t)s->pos + off : (off_t)s->len + off;
    if (s->stream) return whence == SEEK_CUR && off == 0 ? (off_t)s->pos : -1;
    if (p < 0 || p > (off_t)s->len) return -1;
    s->pos = p;
    return p;
}

/* Plain HTTP GET; the socket is left after the headers. 0, or 10 when it cannot be opened. */
static char save_path[4096];
static int save_on;
static int stream_buffer, memory_limit;
static int bufevents[2], nbufevents;

static int src_open_http(struct src *s, const char *url)
{
    char host[256], port[16] = "80", req[4600];
    const char *p = url + 7, *slash = strchr(p, '/'), *colon;
    struct addrinfo hints = {0}, *ai;
    unsigned char c, last[4] = {0};
    size_t hl = slash ? (size_t)(slash - p) : strlen(p);
    int fd, ok;
    if (hl >= sizeof host) return 10;
    memcpy(host, p, hl);
    host[hl] = 0;
    if ((colon = strchr(host, ':'))) { snprintf(port, sizeof port, "%s", colon + 1); host[colon - host] = 0; }
    hints.ai_socktype = SOCK_STREAM;
    if (getaddrinfo(host, port, &hints, &ai)) return 10;
    fd = socket(ai->ai_family, ai->ai_socktype, ai->ai_protocol);
    ok = fd >= 0 && connect(fd, ai->ai_addr, ai->ai_addrlen) == 0;
    freeaddrinfo(ai);
    if (!ok) { if (fd >= 0) close(fd); return 10; }
    snprintf(req, sizeof req, "GET %s HTTP/1.0\r\nHost: %s\r\n\r\n", slash ? slash : "/", host);
    send(fd, req, strlen(req), 0);
    hl = 0;
    while (recv(fd, &c, 1, 0) == 1) { /* status line must say 200; then skip to the blank line */
        if (hl < sizeof req - 1) req[hl++] = c;
        memmove(last, last + 1, 3);
        last[3] = c;
        if (!memcmp(last, "\r\n\r\n", 4)) break;
    }
    req[hl] = 0;
    if (memcmp(last, "\r\n\r\n", 4) || !strstr(req, " 200")) { close(fd); return 10; }
    s->fd = fd;
    s->stream = 1;
    if (save_on) s->save = fopen(save_path, "wb");
    if (stream_buffer > 0) {
        nbufevents = 2;
        bufevents[0] = 1;
        bufevents[1] = 2;
        src_fill(s, stream_buffer);
    }
    return 0;
}

static int src_open(struct src *s, const char *path)
{
    memset(s, 0, sizeof *s);
    s->fd = -1;
    s->crypt = encrypt_on;
    s->key = key_seed(password);
    if (!strncasecmp(path, "http://", 7)) return src_open_http(s, path);
    if (!(s->data = read_file(path, &s->len))) return 10;
    s->cap = s->len;
    if (s->crypt) key_xor(s->data, s->len, &s->key);
    return 0;
}

/* ---------- tracks: an MP3 through libmpg123, or a PCM .wav ---------- */

struct track {
    struct src src;
    mpg123_handle *mh;
    const unsigned char *pcm; /* wav */
    size_t pcmlen;
    int bits;
    long rate;
    int ch;
    int64_t total, pos; /* samples per channel; total 0 when unknown */
    int bitrate, vbr;
    const char *version, *layer, *mode;
};

static size_t syncsafe(const unsigned char *p)
{
    return (size_t)(p[0] & 0x7F) << 21 | (p[1] & 0x7F) << 14 | (p[2] & 0x7F) << 7 | (p[3] & 0x7F);
}

static size_t be32(const unsigned char *p)
{
    return (size_t)p[0] << 24 | p[1] << 16 | p[2] << 8 | p[3];
}

static size_t id3v2_size(const unsigned char *d, size_t n)
{
    if (n < 10 || memcmp(d, "ID3", 3)) return 0;
    return 10 + syncsafe(d + 6);
}

static void track_close(struct track *t)
{
    if (!t) return;
    if (t->mh) { mpg123_close(t->mh); mpg123_delete(t->mh); }
    src_close(&t->src);
    free(t);
}

static unsigned le(const unsigned char *p, int n)
{
    unsigned v = 0;
    while (n--) v = v << 8 | p[n];
    return v;
}

/* A RIFF PCM .wav: 0, or the finish codes of ENGINE.md (3, 21, 22, 25, 26). */
static int wav_open(struct track *t)
{
    const unsigned char *d = t->src.data;
    size_t n = t->src.len, i = 12;
    int fmt = 0;
    if (n < 12 || memcmp(d, "RIFF", 4) || memcmp(d + 8, "WAVE", 4)) return 3;
    while (i + 8 <= n) {
        size_t sz = le(d + i + 4, 4);
        if (!memcmp(d + i, "fmt ", 4) && i + 24 <= n) {
            if (le(d + i + 8, 2) != 1) return 21;
            t->ch = le(d + i + 10, 2);
            t->rate = le(d + i + 12, 4);
            t->bits = le(d + i + 22, 2);
            fmt = 1;
        } else if (!memcmp(d + i, "data", 4) && fmt) {
            t->pcm = d + i + 8;
            t->pcmlen = sz < n - i - 8 ? sz : n - i - 8;
            break;
        }
        i += 8 + sz + (sz & 1);
    }
    if (!fmt || !t->pcm) return 3;
    if (t->bits != 8 && t->bits != 16) return 22;
    if (t->ch != 1 && t->ch != 2) return 25;
    if (t->rate < 8000 || t->rate > 48000) return 26;
    t->total = t->pcmlen / (t->bits / 8 * t->ch);
    t->bitrate = t->rate * t->ch * t->bits / 1000;
    t->version = t->layer = "";
    t->mode = t->ch == 2 ? "Stereo" : "Mono";
    return 0;
}

static int mp3_open(struct track *t)
{
    static const char *versions[] = { "MPEG 1", "MPEG 2", "MPEG 2.5" };
    static const char *layers[] = { "", "Layer I", "Layer II", "Layer III" };
    static const char *modes[] = { "Stereo", "Joint Stereo", "Dual Channel", "Mono" };
    struct mpg123_frameinfo fi;
    const long *rates;
    size_t nrates, i, audio;
    int enc, err;
    t->mh = mpg123_new(NULL, &err);
    if (!t->mh) return 24;
    mpg123_param(t->mh, MPG123_ADD_FLAGS, MPG123_QUIET, 0);
    mpg123_format_none(t->mh);
    mpg123_rates(&rates, &nrates);
    for (i = 0; i < nrates; i++) mpg123_format(t->mh, rates[i], MPG123_MONO | MPG123_STEREO, MPG123_ENC_SIGNED_16);
    mpg123_replace_reader_handle(t->mh, src_read, src_seek, NULL);
    if (mpg123_open_handle(t->mh, &t->src) != MPG123_OK
        || mpg123_getformat(t->mh, &t->rate, &t->ch, &enc) != MPG123_OK
        || mpg123_info(t->mh, &fi) != MPG123_OK)
        return 24;
    if (!t->src.stream) mpg123_scan(t->mh);
    t->total = mpg123_length(t->mh) > 0 ? mpg123_length(t->mh) : 0;
    t->version = versions[fi.version % 3];
    t->layer = layers[fi.layer & 3];
    t->mode = modes[fi.mode & 3];
    t->vbr = fi.vbr != MPG123_CBR;
    t->bitrate = fi.bitrate;
    if (t->vbr && t->total && !t->src.stream) { /* average over the audio bytes */
        audio = t->src.len - id3v2_size(t->src.data, t->src.len);
        if (audio >= 128 && !memcmp(t->src.data + t->src.len - 128, "TAG", 3)) audio -= 128;
        t->bitrate = (int)((double)audio * 8 * t->rate / t->total / 1000 + 0.5);
    }
    return 0;
}

/* Opens a local path or http:// URL; NULL with *code set to a finish code. */
static struct track *track_open(const char *path, int *code)
{
    struct track *t = calloc(1, sizeof *t);
    size_t n = strlen(path);
    *code = src_open(&t->src, path);
    if (!*code)
        *code = n > 4 && !strcasecmp(path + n - 4, ".wav") ? wav_open(t) : mp3_open(t);
    if (*code) { track_close(t); return NULL; }
    return t;
}

/* Reads up to frames samples per channel as 16-bit interleaved; 0 at the end. */
static int track_read(struct track *t, short *out, int frames)
{
    size_t got = 0, want = (size_t)frames * t->ch * 2;
    int i, n;
    if (t->mh) {
        int r;
        do r = mpg123_read(t->mh, (unsigned char *)out, want, &got);
        while (r == MPG123_NEW_FORMAT && !got);
        if (r != MPG123_OK && r != MPG123_DONE && r != MPG123_NEW_FORMAT && !got) return 0;
        return got / (t->ch * 2);
    }
    n = (int)(t->total - t->pos < frames ? t->total - t->pos : frames);
    for (i = 0; i < n * t->ch; i++) {
        const unsigned char *p = t->pcm + (t->pos * t->ch + i) * (t->bits / 8);
        out[i] = t->bits == 16 ? (short)le(p, 2) : (short)((p[0] - 128) << 8);
    }
    return n;
}

static void track_seek(struct track *t, int64_t sample)
{
    if (sample < 0) sample = 0;
    if (t->total && sample > t->total) sample = t->total;
    if (t->mh) {
        off_t r = mpg123_seek(t->mh, sample, SEEK_SET);
        if (r < 0) return;
        sample = r;
    }
    t->pos = sample;
}

/* The gain that brings the decoded peak to full scale, from the first seconds (0: all). */
static double track_gain(struct track *t, int seconds)
{
    short buf[4096];
    int n, i, peak = 0;
    int64_t limit = seconds ? (int64_t)seconds * t->rate : INT64_MAX, done = 0;
    while (done < limit && (n = track_read(t, buf, 4096 / t->ch)) > 0) {
        for (i = 0; i < n * t->ch; i++) if (abs(buf[i]) > peak) peak = abs(buf[i]);
        done += n;
    }
    return peak ? 32767.0 / peak : 1.0;
}

/* ---------- ID3v2 ---------- */

struct frame { char id[5]; unsigned char *data; size_t len; };
struct tag { struct frame f[128]; int n, ver; size_t size; };

static const char *v2names[12] = { "Track", "Title", "Artist", "Album", "Year", "Genre", "Comment",
                                   "EncodedBy", "URL", "Copyright", "OriginalArtist", "Composer" };
static const char *v2ids[12] = { "TRCK", "TIT2", "TPE1", "TALB", "TYER", "TCON", "COMM",
                                 "TENC", "WXXX", "TCOP", "TOPE", "TCOM" };
#define VOLUME_DESC "volume normalization"

/* Parses an ID3v2.3 or 2.4 tag at the start of d; 1 when one was read. */
static int tag_parse(const unsigned char *d, size_t n, struct tag *t)
{
    size_t i = 10;
    memset(t, 0, sizeof *t);
    t->size = id3v2_size(d, n);
    if (!t->size || t->size > n || (d[3] != 3 && d[3] != 4)) return 0;
    t->ver = d[3];
    if (d[5] & 0x40) i += t->ver == 4 ? syncsafe(d + 10) : 4 + be32(d + 10); /* extended header */
    while (i + 10 <= t->size && d[i] && t->n < 128) {
        const unsigned char *h = d + i;
        size_t sz = t->ver == 4 ? syncsafe(h + 4) : be32(h + 4);
        if (i + 10 + sz > t->size) break;
        memcpy(t->f[t->n].id, h, 4);
        t->f[t->n].data = malloc(sz + 1);
        memcpy(t->f[t->n].data, h + 10, sz);
        t->f[t->n].len = sz;
        t->n++;
        i += 10 + sz;
    }
    return 1;
}

static void tag_free(struct tag *t)
{
    int i;
    for (i = 0; i < t->n; i++) free(t->f[i].data);
    t->n = 0;
}

/* Decodes text of encoding enc from p[0..n) to UTF-8; *used gets the bytes up to and with
 * the terminator, so that a description can be skipped. */
static char *id3_text(int enc, const unsigned char *p, size_t n, size_t *used)
{
    char *o, *q;
    size_t i = 0;
    int be = enc == 2;
    if (enc == 0 || enc == 3) {
        while (i < n && p[i]) i++;
        if (used) *used = i < n ? i + 1 : i;
        if (enc == 0) return latin1_to_utf8(p, i);
        o = malloc(i + 1);
        memcpy(o, p, i);
        o[i] = 0;
        return o;
    }
    o = q = malloc(n * 2 + 1);
    if (enc == 1 && n >= 2) { be = p[0] == 0xFE; i = 2; }
    for (; i + 1 < n; i += 2) {
        unsigned c = be ? p[i] << 8 | p[i + 1] : p[i + 1] << 8 | p[i];
        if (!c) { i += 2; break; }
        if (c >= 0xD800 && c < 0xDC00 && i + 3 < n) {
            unsigned d2 = be ? p[i + 2] << 8 | p[i + 3] : p[i + 3] << 8 | p[i + 2];
            c = 0x10000 + ((c - 0xD800) << 10) + (d2 - 0xDC00);
            i += 2;
        }
        q = put_utf8(q, c);
    }
    *q = 0;
    if (used) *used = i < n ? i : n;
    return o;
}

/* The text a frame holds: COMM skips language and description, W*** and TXXX their description. */
static char *frame_text(const struct frame *f)
{
    size_t used = 0;
    int enc;
    char *d;
    if (!f->len) return strdup("");
    enc = f->data[0];
    if (!strcmp(f->id, "COMM")) {
        if (f->len < 4) return strdup("");
        free(id3_text(enc, f->data + 4, f->len - 4, &used));
        return id3_text(enc, f->data + 4 + used, f->len - 4 - used, NULL);
    }
    if (!strcmp(f->id, "WXXX") || !strcmp(f->id, "TXXX")) {
        d = id3_text(enc, f->data + 1, f->len - 1, &used);
        free(d);
        return id3_text(!strcmp(f->id, "WXXX") ? 0 : enc, f->data + 1 + used, f->len - 1 - used, NULL);
    }
    return id3_text(enc, f->data + 1, f->len - 1, NULL);
}

static int fits_latin1(const char *s)
{
    unsigned char tmp[1];
    return utf8_to_latin1(s, tmp, 0);
}

/* Encodes UTF-8 text in ID3v2.3 encoding enc (0 Latin-1, 1 UTF-16 with BOM), with or without
 * its terminator; returns the bytes written. */
static size_t id3_encode(const char *s, int enc, int terminate, unsigned char *out)
{
    const unsigned char *p = (const unsigned char *)s;
    size_t n = 0;
    if (!enc) {
        n = strlen(s);
        utf8_to_latin1(s, out, n + 1);
        return strlen((char *)out) + (terminate ? 1 : 0);
    }
    out[n++] = 0xFF;
    out[n++] = 0xFE;
    while (*p) {
        unsigned c = utf8_next(&p);
        if (c >= 0x10000) {
            c -= 0x10000;
            out[n++] = (0xD800 + (c >> 10)) & 0xFF;
            out[n++] = (0xD800 + (c >> 10)) >> 8;
            c = 0xDC00 + (c & 0x3FF);
        }
        out[n++] = c & 0xFF;
        out[n++] = c >> 8;
    }
    if (terminate) { out[n++] = 0; out[n++] = 0; }
    return n;
}

/* Adds a frame with the given text; COMM gets a language and TXXX and WXXX a description. */
static void tag_add(struct tag *t, const char *id, const char *desc, const char *text)
{
    unsigned char *d = malloc(strlen(text) * 4 + strlen(desc) * 4 + 16), *p = d + 1;
    int enc = !fits_latin1(text) || !fits_latin1(desc), url = !strcmp(id, "WXXX");
    if (t->n >= 128) { free(d); return; }
    if (url) enc = !fits_latin1(desc);
    if (!strcmp(id, "COMM")) { memcpy(p, "eng", 3); p += 3; }
    if (!strcmp(id, "COMM") || !strcmp(id, "TXXX") || url) p += id3_encode(desc, enc, 1, p);
    p += id3_encode(text, url ? 0 : enc, 0, p);
    d[0] = enc;
    memcpy(t->f[t->n].id, id, 5);
    t->f[t->n].data = d;
    t->f[t->n].len = p - d;
    t->n++;
}

/* Writes tag t as ID3v2.3 in front of the audio of file (its old tag dropped), through a
 * temp file in tempdir when one was defined. 0, 41 or 42. */
static char tempdir[4096];

static int tag_write(const char *path, const struct tag *t, int keep_tag)
{
    size_t n, old, size = 0, i;
    unsigned char *d = read_file(path, &n), *h, *p;
    char tmp[4200];
    int ok;
    if (!d) return 41;
    old = id3v2_size(d, n) <= n ? id3v2_size(d, n) : 0;
    for (i = 0; keep_tag && i < (size_t)t->n; i++) size += 10 + t->f[i].len;
    h = p = malloc(size + 10);
    if (keep_tag) {
        memcpy(p, "ID3\3\0\0", 6);
        p[6] = size >> 21 & 0x7F; p[7] = size >> 14 & 0x7F; p[8] = size >> 7 & 0x7F; p[9] = size & 0x7F;
        p += 10;
        for (i = 0; i < (size_t)t->n; i++) {
            size_t l = t->f[i].len;
            memcpy(p, t->f[i].id, 4);
            p[4] = l >> 24; p[5] = l >> 16; p[6] = l >> 8; p[7] = l; p[8] = p[9] = 0;
            memcpy(p + 10, t->f[i].data, l);
            p += 10 + l;
        }
    }
    if (tempdir[0]) {
        snprintf(tmp, sizeof tmp, "%s%stag%d.tmp", tempdir, tempdir[strlen(tempdir) - 1] == '/' ? "" : "/", (int)getpid());
        ok = write_file(tmp, h, p - h, d + old, n - old);
        free(d);
        d = NULL;
        if (ok) {
            d = read_file(tmp, &n);
            ok = d && write_file(path, d, n, d, 0);
        }
        unlink(tmp);
    } else {
        ok = write_file(path, h, p - h, d + old, n - old);
    }
    free(d);
    free(h);
    return ok ? 0 : 42;
}

/* Whether frame f has this id and, when desc is given, this description (TXXX). */
static int frame_is(const struct frame *f, const char *id, const char *desc)
{
    char *d;
    int match = !strcmp(f->id, id);
    if (!match || !desc || !f->len) return match && !desc;
    d = id3_text(f->data[0], f->data + 1, f->len - 1, NULL);
    match = !strcmp(d, desc);
    free(d);
    return match;
}

static void tag_drop(struct tag *t, const char *id, const char *desc)
{
    int i, j;
    for (i = j = 0; i < t->n; i++) {
        if (frame_is(&t->f[i], id, desc)) free(t->f[i].data);
        else t->f[j++] = t->f[i];
    }
    t->n = j;
}

/* The gain of the volume tag in memory, or 0 when there is none. */
static double volume_tag(const unsigned char *d, size_t n)
{
    struct tag t;
    double g = 0;
    int i;
    if (tag_parse(d, n, &t))
        for (i = 0; i < t.n; i++)
            if (frame_is(&t.f[i], "TXXX", VOLUME_DESC)) {
                char *v = frame_text(&t.f[i]);
                g = atof(v);
                free(v);
            }
    tag_free(&t);
    return g;
}

/* Reads the ID3v2 tag of a file into t: 1 when one was read, 0 when none, -1 when the file
 * cannot be opened. */
static int tag_load(const char *path, struct tag *t)
{
    size_t n;
    unsigned char *d = read_file(path, &n);
    int found;
    memset(t, 0, sizeof *t);
    if (!d) return -1;
    found = tag_parse(d, n, t);
    free(d);
    return found;
}

static int write_volume_tag(const char *path, double gain)
{
    struct tag t;
    char v[32];
    int rc;
    if (tag_load(path, &t) < 0) return 41;
    tag_drop(&t, "TXXX", VOLUME_DESC);
    snprintf(v, sizeof v, "%.2f", gain);
    tag_add(&t, "TXXX", VOLUME_DESC, v);
    rc = tag_write(path, &t, 1);
    tag_free(&t);
    return rc;
}

static char *v2read[12], *v2stage[12];

static void v2_cleanup(void)
{
    int i;
    for (i = 0; i < 12; i++) { free(v2read[i]); free(v2stage[i]); v2read[i] = v2stage[i] = NULL; }
}

static int v2_get(const char *path)
{
    struct tag t;
    int i, k = tag_load(path, &t);
    if (k <= 0) return k < 0 ? 41 : 1;
    for (k = 0; k < 12; k++) {
        free(v2read[k]);
        v2read[k] = NULL;
        for (i = 0; i < t.n && !v2read[k]; i++)
            if (!strcmp(t.f[i].id, v2ids[k]) || (k == 4 && !strcmp(t.f[i].id, "TDRC")))
                v2read[k] = frame_text(&t.f[i]);
    }
    tag_free(&t);
    return 0;
}

static int v2_set(const char *path)
{
    struct tag t;
    int k, rc;
    if (tag_load(path, &t) < 0) return 41;
    tag_drop(&t, "TDRC", NULL);
    for (k = 0; k < 12; k++) {
        tag_drop(&t, v2ids[k], NULL);
        if (v2stage[k] && *v2stage[k]) tag_add(&t, v2ids[k], "", v2stage[k]);
    }
    rc = tag_write(path, &t, 1);
    tag_free(&t);
    return rc;
}

/* ---------- ID3v1 ---------- */

static const char *genres[] = {
    "Blues", "Classic Rock", "Country", "Dance", "Disco", "Funk", "Grunge", "Hip-Hop", "Jazz",
    "Metal", "New Age", "Oldies", "Other", "Pop", "R&B", "Rap", "Reggae", "Rock", "Techno",
    "Industrial", "Alternative", "Ska", "Death Metal", "Pranks", "Soundtrack", "Euro-Techno",
    "Ambient", "Trip-Hop", "Vocal", "Jazz+Funk", "Fusion", "Trance", "Classical", "Instrumental",
    "Acid", "House", "Game", "Sound Clip", "Gospel", "Noise", "AlternRock", "Bass", "Soul", "Punk",
    "Space", "Meditative", "Instrumental Pop", "Instrumental Rock", "Ethnic", "Gothic", "Darkwave",
    "Techno-Industrial", "Electronic", "Pop-Folk", "Eurodance", "Dream", "Southern Rock", "Comedy",
    "Cult", "Gangsta", "Top 40", "Christian Rap", "Pop/Funk", "Jungle", "Native American",
    "Cabaret", "New Wave", "Psychadelic", "Rave", "Showtunes", "Trailer", "Lo-Fi", "Tribal",
    "Acid Punk", "Acid Jazz", "Polka", "Retro", "Musical", "Rock & Roll", "Hard Rock", "Folk",
    "Folk-Rock", "National Folk", "Swing", "Fast Fusion", "Bebob", "Latin", "Revival", "Celtic",
    "Bluegrass", "Avantgarde", "Gothic Rock", "Progressive Rock", "Psychedelic Rock",
    "Symphonic Rock", "Slow Rock", "Big Band", "Chorus", "Easy Listening", "Acoustic", "Humour",
    "Speech", "Chanson", "Opera", "Chamber Music", "Sonata", "Symphony", "Booty Bass", "Primus",
    "Porn Groove", "Satire", "Slow Jam", "Club", "Tango", "Samba", "Folklore", "Ballad",
    "Power Ballad", "Rhythmic Soul", "Freestyle", "Duet", "Punk Rock", "Drum Solo", "A capella",
    "Euro-House", "Dance Hall", "Goa", "Drum & Bass", "Club-House", "Hardcore", "Terror", "Indie",
    "BritPop", "Negerpunk", "Polsk Punk", "Beat", "Christian Gangsta Rap", "Heavy Metal",
    "Black Metal", "Crossover", "Contemporary Christian", "Christian Rock", "Merengue", "Salsa",
    "Thrash Metal", "Anime", "JPop", "Synthpop", "Abstract", "Art Rock", "Baroque", "Bhangra",
    "Big Beat", "Breakbeat", "Chillout", "Downtempo", "Dub", "EBM", "Eclectic", "Electro",
    "Electroclash", "Emo", "Experimental", "Garage", "Global", "IDM", "Illbient", "Industro-Goth",
    "Jam Band", "Krautrock", "Leftfield", "Lounge", "Math Rock", "New Romantic", "Nu-Breakz",
    "Post-Punk", "Post-Rock", "Psytrance", "Shoegaze", "Space Rock", "Trop Rock", "World Music",
    "Neoclassical", "Audiobook", "Audio Theatre", "Neue Deutsche Welle", "Podcast", "Indie Rock",
    "G-Funk", "Dubstep", "Garage Rock", "Psybient" };

static char *v1text[5];     /* read: title, artist, album, year, comment */
static int v1track, v1genre;
static char *v1stage[5];
static int v1stage_track, v1stage_genre;
static const char *v1names[5] = { "Title", "Artist", "Album", "Year", "Comment" };
static const int v1offs[5] = { 3, 33, 63, 93, 97 }, v1lens[5] = { 30, 30, 30, 4, 30 };

static int v1_get(const char *path)
{
    size_t n;
    unsigned char *d = read_file(path, &n), *t;
    int k, l;
    if (!d) return 41;
    if (n < 128 || memcmp(d + n - 128, "TAG", 3)) { free(d); return 1; }
    t = d + n - 128;
    v1track = !t[125] && t[126] ? t[126] : 0;
    for (k = 0; k < 5; k++) {
        l = k == 4 && v1track ? 28 : v1lens[k];
        while (l > 0 && (t[v1offs[k] + l - 1] == ' ' || !t[v1offs[k] + l - 1])) l--;
        free(v1text[k]);
        v1text[k] = latin1_to_utf8(t + v1offs[k], l);
    }
    v1genre = t[127];
    free(d);
    return 0;
}

static int v1_set(const char *path)
{
    size_t n;
    unsigned char *d = read_file(path, &n), t[128] = "TAG";
    int k, has;
    if (!d) return 41;
    has = n >= 128 && !memcmp(d + n - 128, "TAG", 3);
    for (k = 0; k < 5; k++) utf8_to_latin1(v1stage[k] ? v1stage[k] : "", t + v1offs[k], v1lens[k]);
    if (v1stage_track > 0 && v1stage_track < 256) { t[125] = 0; t[126] = v1stage_track; }
    t[127] = v1stage_genre;
    k = write_file(path, d, has ? n - 128 : n, t, 128);
    free(d);
    return k ? 0 : 42;
}

static int v1_remove(const char *path)
{
    size_t n;
    unsigned char *d = read_file(path, &n);
    int rc = 1;
    if (!d) return 41;
    if (n >= 128 && !memcmp(d + n - 128, "TAG", 3)) rc = write_file(path, d, n - 128, d, 0) ? 0 : 42;
    free(d);
    return rc;
}

/* ---------- player ---------- */

static const int bandfreq[10] = { 60, 170, 310, 600, 1000, 3000, 6000, 12000, 14000, 16000 };

static struct track *cur;
static char curpath[4096];
static int state, held, playflag = 1, loopnext, loopcur, seekms;
static int volume = 100, ivolume = 100, fft_on, peakl, peakr, bands[10];
static int norm_on, norm_fast, norm_write;
static double norm_gain = 1;
static pthread_t thread;
static int running, stopping;
static int finished_window;
static int playlist_n, playlist_cur = -1, repeat_on, *shuffle_given, shuffle_left;

static double gain(void)
{
    return volume / 100.0 * ivolume / 100.0 * (norm_on ? norm_gain : 1);
}

static int level(double amplitude)
{
    double v = amplitude / 32768.0 * 100 * gain();
    return v > 100 ? 100 : (int)(v + 0.5);
}

/* Levels of the block just played: peaks per channel, and Goertzel at each band. */
static void measure(const short *buf, int n, int ch, long rate)
{
    int i, b, l = 0, r = 0;
    for (i = 0; i < n; i++) {
        int a = abs(buf[i * ch]), c = abs(buf[i * ch + ch - 1]);
        if (a > l) l = a;
        if (c > r) r = c;
    }
    peakl = level(l);
    peakr = level(r);
    for (b = 0; b < 10; b++) {
        double k = 2 * cos(2 * M_PI * bandfreq[b] / rate), s1 = 0, s2 = 0, s, p;
        if (!fft_on || bandfreq[b] * 2 >= rate || !n) { bands[b] = 0; continue; }
        for (i = 0; i < n; i++) {
            double x = ch == 2 ? (buf[2 * i] + buf[2 * i + 1]) / 2.0 : buf[i];
            s = x + k * s1 - s2;
            s2 = s1;
            s1 = s;
        }
        p = s1 * s1 + s2 * s2 - k * s1 * s2;
        bands[b] = level(2 * sqrt(p > 0 ? p : 0) / n);
    }
}

static void *player(void *arg)
{
    struct timespec due;
    short *buf = NULL;
    int n, frames = 0;
    (void)arg;
    clock_gettime(CLOCK_MONOTONIC, &due);
    for (;;) {
        pthread_mutex_lock(&mx);
        if (stopping) { pthread_mutex_unlock(&mx); break; }
        if (held || state == 1001) {
            pthread_mutex_unlock(&mx);
            usleep(10000);
            clock_gettime(CLOCK_MONOTONIC, &due);
            continue;
        }
        if (!buf) { frames = cur->rate / 20; buf = malloc(frames * cur->ch * sizeof *buf); }
        n = track_read(cur, buf, frames);
        if (n <= 0 && loopcur && cur->pos > 0 && !cur->src.stream) {
            track_seek(cur, 0);
            pthread_mutex_unlock(&mx);
            continue;
        }
        if (n <= 0) {
            if (cur->total < cur->pos) cur->total = cur->pos;
            peakl = peakr = 0;
            memset(bands, 0, sizeof bands);
            state = 0;
            pthread_mutex_unlock(&mx);
            break;
        }
        cur->pos += n;
        measure(buf, n, cur->ch, cur->rate);
        due.tv_nsec += (long)((double)n / cur->rate * 1e9);
        while (due.tv_nsec >= 1000000000L) { due.tv_nsec -= 1000000000L; due.tv_sec++; }
        pthread_mutex_unlock(&mx);
        clock_nanosleep(CLOCK_MONOTONIC, TIMER_ABSTIME, &due, NULL);
    }
    free(buf);
    return NULL;
}

/* Stops the playback thread and closes the file; called with mx held. */
static void stop(void)
{
    if (running) {
        stopping = 1;
        pthread_mutex_unlock(&mx);
        pthread_join(thread, NULL);
        pthread_mutex_lock(&mx);
        running = stopping = 0;
    }
    track_close(cur);
    cur = NULL;
    state = held = peakl = peakr = 0;
    memset(bands, 0, sizeof bands);
}

static int open_file(const char *path)
{
    int code;
    stop();
    unixpath(curpath, sizeof curpath, path);
    loopcur = loopnext;
    loopnext = 0;
    if (!(cur = track_open(path, &code))) { state = code; return code; }
    if (!cur->src.stream && memory_limit > 0 && cur->src.len <= (size_t)memory_limit) {
        nbufevents = 2; /* read whole into memory */
        bufevents[0] = 1;
        bufevents[1] = 2;
    }
    norm_gain = 1;
    if (norm_on && !cur->src.stream) {
        norm_gain = volume_tag(cur->src.data, cur->src.len);
        if (norm_gain <= 0) {
            struct track *t = track_open(path, &code);
            norm_gain = t ? track_gain(t, norm_fast ? 5 : 0) : 1;
            track_close(t);
            if (norm_write) write_volume_tag(path, norm_gain);
        }
    }
    state = 1000;
    held = !playflag;
    running = !pthread_create(&thread, NULL, player, NULL);
    return 0;
}

static void timestring(intptr_t buf, int64_t samples, long rate)
{
    char s[32];
    int64_t t = rate ? samples / rate : 0;
    snprintf(s, sizeof s, "%02d:%02d:%02d", (int)(t / 3600 % 100), (int)(t / 60 % 60), (int)(t % 60));
    put(buf, BUFCAP, s);
}

/* WAV of 16-bit PCM from any file the engine opens. 0, 41, 42, 49 or 45. */
static int convert(const char *in, const char *out)
{
    unsigned char h[44] = "RIFF\0\0\0\0WAVEfmt \20\0\0\0\1\0";
    short buf[8192];
    char p[4096];
    struct track *t;
    FILE *f;
    long data = 0;
    int code, n, ok = 1;
    if (!(t = track_open(in, &code))) return code == 10 ? 41 : 49;
    unixpath(p, sizeof p, out);
    if (!(f = fopen(p, "wb"))) { track_close(t); return 42; }
    fwrite(h, 1, 44, f);
    while (ok && (n = track_read(t, buf, 8192 / t->ch)) > 0) {
        ok = fwrite(buf, 2 * t->ch, n, f) == (size_t)n;
        data += n * 2 * t->ch;
    }
#define LE4(p, v) ((p)[0] = (v), (p)[1] = (v) >> 8, (p)[2] = (v) >> 16, (p)[3] = (v) >> 24)
    LE4(h + 4, 36 + data);
    h[22] = t->ch;
    LE4(h + 24, t->rate);
    LE4(h + 28, t->rate * t->ch * 2);
    h[32] = t->ch * 2;
    h[34] = 16;
    memcpy(h + 36, "data", 4);
    LE4(h + 40, data);
    ok = ok && !fseek(f, 0, SEEK_SET) && fwrite(h, 1, 44, f) == 44;
    track_close(t);
    return fclose(f) == 0 && ok ? 0 : 45;
}

static int encrypt_file(const char *in, const char *out, const char *pw)
{
    size_t n;
    unsigned char *d = read_file(in, &n);
    uint64_t key = key_seed(pw);
    int ok;
    if (!d) return 41;
    key_xor(d, n, &key);
    ok = write_file(out, d, n, d, 0);
    free(d);
    return ok ? 0 : 42;
}

static int shuffle_next(void)
{
    int i, k;
    if (playlist_n <= 0) return -1;
    if (!shuffle_left) {
        if (shuffle_given && !repeat_on) return -1;
        free(shuffle_given);
        shuffle_given = calloc(playlist_n, sizeof *shuffle_given);
        shuffle_left = playlist_n;
    }
    k = rand() % shuffle_left;
    for (i = 0; i < playlist_n; i++)
        if (!shuffle_given[i] && !k--) break;
    shuffle_given[i] = 1;
    shuffle_left--;
    playlist_cur = i;
    return i;
}

/* ---------- the entry point ---------- */

static char encrypt_out[4096];
static char dllpath[4096];
static int checkvalue, device_chosen;

static int dispatch(const char *cmd, intptr_t a, intptr_t b, intptr_t c)
{
    const char *sa = (const char *)a, *sb = (const char *)b;
    int ia = (int)a, ib = (int)b, k;
    char p[4096];
    struct stat st;

    if (!strcmp(cmd, "dlltoloadok")) { snprintf(dllpath, sizeof dllpath, "%s", sa); return 0; }
    if (!strcmp(cmd, "unloaddllnow")) {
        stop();
        v2_cleanup();
        for (k = 0; k < 5; k++) { free(v1text[k]); free(v1stage[k]); v1text[k] = v1stage[k] = NULL; }
        free(shuffle_given);
        shuffle_given = NULL;
        while (ndbg) free(dbg[--ndbg]);
        return 0;
    }
    if (!strcmp(cmd, "checkpassed")) { checkvalue = ia; return 0; }
    if (!strcmp(cmd, "aboutbox")) {
        printf("MP3 engine stand-in: libmpg123 decoding, null output device\n");
        fflush(stdout);
        return 0;
    }
    if (!strcmp(cmd, "getdebugvalue")) return ndbg;
    if (!strcmp(cmd, "getdebugvaluestring")) {
        if (!ndbg) { put(a, BUFCAP, ""); return 0; }
        put(a, BUFCAP, dbg[0]);
        free(dbg[0]);
        memmove(dbg, dbg + 1, --ndbg * sizeof *dbg);
        return 0;
    }
    if (!strcmp(cmd, "savesettings")) { settings_save(sa, sb); return 0; }
    if (!strcmp(cmd, "getsettings")) {
        char v[3000];
        if (settings_get(sa, v, sizeof v)) return 1;
        put(b, 3000, v);
        return 0;
    }

    /* open and play */
    if (!strcmp(cmd, "playbackflag")) { playflag = ia; return 0; }
    if (!strcmp(cmd, "loop")) { loopnext = 1; return 0; }
    if (!strcmp(cmd, "open")) return open_file(sa);
    if (!strcmp(cmd, "intreturn")) return state;
    if (!strcmp(cmd, "pause")) { if (state == 1000) state = 1001; return 0; }
    if (!strcmp(cmd, "resume")) { held = 0; if (state == 1001) state = 1000; return 0; }
    if (!strcmp(cmd, "getthepauseflag_")) return state == 1001 || (state == 1000 && held);
    if (!strcmp(cmd, "cancel") || !strcmp(cmd, "closeplayer")) { stop(); return 0; }
    if (!strcmp(cmd, "seekbasedponsecond")) { seekms = 1; return 0; }
    if (!strcmp(cmd, "seekto")) {
        if (cur && !cur->src.stream) {
            if (seekms) track_seek(cur, (int64_t)ia * cur->rate / 1000);
            else if (cur->total) track_seek(cur, (int64_t)(cur->total * (ia / 1000.0) / 1000.0));
        }
        seekms = 0;
        return 0;
    }
    if (!strcmp(cmd, "canseek")) return cur && !cur->src.stream;
    if (!strcmp(cmd, "gettimes")) return cur ? (int)(cur->pos / cur->rate) : 0;
    if (!strcmp(cmd, "gettime")) return cur ? (int)(cur->pos * 1000 / cur->rate) : 0;
    if (!strcmp(cmd, "getsecondss")) return cur ? (int)(cur->total / cur->rate) : 0;
    if (!strcmp(cmd, "getseconds")) return cur ? (int)(cur->total * 1000 / cur->rate) : 0;
    if (!strcmp(cmd, "gettimestring")) { timestring(a, cur ? cur->pos : 0, cur ? cur->rate : 0); return 0; }
    if (!strcmp(cmd, "getsecondsstring")) { timestring(a, cur ? cur->total : 0, cur ? cur->rate : 0); return 0; }
    if (!strcmp(cmd, "getplaybackposition")) return cur && cur->total ? (int)(cur->pos * 1000 / cur->total) : 0;
    if (!strcmp(cmd, "samplerate")) return cur ? (int)cur->rate : 0;
    if (!strcmp(cmd, "intchannels")) return cur ? cur->ch : 0;
    if (!strcmp(cmd, "bitrate")) return cur ? cur->bitrate : 0;
    if (!strcmp(cmd, "isvbr")) return cur ? cur->vbr : 0;
    if (!strcmp(cmd, "mpegversion")) { put(a, BUFCAP, cur ? cur->version : ""); return 0; }
    if (!strcmp(cmd, "layer")) { put(a, BUFCAP, cur ? cur->layer : ""); return 0; }
    if (!strcmp(cmd, "mode")) { put(a, BUFCAP, cur ? cur->mode : ""); return 0; }
    if (!strcmp(cmd, "getleftchannel")) return peakl;
    if (!strcmp(cmd, "getrightchannel")) return peakr;
    if (!strcmp(cmd, "fftenable")) { fft_on = ia; if (!ia) memset(bands, 0, sizeof bands); return 0; }
    for (k = 0; k < 10; k++) {
        snprintf(p, sizeof p, "getfft%d", bandfreq[k]);
        if (!strcmp(cmd, p)) return bands[k];
    }
    if (!strcmp(cmd, "getfftpeak")) {
        int m = 0;
        for (k = 0; k < 10; k++) if (bands[k] > m) m = bands[k];
        return m;
    }
    if (!strcmp(cmd, "setvolume")) { volume = ia; return 0; }
    if (!strcmp(cmd, "internalvolume")) { ivolume = ia; return 0; }
    if (!strcmp(cmd, "setbufferstreaming")) { stream_buffer = ia; return 0; }
    if (!strcmp(cmd, "bufferstatus")) {
        if (!nbufevents) return 0;
        k = bufevents[0];
        memmove(bufevents, bufevents + 1, --nbufevents * sizeof *bufevents);
        return k;
    }
    if (!strcmp(cmd, "savestreaming")) {
        unixpath(save_path, sizeof save_path, sa);
        save_on = !strcmp(sb, "yes");
        return 0;
    }
    if (!strcmp(cmd, "playfilesizelimit")) { memory_limit = ia; return 0; }
    if (!strcmp(cmd, "getnamedevice1")) { device_chosen = ia; return 0; }
    if (!strcmp(cmd, "getnamedevice2")) { put(a, BUFCAP, device_chosen == 0 ? "Null output device" : ""); return 0; }
    if (!strcmp(cmd, "sendfinishedevent")) {
        if (ia == 2) finished_window = ib;
        if (ia == 1) finished_window = 0;
        if (ia == 3 && finished_window) report("finished message to window %d", finished_window);
        return 0;
    }

    /* normalization */
    if (!strcmp(cmd, "onthefly")) { norm_on = ia; norm_fast = ib; return 0; }
    if (!strcmp(cmd, "analizemode")) { norm_write = ia; norm_fast = ib; return 0; }
    if (!strcmp(cmd, "usingnormalization")) return norm_on && cur;
    if (!strcmp(cmd, "normalizationdata")) {
        snprintf(p, sizeof p, "%.2f", norm_on && cur ? norm_gain : 1.0);
        put(a, BUFCAP, p);
        return 0;
    }
    if (!strcmp(cmd, "checkvolumetag")) {
        size_t n;
        unsigned char *d = read_file(sa, &n);
        k = d && volume_tag(d, n) > 0 ? 0 : 4;
        free(d);
        return k;
    }
    if (!strcmp(cmd, "writetag")) {
        struct track *t = track_open(sa, &k);
        double g;
        if (!t) return k == 10 ? 41 : 49;
        g = track_gain(t, 0);
        track_close(t);
        return write_volume_tag(sa, g);
    }

    /* conversion and encryption */
    if (!strcmp(cmd, "converttowav")) return convert(sa, sb);
    if (!strcmp(cmd, "encryptfileok")) { unixpath(encrypt_out, sizeof encrypt_out, sa); return 0; }
    if (!strcmp(cmd, "encryptfileok2")) return encrypt_file(sa, encrypt_out, sb);
    if (!strcmp(cmd, "useencryption")) {
        snprintf(password, sizeof password, "%s", sa);
        encrypt_on = !strcmp(sb, "yes");
        return 0;
    }

    /* tags */
    if (!strcmp(cmd, "getid3v1")) return v1_get(sa);
    for (k = 0; k < 5; k++) {
        snprintf(p, sizeof p, "v1%s", v1names[k]);
        if (!strcmp(cmd, p)) { put(a, BUFCAP, v1text[k]); return 0; }
        snprintf(p, sizeof p, "wv1%s", v1names[k]);
        if (!strcmp(cmd, p)) { free(v1stage[k]); v1stage[k] = strdup(sa); return 0; }
    }
    if (!strcmp(cmd, "v1Track")) return v1track;
    if (!strcmp(cmd, "v1Genre")) return v1genre;
    if (!strcmp(cmd, "wv1Track")) return v1stage_track = ia;
    if (!strcmp(cmd, "wv1Genre")) return v1stage_genre = ia;
    if (!strcmp(cmd, "setid3v1")) return v1_set(sa);
    if (!strcmp(cmd, "removeid3v1")) return v1_remove(sa);
    if (!strcmp(cmd, "getid3v2")) return v2_get(sa);
    if (!strcmp(cmd, "v2cleanup")) { v2_cleanup(); return 0; }
    for (k = 0; k < 12; k++) {
        const char *v = v2read[k] ? v2read[k] : "";
        snprintf(p, sizeof p, "v2%ssize", v2names[k]);
        if (!strcmp(cmd, p)) return (int)strlen(v);
        snprintf(p, sizeof p, "v2%s", v2names[k]);
        if (!strcmp(cmd, p)) { put(a, strlen(v) + 10, v); return 0; }
        snprintf(p, sizeof p, "wv2%s", v2names[k]);
        if (!strcmp(cmd, p)) { free(v2stage[k]); v2stage[k] = strdup(sa); return 0; }
    }
    if (!strcmp(cmd, "setid3v2")) return v2_set(sa);
    if (!strcmp(cmd, "definetempfolder")) { unixpath(tempdir, sizeof tempdir, sa); return 0; }
    if (!strcmp(cmd, "remove_id3v2_tag")) {
        struct tag t = {0};
        size_t n;
        unsigned char *d = read_file(sa, &n);
        if (!d) return 41;
        k = id3v2_size(d, n) > 0;
        free(d);
        return k ? tag_write(sa, &t, 0) : 1;
    }
    if (!strcmp(cmd, "generategenre")) {
        put(a, BUFCAP, c >= 0 && (int)c < (int)(sizeof genres / sizeof *genres) ? genres[(int)c] : "");
        snprintf(p, sizeof p, "%d", (int)c);
        put(b, BUFCAP, p);
        return 0;
    }

    /* playlist */
    if (!strcmp(cmd, "additemplaylist")) { free(shuffle_given); shuffle_given = NULL; shuffle_left = 0; return ++playlist_n; }
    if (!strcmp(cmd, "setfileplayingplaylist")) { playlist_cur = ia; return 0; }
    if (!strcmp(cmd, "getnextitemplaylist")) {
        if (playlist_cur + 1 < playlist_n) return ++playlist_cur;
        if (repeat_on && playlist_n) return playlist_cur = 0;
        return -1;
    }
    if (!strcmp(cmd, "getshuffleitemplaylist")) return shuffle_next();
    if (!strcmp(cmd, "setrepeatmodeplaylist")) { repeat_on = ia; return 0; }
    if (!strcmp(cmd, "resetplaylist")) {
        playlist_n = 0;
        playlist_cur = -1;
        free(shuffle_given);
        shuffle_given = NULL;
        shuffle_left = 0;
        return 0;
    }

    /* paths */
    if (!strcmp(cmd, "ispathfile") || !strcmp(cmd, "ispathfolder")) {
        unixpath(p, sizeof p, sa);
        if (stat(p, &st)) return 0;
        return !strcmp(cmd, "ispathfile") ? S_ISREG(st.st_mode) : S_ISDIR(st.st_mode);
    }
    if (!strcmp(cmd, "strippath")) {
        char *s = (char *)a, *cut = NULL, *q;
        for (q = s; *q; q++) if (*q == '\\' || *q == '/') cut = q + 1;
        if (cut) memmove(s, cut, strlen(cut) + 1);
        return 0;
    }

    /* settings that only the device or its effects would act on: kept and reported */
    {
        static const char *device[] = {
            "setwaveoutdevice", "priority", "doublebuffer", "usesmartmode", "usesoldmode",
            "enableequalizer", "equalizerset", "enablepreamp", "enablepreampset", "enableecho",
            "dsp2echo", "echo3", "echo4", "freeverb", "panning", "surround", "surround2",
            "extraestereo", "enablevoiceremoval", "noise", "pitchcontrol", "pitchcontrol2rate",
            "pitchcontrol2pitch", "pitchcontrol2tempo", "pitchcontrol2", "enablevbr" };
        for (k = 0; k < (int)(sizeof device / sizeof *device); k++)
            if (!strcmp(cmd, device[k])) {
                if (!strcmp(cmd, "equalizerset") && ia != 20) {
                    snprintf(p, sizeof p, "equalizerset%d", ia);
                    keep(p, ia, ib);
                } else {
                    keep(cmd, ia, ib);
                }
                return 0;
            }
    }
    report("unknown command %s", cmd);
    return 0;
}

int interface1(const char *cmd, intptr_t a, intptr_t b, intptr_t c)
{
    int r;
    if (!cmd) return 0;
    pthread_mutex_lock(&mx);
    r = dispatch(cmd, a, b, c);
    pthread_mutex_unlock(&mx);
    return r;
}
