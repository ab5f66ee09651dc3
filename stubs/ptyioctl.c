/* Stand-in for a serial port's modem lines, for running the programs and tests on a pty.
 * Loaded with LD_PRELOAD: wraps ioctl, and answers the modem-line requests (TIOCMGET, TIOCMSET,
 * TIOCMBIS, TIOCMBIC) with success where the real call fails with ENOTTY, as it does on a pty,
 * so that Mono's SerialPort can open one. TIOCMGET then reports CTS, DSR and CD. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list ap;
    void *arg;
    int res;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    res = real_ioctl(fd, request, arg);
    if (res == -1 && errno == ENOTTY &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC))
    {
        if (request == TIOCMGET)
            *(int *)arg = TIOCM_CTS | TIOCM_DSR | TIOCM_CD;
        errno = 0;
        return 0;
    }
    return res;
}
