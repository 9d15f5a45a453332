/* Stand-in for the native rescue library WsAndroidRecoveryRescue.dll (built as
 * libWsAndroidRecoveryRescue.so): flashing a rescue environment onto a Samsung phone in download
 * mode, finding it in recovery mode, the raw SD-card scan and fetch, and pulling databases and
 * files off the phone. There is no phone here: it reads the sample phone folder named by
 * $BROKEN_PHONE_DIR (see phone.h and CONTRACT.md) and its own rescue_devices.csv. It never writes
 * into the phone folder; mode changes (download -> recovery) live in process memory only. */
#define _GNU_SOURCE
#include <dirent.h>
#include <dlfcn.h>
#include <libgen.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>

#include "phone.h"

#define EXPORT __attribute__((visibility("default")))

/* ---- types matching src/Interop/InteropBrokenAPI.cs byte for byte ---- */

typedef int (*WSAR_EVENT_CALLBACK)(int event_type, void *data);
typedef int (*OPE_CALLBACK)(int type, int data1, void *data2);

enum {
    WSAR_Event_BeginDownloadPackge = 7,
    WSAR_Event_EndDownloadPackage = 8,
    WSAR_Event_DownloadPackageProgress = 9,
    WSAR_Event_BeginFlashingDevice = 10,
    WSAR_Event_EndFlashingDevice = 11,
    WSAR_Event_WillRebootDeviceToRecoveryMode = 21,
    WSAR_Event_DidDetectRecoveryDevice = 25,
};

enum { kWSAR_Download_Downloading = 2, kWSAR_Download_Done = 3 };

enum {
    Callback_Begin = 1,
    Callback_Finish = 2,
    Callback_File = 3,
    Callback_FileInfo = 36,
    Callback_TransferFileFail = 37,
};

enum { ScanFile_Photo = 1, ScanFile_Video = 2, ScanFile_Audio = 4, ScanFile_Document = 8 };

/* Negative results. ERR_NOSPACE is what GetPhoneFile returns when the target exists already. */
enum { ERR_FAIL = -1, ERR_NOT_FOUND = -2, ERR_COPY = -3, ERR_NOSPACE = -28 };

typedef struct {
    int64_t current;
    int64_t total;
    int32_t state;
} WSAR_Progress;

typedef struct {
    uint32_t pid;
    uint32_t vid;
    char serial[64];
    char deviceInstanceId[256];
    char hardwareIds[512];
    char compatibleIds[512];
} WSAR_DeviceDetails;

typedef struct {
    char serial_number[30];
    char manufacturer[20];
    char model[30];
    char version[10];
    char build_dispaly_id[30];
    char product_name[20];
    char product_device[20];
    char product_board[20];
    char board_platform[20];
} AndroidFlashDeviceInfo;

typedef struct {
    char fileId[256];
    char fileName[256];
    char filePath[512];
    int64_t fileSize;
    uint32_t fileType;
    int32_t isDeleted;
    int32_t fileValid;
} WSAR_ScanFileInfo;

_Static_assert(sizeof(WSAR_Progress) == 24, "WSAR_Progress layout");
_Static_assert(sizeof(WSAR_DeviceDetails) == 1352, "WSAR_DeviceDetails layout");
_Static_assert(sizeof(AndroidFlashDeviceInfo) == 200, "AndroidFlashDeviceInfo layout");
_Static_assert(sizeof(WSAR_ScanFileInfo) == 1048, "WSAR_ScanFileInfo layout");

EXPORT int WSAR_GetSupportDevices(char *buffer, int32_t bufferLen, int32_t *count);

/* ---- phone mode, kept in memory, starting from phone.prop ---- */

static pthread_mutex_t mode_lock = PTHREAD_MUTEX_INITIALIZER;
static char mode_now[32];
static char mode_dir[4096]; /* phone folder the mode was read for; another folder re-reads it */

static void mode_get(char *out, size_t n)
{
    const char *dir = phone_dir();
    pthread_mutex_lock(&mode_lock);
    if (!dir) {
        mode_dir[0] = '\0';
        mode_now[0] = '\0';
    } else if (strcmp(mode_dir, dir) != 0) {
        copy_str(mode_dir, dir, sizeof mode_dir);
        phone_prop("mode", mode_now, sizeof mode_now);
    }
    copy_str(out, mode_now, n);
    pthread_mutex_unlock(&mode_lock);
}

static int mode_is(const char *mode)
{
    char now[32];
    mode_get(now, sizeof now);
    return strcmp(now, mode) == 0;
}

static void mode_set(const char *mode)
{
    char ignored[32];
    mode_get(ignored, sizeof ignored); /* loads the file's mode for this folder first */
    pthread_mutex_lock(&mode_lock);
    copy_str(mode_now, mode, sizeof mode_now);
    pthread_mutex_unlock(&mode_lock);
}

/* ---- supported-device CSV beside this .so ---- */

static FILE *open_device_csv(void)
{
    Dl_info info;
    char path[4096];
    if (!dladdr((void *)&WSAR_GetSupportDevices, &info) || !info.dli_fname)
        return NULL;
    copy_str(path, info.dli_fname, sizeof path);
    char *dir = dirname(path);
    char csv[4200];
    snprintf(csv, sizeof csv, "%s/rescue_devices.csv", dir);
    return fopen(csv, "r");
}

static void trim_line(char *s)
{
    size_t len = strlen(s);
    while (len > 0 && (s[len - 1] == '\n' || s[len - 1] == '\r'))
        s[--len] = '\0';
}

/* 1 when some six-field line of the CSV has DeviceTag (the sixth field) equal to tag. */
static int device_tag_listed(const char *tag)
{
    char line[1024];
    int found = 0;
    if (!tag || !*tag)
        return 0;
    FILE *f = open_device_csv();
    if (!f)
        return 0;
    while (!found && fgets(line, sizeof line, f)) {
        trim_line(line);
        char *fields[7];
        int n = 0;
        char *p = line;
        fields[n++] = p;
        while ((p = strchr(p, ',')) != NULL && n < 7) {
            *p++ = '\0';
            fields[n++] = p;
        }
        if (n == 6 && strcmp(fields[5], tag) == 0)
            found = 1;
    }
    fclose(f);
    return found;
}

/* ---- logging and rescue environment ---- */

EXPORT int WSAR_SetLogPath(const char *logPath)
{
    log_set_path(logPath);
    log_line("WSAR_SetLogPath %s", logPath ? logPath : "(null)");
    return 0;
}

EXPORT int WSAR_GetSupportDevices(char *buffer, int32_t bufferLen, int32_t *count)
{
    char line[1024];
    int n = 0;
    int32_t used = 0;

    if (count)
        *count = 0;
    if (!buffer || bufferLen <= 0)
        return -1;
    FILE *f = open_device_csv();
    if (!f) {
        log_line("WSAR_GetSupportDevices: rescue_devices.csv not found");
        return -1;
    }
    while (fgets(line, sizeof line, f)) {
        trim_line(line);
        int32_t len = (int32_t)strlen(line);
        if (len == 0)
            continue;
        if (used + len + 1 > bufferLen)
            break;
        memcpy(buffer + used, line, (size_t)len + 1);
        used += len + 1;
        n++;
    }
    fclose(f);
    if (count)
        *count = n;
    log_line("WSAR_GetSupportDevices -> %d", n);
    return n;
}

EXPORT int WSAR_DownloadRescueEnviroment(const char *deviceTag, WSAR_EVENT_CALLBACK callback)
{
    if (!device_tag_listed(deviceTag)) {
        log_line("WSAR_DownloadRescueEnviroment %s: not supported", deviceTag ? deviceTag : "(null)");
        return ERR_FAIL;
    }
    if (callback) {
        const int64_t total = 4 * 1048576;
        callback(WSAR_Event_BeginDownloadPackge, NULL);
        for (int i = 1; i <= 4; i++) {
            WSAR_Progress p = { i * (total / 4), total, i < 4 ? kWSAR_Download_Downloading : kWSAR_Download_Done };
            callback(WSAR_Event_DownloadPackageProgress, &p);
        }
        callback(WSAR_Event_EndDownloadPackage, NULL);
    }
    log_line("WSAR_DownloadRescueEnviroment %s: done", deviceTag);
    return 0;
}

EXPORT int WSAR_DetectSamsungFlashableDevice(void)
{
    return mode_is("download") ? 1 : 0;
}

static void fill_device_details(WSAR_DeviceDetails *d)
{
    char serial[64];
    phone_prop("serial", serial, sizeof serial);
    memset(d, 0, sizeof *d);
    d->vid = 0x04e8;
    d->pid = 0x685d;
    copy_str(d->serial, serial, sizeof d->serial);
    snprintf(d->deviceInstanceId, sizeof d->deviceInstanceId, "USB\\VID_04E8&PID_685D\\%s", serial);
    copy_str(d->hardwareIds, "USB\\VID_04E8&PID_685D&REV_0400;USB\\VID_04E8&PID_685D", sizeof d->hardwareIds);
    copy_str(d->compatibleIds, "USB\\Class_FF&SubClass_42&Prot_01;USB\\Class_FF&SubClass_42;USB\\Class_FF",
             sizeof d->compatibleIds);
}

static int install_rescue(const char *what, const char *deviceTag, WSAR_EVENT_CALLBACK callback,
                          WSAR_DeviceDetails *pDevice, int allowRecovery)
{
    int ready = mode_is("download") || (allowRecovery && mode_is("recovery"));
    if (!ready || !device_tag_listed(deviceTag)) {
        log_line("%s %s: no flashable device or tag not listed", what, deviceTag ? deviceTag : "(null)");
        return ERR_FAIL;
    }
    if (callback) {
        callback(WSAR_Event_BeginFlashingDevice, NULL);
        callback(WSAR_Event_EndFlashingDevice, NULL);
        callback(WSAR_Event_WillRebootDeviceToRecoveryMode, NULL);
    }
    mode_set("recovery");
    if (callback)
        callback(WSAR_Event_DidDetectRecoveryDevice, NULL);
    if (pDevice)
        fill_device_details(pDevice);
    log_line("%s %s: phone now in recovery mode", what, deviceTag);
    return 0;
}

EXPORT int WSAR_InstallRescueEnviromentWithoutDriver(const char *deviceTag, WSAR_EVENT_CALLBACK callback,
                                                     WSAR_DeviceDetails *pDevice)
{
    return install_rescue("WSAR_InstallRescueEnviromentWithoutDriver", deviceTag, callback, pDevice, 0);
}

EXPORT int WSAR_InitRescueEnviroment(const char *deviceTag, WSAR_EVENT_CALLBACK callback, WSAR_DeviceDetails *pDevice)
{
    return install_rescue("WSAR_InitRescueEnviroment", deviceTag, callback, pDevice, 1);
}

EXPORT int WSAR_GetRecoveryDevice(char *serial, int32_t bufLen)
{
    char own[128];
    if (!serial || bufLen <= 0 || !mode_is("recovery") || phone_prop("serial", own, sizeof own) != 0 || !*own)
        return -1;
    copy_str(serial, own, (size_t)bufLen);
    return 1;
}

EXPORT int WSAR_IsRecoveryDeviceReady(const char *serial)
{
    return (mode_is("recovery") && phone_serial_matches(serial)) ? 1 : 0;
}

EXPORT void WSAR_ClearRescuePackage(void)
{
}

/* ---- device info ---- */

static void fill_flash_info(AndroidFlashDeviceInfo *d)
{
    memset(d, 0, sizeof *d);
    phone_prop("serial", d->serial_number, sizeof d->serial_number);
    phone_prop("ro.product.manufacturer", d->manufacturer, sizeof d->manufacturer);
    phone_prop("ro.product.model", d->model, sizeof d->model);
    phone_prop("ro.build.version.release", d->version, sizeof d->version);
    phone_prop("ro.build.display.id", d->build_dispaly_id, sizeof d->build_dispaly_id);
    phone_prop("ro.product.name", d->product_name, sizeof d->product_name);
    phone_prop("ro.product.device", d->product_device, sizeof d->product_device);
    phone_prop("ro.product.board", d->product_board, sizeof d->product_board);
    phone_prop("ro.board.platform", d->board_platform, sizeof d->board_platform);
}

EXPORT int WSARW_AndroidFlashDeviceInfo(const char *deviceSerial, AndroidFlashDeviceInfo *devInfo)
{
    if (!devInfo || !phone_serial_matches(deviceSerial))
        return ERR_FAIL;
    fill_flash_info(devInfo);
    return 0;
}

EXPORT int WSARW_GetFlashDeviceInfoByModel(const char *model, AndroidFlashDeviceInfo *devInfo)
{
    char own[128];
    if (!devInfo || !model || !*model || phone_prop("ro.product.model", own, sizeof own) != 0 ||
        strcasecmp(own, model) != 0)
        return ERR_FAIL;
    fill_flash_info(devInfo);
    return 0;
}

/* ---- raw recovery: SD-card scan and fetch by file id ---- */

typedef struct found_file {
    char id[32];
    char *devpath;
} found_file;

typedef struct fetch_item {
    struct fetch_item *next;
    char id[32];
} fetch_item;

typedef struct raw_handle {
    uint32_t scanTypes;
    char tempPath[4096];

    OPE_CALLBACK cb;
    pthread_mutex_t cbLock;    /* held around every callback call (cb itself is read atomically) */
    pthread_t cbOwner;         /* thread inside a callback, valid while inCallback */
    int inCallback;

    pthread_mutex_t lock;      /* guards everything below */
    pthread_t scanThread;
    int scanThreadLive;        /* started and not joined yet */
    int walkDone;              /* the walk is over; only the Finish callback may be left */
    int stop;

    found_file *files;
    int fileCount, fileCap, nextNo;

    int fetchRunning;
    int quit;
    pthread_cond_t fetchCond;
    fetch_item *head, *tail;
} raw_handle;

static void call_cb(raw_handle *h, int type, int data1, void *data2)
{
    pthread_mutex_lock(&h->cbLock);
    OPE_CALLBACK cb = __atomic_load_n(&h->cb, __ATOMIC_SEQ_CST);
    if (cb) {
        __atomic_store_n(&h->cbOwner, pthread_self(), __ATOMIC_SEQ_CST);
        __atomic_store_n(&h->inCallback, 1, __ATOMIC_SEQ_CST);
        cb(type, data1, data2);
        __atomic_store_n(&h->inCallback, 0, __ATOMIC_SEQ_CST);
    }
    pthread_mutex_unlock(&h->cbLock);
}

static int this_thread_in_callback(raw_handle *h)
{
    return __atomic_load_n(&h->inCallback, __ATOMIC_SEQ_CST) &&
           pthread_equal(__atomic_load_n(&h->cbOwner, __ATOMIC_SEQ_CST), pthread_self());
}

static int should_stop(raw_handle *h)
{
    pthread_mutex_lock(&h->lock);
    int s = h->stop;
    pthread_mutex_unlock(&h->lock);
    return s;
}

static uint32_t kind_of(const char *name, char *ext, size_t extLen)
{
    static const struct { const char *ext; uint32_t kind; } kinds[] = {
        { "jpg", ScanFile_Photo }, { "jpeg", ScanFile_Photo }, { "png", ScanFile_Photo },
        { "gif", ScanFile_Photo }, { "bmp", ScanFile_Photo },
        { "mp4", ScanFile_Video }, { "3gp", ScanFile_Video }, { "avi", ScanFile_Video },
        { "mkv", ScanFile_Video }, { "mov", ScanFile_Video },
        { "mp3", ScanFile_Audio }, { "m4a", ScanFile_Audio }, { "aac", ScanFile_Audio },
        { "wav", ScanFile_Audio }, { "ogg", ScanFile_Audio }, { "amr", ScanFile_Audio },
        { "flac", ScanFile_Audio },
        { "pdf", ScanFile_Document }, { "doc", ScanFile_Document }, { "docx", ScanFile_Document },
        { "xls", ScanFile_Document }, { "xlsx", ScanFile_Document }, { "ppt", ScanFile_Document },
        { "pptx", ScanFile_Document }, { "txt", ScanFile_Document },
    };
    const char *dot = strrchr(name, '.');
    if (!dot || dot == name)
        return 0;
    for (size_t i = 0; i < sizeof kinds / sizeof kinds[0]; i++) {
        if (strcasecmp(dot + 1, kinds[i].ext) == 0) {
            copy_str(ext, kinds[i].ext, extLen);
            return kinds[i].kind;
        }
    }
    return 0;
}

/* The id of a device path: the one it already has, else "<next number>.<ext>". */
static void register_file(raw_handle *h, const char *devpath, const char *ext, char *id, size_t idLen)
{
    pthread_mutex_lock(&h->lock);
    for (int i = 0; i < h->fileCount; i++) {
        if (strcmp(h->files[i].devpath, devpath) == 0) {
            copy_str(id, h->files[i].id, idLen);
            pthread_mutex_unlock(&h->lock);
            return;
        }
    }
    if (h->fileCount == h->fileCap) {
        h->fileCap = h->fileCap ? h->fileCap * 2 : 64;
        h->files = realloc(h->files, sizeof(found_file) * (size_t)h->fileCap);
    }
    found_file *f = &h->files[h->fileCount++];
    snprintf(f->id, sizeof f->id, "%d.%s", ++h->nextNo, ext);
    f->devpath = strdup(devpath);
    copy_str(id, f->id, idLen);
    pthread_mutex_unlock(&h->lock);
}

/* Device path of a known id into out; 0 when known. */
static int lookup_file(raw_handle *h, const char *id, char *out, size_t n)
{
    int found = -1;
    pthread_mutex_lock(&h->lock);
    for (int i = 0; i < h->fileCount; i++) {
        if (strcmp(h->files[i].id, id) == 0) {
            copy_str(out, h->files[i].devpath, n);
            found = 0;
            break;
        }
    }
    pthread_mutex_unlock(&h->lock);
    return found;
}

static int by_name(const struct dirent **a, const struct dirent **b)
{
    return strcmp((*a)->d_name, (*b)->d_name);
}

static void walk(raw_handle *h, const char *hostDir, const char *devDir)
{
    struct dirent **list;
    int n = scandir(hostDir, &list, NULL, by_name);
    if (n < 0)
        return;
    for (int i = 0; i < n; i++) {
        const char *name = list[i]->d_name;
        if (strcmp(name, ".") == 0 || strcmp(name, "..") == 0 || should_stop(h))
            continue;
        if (strcmp(devDir, "/sdcard") == 0 && strcmp(name, "WhatsApp") == 0)
            continue;
        char hostPath[4096], devPath[4096];
        snprintf(hostPath, sizeof hostPath, "%s/%s", hostDir, name);
        snprintf(devPath, sizeof devPath, "%s/%s", devDir, name);
        struct stat st;
        if (stat(hostPath, &st) != 0)
            continue;
        if (S_ISDIR(st.st_mode)) {
            walk(h, hostPath, devPath);
        } else if (S_ISREG(st.st_mode)) {
            char ext[16];
            uint32_t kind = kind_of(name, ext, sizeof ext);
            if (!kind || !(kind & h->scanTypes))
                continue;
            WSAR_ScanFileInfo info;
            memset(&info, 0, sizeof info);
            register_file(h, devPath, ext, info.fileId, sizeof info.fileId);
            copy_str(info.fileName, name, sizeof info.fileName);
            copy_str(info.filePath, devPath, sizeof info.filePath);
            info.fileSize = (int64_t)st.st_size;
            info.fileType = kind;
            info.isDeleted = strncmp(name, ".trashed-", 9) == 0; /* Android's trash name */
            info.fileValid = st.st_size > 0;
            call_cb(h, Callback_FileInfo, (int)sizeof info, &info);
        }
    }
    for (int i = 0; i < n; i++)
        free(list[i]);
    free(list);
}

static void *scan_thread(void *arg)
{
    raw_handle *h = arg;
    char sdcard[4096];
    if (phone_path("/sdcard", sdcard, sizeof sdcard) == 0)
        walk(h, sdcard, "/sdcard");
    log_line("WSARW_ScanDisk: walk ended%s", should_stop(h) ? " (stopped)" : "");
    pthread_mutex_lock(&h->lock);
    h->walkDone = 1;
    pthread_mutex_unlock(&h->lock);
    call_cb(h, Callback_Finish, 0, NULL);
    return NULL;
}

static void *fetch_thread(void *arg)
{
    raw_handle *h = arg;
    for (;;) {
        pthread_mutex_lock(&h->lock);
        /* The worker ends when the queue is empty: under Mono a native thread that has called
         * back into managed code keeps the process from exiting while it lives. */
        if (!h->head || h->quit) {
            h->fetchRunning = 0;
            pthread_cond_broadcast(&h->fetchCond);
            pthread_mutex_unlock(&h->lock);
            return NULL;
        }
        fetch_item *item = h->head;
        h->head = item->next;
        if (!h->head)
            h->tail = NULL;
        char temp[4096];
        copy_str(temp, h->tempPath, sizeof temp);
        pthread_mutex_unlock(&h->lock);

        char devpath[4096], src[4096], dst[4200];
        int ok = 0;
        if (temp[0] && lookup_file(h, item->id, devpath, sizeof devpath) == 0 &&
            phone_path(devpath, src, sizeof src) == 0 && make_dirs(temp) == 0) {
            char base[32];
            copy_str(base, item->id, sizeof base);
            char *dot = strrchr(base, '.');
            if (dot)
                *dot = '\0';
            snprintf(dst, sizeof dst, "%s/%s", temp, base);
            ok = copy_file(src, dst) == 0;
        }
        log_line("WSARW_GetFileByFileID %s: %s", item->id, ok ? "copied" : "failed");
        call_cb(h, ok ? Callback_File : Callback_TransferFileFail, (int)strlen(item->id), item->id);
        free(item);
    }
}

EXPORT void *WSARW_InitRawRecovery(const char *deviceSerial)
{
    if (!phone_serial_matches(deviceSerial)) {
        log_line("WSARW_InitRawRecovery %s: no such phone", deviceSerial ? deviceSerial : "(null)");
        return NULL;
    }
    raw_handle *h = calloc(1, sizeof *h);
    if (!h)
        return NULL;
    h->scanTypes = ScanFile_Photo | ScanFile_Video | ScanFile_Audio | ScanFile_Document;
    pthread_mutex_init(&h->cbLock, NULL);
    pthread_mutex_init(&h->lock, NULL);
    pthread_cond_init(&h->fetchCond, NULL);
    return h;
}

EXPORT int WSARW_SetScanFileType(void *handle, uint32_t nScanFileType)
{
    raw_handle *h = handle;
    if (!h)
        return ERR_FAIL;
    pthread_mutex_lock(&h->lock);
    h->scanTypes = nScanFileType;
    pthread_mutex_unlock(&h->lock);
    return 0;
}

EXPORT int WSARW_SetScanTempPath(void *handle, const char *tempPath)
{
    raw_handle *h = handle;
    if (!h || !tempPath)
        return ERR_FAIL;
    pthread_mutex_lock(&h->lock);
    host_path(tempPath, h->tempPath, sizeof h->tempPath);
    pthread_mutex_unlock(&h->lock);
    return 0;
}

EXPORT int WSARW_ScanDisk(void *handle, OPE_CALLBACK callback)
{
    raw_handle *h = handle;
    if (!h)
        return ERR_FAIL;
    pthread_mutex_lock(&h->lock);
    while (h->scanThreadLive) {
        /* A scan still walking is busy. One stopped or with only its Finish callback left is
         * waited for, unless we are inside a callback (it could be waiting for us). */
        if ((!h->walkDone && !h->stop) || this_thread_in_callback(h)) {
            pthread_mutex_unlock(&h->lock);
            return ERR_FAIL;
        }
        pthread_t t = h->scanThread;
        h->scanThreadLive = 0;
        pthread_mutex_unlock(&h->lock);
        pthread_join(t, NULL);
        pthread_mutex_lock(&h->lock);
    }
    /* No cbLock here: a callback may be calling into GetFileByFileID, which takes h->lock. */
    __atomic_store_n(&h->cb, callback, __ATOMIC_SEQ_CST);
    h->stop = 0;
    h->walkDone = 0;
    if (pthread_create(&h->scanThread, NULL, scan_thread, h) != 0) {
        pthread_mutex_unlock(&h->lock);
        return ERR_FAIL;
    }
    h->scanThreadLive = 1;
    pthread_mutex_unlock(&h->lock);
    return 0;
}

EXPORT int WSARW_StopScanDisk(void *handle)
{
    raw_handle *h = handle;
    if (!h)
        return ERR_FAIL;
    pthread_mutex_lock(&h->lock);
    if (!h->scanThreadLive) {
        pthread_mutex_unlock(&h->lock);
        return 0;
    }
    h->stop = 1;
    /* Called from inside a callback: joining here could wait on ourselves, so the thread is
     * left for the next ScanDisk, StopScanDisk or UnInitRawRecovery to join. */
    if (this_thread_in_callback(h)) {
        pthread_mutex_unlock(&h->lock);
        return 0;
    }
    pthread_t t = h->scanThread;
    h->scanThreadLive = 0;
    pthread_mutex_unlock(&h->lock);
    pthread_join(t, NULL);
    return 0;
}

EXPORT int WSARW_GetFileByFileID(void *handle, const char *pFileID)
{
    raw_handle *h = handle;
    char devpath[4096];
    if (!h || !pFileID || strlen(pFileID) >= sizeof(((fetch_item *)0)->id) ||
        lookup_file(h, pFileID, devpath, sizeof devpath) != 0)
        return ERR_FAIL;
    fetch_item *item = calloc(1, sizeof *item);
    if (!item)
        return ERR_FAIL;
    copy_str(item->id, pFileID, sizeof item->id);
    pthread_mutex_lock(&h->lock);
    if (h->tail)
        h->tail->next = item;
    else
        h->head = item;
    h->tail = item;
    pthread_t t;
    if (!h->fetchRunning && pthread_create(&t, NULL, fetch_thread, h) == 0) {
        pthread_detach(t);
        h->fetchRunning = 1;
    }
    pthread_mutex_unlock(&h->lock);
    return 0;
}

EXPORT int WSARW_ClearTransferQueue(void *handle)
{
    raw_handle *h = handle;
    if (!h)
        return ERR_FAIL;
    pthread_mutex_lock(&h->lock);
    while (h->head) {
        fetch_item *next = h->head->next;
        free(h->head);
        h->head = next;
    }
    h->tail = NULL;
    pthread_mutex_unlock(&h->lock);
    return 0;
}

EXPORT void WSARW_UnInitRawRecovery(void *handle)
{
    raw_handle *h = handle;
    if (!h)
        return;
    WSARW_StopScanDisk(h);
    WSARW_ClearTransferQueue(h);
    pthread_mutex_lock(&h->lock);
    h->quit = 1;
    while (h->fetchRunning)
        pthread_cond_wait(&h->fetchCond, &h->lock);
    pthread_mutex_unlock(&h->lock);
    for (int i = 0; i < h->fileCount; i++)
        free(h->files[i].devpath);
    free(h->files);
    pthread_cond_destroy(&h->fetchCond);
    pthread_mutex_destroy(&h->lock);
    pthread_mutex_destroy(&h->cbLock);
    free(h);
}

/* ---- pulling databases and files ---- */

/* Copies the regular files of a phone folder into a computer folder. The sample phone's *.sql
 * files are its build sources, not phone content, and are left out. */
static void copy_phone_folder(const char *devDir, const char *dstDir)
{
    char src[4096];
    if (phone_path(devDir, src, sizeof src) != 0)
        return;
    DIR *d = opendir(src);
    if (!d) {
        log_line("copy %s: no such folder on the phone", devDir);
        return;
    }
    struct dirent *e;
    while ((e = readdir(d)) != NULL) {
        char from[4400], to[4600];
        snprintf(from, sizeof from, "%s/%s", src, e->d_name);
        if (!is_file(from) || ends_with_nocase(e->d_name, ".sql"))
            continue;
        snprintf(to, sizeof to, "%s/%s", dstDir, e->d_name);
        if (copy_file(from, to) != 0)
            log_line("copy %s -> %s failed", from, to);
    }
    closedir(d);
}

static void copy_phone_file(const char *devPath, const char *dstDir)
{
    char src[4096], to[4400];
    if (phone_path(devPath, src, sizeof src) != 0 || !is_file(src))
        return;
    const char *name = strrchr(devPath, '/');
    snprintf(to, sizeof to, "%s/%s", dstDir, name ? name + 1 : devPath);
    if (copy_file(src, to) != 0)
        log_line("copy %s -> %s failed", src, to);
}

EXPORT int WSARW_GetPhoneDbFile(const char *serial, OPE_CALLBACK callback, const char *lpszDestPath)
{
    char dest[4096], dir[4200];
    if (!phone_serial_matches(serial) || !lpszDestPath || !*lpszDestPath)
        return ERR_FAIL;
    host_path(lpszDestPath, dest, sizeof dest);
    if (callback)
        callback(Callback_Begin, 0, NULL);

    snprintf(dir, sizeof dir, "%s/Contact", dest);
    make_dirs(dir);
    copy_phone_folder("/data/data/com.android.providers.contacts/databases", dir);

    snprintf(dir, sizeof dir, "%s/SMS", dest);
    make_dirs(dir);
    copy_phone_file("/data/data/com.android.providers.telephony/databases/mmssms.db", dir);

    snprintf(dir, sizeof dir, "%s/WhatsApp", dest);
    make_dirs(dir);
    copy_phone_file("/data/data/com.whatsapp/databases/msgstore.db", dir);

    if (callback)
        callback(Callback_Finish, 0, NULL);
    log_line("WSARW_GetPhoneDbFile -> %s", dest);
    return 0;
}

EXPORT int WSARW_GetPhoneFile(const char *serial, OPE_CALLBACK callback, const char *srcpath, const char *dstpath)
{
    char src[4096], dst[4096], target[4400];
    if (!phone_serial_matches(serial) || !dstpath || !*dstpath)
        return ERR_FAIL;
    if (!srcpath || !*srcpath || phone_path(srcpath, src, sizeof src) != 0 || !is_file(src))
        return ERR_NOT_FOUND;
    host_path(dstpath, dst, sizeof dst);
    if (is_dir(dst)) {
        const char *name = strrchr(srcpath, '/');
        snprintf(target, sizeof target, "%s/%s", dst, name ? name + 1 : srcpath);
    } else {
        copy_str(target, dst, sizeof target);
        char parent[4400];
        copy_str(parent, target, sizeof parent);
        char *slash = strrchr(parent, '/');
        if (slash && slash != parent) {
            *slash = '\0';
            make_dirs(parent);
        }
    }
    struct stat st;
    if (stat(target, &st) == 0)
        return ERR_NOSPACE;
    if (copy_file(src, target) != 0)
        return ERR_COPY;
    log_line("WSARW_GetPhoneFile %s -> %s", srcpath, target);
    if (callback)
        callback(Callback_File, (int)strlen(target), target);
    return 0;
}

EXPORT int WSARW_SearchWhatsAppAttachPath(const char *serial, char *rootPath, int32_t bufLen)
{
    char dir[4096];
    if (!phone_serial_matches(serial) || !rootPath || bufLen < 8 ||
        phone_path("/sdcard/WhatsApp", dir, sizeof dir) != 0 || !is_dir(dir))
        return ERR_FAIL;
    copy_str(rootPath, "/sdcard", (size_t)bufLen);
    return 0;
}

EXPORT int WSARW_GetLastModifiedFile(const char *serial, const char *path, const char *extFile, char *buf, int32_t bufLen)
{
    char devDir[4096], hostDir[4096], best[1024] = "";
    struct timespec bestTime = { 0, 0 };
    if (!phone_serial_matches(serial) || !path || !extFile || !buf || bufLen <= 0)
        return ERR_FAIL;
    copy_str(devDir, path, sizeof devDir);
    size_t len = strlen(devDir);
    while (len > 1 && devDir[len - 1] == '/')
        devDir[--len] = '\0';
    if (phone_path(devDir, hostDir, sizeof hostDir) != 0)
        return ERR_FAIL;
    DIR *d = opendir(hostDir);
    if (!d)
        return ERR_FAIL;
    struct dirent *e;
    while ((e = readdir(d)) != NULL) {
        char full[4400];
        struct stat st;
        if (!ends_with_nocase(e->d_name, extFile))
            continue;
        snprintf(full, sizeof full, "%s/%s", hostDir, e->d_name);
        if (stat(full, &st) != 0 || !S_ISREG(st.st_mode))
            continue;
        int newer = !best[0] || st.st_mtim.tv_sec > bestTime.tv_sec ||
                    (st.st_mtim.tv_sec == bestTime.tv_sec &&
                     (st.st_mtim.tv_nsec > bestTime.tv_nsec ||
                      (st.st_mtim.tv_nsec == bestTime.tv_nsec && strcmp(e->d_name, best) > 0)));
        if (newer) {
            copy_str(best, e->d_name, sizeof best);
            bestTime = st.st_mtim;
        }
    }
    closedir(d);
    if (!best[0])
        return ERR_FAIL;
    int n = snprintf(buf, (size_t)bufLen, "%s/%s", strcmp(devDir, "/") == 0 ? "" : devDir, best);
    return (n < 0 || n >= bufLen) ? ERR_FAIL : 0;
}
