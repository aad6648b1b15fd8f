using System;
using System.Management;

namespace ElfControl
{
    public static class Computer
    {
        /// <summary>
        /// 本机硬件UUID（WMI），取不到时为 null
        /// </summary>
        public static string GetUUID()
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher("select UUID from Win32_ComputerSystemProduct"))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        return obj["UUID"]?.ToString();
                    }
                }
            }
            catch (Exception)
            {
            }

            return null;
        }
    }
}
