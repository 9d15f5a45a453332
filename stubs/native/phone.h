/* Stand-in helper, no real counterpart: the "phone" that the three native stand-ins
 * (WsAndroidRecoveryRescue, WdfAndroidSDRecoveryLib, WSAndroidDBRecovery) read instead of a
 * broken Android phone over USB. The phone is the folder named by $BROKEN_PHONE_DIR; a device
 * path "/a/b" is "$BROKEN_PHONE_DIR/a/b". Compiled into each library, hidden from its exports. */
#ifndef PHONE_H
#define PHONE_H

#include <stddef.h>

#pragma GCC visibility push(hidden)

/* The phone folder, or NULL when BROKEN_PHONE_DIR is not set. */
const char *phone_dir(void);

/* Reads "key=value" from $BROKEN_PHONE_DIR/phone.prop into out (cut to n-1 chars).
 * Returns 0 when found, -1 otherwise (out is then ""). */
int phone_prop(const char *key, char *out, size_t n);

/* 1 when serial is non-empty and equals the phone's serial. */
int phone_serial_matches(const char *serial);

/* Maps device path "/a/b" to "$BROKEN_PHONE_DIR/a/b". Returns 0, or -1 without a phone. */
int phone_path(const char *devpath, char *out, size_t n);

/* Copies a computer path, turning backslashes into slashes (what MONO_IOMAP=all does for C#). */
void host_path(const char *in, char *out, size_t n);

/* Copy of s cut to n-1 chars and NUL-terminated (n > 0). */
void copy_str(char *dst, const char *s, size_t n);

int is_dir(const char *path);
int is_file(const char *path);
/* mkdir -p. Returns 0 when the folder exists afterwards. */
int make_dirs(const char *path);
/* Copies src to dst through dst".part" and a rename, so dst never appears half-written.
 * Returns 0, or -1 on any failure. */
int copy_file(const char *src, const char *dst);
/* 1 when name ends with suffix, compared without case. */
int ends_with_nocase(const char *name, const char *suffix);

/* Appends one line to the log file set by log_set_path (no-op until then). printf-style. */
void log_set_path(const char *path);
void log_line(const char *fmt, ...) __attribute__((format(printf, 1, 2)));

#pragma GCC visibility pop

#endif
