/*
 * Stand-in for the Windows desktop API that Aero.Wizard calls (user32, dwmapi, uxtheme, gdi32),
 * for running it under Mono. One file, built by gcc into libuser32.so, libdwmapi.so,
 * libuxtheme.so and libgdi32.so beside the program. Only the functions that are called.
 *
 * There is no desktop compositor here: DwmIsCompositionEnabled reports off unless the
 * environment variable WINAPI_STUB_COMPOSITION is 1, which lets the glass path run. The drawing
 * calls then succeed without drawing.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

/* user32: the system menu is not drawn here; a window has one, and appending to it succeeds. */
int GetSystemMenu(int hwnd, int revert) { return hwnd != 0 ? 1 : 0; }
int AppendMenu(int menu, int flags, int id, const char *text) { return menu != 0; }
int ReleaseDC(void *hwnd, int hdc) { return 1; }

/* dwmapi */
int DwmIsCompositionEnabled(int *enabled)
{
    const char *setting = getenv("WINAPI_STUB_COMPOSITION");
    *enabled = setting != NULL && strcmp(setting, "1") == 0;
    return 0;
}

int DwmExtendFrameIntoClientArea(void *hwnd, const void *margins) { return 0; }

/* uxtheme */
int SetWindowThemeAttribute(void *hwnd, int attribute, const void *options, unsigned size) { return 0; }

int DrawThemeTextEx(void *theme, void *hdc, int part, int state, const uint16_t *text, int length,
                    int flags, void *rect, const void *options) { return 0; }

/* gdi32: device contexts and objects are counted handles; nothing is drawn. */
static intptr_t next_handle = 0x1000;

void *CreateCompatibleDC(void *hdc) { return (void *)next_handle++; }
int SaveDC(void *hdc) { return hdc != NULL ? 1 : 0; }
void *CreateDIBSection(void *hdc, const void *info, unsigned usage, int bits, void *section, unsigned offset)
{
    return hdc != NULL ? (void *)next_handle++ : NULL;
}
void *SelectObject(void *hdc, void *object) { return (void *)next_handle++; }
int BitBlt(void *hdc, int x, int y, int cx, int cy, void *src, int x1, int y1, unsigned rop) { return 1; }
int DeleteObject(void *object) { return 1; }
int DeleteDC(void *hdc) { return 1; }
