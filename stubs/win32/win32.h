/* Stand-in for the Windows system DLLs (kernel32, shell32, user32) that can't be had here: shared
 * declarations of the small C library that Mono's dllmap points the code's P/Invokes at. */
#ifndef TELRATRO_WIN32_H
#define TELRATRO_WIN32_H

#include <stddef.h>
#include <stdint.h>

typedef int32_t BOOL;
typedef uint32_t DWORD;
typedef uint16_t WCHAR;

#define ERROR_SUCCESS 0
#define ERROR_INVALID_FUNCTION 1
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_PATH_NOT_FOUND 3
#define ERROR_ACCESS_DENIED 5
#define ERROR_NOT_ENOUGH_MEMORY 8
#define ERROR_GEN_FAILURE 31
#define ERROR_SHARING_VIOLATION 32
#define ERROR_NOT_SAME_DEVICE 17
#define ERROR_INVALID_PARAMETER 87
#define ERROR_DISK_FULL 112
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_DIR_NOT_EMPTY 145
#define ERROR_ALREADY_EXISTS 183
#define ERROR_FILENAME_EXCED_RANGE 206

/* The Windows error code for the errno of a failed system call. */
DWORD win32_error_from_errno(int error);

/* A malloc'ed UTF-8 copy of a NUL-terminated UTF-16 string (the caller frees it), or NULL. */
char *win32_utf16_to_utf8(const WCHAR *text);

#endif
