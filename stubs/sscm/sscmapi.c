/*
 * SCM server stand-in, the client library: replaces the SCM server's native client library that
 * part 001 (Module1's sscm_* externs) calls, and answers the Windows calls on that path
 * (KERNEL32's MultiByteToWideChar and WideCharToMultiByte, for UTF-8 only, through the dllmap in
 * Alrelia.SurroundSCM.API.dll.config). The server is the folder that server.c describes.
 */
#include "server.c"
#include <stdint.h>

#define SSCM_OK 0
#define SSCM_CANT_CONNECT (-1)
#define SSCM_LOGIN_FAILED (-2)
#define SSCM_INVALID_PARAMETER (-100)
#define SSCM_PROMOTE_ERROR (-102)
#define SSCM_REBASE_ERROR (-103)
#define SSCM_COOKIE_MISMATCH (-104)

typedef struct { int cookie; } SSCMContext;

void *AllocateMemory(uint64_t size) { return malloc(size); }
void FreeMemory(void *p) { free(p); }
void *new(uint64_t size) { return malloc(size); }
void delete(void *p) { free(p); }
void sscm_free_string(char *s) { free(s); }

int sscm_connect_rsa(const char *host, unsigned port, const char *rsaKey, const char *user,
                     const char *password, SSCMContext *context)
{
    context->cookie = 0;
    if (!user || !*user)
        return SSCM_INVALID_PARAMETER;
    if (!server_root())
        return SSCM_CANT_CONNECT;
    if (server_check_user(user, password) != 1)
        return SSCM_LOGIN_FAILED;
    context->cookie = server_open_session(user);
    return SSCM_OK;
}

char *sscm_get_last_error(int code)
{
    const char *text;
    switch (code) {
    case SSCM_OK: text = "No error."; break;
    case SSCM_CANT_CONNECT: text = "Unable to connect to the server: SSCM_SERVER_ROOT names no server folder."; break;
    case SSCM_LOGIN_FAILED: text = "Login failed: unknown user or wrong password."; break;
    case SSCM_INVALID_PARAMETER: text = "Invalid parameter."; break;
    case SSCM_PROMOTE_ERROR: text = "The changes could not be promoted."; break;
    case SSCM_REBASE_ERROR: text = "The changes could not be rebased."; break;
    case SSCM_COOKIE_MISMATCH: text = "The session is no longer valid (cookie mismatch)."; break;
    default: text = "Unknown error."; break;
    }
    return strdup(text);
}

#define CP_UTF8 65001u

/* UTF-8 to UTF-16. A source length of -1 converts through the NUL and counts it. */
int MultiByteToWideChar(unsigned codePage, unsigned flags, const char *src, int srcLen, uint16_t *dst, int dstLen)
{
    const unsigned char *s = (const unsigned char *)src;
    int n = 0, i = 0, end = srcLen < 0 ? -1 : srcLen;
    if (codePage != CP_UTF8)
        return 0;
    while (end < 0 || i < end) {
        unsigned c = s[i], extra = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        c &= extra ? 0x3F >> extra : 0xFF;
        for (i++; extra-- && s[i]; i++)
            c = (c << 6) | (s[i] & 0x3F);
        int units = c >= 0x10000 ? 2 : 1;
        if (dst && n + units > dstLen)
            return 0;
        if (dst && units == 2) {
            dst[n] = 0xD800 | ((c - 0x10000) >> 10);
            dst[n + 1] = 0xDC00 | ((c - 0x10000) & 0x3FF);
        } else if (dst)
            dst[n] = c;
        n += units;
        if (end < 0 && c == 0)
            break;
    }
    return n;
}

/* UTF-16 to UTF-8. A source length of -1 converts through the NUL and counts it. */
int WideCharToMultiByte(unsigned codePage, unsigned flags, const uint16_t *src, int srcLen, char *dst, int dstLen,
                        const char *defaultChar, int *usedDefault)
{
    int n = 0, i = 0, end = srcLen < 0 ? -1 : srcLen;
    if (codePage != CP_UTF8)
        return 0;
    while (end < 0 || i < end) {
        unsigned c = src[i++];
        if (c >= 0xD800 && c < 0xDC00 && src[i] >= 0xDC00 && src[i] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (src[i++] - 0xDC00);
        unsigned char b[4];
        int len = c < 0x80 ? 1 : c < 0x800 ? 2 : c < 0x10000 ? 3 : 4;
        if (len == 1)
            b[0] = c;
        else {
            for (int k = len - 1; k > 0; k--, c >>= 6)
                b[k] = 0x80 | (c & 0x3F);
            b[0] = (0xF00 >> len) | c;
        }
        if (dst && n + len > dstLen)
            return 0;
        if (dst)
            memcpy(dst + n, b, len);
        n += len;
        if (end < 0 && src[i - 1] == 0)
            break;
    }
    return n;
}
