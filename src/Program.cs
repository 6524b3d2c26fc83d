/*
 * Entry point that prepares the options file and UI culture, then dispatches on the command line.
 * The first argument can select a build, a key-info export or the named-pipe service; otherwise
 * the arguments are read as flags that choose which administration dialog or options editor opens.
 * Main turns the chosen path's result into the process exit code, with 3 reserved for any
 * exception that escapes. The API initialize and shutdown calls bracket all command-line work.
 */
using ABB.Robotics.RobotStudio;
using ABB.Robotics.RobotStudio.Diagnostics;
using Microsoft.Win32;
using RobotStudio.Services.RobApi.Desktop;
using RobotStudio.Services.RobApi.RobInstallInterop;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace SystemBuilder
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            int returnCode = 0;

            try
            {
                RobPlatformDesktopInit.Initialize();
                // Set the options to file.
                Options.SetFileName("SystemBuilderOptions.xml");
                // Every section other than SystemBuilder is removed from the options file, so only
                // that section remains after startup.
                string[] sections = (from s in Options.GetSections() where s != "SystemBuilder" select s).ToArray();
                foreach (string s in sections)
                {
                    Options.RemoveSection(s);
                }

                //store default value in settings file if  not exist
                string path = null;
                // A 64-bit process reads the 32-bit registry view path explicitly. If the key or
                // its MediaPool value is missing or empty, a fixed folder under Program Files
                // (x86) is used instead.
                var mediaPool = Registry.LocalMachine.OpenSubKey(
                    Environment.Is64BitProcess
                    ? @"SOFTWARE\Wow6432Node\ABB\Robotics IT\RobotWareOS"
                    : @"SOFTWARE\ABB\Robotics IT\RobotWareOS");
                if (mediaPool != null)
                {
                    path = mediaPool.GetValue("MediaPool") as string;
                    mediaPool.Dispose();
                }
                if (string.IsNullOrEmpty(path))
                {
                    path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), @"ABB Industrial IT\Robotics IT\MediaPool");
                }
                Options.SetDefaultValue("SystemBuilder", "MediaPool", path);

                // Set before any dialog is created, so localized resources load in the configured
                // language.
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(Options.Language);

                RobotStudioAPI.Initialize();

                returnCode = ParseCommandLine(args);

                // Skipped if ParseCommandLine throws; the exception goes straight to the catch
                // below.
                RobotStudioAPI.Shutdown();
            }
            catch (Exception e)
            {
                ApplicationLogger.LogException(e);
                returnCode = 3;
            }

            // The exit code is 0 by default, whatever the chosen mode returned, or 3 after an
            // exception.
            Environment.ExitCode = returnCode;
        }

        private static int ParseCommandLine(string[] args)
        {
            // Here the first argument is matched case-sensitively, unlike in the flag loop below,
            // and each mode reads its values from fixed positions after it.
            if (args.Length > 0)
            {
                switch (args[0])
                {
                    case "-build":
                        return SystemCreator.BuildSystem(args[1]); // expecting only one option switch.
                    case "-keyInfo":
                        return GetKeyInfo(args[1], args[2], args[3]);
                    case "-runService":
                        // Blocks until the service's idle loop ends, then reports 0.
                        SystemBuilderService.RunService(args[1], args[2]);
                        return 0;
                }
            }

            global::Interop.UiControllerSystem.IUiSystemAdministration systemAdministration = new global::Interop.UiControllerSystem.UiSystemAdministrationClass();

            string systemPool = "";
            string systemName = "";
            string ui = "";
            string hostAddress = "";
            string optionsFile = null;
            IntPtr parentWnd = IntPtr.Zero;

            // Flags are matched case-insensitively. Value flags advance i to consume the next
            // argument, and unknown arguments are ignored. For example, -SystemPool C:\Pools
            // -SystemName Sys1 sets both fields.
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i].ToLowerInvariant())
                {
                    case "-virtualkey":
                        systemAdministration.ShowVKGen(true);
                        break;
                    case "-testrack":
                        systemAdministration.IsInternalLic(true);
                        break;
                    case "-systempool":
                        i++;
                        systemPool = args[i];
                        break;
                    case "-systemname":
                        i++;
                        systemName = args[i];
                        break;
                    case "-ui":
                        i++;
                        ui = args[i];
                        break;
                    case "-hostaddress":
                        i++;
                        hostAddress = args[i];
                        break;
                    case "-parentwnd":
                        i++;
                        long hWnd;
                        // A value that does not parse as a long leaves parentWnd at zero, so the
                        // dialog is neither centred nor given an owner.
                        if (long.TryParse(args[i], out hWnd))
                        {
                            parentWnd = new IntPtr(hWnd);
                        }
                        break;
                    case "-optionsfile":
                        i++;
                        optionsFile = args[i];
                        break;
                }
            }

            // An empty host address yields a host with no pipe channel, so option requests use the
            // local options file.
            systemAdministration.SetHost(new UiSystemAdministrationHost(hostAddress));

            int returnCode = 0;
            // An unrecognized or empty -ui value goes to the default branch.
            switch (ui.ToLowerInvariant())
            {
                case "create":
                    // Either value alone is enough to prefill the wizard, while modify below needs
                    // both.
                    if (systemPool != "" || systemName != "")
                    {
                        // Provide input value beforhand.
                        systemAdministration.LaunchSystemWizard("NEW", systemPool, systemName);
                    }
                    else
                        systemAdministration.LaunchSystemWizard_New();

                    break;
                case "modify":
                    if (systemPool != "" && systemName != "")
                    {
                        systemAdministration.LaunchSystemWizard("MODIFY", systemPool, systemName);
                    }
                    else
                    {
                        systemAdministration.LaunchSystemAdmToolMainDialog(AppDomain.CurrentDomain);
                    }
                    break;
                case "createfrombackup":
                    systemAdministration.LaunchSystemWizard("BACKUP", systemPool, systemName);
                    break;
                case "importoptions":
                    // Import directly a options file, without running the SystemBuilder UI.
                    systemAdministration.LaunchImportSystemOptionDialog();
                    break;
                case "editoptions":
                    // Loads the system at pool\name and reads its options XML into the dialog; for
                    // example, pool C:\Systems and name Sys1 give C:\Systems\Sys1.
                    IRobInstallSystem robInstallSystem = new RobInstallSystemClass();
                    robInstallSystem.InitSystem(Path.Combine(systemPool, systemName));
                    robInstallSystem.GetSystemOptions(out string result);

                    ChangeOptionsDialog dlg = new ChangeOptionsDialog(result);
                    if (parentWnd != IntPtr.Zero)
                    {
                        // Runs on Load, once the dialog's window handle exists, so both the
                        // centring and the owner change act on a real window.
                        dlg.Load += (s, e) =>
                        {
                            Interop.CenterDialog(dlg, parentWnd);
                            // sets the owner of a dialog
                            Interop.SetWindowLongPtr(dlg.Handle, -8, parentWnd);
                        };
                    }

                    if (dlg.ShowDialog() == DialogResult.OK)
                    {
                        // 1 signals an accepted edit; a cancel leaves the code at 0 and the
                        // system's options untouched.
                        returnCode = 1;
                        dlg.GetOptionXml(out result);
                        robInstallSystem.SetSystemOptions(result);

                        // The edited XML is first written back to the system and then copied to a
                        // file, but only when -optionsfile was given.
                        if (optionsFile != null)
                        {
                            File.WriteAllText(optionsFile, result);
                        }
                    }
                    break;
                default:
                    // Launch the wizard
                    systemAdministration.LaunchSystemAdmToolMainDialog(AppDomain.CurrentDomain);
                    break;
            }

            return returnCode;
        }

        /// <summary>
        /// Treats each non-blank line of inFile as a key string and writes it to outFile, followed
        /// by serial number, signature number and program name, all tab-separated; blank lines are
        /// dropped. Returns 0, or -1 after logging any exception.
        /// </summary>
        private static int GetKeyInfo(string sysDir, string inFile, string outFile)
        {
            try
            {
                IRobInstallSystem robInstallSystem = new RobInstallSystemClass();
                // An empty system directory skips loading a system before the key lookups.
                if (!string.IsNullOrEmpty(sysDir))
                {
                    robInstallSystem.InitSystem(sysDir);
                }

                uint serialNo = 0;
                uint signatureNo = 0;
                string programName = null;

                List<string> lines = new List<string>();
                var keys = File.ReadAllLines(inFile);
                for(int i=0; i<keys.Length; i++)
                {
                    var line = keys[i];
                    if (!string.IsNullOrWhiteSpace(line))
                    {
                        // The three values are passed by ref and reused across iterations,
                        // starting at 0, 0 and null.
                        robInstallSystem.GetKeystringInfo(line, ref serialNo, ref signatureNo, ref programName);
                        lines.Add($"{line}\t{serialNo}\t{signatureNo}\t{programName}");
                    }
                }
                File.WriteAllLines(outFile, lines);
            }
            catch (Exception e)
            {
                ApplicationLogger.LogException(e);
                return -1;
            }

            return 0;
        }
    }
}
