/*
 * Stands in for the framework's System.Management (the WMI client) on a machine without WMI: only
 * the types and members the callers use. A PC's WMI service is a data file, named after the host
 * that the scope path names (\\HOST\root\cimv2), in the folder that the environment variable
 * WMI_STANDIN_DIR names. Its lines are tab-separated; empty lines and lines starting with # are
 * skipped:
 *   account  USER  PASSWORD      an account that may connect (USER without a domain)
 *   CLASS    Name=Value ...      an instance of CLASS; "Name[]=a,b" is a string array
 * "SELECT p, q FROM CLASS" returns every instance of CLASS with the properties selected.
 * StdRegProv's GetStringValue reads sValue from the StdRegProv instance whose hDefKey, sSubKeyName
 * and sValueName equal the in-parameters (without regard to case), as the registry would.
 * Connecting fails as Windows does: to a host without a file as to an unreachable RPC server
 * (COMException 0x800706BA), with a user or password no account line has as access denied
 * (UnauthorizedAccessException). A connection without a user name is a local one and needs no
 * account. Class and property names are matched without regard to case.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace System.Management
{
    public enum ImpersonationLevel { Default, Anonymous, Identify, Impersonate, Delegate }

    public enum AuthenticationLevel { Unchanged = -1, Default, None, Connect, Call, Packet, PacketIntegrity, PacketPrivacy }

    public class ManagementException : SystemException
    {
        public ManagementException(string message) : base(message)
        {
        }
    }

    public class ConnectionOptions
    {
        public string Username { get; set; }
        public string Password { get; set; }
        public ImpersonationLevel Impersonation { get; set; }
        public AuthenticationLevel Authentication { get; set; }
        public TimeSpan Timeout { get; set; }
    }

    public class ObjectGetOptions
    {
    }

    public class InvokeMethodOptions
    {
    }

    /// <summary>
    /// A path \\SERVER\NAMESPACE, or \\SERVER\NAMESPACE:CLASS for a class.
    /// </summary>
    public class ManagementPath
    {
        public ManagementPath(string path)
        {
            Path = path;
        }

        public string Path { get; set; }

        public string Server
        {
            get { return Path.TrimStart('\\').Split('\\')[0]; }
        }

        public string ClassName
        {
            get { return Path.Substring(Path.LastIndexOf(':') + 1); }
        }
    }

    public class ManagementScope
    {
        /// <summary>
        /// The host's instances, each with its class under "__CLASS"; null until connected.
        /// </summary>
        private List<Dictionary<string, object>> instances;

        public ManagementScope(string path, ConnectionOptions options)
        {
            Path = new ManagementPath(path);
            Options = options;
        }

        public ManagementPath Path { get; set; }
        public ConnectionOptions Options { get; set; }
        public bool IsConnected { get { return instances != null; } }

        public void Connect()
        {
            string file = System.IO.Path.Combine(Environment.GetEnvironmentVariable("WMI_STANDIN_DIR") ?? "", Path.Server);
            if (!File.Exists(file))
            {
                throw new COMException("The RPC server is unavailable. (Exception from HRESULT: 0x800706BA)", unchecked((int)0x800706BA));
            }
            List<Dictionary<string, object>> read = new List<Dictionary<string, object>>();
            bool allowed = Options.Username == null;
            foreach (string line in File.ReadAllLines(file).Where(l => l.Length > 0 && !l.StartsWith("#")))
            {
                string[] fields = line.Split('\t');
                if (fields[0] == "account")
                {
                    string user = Options.Username ?? "";
                    allowed |= string.Equals(user.Substring(user.LastIndexOf('\\') + 1), fields[1], StringComparison.OrdinalIgnoreCase) && Options.Password == fields[2];
                    continue;
                }
                Dictionary<string, object> instance = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase) { { "__CLASS", fields[0] } };
                foreach (string field in fields.Skip(1))
                {
                    string name = field.Substring(0, field.IndexOf('=')), value = field.Substring(name.Length + 1);
                    if (name.EndsWith("[]"))
                    {
                        instance[name.Substring(0, name.Length - 2)] = value.Length == 0 ? null : value.Split(',');
                    }
                    else
                    {
                        instance[name] = value;
                    }
                }
                read.Add(instance);
            }
            if (!allowed)
            {
                throw new UnauthorizedAccessException("Access is denied. (Exception from HRESULT: 0x80070005 (E_ACCESSDENIED))");
            }
            instances = read;
        }

        internal IEnumerable<Dictionary<string, object>> Instances(string className)
        {
            if (!IsConnected)
            {
                Connect();
            }
            return instances.Where(i => string.Equals((string)i["__CLASS"], className, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>
    /// SELECT PROPERTY, ... FROM CLASS
    /// </summary>
    public class SelectQuery
    {
        public SelectQuery(string queryString)
        {
            Match m = Regex.Match(queryString, @"^\s*SELECT\s+(.+?)\s+FROM\s+(\w+)\s*$", RegexOptions.IgnoreCase);
            if (!m.Success)
            {
                throw new ArgumentException("Unparsable query: " + queryString);
            }
            SelectedProperties = m.Groups[1].Value.Split(',').Select(p => p.Trim()).ToArray();
            ClassName = m.Groups[2].Value;
        }

        public string ClassName { get; set; }
        public string[] SelectedProperties { get; set; }
    }

    public class ManagementBaseObject
    {
        private readonly Dictionary<string, object> properties;

        internal ManagementBaseObject(IEnumerable<string> names, Func<string, object> value)
        {
            properties = names.ToDictionary(n => n, value, StringComparer.OrdinalIgnoreCase);
        }

        internal IEnumerable<string> Names { get { return properties.Keys; } }

        /// <summary>
        /// A property of the object; one it does not have is "Not found", as in WMI.
        /// </summary>
        public object this[string propertyName]
        {
            get
            {
                object value;
                if (!properties.TryGetValue(propertyName, out value))
                {
                    throw new ManagementException("Not found");
                }
                return value;
            }
            set
            {
                if (!properties.ContainsKey(propertyName))
                {
                    throw new ManagementException("Not found");
                }
                properties[propertyName] = value;
            }
        }

        internal static object Get(Dictionary<string, object> instance, string name)
        {
            object value;
            instance.TryGetValue(name, out value);
            return value;
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementBaseObject> objects;

        internal ManagementObjectCollection(IEnumerable<ManagementBaseObject> objects)
        {
            this.objects = objects.ToList();
        }

        public int Count { get { return objects.Count; } }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly ManagementScope scope;
        private readonly SelectQuery query;

        public ManagementObjectSearcher(ManagementScope scope, SelectQuery query)
        {
            this.scope = scope;
            this.query = query;
        }

        public ManagementObjectCollection Get()
        {
            return new ManagementObjectCollection(scope.Instances(query.ClassName)
                .Select(i => new ManagementBaseObject(query.SelectedProperties, p => ManagementBaseObject.Get(i, p))));
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A class whose methods can be invoked; only StdRegProv's GetStringValue is known.
    /// </summary>
    public class ManagementClass : IDisposable
    {
        private readonly ManagementScope scope;
        private readonly ManagementPath path;

        public ManagementClass(ManagementScope scope, ManagementPath path, ObjectGetOptions options)
        {
            this.scope = scope;
            this.path = path;
        }

        public ManagementBaseObject GetMethodParameters(string methodName)
        {
            if (path.ClassName != "StdRegProv" || methodName != "GetStringValue")
            {
                throw new ManagementException("Invalid method");
            }
            return new ManagementBaseObject(new[] { "hDefKey", "sSubKeyName", "sValueName" }, n => null);
        }

        public ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, InvokeMethodOptions options)
        {
            GetMethodParameters(methodName);
            Dictionary<string, object> found = scope.Instances(path.ClassName).FirstOrDefault(i => inParameters.Names.All(n =>
                string.Equals(Convert.ToString(ManagementBaseObject.Get(i, n)), Convert.ToString(inParameters[n]), StringComparison.OrdinalIgnoreCase)));
            // ReturnValue 2: the registry's ERROR_FILE_NOT_FOUND.
            return new ManagementBaseObject(new[] { "sValue", "ReturnValue" },
                n => n == "sValue" ? (found == null ? null : ManagementBaseObject.Get(found, "sValue")) : (object)(found == null ? 2u : 0u));
        }

        public void Dispose()
        {
        }
    }
}
