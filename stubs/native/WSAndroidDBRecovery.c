/* Stand-in for the native database recovery engine behind WSAndroidDBRecovery.dll (built as
 * libWSAndroidDBRecovery.so). The real engine carves deleted records out of the pulled phone
 * databases; this one only copies the pulled files into the result folder (no carving, no
 * decryption: a "*.crypt7" WhatsApp backup is saved without that suffix because the sample phone
 * keeps it unencrypted), reporting Begin, Progress and Finish through the callback. */
#define _GNU_SOURCE
#include <dirent.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#include "phone.h"

#define EXPORT __attribute__((visibility("default")))

/* DBCallbackType and DBRecoveryError values of src/Interop. */
enum { Callback_Begin = 0, Callback_Finish = 1, Callback_Progress = 2 };
enum { SUCCESS = 0, INVALID_PARAM = 1, FILE_NOT_FOUND = 2, OPERATOR_INTERRUPT = 17 };

typedef int (*SCAN_PROGRESS_CALLBACK)(int callbackType, int scanType, int current, int total);

static int initialised;
static volatile int stop_requested;

EXPORT int WSDBRecoveryInitLog(const char *logFolder)
{
    char path[4200];
    if (logFolder && *logFolder) {
        snprintf(path, sizeof path, "%s/WSAndroidDBRecovery.log", logFolder);
        log_set_path(path);
    }
    log_line("WSDBRecoveryInitLog %s", logFolder ? logFolder : "(null)");
    return SUCCESS;
}

EXPORT int WSDBRecoveryInit(const char *configDBPath)
{
    initialised = 1;
    log_line("WSDBRecoveryInit %s", configDBPath ? configDBPath : "(null)");
    return SUCCESS;
}

EXPORT int StopScan(void)
{
    stop_requested = 1;
    return SUCCESS;
}

EXPORT int UnInit(void)
{
    initialised = 0;
    return SUCCESS;
}

static int by_name(const struct dirent **a, const struct dirent **b)
{
    return strcmp((*a)->d_name, (*b)->d_name);
}

EXPORT int WSDBNormalScan(const char *srcPath, const char *savePath, int scanType, SCAN_PROGRESS_CALLBACK callback)
{
    char src[4096], save[4096];
    struct dirent **list;
    int result = SUCCESS;

    if (!srcPath || !savePath || !*srcPath || !*savePath)
        return INVALID_PARAM;
    host_path(srcPath, src, sizeof src);
    host_path(savePath, save, sizeof save);
    if (!is_dir(src)) {
        log_line("WSDBNormalScan %d: %s not found", scanType, src);
        return FILE_NOT_FOUND;
    }
    make_dirs(save);
    stop_requested = 0;

    int n = scandir(src, &list, NULL, by_name);
    if (n < 0)
        return FILE_NOT_FOUND;
    /* Keep the regular files only. */
    int count = 0;
    for (int i = 0; i < n; i++) {
        char full[4400];
        snprintf(full, sizeof full, "%s/%s", src, list[i]->d_name);
        if (is_file(full))
            list[count++] = list[i];
        else
            free(list[i]);
    }

    if (callback)
        callback(Callback_Begin, scanType, 0, count);
    for (int i = 0; i < count; i++) {
        if (stop_requested) {
            result = OPERATOR_INTERRUPT;
            break;
        }
        char from[4400], name[1024], to[5500];
        snprintf(from, sizeof from, "%s/%s", src, list[i]->d_name);
        copy_str(name, list[i]->d_name, sizeof name);
        if (ends_with_nocase(name, ".crypt7") && strlen(name) > 7)
            name[strlen(name) - 7] = '\0';
        snprintf(to, sizeof to, "%s/%s", save, name);
        if (copy_file(from, to) != 0)
            log_line("WSDBNormalScan %d: copy %s -> %s failed", scanType, from, to);
        if (callback)
            callback(Callback_Progress, scanType, i + 1, count);
    }
    if (result == SUCCESS && callback)
        callback(Callback_Finish, scanType, count, count);

    for (int i = 0; i < count; i++)
        free(list[i]);
    free(list);
    log_line("WSDBNormalScan %d: %s -> %s, %d files, result %d", scanType, src, save, count, result);
    return result;
}
