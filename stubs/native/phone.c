/* Stand-in helper, no real counterpart: reading the sample phone folder ($BROKEN_PHONE_DIR)
 * that replaces a broken Android phone over USB, plus small file helpers and a log, shared by
 * the three native stand-ins. See phone.h. */
#define _GNU_SOURCE
#include "phone.h"

#include <errno.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>

const char *phone_dir(void)
{
    const char *d = getenv("BROKEN_PHONE_DIR");
    return (d && *d) ? d : NULL;
}

void copy_str(char *dst, const char *s, size_t n)
{
    if (n == 0)
        return;
    if (!s)
        s = "";
    size_t len = strlen(s);
    if (len >= n)
        len = n - 1;
    memcpy(dst, s, len);
    dst[len] = '\0';
}

static void trim_end(char *s)
{
    size_t len = strlen(s);
    while (len > 0 && (s[len - 1] == '\n' || s[len - 1] == '\r' || s[len - 1] == ' ' || s[len - 1] == '\t'))
        s[--len] = '\0';
}

int phone_prop(const char *key, char *out, size_t n)
{
    char path[4096], line[1024];
    const char *dir = phone_dir();
    int found = -1;

    copy_str(out, "", n);
    if (!dir || !key)
        return -1;
    snprintf(path, sizeof path, "%s/phone.prop", dir);
    FILE *f = fopen(path, "r");
    if (!f)
        return -1;
    size_t klen = strlen(key);
    while (fgets(line, sizeof line, f)) {
        trim_end(line);
        if (line[0] == '#')
            continue;
        if (strncmp(line, key, klen) == 0 && line[klen] == '=') {
            copy_str(out, line + klen + 1, n);
            found = 0;
            break;
        }
    }
    fclose(f);
    return found;
}

int phone_serial_matches(const char *serial)
{
    char own[128];
    if (!serial || !*serial || phone_prop("serial", own, sizeof own) != 0 || !*own)
        return 0;
    return strcmp(serial, own) == 0;
}

int phone_path(const char *devpath, char *out, size_t n)
{
    const char *dir = phone_dir();
    if (!dir || !devpath)
        return -1;
    snprintf(out, n, "%s%s%s", dir, devpath[0] == '/' ? "" : "/", devpath);
    return 0;
}

void host_path(const char *in, char *out, size_t n)
{
    copy_str(out, in, n);
    for (char *p = out; *p; p++)
        if (*p == '\\')
            *p = '/';
}

int is_dir(const char *path)
{
    struct stat st;
    return stat(path, &st) == 0 && S_ISDIR(st.st_mode);
}

int is_file(const char *path)
{
    struct stat st;
    return stat(path, &st) == 0 && S_ISREG(st.st_mode);
}

int make_dirs(const char *path)
{
    char buf[4096];
    copy_str(buf, path, sizeof buf);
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
    return is_dir(buf) ? 0 : -1;
}

int copy_file(const char *src, const char *dst)
{
    char part[4200];
    char buf[65536];
    size_t got;
    int ok = 1;

    FILE *in = fopen(src, "rb");
    if (!in)
        return -1;
    snprintf(part, sizeof part, "%s.part", dst);
    FILE *out = fopen(part, "wb");
    if (!out) {
        fclose(in);
        return -1;
    }
    while ((got = fread(buf, 1, sizeof buf, in)) > 0) {
        if (fwrite(buf, 1, got, out) != got) {
            ok = 0;
            break;
        }
    }
    if (ferror(in))
        ok = 0;
    fclose(in);
    if (fclose(out) != 0)
        ok = 0;
    if (!ok || rename(part, dst) != 0) {
        unlink(part);
        return -1;
    }
    return 0;
}

int ends_with_nocase(const char *name, const char *suffix)
{
    size_t a = strlen(name), b = strlen(suffix);
    return a >= b && strcasecmp(name + a - b, suffix) == 0;
}

static pthread_mutex_t log_lock = PTHREAD_MUTEX_INITIALIZER;
static char log_file[4096];

void log_set_path(const char *path)
{
    pthread_mutex_lock(&log_lock);
    host_path(path ? path : "", log_file, sizeof log_file);
    pthread_mutex_unlock(&log_lock);
}

void log_line(const char *fmt, ...)
{
    pthread_mutex_lock(&log_lock);
    if (log_file[0]) {
        FILE *f = fopen(log_file, "a");
        if (f) {
            time_t now = time(NULL);
            struct tm tmv;
            char stamp[32];
            localtime_r(&now, &tmv);
            strftime(stamp, sizeof stamp, "%Y-%m-%d %H:%M:%S", &tmv);
            fprintf(f, "[%s] ", stamp);
            va_list ap;
            va_start(ap, fmt);
            vfprintf(f, fmt, ap);
            va_end(ap);
            fputc('\n', f);
            fclose(f);
        }
    }
    pthread_mutex_unlock(&log_lock);
}
