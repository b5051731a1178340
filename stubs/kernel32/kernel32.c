/* Stand-in for Kernel32's GetModuleFileName, which CBehavior calls, on systems other than Windows,
 * where Mono has no Kernel32. NetCopyBook.dll.config maps Kernel32.dll onto this library.
 * For handle 0 it writes the full path of the .exe that mono was started with, in Windows form
 * (backslashes), NUL-terminated and cut to the buffer's size, and returns the length written. */
#include <limits.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

int GetModuleFileName(unsigned int handle, char *name, unsigned int size)
{
    char args[8192], path[PATH_MAX], *arg, *c;
    size_t length, n;
    FILE *cmdline;

    if (handle != 0 || size == 0 || (cmdline = fopen("/proc/self/cmdline", "rb")) == NULL)
        return 0;
    length = fread(args, 1, sizeof args - 1, cmdline);
    fclose(cmdline);
    args[length] = '\0';
    /* The arguments are separated by NULs: mono itself, its options, then the program's .exe. */
    for (arg = args + strlen(args) + 1; arg < args + length; arg += strlen(arg) + 1)
    {
        n = strlen(arg);
        if (n > 4 && strcasecmp(arg + n - 4, ".exe") == 0 && realpath(arg, path) != NULL)
        {
            for (c = path; *c; c++)
                if (*c == '/')
                    *c = '\\';
            n = strlen(path);
            if (n >= size)
                n = size - 1;
            memcpy(name, path, n);
            name[n] = '\0';
            return (int)n;
        }
    }
    return 0;
}
