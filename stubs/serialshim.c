/* Test help, not part of the program: a pseudo-terminal (the firmware board's stand-in) has no
 * modem lines, so the kernel refuses TIOCMGET, TIOCMSET, TIOCMBIS and TIOCMBIC on it with ENOTTY
 * ("Inappropriate ioctl for device"), and Mono's SerialPort then fails to open it. Preloaded with
 * LD_PRELOAD by the test command, this makes those calls succeed on a pseudo-terminal, with no
 * lines set; every other call goes on unchanged.
 * Build: gcc -shared -fPIC -o stubs/serialshim.so stubs/serialshim.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <unistd.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real)(int, unsigned long, ...);
    va_list ap;
    void *arg;
    int r;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (!real)
        real = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    r = real(fd, request, arg);
    if (r < 0 && errno == ENOTTY && isatty(fd) &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
        if (request == TIOCMGET)
            *(int *)arg = 0;
        errno = 0;
        return 0;
    }
    return r;
}
