/*
 * Stands in for the Windows network management API (netapi32.dll): NetServerEnum at level 101,
 * NetUserGetGroups and NetUserGetLocalGroups at level 0, and NetApiBufferFree. Mono loads it as
 * libnetapi32.so from the folder of the assembly that calls netapi32.dll; the test project builds
 * it there (cc -shared -fPIC).
 * The computers of each domain come from the file that the environment variable NETAPI32_SERVERS
 * names, one "DOMAIN COMPUTER" pair a line (ASCII names; a domain matches without regard to case;
 * lines starting with # are skipped).
 * Every computer is listed as a Windows NT workstation, whatever server type is asked for.
 * A domain with no computers, or a null domain, gives ERROR_NO_BROWSER_SERVERS_FOUND.
 * NetUserGetGroups and NetUserGetLocalGroups (level 0) list a user's global and local groups from
 * the file that NETAPI32_GROUPS names, one "global USER GROUP" or "local USER GROUP" line each (a
 * user matches without regard to case, and without the "DOMAIN\" of a local group query). As
 * Windows does, they return only the entries that fit in prefmaxlen bytes (-1: no limit), with
 * ERROR_MORE_DATA when some are left out.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define ERROR_INVALID_LEVEL 124
#define ERROR_MORE_DATA 234
#define ERROR_NO_BROWSER_SERVERS_FOUND 6118
#define PLATFORM_ID_NT 500
#define SV_TYPE_WORKSTATION 0x1
#define SV_TYPE_NT 0x1000

/* Windows' wide strings are UTF-16, whatever the size of wchar_t here. */
typedef uint16_t wchar16;

typedef struct {
    uint32_t sv101_platform_id;
    wchar16 *sv101_name;
    uint32_t sv101_version_major;
    uint32_t sv101_version_minor;
    uint32_t sv101_type;
    wchar16 *sv101_comment;
} SERVER_INFO_101;

int32_t NetServerEnum(const wchar16 *servername, int32_t level, void **bufptr, int32_t prefmaxlen,
                      int32_t *entriesread, int32_t *totalentries, uint32_t servertype,
                      const wchar16 *domain, uint32_t *resume_handle)
{
    char want[256] = "", dom[256], name[256], line[600];
    char **names = NULL;
    size_t count = 0, chars = 0, i;
    const char *path = getenv("NETAPI32_SERVERS");

    *bufptr = NULL;
    *entriesread = *totalentries = 0;
    if (level != 101) return ERROR_INVALID_LEVEL;
    FILE *list = domain && path ? fopen(path, "r") : NULL;
    for (i = 0; domain && domain[i] && i < sizeof want - 1; i++) want[i] = (char)domain[i];
    want[i] = 0;
    while (list && fgets(line, sizeof line, list)) {
        if (line[0] != '#' && sscanf(line, "%255s %255s", dom, name) == 2 && strcasecmp(dom, want) == 0) {
            names = realloc(names, (count + 1) * sizeof *names);
            names[count++] = strdup(name);
            chars += strlen(name) + 1;
        }
    }
    if (list) fclose(list);
    if (count == 0) return ERROR_NO_BROWSER_SERVERS_FOUND;

    /* One block holds the entries and then their names, so that NetApiBufferFree frees it all. */
    SERVER_INFO_101 *info = calloc(1, count * sizeof *info + chars * sizeof(wchar16));
    wchar16 *text = (wchar16 *)(info + count);
    for (i = 0; i < count; i++) {
        info[i].sv101_platform_id = PLATFORM_ID_NT;
        info[i].sv101_version_major = 10;
        info[i].sv101_type = SV_TYPE_WORKSTATION | SV_TYPE_NT;
        info[i].sv101_name = text;
        for (char *c = names[i]; *c; c++) *text++ = (unsigned char)*c;
        *text++ = 0;
        free(names[i]);
    }
    free(names);
    *bufptr = info;
    *entriesread = *totalentries = (int32_t)count;
    return 0;
}

/* The groups of KIND ("global" or "local") that USER belongs to, as an array of name pointers
 * followed by the names in one block. */
static int32_t UserGroups(const char *kind, const wchar16 *username, int32_t level, void **bufptr,
                          int32_t prefmaxlen, int32_t *entriesread, int32_t *totalentries)
{
    char want[256] = "", k[32], user[256], group[256], line[600];
    char **names = NULL;
    size_t count = 0, fit = 0, bytes = 0, i;
    const char *path = getenv("NETAPI32_GROUPS");

    *bufptr = NULL;
    *entriesread = *totalentries = 0;
    if (level != 0) return ERROR_INVALID_LEVEL;
    for (i = 0; username && username[i] && i < sizeof want - 1; i++) want[i] = (char)username[i];
    want[i] = 0;
    const char *bare = strrchr(want, '\\') ? strrchr(want, '\\') + 1 : want;
    FILE *list = path ? fopen(path, "r") : NULL;
    while (list && fgets(line, sizeof line, list)) {
        if (sscanf(line, "%31s %255s %255s", k, user, group) == 3 && strcmp(k, kind) == 0 && strcasecmp(user, bare) == 0) {
            names = realloc(names, (count + 1) * sizeof *names);
            names[count++] = strdup(group);
        }
    }
    if (list) fclose(list);
    for (fit = 0; fit < count; fit++) {
        size_t more = sizeof(wchar16 *) + (strlen(names[fit]) + 1) * sizeof(wchar16);
        if (prefmaxlen != -1 && bytes + more > (size_t)prefmaxlen) break;
        bytes += more;
    }
    wchar16 **info = calloc(1, bytes + 1);
    wchar16 *text = (wchar16 *)(info + fit);
    for (i = 0; i < count; i++) {
        if (i < fit) {
            info[i] = text;
            for (char *c = names[i]; *c; c++) *text++ = (unsigned char)*c;
            *text++ = 0;
        }
        free(names[i]);
    }
    free(names);
    *bufptr = info;
    *entriesread = (int32_t)fit;
    *totalentries = (int32_t)count;
    return fit < count ? ERROR_MORE_DATA : 0;
}

int32_t NetUserGetGroups(const wchar16 *servername, const wchar16 *username, int32_t level, void **bufptr,
                         int32_t prefmaxlen, int32_t *entriesread, int32_t *totalentries)
{
    return UserGroups("global", username, level, bufptr, prefmaxlen, entriesread, totalentries);
}

int32_t NetUserGetLocalGroups(const wchar16 *servername, const wchar16 *username, int32_t level, uint32_t flags,
                              void **bufptr, int32_t prefmaxlen, int32_t *entriesread, int32_t *totalentries)
{
    return UserGroups("local", username, level, bufptr, prefmaxlen, entriesread, totalentries);
}

int32_t NetApiBufferFree(void *buffer)
{
    free(buffer);
    return 0;
}
