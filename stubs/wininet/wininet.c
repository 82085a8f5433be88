/*
 * Stand-in for Windows' wininet.dll, for running CoverGrabber under Mono.
 * It holds only the one function that the library calls,
 * InternetGetConnectedState, and does the real check: the machine counts as
 * connected when one of its network interfaces is up and running.
 */
#include <ifaddrs.h>
#include <net/if.h>
#include <stddef.h>

#define INTERNET_CONNECTION_LAN 0x2
#define INTERNET_CONNECTION_CONFIGURED 0x40

/*
 * Returns 1 with the LAN and configured flags in *flags when an interface
 * (loopback included) is up and running, else 0.
 */
int InternetGetConnectedState(int *flags, int reserved)
{
    struct ifaddrs *list;
    struct ifaddrs *ifa;
    int connected = 0;

    (void)reserved;

    if (getifaddrs(&list) != 0)
    {
        return 0;
    }

    for (ifa = list; ifa != NULL; ifa = ifa->ifa_next)
    {
        if ((ifa->ifa_flags & IFF_UP) && (ifa->ifa_flags & IFF_RUNNING))
        {
            connected = 1;
            break;
        }
    }

    freeifaddrs(list);

    if (flags != NULL)
    {
        *flags = connected ? INTERNET_CONNECTION_LAN | INTERNET_CONNECTION_CONFIGURED : 0;
    }

    return connected;
}
