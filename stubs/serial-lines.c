/*
 * Stand-in for the modem-control lines of the RenbetixLink dongle's serial port
 * (loaded with LD_PRELOAD into the control's process).
 *
 * The dongle stand-in is a pseudo-terminal, and a pty has no modem lines: the
 * TIOCMGET / TIOCMSET ioctls that Mono's SerialPort uses to set DTR fail there
 * with ENOTTY. Where they do, this library keeps the lines itself and succeeds,
 * and whenever DTR changes it appends the new level ("0" or "1", a line each) to
 * the file named by GARRERA_DTR_FILE, where the dongle stand-in reads it: no
 * edge is lost, however quickly the levels follow each other.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <fcntl.h>
#include <stdarg.h>
#include <stdlib.h>
#include <sys/ioctl.h>
#include <unistd.h>

static int lines;

static void write_dtr(int high)
{
    const char *path = getenv("GARRERA_DTR_FILE");
    if (path == NULL || *path == '\0')
        return;
    int fd = open(path, O_WRONLY | O_CREAT | O_APPEND, 0644);
    if (fd < 0)
        return;
    if (write(fd, high ? "1\n" : "0\n", 2) != 2) {
        /* the dongle stand-in will not see this edge */
    }
    close(fd);
}

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list ap;
    va_start(ap, request);
    void *arg = va_arg(ap, void *);
    va_end(ap);

    if (real_ioctl == NULL)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    int saved = errno;
    int r = real_ioctl(fd, request, arg);
    if (r != -1 || errno != ENOTTY || (request != TIOCMGET && request != TIOCMSET))
        return r;

    if (request == TIOCMGET) {
        *(int *)arg = lines;
    } else {
        int old = lines;
        lines = *(int *)arg;
        if ((old ^ lines) & TIOCM_DTR)
            write_dtr((lines & TIOCM_DTR) != 0);
    }
    errno = saved;
    return 0;
}
