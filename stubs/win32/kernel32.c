/* Stand-in for the kernel32.dll calls that RemoveDriveTools makes (CreateFile, DeviceIoControl,
   CloseHandle, GetDriveType, QueryDosDevice), for Mono on Linux. A "volume" is a mount point
   below the media root (media.h); its storage device number is its position in that list.
   CreateFile opens "\\.\<mount point>" or "\\?\<mount point>" (the device path setupapi gives).
   Failing calls set errno to the Win32 error code, which Mono keeps as the last error. */
#include "media.h"

#include <errno.h>
#include <stdint.h>
#include <stdlib.h>
#include <stdio.h>
#include <string.h>

typedef int32_t BOOL;

#define INVALID_HANDLE_VALUE ((intptr_t)-1)
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_TOO_MANY_OPEN_FILES 4
#define ERROR_INVALID_HANDLE 6
#define ERROR_INVALID_FUNCTION 1
#define ERROR_INSUFFICIENT_BUFFER 122
#define IOCTL_STORAGE_GET_DEVICE_NUMBER 0x002D1080
#define FILE_DEVICE_DISK 7
#define DRIVE_NO_ROOT_DIR 1
#define DRIVE_REMOVABLE 2

#define MAX_HANDLES 64

/* handle h (1..MAX_HANDLES) -> device number + 1; 0 = free */
static int handles[MAX_HANDLES];

/* UTF-16LE (what Mono passes for CharSet.Unicode) to a malloc'd UTF-8 string. */
static char *utf16_to_utf8(const uint16_t *in)
{
    size_t n = 0;
    while (in[n])
        n++;
    char *out = malloc(n * 3 + 1), *o = out;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = in[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && in[i + 1] >= 0xDC00 && in[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (in[++i] - 0xDC00);
        if (c < 0x80) {
            *o++ = (char)c;
        } else if (c < 0x800) {
            *o++ = (char)(0xC0 | c >> 6);
            *o++ = (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            *o++ = (char)(0xE0 | c >> 12);
            *o++ = (char)(0x80 | (c >> 6 & 0x3F));
            *o++ = (char)(0x80 | (c & 0x3F));
        } else {
            *o++ = (char)(0xF0 | c >> 18);
            *o++ = (char)(0x80 | (c >> 12 & 0x3F));
            *o++ = (char)(0x80 | (c >> 6 & 0x3F));
            *o++ = (char)(0x80 | (c & 0x3F));
        }
    }
    *o = '\0';
    return out;
}

intptr_t CreateFile(const uint16_t *fileName, int access, int share, void *security,
                    int disposition, int flags, void *templateFile)
{
    (void)access; (void)share; (void)security; (void)disposition; (void)flags; (void)templateFile;
    char *name = utf16_to_utf8(fileName);
    int device = -1;
    if (strncmp(name, "\\\\.\\", 4) == 0 || strncmp(name, "\\\\?\\", 4) == 0)
        device = media_index(name + 4);
    free(name);
    if (device < 0) {
        errno = ERROR_FILE_NOT_FOUND;
        return INVALID_HANDLE_VALUE;
    }
    for (int h = 1; h <= MAX_HANDLES; h++) {
        if (handles[h - 1] == 0) {
            handles[h - 1] = device + 1;
            return h;
        }
    }
    errno = ERROR_TOO_MANY_OPEN_FILES;
    return INVALID_HANDLE_VALUE;
}

static int valid_handle(intptr_t h)
{
    return h >= 1 && h <= MAX_HANDLES && handles[h - 1] != 0;
}

BOOL CloseHandle(intptr_t h)
{
    if (!valid_handle(h)) {
        errno = ERROR_INVALID_HANDLE;
        return 0;
    }
    handles[h - 1] = 0;
    return 1;
}

/* Only IOCTL_STORAGE_GET_DEVICE_NUMBER: STORAGE_DEVICE_NUMBER {type, number, partition}. */
BOOL DeviceIoControl(intptr_t h, int code, void *inBuffer, int inSize, void *outBuffer,
                     int outSize, int *bytesReturned, void *overlapped)
{
    (void)inBuffer; (void)inSize; (void)overlapped;
    if (bytesReturned)
        *bytesReturned = 0;
    if (!valid_handle(h)) {
        errno = ERROR_INVALID_HANDLE;
        return 0;
    }
    if (code != IOCTL_STORAGE_GET_DEVICE_NUMBER) {
        errno = ERROR_INVALID_FUNCTION;
        return 0;
    }
    if (!outBuffer || outSize < 12) {
        errno = ERROR_INSUFFICIENT_BUFFER;
        return 0;
    }
    int32_t number[3] = { FILE_DEVICE_DISK, handles[h - 1] - 1, 0 };
    memcpy(outBuffer, number, sizeof number);
    if (bytesReturned)
        *bytesReturned = sizeof number;
    return 1;
}

/* rootPath is "<mount point>\" (UTF-8): removable when it is a mount below the media root. */
uint32_t GetDriveType(const char *rootPath)
{
    if (!rootPath)
        return DRIVE_NO_ROOT_DIR;
    char *p = strdup(rootPath);
    size_t n = strlen(p);
    if (n > 0 && p[n - 1] == '\\')
        p[n - 1] = '\0';
    int device = media_index(p);
    free(p);
    return device >= 0 ? DRIVE_REMOVABLE : DRIVE_NO_ROOT_DIR;
}

/* deviceName is a mount point; the target is an NT volume name, ended by two NULs. Returns the
   characters stored, NULs included, or 0. */
uint32_t QueryDosDevice(const char *deviceName, char *targetPath, int max)
{
    int device = deviceName ? media_index(deviceName) : -1;
    if (device < 0) {
        errno = ERROR_FILE_NOT_FOUND;
        return 0;
    }
    char target[64];
    int len = snprintf(target, sizeof target, "\\Device\\HarddiskVolume%d", device + 1);
    if (!targetPath || max < len + 2) {
        errno = ERROR_INSUFFICIENT_BUFFER;
        return 0;
    }
    memcpy(targetPath, target, len);
    targetPath[len] = '\0';
    targetPath[len + 1] = '\0';
    return (uint32_t)(len + 2);
}
