/*
 * Mirrors server playlists into files under the configured playlists folder, in M3U, WPL and
 * foobar2000 M3U formats, with a subfolder for each u. Start stores the token, creates the folder
 * and starts a background thread running Dispatcher. Each loop pass sleeps, asks the server for
 * the list using _lastChangedDate, fetches each playlist's items page by page, writes the three
 * files and then deletes stale files. The token, folder and change marker are static and shared by
 * every call.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Xml;

using Enterprise.Diagnostics;

using Syvolio.HomeDJ.Client.Shared;
using Syvolio.HomeDJ.Configuration;
using Syvolio.HomeDJ.ServiceModel;

namespace Syvolio.HomeDJ.Server;

/// <summary>
/// Decrypted server responses are deserialized into arrays of this: id and cid go into the details
/// request, n becomes the title and file name, u the subfolder, and c the change value.
/// </summary>
[DataContract]
internal class GetPlaylistsData
{
    [DataMember]
    public long id
    {
        get;
        set;
    }
    [DataMember]
    public string n
    {
        get;
        set;
    }
    [DataMember]
    public string u
    {
        get;
        set;
    }
    [DataMember]
    public long c
    {
        get;
        set;
    }
    [DataMember]
    public int cid
    {
        get;
        set;
    }
}
internal class PlaylistSync
{
    /// <summary>
    /// -1 marks the first pass; afterwards it holds the highest c seen, which is sent with each
    /// list request.
    /// </summary>
    private static long _lastChangedDate;
    /// <summary>
    /// Null when the folder could not be created; the thread is then not started.
    /// </summary>
    private static String _folder;
    private static readonly string ClassName = "PlaylistSync";
    private static Guid _token;
    /// <summary>
    /// Must run before any sync, because the thread and GetPlaylistList read _token and _folder.
    /// </summary>
    public static void Start(Guid token, bool isHostingServices)
    {
        _token = token;

        try
        {
            _folder = FolderSettings.PlaylistsFolder;
            Logging.LogInfo(ClassName, "Start", $"Found configured playlist folder: {_folder}");
            ShareOutput.CreateDirectory(_folder);
        }
        catch (Exception ex)
        {
            Logging.LogError($"Failed to create playlist folder: {_folder}. Error: {ex.Message}", ex);
            _folder = null;
        }
        if (_folder is not null)
        {
            Logging.LogInfo(ClassName, "Start", $"Starting playlist sync...");
            var dispatcherThread = new MyThread<int>("PlaylistDispatcher", Dispatcher);
            dispatcherThread.Start(0);
        }
        else
        {
            Logging.LogError($"FAILED TO SYNC PLAYLIST BECAUSE UNABLE TO CREATE FOLDER.");
        }
    }
    /// <summary>
    /// Errors inside one pass are logged and the loop goes on; only an exception outside the inner
    /// try ends the thread, and nothing restarts it.
    /// </summary>
    private static void Dispatcher(int arg)
    {
        try
        {
            _lastChangedDate = -1;
            while (true)
            {
                // Sleeps before the first fetch as well, so the first sync waits one full poll
                // interval.
                Thread.Sleep((int)ClientSettings.Current.PlaylistSyncPollInterval.TotalMilliseconds);
                try
                {
                    GetPlaylistsData[] playlists = GetPlaylistList();
                    Logging.LogInfo(ClassName, "Start", $"Found {playlists?.Length ?? 0} playlists to sync");
                    if (playlists is not null)
                    {
                        String m3u_Folder = $"{_folder}\\M3U";
                        String smil_Folder = $"{_folder}\\WPL";
                        String foobar_Folder = $"{_folder}\\Foobar2000";
                        ShareOutput.CreateDirectory(m3u_Folder);
                        ShareOutput.CreateDirectory(smil_Folder);
                        ShareOutput.CreateDirectory(foobar_Folder);

                        List<string> OldPlayListFiles = new List<string>();

                        // Only on the first pass are existing files collected from all three
                        // folders; each regenerated file is removed from this list by exact string
                        // and whatever remains is deleted. Later passes start with an empty list,
                        // so they delete nothing.
                        if (_lastChangedDate < 0)
                        {
                            //have to look in playlist folder to find files to delete. After this, we will know what's changed by checking datetime property of playlist file. 
                            OldPlayListFiles.AddRange(
                                Enterprise.SourceFile.Read<String[]>(m3u_Folder, StreamerSettings.GetCredential(Enterprise.Utilities.GetUNCShare(m3u_Folder)), () =>
                            {
                                return Directory.GetFiles(m3u_Folder, "*.m3u", SearchOption.AllDirectories);
                            })
                            );
                            OldPlayListFiles.AddRange(
                                Enterprise.SourceFile.Read<String[]>(smil_Folder, StreamerSettings.GetCredential(Enterprise.Utilities.GetUNCShare(smil_Folder)), () =>
                                {
                                    return Directory.GetFiles(smil_Folder, "*.wpl", SearchOption.AllDirectories);
                                })
                           );
                            OldPlayListFiles.AddRange(
                                Enterprise.SourceFile.Read<String[]>(foobar_Folder, StreamerSettings.GetCredential(Enterprise.Utilities.GetUNCShare(foobar_Folder)), () =>
                                {
                                    return Directory.GetFiles(foobar_Folder, "*.m3u", SearchOption.AllDirectories);
                                })
                           );
                        }
                        long lastUpdateDate = -1;
                        foreach (GetPlaylistsData playlist in playlists)
                        {
                            Logging.LogInfo(ClassName, "Start", $"Syncing playlist: {playlist.n}");
                            // u is used as a subfolder, so each user's playlists live apart in
                            // every format.
                            String M3U = $"{m3u_Folder}\\{playlist.u}\\{NormilizeFileName(playlist.n)}.m3u";
                            String SMIL = $"{smil_Folder}\\{playlist.u}\\{NormilizeFileName(playlist.n)}.wpl";
                            String Native = $"{foobar_Folder}\\{playlist.u}\\{NormilizeFileName(playlist.n)}.m3u";
                            // Rejects a u such as ".." or a rooted path that would resolve outside
                            // its format folder.
                            if (!IsWithinFolder(m3u_Folder, M3U) || !IsWithinFolder(smil_Folder, SMIL) || !IsWithinFolder(foobar_Folder, Native))
                            {
                                Logging.LogError($"Skipping playlist {playlist.n}: user folder '{playlist.u}' is outside the playlist folder.");
                                continue;
                            }

                            ShareOutput.CreateDirectory(Path.GetDirectoryName(M3U));
                            ShareOutput.CreateDirectory(Path.GetDirectoryName(Native));
                            ShareOutput.CreateDirectory(Path.GetDirectoryName(SMIL));
                            OldPlayListFiles.Remove(M3U);
                            OldPlayListFiles.Remove(SMIL);
                            OldPlayListFiles.Remove(Native);
                            using (StreamWriter m3uStream = new StreamWriter(ShareOutput.CreateFile(M3U), Encoding.UTF8))
                            {
                                using (StreamWriter foobarStream = new StreamWriter(ShareOutput.CreateFile(Native), Encoding.UTF8))
                                {
                                    using Stream wplStream = ShareOutput.CreateFile(SMIL);
                                    XmlWriterSettings wplSettings = new XmlWriterSettings();
                                    // No XML declaration, because the wpl processing instruction
                                    // is written first instead.
                                    wplSettings.OmitXmlDeclaration = true;
                                    wplSettings.NewLineHandling = NewLineHandling.Replace;
                                    wplSettings.Indent = true;
                                    wplSettings.IndentChars = " ";
                                    using (XmlWriter writer = XmlWriter.Create(wplStream, wplSettings))
                                    {
                                        m3uStream.WriteLine("#EXTM3U");
                                        foobarStream.WriteLine("#EXTM3U");
                                        writer.WriteProcessingInstruction("wpl", "version=\"1.0\"");
                                        writer.WriteStartElement("smil");

                                        writer.WriteStartElement("head");
                                        writer.WriteStartElement("meta");
                                        writer.WriteAttributeString("name", "Generator");
                                        writer.WriteAttributeString("content", "Privelix Music Streaming Server");
                                        writer.WriteEndElement();
                                        writer.WriteElementString("title", playlist.n);
                                        writer.WriteEndElement();

                                        writer.WriteStartElement("body");
                                        writer.WriteStartElement("seq");

                                        // Writes the items inside seq; the three WriteEndElement
                                        // calls after it close seq, body and smil in that order.
                                        WritePlaylistDetails(writer, m3uStream, foobarStream, playlist.cid, playlist.id);
                                        writer.WriteEndElement();
                                        writer.WriteEndElement();
                                        writer.WriteEndElement();
                                    }
                                }
                            }
                            // The largest c across all playlists in this pass becomes the new
                            // marker, and it only ever moves forward.
                            if (lastUpdateDate < playlist.c)
                            {
                                lastUpdateDate = playlist.c;
                            }
                        }
                        if (lastUpdateDate > _lastChangedDate)
                        {
                            _lastChangedDate = lastUpdateDate;
                        }
                        foreach (String oldFile in OldPlayListFiles)
                        {
                            ShareOutput.Delete(oldFile);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logging.LogError(ex.Message, ex);
                }
            }
        }
        catch (Exception ex)
        {
            Logging.LogError($"FATAL ERROR IN PLAYLIST SYNC DISPLATCHER THREAD. {ex.Message}", ex);
        }
    }
    /// <summary>
    /// The literal "ERROR" reply throws, and the loop logs it; any other reply is decrypted from
    /// Base64 and deserialized as JSON.
    /// </summary>
    private static GetPlaylistsData[] GetPlaylistList()
    {
        String encryptedPlayListData = HSrvClient.getPlaylists(_token, _lastChangedDate);
        if (encryptedPlayListData == "ERROR")
        {
            throw new Exception("Failed to get playlists.");
        }

        Crypto c = new Crypto(Class1.Sec2);
        return Syvolio.HomeDJ.ServiceModel.JsonSerializer.Deserialize<GetPlaylistsData[]>(c.DecryptFromBase64(encryptedPlayListData));
    }

    /// <summary>
    /// Requests pages of 100 items (Start 0, 100, 200, …) until a page is null or empty. A single
    /// item titled "ERROR" throws before anything is written. Each request carries a new Guid.
    /// </summary>
    private static void WritePlaylistDetails(XmlWriter smilWriter, StreamWriter m3uWriter, StreamWriter foobarWriter, Int32 clientId, Int64 playlistId)
    {
        List<PlaylistItem> items = new List<PlaylistItem>();
        int Qty = 100;
        int Start = 0;
        PlaylistItem[] page;
        while (true)
        {
            String args = $"{_token}|{clientId}|{playlistId}|{Guid.NewGuid()}|{Start}|{Qty}";
            Crypto CryptoDataClient = new Crypto(Class1.Sec2);
            page = HSrvClient.getPlaylistDetails(CryptoDataClient.EncryptToBase64(args));
            if (page is not null && page.Length == 1 && page[0].Title == "ERROR")
            {
                throw new Exception($"Failed to get playlist {playlistId} details.");
            }
            else if (page is null || page.Length == 0)
            {
                break;
            }
            foreach (PlaylistItem item in page)
            {
                items.Add(item);
            }
            Start += Qty;
        }
        // A new writer for each playlist, so its cue cache lasts only for that playlist.
        new NativePlaylistWriter().Write(items, smilWriter, m3uWriter, foobarWriter);
    }
    private static bool IsWithinFolder(string folder, string path)
    {
        // The trailing separator keeps a sibling such as "…\M3U2" from passing as inside "…\M3U".
        string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
    }
    /// <summary>
    /// Replaces characters that Windows forbids in file names, and "..", with spaces, e.g. "a/b..c"
    /// gives "a b c".
    /// </summary>
    private static string NormilizeFileName(string name)
    {
        foreach (char c in new char[] { '<', '>', ':', '"', '/', '\\', '|', '?', '*' })
        {
            name = name.Replace(c, ' ');
        }
        return name.Replace("..", " ");
    }
}
