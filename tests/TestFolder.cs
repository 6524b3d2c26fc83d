using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

// Tests change the current folder and start the program's Main, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SystemBuilder.Tests
{
    /// <summary>A new temporary folder, with a RobotWare medium made in it and the program started in it.</summary>
    class TestFolder
    {
        public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "sb-" + Guid.NewGuid().ToString("N"));

        public TestFolder()
        {
            Directory.CreateDirectory(Path);
        }

        public string this[string name] => System.IO.Path.Combine(Path, name);

        /// <summary>A medium named name with these signatures and options A, B and C, each selected 1.</summary>
        public string Medium(string name, string signatures)
        {
            Directory.CreateDirectory(this[name]);
            File.WriteAllText(System.IO.Path.Combine(this[name], "signatures.txt"), signatures);
            File.WriteAllText(System.IO.Path.Combine(this[name], "options.xml"),
                "<Options><Ref>B</Ref><Option name='A'><Selected>1</Selected></Option><Option name='B'><Selected>1</Selected></Option>"
                + "<Option name='C'><Selected>1</Selected><Sub><Selected>1</Selected></Sub></Option></Options>");
            return this[name];
        }

        /// <summary>Starts the program with mono here, as users do, and returns its exit code and standard error.</summary>
        public (int ExitCode, string Error) Run(params string[] args)
        {
            string exe = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SystemBuilder.exe");
            var info = new ProcessStartInfo("mono", string.Join(" ", new[] { exe }.Concat(args).Select(a => "\"" + a + "\"")))
            {
                WorkingDirectory = Path,
                UseShellExecute = false,
                RedirectStandardError = true,
            };
            using (Process process = Process.Start(info))
            {
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();
                return (process.ExitCode, error);
            }
        }
    }
}
