/*
 * Stand-in for the native OpenSslLib.dll that src/DownloadingSystem/NativeOpenSsl.cs
 * P/Invokes. Built on Linux by OpenSslLib.targets into a shared object literally named
 * OpenSslLib.dll, placed beside the app.
 *
 * Scheme (the stand-in server, stubs/Server/VideoCrypto.cs, uses the same one):
 *   - ECDH on P-256 (prime256v1). GenerateKey makes the client key pair; its public key
 *     is the uncompressed point (04 || X || Y, 65 bytes) as lowercase hex (130 chars): "p".
 *   - spk: the server's ephemeral public key, same form (hex of the uncompressed point).
 *   - AES key = SHA-256(shared secret), the shared secret being the X coordinate (32 bytes).
 *   - iv: hex of 16 bytes. text: base64 of the AES-256-CBC ciphertext, PKCS#7 padding.
 *   - GetVideoMetadata returns the plaintext as a malloc'd NUL-terminated string (never freed).
 */
#include <stdlib.h>
#include <string.h>
#include <openssl/ec.h>
#include <openssl/evp.h>

#define EXPORT __attribute__((visibility("default")))

static int hexval(char c)
{
    if (c >= '0' && c <= '9') return c - '0';
    if (c >= 'a' && c <= 'f') return c - 'a' + 10;
    if (c >= 'A' && c <= 'F') return c - 'A' + 10;
    return -1;
}

/* Decodes hex into out (cap bytes); returns the byte count, or -1. */
static int unhex(const char *s, unsigned char *out, size_t cap)
{
    size_t n = strlen(s);
    if (n % 2 != 0 || n / 2 > cap) return -1;
    for (size_t i = 0; i < n / 2; i++) {
        int hi = hexval(s[2 * i]), lo = hexval(s[2 * i + 1]);
        if (hi < 0 || lo < 0) return -1;
        out[i] = (unsigned char)(hi << 4 | lo);
    }
    return (int)(n / 2);
}

EXPORT void *GenerateKey(void)
{
    return EVP_EC_gen("P-256");
}

EXPORT void FreeKey(void *key)
{
    EVP_PKEY_free((EVP_PKEY *)key);
}

EXPORT int GetPublicKeyHex(void *key, unsigned char *outHex, int bufferSize)
{
    static const char digits[] = "0123456789abcdef";
    unsigned char *pub = NULL;
    size_t len;
    if (key == NULL || outHex == NULL) return 0;
    len = EVP_PKEY_get1_encoded_public_key((EVP_PKEY *)key, &pub); /* uncompressed point */
    if (len == 0 || (size_t)bufferSize < 2 * len + 1) {
        OPENSSL_free(pub);
        return 0;
    }
    for (size_t i = 0; i < len; i++) {
        outHex[2 * i] = digits[pub[i] >> 4];
        outHex[2 * i + 1] = digits[pub[i] & 15];
    }
    outHex[2 * len] = 0;
    OPENSSL_free(pub);
    return 1;
}

EXPORT char *GetVideoMetadata(void *key, const char *spk, const char *iv, const char *text)
{
    unsigned char point[133], ivb[16], secret[66], aeskey[32];
    size_t secretLen = sizeof secret;
    unsigned char *cipher = NULL;
    char *plain = NULL;
    int pointLen, cipherLen = 0, n, fin, ok = 0;
    EVP_PKEY *peer = NULL;
    EVP_PKEY_CTX *dctx = NULL;
    EVP_ENCODE_CTX *b64 = NULL;
    EVP_CIPHER_CTX *cctx = NULL;

    if (key == NULL || spk == NULL || iv == NULL || text == NULL) return NULL;
    pointLen = unhex(spk, point, sizeof point);
    if (pointLen <= 0 || unhex(iv, ivb, sizeof ivb) != 16) return NULL;

    /* Shared secret: our private key with the server's point, then SHA-256. */
    peer = EVP_PKEY_new();
    if (peer == NULL || !EVP_PKEY_copy_parameters(peer, (EVP_PKEY *)key)
        || !EVP_PKEY_set1_encoded_public_key(peer, point, (size_t)pointLen))
        goto done;
    dctx = EVP_PKEY_CTX_new((EVP_PKEY *)key, NULL);
    if (dctx == NULL || EVP_PKEY_derive_init(dctx) <= 0 || EVP_PKEY_derive_set_peer(dctx, peer) <= 0
        || EVP_PKEY_derive(dctx, secret, &secretLen) <= 0)
        goto done;
    if (!EVP_Digest(secret, secretLen, aeskey, NULL, EVP_sha256(), NULL))
        goto done;

    /* Base64 → ciphertext. */
    n = (int)strlen(text);
    cipher = malloc((size_t)n / 4 * 3 + 4);
    b64 = EVP_ENCODE_CTX_new();
    if (cipher == NULL || b64 == NULL) goto done;
    EVP_DecodeInit(b64);
    if (EVP_DecodeUpdate(b64, cipher, &cipherLen, (const unsigned char *)text, n) < 0
        || EVP_DecodeFinal(b64, cipher + cipherLen, &fin) < 0)
        goto done;
    cipherLen += fin;

    /* AES-256-CBC with PKCS#7 padding. */
    plain = malloc((size_t)cipherLen + 32);
    cctx = EVP_CIPHER_CTX_new();
    if (plain == NULL || cctx == NULL
        || !EVP_DecryptInit_ex(cctx, EVP_aes_256_cbc(), NULL, aeskey, ivb)
        || !EVP_DecryptUpdate(cctx, (unsigned char *)plain, &n, cipher, cipherLen)
        || !EVP_DecryptFinal_ex(cctx, (unsigned char *)plain + n, &fin))
        goto done;
    plain[n + fin] = 0;
    ok = 1;

done:
    OPENSSL_cleanse(secret, sizeof secret);
    OPENSSL_cleanse(aeskey, sizeof aeskey);
    EVP_CIPHER_CTX_free(cctx);
    EVP_ENCODE_CTX_free(b64);
    EVP_PKEY_CTX_free(dctx);
    EVP_PKEY_free(peer);
    free(cipher);
    if (!ok) {
        free(plain);
        return NULL;
    }
    return plain;
}
