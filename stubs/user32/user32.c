/* Stand-in for Windows' user32.dll, the window manager, which these machines lack: built into
   libuser32.so, it only keeps a show state for each window handle that it is given. */
#include <stdlib.h>

typedef void *HWND;
typedef int BOOL;
typedef unsigned int UINT;

typedef struct
{
    UINT length;
    UINT flags;
    UINT showCmd;
    int ptMinPosition[2], ptMaxPosition[2], rcNormalPosition[4];
} WINDOWPLACEMENT;

typedef struct Window
{
    HWND hWnd;
    int showCmd;
    struct Window *next;
} Window;

static Window *windows;

/* Finds the handle's entry; a handle not seen yet is added, shown normally (1). */
static Window *find(HWND hWnd)
{
    Window *window;

    for (window = windows; window != NULL; window = window->next)
    {
        if (window->hWnd == hWnd)
        {
            return window;
        }
    }

    window = malloc(sizeof *window);
    window->hWnd = hWnd;
    window->showCmd = 1;
    window->next = windows;
    windows = window;
    return window;
}

BOOL GetWindowPlacement(HWND hWnd, WINDOWPLACEMENT *lpwndpl)
{
    lpwndpl->showCmd = find(hWnd)->showCmd;
    return 1;
}

/* Returns nonzero when the window was visible before: 0 is SW_HIDE. */
BOOL ShowWindow(HWND hWnd, int nCmdShow)
{
    Window *window = find(hWnd);
    BOOL wasVisible = window->showCmd != 0;

    window->showCmd = nCmdShow;
    return wasVisible;
}

BOOL SetForegroundWindow(HWND hWnd)
{
    return 1;
}
