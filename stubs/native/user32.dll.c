/* Stand-in for the Windows user32 calls that the code imports. There is one window, the console; it
   keeps the title set on it, which the console shows at the top of `tree`. Strings are the ANSI
   forms, UTF-8 here. */
#include <string.h>

static char title[512];
static int renamed;

/* The console window is handle 1. It is found by its title, and before any rename it carries the
   program's own name, so any name finds it then. */
void *FindWindow(const char *className, const char *windowName)
{
    if (windowName == NULL || !renamed || strcmp(windowName, title) == 0)
        return (void *)1;
    return NULL;
}

int SetWindowText(void *hwnd, const char *text)
{
    if (hwnd != (void *)1)
        return 0;
    strncpy(title, text ? text : "", sizeof title - 1);
    renamed = 1;
    return 1;
}

int GetWindowTextA(void *hwnd, char *buffer, int size)
{
    if (hwnd != (void *)1 || size <= 0)
        return 0;
    strncpy(buffer, title, size - 1);
    buffer[size - 1] = 0;
    return (int)strlen(buffer);
}
