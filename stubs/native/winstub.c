/*
 * Stand-in for the Windows DLLs user32, gdi32, usp10, kernel32 and winmm, which ZensaLix calls through
 * P/Invoke (Utils/NativeMethods.cs). They don't exist under Mono on Linux, where Mono's own
 * WinForms draws the windows. ZensaLix.exe.config (src/App.config) maps these DLLs to this library
 * with a <dllmap>; the build compiles it with gcc next to ZensaLix.exe. Every entry point the
 * program imports from these DLLs is here. Each does nothing and answers what lets the caller go
 * on, as Windows does where there is nothing to find or do.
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

/* The usual base units of the default dialog font: 8 pixels across, 16 down (low and high word),
 * so that dialog units convert to pixels. */
int32_t GetDialogBaseUnits(void)
{
    return (16 << 16) | 8;
}

/* Mono draws its own caret: there is no Windows caret to make, show, move or hide. */
BOOL CreateCaret(HANDLE hWnd, HANDLE bitmap, int32_t width, int32_t height)
{
    return 0;
}

BOOL DestroyCaret(void)
{
    return 0;
}

BOOL ShowCaret(HANDLE hWnd)
{
    return 0;
}

BOOL HideCaret(HANDLE hWnd)
{
    return 0;
}

BOOL SetCaretPos(int32_t x, int32_t y)
{
    return 0;
}

/* The window was enabled before. */
BOOL EnableWindow(HANDLE hWnd, BOOL enable)
{
    return 0;
}

/* No Windows windows or display devices to list: the callback is never called. */
BOOL EnumWindows(void *callback, intptr_t lParam)
{
    return 0;
}

BOOL EnumChildWindows(HANDLE parent, void *callback, intptr_t lParam)
{
    return 0;
}

BOOL EnumThreadWindows(int32_t threadId, void *callback, intptr_t lParam)
{
    return 0;
}

BOOL EnumDisplayDevices(const uint16_t *device, uint32_t deviceIndex, void *displayDevice, uint32_t flags)
{
    return 0;
}

/* No Windows window is found; none has a text. */
HANDLE FindWindow(const uint16_t *className, const uint16_t *windowName)
{
    return 0;
}

HANDLE FindWindowEx(HANDLE parent, HANDLE childAfter, const uint16_t *className, const uint16_t *windowName)
{
    return 0;
}

HANDLE GetWindow(HANDLE hWnd, uint32_t command)
{
    return 0;
}

HANDLE GetDesktopWindow(void)
{
    return 0;
}

typedef struct
{
    int32_t x, y;
} POINT;

HANDLE WindowFromPoint(POINT point)
{
    return 0;
}

int32_t GetWindowText(HANDLE hWnd, const uint16_t *text, int32_t maxCount)
{
    return 0;
}

int32_t GetWindowTextLength(HANDLE hWnd)
{
    return 0;
}

BOOL IsHungAppWindow(HANDLE hWnd)
{
    return 0;
}

/* The time of the last input is not known: the call fails. */
BOOL GetLastInputInfo(void *info)
{
    return 0;
}

/* Mono sets its own cursors: no Windows cursor is loaded or set. */
HANDLE LoadCursor(int32_t instance, int32_t cursorName)
{
    return 0;
}

HANDLE SetCursor(HANDLE cursor)
{
    return 0;
}

/* The message is posted; no Windows window takes it. */
BOOL PostMessage(HANDLE hWnd, int32_t msg, intptr_t wParam, intptr_t lParam)
{
    return 1;
}

/* The key gives no character here. */
int32_t ToUnicode(uint32_t virtualKey, uint32_t scanCode, const uint8_t *keyState, uint16_t *buffer,
                  int32_t bufferSize, uint32_t flags)
{
    return 0;
}

/* No DDE here: the instance is not made (DMLERR_SYS_ERROR), and no string, conversation or
 * data is made, found or freed. */
#define DMLERR_SYS_ERROR 0x400F

int32_t DdeInitialize(int32_t *instance, void *callback, int32_t command, int32_t reserved)
{
    *instance = 0;
    return DMLERR_SYS_ERROR;
}

BOOL DdeUninitialize(int32_t instance)
{
    return 0;
}

int32_t DdeGetLastError(int32_t instance)
{
    return DMLERR_SYS_ERROR;
}

HANDLE DdeCreateStringHandleW(int32_t instance, const uint16_t *text, int32_t codePage)
{
    return 0;
}

BOOL DdeFreeStringHandle(int32_t instance, HANDLE hsz)
{
    return 0;
}

int32_t DdeQueryStringW(int32_t instance, HANDLE hsz, uint16_t *text, int32_t length, int32_t codePage)
{
    if (text != 0 && length > 0)
    {
        text[0] = 0;
    }
    return 0;
}

HANDLE DdeNameService(int32_t instance, HANDLE hsz1, HANDLE hsz2, int32_t command)
{
    return 0;
}

HANDLE DdeConnect(int32_t instance, HANDLE service, HANDLE topic, void *context)
{
    return 0;
}

BOOL DdeDisconnect(HANDLE conversation)
{
    return 0;
}

HANDLE DdeClientTransaction(const void *data, int32_t dataLength, HANDLE conversation, HANDLE item, int32_t format,
                            int32_t type, int32_t timeout, int32_t *result)
{
    return 0;
}

HANDLE DdeCreateDataHandle(int32_t instance, const uint8_t *source, int32_t length, int32_t offset, HANDLE item,
                           int32_t format, int32_t command)
{
    return 0;
}

BOOL DdeFreeDataHandle(HANDLE data)
{
    return 0;
}

int32_t DdeGetData(HANDLE data, uint8_t *destination, int32_t length, int32_t offset)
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

/* user32's DrawText likewise; the answer is the height of one line. */
int32_t DrawText(HANDLE hdc, const uint16_t *text, int32_t count, RECT *rect, uint32_t format)
{
    return CELL_HEIGHT;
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

/* Device contexts, bitmaps, pens and brushes are tokens too; the stock objects as well. */
HANDLE CreateCompatibleDC(HANDLE hdc)
{
    return NewHandle();
}

BOOL DeleteDC(HANDLE hdc)
{
    return 1;
}

HANDLE CreateCompatibleBitmap(HANDLE hdc, int32_t width, int32_t height)
{
    return NewHandle();
}

HANDLE CreateBitmap(int32_t width, int32_t height, uint32_t planes, uint32_t bitsPerPixel, const void *bits)
{
    return NewHandle();
}

/* No memory for the bits can be had: NULL, as when the call fails. */
HANDLE CreateDIBSection(HANDLE hdc, const void *info, uint32_t usage, void **bits, HANDLE section, uint32_t offset)
{
    *bits = 0;
    return 0;
}

HANDLE CreatePen(int32_t style, int32_t width, uint32_t color)
{
    return NewHandle();
}

HANDLE CreateSolidBrush(uint32_t color)
{
    return NewHandle();
}

HANDLE GetStockObject(int32_t stockObject)
{
    return NewHandle();
}

/* The previous modes were the defaults: R2_COPYPEN, BLACKONWHITE, TA_LEFT | TA_TOP. */
int32_t SetROP2(HANDLE hdc, int32_t drawMode)
{
    return 13;
}

int32_t SetStretchBltMode(HANDLE hdc, int32_t mode)
{
    return 1;
}

uint32_t SetTextAlign(HANDLE hdc, uint32_t align)
{
    return 0;
}

BOOL SetBrushOrgEx(HANDLE hdc, int32_t x, int32_t y, void *previous)
{
    return 1;
}

/* Shapes, lines, fills and copies draw nothing and report success. */
BOOL Rectangle(HANDLE hdc, int32_t left, int32_t top, int32_t right, int32_t bottom)
{
    return 1;
}

BOOL RoundRect(HANDLE hdc, int32_t left, int32_t top, int32_t right, int32_t bottom, int32_t width, int32_t height)
{
    return 1;
}

BOOL Ellipse(HANDLE hdc, int32_t left, int32_t top, int32_t right, int32_t bottom)
{
    return 1;
}

BOOL MoveToEx(HANDLE hdc, int32_t x, int32_t y, void *previous)
{
    return 1;
}

BOOL LineTo(HANDLE hdc, int32_t x, int32_t y)
{
    return 1;
}

uint32_t SetPixel(HANDLE hdc, int32_t x, int32_t y, uint32_t color)
{
    return color;
}

BOOL ExtFloodFill(HANDLE hdc, int32_t x, int32_t y, uint32_t color, uint32_t fillType)
{
    return 1;
}

BOOL BitBlt(HANDLE hdcDest, int32_t x, int32_t y, int32_t width, int32_t height, HANDLE hdcSrc, int32_t xSrc,
            int32_t ySrc, uint32_t rop)
{
    return 1;
}

BOOL StretchBlt(HANDLE hdcDest, int32_t x, int32_t y, int32_t width, int32_t height, HANDLE hdcSrc, int32_t xSrc,
                int32_t ySrc, int32_t widthSrc, int32_t heightSrc, uint32_t rop)
{
    return 1;
}

/* There is no pixel to read: CLR_INVALID. */
uint32_t GetPixel(HANDLE hdc, int32_t x, int32_t y)
{
    return 0xFFFFFFFF;
}

/* No region is made here (CreateRoundRectRgn): no point is in it. */
BOOL PtInRegion(HANDLE region, int32_t x, int32_t y)
{
    return 0;
}

/* usp10: no Uniscribe; the analysis fails (E_FAIL) and callers take their GDI path. */
int32_t ScriptStringAnalyse(HANDLE hdc, const uint16_t *text, int32_t length, int32_t glyphs, int32_t charset,
                            uint32_t flags, int32_t reqWidth, void *control, void *state, void *dx, void *tabdef,
                            void *inClass, HANDLE *analysis)
{
    return (int32_t)0x80004005;
}

/* No analysis is ever made: there is nothing to draw or free (E_INVALIDARG) and no size or count. */
int32_t ScriptStringOut(HANDLE analysis, int32_t x, int32_t y, uint32_t options, const RECT *rect, int32_t minSel,
                        int32_t maxSel, BOOL disabled)
{
    return (int32_t)0x80070057;
}

int32_t ScriptStringFree(HANDLE *analysis)
{
    return (int32_t)0x80070057;
}

const SIZE *ScriptString_pSize(HANDLE analysis)
{
    return 0;
}

const int32_t *ScriptString_pcOutChars(HANDLE analysis)
{
    return 0;
}

/* kernel32 */

/* Fails, as on a system that doesn't know the structure: the version stays 0.0. */
BOOL GetVersionExW(void *versionInfo)
{
    return 0;
}

/* No file, library, process or memory reading of Windows is found here: the calls fail. */
BOOL DeleteFile(const uint16_t *fileName)
{
    return 0;
}

int32_t GetShortPathName(const uint16_t *longPath, uint16_t *shortPath, int32_t bufferLength)
{
    return 0;
}

HANDLE LoadLibrary(const uint16_t *fileName)
{
    return 0;
}

BOOL FreeLibrary(HANDLE module)
{
    return 0;
}

void *GetProcAddress(HANDLE module, const char *procName)
{
    return 0;
}

HANDLE OpenProcess(int32_t access, BOOL inheritHandle, uint32_t processId)
{
    return 0;
}

BOOL CloseHandle(HANDLE handle)
{
    return 0;
}

BOOL GlobalMemoryStatusEx(void *buffer)
{
    return 0;
}

/* There is no power management to tell: the call fails (NULL). */
uint32_t SetThreadExecutionState(uint32_t flags)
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

/* No multimedia timer can be started (0); there is none to stop (MMSYSERR_INVALPARAM). */
uint32_t timeSetEvent(uint32_t delay, uint32_t resolution, void *callback, intptr_t user, uint32_t eventType)
{
    return 0;
}

uint32_t timeKillEvent(uint32_t id)
{
    return 11;
}
