/*
 * Runs the built HardwareID.exe under mono and compares the code it echoes and writes with a code
 * rebuilt here from MD5 hashes. Each test gets its own temp folder, made in the constructor and
 * deleted with its contents in Dispose. Bytes appended to a copy of the executable turn sources
 * on. One test calls HardwareFingerprint.ComputeMd5 directly and checks it against the framework
 * MD5.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using Fingerprinting;
using Xunit;

namespace HardwareID.Tests
{
    public class HardwareIdTests : IDisposable
    {
        private static readonly string BuiltExe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "HardwareID.exe");
        private static readonly string Format = h.u.eq(134);
        private static readonly string Separator = h.u.eq(142);
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public HardwareIdTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private static byte[] Md5(string value)
        {
            using (MD5 md5 = MD5.Create())
            {
                // The text is hashed as UTF-16 bytes (Encoding.Unicode); any other encoding gives
                // a different expected code.
                return md5.ComputeHash(Encoding.Unicode.GetBytes(value));
            }
        }

        private static string Group(byte[] hash, int first, int second)
        {
            // Group(h, 3, 11) yields h[3] then h[11], each formatted with Format, followed by
            // Separator.
            return hash[first].ToString(Format) + hash[second].ToString(Format) + Separator;
        }

        // BuildFingerprint's rules; WMI gives empty values under Mono.
        private static string ExpectedCode(bool os, bool processor, bool system, bool device, string processorValue = "")
        {
            // A disabled source hashes the text built so far, so each fallback group depends on
            // every group before it and these four lines must stay in this order.
            string text = os ? Group(Md5(""), 3, 11) : h.u.eq(148);
            text += processor ? Group(Md5(processorValue), 3, 11) : Group(Md5(text), 15, 7);
            text += system ? Group(Md5(string.Concat("", Separator, "", Separator, "")), 3, 11) : Group(Md5(text), 2, 14);
            text += device ? Group(Md5(""), 3, 11) : Group(Md5(text), 1, 9);
            byte[] final = Md5(text);
            // The last two bytes are bytes 1 and 9 of the MD5 of the full four-group text.
            return text + final[1].ToString(Format) + final[9].ToString(Format);
        }

        private static string Run(string exe, params string[] args)
        {
            // Every argument is quoted, so paths with spaces and the empty final argument each
            // reach the program as one argument.
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            using (Process process = Process.Start(info))
            {
                // Output is read to the end before WaitForExit, so a full pipe cannot leave the
                // child blocked.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
                return output;
            }
        }

        private string CopyWithSwitches(params byte[] switches)
        {
            // The copy sits in the test folder, so appending to it leaves the built executable
            // unchanged.
            string exe = Path.Combine(_folder, "HardwareID.exe");
            File.Copy(BuiltExe, exe);
            using (FileStream stream = new FileStream(exe, FileMode.Append))
            {
                // One byte per source, in the order os, processor, system, device, the same order
                // as ExpectedCode's flags.
                stream.Write(switches, 0, switches.Length);
            }
            return exe;
        }

        [Fact]
        public void AsBuiltWritesAndEchoesTheFallbackCodeToTheLastPath()
        {
            string first = Path.Combine(_folder, "first.txt");
            string last = Path.Combine(_folder, "last.txt");

            string echoed = Run(BuiltExe, first, last, "");

            Assert.Equal(ExpectedCode(false, false, false, false), echoed);
            Assert.Equal(echoed, File.ReadAllText(last));
            // Only the last path is written; the first path is never created.
            Assert.False(File.Exists(first));
        }

        [Fact]
        public void EnabledSwitchesHashTheirSourcesAndTheOthersFallBack()
        {
            string output = Path.Combine(_folder, "code.txt");

            string echoed = Run(CopyWithSwitches(1, 0, 1, 0), output, "");

            Assert.Equal(ExpectedCode(true, false, true, false), echoed);
            Assert.Equal(echoed, File.ReadAllText(output));
        }

        [Fact]
        public void ProcessorGroupFollowsTheFirstNetworkAdapter()
        {
            string exe = CopyWithSwitches(0, 1, 0, 0);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libiphlpapi.so"), Path.Combine(_folder, "libiphlpapi.so"));
            NetworkInterface adapter = NetworkInterface.GetAllNetworkInterfaces()
                .FirstOrDefault(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
            // The expected processor value is the MAC bytes of the first non-loopback adapter,
            // joined with Format, or empty when there is no such adapter.
            string address = adapter == null ? "" : string.Concat(adapter.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString(Format)));

            string echoed = Run(exe, Path.Combine(_folder, "code.txt"), "");

            Assert.Equal(ExpectedCode(false, true, false, false, address), echoed);
        }

        [Fact]
        public void ComputeMd5AgreesWithTheFrameworkAtThePaddingEdges()
        {
            using (MD5 md5 = MD5.Create())
            {
                // At 55 bytes the 0x80 marker and the 8-byte length still fit one 64-byte block;
                // at 56 they need a second block, so both sides of the padding edge are covered.
                foreach (int length in new[] { 0, 55, 56, 64, 120 })
                {
                    byte[] input = Enumerable.Range(0, length).Select(i => (byte)(i * 7 + 1)).ToArray();
                    Assert.Equal(md5.ComputeHash(input), HardwareFingerprint.ComputeMd5(input));
                }
            }
        }

        [Fact]
        public void AnUnwritablePathWritesAndEchoesNothing()
        {
            // The folder itself is given as the output path and cannot be written as a file; the
            // program still exits 0, prints nothing and creates nothing.
            Assert.Equal("", Run(BuiltExe, _folder, ""));
            Assert.Empty(Directory.GetFileSystemEntries(_folder));
        }
    }
}
