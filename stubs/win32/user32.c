/* Stand-in for user32.dll (not to be had here): the functions the code's user32 P/Invokes reach on a
 * sync job's path. RegisterWindowMessageW hands out message ids as Windows does (one id per name,
 * names compared without case, ids from 0xC000); BroadcastSystemMessageW has no windows to reach
 * here and succeeds. Strings come as UTF-16 (CharSet.Unicode). */
#include <errno.h>
#include <pthread.h>
#include <stdlib.h>
#include "win32.h"

static pthread_mutex_t messagesLock = PTHREAD_MUTEX_INITIALIZER;
static WCHAR **messages;
static uint32_t messageCount;

static int same_name(const WCHAR *a, const WCHAR *b)
{
    for (; *a != 0 && *b != 0; a++, b++)
    {
        WCHAR x = *a >= 'a' && *a <= 'z' ? *a - 32 : *a;
        WCHAR y = *b >= 'a' && *b <= 'z' ? *b - 32 : *b;
        if (x != y)
        {
            return 0;
        }
    }
    return *a == *b;
}

/* Returns the id registered for the name (0xC000 to 0xFFFF), or 0 for no name or no id left. */
uint32_t RegisterWindowMessageW(const WCHAR *name)
{
    uint32_t id = 0;
    if (name == NULL || name[0] == 0)
    {
        errno = ERROR_INVALID_PARAMETER;
        return 0;
    }
    pthread_mutex_lock(&messagesLock);
    for (uint32_t i = 0; i < messageCount && id == 0; i++)
    {
        if (same_name(messages[i], name))
        {
            id = 0xC000 + i;
        }
    }
    if (id == 0 && messageCount < 0x4000)
    {
        size_t length = 0;
        while (name[length] != 0)
        {
            length++;
        }
        WCHAR **grown = realloc(messages, (messageCount + 1) * sizeof *messages);
        WCHAR *copy = malloc((length + 1) * sizeof *copy);
        if (grown != NULL)
        {
            messages = grown;
        }
        if (grown != NULL && copy != NULL)
        {
            for (size_t i = 0; i <= length; i++)
            {
                copy[i] = name[i];
            }
            messages[messageCount] = copy;
            id = 0xC000 + messageCount++;
        }
        else
        {
            free(copy);
        }
    }
    pthread_mutex_unlock(&messagesLock);
    errno = id != 0 ? ERROR_SUCCESS : ERROR_NOT_ENOUGH_MEMORY;
    return id;
}

/* Sends a message to the desktop's top-level windows: there are none here, so it succeeds (a
 * positive result). */
int32_t BroadcastSystemMessageW(uint32_t flags, uint32_t *recipients, uint32_t message, intptr_t wParam, intptr_t lParam)
{
    (void)flags;
    (void)recipients;
    (void)message;
    (void)wParam;
    (void)lParam;
    errno = ERROR_SUCCESS;
    return 1;
}
