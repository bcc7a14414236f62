/*
 * Keeps one TCP connection to a relay host, signs in with user credentials, and then answers relay
 * requests on a background thread. Open must run before Dispatch: Open connects, then
 * authenticates over the new stream and stores the GUID token that the relay returns. Dispatch
 * starts a loop that reads one message at a time. A 1-byte message is a heartbeat; any other
 * message is decoded into a request and raised through the Command event, and the handler's Result
 * is written back, encrypted unless NoEnc is set. The first failure stops the loop and raises
 * Failed at most once per instance. RelayCommandEventArgs carries the request and result between
 * the loop and the handler.
 */
using System;
using System.Net.Sockets;
using System.Runtime.Serialization;
using Enterprise.Diagnostics;
using Enterprise.ServiceModel;
using Syvolio.HomeDJ.Client.Shared;
using Syvolio.HomeDJ.Client.UnEncrypted;
using Syvolio.HomeDJ.Configuration;
using Syvolio.HomeDJ.Model.Security;
using Syvolio.HomeDJ.ServiceModel;
using Syvolio.HomeDJ.ServiceModel.Exceptions;
using Syvolio.HomeDJ.ServiceModel.RelayContracts;

namespace Syvolio.Privelix.ServiceLib.Relay
{
    /// <summary>
    /// Thrown by Connect when the relay server lookup returns port 0.
    /// </summary>
    [Serializable]
    public class NoRelayPortsFoundException : Exception
    {
        public NoRelayPortsFoundException() { }
        public NoRelayPortsFoundException(string message) : base(message) { }
        public NoRelayPortsFoundException(string message, Exception inner) : base(message, inner) { }
        protected NoRelayPortsFoundException(
          SerializationInfo info,
          StreamingContext context) : base(info, context)
        { }
    }

    public class RelayClient : IDisposable
    {
        /// <summary>
        /// Raised on the dispatcher thread for each decoded request. The handler must fill Result
        /// through Invoke or SetResult before returning, because the loop reads it right
        /// afterwards.
        /// </summary>
        public event EventHandler<RelayCommandEventArgs> Command { add { _commandEvent += value; } remove { _commandEvent -= value; } }
        private EventHandler<RelayCommandEventArgs> _commandEvent;

        private ushort _port;
        private static string ClassName = "RelayClient";
        private TcpClient _client;
        private HomeDJ.SocketStream _stream;
        private byte[] _buffer;
        private Guid _token;
        private string _userName;
        private string _password;
        private MyThread<int> dispatchThread;
        public event EventHandler<RelayFailedEventArgs> Failed { add { _failedEvent += value; } remove { _failedEvent -= value; } }
        /// <summary>
        /// Set by the first OnFailed call and never reset, so a reused instance raises Failed only
        /// once.
        /// </summary>
        private bool _failedState;
        private EventHandler<RelayFailedEventArgs> _failedEvent;
        protected string UserName { get { return this._userName; } }

        public RelayClient(string userName, string password)
        {
            this._userName = userName;
            this._password = password;
        }

        /// <summary>
        /// Connect has to come first, because Authenticate writes to and reads from the stream that
        /// Connect creates.
        /// </summary>
        public virtual void Open()
        {
            Connect();
            _buffer = new byte[65535];

            Authenticate(this._userName, this._password);
        }

        /// <summary>
        /// Each release has its own try block, so a failure closing the stream still lets the
        /// client close. Both fields are nulled in finally, so a repeated Close does nothing.
        /// </summary>
        public virtual void Close()
        {
            try { if (_stream != null) _stream.Close(); }
            catch { }
            finally { _stream = null; }
            try { if (_client != null) _client.Close(); }
            catch { }
            finally { _client = null; }
            _buffer = null;
        }

        private void Connect()
        {
            Logging.LogInfo(ClassName, "Connect", "Getting avaialble port for relay");
            _port = HSrvClient.relayGetBestServer();
            // Port 0 from the server lookup means no relay port is available.
            if (_port == 0)
            {
                Logging.LogWarn("Port not found");
                throw new NoRelayPortsFoundException("No relay ports found.");
            }
            string host = RequestUrls.RELAY_HOST;
            Logging.LogInfo(ClassName, "Connect", $"Trying to connect...: {host}:{Port}");
            HomeServerServicesClient.LogPortOpeningProcess(0, string.Empty, string.Empty, _port, "CONNECTING...");
            _client = new TcpClient();
            // Both timeouts are 60 seconds and are set on the underlying socket, which the
            // SocketStream wraps.
            _client.ReceiveTimeout = 60000;
            _client.SendTimeout = 60000;
            _client.Connect(RequestUrls.RELAY_HOST, _port);
            _stream = new HomeDJ.SocketStream(this._client.Client);

            Logging.LogInfo(ClassName, "Connect", $"Relay connected to port: {this._port}");
        }

        public virtual void Dispatch()
        {
            // Call only after Open; the dispatcher reads and writes over the authenticated stream.
            dispatchThread = new MyThread<int>("RelayDispatcher", Dispatcher);
            dispatchThread.Start(0);
        }

        protected virtual void OnCommand(RelayCommandEventArgs e)
        {
            if (_commandEvent != null)
                this._commandEvent(this, e);
        }

        protected virtual void OnFailed(RelayFailedEventArgs e)
        {
            // Only fire failed event once
            if (!_failedState)
            {
                this._failedState = true;
                if (_failedEvent != null)
                    this._failedEvent(this, e);
            }
        }

        /// <summary>
        /// Handles one message per iteration until cancelled or the first error. The step variable
        /// records the current stage, so Failed reports where the error happened.
        /// </summary>
        private void Dispatcher(int arg)
        {
            Logging.LogInfo(ClassName, "Dispatcher", "Relay dispatching");
            while (dispatchThread != null && !dispatchThread.IsCancellationRequested)
            {
                string step = string.Empty;
                try
                {
                    step = "Read";
                    var data = this.Read();
                    // Any message longer or shorter than one byte is treated as a request. A
                    // 1-byte message gets the 1-byte reply 'A', whatever its content.
                    if (data.Length != 1)
                    {
                        RelayRequest request = new RelayRequest().Decode(data);
                        if (request != null)
                        {
                            RelayCommandEventArgs e = new RelayCommandEventArgs();
                            e.Request = request;
                            Console.WriteLine(string.Format("Command received: {0}", request.Command));
                            step = string.Format("OnCommand: {0}", request.Command);
                            this.OnCommand(e);
                            var ret = e.Result;
                            // NoEnc is set by Invoke or SetResult when the value is a raw byte
                            // array. Everything else, such as serialized JSON, is encrypted with
                            // the Crypto keyed by Class1.Sec1.
                            if (!e.NoEnc)
                            {
                                ret = new Crypto(Class1.Sec1).Encrypt(e.Result);
                            }
                            step = string.Format("Write ret");
                            this.Write(ret);
                        }
                        else
                        {
                            // An undecodable message is thrown into the catch below, which ends
                            // the loop.
                            throw new Exception($"Connection failed. Unable to decode message: LEN: {data.Length}");
                        }
                    }
                    else
                    {
                        step = "Write hb";
                        this.Write(new byte[] { (byte)'A' }); // heartbeat
                    }
                }
                catch (Exception ex)
                {
                    Logging.LogError(string.Format("Failed process command. Error: {0}", ex.Message), ex);
                    try
                    {
                        // The connection is closed here only when nobody listens to Failed; when a
                        // handler is attached, the connection is left open for that handler.
                        if (this._failedEvent == null)
                        {
                            Close();
                        }
                    }
                    catch { }
                    try
                    {
                        this.OnFailed(new RelayFailedEventArgs(ex, step));
                    }
                    catch { }
                    // One failure ends the dispatcher thread; Dispatch must be called again to
                    // resume.
                    break;
                }
            }
        }

        public void Write(byte[] data)
        {
            // Writing is refused with InvalidOperationException when the client reports itself
            // disconnected.
            if (_client.Connected)
            {
                this._stream.Write(data);
            }
            else
            {
                throw new InvalidOperationException("Socket is not connected.");
            }
        }

        public byte[] Read()
        {
            return this._stream.Read();
        }

        public virtual ushort Port { get { return _port; } }

        /// <summary>
        /// The password is encrypted to base64 with the Crypto keyed by Class1.Sec2, and the whole
        /// LoginInfo is encrypted to bytes. The reply must be exactly 16 bytes to form a Guid. A
        /// reply of any other length, or null, makes the Guid constructor throw, which is reported
        /// as AuthenticationFailedException.
        /// </summary>
        private void Authenticate(string userName, string password)
        {
            Logging.LogInfo(ClassName, "Authenticate", string.Format("Trying to authenticate {0}...", userName));
            LoginInfo login = new LoginInfo();
            login.UserName = userName;
            login.Password = new Crypto(Class1.Sec2).EncryptToBase64(password);
            Write(login.EncryptToByte());
            byte[] response = Read();
            try
            {
                this._token = new Guid(response);
            }
            catch
            {
                throw new AuthenticationFailedException();
            }
            Logging.LogInfo(ClassName, "Authenticate", $"Relay authenticated: {this._token}");
        }

        /// <summary>
        /// Close runs first so the socket is released before the dispatcher thread is aborted.
        /// Handlers are then cleared so no further Command or Failed events reach subscribers.
        /// </summary>
        public virtual void Dispose()
        {
            this.Close();
            try
            {
                if (dispatchThread != null)
                    dispatchThread.Abort();
                dispatchThread = null;
            }
            catch { }
            _commandEvent = null;
            _failedEvent = null;
        }
    }

    public class RelayCommandEventArgs : EventArgs
    {
        public RelayRequest Request { get; set; }
        public byte[] Result { get; private set; }
        public bool NoEnc { get; set; }

        /// <summary>
        /// Runs the action and wraps its outcome in a RelayGenericResponse. An exception is logged
        /// and stored as ErrorType and ErrorMessage. For example, an action returning 5 yields a
        /// JSON body with Value 5, which the dispatcher then encrypts.
        /// </summary>
        public void Invoke<T>(Func<T> action)
        {
            var response = new RelayGenericResponse<T>();
            try
            {
                response.Value = action();
            }
            catch (Exception ex)
            {
                Logging.LogError(ex.Message, ex);
                response.ErrorType = ex.GetName();
                response.ErrorMessage = ex.Message;
            }
            // Raw bytes bypass serialization and encryption only when the action succeeded; errors
            // always go out as JSON.
            if (response.Value is byte[] bytes && string.IsNullOrEmpty(response.ErrorType))
            {
                this.NoEnc = true;
                this.Result = bytes;
            }
            else
            {
                this.Result = JsonSerializer.SerializeToBytes(response);
            }
        }

        /// <summary>
        /// Unlike Invoke, this does not check ErrorType, so any byte array value is sent raw, even
        /// one with error fields set.
        /// </summary>
        public void SetResult<T>(RelayGenericResponse<T> result)
        {
            if (result.Value is byte[] bytes)
            {
                NoEnc = true;
                this.Result = bytes;
            }
            else
            {
                this.Result = JsonSerializer.SerializeToBytes(result);
            }
        }
    }

    /// <summary>
    /// Carries the exception that stopped the dispatcher and the step label active when it was
    /// thrown.
    /// </summary>
    public class RelayFailedEventArgs : EventArgs
    {
        public RelayFailedEventArgs(Exception ex, string step)
        {
            this.Exception = ex;
            this.Step = step;
        }

        public Exception Exception { get; set; }
        public string Step { get; set; }
    }
}
