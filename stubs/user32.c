/* Stand-in for two entry points of Windows' user32.dll, for Mono on other systems only: the
   setup's App.config maps user32.dll here (dllmap, os="!windows"), and its build compiles this
   file next to the exe as libuser32.so. SetupForm.DragStart calls both to drag the borderless
   window by its background; there is no Windows window manager to ask here, so a press on the
   background does nothing and the window stays where it is. */

int ReleaseCapture(void)
{
    return 1;
}

void *SendMessage(void *window, int message, int wparam, int lparam)
{
    return 0;
}
