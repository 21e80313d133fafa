/*
 * Stand-in for a serial port's modem-control lines (DTR/RTS), for runs and tests that use a
 * pty pair from socat as the serial display. A pty has no such lines, so the kernel refuses
 * TIOCMBIS, TIOCMBIC, TIOCMSET and TIOCMGET, and Mono's SerialPort then refuses to open it.
 * Loaded with LD_PRELOAD, this wraps ioctl and answers those four requests with success when
 * the real call fails; every other request goes to the real ioctl unchanged.
 * Build: gcc -shared -fPIC -o libioctlpty.so ioctlpty.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int iFd, unsigned long iRequest, ...)
{
    static int (*pReal)(int, unsigned long, ...) = 0;
    va_list pArgs;
    void *pArgument;
    int iResult;

    va_start(pArgs, iRequest);
    pArgument = va_arg(pArgs, void *);
    va_end(pArgs);

    if (!pReal)
        pReal = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    iResult = pReal(iFd, iRequest, pArgument);
    if (iResult != 0 && (iRequest == TIOCMBIS || iRequest == TIOCMBIC || iRequest == TIOCMSET || iRequest == TIOCMGET))
    {
        if (iRequest == TIOCMGET && pArgument)
            *(int *)pArgument = 0;
        return 0;
    }
    return iResult;
}
