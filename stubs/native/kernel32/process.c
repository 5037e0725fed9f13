/* Stand-in for kernel32's process and memory calls over Linux /proc: OpenProcess, CloseHandle,
 * VirtualQueryEx (from /proc/PID/maps), ReadProcessMemory (from /proc/PID/mem),
 * GetPackageFullName (a Flatpak sandbox's /.flatpak-info stands for the app package) and
 * QueryDosDeviceA (a folder of one file per device name, holding its target paths one a line;
 * the folder comes from the environment variable DosDevicesPath, which the collector host sets
 * from the setting of that name). Errors are left in errno, which Mono hands on as the last error. */
#include <dirent.h>
#include <errno.h>
#include <fcntl.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#define PROCESS_VM_READ 0x0010
#define MEM_COMMIT 0x1000
#define MEM_FREE 0x10000
#define MEM_PRIVATE 0x20000
#define MEM_MAPPED 0x40000
#define ERROR_INSUFFICIENT_BUFFER 122
#define APPMODEL_ERROR_NO_PACKAGE 15700

/* A handle: the process id and, when opened for reading, its /proc/PID/mem (also made by
 * advapi32's OpenProcessToken with mem -1). */
struct handle { int pid; int mem; };

typedef struct {
    uintptr_t BaseAddress, AllocationBase;
    uint32_t AllocationProtect;
    uint16_t PartitionId;
    size_t RegionSize;
    uint32_t State, Protect, Type;
} MEMORY_BASIC_INFORMATION;

void *OpenProcess(uint32_t access, int inherit, uint32_t pid)
{
    char path[64];
    struct stat st;
    snprintf(path, sizeof path, "/proc/%u", pid);
    if (stat(path, &st) != 0)
        return NULL;
    struct handle *h = malloc(sizeof *h);
    h->pid = pid;
    h->mem = -1;
    if (access & PROCESS_VM_READ) {
        snprintf(path, sizeof path, "/proc/%u/mem", pid);
        if ((h->mem = open(path, O_RDONLY)) < 0) {
            free(h);
            return NULL;
        }
    }
    return h;
}

int CloseHandle(void *object)
{
    struct handle *h = object;
    if (h->mem >= 0)
        close(h->mem);
    free(h);
    return 1;
}

static uint32_t protection(const char *perms)
{
    int r = perms[0] == 'r', w = perms[1] == 'w', x = perms[2] == 'x';
    if (x)
        return r ? (w ? 0x40 : 0x20) : 0x10; /* PAGE_EXECUTE_READWRITE, _READ, PAGE_EXECUTE */
    return r ? (w ? 0x04 : 0x02) : 0x01;     /* PAGE_READWRITE, PAGE_READONLY, PAGE_NOACCESS */
}

size_t VirtualQueryEx(void *process, uintptr_t address, MEMORY_BASIC_INFORMATION *info, size_t length)
{
    char path[64], line[4096], perms[8];
    unsigned long start, end, inode;
    int found = 0;
    snprintf(path, sizeof path, "/proc/%d/maps", ((struct handle *)process)->pid);
    FILE *maps = fopen(path, "r");
    if (!maps)
        return 0;
    while (!found && fgets(line, sizeof line, maps))
        found = sscanf(line, "%lx-%lx %4s %*s %*s %lu", &start, &end, perms, &inode) == 4 && end > address;
    fclose(maps);
    if (!found) {
        errno = EINVAL;
        return 0;
    }
    memset(info, 0, sizeof *info);
    info->BaseAddress = address & ~(uintptr_t)0xfff;
    if (start > info->BaseAddress) { /* the free gap before the next mapping */
        info->RegionSize = start - info->BaseAddress;
        info->State = MEM_FREE;
        info->Protect = 0x01;
        return sizeof *info;
    }
    info->BaseAddress = info->AllocationBase = start;
    info->RegionSize = end - start;
    info->AllocationProtect = info->Protect = protection(perms);
    info->State = MEM_COMMIT;
    info->Type = inode ? MEM_MAPPED : MEM_PRIVATE;
    return sizeof *info;
}

int ReadProcessMemory(void *process, uintptr_t address, void *buffer, size_t size, size_t *read)
{
    ssize_t n = pread(((struct handle *)process)->mem, buffer, size, (off_t)address);
    if (read)
        *read = n < 0 ? 0 : n;
    return n == (ssize_t)size;
}

static int field(const char *text, const char *key, char *value, size_t size)
{
    const char *p = strstr(text, key);
    if (!p)
        return 0;
    p += strlen(key);
    size_t n = strcspn(p, "\n");
    snprintf(value, size, "%.*s", (int)(n < size ? n : size - 1), p);
    return 1;
}

int32_t GetPackageFullName(void *process, uint32_t *length, uint16_t *fullName)
{
    char path[64], text[8192], name[256], branch[64] = "", arch[64] = "", full[400];
    snprintf(path, sizeof path, "/proc/%d/root/.flatpak-info", ((struct handle *)process)->pid);
    FILE *f = fopen(path, "r");
    if (!f)
        return APPMODEL_ERROR_NO_PACKAGE;
    text[fread(text, 1, sizeof text - 1, f)] = 0;
    fclose(f);
    if (!field(text, "\nname=", name, sizeof name))
        return APPMODEL_ERROR_NO_PACKAGE;
    field(text, "\nbranch=", branch, sizeof branch);
    field(text, "\narch=", arch, sizeof arch);
    uint32_t n = snprintf(full, sizeof full, "%s_%s_%s", name, branch, arch);
    if (!fullName || *length < n + 1) {
        *length = n + 1;
        return ERROR_INSUFFICIENT_BUFFER;
    }
    for (uint32_t i = 0; i <= n; i++)
        fullName[i] = (unsigned char)full[i];
    *length = n + 1;
    return 0;
}

/* Appends text and its terminating zero to the multi-string out; 0 when it does not fit. */
static int append(char *out, uint32_t max, uint32_t *used, const char *text)
{
    size_t n = strlen(text) + 1;
    if (*used + n + 1 > max)
        return 0;
    memcpy(out + *used, text, n);
    *used += n;
    return 1;
}

uint32_t QueryDosDeviceA(const char *deviceName, char *targetPath, uint32_t max)
{
    const char *folder = getenv("DosDevicesPath");
    char path[4096], line[4096];
    uint32_t used = 0;
    int fits = 1;
    if (!folder) {
        errno = ENOENT;
        return 0;
    }
    if (!deviceName) {
        DIR *dir = opendir(folder);
        struct dirent *entry;
        if (!dir)
            return 0;
        while (fits && (entry = readdir(dir)))
            if (entry->d_name[0] != '.')
                fits = append(targetPath, max, &used, entry->d_name);
        closedir(dir);
    } else {
        snprintf(path, sizeof path, "%s/%s", folder, deviceName);
        FILE *f = fopen(path, "r");
        if (!f)
            return 0;
        while (fits && fgets(line, sizeof line, f))
            if ((line[strcspn(line, "\r\n")] = 0, line[0]))
                fits = append(targetPath, max, &used, line);
        fclose(f);
    }
    if (!fits) {
        errno = ERANGE;
        return 0;
    }
    targetPath[used++] = 0;
    return used;
}
