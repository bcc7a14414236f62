/*
 * Data contracts passed over a relay. Every request type derives from GenericRequest and so
 * carries a Guid Token. The artwork requests turn artist, album and thumbnail choice into a cache
 * file path under a given folder, and GetArtworkRequest2 also reads and writes that cache.
 * WebSocketRequest wraps a WebSocketCommand that gets a fresh RequestID. WebSocketResponse carries
 * the reply and can save bytes to a file named by that same RequestID under the
 * "RelayRequestFolder" app setting, so a request and its reply meet at one path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using Enterprise;
using Enterprise.Diagnostics;
using System.ServiceModel;

namespace Syvolio.HomeDJ.ServiceModel.RelayContracts
{
    #region GenericRequest

    /// <summary>
    /// Base of all request contracts here; its [DataMember] Token is serialized as part of every
    /// derived request.
    /// </summary>
    [DataContract]
    public class GenericRequest
    {
        [DataMember]
        public Guid Token
        {
            get;
            set;
        }
    }

    [DataContract]
    public class StopConversionRequest : GenericRequest
    {
        [DataMember]
        public string FileName
        {
            get;
            set;
        }
    }
    [DataContract]
    public class GetArtworkRequest : GenericRequest
    {
       
        [DataMember]
        public string Artist
        {
            get;
            set;
        }

        [DataMember]
        public string Album
        {
            get;
            set;
        }

        [DataMember]
        public bool Thumb
        {
            get;
            set;
        }

        [DataMember]
        public bool NoCache
        {
            get;
            set;
        }

        /// <summary>
        /// artworkFolder is concatenated without adding a separator, so it must end with a
        /// backslash. For example, with folder "C:\art\", clientId 7, a normalized artist "A", a
        /// normalized album "B" and Thumb true, the result is "C:\art\7\A\B_t.jpg". With Thumb
        /// false it is "...\B.jpg".
        /// </summary>
        public string GetArtworkFilePath(int clientId, string artworkFolder)
        {
            var filePath = artworkFolder + string.Format(@"{0}\{1}\{2}{3}.jpg", clientId, Utilities.NormalizeToFileName(Artist), Utilities.NormalizeToFileName(Track.GetAlbumName(Album)), Thumb ? "_t" : string.Empty);
            return filePath;
        }

        /// <summary>
        /// Same layout as GetArtworkFilePath but with a .tmp extension, so the temporary file sits
        /// in the same folder as the final image.
        /// </summary>
        public string GetArtworkTempFilePath(int clientId, string artworkFolder)
        {
            var filePath = artworkFolder + string.Format(@"{0}\{1}\{2}{3}.tmp", clientId, Utilities.NormalizeToFileName(Artist), Utilities.NormalizeToFileName(Track.GetAlbumName(Album)), Thumb ? "_t" : string.Empty);
            return filePath;
        }
     }
    [DataContract]
    public class GetArtworkRequest2 : GenericRequest
    {
        [DataMember]
        public string Artist
        {
            get;
            set;
        }

        [DataMember]
        public string Album
        {
            get;
            set;
        }

        [DataMember]
        public string Name
        {
            get;
            set;
        }

        [DataMember]
        public bool Thumb
        {
            get;
            set;
        }

        /// <summary>
        /// A non-blank Name adds an "_Name" segment after the album: Name "Back" gives
        /// "...\B_Back.jpg". Null, empty or whitespace-only Name falls back to the same path
        /// GetArtworkRequest uses.
        /// </summary>
        public string GetArtworkFilePath(int clientId, string artworkFolder)
        {
            // Writing the empty string back into the property keeps Name.Trim() below from
            // throwing. It also leaves the request itself changed, so later calls see empty rather
            // than null.
            if (Name == null)
            {
                Name = string.Empty;
            }
            if (!string.IsNullOrEmpty(Name.Trim()))
            {
                var filePath = artworkFolder + string.Format(@"{0}\{1}\{2}_{3}{4}.jpg", clientId, Utilities.NormalizeToFileName(Artist), Utilities.NormalizeToFileName(Track.GetAlbumName(Album)), Utilities.NormalizeToFileName(Name), Thumb ? "_t" : string.Empty);
                return filePath;
            }
            else
            {
                var filePath = artworkFolder + string.Format(@"{0}\{1}\{2}{3}.jpg", clientId, Utilities.NormalizeToFileName(Artist), Utilities.NormalizeToFileName(Track.GetAlbumName(Album)), Thumb ? "_t" : string.Empty);
                return filePath;
            }
        }

        public string GetArtworkTempFilePath(int clientId, string artworkFolder)
        {
            if (Name == null)
            {
                Name = string.Empty;
            }
            // Mirrors GetArtworkFilePath branch for branch, so the temp path and the final path
            // differ only in extension.
            if (!string.IsNullOrEmpty(Name.Trim()))
            {
                var filePath = artworkFolder + string.Format(@"{0}\{1}\{2}_{3}{4}.tmp", clientId, Utilities.NormalizeToFileName(Artist), Utilities.NormalizeToFileName(Track.GetAlbumName(Album)), Utilities.NormalizeToFileName(Name), Thumb ? "_t" : string.Empty);
                return filePath;
            }
            else
            {
                var filePath = artworkFolder + string.Format(@"{0}\{1}\{2}{3}.tmp", clientId, Utilities.NormalizeToFileName(Artist), Utilities.NormalizeToFileName(Track.GetAlbumName(Album)), Thumb ? "_t" : string.Empty);
                return filePath;
            }
        }

        /// <summary>
        /// Returns the whole cached file in a new MemoryStream. It returns null both when the file
        /// is missing and when it is zero-length; the zero-length file is deleted so that the next
        /// save can write it again.
        /// </summary>
        public MemoryStream GetCachedArtwork(int clientId, string artworkFolder)
        {
            string filePath = GetArtworkFilePath(clientId, artworkFolder);
            if (File.Exists(filePath))
            {
                if (new FileInfo(filePath).Length > 0)
                {
                    byte[] bytes = File.ReadAllBytes(filePath);
                    return new MemoryStream(bytes);
                }
                else
                {
                    // A failed delete is swallowed, so cleanup trouble still ends in the ordinary
                    // null cache-miss result rather than an error.
                    try
                    {
                        FileUtils.Delete(filePath);
                    }
                    catch
                    {
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// bytes must not be null. Payloads of 500 bytes or fewer are silently not cached. The
        /// existing-file check means the first write wins and a cached image is never replaced.
        /// Missing directories are created first, because WriteAllBytes does not create them.
        /// </summary>
        public void SaveCachedArtwork(int clientId, byte[] bytes, string artworkFolder)
        {
            if (bytes.Length > 500)
            {
                string filePath = GetArtworkFilePath(clientId, artworkFolder);
                if (!File.Exists(filePath))
                {
                    string dir = Path.GetDirectoryName(filePath);
                    if (!Directory.Exists(dir))
                    {
                        Directory.CreateDirectory(dir);
                    }
                    File.WriteAllBytes(filePath, bytes);
                }
            }
        }
        
    }

    [DataContract]
    public class CreateMixRequest : GenericRequest
    {
        [DataMember]
        public string Seeds
        {
            get;
            set;
        }

        [DataMember]
        public int Style
        {
            get;
            set;
        }

        [DataMember]
        public int Variety
        {
            get;
            set;
        }

        [DataMember]
        public bool MixGenre
        {
            get;
            set;
        }

        [DataMember]
        public int RejectSize
        {
            get;
            set;
        }

        [DataMember]
        public int Count
        {
            get;
            set;
        }
    }

    [DataContract]
    public class GetDataRequest : GenericRequest
    {
        [DataMember]
        public string Method
        {
            get;
            set;
        }

        [DataMember]
        public string Args
        {
            get;
            set;
        }
    }

    [DataContract]
    public class GetPreviewRequest : GenericRequest
    {
        [DataMember]
        public long TrackId
        {
            get;
            set;
        }
    }

    [DataContract]
    public class PushUpdateRequest : GenericRequest
    {
        [DataMember]
        public string Version
        {
            get;
            set;
        }
    }
    #endregion

    /// <summary>
    /// Adds no members. The two constructors forward to WebResponse&lt;T&gt;: one for a normal
    /// reply, the other wrapping an exception.
    /// </summary>
    [DataContract]
    public class RelayGenericResponse<T>:WebResponse<T>
    {
        #region Default ctor and ctor with exception
        public RelayGenericResponse()
            : base()
        {
        }
        public RelayGenericResponse(Exception ex)
            : base(ex)
        {
        }
        #endregion
    }

    #region WebSocket messages
    [DataContract]
    [Serializable()]
    public class WebSocketCommand : EventArgs
    {
        /// <summary>
        /// Starts Data as an empty array and Items as an empty dictionary, so a freshly built
        /// command has no null collections.
        /// </summary>
        public WebSocketCommand()
        {
            Data = new byte[0];
            Items = new Dictionary<string, string>();
        }
        [DataMember]
        public byte[] Data
        {
            get;
            set;
        }

        [DataMember]
        public string Command
        {
            get;
            set;
        }

        [DataMember]
        public Guid RequestID
        {
            get;
            set;
        }

        [DataMember]
        public Dictionary<string,string> Items
        {
            get;
            set;
        }
    }

    [DataContract]
    public class WebSocketRequest
    {
        public WebSocketRequest()
        {
        }
        /// <summary>
        /// Each request gets a new RequestID. The same id later names the request and response file
        /// through GetRequestFilePath. IsResponseSecure and IsReady start false.
        /// </summary>
        public WebSocketRequest(string command,int clientId,bool isRequestSecure)
        {
            ClientId = clientId;
            IsRequestSecure = isRequestSecure;
            Command = new WebSocketCommand();
            Command.RequestID = Guid.NewGuid();
            Command.Command = command;
        }
        [DataMember]
        public int ClientId
        {
            get;
            set;
        }

        [DataMember]
        public bool IsRequestSecure
        {
            get;
            set;
        }

        [DataMember]
        public bool IsResponseSecure
        {
            get;
            set;
        }

        [DataMember]
        public WebSocketCommand Command
        {
            get;
            set;
        }

        /// <summary>
        /// The path is built from the "RelayRequestFolder" app setting plus RequestID and ".txt",
        /// the same rule WebSocketResponse.GetRequestFilePath uses. Path.Combine throws if that
        /// setting is missing.
        /// </summary>
        public string GetRequestFilePath()
        {
            return Path.Combine(System.Configuration.ConfigurationManager.AppSettings["RelayRequestFolder"], Command.RequestID.ToString() + ".txt");
        }
        /// <summary>
        /// Has no [DataMember], so data-contract serialization leaves it out and it stays local to
        /// the side that sets it.
        /// </summary>
        public bool IsReady
        {
            get;
            set;
        }
    }

    [DataContract]
    [Serializable()]
    public class WebSocketAuthorizationRequest
    {
        [DataMember]
        public Guid Token
        {
            get;
            set;
        }

        [DataMember]
        public DateTime RequestTime
        {
            get;
            set;
        }
    }

    [DataContract]
    [Serializable()]
    public class WebSocketResponse
    {
        public WebSocketResponse()
        {
        }
        /// <summary>
        /// Copies the request's id so the reply can be matched to its request, and marks the reply
        /// as a CommandReply.
        /// </summary>
        public WebSocketResponse(Guid requestID)
        {
            this.RequestID = requestID;
            this.Action = WebResponseActions.CommandReply;
        }
        [DataMember]
        public string ErrorMessage
        {
            get;
            set;
        }

        [DataMember]
        public Dictionary<string, string> Items
        {
            get;
            set;
        }

        [DataMember]
        public bool IsSecured
        {
            get;
            set;
        }

        [DataMember]
        public WebResponseActions Action
        {
            get;
            set;
        }

        [DataMember]
        public byte[] Data
        {
            get;
            set;
        }

        [DataMember]
        public Guid RequestID
        {
            get;set;
        }

        /// <summary>
        /// Packs the exception type and message into ErrorMessage. For example, an
        /// ArgumentException with message "Bad" gives "#ArgumentException:Bad".
        /// </summary>
        public void SetException(Exception ex)
        {
            this.ErrorMessage = "#" + ex.GetType().Name + ":" + ex.Message;
        }

        public string GetRequestFilePath()
        {
            return Path.Combine(System.Configuration.ConfigurationManager.AppSettings["RelayRequestFolder"], RequestID.ToString() + ".txt");
        }

        /// <summary>
        /// Writes the bytes it is given, not the Data property. The bytes go to a .tmp file first
        /// and are then moved onto the final .txt name, so anything watching that name never sees
        /// partly written content. File.Move throws if the target already exists, so a second save
        /// for the same id fails.
        /// </summary>
        public void SaveResponse(byte[] responseData)
        {
            try
            {
                var filePath = GetRequestFilePath();
                var fileWorkPathName = filePath + ".tmp";
                File.WriteAllBytes(fileWorkPathName, responseData);
                File.Move(fileWorkPathName, filePath);
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so the caller cannot tell from this method
                // whether the response file was written.
                Enterprise.Diagnostics.Logging.LogError("Failed to save response for: " + RequestID.ToString()+" Error: "+ex.Message, ex);
            }

        }
    }
#endregion

}
