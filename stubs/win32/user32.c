/* Stand-in for the user32.dll calls the program makes (RegisterHotKey, UnregisterHotKey,
   SendMessage), for Mono on Linux. There are no global hot keys here: registering and
   unregistering answer 0 ("not registered"); SendMessage does nothing and returns 0. */
#include <stdint.h>

typedef int32_t BOOL;

BOOL RegisterHotKey(void *hWnd, int id, int modifiers, int key)
{
    (void)hWnd; (void)id; (void)modifiers; (void)key;
    return 0;
}

BOOL UnregisterHotKey(void *hWnd, int id)
{
    (void)hWnd; (void)id;
    return 0;
}

intptr_t SendMessage(void *hWnd, int msg, intptr_t wParam, intptr_t lParam)
{
    (void)hWnd; (void)msg; (void)wParam; (void)lParam;
    return 0;
}
