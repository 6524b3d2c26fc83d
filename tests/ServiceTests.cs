/*
 * The tests call SystemBuilderService directly and read the system folders' XML files from disk to
 * see what each operation saved. Each operation returns an int that is 0 on success. The failing
 * cases check only that it is not 0, or also not -1. xUnit builds a new class instance per test,
 * so each test gets its own TestFolder and service. Media come from folder.Medium with a
 * comma-separated signature list, and a system is created in the folder before other operations
 * run on it.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;
using RobotStudio.Services.RobApi;
using RobotStudio.Services.RobApi.RobInstallInterop;
using Xunit;

namespace SystemBuilder.Tests
{
    /// <summary>The service's operations, called in-process as the service host calls them.</summary>
    public class ServiceTests
    {
        private readonly TestFolder _folder = new TestFolder();
        private readonly SystemBuilderService _service = new SystemBuilderService();

        /// <summary>
        /// Reloads system.xml on each call, so each assertion sees the file as the last operation
        /// left it.
        /// </summary>
        private XElement SystemXml(string system) => XElement.Load(Path.Combine(_folder[system], "system.xml"));

        [Fact]
        public void SystemOperationsChangeTheSystem()
        {
            string medium = _folder.Medium("RW6", "3,4");
            string system = _folder["Sys1"];
            // Key 0-3-RW6 reads as serial 0, signature 3 and program RW6, and 3 is on the medium.
            Assert.Equal(0, _service.CreateSystem(system, "0-3-RW6", medium));
            Assert.True(File.Exists(Path.Combine(system, "system.xml")));

            // Drive module 2 is checked through its DriveModule element appearing and then being
            // gone.
            Assert.Equal(0, _service.AddDriveModule(system, "0-4-RW6", 2));
            Assert.Equal("2", (string)SystemXml("Sys1").Element("DriveModule").Attribute("number"));
            Assert.Equal(0, _service.RemoveDriveModule(system, 2));
            Assert.Null(SystemXml("Sys1").Element("DriveModule"));

            string optionsFile = _folder["options-out.xml"];
            Assert.Equal(0, _service.GetSystemOptions(system, optionsFile));
            // The exported options must hold <Ref>B</Ref>. Otherwise Replace changes nothing and
            // the check for C below fails.
            File.WriteAllText(optionsFile, File.ReadAllText(optionsFile).Replace("<Ref>B</Ref>", "<Ref>C</Ref>"));
            Assert.Equal(0, _service.SetSystemOptions(system, optionsFile));
            // SetSystemOptions is expected to write the edited file into the system's own
            // options.xml.
            Assert.Equal("C", XElement.Load(Path.Combine(system, "options.xml")).Element("Ref").Value);

            // The AdditionalOption's name is expected to be the last part of the option's path,
            // Opt.
            Assert.Equal(0, _service.AddAdditionalOption(system, "0-3-Opt", _folder["Opt"]));
            Assert.Equal("Opt", (string)SystemXml("Sys1").Element("AdditionalOption").Attribute("name"));
            // The option's key 0-3-Opt differs from 0-3-RW6, so only the system's key is expected
            // to change.
            Assert.Equal(0, _service.ReplaceKeyString(system, "0-3-RW6", "1-3-RW6"));
            Assert.Equal("1-3-RW6", (string)SystemXml("Sys1").Attribute("key"));
            // Removal names the option by its name, not by its path.
            Assert.Equal(0, _service.RemoveAdditionalOption(system, "Opt"));
            Assert.Null(SystemXml("Sys1").Element("AdditionalOption"));
        }

        [Fact]
        public void CopyAndBackupMakeNewSystems()
        {
            string medium = _folder.Medium("RW6", "3,4");
            Assert.Equal(0, _service.CreateSystem(_folder["Sys1"], "0-3-RW6", medium));

            Assert.Equal(0, _service.CopySystem(_folder["Sys1"], _folder["Copy"]));
            // The copy keeps the source's key, so system.xml is expected to come across with it.
            Assert.Equal("0-3-RW6", (string)SystemXml("Copy").Attribute("key"));

            // Sys1 serves as the backup and Restored is the new system. Each of the two option
            // paths is expected to become an AdditionalOption, in the order given.
            Assert.Equal(0, _service.CreateSystemFromBackup(_folder["Restored"], _folder["Sys1"], medium, new[] { _folder["OptA"], _folder["OptB"] }));
            Assert.Equal(new[] { "OptA", "OptB" }, SystemXml("Restored").Elements("AdditionalOption").Select(o => (string)o.Attribute("name")));
        }

        [Fact]
        public void SystemScopedCallWithoutSystemReturnsTheHResult()
        {
            // Empty holds no system, so the call fails.
            int result = _service.AddDriveModule(_folder["Empty"], "0-4-RW6", 1);

            Assert.NotEqual(0, result);
            // The result must be the failure's own code, so it is neither 0 nor -1.
            Assert.NotEqual(-1, result);
        }

        [Fact]
        public void GenerateVirtualKeyPicksTheHighestSignatureOfTheKeyTypesParity()
        {
            // Of 3, 4, 7 and 10, the highest even signature is 10 and the highest odd one is 7.
            string medium = _folder.Medium("RW6", "3,4,7,10");

            // Key type 1 is expected to pick the even 10, and key type 0 below the odd 7.
            Assert.Equal(0, _service.GenerateVirtualKey(medium, false, (RobInstallKeyType)1, out string evenKey));
            // GetKeyStringInfo parses the generated key back into serial, signature and program
            // name, which is how the chosen signature is read.
            Assert.Equal(0, _service.GetKeyStringInfo(evenKey, out KeyStringInfo info));
            Assert.Equal(10u, info.SignatureNo);
            Assert.Equal(0, _service.GenerateVirtualKey(medium, true, (RobInstallKeyType)0, out string oddKey));
            Assert.Equal(0, _service.GetKeyStringInfo(oddKey, out info));
            Assert.Equal(7u, info.SignatureNo);
            Assert.Equal("RW6", info.ProgramName);

            string evenOnly = _folder.Medium("RW7", "4,10");
            // With only 4 and 10, key type 0 finds no odd signature, so the call fails and leaves
            // the key null.
            Assert.NotEqual(0, _service.GenerateVirtualKey(evenOnly, false, (RobInstallKeyType)0, out string none));
            Assert.Null(none);
        }

        [Fact]
        public void CheckFtpConnectionNeedsAListeningHost()
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The host string uses the name:port form.
            string host = "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;

            Assert.Equal(0, _service.CheckFTPConnection(host));
            listener.Stop();
            // With the listener stopped nothing accepts on that port, so the same check now fails.
            Assert.NotEqual(0, _service.CheckFTPConnection(host));
        }
    }
}
