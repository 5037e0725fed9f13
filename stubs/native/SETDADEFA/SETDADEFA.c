/* Stand-in for the native hashing engine that SymEFAManaged loads (the file FormatPlatformDLL
   ("SETDADEFA", "dll") names under LibPath). Its export A1 returns a COM-style object whose
   interface is SETDADEFANamespace.ISETDADEFAInt (stubs/SETDADEFA): Start takes the application
   base, GetFileHashes fills each HashBytes with the SHA-256 of the file named at its index. */
#include <iconv.h>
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

static const uint32_t K[64] = {
    0x428a2f98, 0x71374491, 0xb5c0fbcf, 0xe9b5dba5, 0x3956c25b, 0x59f111f1, 0x923f82a4, 0xab1c5ed5,
    0xd807aa98, 0x12835b01, 0x243185be, 0x550c7dc3, 0x72be5d74, 0x80deb1fe, 0x9bdc06a7, 0xc19bf174,
    0xe49b69c1, 0xefbe4786, 0x0fc19dc6, 0x240ca1cc, 0x2de92c6f, 0x4a7484aa, 0x5cb0a9dc, 0x76f988da,
    0x983e5152, 0xa831c66d, 0xb00327c8, 0xbf597fc7, 0xc6e00bf3, 0xd5a79147, 0x06ca6351, 0x14292967,
    0x27b70a85, 0x2e1b2138, 0x4d2c6dfc, 0x53380d13, 0x650a7354, 0x766a0abb, 0x81c2c92e, 0x92722c85,
    0xa2bfe8a1, 0xa81a664b, 0xc24b8b70, 0xc76c51a3, 0xd192e819, 0xd6990624, 0xf40e3585, 0x106aa070,
    0x19a4c116, 0x1e376c08, 0x2748774c, 0x34b0bcb5, 0x391c0cb3, 0x4ed8aa4a, 0x5b9cca4f, 0x682e6ff3,
    0x748f82ee, 0x78a5636f, 0x84c87814, 0x8cc70208, 0x90befffa, 0xa4506ceb, 0xbef9a3f7, 0xc67178f2
};

#define ROR(x, n) ((x) >> (n) | (x) << (32 - (n)))

/* One 64-byte block of SHA-256 (FIPS 180-4). */
static void sha256_block(uint32_t h[8], const uint8_t *p)
{
    uint32_t w[64], v[8], t1, t2;
    int i;
    for (i = 0; i < 16; i++)
        w[i] = (uint32_t)p[4 * i] << 24 | p[4 * i + 1] << 16 | p[4 * i + 2] << 8 | p[4 * i + 3];
    for (; i < 64; i++)
        w[i] = w[i - 16] + (ROR(w[i - 15], 7) ^ ROR(w[i - 15], 18) ^ w[i - 15] >> 3)
             + w[i - 7] + (ROR(w[i - 2], 17) ^ ROR(w[i - 2], 19) ^ w[i - 2] >> 10);
    memcpy(v, h, sizeof v);
    for (i = 0; i < 64; i++) {
        t1 = v[7] + (ROR(v[4], 6) ^ ROR(v[4], 11) ^ ROR(v[4], 25)) + ((v[4] & v[5]) ^ (~v[4] & v[6])) + K[i] + w[i];
        t2 = (ROR(v[0], 2) ^ ROR(v[0], 13) ^ ROR(v[0], 22)) + ((v[0] & v[1]) ^ (v[0] & v[2]) ^ (v[1] & v[2]));
        memmove(v + 1, v, 7 * sizeof v[0]);
        v[4] += t1;
        v[0] = t1 + t2;
    }
    for (i = 0; i < 8; i++)
        h[i] += v[i];
}

/* The SHA-256 of the file at path into out; 0 when it cannot be opened. */
static int sha256_file(const char *path, uint8_t out[32])
{
    uint32_t h[8] = { 0x6a09e667, 0xbb67ae85, 0x3c6ef372, 0xa54ff53a, 0x510e527f, 0x9b05688c, 0x1f83d9ab, 0x5be0cd19 };
    uint8_t block[64];
    uint64_t length = 0;
    size_t n;
    int i;
    FILE *file = fopen(path, "rb");
    if (!file)
        return 0;
    while ((n = fread(block, 1, 64, file)) == 64) {
        sha256_block(h, block);
        length += 64;
    }
    fclose(file);
    length = (length + n) * 8;
    memset(block + n, 0, 64 - n);
    block[n] = 0x80;
    if (n >= 56) {
        sha256_block(h, block);
        memset(block, 0, 64);
    }
    for (i = 0; i < 8; i++)
        block[56 + i] = (uint8_t)(length >> (56 - 8 * i));
    sha256_block(h, block);
    for (i = 0; i < 32; i++)
        out[i] = (uint8_t)(h[i / 4] >> (24 - 8 * (i % 4)));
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
