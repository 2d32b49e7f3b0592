/* Stand-in for the two Windows console calls the Launcher makes (kernel32 GetConsoleWindow, user32 ShowWindow),
   for Mono on Linux only: there is no console window to hide, so there is no handle and nothing is shown or hidden.
   Launcher.exe.config maps user32.dll and kernel32.dll onto this library for Mono; .NET on Windows ignores that map. */
#include <stdint.h>

void *GetConsoleWindow(void)
{
    return 0;
}

int32_t ShowWindow(void *hWnd, int32_t nCmdShow)
{
    (void)hWnd;
    (void)nCmdShow;
    return 0;
}
