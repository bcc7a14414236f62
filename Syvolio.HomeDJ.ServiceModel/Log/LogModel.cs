/*
 * Plain public-field record holding a user name, two ServerState values, and status, CPU and
 * memory text.
 */
using System;
using Syvolio.HomeDJ.MIP;

namespace Syvolio.HomeDJ.ServiceModel.Log
{
    public class LibscanHeartbeatModel
    {
        public string UserName;
        public ServerState Library;
        public ServerState Analyzer;
        public string Stat;
        public string CPU;
        public string Memory;
    }
}
