// Stand-in for the contracts of the host application's named-pipe link (the host application's
// service library cannot be had here): the operations that the host calls on this program, the
// host's callback, and the host's own service that the administration UI asks.
using System.Runtime.Serialization;
using System.ServiceModel;
using RobotStudio.Services.RobApi.RobInstallInterop;

namespace RobotStudio.Services.RobApi
{
    [ServiceContract]
    public interface IWcfSystemBuilderService
    {
        [OperationContract]
        int CreateSystem(string systemPath, string key, string robotWarePath);
        [OperationContract]
        int CreateSystemFromBackup(string systemPath, string backupPath, string robotWarePath, string[] additionalOptions);
        [OperationContract]
        int CopySystem(string systemPath, string newPath);
        [OperationContract]
        int GenerateVirtualKey(string robotWarePath, bool paint, RobInstallKeyType keyType, out string key);
        [OperationContract]
        int AddDriveModule(string systemPath, string key, ushort moduleNumber);
        [OperationContract]
        int RemoveDriveModule(string systemPath, ushort moduleNumber);
        [OperationContract]
        int GetSystemOptions(string systemPath, string optionsFile);
        [OperationContract]
        int SetSystemOptions(string systemPath, string optionsFile);
        [OperationContract]
        int SetProgramPath(string systemPath, RobInstallProgramType programType, string programName, string programPath);
        [OperationContract]
        int GetKeyStringInfo(string key, out KeyStringInfo info);
        [OperationContract]
        int AddAdditionalOption(string systemPath, string key, string programPath);
        [OperationContract]
        int RemoveAdditionalOption(string systemPath, string programName);
        [OperationContract]
        int ReplaceKeyString(string systemPath, string oldKey, string newKey);
        [OperationContract]
        int ChangeBootServer(string programPath, string hostAddress, string loginName, string password);
        [OperationContract]
        int CheckFTPConnection(string hostName);
        [OperationContract]
        int EstablishConnection(string hostName, string loginName, string password);
    }

    [ServiceContract]
    public interface IWcfSystemBuilderCallback
    {
        [OperationContract]
        void Initialized();
        [OperationContract]
        void Exiting();
    }

    [DataContract]
    public class KeyStringInfo
    {
        [DataMember]
        public string Key { get; set; }
        [DataMember]
        public uint SerialNo { get; set; }
        [DataMember]
        public uint SignatureNo { get; set; }
        [DataMember]
        public string ProgramName { get; set; }
    }
}

namespace ABB.Robotics.RobotStudio
{
    [ServiceContract]
    public interface ISystemBuilderHost
    {
        [OperationContract]
        void GetLoginInfo(uint netscanId, out string userName, out string password, out string alias, out string location, out int uid);
        [OperationContract]
        string GetOption(string section, string key);
        [OperationContract]
        void SetOption(string section, string key, string value);
    }
}
