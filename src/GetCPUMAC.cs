/*
 * Reads ProcessorId from the WMI Win32_Processor class. With several processors the last one's
 * value is kept, and with none the result is an empty string.
 */
using System.Management;

namespace TorlaTo
{
    public class GetCPUMAC
    {
        /// <summary>
        /// 处理器ID
        /// </summary>
        public static string GetCpuID()
        {
            string cpuId = "";
            ManagementClass mc = new ManagementClass("Win32_Processor");
            foreach (ManagementObject mo in mc.GetInstances())
            {
                cpuId = mo.Properties["ProcessorId"].Value.ToString();
            }
            return cpuId;
        }
    }
}
