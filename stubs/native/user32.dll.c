/* Stand-in for Windows user32, window lookup only: there is no native window here, so FindWindow finds none. */
void *FindWindow(const char *className, const char *windowName) { return 0; }
int SetWindowText(void *window, const char *text) { return 0; }
