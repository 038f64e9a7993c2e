/*
 * Produces a machine fingerprint string: it reads values from WMI and a network adapter address,
 * hashes each with an MD5 routine written out here, and keeps two bytes of each hash as a segment.
 * Main reads four option bytes from the end of its own executable to choose which of the four
 * sources take part. It builds the string with BuildFingerprint, writes it to a file and the
 * console, and may show a message box. Each source getter caches its result in a static value plus
 * a loaded flag, so the system is queried once per process and failures are cached as empty
 * strings. The static constructor fills SineTable and resets every cache before any of this runs.
 */
using System;
using System.Collections;
using System.IO;
using System.Management;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using App.Bootstrap;
using Network;

namespace Fingerprinting
{
    /// <summary>
    /// Everything except the constructor is static, so the cached source values are shared
    /// process-wide. Nothing in this class clears them after the static constructor.
    /// </summary>
    internal class HardwareFingerprint
    {
        /// <summary>
        /// The 64 MD5 step constants, indexed by step - 1 in the four round functions, so steps 1
        /// to 64 map to slots 0 to 63. It is filled once in the static constructor.
        /// </summary>
        private static uint[] SineTable;
        /// <summary>
        /// Each value field below is paired with the bool field after it. The bool records that a
        /// lookup was attempted, so an empty value can still be a cached result rather than a
        /// reason to query again.
        /// </summary>
        private static string _deviceId;
        private static bool _deviceIdLoaded;
        private static string _osValue;
        private static bool _osValueLoaded;
        private static string _processorId;
        private static bool _processorIdLoaded;
        private static string _systemValues;
        private static bool _systemValuesLoaded;
        private static string _firstSystemValue;
        private static bool _firstSystemValueLoaded;
        private static string _secondSystemValue;
        private static bool _secondSystemValueLoaded;
        private static string _thirdSystemValue;
        private static bool _thirdSystemValueLoaded;

        #region MD5

        /// <summary>
        /// Computes the MD5 digest of input: it pads the message, runs 64 steps per 64-byte block
        /// over the four chaining words, then writes the words out in order. BuildFingerprint feeds
        /// it UTF-16 text and reads single bytes of the 16-byte result.
        /// </summary>
        internal static byte[] ComputeMd5(byte[] input)
        {
            uint[] words = new uint[16];

            // Works out how many padding bits bring the bit length to 448 modulo 512. For a 3-byte
            // input, 24 % 512 = 24, so padBits = 424; for a 56-byte input it is 0, which forces a
            // whole extra 512-bit block below.
            int padBits = 448 - input.Length * 8 % 512;
            uint padding = (uint)((padBits + 512) % 512);
            if (padding == 0u)
            {
                padding = 512u;
            }
            // The total is the input plus padding plus 8 length bytes, always a multiple of 64.
            // Examples: 3 bytes gives 3 + 53 + 8 = 64, 55 bytes gives 55 + 1 + 8 = 64, and 56
            // bytes gives 56 + 64 + 8 = 128.
            uint size = (uint)(input.Length + (long)(padding / 8u) + 8L);
            ulong bitLength = (ulong)input.Length * 8uL;

            byte[] buffer = new byte[size];
            for (int i = 0; i < input.Length; i++)
            {
                buffer[i] = input[i];
            }
            // Sets the single 1 bit that starts the padding. Padding is at least 8 bits, so
            // input.Length is always a valid index here.
            buffer[input.Length] |= 128;
            // Stores the original bit length little-endian in the last 8 bytes. When i = 8,
            // buffer[size - 8] gets the lowest byte; when i = 1, buffer[size - 1] gets the
            // highest.
            for (int i = 8; i > 0; i--)
            {
                buffer[size - i] = (byte)(bitLength >> (8 - i) * 8 & 255uL);
            }

            // Counts the buffer's 32-bit words; dividing by 16 below gives the number of 64-byte
            // blocks.
            uint wordCount = (uint)(buffer.Length * 8) / 32u;
            uint a = 1732584193u;
            uint b = 4023233417u;
            uint c = 2562383102u;
            uint d = 271733878u;

            // Processes each 64-byte block in turn. The chaining values a to d carry over from one
            // block to the next.
            for (uint block = 0u; block < wordCount / 16u; block++)
            {
                uint offset = block << 6;
                // Loads the block's 16 words little-endian, for j = 0, 4, ..., 60. Byte j becomes
                // the low byte of words[j >> 2], and byte j + 3 becomes the high byte.
                for (uint j = 0u; j < 61u; j += 4u)
                {
                    words[j >> 2] = (uint)buffer[offset + (j + 3u)] << 24 | (uint)buffer[offset + (j + 2u)] << 16 | (uint)buffer[offset + (j + 1u)] << 8 | buffer[offset + j];
                }

                // The chaining values are kept so the block's result can be added back at the end
                // of the block.
                uint savedA = a;
                uint savedB = b;
                uint savedC = c;
                uint savedD = d;

                // First round of 16 steps, which read words 0 to 15 in order. The arguments rotate
                // through a, d, c, b, so each call updates the register passed by ref. Shifts
                // cycle 7, 12, 17, 22.
                RoundF(ref a, b, c, d, 0u, 7, 1u, words);
                RoundF(ref d, a, b, c, 1u, 12, 2u, words);
                RoundF(ref c, d, a, b, 2u, 17, 3u, words);
                RoundF(ref b, c, d, a, 3u, 22, 4u, words);
                RoundF(ref a, b, c, d, 4u, 7, 5u, words);
                RoundF(ref d, a, b, c, 5u, 12, 6u, words);
                RoundF(ref c, d, a, b, 6u, 17, 7u, words);
                RoundF(ref b, c, d, a, 7u, 22, 8u, words);
                RoundF(ref a, b, c, d, 8u, 7, 9u, words);
                RoundF(ref d, a, b, c, 9u, 12, 10u, words);
                RoundF(ref c, d, a, b, 10u, 17, 11u, words);
                RoundF(ref b, c, d, a, 11u, 22, 12u, words);
                RoundF(ref a, b, c, d, 12u, 7, 13u, words);
                RoundF(ref d, a, b, c, 13u, 12, 14u, words);
                RoundF(ref c, d, a, b, 14u, 17, 15u, words);
                RoundF(ref b, c, d, a, 15u, 22, 16u, words);

                // Second round: the word index starts at 1 and steps by 5 modulo 16. Shifts cycle
                // 5, 9, 14, 20.
                RoundG(ref a, b, c, d, 1u, 5, 17u, words);
                RoundG(ref d, a, b, c, 6u, 9, 18u, words);
                RoundG(ref c, d, a, b, 11u, 14, 19u, words);
                RoundG(ref b, c, d, a, 0u, 20, 20u, words);
                RoundG(ref a, b, c, d, 5u, 5, 21u, words);
                RoundG(ref d, a, b, c, 10u, 9, 22u, words);
                RoundG(ref c, d, a, b, 15u, 14, 23u, words);
                RoundG(ref b, c, d, a, 4u, 20, 24u, words);
                RoundG(ref a, b, c, d, 9u, 5, 25u, words);
                RoundG(ref d, a, b, c, 14u, 9, 26u, words);
                RoundG(ref c, d, a, b, 3u, 14, 27u, words);
                RoundG(ref b, c, d, a, 8u, 20, 28u, words);
                RoundG(ref a, b, c, d, 13u, 5, 29u, words);
                RoundG(ref d, a, b, c, 2u, 9, 30u, words);
                RoundG(ref c, d, a, b, 7u, 14, 31u, words);
                RoundG(ref b, c, d, a, 12u, 20, 32u, words);

                // Third round: the word index starts at 5 and steps by 3 modulo 16. Shifts cycle
                // 4, 11, 16, 23.
                RoundH(ref a, b, c, d, 5u, 4, 33u, words);
                RoundH(ref d, a, b, c, 8u, 11, 34u, words);
                RoundH(ref c, d, a, b, 11u, 16, 35u, words);
                RoundH(ref b, c, d, a, 14u, 23, 36u, words);
                RoundH(ref a, b, c, d, 1u, 4, 37u, words);
                RoundH(ref d, a, b, c, 4u, 11, 38u, words);
                RoundH(ref c, d, a, b, 7u, 16, 39u, words);
                RoundH(ref b, c, d, a, 10u, 23, 40u, words);
                RoundH(ref a, b, c, d, 13u, 4, 41u, words);
                RoundH(ref d, a, b, c, 0u, 11, 42u, words);
                RoundH(ref c, d, a, b, 3u, 16, 43u, words);
                RoundH(ref b, c, d, a, 6u, 23, 44u, words);
                RoundH(ref a, b, c, d, 9u, 4, 45u, words);
                RoundH(ref d, a, b, c, 12u, 11, 46u, words);
                RoundH(ref c, d, a, b, 15u, 16, 47u, words);
                RoundH(ref b, c, d, a, 2u, 23, 48u, words);

                // Fourth round: the word index starts at 0 and steps by 7 modulo 16. Shifts cycle
                // 6, 10, 15, 21.
                RoundI(ref a, b, c, d, 0u, 6, 49u, words);
                RoundI(ref d, a, b, c, 7u, 10, 50u, words);
                RoundI(ref c, d, a, b, 14u, 15, 51u, words);
                RoundI(ref b, c, d, a, 5u, 21, 52u, words);
                RoundI(ref a, b, c, d, 12u, 6, 53u, words);
                RoundI(ref d, a, b, c, 3u, 10, 54u, words);
                RoundI(ref c, d, a, b, 10u, 15, 55u, words);
                RoundI(ref b, c, d, a, 1u, 21, 56u, words);
                RoundI(ref a, b, c, d, 8u, 6, 57u, words);
                RoundI(ref d, a, b, c, 15u, 10, 58u, words);
                RoundI(ref c, d, a, b, 6u, 15, 59u, words);
                RoundI(ref b, c, d, a, 13u, 21, 60u, words);
                RoundI(ref a, b, c, d, 4u, 6, 61u, words);
                RoundI(ref d, a, b, c, 11u, 10, 62u, words);
                RoundI(ref c, d, a, b, 2u, 15, 63u, words);
                RoundI(ref b, c, d, a, 9u, 21, 64u, words);

                // Adds the saved values back, with wraparound in uint arithmetic, to finish the
                // block.
                a += savedA;
                b += savedB;
                c += savedC;
                d += savedD;
            }

            // BitConverter writes each word in the host's byte order. On a little-endian host, a's
            // low byte becomes result[0].
            byte[] result = new byte[16];
            Array.Copy(BitConverter.GetBytes(a), 0, result, 0, 4);
            Array.Copy(BitConverter.GetBytes(b), 0, result, 4, 4);
            Array.Copy(BitConverter.GetBytes(c), 0, result, 8, 4);
            Array.Copy(BitConverter.GetBytes(d), 0, result, 12, 4);
            return result;
        }

        #region Functions

        /// <summary>
        /// One first-round step. The selector (b &amp; c | ~b &amp; d) takes c where b has a 1 bit
        /// and d elsewhere. The sum with the word and the constant is rotated and then added to b.
        /// </summary>
        private static void RoundF(ref uint a, uint b, uint c, uint d, uint index, ushort shift, uint step, uint[] words)
        {
            a = b + RotateLeft(a + (b & c | ~b & d) + words[index] + SineTable[step - 1u], shift);
        }

        /// <summary>
        /// One second-round step. The selector takes b where d has a 1 bit and c elsewhere.
        /// </summary>
        private static void RoundG(ref uint a, uint b, uint c, uint d, uint index, ushort shift, uint step, uint[] words)
        {
            a = b + RotateLeft(a + (b & d | c & ~d) + words[index] + SineTable[step - 1u], shift);
        }

        /// <summary>
        /// One third-round step, which uses the XOR of all three other registers.
        /// </summary>
        private static void RoundH(ref uint a, uint b, uint c, uint d, uint index, ushort shift, uint step, uint[] words)
        {
            a = b + RotateLeft(a + (b ^ c ^ d) + words[index] + SineTable[step - 1u], shift);
        }

        /// <summary>
        /// One fourth-round step, which uses c ^ (b | ~d).
        /// </summary>
        private static void RoundI(ref uint a, uint b, uint c, uint d, uint index, ushort shift, uint step, uint[] words)
        {
            a = b + RotateLeft(a + (c ^ (b | ~d)) + words[index] + SineTable[step - 1u], shift);
        }

        /// <summary>
        /// A 32-bit left rotation. The callers only pass shifts from 4 to 23, so neither shift
        /// count is 0 or 32.
        /// </summary>
        private static uint RotateLeft(uint value, ushort shift)
        {
            return value >> 32 - shift | value << shift;
        }

        #endregion Functions

        #endregion

        [STAThread]
        private static void Main(string[] args)
        {
            // Every source is enabled unless the executable's trailing bytes say otherwise.
            bool includeOs = true;
            bool includeProcessor = true;
            bool includeSystem = true;
            bool includeDevice = true;
            try
            {
                // Reads the whole running executable so that its last four bytes can act as option
                // flags.
                FileStream fileStream = new FileStream(Application.ExecutablePath, FileMode.Open, FileAccess.Read);
                byte[] fileBytes = new byte[fileStream.Length];
                fileStream.Read(fileBytes, 0, Convert.ToInt32(fileStream.Length));
                fileStream.Close();
                // The byte at Length - 4 controls the OS source, Length - 3 the processor source,
                // Length - 2 the system source, and Length - 1 the device source. A flag is on
                // only when its byte is exactly 1. If the file cannot be read, all four flags stay
                // true.
                includeOs = fileBytes[fileBytes.Length - 1 - 3] == 1;
                includeProcessor = fileBytes[fileBytes.Length - 1 - 2] == 1;
                includeSystem = fileBytes[fileBytes.Length - 1 - 1] == 1;
                includeDevice = fileBytes[fileBytes.Length - 1] == 1;
            }
            catch
            {
            }
            bool quiet = false;
            // The default output path is the executable's directory joined with h.u.eq(0).
            string path = Path.GetDirectoryName(Application.ExecutablePath) + h.u.eq(0);
            // An argument equal to h.u.eq(34) or h.u.eq(42) turns on quiet mode. Any other
            // argument replaces the output path, so the last such argument wins.
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == h.u.eq(34))
                {
                    quiet = true;
                }
                else if (args[i] == h.u.eq(42))
                {
                    quiet = true;
                }
                else
                {
                    path = args[i];
                }
            }
            // The fingerprint is built before the output file is opened, so a failed write does
            // not stop the hardware queries.
            string code = BuildFingerprint(includeOs, includeProcessor, includeSystem, includeDevice);
            try
            {
                // FileMode.Create overwrites an existing file. The same text also goes to the
                // console, and any I/O error is swallowed.
                FileStream outputStream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite);
                StreamWriter streamWriter = new StreamWriter(outputStream);
                streamWriter.Write(code);
                Console.Write(code);
                streamWriter.Close();
            }
            catch
            {
            }
            try
            {
                // Unless quiet mode is on, the message box shows h.u.eq(58) and the output path.
                // It is shown whether or not the write above succeeded.
                if (!quiet)
                {
                    MessageBox.Show(h.u.eq(58) + Environment.NewLine + path, h.u.eq(108), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
            catch
            {
            }
        }

        #region Hwid
        /// <summary>
        /// Builds four segments, each made of two hash bytes formatted with h.u.eq(134) and
        /// followed by h.u.eq(142), then appends two bytes of a hash of the whole string. When a
        /// source is disabled, its segment is derived from a hash of the text built so far, so the
        /// result still depends on every earlier segment. The order of the four blocks therefore
        /// matters.
        /// </summary>
        internal static string BuildFingerprint(bool includeOs, bool includeProcessor, bool includeSystem, bool includeDevice)
        {
            string text = "";
            // This sets a process-wide static setting; no RSA object is created in this method.
            RSACryptoServiceProvider.UseMachineKeyStore = true;
            if (includeOs)
            {
                // Encoding.Unicode gives UTF-16 little-endian bytes, so the same source string
                // always hashes to the same digest. Bytes 3 and 11 of that digest make the
                // segment.
                byte[] osHash = ComputeMd5(Encoding.Unicode.GetBytes(GetOsValue()));
                text += osHash[3].ToString(h.u.eq(134));
                text = text + osHash[11].ToString(h.u.eq(134)) + h.u.eq(142);
            }
            else
            {
                // With the OS source off, text starts from the fixed h.u.eq(148), because nothing
                // has been built yet to hash.
                text = h.u.eq(148);
            }
            if (includeProcessor)
            {
                byte[] processorHash = ComputeMd5(Encoding.Unicode.GetBytes(GetProcessorId()));
                text += processorHash[3].ToString(h.u.eq(134));
                text = text + processorHash[11].ToString(h.u.eq(134)) + h.u.eq(142);
            }
            else
            {
                // With the processor source off, the segment comes from bytes 15 and 7 of the hash
                // of the text so far. The system and device fallbacks below each use a different
                // byte pair.
                byte[] textHash = ComputeMd5(Encoding.Unicode.GetBytes(text));
                text += textHash[15].ToString(h.u.eq(134));
                text = text + textHash[7].ToString(h.u.eq(134)) + h.u.eq(142);
            }
            if (includeSystem)
            {
                byte[] systemHash = ComputeMd5(Encoding.Unicode.GetBytes(GetSystemValues()));
                text += systemHash[3].ToString(h.u.eq(134));
                text = text + systemHash[11].ToString(h.u.eq(134)) + h.u.eq(142);
            }
            else
            {
                byte[] textHash = ComputeMd5(Encoding.Unicode.GetBytes(text));
                text += textHash[2].ToString(h.u.eq(134));
                text = text + textHash[14].ToString(h.u.eq(134)) + h.u.eq(142);
            }
            if (includeDevice)
            {
                byte[] deviceHash = ComputeMd5(Encoding.Unicode.GetBytes(GetDeviceId()));
                text += deviceHash[3].ToString(h.u.eq(134));
                text = text + deviceHash[11].ToString(h.u.eq(134)) + h.u.eq(142);
            }
            else
            {
                byte[] textHash = ComputeMd5(Encoding.Unicode.GetBytes(text));
                text += textHash[1].ToString(h.u.eq(134));
                text = text + textHash[9].ToString(h.u.eq(134)) + h.u.eq(142);
            }
            // The last two bytes come from hashing the complete four-segment string. No separator
            // is appended after them, so they close the result.
            byte[] finalHash = ComputeMd5(Encoding.Unicode.GetBytes(text));
            text += finalHash[1].ToString(h.u.eq(134));
            text += finalHash[9].ToString(h.u.eq(134));
            return text;
        }

        /// <summary>
        /// Returns the first suitable value from the h.u.eq(162) query. If there is none, it looks
        /// up the keys saved from skipped objects in the h.u.eq(380) query. If both fail, it
        /// returns an empty string.
        /// </summary>
        private static string GetDeviceId()
        {
            if (_deviceIdLoaded)
            {
                return _deviceId;
            }
            // The flag is set before querying, so an exception or a miss caches the empty value
            // from the static constructor and the query is not repeated.
            _deviceIdLoaded = true;
            try
            {
                ArrayList savedKeys = new ArrayList();
                ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher(h.u.eq(162));
                foreach (ManagementObject managementObject in managementObjectSearcher.Get())
                {
                    // Objects lacking property h.u.eq(224) are skipped, because that property is
                    // the key saved for the second pass.
                    if (managementObject[h.u.eq(224)] == null)
                    {
                        continue;
                    }
                    if (managementObject[h.u.eq(244)] == null)
                    {
                        continue;
                    }
                    // Objects whose h.u.eq(244) value matches either excluded string are skipped,
                    // as are objects whose h.u.eq(296) value equals h.u.eq(318).
                    if (managementObject[h.u.eq(244)].ToString() == h.u.eq(274) || managementObject[h.u.eq(244)].ToString() == h.u.eq(284))
                    {
                        continue;
                    }
                    bool included = true;
                    if (managementObject[h.u.eq(296)] != null && managementObject[h.u.eq(296)].ToString() == h.u.eq(318))
                    {
                        included = false;
                    }
                    if (!included)
                    {
                        continue;
                    }
                    object value = managementObject[h.u.eq(352)];
                    // A blank value, or one starting with character code 31, is not used. The
                    // object's h.u.eq(224) key is saved instead, and the loop moves on to the next
                    // object.
                    if (value == null || value.ToString().Trim() == string.Empty || value.ToString()[0] == Convert.ToChar(31))
                    {
                        savedKeys.Add(managementObject[h.u.eq(224)].ToString());
                        continue;
                    }
                    _deviceId = value.ToString().Trim();
                    return _deviceId;
                }
                // The second pass runs only when no object in the first query had a usable
                // h.u.eq(352) value.
                managementObjectSearcher = new ManagementObjectSearcher(h.u.eq(380));
                ManagementObjectCollection managementObjectCollection = managementObjectSearcher.Get();
                // Saved keys are tried in the order they were found. Each key rescans the whole
                // collection for an object whose h.u.eq(450) matches.
                foreach (string item in savedKeys)
                {
                    foreach (ManagementObject managementObject2 in managementObjectCollection)
                    {
                        if (managementObject2[h.u.eq(450)] == null)
                        {
                            continue;
                        }
                        string key = managementObject2[h.u.eq(450)].ToString();
                        if (key != item)
                        {
                            continue;
                        }
                        if (managementObject2[h.u.eq(352)] == null)
                        {
                            continue;
                        }
                        object value = managementObject2[h.u.eq(352)];
                        // Here the value is not trimmed before the empty check. An unusable value
                        // ends the search for this key and moves to the next saved key.
                        if (value == null || value.ToString() == string.Empty || value.ToString()[0] == Convert.ToChar(31))
                        {
                            break;
                        }
                        // The value is trimmed and every occurrence of h.u.eq(460) is removed.
                        _deviceId = value.ToString().Trim().Replace(h.u.eq(460), "");
                        return _deviceId;
                    }
                }
            }
            catch
            {
                _deviceId = "";
            }
            // Reached on a miss or after an exception; _deviceId is still empty in both cases.
            return "";
        }

        /// <summary>
        /// Returns the first non-empty h.u.eq(500) property among instances of h.u.eq(466). If an
        /// instance throws while being read, for example because the value is null, that instance
        /// is skipped.
        /// </summary>
        private static string GetOsValue()
        {
            if (!_osValueLoaded)
            {
                try
                {
                    string text = string.Empty;
                    ManagementClass managementClass = new ManagementClass(h.u.eq(466));
                    ManagementObjectCollection instances = managementClass.GetInstances();
                    foreach (ManagementObject managementObject in instances)
                    {
                        if (text == string.Empty)
                        {
                            try
                            {
                                text = managementObject.Properties[h.u.eq(500)].Value.ToString();
                                if (text.Length != 0)
                                {
                                    break;
                                }
                                text = string.Empty;
                            }
                            catch
                            {
                            }
                        }
                    }
                    _osValue = text;
                }
                catch
                {
                }
                // The loaded flag is set even after a failure, so a failed lookup is cached as the
                // empty string set by the static constructor.
                _osValueLoaded = true;
            }
            return _osValue;
        }

        /// <summary>
        /// Despite its name, this first uses MacAddressReader.GetMacAddress. It falls back to WMI
        /// only when that returns an empty string. If the call throws, the outer catch leaves the
        /// cached value empty.
        /// </summary>
        private static string GetProcessorId()
        {
            if (!_processorIdLoaded)
            {
                try
                {
                    string text = MacAddressReader.GetMacAddress();
                    if (text.Length == 0)
                    {
                        text = string.Empty;
                        ManagementClass managementClass = new ManagementClass(h.u.eq(526));
                        ManagementObjectCollection instances = managementClass.GetInstances();
                        foreach (ManagementObject managementObject in instances)
                        {
                            if (text != string.Empty)
                            {
                                break;
                            }
                            try
                            {
                                // An instance qualifies only when h.u.eq(596) is present and casts
                                // to true, and h.u.eq(618) is non-empty. A non-bool value makes
                                // the cast throw, and that instance is skipped.
                                if (managementObject[h.u.eq(596)] != null
                                    && (bool)managementObject[h.u.eq(596)]
                                    && managementObject[h.u.eq(618)] != null
                                    && managementObject[h.u.eq(618)].ToString().Length > 0)
                                {
                                    // The value is upper-cased and every h.u.eq(642) is removed,
                                    // so differently formatted forms of the same value give the
                                    // same string.
                                    text = managementObject[h.u.eq(618)].ToString().ToUpper();
                                    text = text.Replace(h.u.eq(642), "");
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                    // The loop stops at the first qualifying instance, because text is then no
                    // longer empty.
                    _processorId = text;
                }
                catch
                {
                }
                _processorIdLoaded = true;
            }
            return _processorId;
        }

        /// <summary>
        /// Joins the three system values with the same h.u.eq(142) separator that BuildFingerprint
        /// uses. The result is cached, and each part is also cached by its own getter.
        /// </summary>
        private static string GetSystemValues()
        {
            if (!_systemValuesLoaded)
            {
                try
                {
                    _systemValues = GetFirstSystemValue() + h.u.eq(142) + GetSecondSystemValue() + h.u.eq(142) + GetThirdSystemValue();
                }
                catch
                {
                }
                _systemValuesLoaded = true;
            }
            return _systemValues;
        }

        /// <summary>
        /// Runs QueryFirstSystemValue once per process and caches the result, including an empty
        /// one.
        /// </summary>
        private static string GetFirstSystemValue()
        {
            if (!_firstSystemValueLoaded)
            {
                _firstSystemValue = QueryFirstSystemValue();
                _firstSystemValueLoaded = true;
            }
            return _firstSystemValue;
        }

        /// <summary>
        /// Reads property h.u.eq(682) from the first instance of h.u.eq(648) where it is non-empty.
        /// It returns an empty string on a miss or an error.
        /// </summary>
        private static string QueryFirstSystemValue()
        {
            string result;
            try
            {
                string text = string.Empty;
                ManagementClass managementClass = new ManagementClass(h.u.eq(648));
                ManagementObjectCollection instances = managementClass.GetInstances();
                foreach (ManagementObject managementObject in instances)
                {
                    try
                    {
                        // The Properties indexer may throw for a missing property; the inner catch
                        // then skips that instance and keeps scanning.
                        if (managementObject.Properties[h.u.eq(682)] != null
                            && managementObject.Properties[h.u.eq(682)].Value != null
                            && text == string.Empty)
                        {
                            text = managementObject.Properties[h.u.eq(682)].Value.ToString();
                            if (text.Length != 0)
                            {
                                break;
                            }
                            text = string.Empty;
                        }
                    }
                    catch
                    {
                    }
                }
                if (text == string.Empty)
                {
                    text = "";
                }
                result = text;
            }
            catch
            {
                result = "";
            }
            return result;
        }

        /// <summary>
        /// Caches QuerySecondSystemValue in the same way as the first value.
        /// </summary>
        private static string GetSecondSystemValue()
        {
            if (!_secondSystemValueLoaded)
            {
                _secondSystemValue = QuerySecondSystemValue();
                _secondSystemValueLoaded = true;
            }
            return _secondSystemValue;
        }

        /// <summary>
        /// Same scan over h.u.eq(648) instances as QueryFirstSystemValue, but reading property
        /// h.u.eq(700). Each call runs its own WMI query.
        /// </summary>
        private static string QuerySecondSystemValue()
        {
            string result;
            try
            {
                string text = string.Empty;
                ManagementClass managementClass = new ManagementClass(h.u.eq(648));
                ManagementObjectCollection instances = managementClass.GetInstances();
                foreach (ManagementObject managementObject in instances)
                {
                    try
                    {
                        if (text == string.Empty
                            && managementObject.Properties[h.u.eq(700)] != null
                            && managementObject.Properties[h.u.eq(700)].Value != null)
                        {
                            text = managementObject.Properties[h.u.eq(700)].Value.ToString();
                            if (text.Length != 0)
                            {
                                break;
                            }
                            text = string.Empty;
                        }
                    }
                    catch
                    {
                    }
                }
                if (text == string.Empty)
                {
                    text = "";
                }
                result = text;
            }
            catch
            {
                result = "";
            }
            return result;
        }

        /// <summary>
        /// Caches QueryThirdSystemValue in the same way as the other two.
        /// </summary>
        private static string GetThirdSystemValue()
        {
            if (!_thirdSystemValueLoaded)
            {
                _thirdSystemValue = QueryThirdSystemValue();
                _thirdSystemValueLoaded = true;
            }
            return _thirdSystemValue;
        }

        /// <summary>
        /// Same scan again, reading property h.u.eq(352), the same property name GetDeviceId reads.
        /// </summary>
        private static string QueryThirdSystemValue()
        {
            string result;
            try
            {
                string text = string.Empty;
                ManagementClass managementClass = new ManagementClass(h.u.eq(648));
                ManagementObjectCollection instances = managementClass.GetInstances();
                foreach (ManagementObject managementObject in instances)
                {
                    try
                    {
                        if (text == string.Empty
                            && managementObject.Properties[h.u.eq(352)] != null
                            && managementObject.Properties[h.u.eq(352)].Value != null)
                        {
                            text = managementObject.Properties[h.u.eq(352)].Value.ToString();
                            if (text.Length != 0)
                            {
                                break;
                            }
                            text = string.Empty;
                        }
                    }
                    catch
                    {
                    }
                }
                if (text == string.Empty)
                {
                    text = "";
                }
                result = text;
            }
            catch
            {
                result = "";
            }
            return result;
        }
        #endregion

        #region Special Functions

        public HardwareFingerprint()
        {
            // Bootstrapper.Touch runs before the instance is built; this instance is never used by
            // the static members.
            Bootstrapper.Touch();
        }

        static HardwareFingerprint()
        {
            // Bootstrapper.Touch is called before SineTable or any cache field is set.
            Bootstrapper.Touch();
            SineTable = new uint[]
            {
            3614090360u,
            3905402710u,
            606105819u,
            3250441966u,
            4118548399u,
            1200080426u,
            2821735955u,
            4249261313u,
            1770035416u,
            2336552879u,
            4294925233u,
            2304563134u,
            1804603682u,
            4254626195u,
            2792965006u,
            1236535329u,
            4129170786u,
            3225465664u,
            643717713u,
            3921069994u,
            3593408605u,
            38016083u,
            3634488961u,
            3889429448u,
            568446438u,
            3275163606u,
            4107603335u,
            1163531501u,
            2850285829u,
            4243563512u,
            1735328473u,
            2368359562u,
            4294588738u,
            2272392833u,
            1839030562u,
            4259657740u,
            2763975236u,
            1272893353u,
            4139469664u,
            3200236656u,
            681279174u,
            3936430074u,
            3572445317u,
            76029189u,
            3654602809u,
            3873151461u,
            530742520u,
            3299628645u,
            4096336452u,
            1126891415u,
            2878612391u,
            4237533241u,
            1700485571u,
            2399980690u,
            4293915773u,
            2240044497u,
            1873313359u,
            4264355552u,
            2734768916u,
            1309151649u,
            4149444226u,
            3174756917u,
            718787259u,
            3951481745u
            };
            // Every cached value starts as an empty string, not null. A getter that fails before
            // assigning returns "", and UTF-16 encoding and hashing then still succeed.
            _deviceId = "";
            _deviceIdLoaded = false;
            _osValue = "";
            _osValueLoaded = false;
            _processorId = "";
            _processorIdLoaded = false;
            _systemValues = "";
            _systemValuesLoaded = false;
            _firstSystemValue = "";
            _firstSystemValueLoaded = false;
            _secondSystemValue = "";
            _secondSystemValueLoaded = false;
            _thirdSystemValue = "";
            _thirdSystemValueLoaded = false;
        }

        #endregion
    }
}
