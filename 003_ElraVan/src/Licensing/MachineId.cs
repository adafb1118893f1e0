/*
 * Builds a per-PC code from the registry MachineGuid and the system volume's serial number. Both
 * are joined behind a fixed prefix and hashed with SHA-256. The first 100 bits of the hash become
 * 20 symbols, written in four dash-separated groups of five. Each reader falls back to a
 * substitute value instead of throwing, so a code is always produced, but a fallback yields a
 * different code.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace ElraVan.Licensing
{
    /// <summary>
    /// Stable, human-readable hardware fingerprint of this PC.
    /// SHA256(MachineGuid + system-volume serial) -> "XXXXX-XXXXX-XXXXX-XXXXX".
    /// </summary>
    public static class MachineId
    {
        /// <summary>
        /// The alphabet has exactly 32 symbols, with I, O, 0 and 1 left out, so every 5-bit value
        /// from 0 to 31 indexes a valid character.
        /// </summary>
        private const string Alphabet = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";

        public static string GetCode()
        {
            string material = "ELRAVAN|" + ReadMachineGuid() + "|" + ReadVolumeSerial();
            byte[] hash;
            using (var sha = SHA256.Create())
                hash = sha.ComputeHash(Encoding.UTF8.GetBytes(material));

            var sb = new StringBuilder();
            int acc = 0, bits = 0, idx = 0;
            while (sb.Length < 20)
            {
                // This is a bit buffer. A new byte is pulled in whenever fewer than 5 unread bits
                // remain, so 20 symbols consume 100 bits from the first 13 hash bytes. For
                // example, symbol one is the top 5 bits of byte 0, and symbol two is byte 0's low
                // 3 bits plus byte 1's top 2 bits. High bits shifted out of acc are never needed.
                if (bits < 5) { acc = (acc << 8) | hash[idx++]; bits += 8; }
                int v = (acc >> (bits - 5)) & 31;
                bits -= 5;
                sb.Append(Alphabet[v]);
            }
            string raw = sb.ToString();
            return raw.Substring(0, 5) + "-" + raw.Substring(5, 5) + "-" + raw.Substring(10, 5) + "-" + raw.Substring(15, 5);
        }

        /// <summary>
        /// This strips dashes, spaces and case, so "abcde-fghjk" and "ABCDEFGHJK" compare equal.
        /// Null gives an empty string.
        /// </summary>
        public static string Normalize(string code)
        {
            if (code == null) return "";
            var sb = new StringBuilder();
            foreach (char c in code.ToUpperInvariant())
                if (char.IsLetterOrDigit(c)) sb.Append(c);
            return sb.ToString();
        }

        private static string ReadMachineGuid()
        {
            try
            {
                // The 64-bit view is opened explicitly so that 32-bit and 64-bit processes read
                // the same key.
                using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (var key = baseKey.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
                {
                    var v = key?.GetValue("MachineGuid") as string;
                    if (!string.IsNullOrEmpty(v)) return v.ToUpperInvariant();
                }
            }
            catch { }
            // If the value is missing or unreadable, the machine name is used instead.
            return Environment.MachineName.ToUpperInvariant();
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool GetVolumeInformation(
            string root, StringBuilder volName, int volNameSize,
            out uint serial, out uint maxComp, out uint flags,
            StringBuilder fsName, int fsNameSize);

        private static string ReadVolumeSerial()
        {
            try
            {
                string root = Path.GetPathRoot(Environment.SystemDirectory) ?? "C:\\";
                // Only the serial is requested, so the name buffers are null with size 0. A serial
                // of 0x1A2B3C4D is formatted as "1A2B3C4D".
                if (GetVolumeInformation(root, null, 0, out uint serial, out _, out _, null, 0))
                    return serial.ToString("X8");
            }
            catch { }
            return "0";
        }
    }
}
