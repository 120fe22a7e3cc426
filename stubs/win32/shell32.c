/* Stand-in for shell32.dll (not to be had here): the functions the code's shell32 P/Invokes reach on
 * a sync job's path. SHFileOperationW deletes for real: with FOF_ALLOWUNDO the item goes to the
 * desktop's trash folder (the freedesktop.org trash in $XDG_DATA_HOME, by default
 * ~/.local/share/Trash, this system's recycle bin), without it the item is removed; the result is
 * Windows' code. The rest only inform the Windows shell, which is not here, and succeed. */
#define _XOPEN_SOURCE 700
#include <errno.h>
#include <fcntl.h>
#include <ftw.h>
#include <limits.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>
#include <unistd.h>
#include "win32.h"

#define FO_DELETE 0x0003
#define FOF_ALLOWUNDO 0x0040

/* Laid out as the code declares it (LayoutKind.Sequential, Unicode strings) under Mono on 64-bit. */
typedef struct
{
    void *hwnd;
    DWORD wFunc;
    const WCHAR *pFrom;
    const WCHAR *pTo;
    uint16_t fFlags;
    BOOL fAnyOperationsAborted;
    void *hNameMappings;
    const WCHAR *lpszProgressTitle;
} SHFILEOPSTRUCTW;

static int remove_entry(const char *path, const struct stat *status, int type, struct FTW *ftw)
{
    (void)status;
    (void)type;
    (void)ftw;
    return remove(path);
}

/* Removes a file, or a folder with everything in it. */
static int remove_tree(const char *path)
{
    return nftw(path, remove_entry, 16, FTW_DEPTH | FTW_PHYS);
}

static int make_dirs(char *path)
{
    for (char *p = path + 1; *p != 0; p++)
    {
        if (*p == '/')
        {
            *p = 0;
            int failed = mkdir(path, 0700) != 0 && errno != EEXIST;
            *p = '/';
            if (failed)
            {
                return -1;
            }
        }
    }
    return mkdir(path, 0700) != 0 && errno != EEXIST ? -1 : 0;
}

/* Writes the trash info file under a name not yet taken in the trash; name receives that name. */
static int write_trash_info(const char *trash, const char *original, const char *base, char *name, size_t size)
{
    char info[PATH_MAX];
    int fd = -1;
    for (int i = 1; fd < 0; i++)
    {
        if (i == 1)
        {
            snprintf(name, size, "%s", base);
        }
        else
        {
            snprintf(name, size, "%s.%d", base, i);
        }
        snprintf(info, sizeof info, "%s/info/%s.trashinfo", trash, name);
        fd = open(info, O_WRONLY | O_CREAT | O_EXCL, 0600);
        if (fd < 0 && errno != EEXIST)
        {
            return -1;
        }
    }
    char text[PATH_MAX * 3 + 128];
    size_t length = (size_t)snprintf(text, sizeof text, "[Trash Info]\nPath=");
    for (const unsigned char *c = (const unsigned char *)original; *c != 0; c++)
    {
        if ((*c >= 'a' && *c <= 'z') || (*c >= 'A' && *c <= 'Z') || (*c >= '0' && *c <= '9') || strchr("/-_.~", *c) != NULL)
        {
            text[length++] = (char)*c;
        }
        else
        {
            length += (size_t)snprintf(text + length, 4, "%%%02X", *c);
        }
    }
    time_t now = time(NULL);
    length += strftime(text + length, sizeof text - length, "\nDeletionDate=%Y-%m-%dT%H:%M:%S\n", localtime(&now));
    int failed = write(fd, text, length) != (ssize_t)length;
    close(fd);
    return failed ? -1 : 0;
}

/* Moves the item into the trash folder; fails with EXDEV when the trash is on another volume. */
static int move_to_trash(const char *path)
{
    char trash[PATH_MAX];
    char folder[PATH_MAX];
    char original[PATH_MAX];
    char name[NAME_MAX + 16];
    char target[PATH_MAX];
    const char *data = getenv("XDG_DATA_HOME");
    if (data != NULL && data[0] == '/')
    {
        snprintf(trash, sizeof trash, "%s/Trash", data);
    }
    else
    {
        snprintf(trash, sizeof trash, "%s/.local/share/Trash", getenv("HOME") != NULL ? getenv("HOME") : "");
    }
    snprintf(folder, sizeof folder, "%s/files", trash);
    snprintf(target, sizeof target, "%s/info", trash);
    if (make_dirs(folder) != 0 || make_dirs(target) != 0)
    {
        return -1;
    }

    /* The info file records the item's absolute path, its folder's links resolved. */
    const char *slash = strrchr(path, '/');
    const char *base = slash != NULL ? slash + 1 : path;
    if (slash == NULL)
    {
        snprintf(target, sizeof target, ".");
    }
    else
    {
        snprintf(target, sizeof target, "%.*s", slash == path ? 1 : (int)(slash - path), path);
    }
    if (realpath(target, folder) == NULL)
    {
        return -1;
    }
    snprintf(original, sizeof original, "%s/%s", strcmp(folder, "/") == 0 ? "" : folder, base);

    if (write_trash_info(trash, original, base, name, sizeof name) != 0)
    {
        return -1;
    }
    snprintf(target, sizeof target, "%s/files/%s", trash, name);
    if (rename(path, target) != 0)
    {
        int error = errno;
        snprintf(target, sizeof target, "%s/info/%s.trashinfo", trash, name);
        unlink(target);
        errno = error;
        return -1;
    }
    return 0;
}

/* Deletes each item of the double-NUL-terminated pFrom list; other operations are not reached by
 * the code. Returns 0, or ERROR_FILE_NOT_FOUND for a missing item, or the error of the failure. */
int SHFileOperationW(SHFILEOPSTRUCTW *operation)
{
    if (operation == NULL || operation->pFrom == NULL || operation->wFunc != FO_DELETE)
    {
        return ERROR_INVALID_PARAMETER;
    }
    operation->fAnyOperationsAborted = 0;
    for (const WCHAR *item = operation->pFrom; *item != 0; )
    {
        const WCHAR *next = item;
        while (*next != 0)
        {
            next++;
        }
        char *path = win32_utf16_to_utf8(item);
        if (path == NULL)
        {
            return ERROR_NOT_ENOUGH_MEMORY;
        }
        for (size_t length = strlen(path); length > 1 && path[length - 1] == '/'; length--)
        {
            path[length - 1] = 0;
        }
        struct stat status;
        int result = lstat(path, &status);
        if (result == 0 && (operation->fFlags & FOF_ALLOWUNDO))
        {
            result = move_to_trash(path);
            /* As Windows does where a volume has no recycle bin, the item is then deleted. */
            if (result != 0 && errno == EXDEV)
            {
                result = remove_tree(path);
            }
        }
        else if (result == 0)
        {
            result = remove_tree(path);
        }
        int error = errno;
        free(path);
        if (result != 0)
        {
            return (int)win32_error_from_errno(error);
        }
        item = next + 1;
    }
    return 0;
}

/* Tells the Windows shell that an item changed, for its overlay icons: there is no shell here to
 * tell. */
void SHChangeNotify(int32_t eventId, uint32_t flags, const WCHAR *item1, const WCHAR *item2)
{
    (void)eventId;
    (void)flags;
    (void)item1;
    (void)item2;
}

/* Loads the Windows shell's overlay handlers: there is no shell here; S_OK. */
int32_t SHLoadNonloadedIconOverlayIdentifiers(void)
{
    return 0;
}

/* Windows marks the folder as a system folder so that its desktop.ini is read; folders here carry
 * no such attribute, so it succeeds for an existing folder. */
BOOL PathMakeSystemFolderW(const WCHAR *path)
{
    struct stat status;
    char *text = path != NULL ? win32_utf16_to_utf8(path) : NULL;
    BOOL result = text != NULL && stat(text, &status) == 0 && S_ISDIR(status.st_mode);
    free(text);
    return result;
}
