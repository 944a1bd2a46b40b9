// Stand-in for the WMI classes of System.Management that Form1 calls. Windows is the host program here:
// the three queries Form1 sends are answered from this machine (os-release, the processor count, ALSA's cards).
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    /// <summary>
    /// Get matches each query against one pattern, builds one property dictionary per instance of
    /// the named class, keeps those whose where-property equals the quoted value ignoring case, and
    /// wraps each as a ManagementObject; any other query shape throws, whereas real WQL also
    /// accepts property lists and compound conditions.
    /// </summary>
    public class ManagementBaseObject
    {
        private readonly IDictionary<string, object> properties;

        internal ManagementBaseObject(IDictionary<string, object> properties)
        {
            this.properties = properties;
        }

        public object this[string propertyName] => GetPropertyValue(propertyName);

        public object GetPropertyValue(string propertyName)
        {
            // An unknown property throws KeyNotFoundException in this stub, where
            // System.Management throws ManagementException.
            if (!properties.TryGetValue(propertyName, out object value))
                throw new KeyNotFoundException("Not found: " + propertyName);
            return value;
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(IDictionary<string, object> properties) : base(properties)
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public ManagementObjectEnumerator GetEnumerator() => new ManagementObjectEnumerator(objects.GetEnumerator());

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public class ManagementObjectEnumerator : IEnumerator, IDisposable
        {
            private List<ManagementObject>.Enumerator inner;

            internal ManagementObjectEnumerator(List<ManagementObject>.Enumerator inner)
            {
                this.inner = inner;
            }

            public ManagementBaseObject Current => inner.Current;

            object IEnumerator.Current => Current;

            public bool MoveNext() => inner.MoveNext();

            public void Reset() => throw new NotSupportedException();

            public void Dispose() => inner.Dispose();
        }
    }

    public class ManagementObjectSearcher
    {
        private static readonly Regex Query = new Regex(@"^\s*select\s+\*\s+from\s+(\w+)(?:\s+where\s+(\w+)\s*=\s*'([^']*)')?\s*$", RegexOptions.IgnoreCase);
        private readonly string queryString;

        public ManagementObjectSearcher(string queryString)
        {
            this.queryString = queryString;
        }

        public ManagementObjectCollection Get()
        {
            Match query = Query.Match(queryString);
            if (!query.Success)
                throw new ArgumentException("Invalid query: " + queryString);
            IEnumerable<Dictionary<string, object>> found = Instances(query.Groups[1].Value.ToLowerInvariant());
            if (query.Groups[2].Success)
                found = found.Where(p => p.TryGetValue(query.Groups[2].Value, out object v) &&
                                         string.Equals(v as string, query.Groups[3].Value, StringComparison.OrdinalIgnoreCase));
            return new ManagementObjectCollection(found.Select(p => new ManagementObject(p)).ToList());
        }

        private static IEnumerable<Dictionary<string, object>> Instances(string wmiClass)
        {
            switch (wmiClass)
            {
                case "win32_operatingsystem":
                    return new[] { new Dictionary<string, object> {
                        ["Caption"] = OsReleaseName(),
                        ["Version"] = Environment.OSVersion.Version.ToString()
                    } };
                case "win32_processor":
                    // Here a single instance carries the logical processor count, whereas WMI
                    // gives one Win32_Processor instance per socket with its physical core count.
                    return new[] { new Dictionary<string, object> { ["NumberOfCores"] = (uint)Environment.ProcessorCount } };
                case "win32_pnpentity":
                    return SoundCards().Select(c => new Dictionary<string, object> {
                        ["Name"] = c.Value.Name,
                        ["Service"] = c.Value.Driver == "USB-Audio" ? "usbaudio" : c.Value.Driver
                    });
                default:
                    throw new ArgumentException("Invalid class: " + wmiClass);
            }
        }

        private static string OsReleaseName()
        {
            string line = File.ReadAllLines("/etc/os-release").FirstOrDefault(l => l.StartsWith("PRETTY_NAME="));
            return line == null ? Environment.OSVersion.VersionString : line.Substring("PRETTY_NAME=".Length).Trim('"');
        }

        /// <summary>
        /// ALSA's cards list, by card number: " 1 [Headset        ]: USB-Audio - Logitech USB Headset".
        /// </summary>
        private static SortedDictionary<int, (string Driver, string Name)> SoundCards()
        {
            var cards = new SortedDictionary<int, (string, string)>();
            string path = Path.Combine(Environment.GetEnvironmentVariable("PROC_ASOUND") ?? "/proc/asound", "cards");
            if (!File.Exists(path))
                return cards;
            foreach (string line in File.ReadAllLines(path))
            {
                Match card = Regex.Match(line, @"^\s*(\d+)\s+\[[^\]]*\]:\s+(\S+)\s+-\s+(.*?)\s*$");
                if (card.Success)
                    cards[int.Parse(card.Groups[1].Value)] = (card.Groups[2].Value, card.Groups[3].Value);
            }
            return cards;
        }
    }
}
