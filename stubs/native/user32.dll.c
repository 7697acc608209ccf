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

/* ---- Message boxes (issue 6). The box asks on the console through a handler that the program
   registers at start: it prints the prompt and returns the next input line (malloc'ed; freed here).
   The low flag bits choose the buttons; the typed button gives the code Windows returns. */
#include <stdio.h>
#include <stdlib.h>
#include <strings.h>

typedef char *(*StandInAsk)(const char *prompt);
static StandInAsk askHandler;

void StandIn_SetMessageBoxHandler(StandInAsk handler) { askHandler = handler; }

void *GetActiveWindow(void) { return (void *)1; }

int MessageBox(void *hwnd, const char *text, const char *caption, unsigned int type)
{
    static const char *sets[][4] = { {"ok"}, {"ok", "cancel"}, {"abort", "retry", "ignore"},
        {"yes", "no", "cancel"}, {"yes", "no"}, {"retry", "cancel"}, {"cancel", "try", "continue"} };
    static const struct { const char *name; int code; } codes[] = { {"ok", 1}, {"cancel", 2},
        {"abort", 3}, {"retry", 4}, {"ignore", 5}, {"yes", 6}, {"no", 7}, {"try", 10}, {"continue", 11} };
    unsigned int set = type & 0xF;
    if (set > 6 || askHandler == NULL)
        return 0;
    char prompt[4096];
    int n = snprintf(prompt, sizeof prompt, "message box: %s\n  %s\n  buttons:", caption ? caption : "", text ? text : "");
    for (int i = 0; i < 4 && sets[set][i] && n < (int)sizeof prompt; i++)
        n += snprintf(prompt + n, sizeof prompt - n, " %s", sets[set][i]);
    for (;;)
    {
        char *answer = askHandler(prompt);
        int result = 0;
        for (int i = 0; answer && i < 4 && sets[set][i]; i++)
            if (strcasecmp(answer, sets[set][i]) == 0)
                for (int c = 0; c < 9; c++)
                    if (strcmp(codes[c].name, sets[set][i]) == 0)
                        result = codes[c].code;
        free(answer);
        if (result)
            return result;
    }
}

/* ---- Key state (issue 9). The console's key presses come in through StandIn_SetKeyState as
   virtual-key codes; GetAsyncKeyState sets bit 0x8000 while a key is down. A negative code lifts
   every key. */
static unsigned char keyDown[256];

void StandIn_SetKeyState(int vk, int down)
{
    if (vk < 0)
        memset(keyDown, 0, sizeof keyDown);
    else if (vk < 256)
        keyDown[vk] = down != 0;
}

unsigned short GetAsyncKeyState(int vk)
{
    return vk >= 0 && vk < 256 && keyDown[vk] ? 0x8000 : 0;
}
