/* Stand-in for Windows' kernel32.dll GetOEMCP: the OEM code page of a Chinese (PRC) Windows. */
int GetOEMCP(void) { return 936; }
