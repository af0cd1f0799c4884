// Stand-in for the Windows host's WMI (System.Management), for running the pollers where no Windows
// host can be reached. It holds only the members that the pollers call. A host is described by a
// file <server>.xml in the folder named by the environment variable MANAGEMENT_HOSTS:
//   <host username="..." password="...">  (both optional)
//     <Win32_LogicalDisk DeviceID="C:" Size="100000" FreeSpace="25000" DriveType="3" />
//   </host>
// with one child element per WMI instance, named by its class, whose attributes are its properties.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace System.Management
{
    public class ConnectionOptions
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }

    public class ManagementScope
    {
        readonly string path;
        internal XElement Host;

        public ManagementScope(string path)
        {
            this.path = path;
            Options = new ConnectionOptions();
        }

        public ConnectionOptions Options { get; set; }

        /// <summary>
        /// Reads the host file of the server in \\server\root\cimv2; throws as WMI does when the
        /// host cannot be reached or refuses the scope's credentials.
        /// </summary>
        public void Connect()
        {
            string server = path.Substring(2).Split('\\')[0];
            string file = Path.Combine(Environment.GetEnvironmentVariable("MANAGEMENT_HOSTS") ?? "", server + ".xml");
            if (server == "" || !File.Exists(file))
                throw new COMException("The RPC server is unavailable.");
            XElement host = XElement.Load(file);
            if (Refuses(host, "username", Options.Username) || Refuses(host, "password", Options.Password))
                throw new UnauthorizedAccessException("Access is denied.");
            Host = host;
        }

        static bool Refuses(XElement host, string name, string given)
        {
            XAttribute wanted = host.Attribute(name);
            return wanted != null && wanted.Value != given;
        }
    }

    public class ObjectQuery
    {
        public ObjectQuery(string queryString)
        {
            QueryString = queryString;
        }

        internal string QueryString { get; }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        static readonly Regex Wql = new Regex(
            @"^\s*SELECT\s+.+?\s+FROM\s+(\w+)(?:\s+WHERE\s+(\w+)\s*(=|!=)\s*(?:'((?:[^'\\]|\\.)*)'|(-?\d+)))?\s*$",
            RegexOptions.IgnoreCase);

        readonly ManagementScope scope;
        readonly ObjectQuery query;

        public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query)
        {
            this.scope = scope;
            this.query = query;
        }

        /// <summary>
        /// The host's instances of the queried class that meet the WHERE clause, if any.
        /// </summary>
        public ManagementObjectCollection Get()
        {
            Match m = Wql.Match(query.QueryString);
            if (!m.Success)
                throw new ArgumentException("Invalid query: " + query.QueryString);
            if (scope.Host == null)
                scope.Connect();

            List<ManagementObject> found = new List<ManagementObject>();
            foreach (XElement instance in scope.Host.Elements())
            {
                if (!string.Equals(instance.Name.LocalName, m.Groups[1].Value, StringComparison.OrdinalIgnoreCase))
                    continue;
                ManagementObject item = new ManagementObject(instance);
                if (m.Groups[2].Success)
                {
                    string wanted = m.Groups[4].Success ? Regex.Replace(m.Groups[4].Value, @"\\(.)", "$1") : m.Groups[5].Value;
                    bool equal = string.Equals((string)item[m.Groups[2].Value], wanted, StringComparison.OrdinalIgnoreCase);
                    if (equal != (m.Groups[3].Value == "="))
                        continue;
                }
                found.Add(item);
            }
            return new ManagementObjectCollection(found);
        }

        /// <summary>
        /// Holds nothing open: the host file is read whole.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        readonly List<ManagementObject> items;

        internal ManagementObjectCollection(List<ManagementObject> items)
        {
            this.items = items;
        }

        public int Count
        {
            get { return items.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }

        public void Dispose()
        {
            items.Clear();
        }
    }

    public class ManagementObject
    {
        readonly XElement instance;

        internal ManagementObject(XElement instance)
        {
            this.instance = instance;
        }

        /// <summary>
        /// The property's text, or null where the instance does not have it.
        /// </summary>
        public object this[string propertyName]
        {
            get
            {
                XAttribute a = instance.Attributes().FirstOrDefault(
                    x => string.Equals(x.Name.LocalName, propertyName, StringComparison.OrdinalIgnoreCase));
                return a == null ? null : a.Value;
            }
        }
    }
}
