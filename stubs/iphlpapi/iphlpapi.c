/*
 * Stand-in for Windows' GetAdaptersInfo (iphlpapi.dll), which Mono lacks. Built into
 * libiphlpapi.so beside HardwareID.exe, where Mono finds it for "iphlpapi.dll". It lists this
 * machine's network adapters (getifaddrs, packet-level addresses, loopback left out) as
 * IP_ADAPTER_INFO records linked by Next, with AdapterName, AddressLength, Address and Index
 * filled and the rest zero.
 */
#include <ifaddrs.h>
#include <net/if.h>
#include <netpacket/packet.h>
#include <stdint.h>
#include <string.h>
#include <sys/socket.h>

#define ERROR_BUFFER_OVERFLOW 111
#define ERROR_NO_DATA 232

typedef struct ip_addr_string {
    struct ip_addr_string *Next;
    char IpAddress[16];
    char IpMask[16];
    uint32_t Context;
} ip_addr_string;

typedef struct ip_adapter_info {
    struct ip_adapter_info *Next;
    uint32_t ComboIndex;
    char AdapterName[260];
    char Description[132];
    uint32_t AddressLength;
    unsigned char Address[8];
    uint32_t Index;
    uint32_t Type;
    uint32_t DhcpEnabled;
    ip_addr_string *CurrentIpAddress;
    ip_addr_string IpAddressList;
    ip_addr_string GatewayList;
    ip_addr_string DhcpServer;
    int32_t HaveWins;
    ip_addr_string PrimaryWinsServer;
    ip_addr_string SecondaryWinsServer;
    int64_t LeaseObtained;
    int64_t LeaseExpires;
} ip_adapter_info;

static int is_adapter(const struct ifaddrs *entry)
{
    return entry->ifa_addr != NULL && entry->ifa_addr->sa_family == AF_PACKET
        && !(entry->ifa_flags & IFF_LOOPBACK);
}

uint32_t GetAdaptersInfo(ip_adapter_info *buffer, uint32_t *size)
{
    struct ifaddrs *list, *entry;
    uint32_t count = 0, needed;
    ip_adapter_info *record = buffer;

    if (getifaddrs(&list) != 0)
        return ERROR_NO_DATA;
    for (entry = list; entry != NULL; entry = entry->ifa_next)
        count += is_adapter(entry);
    needed = count * sizeof(ip_adapter_info);
    if (count == 0 || *size < needed) {
        freeifaddrs(list);
        if (count == 0)
            return ERROR_NO_DATA;
        *size = needed;
        return ERROR_BUFFER_OVERFLOW;
    }

    memset(buffer, 0, needed);
    for (entry = list; entry != NULL; entry = entry->ifa_next) {
        const struct sockaddr_ll *link = (const struct sockaddr_ll *)entry->ifa_addr;
        if (!is_adapter(entry))
            continue;
        strncpy(record->AdapterName, entry->ifa_name, sizeof(record->AdapterName) - 1);
        record->AddressLength = link->sll_halen < 8 ? link->sll_halen : 8;
        memcpy(record->Address, link->sll_addr, record->AddressLength);
        record->Index = (uint32_t)link->sll_ifindex;
        record->Next = --count > 0 ? record + 1 : NULL;
        record++;
    }
    freeifaddrs(list);
    return 0;
}
