/*
 * Reads the hardware address of the first adapter that the Windows IP Helper API reports,
 * appending each byte's text form to a string, and returns an empty string if the call fails or
 * throws.
 */
using System;
using System.Runtime.InteropServices;
using App.NativeTypes;

namespace Network
{
    internal class MacAddressReader
    {
        [DllImport("iphlpapi.dll", EntryPoint = "GetAdaptersInfo", CharSet = CharSet.Ansi)]
        public static extern int GetAdaptersInfo(IntPtr buffer, ref long size);

        internal static string GetMacAddress()
        {
            string address = string.Empty;
            try
            {
                long size = Marshal.SizeOf(typeof(IpAdapterInfo));
                IntPtr buffer = Marshal.AllocHGlobal(new IntPtr(size));
                int result = GetAdaptersInfo(buffer, ref size);
                // 111 is ERROR_BUFFER_OVERFLOW, and the call then writes the needed byte count
                // into size, so the buffer is grown and the call made once more.
                if (result == 111)
                {
                    buffer = Marshal.ReAllocHGlobal(buffer, new IntPtr(size));
                    result = GetAdaptersInfo(buffer, ref size);
                }

                if (result == 0)
                {
                    // Only the first adapter record at the start of the buffer is read, and
                    // AddressLength limits how many Address bytes are used.
                    IpAdapterInfo info = (IpAdapterInfo)Marshal.PtrToStructure(buffer, typeof(IpAdapterInfo));
                    for (int index = 0; index < info.AddressLength; index++)
                    {
                        address += info.Address[index].ToString(h.u.eq(134));
                    }
                }

                Marshal.FreeHGlobal(buffer);
            }
            catch
            {
            }

            return address;
        }
    }
}
