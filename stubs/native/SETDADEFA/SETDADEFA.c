/* Stand-in for the native hashing engine that SymEFAManaged loads (the file FormatPlatformDLL
   ("SETDADEFA", "dll") names under LibPath). Its export A1 returns a COM-style object whose
   interface is SETDADEFANamespace.ISETDADEFAInt (stubs/SETDADEFA): Start takes the application
   base, GetFileHashes fills each HashBytes with the SHA-256 of the file named at its index,
   computed by libcrypto. */
#include <iconv.h>
#include <openssl/evp.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#include <sys/stat.h>

typedef uint16_t WCHAR;
typedef struct { uint32_t data1; uint16_t data2, data3; uint8_t data4[8]; } GUID;
typedef struct { uint8_t bytes[32]; } HashBytes;
typedef struct Engine Engine;

/* IUnknown, then ISETDADEFAInt's methods in declaration order; each returns an HRESULT. */
typedef struct {
    int32_t (*QueryInterface)(Engine *self, const GUID *iid, void **object);
    uint32_t (*AddRef)(Engine *self);
    uint32_t (*Release)(Engine *self);
    int32_t (*Start)(Engine *self, const WCHAR *applicationBase, int32_t *result);
    int32_t (*GetFileHashes)(Engine *self, int32_t length, const WCHAR **files, HashBytes *results);
    int32_t (*Stop)(Engine *self);
} EngineVtbl;

struct Engine { const EngineVtbl *vtbl; uint32_t refs; };

static const GUID IID_IUnknown = { 0x00000000, 0x0000, 0x0000, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
/* The Guid of ISETDADEFAInt in stubs/SETDADEFA/SETDADEFA.cs. */
static const GUID IID_ISETDADEFAInt = { 0x5c3408a3, 0x5932, 0x4d02, { 0xb4, 0x47, 0x29, 0x81, 0x27, 0xf3, 0x3b, 0xc1 } };

/* The SHA-256 of the file at path into out, computed by libcrypto; 0 when it cannot be opened. */
static int sha256_file(const char *path, uint8_t out[32])
{
    uint8_t block[65536];
    size_t n;
    FILE *file = fopen(path, "rb");
    EVP_MD_CTX *context;
    if (!file)
        return 0;
    context = EVP_MD_CTX_new();
    EVP_DigestInit_ex(context, EVP_sha256(), NULL);
    while ((n = fread(block, 1, sizeof block, file)) > 0)
        EVP_DigestUpdate(context, block, n);
    fclose(file);
    EVP_DigestFinal_ex(context, out, NULL);
    EVP_MD_CTX_free(context);
    return 1;
}

/* A UTF-16 string from the managed side as a UTF-8 path. */
static void to_utf8(const WCHAR *text, char *out, size_t size)
{
    size_t length = 0;
    char *in = (char *)text;
    iconv_t cd = iconv_open("UTF-8", "UTF-16LE");
    while (text[length])
        length++;
    length *= sizeof(WCHAR);
    size--;
    iconv(cd, &in, &length, &out, &size);
    *out = 0;
    iconv_close(cd);
}

static int32_t QueryInterface(Engine *self, const GUID *iid, void **object)
{
    if (memcmp(iid, &IID_IUnknown, sizeof(GUID)) && memcmp(iid, &IID_ISETDADEFAInt, sizeof(GUID))) {
        *object = NULL;
        return (int32_t)0x80004002; /* E_NOINTERFACE */
    }
    *object = self;
    self->refs++;
    return 0;
}

static uint32_t AddRef(Engine *self)
{
    return ++self->refs;
}

static uint32_t Release(Engine *self)
{
    return --self->refs;
}

/* 1 when the application base is a folder. */
static int32_t Start(Engine *self, const WCHAR *applicationBase, int32_t *result)
{
    char path[4096];
    struct stat info;
    to_utf8(applicationBase, path, sizeof path);
    *result = stat(path, &info) == 0 && S_ISDIR(info.st_mode);
    return 0;
}

/* A file that cannot be read leaves its HashBytes as it was. */
static int32_t GetFileHashes(Engine *self, int32_t length, const WCHAR **files, HashBytes *results)
{
    char path[4096];
    int32_t i;
    for (i = 0; i < length; i++) {
        to_utf8(files[i], path, sizeof path);
        sha256_file(path, results[i].bytes);
    }
    return 0;
}

static int32_t Stop(Engine *self)
{
    return 0;
}

static const EngineVtbl s_vtbl = { QueryInterface, AddRef, Release, Start, GetFileHashes, Stop };
static Engine s_engine = { &s_vtbl, 0 };

void *A1(void)
{
    AddRef(&s_engine);
    return &s_engine;
}
