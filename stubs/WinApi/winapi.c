/* Stand-in for the Windows DLL entry points VelroRen.exe calls through DllImport and Mono lacks:
 * UserActivityHook.dll (idle tracking), wininet.dll InternetSetCookie, winmm.dll PlaySound and
 * user32.dll FlashWindow. Built as UserActivityHook.dll beside VelroRen.exe; VelroRen.exe.config maps
 * the other three DLL names to it. Nothing is tracked, stored, played or flashed. */

int StartIdleTracking(void) { return 1; }
int StopIdleTracking(void) { return 1; }
/* No input hook here: the user always counts as active. */
int SecondsSinceLastUserAction(void) { return 0; }

/* No browser cookie store: reports success. */
int InternetSetCookie(const void *url, const void *name, const void *data) { return 1; }

/* No sound output: reports that the sound was played. */
long long PlaySound(const void *sound, void *hmod, unsigned int flags) { return 1; }

/* Returns the previous (not flashed) state. */
int FlashWindow(void *hwnd, int invert) { return 0; }
