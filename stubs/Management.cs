// Stand-in for System.Management (WMI), which Mono does not implement: only the members the program calls.
// Instances of Win32_* classes come from the simulated machine's "wmi" table (class name -> list of property sets).
// The BIOS's ACPI-WMI object (root\WMI SOLRATRAWmiMethodFunction) answers each method from the "bios" table:
// method -> number (the answer to every call) or object (arg2 as "0x..." or decimal -> argr, "*" for any other arg2).
// Every method invoked is written to the machine log. Event watchers start and stop and raise nothing.
// As on Windows, Win32_OperatingSystem.Reboot needs the shutdown privilege: its scope's connection must enable privileges.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Stubs;

namespace System.Management
{
    public enum CimType
    {
        None = 0, SInt32 = 3, String = 8, Boolean = 11, UInt8 = 17, UInt16 = 18, UInt32 = 19, SInt64 = 20, UInt64 = 21
    }

    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message) { }
    }

    public class ObjectGetOptions { }

    public class InvokeMethodOptions { }

    public class ConnectionOptions
    {
        public bool EnablePrivileges { get; set; }
    }

    public class ManagementScope
    {
        public ManagementScope(string path) : this(path, new ConnectionOptions()) { }

        public ManagementScope(string path, ConnectionOptions options)
        {
            Path = path;
            Options = options;
        }

        public string Path { get; }
        public ConnectionOptions Options { get; }
    }

    public class ManagementPath
    {
        public ManagementPath(string path)
        {
            Path = path;
            ClassName = path.Split('.', ':').Last(s => s.Length > 0 && !s.Contains("=")).Split('\\').Last();
        }

        public string Path { get; }
        public string ClassName { get; }
    }

    public class ObjectQuery
    {
        public ObjectQuery(string queryString) => QueryString = queryString;
        public string QueryString { get; set; }
    }

    public class SelectQuery : ObjectQuery
    {
        public SelectQuery(string queryString) : base(queryString) { }
    }

    public class EventQuery : ObjectQuery
    {
        public EventQuery(string queryString) : base(queryString) { }
    }

    public class WqlEventQuery : EventQuery
    {
        public WqlEventQuery(string queryString) : base(queryString) { }
    }

    public class PropertyData
    {
        internal PropertyData(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public object Value { get; set; }
        public bool IsArray => Value is Array;
        public CimType Type => Value is byte[] ? CimType.UInt8 : Value is string ? CimType.String : Value is bool ? CimType.Boolean : CimType.SInt64;
    }

    public class PropertyDataCollection : IEnumerable<PropertyData>
    {
        private readonly List<PropertyData> _items = new List<PropertyData>();

        public PropertyData this[string name]
        {
            get => _items.FirstOrDefault(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                ?? throw new ManagementException("Not found");
        }

        internal void Set(string name, object value)
        {
            var item = _items.FirstOrDefault(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (item == null)
            {
                _items.Add(new PropertyData(name, value));
            }
            else
            {
                item.Value = value;
            }
        }

        public IEnumerator<PropertyData> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ManagementBaseObject : IDisposable
    {
        public PropertyDataCollection Properties { get; } = new PropertyDataCollection();

        public object this[string propertyName]
        {
            get => Properties[propertyName].Value;
            set => Properties.Set(propertyName, value);
        }

        public void Dispose() { }
    }

    public class ManagementObject : ManagementBaseObject
    {
        private const string BiosClass = "SOLRATRAWmiMethodFunction";

        public ManagementObject(string scopeString, string pathString, ObjectGetOptions options) : this(new ManagementScope(scopeString), pathString) { }

        internal ManagementObject(ManagementScope scope, string pathString)
        {
            Scope = scope;
            ClassPath = new ManagementPath(pathString);
        }

        internal ManagementObject(string className, JObject properties, ManagementScope scope)
        {
            Scope = scope ?? new ManagementScope("root\\cimv2");
            ClassPath = new ManagementPath(className);
            foreach (var p in properties.Properties())
            {
                this[p.Name] = p.Value is JValue v ? v.Value : p.Value.ToObject<object[]>();
            }
        }

        public ManagementScope Scope { get; }
        public ManagementPath ClassPath { get; }

        /// <summary>The BIOS methods of the simulated machine, when this is its ACPI-WMI object.</summary>
        internal JObject BiosMethods => ClassPath.ClassName == BiosClass ? SimulatedMachine.Get("bios") as JObject : null;

        public void Get() { }

        public ManagementBaseObject GetMethodParameters(string methodName)
        {
            if (ClassPath.ClassName == BiosClass && BiosMethods?[methodName] == null)
            {
                throw new ManagementException("Method not found");
            }

            return new ManagementBaseObject();
        }

        public ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, InvokeMethodOptions options)
        {
            var result = new ManagementBaseObject();
            if (ClassPath.ClassName != BiosClass)
            {
                if (methodName == "Reboot" && !Scope.Options.EnablePrivileges)
                {
                    throw new ManagementException("Privilege not held");
                }

                SimulatedMachine.Log($"WMI {ClassPath.ClassName}.{methodName}");
                result["ReturnValue"] = 0u;
                return result;
            }

            var arg2 = inParameters?.Properties.Any(p => p.Name == "arg2") == true ? unchecked((uint)Convert.ToInt64(inParameters["arg2"])) : 0u;
            var method = BiosMethods?[methodName] ?? throw new ManagementException("Method not found");
            var answer = method is JObject table
                ? table.Properties().FirstOrDefault(p => p.Name != "*" && SimulatedMachine.Number(p.Name) == arg2)?.Value ?? table["*"]
                : method;
            SimulatedMachine.Log($"BIOS {methodName} 0x{arg2:X}");
            if (answer == null)
            {
                throw new ManagementException("Invalid parameter");
            }

            result["argr"] = (uint)SimulatedMachine.Number(answer);
            return result;
        }
    }

    public class MethodData
    {
        internal MethodData(string name) => Name = name;
        public string Name { get; }
    }

    public class MethodDataCollection
    {
        private readonly JObject _methods;

        internal MethodDataCollection(JObject methods) => _methods = methods;

        public MethodData this[string methodName] => _methods?[methodName] != null
            ? new MethodData(methodName)
            : throw new ManagementException("Not found");
    }

    public class ManagementClass : ManagementObject
    {
        public ManagementClass(string path) : base("root\\cimv2", path, null) { }

        public ManagementClass(ManagementScope scope, ManagementPath path, ObjectGetOptions options) : base(scope, path.Path) { }

        public MethodDataCollection Methods => new MethodDataCollection(BiosMethods);

        public ManagementObjectCollection GetInstances() => new ManagementObjectCollection(ClassPath.ClassName, null, Scope);
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> _objects;

        internal ManagementObjectCollection(string className, Func<JObject, bool> where, ManagementScope scope = null)
        {
            _objects = ((SimulatedMachine.Get("wmi") as JObject)?[className] as JArray ?? new JArray())
                .OfType<JObject>()
                .Where(o => where == null || where(o))
                .Select(o => new ManagementObject(className, o, scope))
                .ToList();
        }

        public ManagementObjectEnumerator GetEnumerator() => new ManagementObjectEnumerator(_objects.GetEnumerator());
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public void Dispose() { }

        public class ManagementObjectEnumerator : IEnumerator
        {
            private readonly IEnumerator<ManagementObject> _inner;

            internal ManagementObjectEnumerator(IEnumerator<ManagementObject> inner) => _inner = inner;

            public ManagementBaseObject Current => _inner.Current;
            object IEnumerator.Current => Current;
            public bool MoveNext() => _inner.MoveNext();
            public void Reset() => _inner.Reset();
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private static readonly Regex Wql = new Regex(@"^\s*SELECT\s+.+?\s+FROM\s+(\w+)(?:\s+WHERE\s+(\w+)\s*=\s*'?([^']*?)'?\s*)?$", RegexOptions.IgnoreCase);
        private readonly ObjectQuery _query;

        public ManagementObjectSearcher(string queryString) : this(new ObjectQuery(queryString)) { }

        public ManagementObjectSearcher(ObjectQuery query) => _query = query;

        public ManagementObjectCollection Get()
        {
            var match = Wql.Match(_query.QueryString);
            if (!match.Success)
            {
                throw new ManagementException("Invalid query");
            }

            return new ManagementObjectCollection(match.Groups[1].Value, match.Groups[2].Success
                ? o => string.Equals(o[match.Groups[2].Value]?.ToString(), match.Groups[3].Value, StringComparison.OrdinalIgnoreCase)
                : (Func<JObject, bool>)null);
        }

        public void Dispose() { }
    }

    public class EventArrivedEventArgs : EventArgs
    {
        public ManagementBaseObject NewEvent { get; } = new ManagementBaseObject();
    }

    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    public class ManagementEventWatcher : IDisposable
    {
        public ManagementEventWatcher(EventQuery query) { }

        public ManagementEventWatcher(string scope, string query) { }

        public event EventArrivedEventHandler EventArrived;

        public void Start() { }

        public void Stop() { }

        public void Dispose() { }
    }
}
