// Stand-in for Windows' System.Management (WMI queries), which Mono does not implement.
// It answers only "select * from Win32_LogicalDisk where DriveType=2" (removable drives) with the
// file systems mounted below /media, or below the folder named by REMOVABLE_MEDIA_ROOT.
// DeviceID is the mount point followed by "/", so DeviceID + "NAME" names a file on the drive.
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace System.Management
{
    public class SelectQuery
    {
        public SelectQuery(string queryString)
        {
            QueryString = queryString;
        }

        public string QueryString { get; }
    }

    public class ManagementObject
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        internal ManagementObject(string deviceId)
        {
            properties["DeviceID"] = deviceId;
        }

        public object this[string propertyName]
        {
            get
            {
                if (!properties.TryGetValue(propertyName, out object value))
                    throw new NotSupportedException("Property not provided by this stand-in: " + propertyName);
                return value;
            }
        }
    }

    public class ManagementObjectSearcher
    {
        private const string RemovableDrivesQuery = "select * from Win32_LogicalDisk where DriveType=2";

        private readonly SelectQuery query;

        public ManagementObjectSearcher(SelectQuery query)
        {
            this.query = query;
        }

        public IEnumerable<ManagementObject> Get()
        {
            // WQL keywords are case-insensitive.
            if (!string.Equals((query.QueryString ?? "").Trim(), RemovableDrivesQuery, StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("Query not supported by this stand-in: " + query.QueryString);

            var drives = new List<ManagementObject>();
            foreach (string mountPoint in RemovableMounts())
                drives.Add(new ManagementObject(mountPoint + "/"));
            return drives;
        }

        // Mount points strictly below the media root, in /proc/mounts order, each listed once.
        private static List<string> RemovableMounts()
        {
            string root = Environment.GetEnvironmentVariable("REMOVABLE_MEDIA_ROOT");
            if (string.IsNullOrEmpty(root))
                root = "/media";
            string prefix = root.TrimEnd('/') + "/";

            var result = new List<string>();
            // Latin-1 keeps each byte as one char, so the escapes can be decoded before UTF-8.
            foreach (string line in File.ReadAllLines("/proc/mounts", Encoding.GetEncoding(28591)))
            {
                string[] fields = line.Split(' ');
                if (fields.Length < 2)
                    continue;
                string mountPoint = Unescape(fields[1]);
                if (mountPoint.Length > prefix.Length && mountPoint.StartsWith(prefix, StringComparison.Ordinal)
                    && !result.Contains(mountPoint))
                    result.Add(mountPoint);
            }
            return result;
        }

        // /proc/mounts writes space, tab, newline and backslash as \ooo (octal) escapes.
        private static string Unescape(string field)
        {
            var bytes = new List<byte>();
            for (int i = 0; i < field.Length; i++)
            {
                if (field[i] == '\\' && i + 3 < field.Length && IsOctalDigits(field.Substring(i + 1, 3)))
                {
                    bytes.Add((byte)Convert.ToInt32(field.Substring(i + 1, 3), 8));
                    i += 3;
                }
                else
                {
                    bytes.Add((byte)field[i]);
                }
            }
            return Encoding.UTF8.GetString(bytes.ToArray());
        }

        private static bool IsOctalDigits(string s)
        {
            foreach (char c in s)
                if (c < '0' || c > '7')
                    return false;
            return true;
        }
    }
}
