/*
 * Stand-in for the Windows DLLs user32, gdi32, usp10, kernel32 and winmm, which ZensaLix calls through
 * P/Invoke (Utils/NativeMethods.cs). They don't exist under Mono on Linux, where Mono's own
 * WinForms draws the windows. ZensaLix.exe.config (src/App.config) maps these DLLs to this library
 * with a <dllmap>; the build compiles it with gcc next to ZensaLix.exe. Only the entry points the
 * start and the program's jobs reach are here. Each does nothing and answers what lets the caller
 * go on, as Windows does where there is nothing to find or do.
 * Strings passed with CharSet.Unicode arrive as UTF-16 (uint16_t *).
 */

#include <stdint.h>

typedef int32_t BOOL;
typedef void *HANDLE;

/* user32 */

/* Any nonzero message id: nothing else on this desktop sends it. */
int32_t RegisterWindowMessage(const uint16_t *message)
{
    return 0xC000;
}

/* No key or mouse button is seen as down. */
int16_t GetKeyState(int32_t virtualKey)
{
    return 0;
}

int16_t GetAsyncKeyState(int32_t virtualKey)
{
    return 0;
}

/* No system-wide hot key can be registered here. */
BOOL RegisterHotKey(HANDLE hWnd, int32_t id, uint32_t modifiers, int32_t virtualKey)
{
    return 0;
}

BOOL UnregisterHotKey(HANDLE hWnd, int32_t id)
{
    return 0;
}

/* No Windows window is known to be in front; it belongs to no process. */
HANDLE GetForegroundWindow(void)
{
    return 0;
}

uint32_t GetWindowThreadProcessId(HANDLE hWnd, uint32_t *processId)
{
    if (processId != 0)
    {
        *processId = 0;
    }
    return 0;
}

/* Mono places and shows its own windows: these Windows calls change nothing. */
BOOL ShowWindow(HANDLE hWnd, int32_t command)
{
    return 0;
}

BOOL MoveWindow(HANDLE hWnd, int32_t x, int32_t y, int32_t width, int32_t height, BOOL repaint)
{
    return 1;
}

BOOL SetWindowPos(HANDLE hWnd, int32_t insertAfter, int32_t x, int32_t y, int32_t width, int32_t height,
                  uint32_t flags)
{
    return 1;
}

/* There is no taskbar button to flash. */
BOOL FlashWindowEx(const void *info)
{
    return 0;
}

/* Mono's windows don't take Windows messages: none is handled, the answer is 0. */
intptr_t SendMessage(HANDLE hWnd, int32_t msg, intptr_t wParam, intptr_t lParam)
{
    return 0;
}

typedef struct
{
    int32_t left, top, right, bottom;
} RECT;

/* Mono keeps no Windows rectangle or device context for its windows: the calls fail. */
BOOL GetWindowRect(HANDLE hWnd, RECT *rect)
{
    *rect = (RECT){0};
    return 0;
}

HANDLE GetWindowDC(HANDLE hWnd)
{
    return 0;
}

int32_t ReleaseDC(HANDLE hWnd, HANDLE hdc)
{
    return 0;
}

/* Mono draws its own scroll bars: there is no Windows scroll state to read or set. */
BOOL GetScrollInfo(HANDLE hWnd, int32_t bar, void *info)
{
    return 0;
}

int32_t SetScrollInfo(HANDLE hWnd, int32_t bar, const void *info, BOOL redraw)
{
    return 0;
}

/* No window keeps Windows styles here: reads give 0, writes keep nothing. */
int32_t GetWindowLong(HANDLE hWnd, int32_t index)
{
    return 0;
}

int32_t SetWindowLong(HANDLE hWnd, int32_t index, int32_t newLong)
{
    return 0;
}

/* Mono's windows have no system menu: there is none to read or change. */
HANDLE GetSystemMenu(HANDLE hWnd, BOOL revert)
{
    return 0;
}

BOOL GetMenuItemInfo(HANDLE hMenu, uint32_t item, BOOL byPosition, void *info)
{
    return 0;
}

BOOL InsertMenu(HANDLE hMenu, int32_t position, uint32_t flags, int32_t newItemId, const uint16_t *newItem)
{
    return 0;
}

BOOL RemoveMenu(HANDLE hMenu, uint32_t position, uint32_t flags)
{
    return 0;
}

/* No desktop settings to read or change: the call fails and the caller's buffer stays as it
 * was (no wallpaper path). */
BOOL SystemParametersInfo(int32_t action, int32_t param, uint16_t *value, int32_t winIni)
{
    return 0;
}

/* gdi32: the handles are tokens only; nothing is drawn. Text is measured as if every character
 * took one cell of a fixed size, so that layouts that divide by a line height or wrap at a width
 * go on. */

#define CELL_WIDTH 7
#define CELL_HEIGHT 14

static intptr_t lastHandle = 0x1000;

static HANDLE NewHandle(void)
{
    return (HANDLE)(lastHandle += 4);
}

typedef struct
{
    int32_t cx;
    int32_t cy;
} SIZE;

typedef struct
{
    int32_t tmHeight, tmAscent, tmDescent, tmInternalLeading, tmExternalLeading;
    int32_t tmAveCharWidth, tmMaxCharWidth, tmWeight, tmOverhang;
    int32_t tmDigitizedAspectX, tmDigitizedAspectY;
    uint16_t tmFirstChar, tmLastChar, tmDefaultChar, tmBreakChar;
    uint8_t tmItalic, tmUnderlined, tmStruckOut, tmPitchAndFamily, tmCharSet;
} TEXTMETRICW;

HANDLE CreateFontIndirectW(const void *logfont)
{
    return NewHandle();
}

HANDLE SelectObject(HANDLE hdc, HANDLE object)
{
    return object;
}

BOOL DeleteObject(HANDLE object)
{
    return 1;
}

/* No GDI region can be made here: NULL, as when the call fails. */
HANDLE CreateRoundRectRgn(int32_t left, int32_t top, int32_t right, int32_t bottom, int32_t widthEllipse,
                          int32_t heightEllipse)
{
    return 0;
}

/* NULLREGION: nothing is left to clip. */
int32_t ExcludeClipRect(HANDLE hdc, int32_t left, int32_t top, int32_t right, int32_t bottom)
{
    return 1;
}

int32_t SetBkMode(HANDLE hdc, int32_t mode)
{
    return 1;
}

uint32_t SetBkColor(HANDLE hdc, uint32_t color)
{
    return 0;
}

uint32_t SetTextColor(HANDLE hdc, uint32_t color)
{
    return 0;
}

/* Text output draws nothing and reports success. */
BOOL ExtTextOut(HANDLE hdc, int32_t x, int32_t y, uint32_t options, const RECT *rect, const uint16_t *text,
                uint32_t count, const int32_t *dx)
{
    return 1;
}

BOOL TextOut(HANDLE hdc, int32_t x, int32_t y, const uint16_t *text, int32_t count)
{
    return 1;
}

BOOL GetTextMetrics(HANDLE hdc, TEXTMETRICW *metrics)
{
    *metrics = (TEXTMETRICW){0};
    metrics->tmHeight = CELL_HEIGHT;
    metrics->tmAscent = CELL_HEIGHT - 3;
    metrics->tmDescent = 3;
    metrics->tmAveCharWidth = CELL_WIDTH;
    metrics->tmMaxCharWidth = CELL_WIDTH;
    metrics->tmWeight = 400;
    metrics->tmLastChar = 0xFFFF;
    metrics->tmBreakChar = ' ';
    metrics->tmCharSet = 1;
    return 1;
}

BOOL GetTextExtentExPointW(HANDLE hdc, const uint16_t *text, int32_t count, int32_t maxExtent, int32_t *fit,
                           int32_t *dx, SIZE *size)
{
    if (fit != 0)
    {
        *fit = maxExtent / CELL_WIDTH < count ? maxExtent / CELL_WIDTH : count;
    }
    for (int32_t i = 0; dx != 0 && i < count; i++)
    {
        dx[i] = (i + 1) * CELL_WIDTH;
    }
    size->cx = count * CELL_WIDTH;
    size->cy = CELL_HEIGHT;
    return 1;
}

/* Every character has a glyph (index 0 here, never the missing mark 0xFFFF). */
uint32_t GetGlyphIndices(HANDLE hdc, const uint16_t *text, int32_t count, uint16_t *glyphs, uint32_t flags)
{
    for (int32_t i = 0; i < count; i++)
    {
        glyphs[i] = 0;
    }
    return (uint32_t)count;
}

/* usp10: no Uniscribe; the analysis fails (E_FAIL) and callers take their GDI path. */
int32_t ScriptStringAnalyse(HANDLE hdc, const uint16_t *text, int32_t length, int32_t glyphs, int32_t charset,
                            uint32_t flags, int32_t reqWidth, void *control, void *state, void *dx, void *tabdef,
                            void *inClass, HANDLE *analysis)
{
    return (int32_t)0x80004005;
}

/* kernel32 */

/* Fails, as on a system that doesn't know the structure: the version stays 0.0. */
BOOL GetVersionExW(void *versionInfo)
{
    return 0;
}

/* winmm */

/* No MCI devices: every command succeeds with nothing to play, and the answer is empty. */
int32_t mciSendString(const uint16_t *command, uint16_t *returnValue, int32_t returnLength, HANDLE callback)
{
    if (returnValue != 0 && returnLength > 0)
    {
        returnValue[0] = 0;
    }
    return 0;
}
