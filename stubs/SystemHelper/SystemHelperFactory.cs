// Stand-in for the SystemHelper library, which reads the machine's firmware. This one reads what
// the Linux kernel publishes of the firmware in sysfs (/sys/class/dmi/id); a value is null where
// its file is missing or can't be read.
using System;
using System.IO;

namespace SystemHelper
{
    public class SystemHelperFactory
    {
        public static SystemHelperFactory Instance { get; } = new SystemHelperFactory();

        public SystemInfo SystemInfo { get; private set; }

        public void Initializer(bool initSystemInfo)
        {
            if (initSystemInfo && SystemInfo == null)
                SystemInfo = new SystemInfo();
        }
    }

    public class SystemInfo
    {
        private const string DmiFolder = "/sys/class/dmi/id/";

        public string GetServiceTag()
        {
            return ReadDmi("product_serial");
        }

        public string GetMotherboardPPID()
        {
            return ReadDmi("board_serial");
        }

        public string GetBiosPlatformID()
        {
            return ReadDmi("product_sku");
        }

        private static string ReadDmi(string name)
        {
            try
            {
                return File.ReadAllText(DmiFolder + name).Trim();
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
