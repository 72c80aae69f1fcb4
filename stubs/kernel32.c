/* Stand-in for the two kernel32.dll console calls MainForm makes (AllocConsole, FreeConsole).
 * Linux has no console windows to open or close: both report success. Built as libkernel32.so and
 * loaded with LD_PRELOAD, since Mono maps kernel32.dll to the runtime itself. */
int AllocConsole(void)
{
    return 1;
}

int FreeConsole(void)
{
    return 1;
}
