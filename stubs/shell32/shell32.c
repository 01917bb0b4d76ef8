/*
 * Stand-in for the Windows shell (shell32.dll), which these machines lack.
 * Mono loads it as libshell32.so for the DllImport("shell32.dll") of Simple.FileFunctions.Files;
 * the library's build compiles it with gcc and puts it beside Simple.FileFunctions.dll.
 * It holds just the two calls that Files makes:
 *   ShellExecuteEx with the verb "properties": prints the file's path, size and last write time;
 *   SHFileOperation with FO_DELETE: moves the path into the user's trash folder when
 *   FOF_ALLOWUNDO is set ($XDG_DATA_HOME/Trash/files, else ~/.local/share/Trash/files),
 *   and removes it with its contents when it isn't.
 * Mono passes the CharSet.Auto strings as UTF-8; backslashes in paths are taken as '/'.
 */
#define _XOPEN_SOURCE 700
#include <ftw.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>

#define FO_DELETE 3
#define FOF_ALLOWUNDO 0x0040
#define ERROR_FILE_NOT_FOUND 2

typedef struct {
    int cbSize;
    unsigned int fMask;
    void *hwnd;
    const char *lpVerb;
    const char *lpFile;
    const char *lpParameters;
    const char *lpDirectory;
    int nShow;
    void *hInstApp;
    void *lpIDList;
    const char *lpClass;
    void *hkeyClass;
    unsigned int dwHotKey;
    void *hIcon;
    void *hProcess;
} SHELLEXECUTEINFO;

/* Pack = 1, as Files declares it. */
typedef struct __attribute__((packed)) {
    void *hwnd;
    unsigned int wFunc;
    const char *pFrom;
    const char *pTo;
    unsigned short fFlags;
    int fAnyOperationsAborted;
    void *hNameMappings;
    const char *lpszProgressTitle;
} SHFILEOPSTRUCT;

/* A copy of a Windows path with '/' for its backslashes and no trailing separator. */
static char *unix_path(const char *path)
{
    char *p = strdup(path), *c;
    size_t len;

    for (c = p; *c; c++)
        if (*c == '\\')
            *c = '/';
    for (len = strlen(p); len > 1 && p[len - 1] == '/'; len--)
        p[len - 1] = 0;
    return p;
}

int ShellExecuteEx(SHELLEXECUTEINFO *info)
{
    struct stat st;
    char when[32];
    char *path;
    int found;

    if (info->lpVerb == NULL || strcmp(info->lpVerb, "properties") != 0 || info->lpFile == NULL)
        return 0;

    path = unix_path(info->lpFile);
    found = stat(path, &st) == 0;
    if (found) {
        strftime(when, sizeof when, "%Y-%m-%d %H:%M:%S", localtime(&st.st_mtime));
        printf("%s\nsize: %lld bytes\nlast written: %s\n", path, (long long)st.st_size, when);
        fflush(stdout);
    }
    free(path);
    return found;
}

static int remove_entry(const char *path, const struct stat *st, int flag, struct FTW *ftw)
{
    return remove(path);
}

/* Moves path into the trash folder, under a name not yet taken there. */
static int move_to_trash(const char *path)
{
    const char *data = getenv("XDG_DATA_HOME"), *home = getenv("HOME"), *name = strrchr(path, '/');
    char trash[4096], target[4200], *c;
    struct stat st;
    int n;

    if (data != NULL && *data)
        snprintf(trash, sizeof trash, "%s/Trash/files", data);
    else
        snprintf(trash, sizeof trash, "%s/.local/share/Trash/files", home != NULL ? home : ".");
    for (c = trash + 1; *c; c++)
        if (*c == '/') {
            *c = 0;
            mkdir(trash, 0700);
            *c = '/';
        }
    mkdir(trash, 0700);

    name = name != NULL ? name + 1 : path;
    snprintf(target, sizeof target, "%s/%s", trash, name);
    for (n = 2; lstat(target, &st) == 0; n++)
        snprintf(target, sizeof target, "%s/%s.%d", trash, name, n);
    return rename(path, target);
}

/* Returns 0 on success, non-zero when the path isn't there or can't be deleted. */
int SHFileOperation(SHFILEOPSTRUCT *op)
{
    struct stat st;
    char *path;
    int result;

    if (op->wFunc != FO_DELETE || op->pFrom == NULL)
        return 1;

    path = unix_path(op->pFrom);
    if (lstat(path, &st) != 0)
        result = ERROR_FILE_NOT_FOUND;
    else if (op->fFlags & FOF_ALLOWUNDO)
        result = move_to_trash(path) != 0;
    else
        result = nftw(path, remove_entry, 16, FTW_DEPTH | FTW_PHYS) != 0;
    free(path);
    return result;
}
