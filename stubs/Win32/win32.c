/* Stand-in for the two Windows API calls of the updater (kernel32 GetConsoleWindow, user32 ShowWindow),
 * which don't exist under Mono on Linux. The updater's .config maps both DLL names onto this library.
 * A program started here has no console window of its own to hide: there is no window handle, and
 * ShowWindow reports that the window was not visible before. */
#include <stddef.h>

void *GetConsoleWindow(void)
{
    return NULL;
}

int ShowWindow(void *hWnd, int nCmdShow)
{
    (void)hWnd;
    (void)nCmdShow;
    return 0;
}
