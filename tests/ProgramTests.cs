/*
 * Each test makes a TestFolder, writes its input files into it, runs the program through
 * folder.Run, and then checks three things: the exit code, the error text and the files the run
 * leaves behind. A -keyInfo run with an empty key file also serves to check what start does to
 * SystemBuilderOptions.xml. The -build test sends one install file through a chain of option
 * edits. It then checks both the new system's options.xml and its system.xml.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace SystemBuilder.Tests
{
    /// <summary>The program's start and its -build and -keyInfo modes, started with mono as users do.</summary>
    public class ProgramTests
    {
        [Fact]
        public void StartKeepsOnlyTheSystemBuilderSectionWithItsMediaPool()
        {
            var folder = new TestFolder();
            // The Other section and the SystemBuilder value Keep are there so the run can show
            // which of them survive start.
            File.WriteAllText(folder["SystemBuilderOptions.xml"],
                "<Options><Section name='Other'><Value key='X'>1</Value></Section><Section name='SystemBuilder'><Value key='Keep'>k</Value></Section></Options>");
            File.WriteAllText(folder["keys.txt"], "");

            // An empty key file gives -keyInfo nothing to read, so exit 0 here depends only on how
            // start handles the options file.
            Assert.Equal(0, folder.Run("-keyInfo", "", "keys.txt", "out.txt").ExitCode);

            // Single fails the test if the Other section, or any second section, is still in the
            // file.
            XElement section = XElement.Load(folder["SystemBuilderOptions.xml"]).Elements("Section").Single();
            Assert.Equal("SystemBuilder", (string)section.Attribute("name"));
            Assert.Equal("k", section.Elements().Single(v => (string)v.Attribute("key") == "Keep").Value);
            // The input gave no MediaPool, so a non-empty one means start wrote it in.
            Assert.NotEmpty(section.Elements().Single(v => (string)v.Attribute("key") == "MediaPool").Value);
        }

        [Fact]
        public void BuildCreatesTheSystemAndAppliesTheEdits()
        {
            var folder = new TestFolder();
            folder.Medium("RW6", "3,4,7,10");
            File.WriteAllText(folder["install.xml"], @"<Install>
  <RobotWarePath>RW6</RobotWarePath>
  <IsPaintSystem>false</IsPaintSystem>
  <SystemPath>Sys1</SystemPath>
  <Edits>
    <GetValue expr='/Options/Ref' varName='ref' />
    <ChangeValue elementName=""//Option[@name='##ref##']"" value='5' />
    <ResetValues elementName=""//Option[@name='C']"" />
    <Try><ChangeValue elementName=""//Option[@name='None']"" value='1' /></Try>
    <Catch><ChangeValue elementName=""//Option[@name='A']"" value='7' /></Catch>
    <AddDriveModule key='0-4-RW6' moduleNo='2' />
    <WriteSystemOptions />
    <ChangeValue elementName=""//Option[@name='A']"" value='8' />
    <ReadSystemOptions />
  </Edits>
</Install>");

            var result = folder.Run("-build", "install.xml");

            // result.Error becomes the assertion message, so a failed build shows the program's
            // error output.
            Assert.True(result.ExitCode == 0, result.Error);
            XElement options = XElement.Load(Path.Combine(folder["Sys1"], "options.xml"));
            // The test expects these values in document order. The 7 comes from the Catch edit,
            // which runs because the Try edit names the option 'None'. The 5 goes to the option
            // that the ref variable names, which GetValue read from /Options/Ref and ##ref## fills
            // in. The rest are zeros. The 8 set after WriteSystemOptions is not expected, so
            // ReadSystemOptions must bring back what was written.
            Assert.Equal(new[] { "7", "5", "0", "0" }, options.Descendants("Selected").Select(s => s.Value));
            XElement system = XElement.Load(Path.Combine(folder["Sys1"], "system.xml"));
            // The key is made from the highest odd signature.
            Assert.Equal("0-7-RW6", (string)system.Attribute("key"));
            // The AddDriveModule edit's moduleNo is expected back as the number attribute of the
            // system's DriveModule.
            Assert.Equal("2", (string)system.Element("DriveModule").Attribute("number"));
        }

        [Fact]
        public void BuildWithAMissingMediumFailsAndLogsTheInstallFile()
        {
            var folder = new TestFolder();
            // No NoSuchMedium folder is made, so the build fails at the medium.
            File.WriteAllText(folder["install.xml"], "<Install><RobotWarePath>NoSuchMedium</RobotWarePath></Install>");

            var result = folder.Run("-build", "install.xml");

            Assert.Equal(1, result.ExitCode);
            // The error output is expected to echo the install file's text and to name the
            // COMException type.
            Assert.Contains("<Install><RobotWarePath>NoSuchMedium", result.Error);
            Assert.Contains("COMException", result.Error);
        }

        [Fact]
        public void KeyInfoWritesALinePerKeyAndFailsOnAMissingKeyFile()
        {
            var folder = new TestFolder();
            // The file has three lines: a key, an empty line, and a key whose program name holds a
            // space.
            File.WriteAllText(folder["keys.txt"], "0-7-RW6\n\n1-10-RW6 Paint\n");

            Assert.Equal(0, folder.Run("-keyInfo", "", "keys.txt", "out.txt").ExitCode);
            // The empty line gives no output line. Each other line holds the key, serial,
            // signature and program name, separated by tabs. RW6 Paint stays whole, so only the
            // first two hyphens split a key.
            Assert.Equal(new[] { "0-7-RW6\t0\t7\tRW6", "1-10-RW6 Paint\t1\t10\tRW6 Paint" }, File.ReadAllLines(folder["out.txt"]));

            // A missing key file ends with exit code 255, unlike the 1 from a failed build.
            Assert.Equal(255, folder.Run("-keyInfo", "", "missing.txt", "out2.txt").ExitCode);
        }
    }
}
