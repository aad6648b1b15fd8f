using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;

namespace ElfControl.Extensions
{
    public static class IPAddressHelper
    {
        /// <summary>
        /// The devices of the local network that the system's ARP table knows (from "arp -a"), by IP.
        /// </summary>
        public static Dictionary<IPAddress, PhysicalAddress> GetAllDevicesOnLAN()
        {
            var result = new Dictionary<IPAddress, PhysicalAddress>();
            var psi = new ProcessStartInfo("arp", "-a") { RedirectStandardOutput = true, UseShellExecute = false, CreateNoWindow = true };
            using var process = Process.Start(psi);
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            foreach (Match m in Regex.Matches(output, @"(\d+\.\d+\.\d+\.\d+)\)?\s+(?:at\s+)?([0-9a-fA-F]{2}(?:[-:][0-9a-fA-F]{2}){5})"))
            {
                var ip = IPAddress.Parse(m.Groups[1].Value);
                result[ip] = PhysicalAddress.Parse(m.Groups[2].Value.Replace(':', '-').ToUpperInvariant());
            }
            return result;
        }
    }
}
