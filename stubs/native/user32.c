/* Stand-in for Windows' user32.dll: FindWindow and PostMessage. No window system of Windows' here:
 * FindWindow finds no window, PostMessage posts nothing and says so. */
#include <stddef.h>
void *FindWindow(const char *className, const char *windowName) { return NULL; }
int PostMessage(void *hWnd, int msg, void *wParam, void *lParam) { return 0; }
