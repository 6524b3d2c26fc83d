// Stand-in for the host platform's settings store: one XML file of sections holding keyed values,
// saved at each change.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace ABB.Robotics.RobotStudio
{
    public static class Options
    {
        private static string _fileName;
        private static XElement _root = new XElement("Options");

        /// <summary>The culture name for the program's text: the machine's UI culture.</summary>
        public static string Language
        {
            get { return CultureInfo.InstalledUICulture.Name; }
        }

        /// <summary>Stores the settings in this file, relative to the current folder, and reads it
        /// when it exists.</summary>
        public static void SetFileName(string name)
        {
            _fileName = Path.GetFullPath(name);
            _root = File.Exists(_fileName) ? XElement.Load(_fileName) : new XElement("Options");
        }

        public static IEnumerable<string> GetSections()
        {
            return _root.Elements("Section").Select(s => (string)s.Attribute("name")).ToList();
        }

        public static void RemoveSection(string section)
        {
            Section(section, false)?.Remove();
            Save();
        }

        /// <summary>Writes the value only where the key has none.</summary>
        public static void SetDefaultValue(string section, string key, string value)
        {
            if (GetValue(section, key) == null)
            {
                SetValue(section, key, value);
            }
        }

        /// <summary>Returns the stored text, or null when the key has no value.</summary>
        public static object GetValue(string section, string key)
        {
            return (string)Value(Section(section, false), key, false);
        }

        public static void SetValue(string section, string key, string value)
        {
            Value(Section(section, true), key, true).Value = value ?? "";
            Save();
        }

        private static XElement Section(string section, bool create)
        {
            XElement elem = _root.Elements("Section").FirstOrDefault(s => (string)s.Attribute("name") == section);
            if (elem == null && create)
            {
                elem = new XElement("Section", new XAttribute("name", section));
                _root.Add(elem);
            }
            return elem;
        }

        private static XElement Value(XElement section, string key, bool create)
        {
            XElement elem = section?.Elements("Value").FirstOrDefault(v => (string)v.Attribute("key") == key);
            if (elem == null && create)
            {
                elem = new XElement("Value", new XAttribute("key", key));
                section.Add(elem);
            }
            return elem;
        }

        private static void Save()
        {
            if (_fileName != null)
            {
                _root.Save(_fileName);
            }
        }
    }
}
