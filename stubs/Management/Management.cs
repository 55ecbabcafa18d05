// Stand-in for WMI (System.Management) as Printer.cs asks it: Win32_Printer answered from the installed printers, SetDefaultPrinter through CUPS.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Printing;

namespace System.Management
{
    /// <summary>
    /// Only Name and Default exist on each object, where a real Win32_Printer has many more
    /// properties; asking the indexer for any other name throws KeyNotFoundException here rather
    /// than ManagementException.
    /// </summary>
    public class ObjectQuery
    {
        public ObjectQuery(string queryString)
        {
            QueryString = queryString;
        }

        public string QueryString { get; }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly ObjectQuery _query;

        public ManagementObjectSearcher(string queryString) : this(new ObjectQuery(queryString))
        {
        }

        public ManagementObjectSearcher(ObjectQuery query)
        {
            _query = query;
        }

        /// <summary>
        /// Only "SELECT * FROM Win32_Printer" is known: one object for each installed printer.
        /// </summary>
        public ManagementObjectCollection Get()
        {
            // Any query but this one throws NotSupportedException here, while System.Management
            // runs any WQL query.
            if (!string.Equals(_query.QueryString.Trim(), "SELECT * FROM Win32_Printer", StringComparison.OrdinalIgnoreCase))
            {
                throw new NotSupportedException(_query.QueryString);
            }
            // CUPS is asked for the default each time: System.Drawing keeps the one it first saw.
            string defaultDestination = ManagementObject.Cups("lpstat", "-d");
            string defaultPrinter = defaultDestination.Contains(": ") ? defaultDestination.Substring(defaultDestination.IndexOf(": ") + 2).Trim() : null;
            var printers = new List<ManagementObject>();
            foreach (string name in PrinterSettings.InstalledPrinters)
            {
                printers.Add(new ManagementObject(name, name == defaultPrinter));
            }
            return new ManagementObjectCollection(printers);
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> _objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            _objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return _objects.GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObject
    {
        private readonly Dictionary<string, object> _properties;

        internal ManagementObject(string name, bool isDefault)
        {
            _properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase) { { "Name", name }, { "Default", isDefault } };
        }

        public object this[string propertyName] => _properties[propertyName];

        /// <summary>
        /// SetDefaultPrinter makes this printer the default through CUPS (lpadmin -d).
        /// </summary>
        public object InvokeMethod(string methodName, object inParameters, object options)
        {
            if (methodName != "SetDefaultPrinter")
            {
                throw new NotSupportedException(methodName);
            }
            Cups("lpadmin", "-d \"" + _properties["Name"] + "\"");
            return 0u;
        }

        internal static string Cups(string command, string arguments)
        {
            var info = new ProcessStartInfo(command, arguments) { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process process = Process.Start(info))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }
    }
}
