/* Stand-in for the Win32 functions that RSPMP3Net calls (user32, kernel32, winmm, shell32).
 * Windows is not here: Mono maps those DLL names to this library (MP3NetLib.dll.config).
 * The C# declares handles and addresses as int, so dlopen/dlsym results are kept in tables
 * and handed out as indexes from 1 (0 = failure). */
#include <dlfcn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define SLOTS 64
static void *libs[SLOTS];
static void *procs[SLOTS];

static int keep(void **table, void *p)
{
    int i;
    if (!p) return 0;
    for (i = 1; i < SLOTS; i++) {
        if (table[i] == p) return i;
        if (!table[i]) { table[i] = p; return i; }
    }
    return 0;
}

int LoadLibraryA(const char *path)
{
    char buf[4096];
    char *s;
    if (!path) return 0;
    snprintf(buf, sizeof buf, "%s", path);
    for (s = buf; *s; s++) if (*s == '\\') *s = '/';
    return keep(libs, dlopen(buf, RTLD_NOW | RTLD_LOCAL));
}

int FreeLibrary(int h)
{
    if (h <= 0 || h >= SLOTS || !libs[h]) return 0;
    dlclose(libs[h]);
    libs[h] = NULL;
    return 1;
}

int GetProcAddress(int h, const char *name)
{
    if (h <= 0 || h >= SLOTS || !libs[h]) return 0;
    return keep(procs, dlsym(libs[h], name));
}

typedef int (*engine_fn)(const char *, intptr_t, intptr_t, intptr_t);

int CallWindowProc(int fn, const char *cmd, intptr_t a, intptr_t b, intptr_t c)
{
    if (fn <= 0 || fn >= SLOTS || !procs[fn]) return 0;
    return ((engine_fn)procs[fn])(cmd, a, b, c);
}

int GetTempPath(int size, char *buf)
{
    const char *t = getenv("TMPDIR");
    size_t n;
    if (!t || !*t) t = "/tmp";
    n = strlen(t);
    snprintf(buf, size, "%s%s", t, t[n - 1] == '/' ? "" : "/");
    return (int)strlen(buf);
}

int OutputDebugString(const char *s)
{
    fprintf(stderr, "%s\n", s ? s : "");
    return 0;
}

int waveOutGetNumDevs(void)
{
    return 1;
}

int ShellExecuteA(int hwnd, const char *op, const char *file, const char *params,
                  const char *dir, int show)
{
    (void)hwnd; (void)params; (void)dir; (void)show;
    printf("ShellExecute: %s %s\n", op ? op : "", file ? file : "");
    fflush(stdout);
    return 42;
}
