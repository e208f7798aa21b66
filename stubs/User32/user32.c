/*
 * Stand-in for USER32.DLL's ScreenToClient, which the spec-holder click (CmdSpecHolder.OnClick) calls through P/Invoke
 * to turn the cursor's screen position into a position in the drawing window. Under Mono, EVNETO.dll.config maps
 * user32.dll to this library. A window handle of Mono's WinForms is its X11 window, so the point is translated from
 * the root window to that window by the X server, as the desktop does it.
 */
#include <X11/Xlib.h>

typedef struct
{
    int x;
    int y;
} POINT;

static Display *display;

int ScreenToClient(void *hwnd, POINT *point)
{
    Window child;
    int x, y;

    if (hwnd == 0 || point == 0)
        return 0;
    if (display == 0)
        display = XOpenDisplay(0);
    if (display == 0)
        return 0;
    if (!XTranslateCoordinates(display, DefaultRootWindow(display), (Window)hwnd, point->x, point->y, &x, &y, &child))
        return 0;
    point->x = x;
    point->y = y;
    return 1;
}
