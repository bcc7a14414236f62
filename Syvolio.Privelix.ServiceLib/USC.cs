/*
 * Opens a secure websocket to a fixed host on a given port, authenticates a player over it, and
 * then serves binary commands from the far end. Each command is passed to the base class and
 * answered with a JSON-encoded reply. Construction blocks until the socket reports Opened, and
 * retries once without the proxy when a proxy address is configured and the first attempt times
 * out. Connect then sends an authorization request and waits for the first text message, which
 * must be a welcome for the connection to be returned. The event handlers write m_sLastMessage,
 * which ConnectSocket reads to report why a login failed.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using SuperSocket.ClientEngine;
using Syvolio.HomeDJ.Client.UnEncrypted;
using Syvolio.HomeDJ.ClientShared;
using Syvolio.HomeDJ.Client.UnEncrypted.Shared;
using WebSocket4Net;
using Syvolio.HomeDJ.ServiceModel.RelayContracts;
using Syvolio.HomeDJ.Shared;
using Enterprise;
using Enterprise.Data;
using Enterprise.Data.Ado;
using Enterprise.Net;
using Enterprise.Web;
using Enterprise.Serialize;
using Syvolio.HomeDJ.ServiceModel;
using Newtonsoft.Json;
using Syvolio.HomeDJ.ServiceModel.List_Back;
namespace Syvolio.Privelix.ServiceLib
{
	public class USC : JSC
	{
		/// <summary>
		/// The url argument is only logged; the socket address is built from RequestUrls.WSS_HOST
		/// and port. The open runs on a RequestThread while this thread waits for the Opened event.
		/// A connection that never opens therefore costs up to 60 seconds per attempt, or 120
		/// seconds with the fallback.
		/// </summary>
		private USC(string url, WebSocketVersion version, int port)
		{
			m_nPort = port;
			Log.Write(0, string.Empty, string.Empty, port, "Connecting " + url);
			WebSocketConfiguration.Initialize();
			m_oWebSock = new WebSocket4Net.WebSocket("wss://" + RequestUrls.WSS_HOST + ":" + port, string.Empty, version);
			// The proxy is attached only when MustUpgrade.Enabled() is true and a proxy address is
			// set; a missing proxy port becomes 0.
			if(MustUpgrade.Enabled())
			{
				if(Enterprise.Lang.IsNotNull(Enterprise.Net.Proxy.ProxyAddress, null))
				{
					Log.Write(0, string.Empty, string.Empty, port, "Setting Proxy " + url + " to " + Enterprise.Net.Proxy.ProxyAddress + ":" + Enterprise.Net.Proxy.ProxyPort.NullTo(0));
					HttpProxyConnector proxy = new HttpProxyConnector(new IPEndPoint(Enterprise.Net.Proxy.ProxyAddress, (int)Enterprise.Net.Proxy.ProxyPort.NullTo(0)));
					m_oWebSock.Proxy = proxy;
				}
			}
			EventHandler<SuperSocket.ClientEngine.ErrorEventArgs> errorEventHandler = OnWebSockError;
			this.m_oWebSock.Error += errorEventHandler;

			EventHandler closedEventHandler = OnWebSockClosed;
			this.m_oWebSock.Closed += closedEventHandler;
			EventHandler<WebSocket4Net.DataReceivedEventArgs> dataReceivedEventHandler = OnWebSockDataReceived;
			this.m_oWebSock.DataReceived += dataReceivedEventHandler;

			EventHandler<MessageReceivedEventArgs> messageReceivedEventHandler = OnWebSockMessageReceived;
			this.m_oWebSock.MessageReceived += messageReceivedEventHandler;
			// fallback is set only when the first wait times out with a proxy address present;
			// without one the timeout is thrown instead.
			bool fallback = false;
			var waiter = new AutoResetEvent(false);
			try
			{
				EventHandler opened = (sender, args) =>
				{
					Log.Write(0, RequestUrls.WSS_HOST, string.Empty, port, "InvokeDelay: pingTimerCallback_AfterConnectedOpened");
					waiter.Set();
				};
				this.m_oWebSock.Opened += opened;
				// Queue(0) passes 0 as the delay argument, which ExecuteOpen ignores.
				new RequestThread<int>("Connect", new Action<int>(ExecuteOpen)).Queue(0);
				if (!waiter.WaitOne(60000))
				{
					if (!Enterprise.Lang.IsNotNull(Enterprise.Net.Proxy.ProxyAddress, null))
						throw new System.TimeoutException("Timeout trying to connect the player websocket. Contact support@helpdesk.example, port " + port);
					fallback = true;
				}
			}
			finally { if(waiter != null) waiter.Close(); }
			// The replacement socket gets the same four handlers but no proxy, and CloseWeb runs
			// on the old socket before it is replaced.
			if (fallback == true)
			{
				if(Enterprise.Lang.IsNotNull(Enterprise.Net.Proxy.ProxyAddress, null))
				{
					Log.Write(0, string.Empty, string.Empty, port, "Fallback to regular connection");
					CloseWeb();
					var fallbackWaiter = new AutoResetEvent(false);
					try
					{
						Log.Write(0, string.Empty, string.Empty, port, "Switching to conventional connection!");

						m_oWebSock = new WebSocket4Net.WebSocket("wss://" + RequestUrls.WSS_HOST + ":" + port, string.Empty, version);
						this.m_oWebSock.Error += OnWebSockError;
						this.m_oWebSock.Closed += OnWebSockClosed;
						this.m_oWebSock.DataReceived += OnWebSockDataReceived;
						this.m_oWebSock.MessageReceived += OnWebSockMessageReceived;

						// This lambda only signals, so the log line for this attempt is written by
						// the queued open action instead.
						EventHandler fallbackOpened = (sender, args) => fallbackWaiter.Set();
						this.m_oWebSock.Opened += fallbackOpened;
						new RequestThread<int>("ConnectWithoutProxy", new Action<int>(delay =>
						{
							Log.Write(0, RequestUrls.WSS_HOST, string.Empty, port, "InvokeDelay: pingTimerCallback_AfterConnectedOpened");
							m_oWebSock.Open();
						})).Queue(0);
						if (!fallbackWaiter.WaitOne(60000))
							throw new System.TimeoutException("Timeout trying to connect the player websocket. Contact support@helpdesk.example, port " + port);
					}
					finally { if(fallbackWaiter != null) fallbackWaiter.Close(); }
				}
			}
		}


		/// <summary>
		/// Most recent status text: the last text message received, or a marker written by the
		/// error, close or binary handlers.
		/// </summary>
		private string m_sLastMessage;
		private int m_nPort;
		/// <summary>
		/// A non-blank reply from ConnectSocket means login failed; the socket is closed and the
		/// reply is deserialized into an exception that is thrown.
		/// </summary>
		public static USC Connect(string url, int port, System.Guid playerId)
		{
			var connection = new USC(url, WebSocketVersion.Rfc6455, port);

			var response = connection.ConnectSocket(playerId);

			if (!Lang.Blank(response))
			{
				connection.CloseWeb();
				throw JsonSerialization.DeserializeWithException(response);
			}

			return connection;

		}

		private static String LogCategory = "WebSocket";

		/// <summary>
		/// Returns an empty string on success. Otherwise it returns a reason: a timeout note with
		/// the player id and last message, or the last message itself when it is not like
		/// "Welcome". Throws when the socket is not Open.
		/// </summary>
		private string ConnectSocket(Guid playerId)
		{
			var req = new WebSocketAuthorizationRequest();
			req.PlayerId = playerId;
			req.Software = ClientSettings.WebSocketSoftware;

			var json = JsonSerialization.Serialize(req);

			string reason = string.Empty;

			var waiter = new System.Threading.AutoResetEvent(false);
			// SocketConnected is published before sending, so a reply that arrives right after
			// Send can still signal it. The finally clears it, so later text messages signal
			// nothing.
			this.SocketConnected = waiter;
			try
			{
				// Cleared so that text left over from the open phase cannot pass as the reply.
				m_sLastMessage = string.Empty;

				if (m_oWebSock.State == WebSocketState.Open)
				{
					m_oWebSock.Send(json);
				}
				else
				{
					throw WebException.Create("State was not Open, instead " + m_oWebSock.State);
				}

				// Only a text message sets the waiter. An error or close during the wait therefore
				// shows up only after the 60-second timeout, through the text it left in
				// m_sLastMessage.
				if (!SocketConnected.WaitOne(60000))
				{
					reason = "Timeout after login:" + playerId + ":" + m_sLastMessage;
					return reason;
				}

			}
			finally
			{
				this.SocketConnected = null;
				if(waiter != null) waiter.Close();
			}


            // Any text that does not match "Welcome" is returned as the failure reason.
            if(!StringIs.Like(m_sLastMessage, "Welcome"))
				return m_sLastMessage;

			return string.Empty;
		}

		/// <summary>
		/// Records the error text for ConnectSocket before the base class handles the error.
		/// </summary>
		void OnWebSockError(object sender, SuperSocket.ClientEngine.ErrorEventArgs e)
		{

			this.m_sLastMessage = "Web Socket Error:" + Log.FormatError(e.Exception);

			base.OnWebSockError(e);
		}


		void OnWebSockClosed(object sender, EventArgs e)
		{
			this.m_sLastMessage = "Socket2:Closed";
			OnWebSockClosed(e);
		}
		/// <summary>
		/// During login this message becomes ConnectSocket's reply; afterwards it is only stored.
		/// </summary>
		void OnWebSockMessageReceived(object sender, MessageReceivedEventArgs e)
		{
			try
			{
				var message = e.Message;
				this.m_sLastMessage = message;
				if (SocketConnected != null)
				{
					SocketConnected.Set();
				}
			}
			catch (Exception ex)
			{
				this.m_sLastMessage = "ErrSocket:" + Log.FormatError(ex);
			}
		}
		/// <summary>
		/// Handles one binary command per frame: deserialize it, dispatch it to the base handler,
		/// and send messageData.Response back as JSON bytes.
		/// </summary>
		void OnWebSockDataReceived(object sender, WebSocket4Net.DataReceivedEventArgs e)
		{
			try
			{
				this.m_sLastMessage = "EnteringBinarySocket";
				Guid messageId = Guid.Empty;
				string requestType = string.Empty;
				byte[] response = null;
				try
				{
					// A null frame and a null Response both go to the catch below. That catch can
					// answer with an error response only once a message id has been read, so a
					// frame that fails to deserialize gets no reply.
					if (e.Data == null)
						throw new InvalidOperationException("Got empty response on data socket");
					LaunchCommon.LogWrite(LogCategory, "Received", "Binary length:" + e.Data.Length);
					WebSocketCommand command = BinaryCommandSerializer.Deserialize(BinarySerialization.Current, e.Data, TypeFilterUtility.Interface);

					messageId = command.MessageId;

					requestType = command.RequestType;
					LaunchCommon.LogWrite(LogCategory, "Received", "[RequestType=" + command.RequestType);

					var messageData = new WebSocketMessageData();
					messageData.Command = command;
					OnWebSockMessageReceived(messageData);

					if (messageData.Response != null)
					{

						response = JsonSerialization.SerializeToBytes(messageData.Response);

					}

					if (response == null)
					{
						throw new InvalidOperationException("No response from processing request message " + messageId + " " + requestType);
					}

				}
				catch (Exception ex)
				{
					LaunchCommon.LogError("Error Processing Binary Request " + requestType + " " + Log.FormatError(ex), ex);
					// Guid.Empty means the command id is unknown, so there is no request to
					// answer.
					if (messageId != Guid.Empty)
					{
						var errorResponse = new WebSocketResponse(messageId);
						errorResponse.Error = ErrorResponse.Create("SocketProcessingError", QE.Describe(ex), "Error", Log.FormatError(ex));
						response = JsonSerialization.SerializeToBytes(errorResponse);
					}
				}

				if (response != null)
				{
					if (m_oWebSock.State == WebSocketState.Open)
					{
						m_oWebSock.Send(response, 0, response.Length);
					}
					else
					{
						throw WebException.Create("State was not Open, instead " + m_oWebSock.State);
					}
				}

			}
			catch (Exception ex)
			{
				LaunchCommon.LogError(Log.FormatError(ex), ex);
				// A failure while sending, including a socket that is no longer Open, is reported
				// to the base error handler and the connection is closed.
				base.OnWebSockError(new SuperSocket.ClientEngine.ErrorEventArgs(ex));

				CloseWeb();
			}

		}


	    /// <summary>
	    /// The delay argument is not used.
	    /// </summary>
	    void ExecuteOpen(int delay)
		{
			m_oWebSock.Open();
		}





	}
}
