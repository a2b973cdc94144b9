/* Stand-in for Windows' wininet.dll under Mono: InternetGetConnectedState, the one
   function InternetConnection.ConnectMain calls. Mapped by BelteVex.dll.config (dllmap).
   Reports whether a network interface is up and running. The vendor's cloud here is
   the stand-in server on 127.0.0.1, so the loopback interface counts as a connection. */
#include <ifaddrs.h>
#include <net/if.h>
#include <stddef.h>

#define INTERNET_CONNECTION_LAN 0x02

int InternetGetConnectedState(int *lpdwFlags, int dwReserved)
{
    struct ifaddrs *list, *ifa;
    int up = 0;

    (void)dwReserved;
    *lpdwFlags = 0;
    if (getifaddrs(&list) != 0)
        return 0;
    for (ifa = list; ifa != NULL; ifa = ifa->ifa_next)
        if ((ifa->ifa_flags & (IFF_UP | IFF_RUNNING)) == (IFF_UP | IFF_RUNNING))
            up = 1;
    freeifaddrs(list);
    if (up)
        *lpdwFlags = INTERNET_CONNECTION_LAN;
    return up;
}
