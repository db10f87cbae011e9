/*
 * Stand-in for the USB serial adapter's DTR/RTS lines: a pseudo-terminal has no modem lines,
 * so asking for them fails with ENOTTY and Mono's SerialPort (DtrEnable) and avrdude (its reset
 * pulse) give up. Loaded with LD_PRELOAD, this ioctl hands every call on, and where a modem-line
 * call (TIOCMGET, TIOCMSET, TIOCMBIS, TIOCMBIC) fails with ENOTTY, answers success; TIOCMGET
 * reports DTR, RTS, CTS, DSR and CD set.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*next)(int, unsigned long, void *);
    va_list ap;
    void *arg;
    int result;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (!next)
        next = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    result = next(fd, request, arg);
    if (result == -1 && errno == ENOTTY
        && (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC))
    {
        if (request == TIOCMGET)
            *(int *)arg = TIOCM_DTR | TIOCM_RTS | TIOCM_CTS | TIOCM_DSR | TIOCM_CD;
        return 0;
    }
    return result;
}
