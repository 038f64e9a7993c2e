/*
 * Declares managed copies of the adapter and address records that GetAdaptersInfo writes, so a
 * native buffer can be read as structs by marshalling. Each IpAdapterInfo links to the next
 * adapter through Next, and each AddressStringRecord links to the next address in its list the
 * same way.
 */
using System;
using System.Runtime.InteropServices;
using FixedStrings;

namespace App.NativeTypes
{
    /// <summary>
    /// The IP_ADAPTER_INFO record that GetAdaptersInfo writes, in its sequential layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal struct IpAdapterInfo
    {
        /// <summary>
        /// Pointer to the next adapter record in the native chain; zero ends the chain.
        /// </summary>
        public IntPtr Next;
        public uint ComboIndex;
        /// <summary>
        /// The SizeConst values and the field order must match the native layout, or every later
        /// field lands at a wrong offset.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string AdapterName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 132)]
        public string Description;
        public uint AddressLength;
        /// <summary>
        /// Always 8 bytes; only the first AddressLength bytes hold the hardware address.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] Address;
        public uint Index;
        public uint Type;
        public uint DhcpEnabled;
        public IntPtr CurrentIpAddress;
        public AddressStringRecord IpAddressList;
        public AddressStringRecord GatewayList;
        public AddressStringRecord DhcpServer;
        public int HaveWins;
        public AddressStringRecord PrimaryWinsServer;
        public AddressStringRecord SecondaryWinsServer;
        public long LeaseObtained;
        public long LeaseExpires;
    }

    /// <summary>The IP_ADDR_STRING entry of an adapter record.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct AddressStringRecord
    {
        public IntPtr Next;
        public FixedStringBuffer IpAddress;
        public FixedStringBuffer IpMask;
        public uint Context;
    }
}
