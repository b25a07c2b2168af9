// Stands in for WMI (System.Management), which Mono does not implement: the members that
// Detect3264 calls. It answers the one query the program makes, the processor's AddressWidth,
// from this machine's operating system, and refuses any other query.
using System.Collections;
using System.Collections.Generic;

namespace System.Management
{
    public class ConnectionOptions
    {
    }

    public class ManagementScope
    {
        /// <summary>
        /// Path and options are ignored here, while System.Management's scope names the machine and
        /// namespace to connect to.
        /// </summary>
        public ManagementScope(string path, ConnectionOptions options)
        {
        }
    }

    public class ObjectQuery
    {
        public ObjectQuery(string queryString)
        {
            QueryString = queryString;
        }

        public string QueryString { get; }
    }

    public class ManagementObject
    {
        readonly Dictionary<string, object> properties;

        internal ManagementObject(Dictionary<string, object> properties)
        {
            this.properties = properties;
        }

        public object this[string propertyName] => properties[propertyName];
    }

    public class ManagementObjectCollection : IEnumerable
    {
        readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public IEnumerator GetEnumerator() => objects.GetEnumerator();
    }

    public class ManagementObjectSearcher
    {
        readonly ObjectQuery query;

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            this.query = query;
        }

        public ManagementObjectCollection Get()
        {
            if (!string.Equals(string.Join(" ", query.QueryString.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)),
                "select AddressWidth from Win32_Processor", StringComparison.OrdinalIgnoreCase))
                throw new NotSupportedException("Query not supported by the WMI stand-in: " + query.QueryString);
            ushort width = (ushort)(Environment.Is64BitOperatingSystem ? 64 : 32);
            return new ManagementObjectCollection(new List<ManagementObject>
            {
                new ManagementObject(new Dictionary<string, object> { { "AddressWidth", width } })
            });
        }
    }
}
