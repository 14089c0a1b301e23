/* Stand-in for Windows' kernel32 SetDllDirectory, built as libkernel32.so.
 * Off Windows the native search path is set by LD_LIBRARY_PATH when the process starts, so this only
 * answers success. */
int SetDllDirectory(const char *path)
{
    (void)path;
    return 1;
}
