/* Part of the stand-ins for Windows' kernel32.dll and setupapi.dll (see kernel32.c, setupapi.c):
   the removable drives are the file systems mounted strictly below /media, or below the folder
   named by REMOVABLE_MEDIA_ROOT, as /proc/mounts lists them. */
#ifndef MEDIA_H
#define MEDIA_H

/* Linked into each library, not exported from it. */
#pragma GCC visibility push(hidden)

/* Mount points (malloc'd strings, /proc/mounts order, each once) into list[0..max-1];
   returns how many. */
int media_list(char **list, int max);
void media_free(char **list, int count);

/* Position of path in that list ("/media/x/" and "/media/x" are the same), or -1. */
int media_index(const char *path);

#pragma GCC visibility pop

#define MEDIA_MAX 32

#endif
