/*
 * Declares a service contract that uses plain OperationContract attributes and no WebGet or
 * WebInvoke, so none of its operations has a URI template. The operations cover version and
 * session checks, registration, relay and network checks, track and fingerprint lookups, and a
 * series of library scan progress reports. Operations marked IsOneWay return void, and the caller
 * gets no reply or fault back, so their outcome cannot be observed from the calling side.
 */
using System;
using Syvolio.HomeDJ.ServiceModel;
using System.ServiceModel;
using Syvolio.HomeDJ.MIP;

namespace Syvolio.HomeDJ.Interfaces
{
    [ServiceContract]
    public interface ISrvService
    {
        [OperationContract]
        ServiceCallResult<CheckVersionStatus> CheckVersion(string loginInfo);

        [OperationContract]
        string GetLatestVersion();

        [OperationContract]
        ServiceCallResult<Guid> StartSession(string loginInfo);

        [OperationContract]
        string UninstallServer(string loginInfo);


        [OperationContract]
        ServiceCallResult<bool> CheckIp(string ip, int port);

        /// <summary>
        /// A one-way call returns to the client once the message is sent. A failure inside
        /// LogOpenPort, Ping or ConnectionInfo is never reported back to the caller.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void LogOpenPort(PortOpeningLogEntry entry);

        [OperationContract(IsOneWay = true)]
        void Ping(string token);

        [OperationContract]
        string RegisterUser(string email, string loginInfo);

        [OperationContract]
        string UnRegister(string loginInfo, string why);

        [OperationContract(IsOneWay = true)]
        void ConnectionInfo(string userName, ConnectionStatusInfo info);

        [OperationContract]
        ushort RelayGetBestServer();

        [OperationContract(IsOneWay = true)]
        void ProcessUploadedTracks(string token, bool isFull);

        [OperationContract(IsOneWay = true)]
        void ProcessUploadedNewTracks(string token);

        /// <summary>
        /// These track and fingerprint calls return WebResponse wrappers, while the version and
        /// session calls use ServiceCallResult. GetFingerPrint is the only one of these four that
        /// takes no token.
        /// </summary>
        [OperationContract]
        WebResponse<string[]> GetTrackFiles(string token, string artist, long albumHash, string album);

        [OperationContract]
        WebResponse<Track[]> GetTracks(string token, string artist, long albumHash, string album, string name);

        [OperationContract]
        WebResponse<bool> SaveFingerPrint(string token, FingerPrint print);

        [OperationContract]
        WebResponse<FingerPrint> GetFingerPrint(FingerPrint print);

        /// <summary>
        /// Every LibScan operation is a one-way report taking a token, except LibScanLog, which
        /// takes a user name instead.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void LibScanStarted(string token, int threads);

        [OperationContract(IsOneWay = true)]
        void LibScanEnded(string token, string reason);

        [OperationContract(IsOneWay = true)]
        void LibScanLibrary(string token, int total, int mixable, int validate, string msg, string cpu, string mem);

        [OperationContract(IsOneWay = true)]
        void LibScanAnalyzer(string token, int total, int mixable, int validate, string msg, string cpu, string mem);

        [OperationContract(IsOneWay = true)]
        void LibScanFailed(string token, string errorMsg, string errorCallStack);

        [OperationContract(IsOneWay = true)]
        void LibScanSaved(string token, int dbSize);

        [OperationContract(IsOneWay = true)]
        void LibScanFolders(string token, int folders);

        [OperationContract(IsOneWay = true)]
        void LibScanHeartbeat(string token, ServerState lib, ServerState val, string stat, string cpu, string mem);

        [OperationContract(IsOneWay = true)]
        void LibScanLog(string user, string message, string callStack);

        [OperationContract]
        ServiceCallResult<int> CheckServerIdConnection(string serverId, string gatewayIp, string localIp, string hostName);

        [OperationContract(IsOneWay = true)]
        void ReportServerError(ErrorInfo errorInfo);
    }
}
