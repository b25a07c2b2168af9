/* Stands in for Windows' user32.dll: the foreground window and window rectangles, kept in memory.
   MoveWindow sets a window's rectangle; GetWindowRect returns it (a default one until then). */
typedef struct { int left, top, right, bottom; } RECT;

static void *foreground;
static struct { void *hwnd; RECT rect; } windows[1024];
static int count;

void *GetForegroundWindow(void) { return foreground; }

int SetForegroundWindow(void *hwnd) { foreground = hwnd; return 1; }

static int find(void *hwnd)
{
    for (int i = 0; i < count; i++)
        if (windows[i].hwnd == hwnd)
            return i;
    return -1;
}

int MoveWindow(void *hwnd, int x, int y, int width, int height, int repaint)
{
    int i = find(hwnd);
    if (i < 0) {
        if (count == 1024)
            return 0;
        i = count++;
        windows[i].hwnd = hwnd;
    }
    windows[i].rect = (RECT){ x, y, x + width, y + height };
    return 1;
}

int GetWindowRect(void *hwnd, RECT *rect)
{
    int i = find(hwnd);
    *rect = i < 0 ? (RECT){ 100, 100, 900, 700 } : windows[i].rect;
    return 1;
}
