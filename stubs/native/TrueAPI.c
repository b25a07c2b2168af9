/* Stands in for the TrueAPI fingerprint SDK's native library: its handle release calls.
   It keeps a record of released handles; handle 0 and a handle already released are
   refused with their error kinds (as TA_ErrorKinds), any other handle is released. */
#include <stdlib.h>

enum { TA_Success, TA_Err_InvalidHandle, TA_Err_HandleReleased };

static unsigned *released;
static size_t count;

static int release(unsigned handle)
{
    size_t i;
    if (handle == 0)
        return TA_Err_InvalidHandle;
    for (i = 0; i < count; i++)
        if (released[i] == handle)
            return TA_Err_HandleReleased;
    released = realloc(released, (count + 1) * sizeof *released);
    released[count++] = handle;
    return TA_Success;
}

int TA_ReleaseCard(unsigned handle) { return release(handle); }
int TA_ReleaseApp(unsigned handle) { return release(handle); }
int TA_ReleaseTrueAPIAdapterInstance(unsigned handle) { return release(handle); }
int TA_ReleaseIdentity(unsigned handle) { return release(handle); }
int TA_ReleaseMacro(unsigned handle) { return release(handle); }
int TA_ReleaseShortcut(unsigned handle) { return release(handle); }
