// Stand-in for WMI (System.Management), which Mono does not implement. Only the members the code
// calls: "SELECT * FROM Win32_PhysicalMedia" lists this machine's disks from /sys/block (loop, ram and
// zram devices left out), with Tag \\.\PHYSICALDRIVE<n> and SerialNumber the serial the kernel gives,
// null when it gives none. Any other class lists nothing.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        private readonly string queryString;

        public ManagementObjectSearcher(string queryString)
        {
            this.queryString = queryString;
        }

        public List<ManagementObject> Get()
        {
            List<ManagementObject> found = new List<ManagementObject>();
            if (queryString.IndexOf("Win32_PhysicalMedia", StringComparison.OrdinalIgnoreCase) < 0 || !Directory.Exists("/sys/block"))
            {
                return found;
            }
            string[] skipped = { "loop", "ram", "zram" };
            foreach (string disk in Directory.GetDirectories("/sys/block").OrderBy(d => d, StringComparer.Ordinal).Where(d => !skipped.Any(Path.GetFileName(d).StartsWith)))
            {
                string serial = new[] { "serial", "device/serial" }.Select(f => Path.Combine(disk, f)).Where(File.Exists).Select(f => File.ReadAllText(f).Trim()).FirstOrDefault(s => s.Length > 0);
                ManagementObject media = new ManagementObject();
                media.Properties["Tag"] = @"\\.\PHYSICALDRIVE" + found.Count;
                media.Properties["SerialNumber"] = serial;
                found.Add(media);
            }
            return found;
        }
    }

    public class ManagementObject
    {
        internal readonly Dictionary<string, object> Properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public object this[string propertyName]
        {
            get { return Properties[propertyName]; }
        }
    }
}
