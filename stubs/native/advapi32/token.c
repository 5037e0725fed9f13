/* Stand-in for advapi32's OpenProcessToken and GetTokenInformation(TokenUser) over Linux /proc:
 * a process's user is the owner of /proc/PID, given as the SID S-1-22-1-UID (the form Samba
 * gives Unix users). The token handle is closed by kernel32's CloseHandle. */
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define TOKEN_USER_CLASS 1

/* The handle layout kernel32's stand-in uses: process id and /proc/PID/mem (none here). */
struct handle { int pid; int mem; };

struct sid { uint8_t Revision, SubAuthorityCount, IdentifierAuthority[6]; uint32_t SubAuthority[2]; };
struct token_user { void *Sid; uint32_t Attributes; struct sid sid; };

int OpenProcessToken(void *process, uint32_t access, void **token)
{
    struct handle *h = malloc(sizeof *h);
    h->pid = ((struct handle *)process)->pid;
    h->mem = -1;
    *token = h;
    return 1;
}

int GetTokenInformation(void *token, int infoClass, void *info, uint32_t length, uint32_t *returnLength)
{
    char path[64];
    struct stat st;
    if (infoClass != TOKEN_USER_CLASS) {
        errno = EINVAL;
        return 0;
    }
    *returnLength = sizeof(struct token_user);
    if (length < sizeof(struct token_user)) {
        errno = ERANGE;
        return 0;
    }
    snprintf(path, sizeof path, "/proc/%d", ((struct handle *)token)->pid);
    if (stat(path, &st) != 0)
        return 0;
    struct token_user *user = info;
    memset(user, 0, sizeof *user);
    user->Sid = &user->sid;
    user->sid.Revision = 1;
    user->sid.SubAuthorityCount = 2;
    user->sid.IdentifierAuthority[5] = 22;
    user->sid.SubAuthority[0] = 1;
    user->sid.SubAuthority[1] = st.st_uid;
    return 1;
}
