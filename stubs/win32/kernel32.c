/* Stand-in for kernel32.dll (not to be had here): the functions the code's kernel32 P/Invokes reach
 * on a sync job's path. ReplaceFile and GetLongPathName do the real work on the disk and report
 * failures with Windows' error codes through errno, which Mono hands to Marshal.GetLastWin32Error
 * for SetLastError=true imports; their strings come as UTF-8 (CharSet.Auto under Mono).
 * SetThreadExecutionState keeps the thread's state: there is no power manager here to tell. */
#include <errno.h>
#include <stdio.h>
#include <string.h>
#include <sys/stat.h>
#include "win32.h"

#define ES_CONTINUOUS 0x80000000u

/* Puts the replacement file in the place of the replaced one, keeping the replaced file's
 * permissions, and fails with ERROR_FILE_NOT_FOUND when either file is missing. The code passes no
 * backup file and no flags; a backup name is refused with ERROR_INVALID_PARAMETER. */
BOOL ReplaceFile(const char *replacedFileName, const char *replacementFileName, const char *backupFileName,
                 DWORD replaceFlags, void *exclude, void *reserved)
{
    struct stat replaced;
    struct stat replacement;
    (void)replaceFlags;
    (void)exclude;
    (void)reserved;
    if (replacedFileName == NULL || replacementFileName == NULL || backupFileName != NULL)
    {
        errno = ERROR_INVALID_PARAMETER;
        return 0;
    }
    if (stat(replacedFileName, &replaced) != 0 || stat(replacementFileName, &replacement) != 0)
    {
        errno = win32_error_from_errno(errno);
        return 0;
    }
    if (S_ISDIR(replaced.st_mode) || S_ISDIR(replacement.st_mode))
    {
        errno = ERROR_ACCESS_DENIED;
        return 0;
    }
    if (chmod(replacementFileName, replaced.st_mode & 07777) != 0 || rename(replacementFileName, replacedFileName) != 0)
    {
        errno = win32_error_from_errno(errno);
        return 0;
    }
    errno = ERROR_SUCCESS;
    return 1;
}

/* There are no short (8.3) names here, so the long form of an existing path is the path itself.
 * Returns its length, or the buffer size needed (NUL included) when the buffer is too small, or 0
 * with the error when the path does not exist. */
DWORD GetLongPathName(const char *shortPath, char *longPath, DWORD bufferLength)
{
    struct stat status;
    if (shortPath == NULL)
    {
        errno = ERROR_INVALID_PARAMETER;
        return 0;
    }
    if (stat(shortPath, &status) != 0)
    {
        errno = win32_error_from_errno(errno);
        return 0;
    }
    size_t length = strlen(shortPath);
    errno = ERROR_SUCCESS;
    if (longPath == NULL || length + 1 > bufferLength)
    {
        return (DWORD)(length + 1);
    }
    memmove(longPath, shortPath, length + 1);
    return (DWORD)length;
}

static __thread DWORD executionState = ES_CONTINUOUS;

/* Returns the thread's previous execution state; a state with ES_CONTINUOUS stays until changed. */
DWORD SetThreadExecutionState(DWORD flags)
{
    DWORD previous = executionState;
    if (flags & ES_CONTINUOUS)
    {
        executionState = flags;
    }
    return previous;
}
