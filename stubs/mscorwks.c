/*
 * Stand-in for the two fusion functions of the Windows mscorwks.dll that ZalsaTro's GACUtils
 * calls, CreateAssemblyNameObject and CreateAssemblyEnum, for Mono on Linux. It answers from
 * Mono's own global assembly cache: <gac>/<Name>/<version>_<culture>_<token>/, where <gac> is
 * "mono/gac" under the root folder of the Mono runtime that loaded it. The objects it returns
 * are plain COM objects (an IUnknown vtable followed by the methods GACUtils declares), which
 * Mono's COM interop calls. Only the name part of the assembly name given is used to choose
 * the folder; GACUtils compares versions and cultures itself.
 */
#define _GNU_SOURCE
#include <dirent.h>
#include <dlfcn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef int32_t HRESULT;
typedef uint16_t WCHAR;
typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;

#define S_OK 0
#define S_FALSE 1
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define E_NOTIMPL ((HRESULT)0x80004001)
#define E_OUTOFMEMORY ((HRESULT)0x8007000E)
#define E_INVALIDARG ((HRESULT)0x80070057)
#define E_NOT_SUFFICIENT_BUFFER ((HRESULT)0x8007007A)

static const GUID IID_IUnknown = {0x00000000, 0x0000, 0x0000, {0xC0, 0, 0, 0, 0, 0, 0, 0x46}};
static const GUID IID_IAssemblyName = {0xCD193BC0, 0xB4BC, 0x11D2, {0x98, 0x33, 0x00, 0xC0, 0x4F, 0xC3, 0x1D, 0x2E}};
static const GUID IID_IAssemblyEnum = {0x21B8916C, 0xF28E, 0x11D2, {0xA4, 0x73, 0x00, 0xC0, 0x4F, 0x8E, 0xF4, 0x48}};

/* An object: its vtable, its reference count, the interface it stands for, then its data. */
typedef struct Obj {
	const void *vtbl;
	int refs;
	const GUID *iid;
	char *text;          /* name object: display name, UTF-8 */
	char **items;        /* enumerator: display names */
	int count, next;
} Obj;

static HRESULT QueryInterface(Obj *o, const GUID *iid, void **out)
{
	if (!memcmp(iid, &IID_IUnknown, sizeof(GUID)) || !memcmp(iid, o->iid, sizeof(GUID))) {
		o->refs++;
		*out = o;
		return S_OK;
	}
	*out = NULL;
	return E_NOINTERFACE;
}

static uint32_t AddRef(Obj *o) { return ++o->refs; }

static uint32_t Release(Obj *o)
{
	int i, n = --o->refs;
	if (n == 0) {
		for (i = 0; i < o->count; i++) free(o->items[i]);
		free(o->items);
		free(o->text);
		free(o);
	}
	return n;
}

static HRESULT NotImpl(void) { return E_NOTIMPL; }

/* IAssemblyName::GetDisplayName: with no or too small a buffer only the length is given. */
static HRESULT GetDisplayName(Obj *o, WCHAR *buf, uint32_t *cch, uint32_t flags)
{
	uint32_t i, n = (uint32_t)strlen(o->text) + 1;
	if (buf == NULL || *cch < n) {
		*cch = n;
		return E_NOT_SUFFICIENT_BUFFER;
	}
	for (i = 0; i < n; i++) buf[i] = (WCHAR)(unsigned char)o->text[i];
	*cch = n;
	return S_OK;
}

static const void *NameVtbl[] = {
	QueryInterface, AddRef, Release,
	NotImpl /* SetProperty */, NotImpl /* GetProperty */, NotImpl /* Finalize */, GetDisplayName,
};

static Obj *NewObj(const void *vtbl, const GUID *iid)
{
	Obj *o = calloc(1, sizeof(Obj));
	if (o) { o->vtbl = vtbl; o->refs = 1; o->iid = iid; }
	return o;
}

static Obj *NewName(char *text)
{
	Obj *o = text ? NewObj(NameVtbl, &IID_IAssemblyName) : NULL;
	if (o) o->text = text; else free(text);
	return o;
}

/* IAssemblyEnum::GetNextAssembly: S_FALSE and no name after the last one. */
static HRESULT GetNextAssembly(Obj *o, void *ctx, Obj **name, uint32_t flags)
{
	*name = NULL;
	if (o->next >= o->count) return S_FALSE;
	*name = NewName(strdup(o->items[o->next++]));
	return *name ? S_OK : E_OUTOFMEMORY;
}

static const void *EnumVtbl[] = { QueryInterface, AddRef, Release, GetNextAssembly };

HRESULT CreateAssemblyNameObject(Obj **out, const WCHAR *name, uint32_t flags, void *reserved)
{
	size_t i, n = 0;
	char *text;
	*out = NULL;
	if (name == NULL) return E_INVALIDARG;
	while (name[n]) n++;
	text = malloc(n + 1);
	if (text == NULL) return E_OUTOFMEMORY;
	/* assembly display names are ASCII */
	for (i = 0; i <= n; i++) text[i] = (char)name[i];
	*out = NewName(text);
	return *out ? S_OK : E_OUTOFMEMORY;
}

/* "4.0.0.0__b77a5c561934e089" in folder "System" gives
   "System, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089". */
static char *DisplayName(const char *name, const char *folder)
{
	char *text, *version = strdup(folder), *culture, *token;
	if (version == NULL) return NULL;
	culture = strchr(version, '_');
	token = culture ? strchr(culture + 1, '_') : NULL;
	if (token == NULL) { free(version); return NULL; }
	*culture++ = 0;
	*token++ = 0;
	if (asprintf(&text, "%s, Version=%s, Culture=%s, PublicKeyToken=%s",
			name, version, *culture ? culture : "neutral", token) < 0)
		text = NULL;
	free(version);
	return text;
}

HRESULT CreateAssemblyEnum(Obj **out, void *ctx, Obj *nameObj, uint32_t flags, void *reserved)
{
	const char *(*getrootdir)(void) = (const char *(*)(void))dlsym(RTLD_DEFAULT, "mono_assembly_getrootdir");
	char *name, *path;
	DIR *dir;
	struct dirent *e;
	Obj *o;

	*out = NULL;
	if (nameObj == NULL || getrootdir == NULL) return E_INVALIDARG;
	name = strndup(nameObj->text, strcspn(nameObj->text, ", "));
	o = NewObj(EnumVtbl, &IID_IAssemblyEnum);
	if (name == NULL || o == NULL || asprintf(&path, "%s/mono/gac/%s", getrootdir(), name) < 0) {
		free(name);
		free(o);
		return E_OUTOFMEMORY;
	}
	dir = opendir(path);
	while (dir && (e = readdir(dir)) != NULL) {
		char *text = e->d_name[0] == '.' ? NULL : DisplayName(name, e->d_name);
		char **items = text ? realloc(o->items, (o->count + 1) * sizeof(char *)) : NULL;
		if (items) {
			o->items = items;
			o->items[o->count++] = text;
		} else {
			free(text);
		}
	}
	if (dir) closedir(dir);
	free(path);
	free(name);
	*out = o;
	return S_OK;
}
