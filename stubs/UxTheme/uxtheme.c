/*
 * Stand-in for UXTHEME.DLL's SetWindowTheme, which FormInsertSymbol calls through P/Invoke to give its symbol list
 * the explorer look. Under Mono, EVNETO.dll.config maps uxtheme.dll to this library. There are no visual themes
 * here: the call changes nothing and reports success (S_OK).
 */
int SetWindowTheme(void *hwnd, const void *appName, const void *partList)
{
    (void)hwnd; (void)appName; (void)partList;
    return 0;
}
