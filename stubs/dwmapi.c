/* Stand-in for Windows' dwmapi.dll, for running under Mono off Windows, where there is no
   desktop composition. Only DwmGetWindowAttribute, which KyForm's screenshot mode calls, is here.
   It answers as Windows does with composition off: DWM_E_COMPOSITIONDISABLED, so the caller
   falls back to the plain form bounds. The project's build compiles it to libdwmapi.so. */

int DwmGetWindowAttribute(void *hwnd, int attribute, void *value, int size)
{
    (void)hwnd; (void)attribute; (void)value; (void)size;
    return (int)0x80263001;
}
