/*
 * Stand-in for fusion.dll, the Windows library behind the global assembly cache, which
 * src/AssemblyCacheManager.cs calls (File > Open Name). The build compiles it into
 * libfusion.so beside the program, where Mono finds it for DllImport("fusion.dll").
 *
 * It answers from Mono's cache folders, /usr/lib/mono/gac/<name>/<version>_<culture>_<token>/<name>.dll:
 * CreateAssemblyEnum lists them as IAssemblyName objects (display name and culture property),
 * and CreateAssemblyCache gives an IAssemblyCache whose QueryAssemblyInfo finds a display name's
 * file. Each object starts with its vtable: the IUnknown slots, then the methods in the order
 * AssemblyCacheManager.cs declares them. Members nobody calls answer E_NOTIMPL. Strings are
 * 16-bit; a null buffer only asks for the size.
 */
#include <dirent.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>

typedef int32_t HRESULT;
#define S_OK 0
#define S_FALSE 1
#define E_NOTIMPL ((HRESULT)0x80004001)
#define E_NOINTERFACE ((HRESULT)0x80004002)
#define E_INVALIDARG ((HRESULT)0x80070057)
#define E_FILE_NOT_FOUND ((HRESULT)0x80070002)
#define E_NOT_SUFFICIENT_BUFFER ((HRESULT)0x8007007A)
#define ASM_NAME_CULTURE 8

static const char gac[] = "/usr/lib/mono/gac";

typedef struct { uint32_t data1; uint16_t data2, data3; uint8_t data4[8]; } GUID;

static const GUID iid_unknown = { 0x00000000, 0x0000, 0x0000, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
static const GUID iid_name = { 0xCD193BC0, 0xB4BC, 0x11D2, { 0x98, 0x33, 0x00, 0xC0, 0x4F, 0xC3, 0x1D, 0x2E } };
static const GUID iid_enum = { 0x21B8916C, 0xF28E, 0x11D2, { 0xA4, 0x73, 0x00, 0xC0, 0x4F, 0x8E, 0xF4, 0x48 } };
static const GUID iid_cache = { 0xE707DCDE, 0xD1CD, 0x11D2, { 0xBA, 0xB9, 0x00, 0xC0, 0x4F, 0x8E, 0xCE, 0xAE } };

/* One cache entry; culture and token are empty for neutral and unsigned. */
typedef struct { char name[128], version[32], culture[32], token[32]; } Entry;

/* ASSEMBLY_INFO as AssemblyCacheManager.NativeMethods.AssemblyInfo lays it out. */
typedef struct {
	uint32_t size, flags;
	uint64_t size_in_kb;
	uint16_t *path;
	uint32_t path_chars;
} AssemblyInfo;

/* Every object: the vtable first, then its interface, count and state. */
typedef struct {
	void **vtable;
	const GUID *iid;
	uint32_t refs;
	Entry entry;
	Entry *entries;
	size_t count, next;
} Object;

static Object *object_new(void **vtable, const GUID *iid)
{
	Object *self = calloc(1, sizeof(Object));
	self->vtable = vtable;
	self->iid = iid;
	self->refs = 1;
	return self;
}

static HRESULT query_interface(Object *self, const GUID *iid, void **out)
{
	if (memcmp(iid, &iid_unknown, sizeof(GUID)) != 0 && memcmp(iid, self->iid, sizeof(GUID)) != 0) {
		*out = NULL;
		return E_NOINTERFACE;
	}
	__atomic_add_fetch(&self->refs, 1, __ATOMIC_SEQ_CST);
	*out = self;
	return S_OK;
}

static uint32_t add_ref(Object *self)
{
	return __atomic_add_fetch(&self->refs, 1, __ATOMIC_SEQ_CST);
}

static uint32_t release(Object *self)
{
	uint32_t refs = __atomic_sub_fetch(&self->refs, 1, __ATOMIC_SEQ_CST);
	if (refs == 0) {
		free(self->entries);
		free(self);
	}
	return refs;
}

static HRESULT not_implemented(void)
{
	return E_NOTIMPL;
}

/* Writes text as 16-bit characters; *size counts the room in units of unit bytes and gets the
   length needed, terminator included. A null buffer only asks for that length. */
static HRESULT copy_out(const char *text, uint16_t *buffer, uint32_t *size, uint32_t unit)
{
	uint32_t length = (uint32_t)strlen(text) + 1, room = *size;
	*size = length * unit;
	if (buffer == NULL) {
		return S_OK;
	}
	if (room < length * unit) {
		return E_NOT_SUFFICIENT_BUFFER;
	}
	for (uint32_t i = 0; i < length; i++) {
		buffer[i] = (unsigned char)text[i];
	}
	return S_OK;
}

static int entry_path(const Entry *entry, char *path, size_t size)
{
	return snprintf(path, size, "%s/%s/%s_%s_%s/%s.dll", gac, entry->name, entry->version, entry->culture, entry->token, entry->name) < (int)size;
}

/* Fills entry from a folder name "<version>_<culture>_<token>"; 0 when it has another form. */
static int entry_parse_folder(Entry *entry, const char *name, const char *folder)
{
	const char *first = strchr(folder, '_'), *last = strrchr(folder, '_');
	if (first == NULL || first == last || strlen(name) >= sizeof(entry->name) || first - folder >= (long)sizeof(entry->version)
		|| last - first > (long)sizeof(entry->culture) || strlen(last + 1) >= sizeof(entry->token)) {
		return 0;
	}
	memset(entry, 0, sizeof(Entry));
	strcpy(entry->name, name);
	memcpy(entry->version, folder, first - folder);
	memcpy(entry->culture, first + 1, last - first - 1);
	strcpy(entry->token, last + 1);
	return 1;
}

/* IAssemblyName */

static HRESULT name_get_property(Object *self, uint32_t id, uint16_t *buffer, uint32_t *size)
{
	return id == ASM_NAME_CULTURE ? copy_out(self->entry.culture, buffer, size, 2) : E_NOTIMPL;
}

static HRESULT name_get_display_name(Object *self, uint16_t *buffer, uint32_t *size, uint32_t flags)
{
	char text[320];
	const Entry *entry = &self->entry;
	snprintf(text, sizeof(text), "%s, Version=%s, Culture=%s, PublicKeyToken=%s", entry->name, entry->version,
		entry->culture[0] ? entry->culture : "neutral", entry->token[0] ? entry->token : "null");
	return copy_out(text, buffer, size, 1);
}

static void *name_vtable[] = {
	query_interface, add_ref, release,
	not_implemented, name_get_property, not_implemented, name_get_display_name,
	not_implemented, not_implemented, not_implemented, not_implemented, not_implemented
};

/* IAssemblyEnum */

static HRESULT enum_get_next_assembly(Object *self, void *context, Object **name, uint32_t flags)
{
	*name = NULL;
	if (self->next >= self->count) {
		return S_FALSE;
	}
	*name = object_new(name_vtable, &iid_name);
	(*name)->entry = self->entries[self->next++];
	return S_OK;
}

static void *enum_vtable[] = {
	query_interface, add_ref, release,
	enum_get_next_assembly, not_implemented, not_implemented
};

/* Lists every <name>/<version>_<culture>_<token>/<name>.dll under the cache folder, sorted. */
HRESULT CreateAssemblyEnum(Object **assembly_enum, void *context, void *name, uint32_t flags, void *reserved)
{
	struct dirent **names, **folders;
	char path[1024];
	Object *self = *assembly_enum = object_new(enum_vtable, &iid_enum);
	int name_count = scandir(gac, &names, NULL, alphasort);
	for (int i = 0; i < name_count; i++) {
		snprintf(path, sizeof(path), "%s/%s", gac, names[i]->d_name);
		int folder_count = names[i]->d_name[0] == '.' ? -1 : scandir(path, &folders, NULL, alphasort);
		for (int j = 0; j < folder_count; j++) {
			Entry entry;
			if (entry_parse_folder(&entry, names[i]->d_name, folders[j]->d_name) && entry_path(&entry, path, sizeof(path)) && access(path, F_OK) == 0) {
				self->entries = realloc(self->entries, (self->count + 1) * sizeof(Entry));
				self->entries[self->count++] = entry;
			}
			free(folders[j]);
		}
		if (folder_count >= 0) {
			free(folders);
		}
		free(names[i]);
	}
	if (name_count >= 0) {
		free(names);
	}
	return S_OK;
}

/* IAssemblyCache */

/* Finds the file of a display name "Name, Version=..., Culture=..., PublicKeyToken=...". */
static HRESULT cache_query_assembly_info(Object *self, uint32_t flags, const uint16_t *display_name, AssemblyInfo *info)
{
	char text[512], path[1024], *part, *rest;
	Entry entry;
	size_t i;
	for (i = 0; display_name != NULL && display_name[i] != 0 && i < sizeof(text) - 1; i++) {
		text[i] = display_name[i] < 128 ? (char)display_name[i] : '?';
	}
	text[i] = 0;
	memset(&entry, 0, sizeof(entry));
	for (part = strtok_r(text, ",", &rest); part != NULL; part = strtok_r(NULL, ",", &rest)) {
		char *value = strchr(part, '=');
		part += strspn(part, " ");
		if (value == NULL) {
			snprintf(entry.name, sizeof(entry.name), "%s", part);
		}
		else if (strncasecmp(part, "Version=", 8) == 0) {
			snprintf(entry.version, sizeof(entry.version), "%s", value + 1);
		}
		else if (strncasecmp(part, "Culture=", 8) == 0 && strcasecmp(value + 1, "neutral") != 0) {
			snprintf(entry.culture, sizeof(entry.culture), "%s", value + 1);
		}
		else if (strncasecmp(part, "PublicKeyToken=", 15) == 0) {
			snprintf(entry.token, sizeof(entry.token), "%s", value + 1);
		}
	}
	if (entry.name[0] == 0) {
		return E_INVALIDARG;
	}
	if (!entry_path(&entry, path, sizeof(path)) || access(path, F_OK) != 0) {
		return E_FILE_NOT_FOUND;
	}
	return info == NULL ? S_OK : copy_out(path, info->path, &info->path_chars, 1);
}

static void *cache_vtable[] = {
	query_interface, add_ref, release,
	not_implemented, cache_query_assembly_info, not_implemented, not_implemented, not_implemented
};

HRESULT CreateAssemblyCache(Object **assembly_cache, uint32_t reserved)
{
	*assembly_cache = object_new(cache_vtable, &iid_cache);
	return S_OK;
}
