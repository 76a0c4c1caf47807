/*
 * Stand-in for Everything64.dll, the Everything search engine's SDK, which is Windows-only and asks
 * the running Everything service. This library searches by itself instead: each query walks the
 * folder tree named by the environment variable EVERYTHING_ROOT (the current folder when unset) and
 * keeps every file and folder below it that matches all the terms of the search text, in the forms
 * that Form1.getSearch writes. It exports only the calls that Form1 makes. Strings cross as UTF-16,
 * as CharSet.Unicode and Marshal.PtrToStringUni expect.
 */
#define _GNU_SOURCE
#include <fnmatch.h>
#include <ftw.h>
#include <iconv.h>
#include <limits.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <time.h>

#define EVERYTHING_ERROR_IPC 2
#define EVERYTHING_SORT_DATE_MODIFIED_ASCENDING 13
#define FILE_ATTRIBUTE_READONLY 0x00000001
#define FILE_ATTRIBUTE_HIDDEN 0x00000002
#define FILE_ATTRIBUTE_DIRECTORY 0x00000010
#define FILE_ATTRIBUTE_NORMAL 0x00000080
#define FILE_ATTRIBUTE_REPARSE_POINT 0x00000400

typedef struct
{
    char *sortName;
    uint16_t *name;
    uint16_t *path;
    uint16_t *extension;
    int64_t modified;
    int64_t created;
    int64_t accessed;
    int64_t size;
    unsigned int attributes;
    int folder;
} Result;

static char *search = NULL;
static unsigned int sortType = 0;
static char **terms = NULL;
static size_t termCount = 0;
static Result *results = NULL;
static unsigned int resultCount = 0;
static unsigned int resultRoom = 0;
static unsigned int lastError = 0;

/* Converts text between encodings into a new zero-terminated buffer of room bytes and more. */
static char *convert(const char *to, const char *from, const char *text, size_t length, size_t room)
{
    iconv_t cd = iconv_open(to, from);
    char *out = calloc(room + 4, 1);
    char *in = (char *)text;
    char *next = out;
    iconv(cd, &in, &length, &next, &room);
    iconv_close(cd);
    return out;
}

static uint16_t *toUtf16(const char *text)
{
    size_t length = strlen(text);
    return (uint16_t *)convert("UTF-16LE", "UTF-8", text, length, 2 * length);
}

static int64_t toFileTime(struct timespec time)
{
    return ((int64_t)time.tv_sec + 11644473600LL) * 10000000LL + time.tv_nsec / 100;
}

/* "N" or "A..B", bounds included. */
static int inRange(const char *value, long long number)
{
    const char *dots = strstr(value, "..");
    return strtoll(value, NULL, 10) <= number && number <= strtoll(dots ? dots + 2 : value, NULL, 10);
}

/* Local midnight of the day written as yyyy-mm-dd or yyyy/mm/dd, plus days; -1 when unreadable. */
static time_t dayStart(const char *text, int days)
{
    struct tm day = {0};
    if (3 != sscanf(text, "%d%*[-/]%d%*[-/]%d", &day.tm_year, &day.tm_mon, &day.tm_mday))
        return -1;
    day.tm_year -= 1900;
    day.tm_mon -= 1;
    day.tm_mday += days;
    day.tm_isdst = -1;
    return mktime(&day);
}

/* "D" or "A..B" in whole days, bounds included. */
static int inDays(const char *value, time_t time)
{
    const char *dots = strstr(value, "..");
    return dayStart(value, 0) <= time && time < dayStart(dots ? dots + 2 : value, 1);
}

/* The folder P, with "\" read as "/" and no trailing separator, ignoring case. */
static int parentMatches(const char *value, const char *parent)
{
    char folder[PATH_MAX] = "";
    strncat(folder, value, PATH_MAX - 1);
    for (char *c = folder; *c; ++c)
        if ('\\' == *c)
            *c = '/';
    size_t length = strlen(folder);
    while (1 < length && '/' == folder[length - 1])
        folder[--length] = 0;
    return 0 == strcasecmp(folder, parent);
}

/* Alternatives separated by ";", ignoring case. */
static int extensionMatches(const char *value, const char *extension)
{
    size_t length = strlen(extension);
    for (;;)
    {
        size_t part = strcspn(value, ";");
        if (part == length && 0 == strncasecmp(value, extension, length))
            return 1;
        if (!value[part])
            return 0;
        value += part + 1;
    }
}

/* Every letter's attribute must be set; the letters that this stand-in never sets match nothing. */
static int attributesMatch(const char *letters, unsigned int attributes)
{
    for (; *letters; ++letters)
    {
        unsigned int bit = 0;
        switch (*letters)
        {
            case 'D': bit = FILE_ATTRIBUTE_DIRECTORY; break;
            case 'R': bit = FILE_ATTRIBUTE_READONLY; break;
            case 'H': bit = FILE_ATTRIBUTE_HIDDEN; break;
            case 'L': bit = FILE_ATTRIBUTE_REPARSE_POINT; break;
            case 'N': bit = FILE_ATTRIBUTE_NORMAL; break;
        }
        if (0 == (attributes & bit))
            return 0;
    }
    return 1;
}

static const char *after(const char *term, const char *prefix)
{
    size_t length = strlen(prefix);
    return 0 == strncmp(term, prefix, length) ? term + length : NULL;
}

static int termMatches(const char *term, const char *name, const char *parent, const char *extension,
                       const struct stat *info, unsigned int attributes)
{
    const char *value;
    if (NULL != (value = after(term, "parent:")))
        return parentMatches(value, parent);
    if (NULL != (value = after(term, "size:")))
        return inRange(value, info->st_size);
    if (NULL != (value = after(term, "ext:")))
        return extensionMatches(value, extension);
    if (NULL != (value = after(term, "dm:")))
        return inDays(value, info->st_mtime);
    if (NULL != (value = after(term, "dc:")))
        return inDays(value, info->st_ctime);
    if (NULL != (value = after(term, "da:")))
        return inDays(value, info->st_atime);
    if (NULL != (value = after(term, "runcount:")))
        return inRange(value, 0);
    if (NULL != (value = after(term, "attrib:")))
        return attributesMatch(value, attributes);
    if (strpbrk(term, "*?"))
        return 0 == fnmatch(term, name, FNM_CASEFOLD);
    return NULL != strcasestr(name, term);
}

static int visit(const char *fullPath, const struct stat *info, int type, struct FTW *place)
{
    if (0 == place->level || FTW_NS == type)
        return 0;
    const char *name = fullPath + place->base;
    char parent[PATH_MAX];
    size_t parentLength = 1 < place->base ? place->base - 1 : 1;
    memcpy(parent, fullPath, parentLength);
    parent[parentLength] = 0;
    int folder = S_ISDIR(info->st_mode);
    const char *dot = strrchr(name, '.');
    const char *extension = folder || !dot ? "" : dot + 1;
    unsigned int attributes = 0;
    if (folder)
        attributes |= FILE_ATTRIBUTE_DIRECTORY;
    if (S_ISLNK(info->st_mode))
        attributes |= FILE_ATTRIBUTE_REPARSE_POINT;
    else if (0 == (info->st_mode & S_IWUSR))
        attributes |= FILE_ATTRIBUTE_READONLY;
    if ('.' == name[0])
        attributes |= FILE_ATTRIBUTE_HIDDEN;
    if (0 == attributes)
        attributes = FILE_ATTRIBUTE_NORMAL;

    for (size_t i = 0; i < termCount; ++i)
        if (!termMatches(terms[i], name, parent, extension, info, attributes))
            return 0;

    if (resultCount == resultRoom)
    {
        resultRoom = resultRoom ? 2 * resultRoom : 64;
        results = realloc(results, resultRoom * sizeof(Result));
    }
    Result *result = &results[resultCount++];
    result->sortName = strdup(name);
    result->name = toUtf16(name);
    result->path = toUtf16(parent);
    result->extension = toUtf16(extension);
    result->modified = toFileTime(info->st_mtim);
    result->created = toFileTime(info->st_ctim);
    result->accessed = toFileTime(info->st_atim);
    result->size = info->st_size;
    result->attributes = attributes;
    result->folder = folder;
    return 0;
}

static int compareResults(const void *left, const void *right)
{
    const Result *a = left;
    const Result *b = right;
    if (EVERYTHING_SORT_DATE_MODIFIED_ASCENDING == sortType && a->modified != b->modified)
        return a->modified < b->modified ? -1 : 1;
    return strcasecmp(a->sortName, b->sortName);
}

void Everything_SetSearchW(const uint16_t *text)
{
    size_t units = 0;
    while (text[units])
        ++units;
    free(search);
    search = convert("UTF-8", "UTF-16LE", (const char *)text, 2 * units, 3 * units);
}

void Everything_SetRequestFlags(unsigned int flags)
{
    /* Every result always carries all the fields that Form1 requests. */
}

void Everything_SetSort(unsigned int type)
{
    sortType = type;
}

int Everything_QueryW(int wait)
{
    for (unsigned int i = 0; i < resultCount; ++i)
    {
        free(results[i].sortName);
        free(results[i].name);
        free(results[i].path);
        free(results[i].extension);
    }
    resultCount = 0;

    char *text = strdup(search ? search : "");
    terms = realloc(terms, (strlen(text) / 2 + 1) * sizeof(char *));
    termCount = 0;
    /* Terms are split at spaces outside double quotes, and the quotes are dropped. */
    char *term = text;
    char *out = text;
    int quoted = 0;
    for (const char *in = text;; ++in)
    {
        char c = *in;
        if ('"' == c)
            quoted = !quoted;
        else if (c && (quoted || ' ' != c))
            *out++ = c;
        else
        {
            if (out != term)
            {
                *out++ = 0;
                terms[termCount++] = term;
                term = out;
            }
            if (!c)
                break;
        }
    }

    const char *root = getenv("EVERYTHING_ROOT");
    char rootPath[PATH_MAX];
    int found = NULL != realpath(root && *root ? root : ".", rootPath)
                && 0 == nftw(rootPath, visit, 64, FTW_PHYS);
    free(text);
    qsort(results, resultCount, sizeof(Result), compareResults);
    /* A folder that cannot be searched stands for a search service that cannot be reached. */
    lastError = found ? 0 : EVERYTHING_ERROR_IPC;
    return found;
}

unsigned int Everything_GetLastError(void)
{
    return lastError;
}

unsigned int Everything_GetNumResults(void)
{
    return resultCount;
}

#define RESULT_STRING(function, field) \
    const uint16_t *function(unsigned int index) \
    { \
        return index < resultCount ? results[index].field : NULL; \
    }

RESULT_STRING(Everything_GetResultFileName, name)
RESULT_STRING(Everything_GetResultPath, path)
RESULT_STRING(Everything_GetResultExtension, extension)

#define RESULT_INT64(function, field) \
    int function(unsigned int index, int64_t *value) \
    { \
        if (index >= resultCount) \
            return 0; \
        *value = results[index].field; \
        return 1; \
    }

RESULT_INT64(Everything_GetResultDateModified, modified)
RESULT_INT64(Everything_GetResultDateCreated, created)
RESULT_INT64(Everything_GetResultDateAccessed, accessed)
RESULT_INT64(Everything_GetResultSize, size)

unsigned int Everything_GetResultAttributes(unsigned int index)
{
    return index < resultCount ? results[index].attributes : 0;
}

/* No run history is kept: every result has run 0 times and was never run (-1). */
unsigned int Everything_GetResultRunCount(unsigned int index)
{
    return 0;
}

int Everything_GetResultDateRun(unsigned int index, int64_t *value)
{
    *value = -1;
    return index < resultCount;
}

const uint16_t *Everything_GetResultFileListFileName(unsigned int index)
{
    static const uint16_t none[1] = {0};
    return index < resultCount ? none : NULL;
}

int Everything_IsFolderResult(unsigned int index)
{
    return index < resultCount && results[index].folder;
}
