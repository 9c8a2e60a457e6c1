/*
 * Заглушка orca.dll — библиотеки доступа к библиотекам PowerBuilder, которой здесь нет.
 * Экспортирует ровно те функции, которые импортирует ORCA.cs, с теми же сигнатурами.
 *
 * "Библиотека" — обычный файл с именованными записями в кодировке 1251. Каждая запись:
 *   строка заголовка  "@entry <имя> <длина текста> <комментарий>\n"
 *   затем ровно <длина текста> байт текста и "\n".
 * Имя не содержит пробелов, комментарий — до 255 байт в одну строку.
 *
 * Имена библиотек и записей ORCA.cs передаёт как byte[] в 1251 с завершающим нулём (ORCA.stb).
 * Mono передаёт указатель прямо на данные закреплённого массива, а длина массива лежит перед
 * данными (поле max_length объекта MonoArray, 8 байт до данных на 64-битной платформе):
 * столько байт имени и копируется, имя кончается нулём.
 * Список библиотек (SetLibraryList) приходит строками char* (CharSet.Ansi — в Mono это UTF-8).
 * Сообщения об ошибках (GetErrorMessage) — в 1251; строки структуры CompileErrorInfo
 * Mono читает как UTF-8.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>
#include <unistd.h>
#include <iconv.h>

/* ==== Константы и типы ==== */

#define NAME_LENGTH    256
#define COMMENT_LENGTH 256
#define PATH_LENGTH    4096

/* Сообщения об ошибках в 1251 */
/* Сессия ORCA не открыта. */
#define M_NO_SESSION "\xd1\xe5\xf1\xf1\xe8\xff ORCA \xed\xe5 \xee\xf2\xea\xf0\xfb\xf2\xe0."
/* Библиотека не найдена: */
#define M_NO_LIBRARY "\xc1\xe8\xe1\xeb\xe8\xee\xf2\xe5\xea\xe0 \xed\xe5 \xed\xe0\xe9\xe4\xe5\xed\xe0: "
/* Запись не найдена: */
#define M_NO_ENTRY "\xc7\xe0\xef\xe8\xf1\xfc \xed\xe5 \xed\xe0\xe9\xe4\xe5\xed\xe0: "
/* Недопустимое имя: */
#define M_BAD_NAME "\xcd\xe5\xe4\xee\xef\xf3\xf1\xf2\xe8\xec\xee\xe5 \xe8\xec\xff: "
/* Буфер меньше текста записи: */
#define M_SHORT_BUFFER "\xc1\xf3\xf4\xe5\xf0 \xec\xe5\xed\xfc\xf8\xe5 \xf2\xe5\xea\xf1\xf2\xe0 \xe7\xe0\xef\xe8\xf1\xe8: "
/* Библиотека повреждена: */
#define M_BAD_LIBRARY "\xc1\xe8\xe1\xeb\xe8\xee\xf2\xe5\xea\xe0 \xef\xee\xe2\xf0\xe5\xe6\xe4\xe5\xed\xe0: "
/* Библиотека не записана: */
#define M_WRITE "\xc1\xe8\xe1\xeb\xe8\xee\xf2\xe5\xea\xe0 \xed\xe5 \xe7\xe0\xef\xe8\xf1\xe0\xed\xe0: "
/* Текст записи не откомпилирован: */
#define M_COMPILE "\xd2\xe5\xea\xf1\xf2 \xe7\xe0\xef\xe8\xf1\xe8 \xed\xe5 \xee\xf2\xea\xee\xec\xef\xe8\xeb\xe8\xf0\xee\xe2\xe0\xed: "

/* Ошибка компиляции; раскладка как у ORCA.cs CompileErrorInfo в Mono (строки — char*) */
typedef struct
{
	short Level;
	const char *MessageNumber;
	const char *MessageText;
	unsigned short ColumnNumber;
	unsigned short LineNumber;
} CompileErrorInfo;

typedef void (*CompileErrorCallback)(CompileErrorInfo *errorInfo, void *userData);

/* Запись библиотеки */
typedef struct
{
	char name[NAME_LENGTH + 1];
	char comment[COMMENT_LENGTH];
	const char *text;
	int length;
} Entry;

/* Библиотека, прочитанная в память */
typedef struct
{
	char *data;
	Entry *entries;
	int count;
} Library;

/* ==== Состояние сессии ==== */

static int g_session = 0;
static char **g_libraries = NULL;
static int g_libraryCount = 0;
static char g_error[1024];
static int g_errorLength = 0;

/* ==== Вспомогательные функции ==== */

/* Запоминает сообщение об ошибке: текст и имя, к которому оно относится (оба в 1251) */
static void set_error(const char *message, const char *name)
{
	g_errorLength = snprintf(g_error, sizeof(g_error), "%s%s", message, name ? name : "");
	if (g_errorLength >= (int)sizeof(g_error)) g_errorLength = sizeof(g_error) - 1;
}

/* Копирует имя из byte[] с завершающим нулём; длину даёт заголовок массива Mono */
static int copy_name(char *target, const char *source)
{
	size_t length = source ? *(const uint32_t *)(source - 8) : 0;

	if (length > NAME_LENGTH) length = NAME_LENGTH;
	if (length) memcpy(target, source, length);
	target[length] = 0;
	return (int)length;
}

/* Имя допустимо: не пустое, без пробелов и управляющих символов */
static int valid_name(const char *name)
{
	if (!*name) return 0;
	for (; *name; name++) if ((unsigned char)*name <= ' ') return 0;
	return 1;
}

/* Перекодирует строку с нулём на конце; при неудаче копирует как есть */
static void recode(const char *to, const char *from, const char *source, char *target, size_t size)
{
	iconv_t cd = iconv_open(to, from);
	char *in = (char *)source, *out = target;
	size_t inLeft = strlen(source), outLeft = size - 1;

	if (cd == (iconv_t)-1 || iconv(cd, &in, &inLeft, &out, &outLeft) == (size_t)-1)
	{
		snprintf(target, size, "%s", source);
	}
	else *out = 0;
	if (cd != (iconv_t)-1) iconv_close(cd);
}

/*
 * Путь к файлу библиотеки по имени в 1251: библиотека списка с тем же полным именем,
 * иначе первая библиотека списка с тем же именем файла, иначе само имя как путь.
 */
static void resolve(const char *library, char *path)
{
	const char *fileName;
	int I;

	recode("UTF-8", "CP1251", library, path, PATH_LENGTH);
	for (I = 0; I < g_libraryCount; I++) if (!strcmp(g_libraries[I], path)) return;
	for (I = 0; I < g_libraryCount; I++)
	{
		fileName = strrchr(g_libraries[I], '/');
		fileName = fileName ? fileName + 1 : g_libraries[I];
		if (!strcmp(fileName, path))
		{
			snprintf(path, PATH_LENGTH, "%s", g_libraries[I]);
			return;
		}
	}
}

static void free_library(Library *lib)
{
	free(lib->data);
	free(lib->entries);
	memset(lib, 0, sizeof(*lib));
}

static Entry *add_entry(Library *lib)
{
	lib->entries = realloc(lib->entries, (lib->count + 1) * sizeof(Entry));
	memset(&lib->entries[lib->count], 0, sizeof(Entry));
	return &lib->entries[lib->count++];
}

/* Читает библиотеку: 1 — прочитана, 0 — файла нет, -1 — формат нарушен */
static int load_library(const char *path, Library *lib)
{
	FILE *f = fopen(path, "rb");
	char *p, *end, *eol;
	long size;
	int consumed;
	Entry *e;

	memset(lib, 0, sizeof(*lib));
	if (!f) return 0;
	fseek(f, 0, SEEK_END);
	size = ftell(f);
	fseek(f, 0, SEEK_SET);
	lib->data = malloc(size + 1);
	if (fread(lib->data, 1, size, f) != (size_t)size) size = -1;
	fclose(f);
	if (size < 0) return -1;

	for (p = lib->data, end = lib->data + size; p < end; )
	{
		eol = memchr(p, '\n', end - p);
		if (!eol || strncmp(p, "@entry ", 7)) return -1;
		*eol = 0;
		e = add_entry(lib);
		consumed = 0;
		if (sscanf(p + 7, "%256s %d%n", e->name, &e->length, &consumed) < 2 || e->length < 0) return -1;
		p += 7 + consumed;
		if (*p == ' ') p++;
		snprintf(e->comment, COMMENT_LENGTH, "%s", p);
		e->text = eol + 1;
		if (e->length > end - e->text) return -1;
		p = (char *)e->text + e->length;
		if (p < end && *p++ != '\n') return -1;
	}
	return 1;
}

/* Записывает библиотеку целиком */
static int save_library(const char *path, Library *lib)
{
	FILE *f = fopen(path, "wb");
	int I, ok;

	if (!f) return 0;
	for (I = 0; I < lib->count; I++)
	{
		fprintf(f, "@entry %s %d %s\n", lib->entries[I].name, lib->entries[I].length, lib->entries[I].comment);
		fwrite(lib->entries[I].text, 1, lib->entries[I].length, f);
		fputc('\n', f);
	}
	ok = !ferror(f);
	return fclose(f) == 0 && ok;
}

static Entry *find_entry(Library *lib, const char *name)
{
	int I;

	for (I = 0; I < lib->count; I++) if (!strcmp(lib->entries[I].name, name)) return &lib->entries[I];
	return NULL;
}

/* Открывает библиотеку и находит в ней запись; при неудаче запоминает ошибку */
static Entry *open_entry(const char *library, const char *entry, Library *lib, char *libraryName, char *entryName)
{
	char path[PATH_LENGTH];
	Entry *e;
	int state;

	memset(lib, 0, sizeof(*lib));
	if (!g_session) { set_error(M_NO_SESSION, NULL); return NULL; }
	copy_name(libraryName, library);
	copy_name(entryName, entry);
	resolve(libraryName, path);
	state = load_library(path, lib);
	if (state <= 0)
	{
		set_error(state ? M_BAD_LIBRARY : M_NO_LIBRARY, libraryName);
		return NULL;
	}
	e = find_entry(lib, entryName);
	if (!e) set_error(M_NO_ENTRY, entryName);
	return e;
}

/*
 * Проверка текста вместо компиляции: текст не пуст и начинается словом release,
 * как выгруженный исходный текст datawindow. Ошибку сообщает через обратный вызов.
 */
static int compile(const char *text, int length, CompileErrorCallback callback)
{
	CompileErrorInfo info;

	if (0 < length && length >= 7 && !memcmp(text, "release", 7)) return 1;
	info.Level = 1;
	info.MessageNumber = length <= 0 ? "1" : "2";
	info.MessageText = length <= 0 ? "Текст пуст."
		: "Первая строка текста должна начинаться словом release.";
	info.ColumnNumber = 1;
	info.LineNumber = 1;
	if (callback) callback(&info, NULL);
	return 0;
}

/* ==== Экспортируемые функции ==== */

int OpenSession(void)
{
	int I;

	for (I = 0; I < g_libraryCount; I++) free(g_libraries[I]);
	free(g_libraries);
	g_libraries = NULL;
	g_libraryCount = 0;
	g_session = 1;
	return 1;
}

int CloseSession(void)
{
	if (!g_session) { set_error(M_NO_SESSION, NULL); return 0; }
	OpenSession();
	g_session = 0;
	return 1;
}

int SetLibraryList(char **libraryList, int libCount)
{
	char name[PATH_LENGTH];
	int I;

	if (!g_session) { set_error(M_NO_SESSION, NULL); return 0; }
	for (I = 0; I < libCount; I++)
	{
		if (!libraryList[I] || access(libraryList[I], F_OK))
		{
			recode("CP1251", "UTF-8", libraryList[I] ? libraryList[I] : "", name, sizeof(name));
			set_error(M_NO_LIBRARY, name);
			return 0;
		}
	}
	OpenSession();
	g_libraries = calloc(libCount + 1, sizeof(char *));
	for (I = 0; I < libCount; I++) g_libraries[I] = strdup(libraryList[I]);
	g_libraryCount = libCount;
	return 1;
}

int GetEntryInfo(const char *library, const char *entry, int *textLength, char *comment)
{
	char libraryName[NAME_LENGTH + 1], entryName[NAME_LENGTH + 1];
	Library lib;
	Entry *e = open_entry(library, entry, &lib, libraryName, entryName);

	if (e)
	{
		*textLength = e->length;
		snprintf(comment, COMMENT_LENGTH, "%s", e->comment);
	}
	free_library(&lib);
	return e != NULL;
}

int LoadEntry(const char *library, const char *entry, int textLength, char *text)
{
	char libraryName[NAME_LENGTH + 1], entryName[NAME_LENGTH + 1];
	Library lib;
	Entry *e = open_entry(library, entry, &lib, libraryName, entryName);
	int ok = e != NULL;

	if (ok && textLength < e->length)
	{
		set_error(M_SHORT_BUFFER, entryName);
		ok = 0;
	}
	if (ok && e->length) memcpy(text, e->text, e->length);
	free_library(&lib);
	return ok;
}

int SaveEntry(const char *library, const char *entry, int textLength, const char *text,
	const char *comment, CompileErrorCallback callback)
{
	char libraryName[NAME_LENGTH + 1], entryName[NAME_LENGTH + 1], path[PATH_LENGTH];
	char commentText[NAME_LENGTH + 1];
	Library lib;
	Entry *e;
	char *c;
	int state, ok;

	if (!g_session) { set_error(M_NO_SESSION, NULL); return 0; }
	copy_name(libraryName, library);
	copy_name(entryName, entry);
	copy_name(commentText, comment);
	if (!valid_name(libraryName) || !valid_name(entryName))
	{
		set_error(M_BAD_NAME, valid_name(libraryName) ? entryName : libraryName);
		return 0;
	}
	if (!compile(text, textLength, callback))
	{
		set_error(M_COMPILE, entryName);
		return 0;
	}
	resolve(libraryName, path);
	state = load_library(path, &lib);
	if (state < 0)
	{
		free_library(&lib);
		set_error(M_BAD_LIBRARY, libraryName);
		return 0;
	}
	e = find_entry(&lib, entryName);
	if (!e)
	{
		e = add_entry(&lib);
		strcpy(e->name, entryName);
	}
	/* комментарий хранится одной строкой */
	for (c = commentText; *c; c++) if (*c == '\r' || *c == '\n') *c = ' ';
	snprintf(e->comment, COMMENT_LENGTH, "%s", commentText);
	e->text = text;
	e->length = textLength;
	ok = save_library(path, &lib);
	if (!ok) set_error(M_WRITE, libraryName);
	free_library(&lib);
	return ok;
}

void GetErrorMessageLength(int *length)
{
	*length = g_errorLength;
}

void GetErrorMessage(char *errorMessage)
{
	memcpy(errorMessage, g_error, g_errorLength);
}

