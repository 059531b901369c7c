/* Stand-in for the Windows DLL entry points VelroRen.exe calls through DllImport and Mono lacks:
 * UserActivityHook.dll (idle tracking), wininet.dll InternetSetCookie, winmm.dll PlaySound and
 * user32.dll FlashWindow. Built as UserActivityHook.dll beside VelroRen.exe; VelroRen.exe.config maps
 * the other three DLL names to it. Idle time comes from the X server; nothing is stored, played or flashed. */

#include <dlfcn.h>

int StartIdleTracking(void) { return 1; }
int StopIdleTracking(void) { return 1; }

/* The idle time the X server keeps for its screen saver (libXss, loaded at the first call); with no
 * X display or no libXss the user always counts as active. */
typedef struct { unsigned long window; int state, kind; unsigned long til_or_since, idle, event_mask; } XssInfo;
int SecondsSinceLastUserAction(void)
{
	static void *dpy, *(*open_display)(const char *);
	static unsigned long (*root_window)(void *);
	static int (*query_info)(void *, unsigned long, XssInfo *);
	XssInfo info;
	if (!dpy) {
		void *x11 = dlopen("libX11.so.6", RTLD_NOW), *xss = dlopen("libXss.so.1", RTLD_NOW);
		if (!x11 || !xss)
			return 0;
		open_display = dlsym(x11, "XOpenDisplay");
		root_window = dlsym(x11, "XDefaultRootWindow");
		query_info = dlsym(xss, "XScreenSaverQueryInfo");
		if (!open_display || !root_window || !query_info || !(dpy = open_display(0)))
			return 0;
	}
	return query_info(dpy, root_window(dpy), &info) ? (int)(info.idle / 1000) : 0;
}

/* No browser cookie store: reports success. */
int InternetSetCookie(const void *url, const void *name, const void *data) { return 1; }

/* No sound output: reports that the sound was played. */
long long PlaySound(const void *sound, void *hmod, unsigned int flags) { return 1; }

/* Returns the previous (not flashed) state. */
int FlashWindow(void *hwnd, int invert) { return 0; }
