// Stand-in for the RobotWare installer library's system pool and controller link (a COM library
// that cannot be had here). The pool copies system folders; the controller is a device and is not
// rebuilt: each call only opens a TCP connection to the host ("name" or "name:port", port 21 by
// default) and fails when it cannot be made. Login and password are not checked.
using System.IO;
using System.Net.Sockets;

namespace RobotStudio.Services.RobApi.RobInstallInterop
{
    public interface IRobInstallSystempool
    {
        void SetSystempoolPath(string path);
        void CopySystem(string systemPath, string newPath);
    }

    public interface IRobInstallController
    {
        void CheckFTPConnection(string host);
        void EstablishConnection(string host, string login, string password);
        void ChangeBootServer(string programPath, string host, string login, string password);
    }

    public class RobInstallSystempoolClass : IRobInstallSystempool
    {
        private string _poolPath = "";

        public void SetSystempoolPath(string path)
        {
            _poolPath = path ?? "";
        }

        /// <summary>Copies a system folder; a relative path is taken within the pool.</summary>
        public void CopySystem(string systemPath, string newPath)
        {
            string source = Path.Combine(_poolPath, systemPath);
            string target = Path.Combine(_poolPath, newPath);
            if (!File.Exists(Path.Combine(source, RobInstallSystemClass.SystemFile)))
            {
                throw RobInstallErrors.Fail(RobInstallErrors.NotFound, "No system in " + source);
            }
            if (Directory.Exists(target) || File.Exists(target))
            {
                throw RobInstallErrors.Fail(RobInstallErrors.AlreadyExists, "The copy's target already exists: " + target);
            }
            RobInstallErrors.CopyFolder(source, target);
        }
    }

    public class RobInstallControllerClass : IRobInstallController
    {
        public void CheckFTPConnection(string host)
        {
            Connect(host);
        }

        public void EstablishConnection(string host, string login, string password)
        {
            Connect(host);
        }

        public void ChangeBootServer(string programPath, string host, string login, string password)
        {
            if (!File.Exists(programPath) && !Directory.Exists(programPath))
            {
                throw RobInstallErrors.Fail(RobInstallErrors.NotFound, "Boot program not found: " + programPath);
            }
            Connect(host);
        }

        private static void Connect(string host)
        {
            string[] parts = host.Split(':');
            int port = parts.Length > 1 ? int.Parse(parts[1]) : 21;
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    client.Connect(parts[0], port);
                }
            }
            catch (SocketException e)
            {
                // HRESULT_FROM_WIN32 of the socket error.
                throw RobInstallErrors.Fail(unchecked((int)0x80070000) | (e.ErrorCode & 0xFFFF), "No connection to controller " + host + ": " + e.Message);
            }
        }
    }
}
