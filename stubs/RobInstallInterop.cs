// Stand-in for the RobotWare installer library (a COM library that cannot be had here). A medium is
// a RobotWare folder, named after its program, holding signatures.txt (comma-separated program
// signature numbers) and options.xml (the options a new system starts with). A system is a folder
// holding system.xml (its RobotWare path, key, drive modules, additional options and program
// paths) and options.xml (its system options). A key reads <serial>-<signature>-<program name>.
// Failures throw COMException with an HRESULT and a message that names what is wrong.
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace RobotStudio.Services.RobApi.RobInstallInterop
{
    public enum RobInstallKeyType
    {
        RobInstallKeyTypeDevelop
    }

    public enum RobInstallOwner
    {
        RobInstallOwnerStandard,
        RobInstallOwnerShared
    }

    /// <summary>The code names no member; the number is stored as it is given.</summary>
    public enum RobInstallProgramType
    {
    }

    public interface IRobInstallMedia
    {
        void InitMedia(string path);
        void GetProgramSignatureNr(ref string signatures, ref uint count);
        void GetVCKey(ushort signature, RobInstallOwner owner, out string key);
    }

    public interface IRobInstallMedia2
    {
        void GetRWProgramSignatureNr2(RobInstallKeyType keyType, RobInstallOwner owner, out string signatures, out uint count);
    }

    public interface IRobInstallSystem
    {
        void CreateSystem(string systemPath, string key, string robotWarePath);
        void InitSystem(string path);
        void InitBackup(string backupPath, string systemPath, string robotWarePath, string options, uint count);
        void GetSystemOptions(out string xml);
        void SetSystemOptions(string xml);
        void AddDriveModule(string key, ushort number);
        void RemoveDriveModule(ushort number);
        void AddAdditionalOption(string key, string programPath);
        void RemoveAdditionalOption(string programName);
        void ReplaceKeystring(string oldKey, string newKey);
        void SetProgramPath(RobInstallProgramType type, string name, string path);
        void GetKeystringInfo(string key, ref uint serialNo, ref uint signatureNo, ref string programName);
    }

    internal static class RobInstallErrors
    {
        internal const int NotFound = unchecked((int)0x80070002);
        internal const int AlreadyExists = unchecked((int)0x800700B7);
        internal const int InvalidArg = unchecked((int)0x80070057);
        internal const int NotLoaded = unchecked((int)0x8000FFFF);

        internal static COMException Fail(int hresult, string message)
        {
            return new COMException(message, hresult);
        }

        internal static void CopyFolder(string source, string target)
        {
            Directory.CreateDirectory(target);
            foreach (string file in Directory.GetFiles(source))
            {
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
            }
            foreach (string folder in Directory.GetDirectories(source))
            {
                CopyFolder(folder, Path.Combine(target, Path.GetFileName(folder)));
            }
        }

        /// <summary>The last part of a path, with either kind of separator.</summary>
        internal static string LastName(string path)
        {
            path = path.TrimEnd('\\', '/');
            return path.Substring(path.LastIndexOfAny(new[] { '\\', '/' }) + 1);
        }
    }

    public class RobInstallMediaClass : IRobInstallMedia, IRobInstallMedia2
    {
        private string _programName;
        private string[] _signatures;

        public void InitMedia(string path)
        {
            if (!Directory.Exists(path))
            {
                throw RobInstallErrors.Fail(RobInstallErrors.NotFound, "RobotWare medium not found: " + path);
            }
            string file = Path.Combine(path, "signatures.txt");
            if (!File.Exists(file))
            {
                throw RobInstallErrors.Fail(RobInstallErrors.NotFound, "RobotWare medium has no signatures.txt: " + path);
            }
            _signatures = File.ReadAllText(file).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToArray();
            _programName = RobInstallErrors.LastName(path);
        }

        public void GetProgramSignatureNr(ref string signatures, ref uint count)
        {
            GetRWProgramSignatureNr2(RobInstallKeyType.RobInstallKeyTypeDevelop, RobInstallOwner.RobInstallOwnerStandard, out signatures, out count);
        }

        public void GetRWProgramSignatureNr2(RobInstallKeyType keyType, RobInstallOwner owner, out string signatures, out uint count)
        {
            signatures = string.Join(",", Signatures());
            count = (uint)_signatures.Length;
        }

        public void GetVCKey(ushort signature, RobInstallOwner owner, out string key)
        {
            if (!Signatures().Contains(signature.ToString()))
            {
                throw RobInstallErrors.Fail(RobInstallErrors.InvalidArg, "Signature " + signature + " is not on the medium " + _programName);
            }
            key = (uint)owner + "-" + signature + "-" + _programName;
        }

        private string[] Signatures()
        {
            if (_signatures == null)
            {
                throw RobInstallErrors.Fail(RobInstallErrors.NotLoaded, "No RobotWare medium is initialized");
            }
            return _signatures;
        }
    }

    public class RobInstallSystemClass : IRobInstallSystem
    {
        internal const string SystemFile = "system.xml";
        private const string OptionsFile = "options.xml";

        private string _path;
        private XElement _system;

        public void CreateSystem(string systemPath, string key, string robotWarePath)
        {
            CheckNoSystem(systemPath);
            string options = Path.Combine(robotWarePath, OptionsFile);
            if (!File.Exists(options))
            {
                throw RobInstallErrors.Fail(RobInstallErrors.NotFound, "RobotWare medium has no options.xml: " + robotWarePath);
            }
            Directory.CreateDirectory(systemPath);
            File.Copy(options, Path.Combine(systemPath, OptionsFile));
            _path = systemPath;
            _system = new XElement("System", new XAttribute("robotWare", robotWarePath), new XAttribute("key", key));
            Save();
        }

        public void InitSystem(string path)
        {
            string file = Path.Combine(path, SystemFile);
            if (!File.Exists(file))
            {
                throw RobInstallErrors.Fail(RobInstallErrors.NotFound, "No system in " + path);
            }
            _system = XElement.Load(file);
            _path = path;
        }

        public void InitBackup(string backupPath, string systemPath, string robotWarePath, string options, uint count)
        {
            if (!File.Exists(Path.Combine(backupPath, SystemFile)))
            {
                throw RobInstallErrors.Fail(RobInstallErrors.NotFound, "No system backup in " + backupPath);
            }
            CheckNoSystem(systemPath);
            RobInstallErrors.CopyFolder(backupPath, systemPath);
            InitSystem(systemPath);
            _system.SetAttributeValue("robotWare", robotWarePath);
            foreach (string programPath in options.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                AddOption("", programPath);
            }
            Save();
        }

        public void GetSystemOptions(out string xml)
        {
            CheckLoaded();
            xml = File.ReadAllText(Path.Combine(_path, OptionsFile));
        }

        public void SetSystemOptions(string xml)
        {
            CheckLoaded();
            File.WriteAllText(Path.Combine(_path, OptionsFile), xml);
        }

        public void AddDriveModule(string key, ushort number)
        {
            CheckLoaded();
            _system.Add(new XElement("DriveModule", new XAttribute("number", number), new XAttribute("key", key)));
            Save();
        }

        public void RemoveDriveModule(ushort number)
        {
            Remove("DriveModule", "number", number.ToString());
        }

        public void AddAdditionalOption(string key, string programPath)
        {
            CheckLoaded();
            AddOption(key, programPath);
            Save();
        }

        public void RemoveAdditionalOption(string programName)
        {
            Remove("AdditionalOption", "name", programName);
        }

        public void ReplaceKeystring(string oldKey, string newKey)
        {
            CheckLoaded();
            var keys = _system.DescendantsAndSelf().Attributes("key").Where(a => a.Value == oldKey).ToList();
            if (keys.Count == 0)
            {
                throw RobInstallErrors.Fail(RobInstallErrors.NotFound, "The system holds no key " + oldKey);
            }
            keys.ForEach(a => a.Value = newKey);
            Save();
        }

        public void SetProgramPath(RobInstallProgramType type, string name, string path)
        {
            CheckLoaded();
            _system.Elements("ProgramPath").Where(p => (string)p.Attribute("name") == name && (int)p.Attribute("type") == (int)type).Remove();
            _system.Add(new XElement("ProgramPath", new XAttribute("type", (int)type), new XAttribute("name", name), new XAttribute("path", path)));
            Save();
        }

        public void GetKeystringInfo(string key, ref uint serialNo, ref uint signatureNo, ref string programName)
        {
            string[] parts = key.Split(new[] { '-' }, 3);
            uint serial, signature;
            if (parts.Length != 3 || !uint.TryParse(parts[0], out serial) || !uint.TryParse(parts[1], out signature) || parts[2].Length == 0)
            {
                throw RobInstallErrors.Fail(RobInstallErrors.InvalidArg, "Not a valid key: " + key);
            }
            serialNo = serial;
            signatureNo = signature;
            programName = parts[2];
        }

        private static void CheckNoSystem(string systemPath)
        {
            if (File.Exists(Path.Combine(systemPath, SystemFile)))
            {
                throw RobInstallErrors.Fail(RobInstallErrors.AlreadyExists, "A system already exists in " + systemPath);
            }
        }

        private void AddOption(string key, string programPath)
        {
            _system.Add(new XElement("AdditionalOption", new XAttribute("name", RobInstallErrors.LastName(programPath)),
                new XAttribute("key", key), new XAttribute("path", programPath)));
        }

        private void Remove(string element, string attribute, string value)
        {
            CheckLoaded();
            XElement found = _system.Elements(element).FirstOrDefault(e => (string)e.Attribute(attribute) == value);
            if (found == null)
            {
                throw RobInstallErrors.Fail(RobInstallErrors.NotFound, "The system holds no " + element + " " + value);
            }
            found.Remove();
            Save();
        }

        private void CheckLoaded()
        {
            if (_system == null)
            {
                throw RobInstallErrors.Fail(RobInstallErrors.NotLoaded, "No system is loaded");
            }
        }

        private void Save()
        {
            _system.Save(Path.Combine(_path, SystemFile));
        }
    }
}
