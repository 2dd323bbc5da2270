using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace DRADANIX.Licensing
{
    public static class ComputerHardwareID
    {
        /// <summary>
        /// A hash of what the platform reports about this machine: its name, processor count,
        /// operating system family and the system drive's format and size. The OS version is left
        /// out, so an update does not change the ID.
        /// </summary>
        public static string GetHardwareID()
        {
            StringBuilder source = new StringBuilder();
            source.Append(Environment.MachineName).Append('|')
                  .Append(Environment.ProcessorCount).Append('|')
                  .Append(Environment.OSVersion.Platform).Append('|');

            try
            {
                // SystemDirectory is empty where the platform has none (Mono on Linux): "/" is used.
                string root = Path.GetPathRoot(Environment.SystemDirectory);
                DriveInfo drive = new DriveInfo(string.IsNullOrEmpty(root) ? "/" : root);
                source.Append(drive.DriveFormat).Append('|').Append(drive.TotalSize);
            }
            catch (Exception)
            {
                // Drive details are used where available only.
            }

            using (SHA256 sha = SHA256.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(source.ToString()));
                return BitConverter.ToString(hash, 0, 16).Replace("-", string.Empty);
            }
        }
    }
}
