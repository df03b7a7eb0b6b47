/*
 * Stand-in for the modem control lines that a pseudo terminal lacks. Mono's SerialPort.Open sets
 * RTS and DTR, and a pty answers those ioctls with an error, so Open throws "Inappropriate ioctl
 * for device". Preloaded into mono (LD_PRELOAD), this lets TIOCMGET, TIOCMSET, TIOCMBIS and
 * TIOCMBIC succeed on such a device, TIOCMGET reporting no lines set; every other call is passed on.
 * Build: gcc -shared -fPIC -o modemlines.so modemlines.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list args;
    void *arg;
    int result;

    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    result = real_ioctl(fd, request, arg);
    if (result == -1 && (errno == ENOTTY || errno == EINVAL) &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
        if (request == TIOCMGET)
            *(int *)arg = 0;
        return 0;
    }
    return result;
}
