/* Stand-in for a real serial port's behaviour: an LD_PRELOAD library for Mono, for a pseudo-terminal.
 * - Mono's SerialPort reads and sets the modem lines (TIOCMGET, TIOCMSET) when it opens a port;
 *   a pseudo-terminal answers those with ENOTTY, and Open fails. Here they succeed (DSR, CTS and
 *   carrier reported up).
 * - A COM port on Windows is open in one place at a time: a second open fails until it is closed.
 *   Here an open of a pseudo-terminal that is open elsewhere fails with EBUSY (an flock on it).
 * Every other call goes to the real function. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <fcntl.h>
#include <stdarg.h>
#include <sys/file.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>
#include <unistd.h>

static int is_pty(int fd)
{
    struct stat st;
    return fstat(fd, &st) == 0 && S_ISCHR(st.st_mode) && major(st.st_rdev) >= 136 && major(st.st_rdev) <= 143;
}

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *);
    va_list args;
    void *arg;

    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
    if ((request == TIOCMGET || request == TIOCMSET) && is_pty(fd)) {
        if (request == TIOCMGET)
            *(int *)arg = TIOCM_DSR | TIOCM_CTS | TIOCM_CAR | TIOCM_DTR | TIOCM_RTS;
        return 0;
    }
    return real_ioctl(fd, request, arg);
}

static int claim(int fd)
{
    if (fd >= 0 && is_pty(fd) && flock(fd, LOCK_EX | LOCK_NB) != 0) {
        close(fd);
        errno = EBUSY;
        return -1;
    }
    return fd;
}

int open(const char *path, int flags, ...)
{
    static int (*real_open)(const char *, int, mode_t);
    va_list args;
    mode_t mode;

    va_start(args, flags);
    mode = va_arg(args, mode_t);
    va_end(args);
    if (!real_open)
        real_open = (int (*)(const char *, int, mode_t))dlsym(RTLD_NEXT, "open");
    return claim(real_open(path, flags, mode));
}

int open64(const char *path, int flags, ...) __attribute__((alias("open")));
