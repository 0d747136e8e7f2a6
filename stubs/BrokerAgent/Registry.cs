// Stand-in of the broker agent's registry layer (Obrotro.Cds.BrokerAgent.Pal.Registry). The VDA keeps its
// settings in a registry; here HKEY_LOCAL_MACHINE is read from a text file in .reg form, named by the
// environment variable OBROTRO_REGISTRY: "[HKEY_LOCAL_MACHINE\Key\Path]" sections holding
// "Name"="text" and "Name"=dword:0000000a values. Names match without regard to case, as in the registry.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Obrotro.Cds.BrokerAgent.Pal.Registry
{
    public interface IRegistry
    {
        IRegistryKey LocalMachine { get; }
    }

    public interface IRegistryKey
    {
        IRegistryKey OpenSubkey(string name);

        object GetValue(string name);

        object GetValue(string name, object defaultValue);

        void Close();
    }

    public class Registry : IRegistry
    {
        private const string Root = "HKEY_LOCAL_MACHINE";

        public Registry()
        {
            var keys = new Dictionary<string, Dictionary<string, object>>(StringComparer.OrdinalIgnoreCase);
            string file = Environment.GetEnvironmentVariable("OBROTRO_REGISTRY");
            Dictionary<string, object> values = null;
            foreach (string line in file == null ? new string[0] : File.ReadAllLines(file))
            {
                Match section = Regex.Match(line, @"^\s*\[" + Root + @"\\?(.*)\]\s*$", RegexOptions.IgnoreCase);
                Match value = Regex.Match(line, @"^\s*""([^""]*)""\s*=\s*(?:""(.*)""|dword:([0-9a-fA-F]{1,8}))\s*$");
                if (section.Success)
                {
                    values = keys.GetValueOrDefault(section.Groups[1].Value) ?? new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                    keys[section.Groups[1].Value] = values;
                }
                else if (value.Success && values != null)
                {
                    values[value.Groups[1].Value] = value.Groups[3].Success
                        ? unchecked((int)uint.Parse(value.Groups[3].Value, NumberStyles.HexNumber))
                        : value.Groups[2].Value.Replace(@"\\", @"\").Replace(@"\""", @"""");
                }
            }
            LocalMachine = new RegistryKey(keys, "");
        }

        public IRegistryKey LocalMachine { get; }

        private class RegistryKey : IRegistryKey
        {
            private readonly Dictionary<string, Dictionary<string, object>> keys;
            private readonly string path;

            public RegistryKey(Dictionary<string, Dictionary<string, object>> keys, string path)
            {
                this.keys = keys;
                this.path = path;
            }

            /// <summary>The key below this one, or null where the file has neither it nor a key below it.</summary>
            public IRegistryKey OpenSubkey(string name)
            {
                string subPath = path.Length == 0 ? name.Trim('\\') : path + "\\" + name.Trim('\\');
                bool exists = keys.Keys.Any(key => key.Equals(subPath, StringComparison.OrdinalIgnoreCase)
                    || key.StartsWith(subPath + "\\", StringComparison.OrdinalIgnoreCase));
                return exists ? new RegistryKey(keys, subPath) : null;
            }

            public object GetValue(string name)
            {
                return GetValue(name, null);
            }

            public object GetValue(string name, object defaultValue)
            {
                Dictionary<string, object> values = keys.GetValueOrDefault(path);
                return values != null && values.TryGetValue(name, out object value) ? value : defaultValue;
            }

            public void Close()
            {
            }
        }
    }
}
