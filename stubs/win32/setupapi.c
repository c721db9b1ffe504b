/* Stand-in for the setupapi.dll calls that RemoveDriveTools makes (SetupDiGetClassDevs,
   SetupDiEnumDeviceInterfaces, SetupDiGetDeviceInterfaceDetail, SetupDiDestroyDeviceInfoList,
   CM_Get_Parent, CM_Request_Device_Eject), for Mono on Linux. The disk interfaces are the mounts
   below the media root (media.h); a disk's device path is "\\?\<mount point>" (UTF-8, as Mono
   reads CharSet.Auto here), which the kernel32 stand-in opens. Each mount point keeps one device
   instance for the life of the process; its parent (the device that is ejected) is instance +
   PARENT_OFFSET. Ejecting unmounts the mount point and removes its folder, so the drive is gone.
   Failing calls set errno to the Win32 error code, which Mono keeps as the last error. */
#include "media.h"

#include <errno.h>
#include <spawn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/wait.h>
#include <unistd.h>

extern char **environ;

typedef int32_t BOOL;

typedef struct {
    uint32_t data1;
    uint16_t data2, data3;
    uint8_t data4[8];
} GUID;

typedef struct {            /* SP_DEVICE_INTERFACE_DATA: Reserved is pointer-sized, as on Windows */
    int32_t cbSize;
    GUID interfaceClassGuid;
    int32_t flags;
    intptr_t reserved;      /* here: member index + 1 */
} SP_DEVICE_INTERFACE_DATA;

typedef struct {            /* SP_DEVINFO_DATA: Reserved is pointer-sized, as on Windows */
    int32_t cbSize;
    GUID classGuid;
    int32_t devInst;
    intptr_t reserved;
} SP_DEVINFO_DATA;

#define INVALID_HANDLE_VALUE ((intptr_t)-1)
#define ERROR_INVALID_HANDLE 6
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_NO_MORE_ITEMS 259
#define ERROR_INVALID_USER_BUFFER 1784
#define SPINT_ACTIVE 1
#define CR_SUCCESS 0
#define CR_INVALID_DEVNODE 5
#define CR_REMOVE_VETOED 0x17
#define PNP_VETO_OUTSTANDING_OPEN 6
#define PARENT_OFFSET 0x1000
#define MAX_SETS 16

static const GUID GUID_DEVINTERFACE_DISK =
    { 0x53f56307, 0xb6bf, 0x11d0, { 0x94, 0xf2, 0x00, 0xa0, 0xc9, 0x1e, 0xfb, 0x8b } };

/* device information sets: handle h (1..MAX_SETS) -> snapshot of the mount list */
static struct {
    int used;
    GUID guid;
    int count;
    char *paths[MEDIA_MAX];
} sets[MAX_SETS];

/* device instance n -> known[n - 1] (mount point) */
static char *known[MEDIA_MAX * 4];
static int known_count;

static int dev_inst(const char *path)
{
    for (int i = 0; i < known_count; i++)
        if (strcmp(known[i], path) == 0)
            return i + 1;
    if (known_count == (int)(sizeof known / sizeof known[0]))
        return 0;
    known[known_count++] = strdup(path);
    return known_count;
}

static int valid_set(intptr_t h)
{
    return h >= 1 && h <= MAX_SETS && sets[h - 1].used;
}

/* Only disk interfaces exist; any other class gives an empty set. */
intptr_t SetupDiGetClassDevs(const GUID *classGuid, int enumerator, void *hwndParent, int flags)
{
    (void)enumerator; (void)hwndParent; (void)flags;
    for (int h = 1; h <= MAX_SETS; h++) {
        if (!sets[h - 1].used) {
            sets[h - 1].used = 1;
            sets[h - 1].guid = *classGuid;
            sets[h - 1].count = memcmp(classGuid, &GUID_DEVINTERFACE_DISK, sizeof(GUID)) == 0
                ? media_list(sets[h - 1].paths, MEDIA_MAX) : 0;
            return h;
        }
    }
    errno = ERROR_INVALID_HANDLE;
    return INVALID_HANDLE_VALUE;
}

uint32_t SetupDiDestroyDeviceInfoList(intptr_t h)
{
    if (!valid_set(h)) {
        errno = ERROR_INVALID_HANDLE;
        return 0;
    }
    media_free(sets[h - 1].paths, sets[h - 1].count);
    sets[h - 1].used = 0;
    return 1;
}

BOOL SetupDiEnumDeviceInterfaces(intptr_t h, SP_DEVINFO_DATA *devInfo, const GUID *interfaceGuid,
                                 int index, SP_DEVICE_INTERFACE_DATA *data)
{
    (void)devInfo;
    if (!valid_set(h)) {
        errno = ERROR_INVALID_HANDLE;
        return 0;
    }
    if (!data || data->cbSize != sizeof *data) {
        errno = ERROR_INVALID_USER_BUFFER;
        return 0;
    }
    if (index < 0 || index >= sets[h - 1].count
        || memcmp(interfaceGuid, &sets[h - 1].guid, sizeof(GUID)) != 0) {
        errno = ERROR_NO_MORE_ITEMS;
        return 0;
    }
    data->interfaceClassGuid = *interfaceGuid;
    data->flags = SPINT_ACTIVE;
    data->reserved = index + 1;
    return 1;
}

/* detail: int cbSize, then the device path (UTF-8) from offset 4. */
BOOL SetupDiGetDeviceInterfaceDetail(intptr_t h, SP_DEVICE_INTERFACE_DATA *data, void *detail,
                                     int detailSize, int *requiredSize, SP_DEVINFO_DATA *devInfo)
{
    if (!valid_set(h)) {
        errno = ERROR_INVALID_HANDLE;
        return 0;
    }
    if (!data || data->cbSize != sizeof *data || data->reserved < 1
        || data->reserved > sets[h - 1].count
        || (devInfo && devInfo->cbSize != sizeof *devInfo)) {
        errno = ERROR_INVALID_USER_BUFFER;
        return 0;
    }
    const char *mountPoint = sets[h - 1].paths[data->reserved - 1];
    int need = 4 + 4 + (int)strlen(mountPoint) + 1;
    if (requiredSize)
        *requiredSize = need;
    if (devInfo)
        devInfo->devInst = dev_inst(mountPoint);
    if (!detail || detailSize < need) {
        errno = ERROR_INSUFFICIENT_BUFFER;
        return 0;
    }
    /* the detail's cbSize: its fixed part, a 32-bit int and one character, 8 bytes on 64-bit */
    if (*(int32_t *)detail != (sizeof(void *) == 8 ? 8 : 6)) {
        errno = ERROR_INVALID_USER_BUFFER;
        return 0;
    }
    snprintf((char *)detail + 4, (size_t)(detailSize - 4), "\\\\?\\%s", mountPoint);
    return 1;
}

int CM_Get_Parent(int *parent, int devInst, int flags)
{
    (void)flags;
    if (!parent || devInst < 1 || devInst > known_count)
        return CR_INVALID_DEVNODE;
    *parent = devInst + PARENT_OFFSET;
    return CR_SUCCESS;
}

static int is_mounted(const char *mountPoint)
{
    char *list[MEDIA_MAX];
    int count = media_list(list, MEDIA_MAX), found = 0;
    for (int i = 0; i < count; i++)
        if (strcmp(list[i], mountPoint) == 0)
            found = 1;
    media_free(list, count);
    return found;
}

static void run(const char *program, const char *option, const char *mountPoint)
{
    char *argv[] = { (char *)program, (char *)option, (char *)mountPoint, NULL };
    pid_t pid;
    int status;
    if (posix_spawnp(&pid, program, NULL, NULL, argv, environ) != 0)
        return;
    /* the host process may reap the child first (ECHILD); the mount table tells the result */
    while (waitpid(pid, &status, 0) == -1 && errno == EINTR)
        ;
}

/* Both imports (with and without a veto type) reach this one symbol. */
int CM_Request_Device_Eject(int devInst, int *vetoType, char *vetoName, int nameLength, int flags)
{
    (void)flags;
    int n = devInst - PARENT_OFFSET;
    if (n < 1 || n > known_count)
        return CR_INVALID_DEVNODE;
    const char *mountPoint = known[n - 1];
    if (is_mounted(mountPoint))
        run("fusermount", "-u", mountPoint);
    if (is_mounted(mountPoint))
        run("umount", mountPoint, NULL);
    if (is_mounted(mountPoint)) {
        if (vetoType)
            *vetoType = PNP_VETO_OUTSTANDING_OPEN;
        if (vetoName && nameLength > 0)
            snprintf(vetoName, (size_t)nameLength, "%s", mountPoint);
        return CR_REMOVE_VETOED;
    }
    rmdir(mountPoint);
    if (vetoType)
        *vetoType = 0;
    return CR_SUCCESS;
}
