using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace DalviRo.Licensing
{
    /// <summary>
    /// The code a licence is bound to: the same on every start on one machine, different between
    /// machines, and a one-way hash, so it cannot be traced back to a person or the machine's name.
    /// </summary>
    public static class DeviceIdentity
    {
        // Mixed into the hash so the id says nothing about the operating system's own identifier.
        private const string Salt = "DalviRo.Licensing.Device|";
        private const int DisplayLength = 12;

        /// <summary>
        /// This machine's device id: 32 lowercase hex characters, hashed from the operating
        /// system's machine identifier, or from the machine name where there is none.
        /// </summary>
        public static string ForThisMachine()
        {
            var source = MachineKey();
            if (string.IsNullOrWhiteSpace(source))
                source = "name:" + Environment.MachineName;

            byte[] hash;
            using (var sha = SHA256.Create())
                hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Salt + source.Trim()));

            var id = new StringBuilder(32);
            for (var i = 0; i < 16; i++)
                id.Append(hash[i].ToString("x2"));
            return id.ToString();
        }

        /// <summary>
        /// The short form shown to people and written to logs: the first twelve characters in
        /// groups of four, such as "3F2A-91C0-7D11".
        /// </summary>
        public static string ForDisplay(string deviceId)
        {
            if (string.IsNullOrWhiteSpace(deviceId))
                return "(unknown)";

            var shown = deviceId.Trim().ToUpperInvariant();
            if (shown.Length > DisplayLength)
                shown = shown.Substring(0, DisplayLength);

            var display = new StringBuilder();
            for (var i = 0; i < shown.Length; i += 4)
            {
                if (i > 0)
                    display.Append('-');
                display.Append(shown, i, Math.Min(4, shown.Length - i));
            }
            return display.ToString();
        }

        /// <summary>The identifier the operating system keeps for this installation, or null.</summary>
        private static string MachineKey()
        {
            try
            {
                if (OperatingSystem.IsWindows())
                {
                    using (var root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                    using (var key = root.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
                        return key?.GetValue("MachineGuid") as string;
                }

                foreach (var path in new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" })
                    if (File.Exists(path))
                        return File.ReadAllText(path);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is System.Security.SecurityException)
            {
                // The machine name stands in, which is still stable for the machine.
            }
            return null;
        }
    }
}
