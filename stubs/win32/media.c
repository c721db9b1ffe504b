/* Part of the stand-ins for Windows' kernel32.dll and setupapi.dll: the list of removable
   drives, i.e. the mounts strictly below the media root (see media.h). */
#include "media.h"

#include <stdio.h>
#include <stdlib.h>
#include <string.h>

/* /proc/mounts writes space, tab, newline and backslash as \ooo; decode in place. */
static void unescape(char *s)
{
    char *out = s;
    while (*s) {
        if (s[0] == '\\' && s[1] >= '0' && s[1] <= '7' && s[2] >= '0' && s[2] <= '7'
            && s[3] >= '0' && s[3] <= '7') {
            *out++ = (char)((s[1] - '0') * 64 + (s[2] - '0') * 8 + (s[3] - '0'));
            s += 4;
        } else {
            *out++ = *s++;
        }
    }
    *out = '\0';
}

/* The path without trailing slashes (a lone "/" stays). */
static char *strip_slashes(const char *path)
{
    char *p = strdup(path);
    size_t n = strlen(p);
    while (n > 1 && p[n - 1] == '/')
        p[--n] = '\0';
    return p;
}

int media_list(char **list, int max)
{
    const char *env = getenv("REMOVABLE_MEDIA_ROOT");
    char *root = strip_slashes(env && *env ? env : "/media");
    size_t rootlen = strcmp(root, "/") == 0 ? 0 : strlen(root);
    int count = 0;

    FILE *f = fopen("/proc/mounts", "r");
    if (f) {
        char *line = NULL;
        size_t cap = 0;
        while (count < max && getline(&line, &cap, f) != -1) {
            char *mp = strchr(line, ' ');
            if (!mp)
                continue;
            mp++;
            mp[strcspn(mp, " \n")] = '\0';
            unescape(mp);
            /* strictly below the root: "<root>/" followed by at least one character */
            if (strncmp(mp, root, rootlen) != 0 || mp[rootlen] != '/' || mp[rootlen + 1] == '\0')
                continue;
            int seen = 0;
            for (int i = 0; i < count; i++)
                if (strcmp(list[i], mp) == 0)
                    seen = 1;
            if (!seen)
                list[count++] = strdup(mp);
        }
        free(line);
        fclose(f);
    }
    free(root);
    return count;
}

void media_free(char **list, int count)
{
    for (int i = 0; i < count; i++)
        free(list[i]);
}

int media_index(const char *path)
{
    char *list[MEDIA_MAX];
    int count = media_list(list, MEDIA_MAX);
    char *p = strip_slashes(path);
    int found = -1;
    for (int i = 0; i < count && found < 0; i++)
        if (strcmp(list[i], p) == 0)
            found = i;
    free(p);
    media_free(list, count);
    return found;
}
