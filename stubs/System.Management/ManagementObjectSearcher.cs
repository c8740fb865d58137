// Stand-in for WMI (System.Management), which Mono does not implement: Mono's own
// ManagementObjectSearcher.Get() throws NotImplementedException. It holds only the
// members that ralvolor calls. The query on Win32_OperatingSystem gives one object
// whose Caption is this machine's operating system name, read from /etc/os-release.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Management
{
    public class ManagementObjectSearcher
    {
        private readonly string query;

        public ManagementObjectSearcher(string queryString)
        {
            query = queryString;
        }

        public ManagementObject[] Get()
        {
            if (!query.EndsWith("FROM Win32_OperatingSystem", StringComparison.OrdinalIgnoreCase))
            {
                return new ManagementObject[0];
            }
            return new[] { new ManagementObject(new Dictionary<string, object> { { "Caption", ReadOsName() } }) };
        }

        private static string ReadOsName()
        {
            const string osRelease = "/etc/os-release";
            string prettyName = File.Exists(osRelease)
                ? File.ReadAllLines(osRelease).FirstOrDefault(line => line.StartsWith("PRETTY_NAME="))
                : null;
            return prettyName != null ? prettyName.Substring("PRETTY_NAME=".Length).Trim('"') : Environment.OSVersion.ToString();
        }
    }

    public class ManagementObject
    {
        private readonly Dictionary<string, object> properties;

        internal ManagementObject(Dictionary<string, object> properties)
        {
            this.properties = properties;
        }

        public object GetPropertyValue(string propertyName)
        {
            return properties[propertyName];
        }
    }
}
