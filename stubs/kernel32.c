/* Stand-in for Windows' kernel32 on Linux: only AllocConsole, which the explorer calls at start.
   The process's own terminal already is its console, so there is nothing to allocate. */
int AllocConsole(void)
{
    return 1;
}
