/*
 * Opens a WebSocket to a relay, through an HTTP CONNECT proxy when one is configured, and waits
 * for it to open. It then sends an encrypted authorize request and waits for a text reply of "OK".
 * After that, each binary frame from the relay is read as a JSON request and dispatched to the
 * matching IService method, and the result goes back as a binary frame. The constructor and
 * Authorize coordinate with the socket's event handlers through _event: a handler stores its error
 * or message and signals only while _event is non-null. Outside callers create instances through
 * Connect, since the constructor is private.
 */
using SuperSocket.ClientEngine;
using System;
using System.Collections.Generic;
using System.IO;
using Syvolio.HomeDJ.ServiceModel;
using System.Threading;
using Syvolio.HomeDJ.Client.Shared.Net;
using Syvolio.HomeDJ.Interfaces;
using Syvolio.HomeDJ.ServiceModel.Exceptions;
using Syvolio.HomeDJ.ServiceModel.RelayContracts;
using WebSocket4Net;
using ErrorEventArgs = SuperSocket.ClientEngine.ErrorEventArgs;

namespace Syvolio.HomeDJ.Client.Shared.WSC

{
    public class WebSocketRelay : IDisposable
    {

        private WebSocket4Net.WebSocket _client;
        /// <summary>
        /// Non-null only while the constructor or Authorize is blocked waiting; the handlers use it
        /// to tell whether anyone is waiting.
        /// </summary>
        private AutoResetEvent _event;
        /// <summary>
        /// Socket error captured during a wait, checked by the constructor after the wait returns.
        /// </summary>
        private ErrorEventArgs _exception;
        /// <summary>
        /// Last text message received during a wait; Authorize expects it to be exactly "OK".
        /// </summary>
        private string _msg;
        private IService _service;

        /// <summary>
        /// Setting _event wakes a thread blocked in a connect or authorize wait, so it does not sit
        /// out the full minute. Because _client is nulled afterwards, a second call skips the
        /// close.
        /// </summary>
        public void Dispose()
        {
            if (_client != null)
            {
                _client.Close();
                _client.Dispose();

            }
            if (_event != null)
            {
                _event.Set();

            }
            _client = null;
        }


        /// <summary>
        /// Connects synchronously: it throws on timeout or socket error, and the socket is disposed
        /// before the exception propagates.
        /// </summary>
        private WebSocketRelay(string url, IService service)
        {
            _service = service;
            // Runs before the proxy state is read, so the check below sees initialized settings.
            ProxyUtility.Init();
            _client = new WebSocket4Net.WebSocket(url, "", WebSocketVersion.Rfc6455);
            if (Enterprise.Net.Proxy.IsInititalized && (Enterprise.Net.Proxy.ProxyUri != null))
            {

                _client.Proxy = new MyHttpConnectProxy(new System.Net.IPEndPoint(Enterprise.Net.Proxy.ProxyAddress, Enterprise.Net.Proxy.ProxyUri.Port));
            }
            _client.Opened += _client_Opened;
            _client.Error += _client_Error;
            _client.MessageReceived += _client_MessageReceived;
            _client.DataReceived += _client_DataReceived;
            // The event is assigned before Open so that an Opened event that fires quickly is not
            // missed.
            AutoResetEvent e = _event = new AutoResetEvent(false);
            try
            {
                _client.Open();
                // Waits up to 60,000 ms (1000 * 60) for either Opened or Error to signal.
                if (!_event.WaitOne(1000 * 60))
                {
                    throw new TimeoutException(string.Format("Timeout while trying to connect to {0}", url));
                }
                // The error handler also signals the event, so a successful wait can still mean
                // failure.
                if (_exception != null)
                {
                    throw new Exception(string.Format("Failed to connected to '{0}'. Error: {1}", url, _exception.Exception.Message));
                }
            }
            catch
            {
                Dispose();
                throw;
            }
            finally
            {
                // The field is cleared before the handle is disposed, so handlers that fire later
                // skip Set instead of touching a disposed event.
                _event = null;
                if (e != null)
                {
                    e.Dispose();

                }
            }
            this._event = null;
        }
        /// <summary>
        /// Builds the connection, then authorizes it; if authorization throws, the connection is
        /// disposed and the exception is rethrown.
        /// </summary>
        public static WebSocketRelay Connect(string url, Guid token, IService service)
        {
            var client = new WebSocketRelay(url, service);
            try
            {
                client.Authorize(token);
            }
            catch
            {
                client.Dispose();
                throw;
            }
            return client;
        }

        private void Authorize(Guid token)
        {
            // Cleared so that an earlier message cannot be taken for this reply.
            _msg = null;
            var r = new WebSocketRequest();
            r.Command = WebSocketRequest.CMD_AUTHORIZE;
            r.Token = token;
            AutoResetEvent e = _event = new AutoResetEvent(false);
            try
            {


                _client.Send(r.Encrypt());
                // The wait ends on any text message or any socket error. An error leaves _msg
                // null, which below becomes "blank response".
                if (!_event.WaitOne(60000))
                {
                    throw new TimeoutException(string.Format("Timeout while authorizing {0}", token));
                }
            }
            finally
            {
                _event = null;
                if (e != null)
                {
                    e.Dispose();

                }
                _event = null;
            }
            // Anything other than exactly "OK" fails. For example, null is reported as "blank
            // response" and "DENIED" is reported as-is.
            if (_msg != "OK")
            {
                if (_msg == null)
                {
                    _msg = "blank response";
                }
                throw new AuthenticationFailedException(_msg);

            }
        }

        /// <summary>
        /// Handles a request pushed by the relay as a binary JSON frame. The request token is
        /// passed to the service as a string, and every request is answered with exactly one frame.
        /// </summary>
        private void _client_DataReceived(object sender, DataReceivedEventArgs e)
        {
            byte[] response = null;
            var req = JsonSerializer.Deserialize<WebSocketRequest>(e.Data);
            switch (req.Command)
            {
                case "CheckConnection":
                    response = JsonSerializer.SerializeToBytes(_service.CheckConnection(req.Token.ToString()));
                    break;

                case "CheckVersion":
                    response = JsonSerializer.SerializeToBytes(_service.CheckVersion(req.Token.ToString()));
                    break;

                case "ClearArtworkCache":
                    response = JsonSerializer.SerializeToBytes(_service.ClearArtworkCache(req.Token.ToString()));
                    break;

                case "CreateMix":
                    response = JsonSerializer.SerializeToBytes(_service.CreateMix(req.Token.ToString(),
                        JsonSerializer.Deserialize<CreateMixRequest>(req.Data).Count,
                        JsonSerializer.Deserialize<CreateMixRequest>(req.Data).Style,
                        JsonSerializer.Deserialize<CreateMixRequest>(req.Data).Variety,
                        JsonSerializer.Deserialize<CreateMixRequest>(req.Data).MixGenre,
                        JsonSerializer.Deserialize<CreateMixRequest>(req.Data).Seeds,
                        JsonSerializer.Deserialize<CreateMixRequest>(req.Data).RejectSize));

                    break;

                // The stream's bytes are copied into memory. A null stream yields a zero-length
                // array, not null, so a zero-length frame is sent.
                case "GetArtwork2":
                    using (MemoryStream ms = new MemoryStream())
                    using (Stream s = _service.GetArtwork2(req.Token.ToString(),
                        JsonSerializer.Deserialize<GetArtworkRequest2>(req.Data).Artist,
                        JsonSerializer.Deserialize<GetArtworkRequest2>(req.Data).Album,
                        JsonSerializer.Deserialize<GetArtworkRequest2>(req.Data).Name,
                        JsonSerializer.Deserialize<GetArtworkRequest2>(req.Data).Thumb))
                    {
                        if (s != null) s.CopyTo(ms);
                        ms.Position = 0;
                        response = ms.ToArray();

                    }
                    break;
                case "GetServerState":
                    var _ = JsonSerializer.Deserialize<CreateMixRequest>(req.Data);
                    response = JsonSerializer.SerializeToBytes(_service.GetServerState(req.Token.ToString()));
                    break;
                case "PushUpdate":
                    response = JsonSerializer.SerializeToBytes(_service.PushUpdate(req.Token.ToString(),
                        JsonSerializer.Deserialize<PushUpdateRequest>(req.Data).Version));
                    break;
                case "RefreshLibrary":
                    response = JsonSerializer.SerializeToBytes(_service.RefreshLibrary(req.Token.ToString()));

                    break;
                case "StartLibraryScan":
                    _service.StartLibraryScan(req.Token.ToString());
                    break;
                case "StopConversion":
                    _service.StopConversion(req.Token.ToString(),
                        JsonSerializer.Deserialize<StopConversionRequest>(req.Data).FileName);
                    break;
                case "ValidateToken":
                    response = JsonSerializer.SerializeToBytes(_service.ValidateToken(req.Token.ToString()));
                    break;
                case "GetPreview":
                    using (MemoryStream ms = new MemoryStream())
                    using (Stream s = _service.GetPreview(req.Token.ToString(),
                        JsonSerializer.Deserialize<GetPreviewRequest>(req.Data).TrackId))
                    {
                        if (s != null) s.CopyTo(ms);
                        ms.Position = 0;
                        response = ms.ToArray();
                    }
                    break;
            }
            // Unknown commands, StartLibraryScan and StopConversion leave response null; they are
            // answered with a single zero byte.
            if (response != null)
            {
                _client.Send(response, 0, response.Length);
            }
            else
            {
                _client.Send(new byte[1], 0, 1);
            }
        }

        private void _client_Opened(object sender, EventArgs e)
        {
            // The field is copied to a local so that a waiting thread nulling it cannot cause a
            // null dereference. A race with disposal is absorbed by the catch.
            var ev = _event;
            if (ev != null)
            {
                try
                {
                    ev.Set();
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }

        private void _client_Error(object sender, ErrorEventArgs e)
        {
            var ev = _event;
            if (ev != null)
            {
                // Stored before Set so the woken constructor sees it. Errors that arrive while
                // nobody is waiting are not recorded.
                _exception = e;
                try
                {
                    ev.Set();
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }

        private void _client_MessageReceived(object sender, MessageReceivedEventArgs e)
        {

            var ev = _event;
            if (ev != null)
            {
                // Stored before Set so that Authorize reads this message once it wakes.
                _msg = e.Message;
                try
                {
                    ev.Set();
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }
    }
}
