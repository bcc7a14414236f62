/*
 * Event args that pair a decoded relay command with the response a handler fills in.
 */
using System;
using Syvolio.HomeDJ.ServiceModel.RelayContracts;

namespace Syvolio.Privelix.ServiceLib.Relay
{
    public class WebSocketRelayCommand : EventArgs
    {
        public WebSocketCommand Command { get; set; }
        public WebSocketResponse Response { get; set; }
    }
}
