/* Stand-in for the Windows user32 window calls that UnityWindows imports: one window, owned by this process. */
#include <stdio.h>
#include <unistd.h>

#define WINDOW ((void *)0x1000)

typedef int (*EnumWindowsProc)(void *hwnd, void *extra);

int EnumWindows(EnumWindowsProc callback, void *extra)
{
	callback(WINDOW, extra);
	return 1;
}

int GetWindowThreadProcessId(void *hwnd, int *pid)
{
	*pid = (int)getpid();
	return 1;
}

int ShowWindow(void *hwnd, int cmd)
{
	static const char *states[] = { "hidden", "shown normal", "minimized", "maximized", "shown without activation",
		"shown", "minimized", "minimized without activation", "shown in place", "restored", "shown default" };
	printf("Window %s\n", cmd >= 0 && cmd <= 10 ? states[cmd] : "unchanged");
	fflush(stdout);
	return 1;
}
