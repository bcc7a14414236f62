/*
 * Uploads a local file to a TCP upload server in 64 KB chunks, after a login handshake that names
 * the user and the upload kind. TcpFileUploadTypesExt maps each supported upload kind to the wire
 * token that both the handshake and the HTTP zip upload send. TcpFileUpload opens its socket
 * lazily inside Send, so a caller only constructs it, calls Send and disposes it, and the socket
 * lives in one field that Dispose closes.
 */
using System;
using System.IO;
using System.Net.Sockets;
using Enterprise.Diagnostics;
using Syvolio.HomeDJ.Client.UnEncrypted;
using Syvolio.HomeDJ.Configuration;
using Syvolio.HomeDJ.ServiceModel.FileUploadContracts;
using System.Text;
using Newtonsoft;
using Newtonsoft.Json;
using System.Web;
using Privelix.LocalStorage;
using Syvolio.HomeDJ.ServiceModel;
using System.Linq;
using System.ServiceModel;
using Syvolio.HomeDJ.ServiceModel.Exceptions;
using Syvolio.HomeDJ.ServiceModel.Scan;
using Enterprise;
using RestSharp;
using Syvolio.Privelix.RestClients;
using Syvolio.Privelix.Client.Interfaces;

namespace Syvolio.HomeDJ.Client.Shared
{
    public static class TcpFileUploadTypesExt
    {
        /// <summary>
        /// Only the four listed kinds are mapped; any other value throws NotImplementedException,
        /// which callers hit before any network traffic.
        /// </summary>
        public static string Stringitify(this TcpFileUploadTypes type)
        {
            switch (type)
            {
                case TcpFileUploadTypes.ReplayGain:
                    return "replaygain";
                case TcpFileUploadTypes.Database_Zip:
                    return "db_full";
                case TcpFileUploadTypes.Database_New:
                    return "db_new";
                case TcpFileUploadTypes.Database_Analysis:
                    return "db_analysis";
                default:
                    throw new NotImplementedException(string.Format("Type '{0}' is not implemented.", type));
            }
        }
    }
    public class TcpFileUpload : IDisposable
    {
        private TcpClient _tcpClient;
        TcpFileUploadTypes _type;
        string _filePath;

        public TcpFileUpload(TcpFileUploadTypes type, string filePath)
        {
            _type = type;
            _filePath = filePath;
        }

        public void Dispose()
        {
            if (_tcpClient != null)
            {
                try
                {
                    _tcpClient.Close();
                }
                catch
                {
                }
            }            
        }

        #region FILE TRANSFER METHODS
        /// <summary>
        /// Returns true only when every chunk was fully written; an empty file leaves the first
        /// read at zero, so it returns true without ever connecting.
        /// </summary>
        public bool Send()
        {            
            byte[] buffer = new byte[65535];
            int bytesRead;
            int written;
            try
            {
                using (Stream source = File.OpenRead(_filePath))
                {
                    bytesRead = source.Read(buffer, 0, buffer.Length);
                    long totalBytes = 0;
                    while (bytesRead > 0)
                    {
                        written = 0;
                        try
                        {
                            // The connection is opened on the first non-empty chunk and then
                            // reused for every later chunk.
                            if(_tcpClient == null)
                            {
                                _tcpClient = Connect();
                            }
                            // Socket.Send may accept fewer bytes than asked, so the loop resends
                            // the rest from offset written until the whole chunk is out.
                            while (written < bytesRead)
                            {
                                int bytesSent = _tcpClient.Client.Send(buffer, written, bytesRead - written, SocketFlags.None);
                                if (bytesSent == 0)
                                {
                                    return false;
                                }
                                written += bytesSent;
                                totalBytes += bytesSent;
                            }
                        }
                        catch (Exception ex)
                        {
                            Logging.LogError(ex.Message, ex);
                            // Resetting to zero makes a chunk that failed part-way count as a
                            // failure, even if some bytes were already sent.
                            written = 0;
                        }
                        if (written == 0)
                        {
                            return false;// If can't connect, no need to try reading from source again
                        }
                        bytesRead = source.Read(buffer, 0, buffer.Length);
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                Logging.LogError(ex.Message, ex);
            }
            return false;
        }

        /// <summary>
        /// Returns a connected, authenticated client or throws; a throw from here is caught by
        /// Send, logged and turned into a false result.
        /// </summary>
        TcpClient Connect()
        {
            int port = 65001;
            byte[] buffer = new byte[0x10000];
            TcpClient tcp = null;
            try
            {
                tcp = new TcpClient();
                // Send and receive each wait up to 60 seconds before the socket call throws.
                tcp.ReceiveTimeout = 60000;
                tcp.SendTimeout = 60000;

                tcp.Connect(RequestUrls.TCP_HOST, port);                

                // create authentication message
                string message = StreamerSettings.UserName + "@SEP@" + _type.Stringitify();
                // The login text is encrypted with the Crypto instance built from Class1.Sec1
                // before it is sent as raw bytes.
                Crypto crypto = new Crypto(Class1.Sec1);
                var bytes = crypto.Encrypt(message);


                // send auth message
                if (tcp.Client.Send(bytes) > 0)
                {
                    // wait for response
                    int bytesReceived = tcp.Client.Receive(buffer, 0, buffer.Length, SocketFlags.None);
                    if (bytesReceived > 0)
                    {
                        string response = Encoding.UTF8.GetString(buffer, 0, bytesReceived);

                        if (response != "OK")
                        {
                            throw new Exception(response);
                        }
                    }
                    else
                    {
                        throw new Exception("Unable to read response.");
                    }
                }
                else
                {
                    throw new Exception("Unable to send request.");
                }

                // return tcp 
                return tcp;
            }
            catch (Exception ex)
            {
                Logging.LogError(ex.Message, ex);

                // dispose
                if (tcp != null) tcp.Close();
                this.Dispose();

                // throw
                throw;
            }
        }        
        #endregion
    }
}
