/*
 * Named-pipe WCF service that forwards each remote request to one of four installation COM objects
 * and reports the outcome as an integer code. RunService hosts the service, tells the caller
 * through a callback channel when it is ready and when it is leaving, and stays alive while
 * requests keep arriving. Each operation wraps its work in Execute, which can load a system first,
 * turns exceptions into return codes and marks the service as busy for the idle loop. Service
 * instances share state with that loop only through the static keep-alive flag.
 */
using Microsoft.Win32;
using RobotStudio.Services.RobApi;
using RobotStudio.Services.RobApi.RobInstallInterop;
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.ServiceModel;
using System.Threading;
using System.Windows.Forms;

namespace SystemBuilder
{
    /// <summary>
    /// One call at a time is processed on a service instance. Exceptions that escape Execute reach
    /// the client as fault details.
    /// </summary>
    [ServiceBehavior(IncludeExceptionDetailInFaults = true, ConcurrencyMode = ConcurrencyMode.Single)]
    internal class SystemBuilderService : IWcfSystemBuilderService, IDisposable
    {
        /// <summary>
        /// Static, so every service instance and the idle loop see the same flag: calls set it to
        /// true and the loop clears it before each wait.
        /// </summary>
        private static bool _keepAlive = true;

        private IRobInstallSystem _robInstallSystem;
        private IRobInstallMedia _robInstallMedia;
        private IRobInstallSystempool _robInstallSystempool;
        private IRobInstallController _robInstallController;

        public static void RunService(string serviceAddress, string callbackAddress)
        {
            AutoResetEvent shutdown = new AutoResetEvent(false);
            ServiceHost host = new ServiceHost(typeof(SystemBuilderService), new Uri[] { new Uri("net.pipe://localhost/" + serviceAddress) });
            host.AddServiceEndpoint(typeof(IWcfSystemBuilderService), new NetNamedPipeBinding(), "SystemBuilderService");
            host.Open();

            ChannelFactory<IWcfSystemBuilderCallback> callbackFactory =
                new ChannelFactory<IWcfSystemBuilderCallback>(new NetNamedPipeBinding(), new EndpointAddress("net.pipe://localhost/" + callbackAddress + "/SystemBuilderCallback"));
            IWcfSystemBuilderCallback callback = callbackFactory.CreateChannel();

            // Sent only after the host is open, so the caller can connect as soon as it receives
            // this.
            callback.Initialized();
            // Each pass clears the flag and waits up to 60 seconds. If no call sets the flag again
            // during the wait, the loop ends, so the service exits after one full minute with no
            // activity.
            while (_keepAlive)
            {
                _keepAlive = false;
                shutdown.WaitOne(TimeSpan.FromSeconds(60.0));
            }
            callback.Exiting();

            // The callback channel is closed before the host, after Exiting has been sent.
            callbackFactory.Close();
            host.Close();
        }

        /// <summary>
        /// Each service instance creates its own set of COM objects, so a system loaded by one
        /// instance is not loaded in another.
        /// </summary>
        public SystemBuilderService()
        {
            _robInstallSystem = new RobInstallSystemClass();
            _robInstallMedia = new RobInstallMediaClass();
            _robInstallSystempool = new RobInstallSystempoolClass();
            _robInstallController = new RobInstallControllerClass();
        }

        public void Dispose()
        {
        }

        public int CreateSystem(string systemPath, string key, string robotWarePath)
        {
            return Execute(null, () =>
            {
                _robInstallSystem.CreateSystem(systemPath, key, robotWarePath);
            });
        }

        public int CreateSystemFromBackup(string systemPath, string backupPath, string robotWarePath, string[] additionalOptions)
        {
            return Execute(null, () =>
            {
                // Options are joined with semicolons and their count is passed alongside: ["A",
                // "B"] gives "A;B" and 2. A null array throws inside the action, which returns -1.
                string additionalOptionsString = string.Join(";", additionalOptions);
                _robInstallSystem.InitBackup(backupPath, systemPath, robotWarePath, additionalOptionsString, (uint)additionalOptions.Length);
            });
        }

        public int CopySystem(string systemPath, string newPath)
        {
            return Execute(null, () =>
            {
                _robInstallSystempool.CopySystem(systemPath, newPath);
            });
        }

        public int GenerateVirtualKey(string robotWarePath, bool paint, RobInstallKeyType keyType, out string key)
        {
            string virtualKey = null;
            _keepAlive = true;
            int returnCode = Execute(null, () =>
            {
                _robInstallMedia.InitMedia(robotWarePath);
                ((IRobInstallMedia2)_robInstallMedia).GetRWProgramSignatureNr2(keyType, paint ? RobInstallOwner.RobInstallOwnerShared : RobInstallOwner.RobInstallOwnerStandard, out string signatures, out uint count);
                // The comma list is parsed as ushort values, only those where 1 - n % 2 equals the
                // key type's integer value are kept, and the largest one is used. A key type of 1
                // keeps even numbers, so "3,4,8" gives 8. No match or a non-numeric entry throws,
                // which Execute turns into -1.
                ushort last = signatures.Split(new char[] { ',' })
                    .Select(s => ushort.Parse(s)).Where(n => (1 - (n % 2)) == (int)keyType).OrderBy(n => n).Last();
                _robInstallMedia.GetVCKey(last, paint ? RobInstallOwner.RobInstallOwnerShared : RobInstallOwner.RobInstallOwnerStandard, out virtualKey);
            });
            // key is assigned even on failure; it stays null if the failure happens before
            // GetVCKey runs.
            key = virtualKey;
            return returnCode;
        }

        public int AddDriveModule(string systemPath, string key, ushort moduleNumber)
        {
            // Operations that pass a system path have that system loaded and the pool set before
            // the action runs; those passing null act without loading one.
            return Execute(systemPath, () =>
            {
                _robInstallSystem.AddDriveModule(key, moduleNumber);
            });
        }

        public int RemoveDriveModule(string systemPath, ushort moduleNumber)
        {
            return Execute(systemPath, () =>
            {
                _robInstallSystem.RemoveDriveModule(moduleNumber);
            });
        }

        public int GetSystemOptions(string systemPath, string optionsFile)
        {
            return Execute(systemPath, () =>
            {
                _robInstallSystem.GetSystemOptions(out string systemOptions);
                // Writes the options XML to optionsFile, replacing any existing file; a write
                // failure is reported as -1.
                File.WriteAllText(optionsFile, systemOptions);
            });
        }

        public int SetSystemOptions(string systemPath, string optionsFile)
        {
            return Execute(systemPath, () =>
            {
                // Reads the whole file as the new options XML; a missing file returns -1 before
                // any options are set.
                _robInstallSystem.SetSystemOptions(File.ReadAllText(optionsFile));
            });
        }

        public int SetProgramPath(string systemPath, RobInstallProgramType programType, string programName, string programPath)
        {
            return Execute(systemPath, () =>
            {
                _robInstallSystem.SetProgramPath(programType, programName, programPath);
            });
        }

        public int GetKeyStringInfo(string key, out KeyStringInfo info)
        {
            uint serialNo = 0;
            uint signatureNo = 0;
            string programName = null;

            int returnCode = Execute(null, () =>
            {
                _robInstallSystem.GetKeystringInfo(key, ref serialNo, ref signatureNo, ref programName);
            });

            // Built even on failure, holding whatever the call left in the three values, which
            // start at 0, 0 and null.
            info = new KeyStringInfo() { Key = key, SerialNo = serialNo, SignatureNo = signatureNo, ProgramName = programName };

            return returnCode;
        }

        public int AddAdditionalOption(string systemPath, string key, string programPath)
        {
            return Execute(systemPath, () =>
            {
                _robInstallSystem.AddAdditionalOption(key, programPath);
            });
        }

        public int RemoveAdditionalOption(string systemPath, string programName)
        {
            return Execute(systemPath, () =>
            {
                _robInstallSystem.RemoveAdditionalOption(programName);
            });
        }

        public int ReplaceKeyString(string systemPath, string oldKey, string newKey)
        {
            return Execute(systemPath, () =>
            {
                _robInstallSystem.ReplaceKeystring(oldKey, newKey);
            });
        }

        public int ChangeBootServer(string programPath, string hostAddress, string loginName, string password)
        {
            return Execute(null, () =>
            {
                _robInstallController.ChangeBootServer(programPath, hostAddress, loginName, password);
            });
        }

        public int CheckFTPConnection(string hostName)
        {
            return Execute(null, () =>
            {
                _robInstallController.CheckFTPConnection(hostName);
            });
        }

        public int EstablishConnection(string hostName, string loginName, string password)
        {
            return Execute(null, () =>
            {
                _robInstallController.EstablishConnection(hostName, loginName, password);
            });
        }

        /// <summary>
        /// Returns 0 on success, the HRESULT for COM failures, and -1 for other exceptions.
        /// Each call also marks activity for the idle loop. A non-empty path
        /// loads that system first and sets the pool to its parent folder, e.g. C:\Systems\Sys1
        /// gives pool C:\Systems.
        /// </summary>
        private int Execute(string systemPath, Action a)
        {
            _keepAlive = true;
            try
            {
                if (!string.IsNullOrEmpty(systemPath))
                {
                    _robInstallSystem.InitSystem(systemPath);
                    _robInstallSystempool.SetSystempoolPath(Path.GetDirectoryName(systemPath));
                }
                a();
            }
            catch (COMException e)
            {
                // COMException is caught first so that its HRESULT reaches the client; the general
                // catch only sees other exception types.
                return e.HResult;
            }
            catch (Exception)
            {
                return -1;
            }
            return 0;
        }
    }
}
