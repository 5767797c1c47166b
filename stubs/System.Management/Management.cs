// Stand-in for WMI's System.Management, which Mono leaves unimplemented. Mono loads this assembly from the
// application's folder in place of its own; on .NET Framework the real one wins. It holds only what
// Utils.isServerCore calls, and answers queries of Win32_OperatingSystem with one object of this machine,
// its OperatingSystemSKU taken from the environment variable STUB_OS_SKU.
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementScope
    {
    }

    public class ObjectQuery
    {
        public ObjectQuery(string query)
        {
            QueryString = query;
        }

        public string QueryString { get; }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly ObjectQuery query;

        /// <summary>
        /// The scope is ignored here, unlike System.Management, which connects through it to the
        /// WMI namespace it names.
        /// </summary>
        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            this.query = query;
        }

        public ManagementObjectCollection Get()
        {
            var match = Regex.Match(query.QueryString, @"^\s*SELECT\s+(.+?)\s+FROM\s+Win32_OperatingSystem\s*$", RegexOptions.IgnoreCase);
            if (!match.Success)
                throw new NotSupportedException("The stand-in answers queries of Win32_OperatingSystem only: " + query.QueryString);

            var properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (var name in match.Groups[1].Value.Split(','))
            {
                if (!name.Trim().Equals("OperatingSystemSKU", StringComparison.OrdinalIgnoreCase))
                    throw new NotSupportedException("The stand-in's Win32_OperatingSystem has OperatingSystemSKU only: " + name);
                // An unset STUB_OS_SKU makes UInt32.Parse throw ArgumentNullException, whereas the
                // real searcher reads the value from the operating system.
                properties["OperatingSystemSKU"] = UInt32.Parse(Environment.GetEnvironmentVariable("STUB_OS_SKU"));
            }
            return new ManagementObjectCollection(new ManagementBaseObject[] { new ManagementObject(properties) });
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : IDisposable
    {
        private readonly ManagementBaseObject[] objects;

        internal ManagementObjectCollection(ManagementBaseObject[] objects)
        {
            this.objects = objects;
        }

        public ManagementObjectEnumerator GetEnumerator()
        {
            return new ManagementObjectEnumerator(objects);
        }

        public void Dispose()
        {
        }

        public class ManagementObjectEnumerator : IDisposable
        {
            private readonly ManagementBaseObject[] objects;
            private int index = -1;

            internal ManagementObjectEnumerator(ManagementBaseObject[] objects)
            {
                this.objects = objects;
            }

            public ManagementBaseObject Current
            {
                get { return objects[index]; }
            }

            public bool MoveNext()
            {
                return ++index < objects.Length;
            }

            public void Dispose()
            {
            }
        }
    }

    public class ManagementBaseObject : IDisposable
    {
        private readonly IDictionary<string, object> properties;

        internal ManagementBaseObject(IDictionary<string, object> properties)
        {
            this.properties = properties;
        }

        /// <summary>
        /// The value of a property that the query selected.
        /// </summary>
        public object GetPropertyValue(string propertyName)
        {
            // A property that was not selected throws KeyNotFoundException here, while
            // System.Management throws ManagementException.
            return properties[propertyName];
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(IDictionary<string, object> properties) : base(properties)
        {
        }
    }
}
