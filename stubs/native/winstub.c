/*
 * Stand-in for the Windows parts that LorreTro.Manager.Tools calls, so that its code runs under Mono on
 * Linux: ole32's CoCreateInstance with the object picker and ReleaseStgMedium, kernel32's GlobalLock,
 * GlobalUnlock and CloseHandle, advapi32's LogonUser, netapi32's NetServerEnum and NetApiBufferFree.
 * It is built as libwinstub.so and linked as libole32.so (for the imports from "ole32.dll");
 * stubs/LorreTro.Manager.Tools.dll.config maps the other DLL names to it.
 * Its answers come from the run's environment, lists separated by ';':
 *   STUB_PICKER_SELECTION  ADsPaths that the object picker selects; unset or empty: cancelled
 *   STUB_ACCOUNTS          DOMAIN\user=password entries that LogonUser accepts
 *   STUB_SERVERS           NAME=TYPE entries of the network's machines, TYPE the SV_TYPE bits in decimal
 */
#include <ctype.h>
#include <errno.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef int32_t HRESULT;
typedef uint16_t WCHAR;
typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;

#define S_OK 0
#define S_FALSE 1
#define E_NOTIMPL ((HRESULT)0x80004001)
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define E_POINTER ((HRESULT)0x80004003)
#define E_INVALIDARG ((HRESULT)0x80070057)
#define DV_E_TYMED ((HRESULT)0x80040069)
#define CLASS_E_NOAGGREGATION ((HRESULT)0x80040110)
#define REGDB_E_CLASSNOTREG ((HRESULT)0x80040154)
#define TYMED_HGLOBAL 1
#define ERROR_INVALID_LEVEL 124
#define ERROR_LOGON_FAILURE 1326
#define PLATFORM_ID_NT 500

static const GUID IID_IUnknown = {0x00000000, 0x0000, 0x0000, {0xC0, 0, 0, 0, 0, 0, 0, 0x46}};
static const GUID IID_IDataObject = {0x0000010E, 0x0000, 0x0000, {0xC0, 0, 0, 0, 0, 0, 0, 0x46}};
static const GUID CLSID_DsObjectPicker = {0x17D6CCD8, 0x3B7B, 0x11D2, {0xB9, 0xE0, 0x00, 0xC0, 0x4F, 0xD8, 0xDB, 0xF7}};
static const GUID IID_IDsObjectPicker = {0x0C87E64E, 0x3B7A, 0x11D2, {0xB9, 0xE0, 0x00, 0xC0, 0x4F, 0xD8, 0xDB, 0xF7}};

typedef struct {
    uint32_t cbSize;
    WCHAR *pwzTargetComputer;
    uint32_t cDsScopeInfos;
    void *aDsScopeInfos;
    uint32_t flOptions, cAttributesToFetch;
    void *apwzAttributeNames;
} DSOP_INIT_INFO;
typedef struct { uint16_t cfFormat; void *ptd; uint32_t dwAspect; int32_t lindex; uint32_t tymed; } FORMATETC;
typedef struct { uint32_t tymed; void *hGlobal; void *pUnkForRelease; } STGMEDIUM;
typedef struct {
    WCHAR *pwzName, *pwzADsPath, *pwzClass, *pwzUPN;
    void *pvarFetchedAttributes;
    uint32_t flScopeType;
} DS_SELECTION;
typedef struct { uint32_t cItems, cFetchedAttributes; DS_SELECTION aDsSelection[]; } DS_SELECTION_LIST;
typedef struct { uint32_t sv100_platform_id; WCHAR *sv100_name; } SERVER_INFO_100;

/* Steps *cursor to the next non-empty part of a ';'-separated list; 0 at its end. */
static int next_part(const char **cursor, const char **part, size_t *len)
{
    while (**cursor == ';')
        (*cursor)++;
    if (!**cursor)
        return 0;
    *part = *cursor;
    *len = strcspn(*cursor, ";");
    *cursor += *len;
    return 1;
}

static const char *list(const char *name)
{
    const char *value = getenv(name);
    return value ? value : "";
}

/* Copies n bytes of text to UTF-16 at w. */
static WCHAR *wide(WCHAR *w, const char *s, size_t n)
{
    for (size_t i = 0; i < n; i++)
        w[i] = (unsigned char)s[i];
    w[n] = 0;
    return w;
}

/* Whether the UTF-16 string w holds the n bytes at s, ASCII case ignored when nocase is set. */
static int same(const WCHAR *w, const char *s, size_t n, int nocase)
{
    size_t i = 0;
    for (; w && w[i] && i < n; i++) {
        int a = w[i], b = (unsigned char)s[i];
        if (nocase && a < 128) {
            a = tolower(a);
            b = tolower(b);
        }
        if (a != b)
            return 0;
    }
    return i == n && (!w || !w[i]);
}

/* A COM object: its vtable, reference count, the interface it answers beside IUnknown, and its data. */
typedef struct { void **vtbl; int refs; const GUID *iid; char *data; } Object;

static HRESULT QueryInterface(Object *self, const GUID *iid, void **out)
{
    if (!out)
        return E_POINTER;
    if (memcmp(iid, &IID_IUnknown, sizeof *iid) && memcmp(iid, self->iid, sizeof *iid)) {
        *out = NULL;
        return E_NOINTERFACE;
    }
    __sync_add_and_fetch(&self->refs, 1);
    *out = self;
    return S_OK;
}

static uint32_t AddRef(Object *self)
{
    return __sync_add_and_fetch(&self->refs, 1);
}

static uint32_t Release(Object *self)
{
    int refs = __sync_sub_and_fetch(&self->refs, 1);
    if (!refs) {
        free(self->data);
        free(self);
    }
    return refs;
}

static Object *new_object(void **vtbl, const GUID *iid, const char *data)
{
    Object *object = calloc(1, sizeof *object);
    object->vtbl = vtbl;
    object->refs = 1;
    object->iid = iid;
    object->data = data ? strdup(data) : NULL;
    return object;
}

static HRESULT NotImplemented(void)
{
    return E_NOTIMPL;
}

/* IDataObject::GetData: the selection as a DS_SELECTION_LIST in one block, its DS_SELECTIONs inline and
 * their strings after them. */
static HRESULT GetData(Object *self, FORMATETC *format, STGMEDIUM *medium)
{
    if (!(format->tymed & TYMED_HGLOBAL))
        return DV_E_TYMED;
    const char *cursor = self->data, *path;
    size_t len, chars = 0;
    uint32_t count = 0;
    while (next_part(&cursor, &path, &len)) {
        count++;
        chars += 2 * len + 7; /* at most: the name, the path and "user", each with its end */
    }
    DS_SELECTION_LIST *selections = calloc(1, sizeof *selections + count * sizeof(DS_SELECTION) + chars * sizeof(WCHAR));
    selections->cItems = count;
    WCHAR *text = (WCHAR *)(selections->aDsSelection + count);
    cursor = self->data;
    for (DS_SELECTION *selection = selections->aDsSelection; next_part(&cursor, &path, &len); selection++) {
        const char *name = path + len;
        while (name > path && name[-1] != '/')
            name--;
        selection->pwzName = wide(text, name, path + len - name);
        text += path + len - name + 1;
        selection->pwzADsPath = wide(text, path, len);
        text += len + 1;
        selection->pwzClass = wide(text, "user", 4);
        text += 5;
    }
    medium->tymed = TYMED_HGLOBAL;
    medium->hGlobal = selections;
    medium->pUnkForRelease = NULL;
    return S_OK;
}

static void *data_object_vtbl[] = {
    QueryInterface, AddRef, Release, GetData, NotImplemented, NotImplemented, NotImplemented,
    NotImplemented, NotImplemented, NotImplemented, NotImplemented, NotImplemented,
};

static HRESULT Initialize(Object *self, DSOP_INIT_INFO *info)
{
    return info && info->cbSize == sizeof *info && info->cDsScopeInfos ? S_OK : E_INVALIDARG;
}

/* IDsObjectPicker::InvokeDialog: selects STUB_PICKER_SELECTION, or is cancelled when it is empty. */
static HRESULT InvokeDialog(Object *self, void *parent, Object **data)
{
    const char *selection = list("STUB_PICKER_SELECTION");
    *data = *selection ? new_object(data_object_vtbl, &IID_IDataObject, selection) : NULL;
    return *data ? S_OK : S_FALSE;
}

static void *picker_vtbl[] = { QueryInterface, AddRef, Release, Initialize, InvokeDialog };

HRESULT CoCreateInstance(const GUID *clsid, void *outer, uint32_t context, const GUID *iid, void **out)
{
    *out = NULL;
    if (memcmp(clsid, &CLSID_DsObjectPicker, sizeof *clsid))
        return REGDB_E_CLASSNOTREG;
    if (outer)
        return CLASS_E_NOAGGREGATION;
    Object *picker = new_object(picker_vtbl, &IID_IDsObjectPicker, NULL);
    HRESULT result = QueryInterface(picker, iid, out);
    Release(picker);
    return result;
}

/* Frees the memory of an HGLOBAL medium that has no owner to release it. */
void ReleaseStgMedium(STGMEDIUM *medium)
{
    if (medium->tymed == TYMED_HGLOBAL && !medium->pUnkForRelease)
        free(medium->hGlobal);
}

void *GlobalLock(void *memory)
{
    return memory;
}

int GlobalUnlock(void *memory)
{
    return 0;
}

int CloseHandle(void *handle)
{
    free(handle);
    return 1;
}

/* Accepts an account of STUB_ACCOUNTS; a missing domain matches any. Mono reads errno as the last error. */
int LogonUserW(const WCHAR *user, const WCHAR *domain, const WCHAR *password, uint32_t type, uint32_t provider,
               void **token)
{
    const char *cursor = list("STUB_ACCOUNTS"), *entry;
    size_t len;
    *token = NULL;
    while (next_part(&cursor, &entry, &len)) {
        const char *slash = memchr(entry, '\\', len);
        const char *equals = slash ? memchr(slash, '=', entry + len - slash) : NULL;
        if (equals && (!domain || !*domain || same(domain, entry, slash - entry, 1))
            && same(user, slash + 1, equals - slash - 1, 1) && same(password, equals + 1, entry + len - equals - 1, 0)) {
            *token = malloc(1);
            return 1;
        }
    }
    errno = ERROR_LOGON_FAILURE;
    return 0;
}

/* Counts the machines of STUB_SERVERS whose type shares a bit with the type asked for, and the characters
 * of their names; given info, also writes their records there and their names at names. */
static size_t servers(uint32_t type, SERVER_INFO_100 *info, WCHAR *names, size_t *chars)
{
    const char *cursor = list("STUB_SERVERS"), *entry;
    size_t len, count = 0;
    *chars = 0;
    while (next_part(&cursor, &entry, &len)) {
        const char *equals = memchr(entry, '=', len);
        if (!equals || !(strtoul(equals + 1, NULL, 10) & type))
            continue;
        if (info) {
            info[count].sv100_platform_id = PLATFORM_ID_NT;
            info[count].sv100_name = wide(names + *chars, entry, equals - entry);
        }
        count++;
        *chars += equals - entry + 1;
    }
    return count;
}

uint32_t NetServerEnum(const WCHAR *server, uint32_t level, void **buffer, uint32_t max_length, uint32_t *read,
                       uint32_t *total, uint32_t type, const WCHAR *domain, uint32_t *resume)
{
    if (level != 100)
        return ERROR_INVALID_LEVEL;
    size_t chars, count = servers(type, NULL, NULL, &chars);
    SERVER_INFO_100 *info = malloc(count * sizeof *info + chars * sizeof(WCHAR));
    servers(type, info, (WCHAR *)(info + count), &chars);
    *buffer = info;
    *read = *total = count;
    return 0;
}

uint32_t NetApiBufferFree(void *buffer)
{
    free(buffer);
    return 0;
}
