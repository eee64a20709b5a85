/*
 * Stand-in for the native compression library that GalreTo.Runtime's ZipFile P/Invokes
 * (GalreTo.Runtime.Compression.dll). It implements the 17 entry points over minizip and zlib
 * (Debian packages libminizip-dev and zlib1g-dev). Results are HRESULTs: 0 on success,
 * 0x8088xxxx (the facility ZipFile checks) with a minizip or local error code on failure.
 * Paths given as UTF-16 (LPWStr) are converted to UTF-8 with '/' for '\'; entry names are stored as UTF-8 with
 * general purpose bit 11 set.
 *
 * Build: gcc -shared -fPIC -O2 -o GalreTo.Runtime.Compression.dll zipnative.c -lminizip -lz
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <stdio.h>
#include <time.h>
#include <sys/stat.h>
#include <minizip/zip.h>
#include <minizip/unzip.h>

#define ZIP_FLAGS_OVERWRITE 1
#define ZIP_FLAGS_APPEND 2
#define ZIP_FLAGS_DONT_OPEN 4
#define ZIP_FLAGS_DONT_LOCATE 8
#define ZIP_FLAGS_ZIP64 0x10

#define HR(code) ((int32_t)(0x80880000u | ((uint32_t)(code) & 0xFFFFu)))
#define E_NOTFOUND HR(5)
#define E_ACCESS HR(0x101)
#define E_ARG HR(0x57)
#define E_MORE_DATA ((int32_t)0x800700EA)
#define FILETIME_UNIX_DIFF 11644473600LL

typedef struct
{
    unzFile unz;
    zipFile zip;
    int write;
    int zip64;
    int fileOpen;
} ZipHandle;

/* Converts a NUL-terminated UTF-16 file path to a newly allocated UTF-8 string; the product's '\' separators become '/'. */
static char *utf16_to_utf8(const uint16_t *s)
{
    size_t n = 0, i = 0, o = 0;
    char *r;
    if (!s)
        return NULL;
    while (s[n])
        n++;
    r = (char *)malloc(n * 4 + 1);
    if (!r)
        return NULL;
    for (i = 0; i < n; i++)
    {
        uint32_t c = s[i];
        if (c >= 0xD800 && c <= 0xDBFF && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] <= 0xDFFF)
        {
            c = 0x10000 + ((c - 0xD800) << 10) + (s[i + 1] - 0xDC00);
            i++;
        }
        if (c < 0x80)
            r[o++] = c == '\\' ? '/' : (char)c;
        else if (c < 0x800)
        {
            r[o++] = (char)(0xC0 | (c >> 6));
            r[o++] = (char)(0x80 | (c & 0x3F));
        }
        else if (c < 0x10000)
        {
            r[o++] = (char)(0xE0 | (c >> 12));
            r[o++] = (char)(0x80 | ((c >> 6) & 0x3F));
            r[o++] = (char)(0x80 | (c & 0x3F));
        }
        else
        {
            r[o++] = (char)(0xF0 | (c >> 18));
            r[o++] = (char)(0x80 | ((c >> 12) & 0x3F));
            r[o++] = (char)(0x80 | ((c >> 6) & 0x3F));
            r[o++] = (char)(0x80 | (c & 0x3F));
        }
    }
    r[o] = 0;
    return r;
}

static int64_t tm_to_filetime(const tm_unz *t)
{
    struct tm tmv;
    memset(&tmv, 0, sizeof(tmv));
    tmv.tm_sec = (int)t->tm_sec;
    tmv.tm_min = (int)t->tm_min;
    tmv.tm_hour = (int)t->tm_hour;
    tmv.tm_mday = (int)t->tm_mday;
    tmv.tm_mon = (int)t->tm_mon;
    tmv.tm_year = (int)t->tm_year > 1900 ? (int)t->tm_year - 1900 : (int)t->tm_year;
    tmv.tm_isdst = -1;
    return ((int64_t)mktime(&tmv) + FILETIME_UNIX_DIFF) * 10000000LL;
}

static void time_to_zipinfo(time_t when, zip_fileinfo *zi)
{
    struct tm tmv;
    memset(zi, 0, sizeof(*zi));
    localtime_r(&when, &tmv);
    zi->tmz_date.tm_sec = tmv.tm_sec;
    zi->tmz_date.tm_min = tmv.tm_min;
    zi->tmz_date.tm_hour = tmv.tm_hour;
    zi->tmz_date.tm_mday = tmv.tm_mday;
    zi->tmz_date.tm_mon = tmv.tm_mon;
    zi->tmz_date.tm_year = tmv.tm_year + 1900;
}

static char *normalize_name(const char *name, int length)
{
    int i;
    char *r;
    if (length < 0)
        length = (int)strlen(name);
    r = (char *)malloc((size_t)length + 1);
    if (!r)
        return NULL;
    for (i = 0; i < length; i++)
        r[i] = name[i] == '\\' ? '/' : name[i];
    r[length] = 0;
    return r;
}

static int32_t open_new_entry(ZipHandle *h, const char *name, time_t when, const char *password, int zip64)
{
    zip_fileinfo zi;
    int err;
    time_to_zipinfo(when, &zi);
    err = zipOpenNewFileInZip4_64(h->zip, name, &zi, NULL, 0, NULL, 0, NULL, Z_DEFLATED, Z_DEFAULT_COMPRESSION, 0,
        -MAX_WBITS, DEF_MEM_LEVEL, Z_DEFAULT_STRATEGY, (password && *password) ? password : NULL, 0, 0, 0x0800, zip64);
    if (err != ZIP_OK)
        return HR(-err);
    h->fileOpen = 1;
    return 0;
}

int32_t ZipOpenW(const uint16_t *filePath, int32_t flags, void **handle)
{
    ZipHandle *h;
    char *path;
    if (!filePath || !handle)
        return E_ARG;
    path = utf16_to_utf8(filePath);
    h = (ZipHandle *)calloc(1, sizeof(ZipHandle));
    if (!path || !h)
    {
        free(path);
        free(h);
        return HR(8);
    }
    h->zip64 = (flags & ZIP_FLAGS_ZIP64) != 0;
    if (flags & ZIP_FLAGS_OVERWRITE)
    {
        h->write = 1;
        h->zip = zipOpen64(path, APPEND_STATUS_CREATE);
    }
    else if (flags & ZIP_FLAGS_APPEND)
    {
        struct stat st;
        h->write = 1;
        h->zip = zipOpen64(path, stat(path, &st) == 0 ? APPEND_STATUS_ADDINZIP : APPEND_STATUS_CREATE);
    }
    else
    {
        h->unz = unzOpen64(path);
    }
    free(path);
    if (!h->zip && !h->unz)
    {
        free(h);
        return E_NOTFOUND;
    }
    *handle = h;
    return 0;
}

int32_t ZipClose(void *handle)
{
    ZipHandle *h = (ZipHandle *)handle;
    int err = 0;
    if (!h)
        return E_ARG;
    if (h->zip)
    {
        if (h->fileOpen)
            zipCloseFileInZip(h->zip);
        err = zipClose(h->zip, NULL);
    }
    if (h->unz)
    {
        if (h->fileOpen)
            unzCloseCurrentFile(h->unz);
        err = unzClose(h->unz);
    }
    free(h);
    return err == 0 ? 0 : HR(-err);
}

int32_t IsZip64(void *handle, int32_t *zip64)
{
    ZipHandle *h = (ZipHandle *)handle;
    unz_global_info64 gi;
    if (!h || !zip64)
        return E_ARG;
    *zip64 = h->zip64;
    if (h->unz && unzGetGlobalInfo64(h->unz, &gi) == UNZ_OK && gi.number_entry > 0xFFFF)
        *zip64 = 1;
    return 0;
}

int32_t ZipAddFileW(void *handle, const uint16_t *filePath, const char *path, int32_t flags, int32_t bufferSize, const char *password)
{
    ZipHandle *h = (ZipHandle *)handle;
    char *source, *name;
    FILE *f;
    struct stat st;
    int32_t hr;
    char *buffer;
    size_t n;
    if (!h || !filePath || !path)
        return E_ARG;
    if (!h->write)
        return E_ACCESS;
    source = utf16_to_utf8(filePath);
    if (!source)
        return HR(8);
    f = fopen(source, "rb");
    if (!f || stat(source, &st) != 0)
    {
        if (f)
            fclose(f);
        free(source);
        return E_NOTFOUND;
    }
    free(source);
    name = normalize_name(path, -1);
    hr = open_new_entry(h, name, st.st_mtime, password, (flags & ZIP_FLAGS_ZIP64) || h->zip64);
    free(name);
    if (hr < 0)
    {
        fclose(f);
        return hr;
    }
    if (bufferSize <= 0)
        bufferSize = 16 * 1024;
    buffer = (char *)malloc((size_t)bufferSize);
    while (buffer && (n = fread(buffer, 1, (size_t)bufferSize, f)) > 0)
    {
        if (zipWriteInFileInZip(h->zip, buffer, (unsigned)n) != ZIP_OK)
        {
            hr = HR(1);
            break;
        }
    }
    free(buffer);
    fclose(f);
    zipCloseFileInZip(h->zip);
    h->fileOpen = 0;
    return hr;
}

static int32_t extract_current(ZipHandle *h, const char *target, int32_t bufferSize)
{
    FILE *f;
    char *buffer;
    int n = 0;
    int32_t hr = 0;
    f = fopen(target, "wb");
    if (!f)
        return HR(3);
    if (bufferSize <= 0)
        bufferSize = 16 * 1024;
    buffer = (char *)malloc((size_t)bufferSize);
    while (buffer && (n = unzReadCurrentFile(h->unz, buffer, (unsigned)bufferSize)) > 0)
    {
        if (fwrite(buffer, 1, (size_t)n, f) != (size_t)n)
        {
            hr = HR(0x1D);
            break;
        }
    }
    if (n < 0)
        hr = HR(-n);
    free(buffer);
    fclose(f);
    return hr;
}

int32_t ZipGetFileW(void *handle, const char *path, const uint16_t *filePath, int32_t flags, int32_t bufferSize, const char *password)
{
    ZipHandle *h = (ZipHandle *)handle;
    char *target;
    int32_t hr;
    if (!h || !filePath)
        return E_ARG;
    if (!h->unz)
        return E_ACCESS;
    if (!(flags & ZIP_FLAGS_DONT_OPEN))
    {
        char *name;
        int err;
        if (!path)
            return E_ARG;
        name = normalize_name(path, -1);
        err = unzLocateFile(h->unz, name, 0);
        free(name);
        if (err != UNZ_OK)
            return E_NOTFOUND;
        err = unzOpenCurrentFilePassword(h->unz, (password && *password) ? password : NULL);
        if (err != UNZ_OK)
            return HR(-err);
        h->fileOpen = 1;
    }
    target = utf16_to_utf8(filePath);
    hr = target ? extract_current(h, target, bufferSize) : HR(8);
    free(target);
    unzCloseCurrentFile(h->unz);
    h->fileOpen = 0;
    return hr;
}

int32_t ZipGetFileFlags(void *handle, int32_t *flags)
{
    ZipHandle *h = (ZipHandle *)handle;
    unz_file_info64 info;
    if (!h || !flags)
        return E_ARG;
    if (!h->unz)
        return E_ACCESS;
    if (unzGetCurrentFileInfo64(h->unz, &info, NULL, 0, NULL, 0, NULL, 0) != UNZ_OK)
        return E_NOTFOUND;
    *flags = (int32_t)info.flag;
    return 0;
}

int32_t ZipOpenFile(void *handle, char *path, int32_t *pathBufferSize, int32_t flags, const char *password, int32_t bufferSize, int32_t crc,
    int64_t *fileTime)
{
    ZipHandle *h = (ZipHandle *)handle;
    unz_file_info64 info;
    char name[65536];
    int err;
    (void)bufferSize;
    (void)crc;
    if (!h || !path || !pathBufferSize)
        return E_ARG;
    if (h->write)
    {
        char *entry = normalize_name(path, *pathBufferSize);
        time_t when = fileTime && *fileTime > 0 ? (time_t)(*fileTime / 10000000LL - FILETIME_UNIX_DIFF) : time(NULL);
        int32_t hr = open_new_entry(h, entry, when, password, (flags & ZIP_FLAGS_ZIP64) || h->zip64);
        free(entry);
        return hr;
    }
    if (!(flags & ZIP_FLAGS_DONT_LOCATE))
    {
        char *entry = normalize_name(path, *pathBufferSize);
        err = unzLocateFile(h->unz, entry, 0);
        free(entry);
        if (err != UNZ_OK)
            return E_NOTFOUND;
    }
    if (unzGetCurrentFileInfo64(h->unz, &info, name, sizeof(name), NULL, 0, NULL, 0) != UNZ_OK)
        return E_NOTFOUND;
    if (flags & ZIP_FLAGS_DONT_LOCATE)
    {
        int length = (int)strlen(name);
        if (length > *pathBufferSize)
            length = *pathBufferSize;
        memcpy(path, name, (size_t)length);
        *pathBufferSize = length;
    }
    if (fileTime)
        *fileTime = tm_to_filetime(&info.tmu_date);
    err = unzOpenCurrentFilePassword(h->unz, (password && *password) ? password : NULL);
    if (err != UNZ_OK)
        return HR(-err);
    h->fileOpen = 1;
    return 0;
}

int32_t ZipGetFilesCount(void *handle, int32_t *count)
{
    ZipHandle *h = (ZipHandle *)handle;
    unz_global_info64 gi;
    if (!h || !count)
        return E_ARG;
    if (!h->unz)
        return E_ACCESS;
    if (unzGetGlobalInfo64(h->unz, &gi) != UNZ_OK)
        return HR(1);
    *count = (int32_t)gi.number_entry;
    return 0;
}

int32_t ZipGetFilesCount64(void *handle, int64_t *count)
{
    ZipHandle *h = (ZipHandle *)handle;
    unz_global_info64 gi;
    if (!h || !count)
        return E_ARG;
    if (!h->unz)
        return E_ACCESS;
    if (unzGetGlobalInfo64(h->unz, &gi) != UNZ_OK)
        return HR(1);
    *count = (int64_t)gi.number_entry;
    return 0;
}

int32_t ZipGoToNextFile(void *handle)
{
    ZipHandle *h = (ZipHandle *)handle;
    int err;
    if (!h)
        return E_ARG;
    if (!h->unz)
        return E_ACCESS;
    if (h->fileOpen)
    {
        unzCloseCurrentFile(h->unz);
        h->fileOpen = 0;
    }
    err = unzGoToNextFile(h->unz);
    return err == UNZ_OK ? 0 : HR(-err);
}

/* Writes one record per entry: the numeric header (32-bit fields; the two sizes 64-bit in the
 * 64 layout) followed by a 256-byte name area, as ZipFile.ZipEntry reads it. */
static int32_t get_entries(ZipHandle *h, unsigned char *buffer, int64_t *size, int z64)
{
    unz_global_info64 gi;
    int64_t record = (z64 ? 6 * 4 + 2 * 8 + 12 * 4 : 20 * 4) + 256;
    int64_t needed, offset = 0;
    uint64_t i;
    if (!h || !size)
        return E_ARG;
    if (!h->unz)
        return E_ACCESS;
    if (unzGetGlobalInfo64(h->unz, &gi) != UNZ_OK)
        return HR(1);
    needed = record * (int64_t)gi.number_entry;
    if (!buffer || *size < needed)
    {
        *size = needed;
        return E_MORE_DATA;
    }
    if (h->fileOpen)
    {
        unzCloseCurrentFile(h->unz);
        h->fileOpen = 0;
    }
    memset(buffer, 0, (size_t)needed);
    for (i = 0; i < gi.number_entry; i++)
    {
        unz_file_info64 info;
        char name[256];
        int32_t v[12];
        int k;
        if ((i == 0 ? unzGoToFirstFile(h->unz) : unzGoToNextFile(h->unz)) != UNZ_OK)
            return HR(1);
        memset(name, 0, sizeof(name));
        if (unzGetCurrentFileInfo64(h->unz, &info, name, sizeof(name) - 1, NULL, 0, NULL, 0) != UNZ_OK)
            return HR(1);
        v[0] = (int32_t)info.version;
        v[1] = (int32_t)info.version_needed;
        v[2] = (int32_t)info.flag;
        v[3] = (int32_t)info.compression_method;
        v[4] = (int32_t)info.dosDate;
        v[5] = (int32_t)info.crc;
        memcpy(buffer + offset, v, 6 * 4);
        offset += 6 * 4;
        if (z64)
        {
            int64_t s[2] = { (int64_t)info.compressed_size, (int64_t)info.uncompressed_size };
            memcpy(buffer + offset, s, 16);
            offset += 16;
        }
        else
        {
            int32_t s[2] = { (int32_t)info.compressed_size, (int32_t)info.uncompressed_size };
            memcpy(buffer + offset, s, 8);
            offset += 8;
        }
        v[0] = (int32_t)strlen(name);
        v[1] = (int32_t)info.size_file_extra;
        v[2] = (int32_t)info.size_file_comment;
        v[3] = (int32_t)info.disk_num_start;
        v[4] = (int32_t)info.internal_fa;
        v[5] = (int32_t)info.external_fa;
        v[6] = (int32_t)info.tmu_date.tm_sec;
        v[7] = (int32_t)info.tmu_date.tm_min;
        v[8] = (int32_t)info.tmu_date.tm_hour;
        v[9] = (int32_t)info.tmu_date.tm_mday;
        v[10] = (int32_t)info.tmu_date.tm_mon;
        v[11] = (int32_t)info.tmu_date.tm_year;
        for (k = 0; k < 12; k++)
        {
            memcpy(buffer + offset, &v[k], 4);
            offset += 4;
        }
        memcpy(buffer + offset, name, 256);
        offset += 256;
    }
    unzGoToFirstFile(h->unz);
    *size = needed;
    return 0;
}

int32_t ZipGetEntries(void *handle, void *entries, int32_t *bufferSize)
{
    int64_t size;
    int32_t hr;
    if (!bufferSize)
        return E_ARG;
    size = *bufferSize;
    hr = get_entries((ZipHandle *)handle, (unsigned char *)entries, &size, 0);
    *bufferSize = (int32_t)size;
    return hr;
}

int32_t ZipGetEntries64(void *handle, void *entries, int64_t *bufferSize)
{
    return get_entries((ZipHandle *)handle, (unsigned char *)entries, bufferSize, 1);
}

int32_t ZipWriteFile(void *handle, const void *buffer, int32_t bufferSize)
{
    ZipHandle *h = (ZipHandle *)handle;
    int err;
    if (!h || !buffer)
        return E_ARG;
    if (!h->write || !h->fileOpen)
        return E_ACCESS;
    err = zipWriteInFileInZip(h->zip, buffer, (unsigned)bufferSize);
    return err == ZIP_OK ? 0 : HR(-err);
}

int32_t ZipReadFile(void *handle, void *buffer, int32_t bufferSize, int32_t *read)
{
    ZipHandle *h = (ZipHandle *)handle;
    int n = 0;
    if (!h || !buffer || !read)
        return E_ARG;
    if (!h->unz || !h->fileOpen)
        return E_ACCESS;
    n = unzReadCurrentFile(h->unz, buffer, (unsigned)bufferSize);
    if (n < 0)
    {
        *read = 0;
        return HR(-n);
    }
    *read = n;
    return 0;
}

int32_t ZipCloseFile(void *handle)
{
    ZipHandle *h = (ZipHandle *)handle;
    int err = 0;
    if (!h)
        return E_ARG;
    if (!h->fileOpen)
        return 0;
    if (h->zip)
        err = zipCloseFileInZip(h->zip);
    else if (h->unz)
        err = unzCloseCurrentFile(h->unz);
    h->fileOpen = 0;
    return err == 0 ? 0 : HR(-err);
}
