/*
 * Implements the service endpoints a remote client calls to check tokens, stream and preview
 * tracks, build mixes, report scan and analysis state, trigger updates and fetch album artwork.
 * Most public methods send a usage event and then call ValidateUserToken, which compares the
 * caller's token with the current session's security token and throws InvalidTokenException on a
 * mismatch. Artwork requests fall through a chain of sources: stored artwork, a hashed cache file
 * under the program folder, sidecar images and embedded tags, image files in the song's folder,
 * and finally an iTunes album search whose encrypted result is cached in the temp folder and
 * shared with a remote API. Each artwork hit passes through ResizeImage, which scales images whose
 * sides both exceed 64 or 600 pixels down to that size. Streaming requests resolve a track from
 * the in-memory database and wrap it in a TrackStream positioned at the requested offset.
 */
using Enterprise;
using Enterprise.Diagnostics;
using Enterprise.Net;
using Enterprise.ServiceModel;
using Privelix.LocalStorage;
using Privelix.Mixing;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Syvolio.HomeDJ;
using Syvolio.HomeDJ.Client.Shared;
using Syvolio.HomeDJ.Client.UnEncrypted;
using Syvolio.HomeDJ.Client.UnEncrypted.Analysis;
using Syvolio.HomeDJ.Configuration;
using Syvolio.HomeDJ.Extensions;
using Syvolio.HomeDJ.Interfaces;
using Syvolio.HomeDJ.ServiceModel;
using Syvolio.HomeDJ.ServiceModel.Exceptions;
using Syvolio.HomeDJ.ServiceModel.iTunes;
using Syvolio.HomeDJ.ServiceModel.RelayContracts;
using Syvolio.HomeDJ.ServiceModel.Utils;
using Syvolio.Privelix.Client.Interfaces;
using MIPServerState = Syvolio.HomeDJ.MIP.ServerState;

namespace Syvolio.Privelix.ServiceLib
{
    public partial class MainService
    {
        /// <summary>
        /// Class tag passed as the first argument of the three-argument Logging.LogInfo calls
        /// throughout this class.
        /// </summary>
        static string ClassName = "MainService";

        /// <summary>
        /// Characters that NormalizeToFileName replaces with an underscore; it holds every
        /// character Windows forbids in file names plus '+', '[', ']' and the apostrophe.
        /// </summary>
        static string ReservedChars = @"|\?*<"":>+[]/'";

        /// <summary>
        /// Calls to this method are dropped unless the DEBUG symbol is defined, and its body does
        /// nothing either way.
        /// </summary>
        [Conditional("DEBUG")]
        static void WriteDebugMessage(string msg)
        {
        }

        /// <summary>
        /// Parses the text token and delegates; Guid.Parse runs outside the inner try, so a
        /// malformed token surfaces as FormatException, or ArgumentNullException for null, rather
        /// than InvalidTokenException.
        /// </summary>
        void ValidateUserToken(string token)
        {
            ValidateUserToken(Guid.Parse(token));
        }

        /// <summary>
        /// Accepts the token only if it equals the current session's SecurityToken; any exception
        /// while reading the session is caught and treated as a mismatch, so a missing session also
        /// ends in InvalidTokenException.
        /// </summary>
        void ValidateUserToken(Guid token)
        {
            var isValid = false;
            try
            {
                isValid = token.Equals(Session.Current.SecurityToken);
            }
            catch
            {
                //failed
            }
            // A mismatch always logs one error and throws; the method returns normally only on a
            // match.
            if (!isValid)
            {
                Logging.LogError(string.Format("Security token {0} is expired.", token));
                throw new InvalidTokenException(token.ToString(), Session.CurrentToken);
            }
        }

        /// <summary>
        /// Builds a copy of str with every ReservedChars character swapped for '_', so the length
        /// never changes; for example "a/b: c?" becomes "a_b_ c_". A null str throws at str.Length.
        /// </summary>
        static string NormalizeToFileName(string str)
        {
            var sb = new System.Text.StringBuilder(str.Length);
            for (var i = 0; i < str.Length; i++)
            {
                var c = str[i];
                if (ReservedChars.IndexOf(c) < 0)
                    sb.Append(c);
                else
                    sb.Append('_');
            }
            return sb.ToString();
        }

        /// <summary>
        /// Gets artwork for artist and album 
        /// </summary>
        internal MemoryStream _getArtworkByArtistAlbum(string cacheFile, string artist, string album, bool thumb, bool nocache, bool checkTags, string songPath)
        {
            // Target edge for ResizeImage: 64 pixels for thumbnails, 600 otherwise. The method
            // tries, in order, the cache file, the first picture embedded in the song's tags, then
            // named image files in the song's folder; the first hit is uploaded with a label
            // naming its source and returned resized, and null means nothing was found or an error
            // occurred.
            var size = thumb ? 64 : 600;

            // A cached image short-circuits every other source; it is read through SourceFile with
            // the credential for its UNC share, so the cache may live on a network share.
            if (File.Exists(cacheFile))
            {
                Logging.LogInfo("Found artwork cached file: " + cacheFile);
                var b = SourceFile.ReadAllBytes(cacheFile, StreamerSettings.GetCredential(cacheFile.GetUNCShare()));
                return ResizeImage(new MemoryStream(b), size);
            }

            // GetAlbumName and GetAlbumHash split the album argument; the name feeds the logs,
            // lookups and uploads, while the hash is used only in the database query below.
            var albumName = Track.GetAlbumName(album);
            Logging.LogInfo(string.Format("getArtwork for: {0} - {1} - {2}  ({3})", artist, albumName, size, nocache));


            try
            {
                // When the caller gives no song path, a file of the album is looked up in the
                // in-memory database under the current session token, with an empty track name.
                if (string.IsNullOrEmpty(songPath))
                {
                    songPath = InMemDb.Current.GetFilePath(Session.Current.SecurityToken, artist, Track.GetAlbumHash(album), albumName, string.Empty);
                }

                // No file means no folder to search, so null is returned before any tag or folder
                // lookup.
                if (string.IsNullOrEmpty(songPath))
                {
                    Logging.LogWarn(string.Format("Files not found for artist: {0} and album: {1}", artist, albumName));
                    return null;
                }

                Logging.LogInfo(ClassName, "_getArtworkByArtistAlbum", string.Format("Checking file '{0}' for artwork", songPath));
                // check for TAGS in the files first
                try
                {
                    // The extension is lowercased so '.DFF' and '.ISO' files are skipped as well;
                    // tags are also skipped entirely when checkTags is false.
                    var ext = Path.GetExtension(songPath).ToLower();
                    
                    if (checkTags && ext != ".dff" && ext != ".iso")
                    {
                        Logging.LogInfo(ClassName, "_getArtworkByArtistAlbum", string.Format("Checking '{0}' TAGS for artwork", songPath));
                        // TagLib opens the file with the share credential; only the first embedded
                        // picture is used here, whatever its picture type, unlike _getArtwork,
                        // which prefers the front cover.
                        using (var file = TagLib.File.Create(songPath, TagLib.ReadStyle.Average, StreamerSettings.GetCredential(songPath.GetUNCShare())))
                        {
                            Logging.LogInfo(string.Format("TAG ARTWORK FOUND {1} IMAGES FILE {0}", songPath, file.Tag.Pictures.Length));
                            if (file.Tag.Pictures.Length > 0)
                            {
                                Logging.LogInfo(string.Format("TAG ARTWORK FOUND IN FILE {0}", songPath));
                                var p = file.Tag.Pictures[0];
								// The raw embedded bytes are uploaded under the label "TAGS"
								// before resizing, so the upload has already happened even if the
								// image then fails to decode.
								UploadHelper.UploadNewArtwork(Session.Current.SecurityToken.ToString(), artist, albumName, string.Empty, p.Data.Data, "TAGS");
                                using (var ms = new MemoryStream(p.Data.Data))
                                {
                                    var resized = ResizeImage(ms, size);
                                    if (resized != null)
                                    {
                                        Logging.LogInfo(ClassName, "_getArtworkByArtistAlbum", string.Format("Found artwork TAGS for song. {0}", songPath));
                                    }
                                    // Returns from inside the using block; ResizeImage also
                                    // disposes ms, which is harmless for a MemoryStream.
                                    return resized;
                                }
                            }
                        }
                    }
                }
                catch
                {

                }

                // Any failure while reading tags is swallowed by the empty catch above, and the
                // search continues with the song's folder.
                string folder = Path.GetDirectoryName(songPath);
                string foundfilePath = string.Empty;
                // Only these extensions count as artwork; matching uses the lowercased extension,
                // so '.JPG' qualifies.
                string[] imageExtensions = { ".png", ".jpg", ".jpeg", ".tif", ".tiff", ".bmp" };

		        #region Get Artwork Files
                // Directory.GetFiles runs inside SourceFile.Read with the folder's share
                // credential; an exception here, such as a missing folder, is caught by the outer
                // handler, which logs a warning and returns null.
                string[] files = SourceFile.Read<string[]>(folder, StreamerSettings.GetCredential(folder.GetUNCShare()), () => Directory.GetFiles(folder)).Where(f => imageExtensions.Contains(Path.GetExtension(f).ToLower())).ToArray();

                if (files.Length > 0)
			    {
                    Logging.LogInfo(ClassName, "_getArtworkByArtistAlbum", string.Format("Checking folder '{0}' for artwork", folder));
				    
				    #region Default

                    // Named candidates are checked in a fixed priority: default, folder, cover,
                    // front, then any image. Each of the first three can be switched off in
                    // settings, while front is always checked. Names must equal the candidate
                    // exactly apart from case and extension, so 'Default.PNG' matches but
                    // 'default2.jpg' does not.
                    if (StreamerSettings.ArtworkUseDefault)
				    {
				        foundfilePath = files.FirstOrDefault(f => Path.GetFileNameWithoutExtension(f).Equals("default", StringComparison.CurrentCultureIgnoreCase));
				        if (!String.IsNullOrEmpty(foundfilePath))
				        {
				            Console.WriteLine(String.Format("Found default.jpg {0} - {1}.", artist, albumName));
				            var bytes = SourceFile.ReadAllBytes(foundfilePath, StreamerSettings.GetCredential(foundfilePath.GetUNCShare()));
                            // Each match is uploaded with a source label ('default', 'folder',
                            // 'cover', 'front' or 'random') before the resized copy is returned,
                            // and a match returns at once, so lower-priority files are never
                            // tried.
                            UploadHelper.UploadNewArtwork(Session.Current.SecurityToken.ToString(), artist, albumName, string.Empty, bytes, "default");
				            var ms = ResizeImage(new MemoryStream(bytes), size);
						    if (ms != null)
						    {
						        Logging.LogInfo(ClassName, "_getArtworkByArtistAlbum", string.Format("Found artwork default.jpg for song. {0}", foundfilePath));
						    }
						    return ms;
						}
				    }
					else
					{
						// Skipped sources are reported only on the console, not through Logging.
						Console.WriteLine("Skipping search for DEFAULT artwork");
					}
					
					#endregion
				    
				    #region Folder
				    
				    if (StreamerSettings.ArtworkUseFolder)
				    {
				        foundfilePath = files.FirstOrDefault(f => Path.GetFileNameWithoutExtension(f).Equals("folder", StringComparison.CurrentCultureIgnoreCase));
				        if (!String.IsNullOrEmpty(foundfilePath))
				        {
				            Console.WriteLine(String.Format("Found folder.jpg {0} - {1}.", artist, albumName));
				            var bytes = SourceFile.ReadAllBytes(foundfilePath, StreamerSettings.GetCredential(foundfilePath.GetUNCShare()));
                            UploadHelper.UploadNewArtwork(Session.Current.SecurityToken.ToString(), artist, albumName, string.Empty, bytes, "folder");
				            var ms = ResizeImage(new MemoryStream(bytes), size);
						    if (ms != null)
						    {
						        Logging.LogInfo(ClassName, "_getArtworkByArtistAlbum", string.Format("Found artwork folder.jpg for song. {0}", foundfilePath));
						    }
						    return ms;
						}
				    }
					else
					{
						Console.WriteLine("Skipping search for FOLDER artwork");
					}
					
					#endregion

                    #region Cover
                    
					if (StreamerSettings.ArtworkUseCover)
					{
					    foundfilePath = files.FirstOrDefault(f => Path.GetFileNameWithoutExtension(f).Equals("cover", StringComparison.CurrentCultureIgnoreCase));
					    if (!String.IsNullOrEmpty(foundfilePath))
					    {
					        Console.WriteLine(String.Format("Found cover.jpg {0} - {1}.", artist, albumName));
					        var bytes = SourceFile.ReadAllBytes(foundfilePath, StreamerSettings.GetCredential(foundfilePath.GetUNCShare()));
                            UploadHelper.UploadNewArtwork(Session.Current.SecurityToken.ToString(), artist, albumName, string.Empty, bytes, "cover");
					        var ms = ResizeImage(new MemoryStream(bytes), size);
						    if (ms != null)
						    {
						        Logging.LogInfo(ClassName, "_getArtworkByArtistAlbum", string.Format("Found artwork cover.jpg for song. {0}", foundfilePath));
						    }
						    return ms;
						}
					}
					else
					{
						Console.WriteLine("Skipping search for COVER artwork");
					}

                    #endregion

                    #region Front

                    // Front has no settings switch, so a file named front is used whenever
                    // default, folder and cover were disabled or absent.
                    foundfilePath = files.FirstOrDefault(f => Path.GetFileNameWithoutExtension(f).Equals("front", StringComparison.CurrentCultureIgnoreCase));
				    if (!String.IsNullOrEmpty(foundfilePath))
				    {
				        Console.WriteLine(String.Format("Found front.jpg {0} - {1}.", artist, albumName));
				        var bytes = SourceFile.ReadAllBytes(foundfilePath, StreamerSettings.GetCredential(foundfilePath.GetUNCShare()));
                        UploadHelper.UploadNewArtwork(Session.Current.SecurityToken.ToString(), artist, albumName, string.Empty, bytes, "front");
				        var ms = ResizeImage(new MemoryStream(bytes), size);
						if (ms != null)
						{
						    Logging.LogInfo(ClassName, "_getArtworkByArtistAlbum", string.Format("Found artwork front.jpg for song. {0}", foundfilePath));
						}
						return ms;
					}

                    #endregion

                    #region Any file

                    // With ArtworkUseAny on, the first image file in the listing is taken;
                    // Directory.GetFiles does not guarantee an order, so which of several files
                    // wins is not fixed.
                    if (StreamerSettings.ArtworkUseAny)
                    {
                        if (files != null && files.Length > 0)
                        {
                            foundfilePath = files[0];
                            Console.WriteLine(String.Format("Found {0} file for {1} - {2}.", foundfilePath, artist, albumName));
                            var bytes = SourceFile.ReadAllBytes(foundfilePath, StreamerSettings.GetCredential(foundfilePath.GetUNCShare()));
                            UploadHelper.UploadNewArtwork(Session.Current.SecurityToken.ToString(), artist, albumName, string.Empty, bytes, "random");
                            var ms = ResizeImage(new MemoryStream(bytes), size);
                            if (ms != null)
                            {
                                Logging.LogInfo(ClassName, "_getArtworkByArtistAlbum", string.Format("Found artwork random file for song. {0}", foundfilePath));
                            }
                            return ms;
                        }
                    }
                    else
					{
						Console.WriteLine("Skipping search for RANDOM artwork");
					}

                    #endregion

                }
			    else
			    {
                    // An empty image list ends the search with null after this warning.
                    Logging.LogWarn(string.Format("No image files found in '{0}'", folder));
			    }
                #endregion
			}
            catch (Exception ex)
            {
                // Errors outside the tag step, such as listing the folder, reading a matched file
                // or decoding the image in ResizeImage, are logged only as a warning and produce
                // null.
                Logging.LogWarn(ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Looks for album artwork among the image files in the song's folder, after first
        /// honouring the cache file, and returns the first candidate resized to size, or null. It
        /// differs from the folder step of _getArtworkByArtistAlbum in that it checks that the
        /// folder exists, takes size directly, and lowercases the paths and matches names by
        /// substring, so 'AlbumCover.jpg' counts as cover. The priority is the same: default,
        /// folder, cover, front, then any image, with every step but front gated by its setting.
        /// Exceptions are not caught here.
        /// </summary>
        MemoryStream getFolderArtwork(string songPath, string cacheFile, string artist, string albumName, int size)
        {
            // Same cache short-circuit as _getArtworkByArtistAlbum: a cached file is resized and
            // returned without touching the folder.
            if (File.Exists(cacheFile))
            {
                Logging.LogInfo("Found artwork cached file: " + cacheFile);
                var b = SourceFile.ReadAllBytes(cacheFile, StreamerSettings.GetCredential(cacheFile.GetUNCShare()));
                return ResizeImage(new MemoryStream(b), size);
            }

            string folder = Path.GetDirectoryName(songPath);

            // The existence check runs with the share credential; a missing folder returns null
            // instead of letting GetFiles throw.
            if (!SourceFile.Read(folder, StreamerSettings.GetCredential(folder.GetUNCShare()), () => Directory.Exists(folder)))
                return null;

            string foundfilePath = string.Empty;
            string[] ext = { ".png", ".jpg", ".jpeg", ".tif", ".tiff", ".bmp" };
            // Paths are lowercased after filtering, and these lowercased paths are the ones read,
            // uploaded and logged below.
            var files = SourceFile.Read(folder, StreamerSettings.GetCredential(folder.GetUNCShare()), () => Directory.GetFiles(folder)).Where(f => ext.Contains(Path.GetExtension(f).ToLower())).Select(s => s.ToLower()).ToArray();
            if (files.Length > 0)
            {
                Logging.LogInfo(ClassName, "getFolderArtwork", string.Format("Checking folder '{0}' for artwork", folder));
                #region Default

                if (StreamerSettings.ArtworkUseDefault)
                {
                    // Substring match on the lowercased base name: 'mydefault.jpg' and
                    // 'default_back.png' are both picked here.
                    foundfilePath = files.FirstOrDefault(f => Path.GetFileNameWithoutExtension(f).Contains("default"));
                    if (!String.IsNullOrEmpty(foundfilePath))
                    {
                        Console.WriteLine(String.Format("Found default.jpg {0} - {1}.", artist, albumName));
                        var bytes = SourceFile.ReadAllBytes(foundfilePath, StreamerSettings.GetCredential(foundfilePath.GetUNCShare()));
                        UploadHelper.UploadNewArtwork(Session.Current.SecurityToken.ToString(), artist, albumName, string.Empty, bytes, "default");
                        var ms = ResizeImage(new MemoryStream(bytes), size);
                        if (ms != null)
                        {
                            Logging.LogInfo(ClassName, "getFolderArtwork", string.Format("Found artwork default.jpg for song. {0}", foundfilePath));
                        }
                        return ms;
                    }
                }
                else
                {
                    Console.WriteLine("Skipping search for DEFAULT artwork");
                }

                #endregion

                #region Folder

                if (StreamerSettings.ArtworkUseFolder)
                {
                    foundfilePath = files.FirstOrDefault(f => Path.GetFileNameWithoutExtension(f).Contains("folder"));
                    if (!String.IsNullOrEmpty(foundfilePath))
                    {
                        Console.WriteLine(String.Format("Found folder.jpg {0} - {1}.", artist, albumName));
                        var bytes = SourceFile.ReadAllBytes(foundfilePath, StreamerSettings.GetCredential(foundfilePath.GetUNCShare()));
                        UploadHelper.UploadNewArtwork(Session.Current.SecurityToken.ToString(), artist, albumName, string.Empty, bytes, "folder");
                        var ms = ResizeImage(new MemoryStream(bytes), size);
                        if (ms != null)
                        {
                            Logging.LogInfo(ClassName, "getFolderArtwork", string.Format("Found artwork folder.jpg for song. {0}", foundfilePath));
                        }
                        return ms;
                    }
                }
                else
                {
                    Console.WriteLine("Skipping search for FOLDER artwork");
                }

                #endregion

                #region Cover

                if (StreamerSettings.ArtworkUseCover)
                {
                    foundfilePath = files.FirstOrDefault(f => Path.GetFileNameWithoutExtension(f).Contains("cover"));
                    if (!String.IsNullOrEmpty(foundfilePath))
                    {
                        Console.WriteLine(String.Format("Found cover.jpg {0} - {1}.", artist, albumName));
                        var bytes = SourceFile.ReadAllBytes(foundfilePath, StreamerSettings.GetCredential(foundfilePath.GetUNCShare()));
                        UploadHelper.UploadNewArtwork(Session.Current.SecurityToken.ToString(), artist, albumName, string.Empty, bytes, "cover");
                        var ms = ResizeImage(new MemoryStream(bytes), size);
                        if (ms != null)
                        {
                            Logging.LogInfo(ClassName, "getFolderArtwork", string.Format("Found artwork cover.jpg for song. {0}", foundfilePath));
                        }
                        return ms;
                    }
                }
                else
                {
                    Console.WriteLine("Skipping search for COVER artwork");
                }

                #endregion

                #region Front

                // As in _getArtworkByArtistAlbum, front is checked regardless of settings.
                foundfilePath = files.FirstOrDefault(f => Path.GetFileNameWithoutExtension(f).Contains("front"));
                if (!String.IsNullOrEmpty(foundfilePath))
                {
                    Console.WriteLine(String.Format("Found front.jpg {0} - {1}.", artist, albumName));
                    var bytes = SourceFile.ReadAllBytes(foundfilePath, StreamerSettings.GetCredential(foundfilePath.GetUNCShare()));
                    UploadHelper.UploadNewArtwork(Session.Current.SecurityToken.ToString(), artist, albumName, string.Empty, bytes, "front");
                    var ms = ResizeImage(new MemoryStream(bytes), size);
                    if (ms != null)
                    {
                        Logging.LogInfo(ClassName, "getFolderArtwork", string.Format("Found artwork front.jpg for song. {0}", foundfilePath));
                    }
                    return ms;
                }

                #endregion

                #region Any file

                // Takes the first listed image, in whatever order Directory.GetFiles returned, as
                // a lowercased path.
                if (StreamerSettings.ArtworkUseAny)
                {
                    if (files != null && files.Length > 0)
                    {
                        foundfilePath = files[0];
                        Console.WriteLine(String.Format("Found {0} file for {1} - {2}.", foundfilePath, artist, albumName));
                        var bytes = SourceFile.ReadAllBytes(foundfilePath, StreamerSettings.GetCredential(foundfilePath.GetUNCShare()));
                        UploadHelper.UploadNewArtwork(Session.Current.SecurityToken.ToString(), artist, albumName, string.Empty, bytes, "random");
                        var ms = ResizeImage(new MemoryStream(bytes), size);
                        if (ms != null)
                        {
                            Logging.LogInfo(ClassName, "getFolderArtwork", string.Format("Found artwork random file for song. {0}", foundfilePath));
                        }
                        return ms;
                    }
                }
                else
                {
                    Console.WriteLine("Skipping search for RANDOM artwork");
                }

                #endregion

            }
            else
            {
                Logging.LogWarn(string.Format("No image files found in '{0}'", folder));
            }

            return null;
        }

		/// <summary>
		/// Cache artwork on local machine
		/// </summary>
		static void cacheArtwork(string cacheFile, byte[] bytes)
		{
			// Creates the cache directory if needed and writes the bytes, replacing any existing
			// file; every failure is ignored, so callers cannot tell whether the cache was
			// written.
			try
			{
				//cache artwork
				Directory.CreateDirectory(Path.GetDirectoryName(cacheFile));
				File.WriteAllBytes(cacheFile, bytes);
			}
			catch
			{
			}
		}

        /// <summary>
        /// Gets artwork for a stream file
        /// </summary>
        internal MemoryStream _getArtwork(
            string cacheFile, 
            string artist, 
            string album, 
            string name, 
            bool thumb, 
            string songFilePath,
            NetworkCredential cred)
        {
            // Per-track artwork lookup: an image beside the song with the same base name (.jpg,
            // then .jpeg, then .png), then a picture embedded in the song's tags. Each hit is
            // uploaded with the track name and returned resized; otherwise null is returned.
            int size = thumb ? 64 : 600;
            var albumName = Track.GetAlbumName(album);

            // A missing song file ends the lookup at once; the check uses the credential for the
            // song path's share.
            if (!SourceFile.Read(songFilePath, StreamerSettings.GetCredential(songFilePath.GetUNCShare()), () => File.Exists(songFilePath)))
            {
                Logging.LogWarn("FILE NOT FOUND: " + songFilePath);
                return null;
            }

            // Example: D:\Music\Album\01 Song.flac gives D:\Music\Album\01 Song, so the sidecar
            // candidates are 01 Song.jpg, 01 Song.jpeg and 01 Song.png in that folder.
            var pathWithoutExtension = Path.GetDirectoryName(songFilePath) + Path.DirectorySeparatorChar + Path.GetFileNameWithoutExtension(songFilePath);

            var filePath = pathWithoutExtension + ".jpg";
            if (SourceFile.Read(filePath, StreamerSettings.GetCredential(filePath.GetUNCShare()), () => File.Exists(filePath)))
            {
                var bytes = SourceFile.ReadAllBytes(filePath, StreamerSettings.GetCredential(filePath.GetUNCShare()));
                // The sidecar is uploaded with label 'file' before resizing; unlike the folder
                // search, a null resize result falls through to the next extension instead of
                // returning.
                UploadHelper.UploadNewArtwork(Session.Current.SecurityToken.ToString(), artist, albumName, name, bytes, "file");
                var ms = ResizeImage(new MemoryStream(bytes), size);
                if (ms != null)
                {
                    Logging.LogInfo(ClassName, "_getArtwork", string.Format("Found artwork JPG for song. {0}", filePath));
                    return ms;
                }
            }

            filePath = pathWithoutExtension + ".jpeg";
            if (SourceFile.Read(filePath, StreamerSettings.GetCredential(filePath.GetUNCShare()), () => File.Exists(filePath)))
            {
                var bytes = SourceFile.ReadAllBytes(filePath, StreamerSettings.GetCredential(filePath.GetUNCShare()));
                UploadHelper.UploadNewArtwork(Session.Current.SecurityToken.ToString(), artist, albumName, name, bytes, "file");
                var ms = ResizeImage(new MemoryStream(bytes), size);
                if (ms != null)
                {
                    Logging.LogInfo(ClassName, "_getArtwork", string.Format("Found artwork JPEG for song. {0}", filePath));
                    return ms;
                }
            }

            filePath = pathWithoutExtension + ".png";
            if (SourceFile.Read(filePath, StreamerSettings.GetCredential(filePath.GetUNCShare()), () => File.Exists(filePath)))
            {
                var bytes = SourceFile.ReadAllBytes(filePath, StreamerSettings.GetCredential(filePath.GetUNCShare()));
                UploadHelper.UploadNewArtwork(Session.Current.SecurityToken.ToString(), artist, albumName, name, bytes, "file");
                var ms = ResizeImage(new MemoryStream(bytes), size);
                if (ms != null)
                {
                    Logging.LogInfo(ClassName, "_getArtwork", string.Format("Found artwork PNG for song. {0}", filePath));
                    return ms;
                }
            }

            // DFF and ISO files are never opened with TagLib; they go straight to the final null.
            var ext = Path.GetExtension(songFilePath).ToLower();
            if (ext != ".iso" && ext!=".dff")
            {
                try
                {
                    Logging.LogInfo(ClassName, "_getArtwork", string.Format("CHECKING TAG '{0}' for artwork", songFilePath));
                    // Unlike the other TagLib calls in this class, the credential comes from the
                    // cred argument rather than from the song path's share.
                    using (var file = TagLib.File.Create(songFilePath, TagLib.ReadStyle.Average, cred))
                    {
                        Logging.LogInfo(ClassName, "_getArtwork", string.Format("FOUND {1} IMAGES IN TAG '{0}'", songFilePath, file.Tag.Pictures.Length));
                        // Prefers a picture typed FrontCover and otherwise takes the first picture
                        // of any type; with no pictures p stays null and only a warning is logged.
                        var p =
                            file.Tag.Pictures.FirstOrDefault(m => m.Type == TagLib.PictureType.FrontCover);
                        if (p == null && file.Tag.Pictures.Count() > 0)
                            p = file.Tag.Pictures.First();

                        if (p != null)
                        {
                            Logging.LogInfo(ClassName, "_getArtwork", string.Format("Found in file ID3TAG artwork {0} - {1} - {2}", artist, albumName, name));
							// Uploaded with label 'TAGS' and the track name before resizing.
							UploadHelper.UploadNewArtwork(Session.Current.SecurityToken.ToString(), artist, albumName, name, p.Data.Data, "TAGS");
                            using (var ms = new MemoryStream(p.Data.Data))
                            {
                                var resized = ResizeImage(ms, size);
                                if (resized != null)
                                {
                                    Logging.LogInfo(ClassName, "_getArtwork", string.Format("Found artwork TAGS for song. {0}", songFilePath));
                                    return resized;
                                }
                            }
                        }
                        else
                            Logging.LogWarn(string.Format("File '{0}' does not have artwork in the TAG.", songFilePath));
                    }
                }
                catch (Exception ex)
                {
                    // Any TagLib or decoding error is logged, and the method then returns null
                    // through the final lines.
                    Logging.LogWarn("Failed to get art from tags of: " + songFilePath + " Error: " + ex.Message);
                }
            }

			Logging.LogInfo(ClassName, "_getArtwork", "FOUND NO ART");
			return null;
        }

        /// <summary>
        /// Streams the song
        /// </summary>
        /// <param name="track">Track to stream</param>
        /// <param name="trackName">Pure file name. No alias</param>
        internal TrackStream _streamFile(TrackInMemDbItem track, string trackName, string album, string artist, int startPos, int quality, int? gain)
        {
            // Builds a TrackStream for a track, looking it up when the caller passes none, applies
            // the starting offset and records it on the stream. StreamFile2 calls it with a null
            // track so it looks up by artist, album and name; StreamFile3 passes an already
            // resolved track.
            Logging.LogInfo(ClassName, "_streamFile", string.Format("_streamFile started {0}", track != null));
            Logging.LogInfo(ClassName, "_streamFile",
                            string.Format(
                                "_streamFile: '{0}' for album '{1}' by artist '{2}' at start {3} quality: {4}, gain: {5}",
                                trackName, Track.GetAlbumName(album), artist, startPos, quality, gain));
            TrackStream trackStream = null;

            if (track == null)
            {
                Logging.LogInfo(ClassName, "_streamFile", "Getting track from database...");
                // The lookup uses the album hash and name split from album plus the exact
                // trackName; StreamFile3 makes the same GetTrack call but passes false as the last
                // argument.
                track = InMemDb.Current.GetTrack(Session.Current.SecurityToken, artist, Track.GetAlbumHash(album), Track.GetAlbumName(album), trackName, true);
            }

            Logging.LogInfo(ClassName, "_streamFile", "Allocating stream...");
            // quality and gain go straight into TrackStream; gain is null when the caller gave
            // none or it was not a number.
            trackStream = new TrackStream(track, quality, gain);

            // Seeking happens only for positive offsets; zero or a negative value leaves the
            // stream at its start, yet StartPos below still records the value exactly as given.
            if (startPos > 0)
            {
                Logging.LogInfo(ClassName, "_streamFile", string.Format("Seeking to: {0}", startPos));
                trackStream.Seek(startPos, System.IO.SeekOrigin.Begin);
            }

			trackStream.StartPos = startPos;

            return trackStream;
        }

        /// <summary>
        /// Looks up the track and returns a description of the stream a client will receive: MIME
        /// type, target bitrate, output file name and extension, and an estimated file size. The
        /// track is also handed back through the out parameter.
        /// </summary>
        internal StreamFileInfo GetStreamFileInfo(string trackName, string album, string artist, int startPos, int quality, out TrackInMemDbItem track)
        {
            Logging.LogInfo(ClassName, "GetStreamFileInfo", "Getting track from db");
            track = InMemDb.Current.GetTrack(Session.Current.SecurityToken, artist, Track.GetAlbumHash(album), Track.GetAlbumName(album), trackName, true);

            // QualityParser turns the numeric quality into the target bitrate, the MIME type and
            // the input for the output file name used below.
            var qualityParser = new QualityParser(quality);

            var bitrate = qualityParser.ToBitrate();
			// A blank StreamFileRequest is passed as the first argument of the static helper; the
			// returned name supplies OutFile and, stripped of its dot and lowercased,
			// FileExtension (for example 'Song.MP3' gives 'mp3').
			var outfile = StreamFileRequestExt.GetConversionFileName(new StreamFileRequest(), artist, album, trackName, qualityParser);
            Logging.LogInfo(ClassName, "GetStreamFileInfo", string.Format("Target bitrate: {0}", bitrate));
            //to prevent to much of a difference here... some variable bitrate MP3 mess up the math
            long bt = bitrate;
            long secs = track.Seconds;
            
			// Estimate of bitrate times duration padded by 30 seconds, times 1000, divided by 8;
			// for example bitrate 320 and a 200-second track give 320 × 230 × 1000 / 8 =
			// 9,200,000. The sum is cast to int for FileSize.
			long resultFileSize = (bt * (secs + 30) * 1000) / 8;

            return new StreamFileInfo()
            {
                Artist = artist,
                Album = album,
                Title = trackName,
                Quality = quality,
                FileSize = (int)resultFileSize,
                HttpStatusCode = HttpStatusCode.OK,
                ContentType = qualityParser.MimeType,
                StartPos = startPos,
                TagSize = 1,
                FileExtension = Path.GetExtension(outfile).Replace(".", "").ToLower(),
                TargetBitrate = bitrate,
                FileCbr = 1,
				OutFile = outfile,
                NotReady = false
            };
        }

        /// <summary>
        /// Reports whether the marker file '&lt;filePath&gt;.ctl.done' exists; for C:\out\song.mp3
        /// it checks C:\out\song.mp3.ctl.done, keeping the original extension rather than replacing
        /// it.
        /// </summary>
        internal static bool IsDoneControlFileExist(string filePath)
        {
            return File.Exists(filePath + ".ctl.done");
        }

        /// <summary>
        /// Copies stream into a new file in 64 KiB chunks until a read returns 0.
        /// FileMode.CreateNew makes it throw if the file already exists, and FileShare.ReadWrite
        /// with a flush after every chunk lets other readers open the file and see data while the
        /// copy is still running. The source stream is disposed at the end through the
        /// BinaryReader.
        /// </summary>
        void StdoutToFile(Stream stream, string filePath)
        {
            using (var writeStream = new FileStream(filePath, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    var bytes = new byte[65536];
                    var read = reader.Read(bytes, 0, bytes.Length);
                    while (read != 0)
                    {
                        writeStream.Write(bytes, 0, read);
                        writeStream.Flush();
                        read = reader.Read(bytes, 0, bytes.Length);
                    }
                }
            }
        }

        /// <summary>
        /// Creates a Mix from the list of files
        /// </summary>
        MixResult[] _createMix(int count, int style, int variety, bool mixgenre, string seeds, int rejectsize)
        {
            // Turns a '|'-separated list of seed file paths into library keys, asks MixServices
            // for related tracks and wraps each result path in a MixResult. Seeds are split, empty
            // pieces dropped and exact duplicates removed, then each is trimmed of spaces and
            // double quotes before keying, so '"C:\a.mp3"|C:\b.mp3||' yields two seeds. Seeds
            // missing from the library are logged and skipped; if none is found the result is an
            // empty array and MixServices is never called.
            var seedarray = seeds.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries).Where(m => m.Length > 0).Distinct().ToArray();
            // get the dbids of the server files
            var library = LibraryStore.Current;
            var foundStoredTracks = new List<string>();
            foreach (var path in seedarray)
            {
                string library_key = LocalDatabase.Key(path.Trim().Trim('"'));
                var s = library.Find(library_key);
                if (s != null)
                {
                    foundStoredTracks.Add(library_key);
                }
                else
                {
                    Logging.LogWarn(string.Format("Mix seed not found. Server path: {0}; library_key: {1}", path, library_key));
                }
            }
            
            // now get the mix data for that list
            if (foundStoredTracks.Count > 0)
            {
                var results = new List<MixResult>();
                // A count of 0 means the default of 50; the mix call receives this count, and Take
                // caps the output at it.
                count = count == 0 ? 50 : count;
                var splitTracks = new MixServices().Mix(foundStoredTracks.ToArray(), count, style, variety, mixgenre, rejectsize);
                foreach (var filePath in splitTracks.Take(count))
                {
                    // Each result gets a fresh MixID and a title built from the analyzed file
                    // path; Album 'file', Artist 'local' and zero lengths are the same constant
                    // values for every entry.
                    var r = new MixResult();
                    r.MixID = Guid.NewGuid();
                    r.Album = "file";
                    r.Artist = "local";
                    r.Title = PathConstants.LegacyAnalyzedFilePath(filePath);
                    r.Seconds = 0;
                    r.Length = 0;
                    Console.WriteLine(string.Format("Mix found: {0}, {1}, {2}", r.Artist, r.Album, r.Title));
                    results.Add(r);
                }

                return results.ToArray();
            }

            return new MixResult[] { };
        }

        /// <summary>
        /// Decodes the image and, if both sides exceed size, scales it so the longer side equals
        /// size and re-encodes it as JPEG at quality 100. If either side is already at or below
        /// size, the original bytes are returned unchanged, not re-encoded. A non-null input stream
        /// is disposed on every path, so callers must not use it afterwards; null input throws
        /// NotFoundException, and undecodable data throws from Image.FromStream.
        /// </summary>
        MemoryStream ResizeImage(MemoryStream stream, int size)
        {
            Console.WriteLine("Resizing image");

            if (stream == null)
                throw new NotFoundException("Artwork not found.");

            using (stream)
            {
                using (var image = Image.FromStream(stream))
                {
                    // Example: a 500×900 image with size 600 is returned as is, because its width
                    // is already 600 or less.
                    if (image.Width <= size || image.Height <= size)
                        return new MemoryStream(stream.ToArray());

                    var origWidth = (double)image.Width;
                    var origHeight = (double)image.Height;
                    // the smaller of size and image dimensions
                    size = Math.Min(size, Math.Min(image.Height, image.Width));

                    // Both sides exceed size at this point, so the Math.Min above leaves size
                    // unchanged. Example: 1200×800 with size 600 gives propPercent 1.5, width 600
                    // and height 400; a square image keeps width and height equal to size.
                    var width = (double)size;
                    var height = (double)size;
                    var propPercent = 1.0;

                    if (origWidth > origHeight)
                    {
                        propPercent = origWidth / origHeight;
                        width = size;
                        height = width / propPercent;
                    }
                    else if (origWidth < origHeight)
                    {
                        propPercent = origHeight / origWidth;
                        height = size;
                        width = height / propPercent;
                    }

                    if (image.Width <= width && image.Height <= height)
                        return saveJpeg(image, 100);

                    // Image.Resize receives truncated integer sizes: 1800×1000 with size 600 gives
                    // 600×333.33, resized to 600×333. The resized image is disposed after
                    // encoding.
                    using (var resized = image.Resize((int)width, (int)height))
                        return saveJpeg(resized, 100);
                }
            }
        }

        /// <summary>
        /// Encodes img as JPEG at the given quality into a new stream rewound to position 0 for the
        /// caller; if no JPEG encoder is installed the result is an empty stream rather than null.
        /// </summary>
        MemoryStream saveJpeg(Image img, long quality)
        {
            EncoderParameter p = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, quality);
            ImageCodecInfo jpegEncoder = getEncoderInfo("image/jpeg");

            if (jpegEncoder == null)
                return new MemoryStream(new byte[] { });

            EncoderParameters parms = new EncoderParameters(1);
            parms.Param[0] = p;
            MemoryStream memory = new MemoryStream();
            img.Save(memory, jpegEncoder, parms);
            memory.Position = 0;
            return memory;
        }

        /// <summary>
        /// Linear search of the installed GDI+ encoders by exact, case-sensitive MIME type; returns
        /// null when none matches.
        /// </summary>
        ImageCodecInfo getEncoderInfo(string mimeType)
        {
            ImageCodecInfo[] encoders = ImageCodecInfo.GetImageEncoders();

            for (int i = 0; i < encoders.Length; i++)
            {
                if (encoders[i].MimeType == mimeType)
                    return encoders[i];
            }

            return null;
        }

        /// <summary>
        /// Deletes every file under folderName, including nested ones, then recurses into each
        /// subdirectory with itself set so those are removed, and finally removes folderName only
        /// when itself is true. A file that fails to delete is skipped silently; any other error,
        /// such as a directory left non-empty by such a file, is logged once and ends the cleanup
        /// at that level. A missing folder does nothing.
        /// </summary>
        static void CleanFolder(string folderName, bool itself)
        {
            try
            {
                if (Directory.Exists(folderName))
                {
                    Logging.LogInfo(ClassName, "CleanFolder", string.Format("Deleting folder: {0}", folderName));

                    // AllDirectories means nested files are already gone before the recursive
                    // calls, which then mostly remove empty directories.
                    var files = Directory.GetFiles(folderName, "*.*", SearchOption.AllDirectories);
                    foreach (var file in files)
                    {
                        try
                        {
                            FileUtils.Delete(file);
                        }
                        catch
                        {
                        }
                    }

                    foreach (var dir in Directory.GetDirectories(folderName))
                    {
                        CleanFolder(dir, true);
                    }

                    if (itself)
                        Directory.Delete(folderName);
                }
            }
            catch (Exception ex)
            {
                Logging.LogError(string.Format("Unable to delete folder '{0}' due to an error: {1}", folderName, ex.Message));
            }
        }

        /// <summary>
        /// Always returns true, without validating the token.
        /// </summary>
        public bool CheckConnection(string token)
        {
            return true;
        }

        /// <summary>
        /// Always returns true; no token is involved.
        /// </summary>
        public bool HomeDJPing()
        {
            return true;
        }

        /// <summary>
        /// Forces a full rescan: stops any running scan, waits five seconds, deletes default.m3lib
        /// in the program folder, then starts a new library scan. Unlike most endpoints, an invalid
        /// token does not throw to the caller; the InvalidTokenException is logged and false is
        /// returned like any other failure.
        /// </summary>
        public bool RefreshLibrary(string token)
        {
            try
            {
                GA.SendEvent("IService", "RefreshLibrary");
                ValidateUserToken(token);
                ScanFile.StopScan("IService.RefreshLibrary");
                System.Threading.Thread.Sleep(5000);
                FileUtils.Delete(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "default.m3lib"));
                ScanFile.StartLibraryScan();
            }
            catch (Exception ex)
            {
                Logging.LogError(ex.Message, ex);
                return false;
            }
            return true;
        }

        public MemoryStream GetArtwork(string token, string artist, string album, bool thumb, bool nocache)
        {
            GA.SendEvent("IService", "GetArtwork");
            // The cache key is artist, album and the literal False joined by underscores, for
            // example 'A_B_False', hashed into a file name under Artwork\Cached in the program
            // folder; thumbnail and full-size requests share it, and each request resizes the
            // image for itself.
            var cachekey = string.Format("{0}_{1}_{2}", artist, album, false);

            var cachedArtwork = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Artwork", "Cached", Crypto.HashToFileNameCI(cachekey) + ".jpg");
            // The path is computed before the token check, but nothing is read until the token is
            // accepted.
            ValidateUserToken(token);
            // Stored artwork wins; otherwise the artist/album search runs with tag checking on. An
            // empty stream, never null, tells the caller no artwork exists.
            var memory = GetStoredArtwork(artist, album, null, thumb);
            if (memory!=null)
                return memory;

            memory = _getArtworkByArtistAlbum(cachedArtwork, artist, album, thumb, nocache, true, null);
            if (memory != null)
                    return memory;
            return new MemoryStream(new byte[] { });
        }

        /// <summary>
        /// Validates the token and delegates to _createMix; an invalid token throws before any
        /// library lookup.
        /// </summary>
        public MixResult[] CreateMix(string token, int count, int style, int variety, bool mixgenre, string seeds, int rejectsize)
        {
            GA.SendEvent("IService", "CreateMix");
            ValidateUserToken(token);
            return _createMix(count, style, variety, mixgenre, seeds, rejectsize);
        }

        /// <summary>
        /// Returns true for the current session token and otherwise throws InvalidTokenException;
        /// the catch also turns malformed tokens, and the exception thrown inside the try, into a
        /// plain InvalidTokenException, so false is never returned.
        /// </summary>
        public bool ValidateToken(string token)
        {
            try
            {
                var isValid = Guid.Parse(token).Equals(Session.Current.SecurityToken);

                Logging.LogInfo(ClassName, "ValidateToken", string.Format("Validating token: {0}. Current: {1} = {2}", token, Session.Current.SecurityToken, isValid));
                if (isValid == false)
                    throw new InvalidTokenException();
                return isValid;
            }
            catch
            {
                throw new InvalidTokenException();
            }
        }

        /// <summary>
        /// Reports whether clients are blocked or should upgrade. A non-empty VersionLockMessage
        /// locks the client and becomes the message; otherwise NeedUpgrade yields an informational
        /// message with the new version and the web host, leaving IsLocked false. With no session
        /// the response is locked with a restart message.
        /// </summary>
        public VersionResponse CheckVersion(string token)
        {
            var response = new VersionResponse()
            {
                IsLocked = false,
                Message = string.Empty
            };

            GA.SendEvent("IService", "CheckVersion");
            ValidateUserToken(token);

            if (Session.Current != null)
            {
                if (!string.IsNullOrEmpty(Session.Current.VersionStatus.VersionLockMessage))
                {
                    //there's a version lock!
                    response.Message = Session.Current.VersionStatus.VersionLockMessage;
                    response.IsLocked = true;
                }
                else
                {
                    if (Session.Current.VersionStatus.NeedUpgrade)
                        response.Message = string.Format("New version {0} of Privelix Desktop Software is available. Please download it from http://{1} and install it on your home computer.", Session.Current.VersionStatus.Version, RequestUrls.WWW_HOST);
                }
            }
            else
            {
                response.Message = "Privelix Desktop Software is restarting. Please try again later.";
                response.IsLocked = true;
            }

            return response;
        }

        /// <summary>
        /// Starts ClearCacheImpl on a background MyThread and returns true at once; the return
        /// value does not reflect whether clearing succeeded, and errors inside it are swallowed.
        /// </summary>
        public bool ClearArtworkCache(string token)
        {
            GA.SendEvent("IService", "ClearArtworkCache");
            ValidateUserToken(token);
            var clearThread = new MyThread<int>("ClearArtworkCache", (arg) =>
             {
                 ClearCacheImpl();
             });
            clearThread.Start(0);
            return true;
        }

        /// <summary>
        /// Empties three caches: the program's subfolder of the system temp path (created first if
        /// missing, and kept itself), the playback renderings handled by ArtworkStore, and every
        /// file directly in the Temp folder of the program directory. A Temp file that fails to
        /// delete is logged and skipped; any other error, for example a missing Temp folder,
        /// silently stops the remaining steps.
        /// </summary>
        public static void ClearCacheImpl()
        {
            try
            {
                //clear temp
                string tempPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "Privelix");
                if (!Directory.Exists(tempPath))
                    Directory.CreateDirectory(tempPath);
                CleanFolder(tempPath, false);

                //clear cached renderings
                ArtworkStore.ClearPlaybackCache(AppDomain.CurrentDomain.BaseDirectory);

                //clear out any old cached artwork
                var cachedFiles = Directory.GetFiles(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Temp"));
                foreach (var file in cachedFiles)
                {
                    try
                    {
                        FileUtils.Delete(file);
                    }
                    catch (Exception ex)
                    {
                        Logging.LogError(string.Format("Failed to delete temp file: '{0}'", file), ex);
                    }
                }
            }
            catch
            {
            }
        }

		#region HTTP

        /// <summary>
        /// fileName must be a numeric track id such as '12345'; ConverterLock.Kill receives that
        /// id, and any other text throws ArgumentException after the token check.
        /// </summary>
        public void StopConversion(string token, string fileName)
        {
            GA.SendEvent("IService", "StopConversion");
            ValidateUserToken(token);
            Logging.LogInfo(ClassName, "StopConversion", string.Format("KILL CONVERSION FOR {0}", fileName));

			long trackId;
			if (long.TryParse(fileName, out trackId))
			{
				ConverterLock.Kill(trackId);
			}
			else
				throw new ArgumentException("Invalid track id: " + fileName);
        }

        /// <summary>
        /// Builds status text for the analyzer and the library scanner, each shown as 'Idle' when
        /// nothing else is reported. An analyzer error leaves an empty status, which later becomes
        /// 'Idle'; a library error gives 'Failed: ' plus the message and skips the scan progress
        /// check.
        /// </summary>
        public ServerStateInfo GetServerState(string token)
        {
            var response = new ServerStateInfo();
            response.Analyzer = new MIPServerState();
            response.Library = new MIPServerState();

            GA.SendEvent("IService", "GetServerState");
            ValidateUserToken(token);
            try
            {
                response.Analyzer = LocalAnalysis.AnalyzerState();
            }
            catch
            {
                response.Analyzer = new MIPServerState();
                response.Analyzer.Status = string.Empty;
            }

            try
            {
                response.Library = LocalAnalysis.State();
            }
            catch (Exception ex)
            {
                response.Library = new MIPServerState();
                response.Library.Status = "Failed: " + ex.Message;
            }

            // Scan progress is consulted only when LocalAnalysis gave no library status. A
            // non-negative percentage is shown with the estimate, so est 'E' and pct 40 give 'E
            // 40% complete'; -2 means 'Finalizing' and any other negative value is shown as
            // 'Scanning'.
            if (string.IsNullOrEmpty(response.Library.Status))
            {
                try
                {
                    if (ScanFile.IsRunning)
                    {
                        string est;
						int tot, proc;
						int pct = ScanFile.GetProgressPct(out est, out tot, out proc);

                        if (pct >= 0)
                        {
                            response.Library.Status = string.Format("{0} {1}% complete", est, pct);
                        }
						else if (pct == -2)
						{
                            response.Library.Status = "Finalizing";
						}
						else
						{
                            response.Library.Status = "Scanning";
						}
                    }
                    else
                        response.Library.Status = "Idle";
                }
                catch (Exception ex)
                {
                    response.Library = new MIPServerState();
                    response.Library.Status = "Failed: " + ex.Message;
                }
            }

            if (string.IsNullOrEmpty(response.Library.Status))
            {
                response.Library.Status = "Idle";
            }

            if (string.IsNullOrEmpty(response.Analyzer.Status))
            {
                response.Analyzer.Status = "Idle";
            }

            return response;
        }

        /// <summary>
        /// Starts a scan after token validation; unlike RefreshLibrary it neither stops a running
        /// scan nor deletes the library file.
        /// </summary>
        public void StartLibraryScan(string token)
        {
            GA.SendEvent("IService", "StartLibraryScan");
            ValidateUserToken(token);
            ScanFile.StartLibraryScan();
        }

        /// <summary>
        /// Version '0' returns 'OK' and does nothing. If a process named hdjupdater is running it
        /// returns 'Already Running'. Otherwise the Update folder under the program directory is
        /// emptied and recreated, startupdate.txt is rewritten to hold just the version, the start
        /// is logged remotely, and an empty string is returned; this method writes those files but
        /// launches no process itself.
        /// </summary>
        public string PushUpdate(string token, string version)
        {
            GA.SendEvent("IService", "PushUpdate");
            ValidateUserToken(token);
            if (version == "0")
            {
                return "OK";
            }

            // Only the process name is checked, so an updater running from any folder counts.
            if (Process.GetProcessesByName("hdjupdater").Length > 0)
                return "Already Running";

            Logging.LogInfo(ClassName, "PushUpdate", "Update started");

            var updateStarter = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "startupdate.txt");
            // GetDirectoryName drops the updater file name, leaving just the Update folder under
            // the program directory.
            var updatePath = Path.GetDirectoryName(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Update", "hdjupdater.exe"));
            if (!System.IO.Directory.Exists(updatePath))
            {
                Directory.CreateDirectory(updatePath);
            }
            else
            {
                // CleanFolder with itself set removes the folder, so it is recreated right after;
                // if the removal failed, CreateDirectory on the existing folder does nothing.
                CleanFolder(updatePath + Path.DirectorySeparatorChar, true);
                Directory.CreateDirectory(updatePath);
            }

            FileUtils.Delete(updateStarter);
            using (var writer = File.CreateText(updateStarter))
            {
                writer.WriteLine(version);
                writer.Close();
            }
            HomeServerServicesClient.LogPortOpeningProcess(0, string.Empty, string.Empty, 0, "Starting upgrade to: " + version);
            return string.Empty;
        }

        /// <summary>
        /// Dispatches between two addressing schemes. When artist is the literal 'HASHED', track
        /// identifies the file directly and album carries an optional integer gain: album '-3'
        /// gives gain -3, while '' or 'x' gives none, and the call goes to StreamFile3. Otherwise
        /// track, album and artist are looked up by name with no gain.
        /// </summary>
        public TrackStream StreamFile2(string token, string track, string album, string artist, int startPos, int bitrate)
        {
            TrackStream stream = null;
            GA.SendEvent("IService", "StreamFile2");
            Logging.LogInfo(ClassName, "StreamFile2",
                            string.Format(
                                "Stream song: '{0}' for album '{1}' by artist '{2}' at start {3} quality: {4}",
                                track, Track.GetAlbumName(album), artist, startPos, bitrate));
            ValidateUserToken(token);


            if (artist == "HASHED")
            {
                int gain;
                int? applyGain = null;
                if (!string.IsNullOrEmpty(album))
                {
                    if (int.TryParse(album, out gain))
                    {
                        applyGain = gain;
                    }
                }
                stream = StreamFile3(token, track, startPos, bitrate, applyGain);
            }
            else
            {
                stream = _streamFile(null, track, album, artist, startPos, bitrate, null);
            }

            return stream;
        }

        /// <summary>
        /// Per-track artwork endpoint. Sources are tried in order: stored artwork, the hashed cache
        /// file, sidecar or tag art of the track through _getArtwork, folder images through
        /// getFolderArtwork, and finally the web lookup if enabled. A non-empty stream is returned
        /// on success and an empty MemoryStream on every miss.
        /// </summary>
        public Stream GetArtwork2(string token, string artist, string albumKey, string name, bool thumb)
        {
            GA.SendEvent("IService", "GetArtwork2");
            int size = thumb ? 64 : 600;
            var albumName = Track.GetAlbumName(albumKey);
            var albumHash = Track.GetAlbumHash(albumKey);

            Logging.LogInfo(string.Format("Getting artwork for: {0} - {1} - {2} - {3}", artist,albumHash, albumName, name));

            // Unlike GetArtwork, the key includes the track name and the target size, so
            // 'A_K_N_64' and 'A_K_N_600' hash to different cache files.
            var cachekey = string.Format("{0}_{1}_{2}_{3}", artist, albumKey, name, size);
            var cachedArtwork = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Artwork", "Cached", Crypto.HashToFileNameCI(cachekey) + ".jpg");
            ValidateUserToken(token);

            var memory = GetStoredArtwork(artist, albumKey, name, thumb);
            if (memory != null)
                return memory;

            if (File.Exists(cachedArtwork))
            {
                Logging.LogInfo("Found artwork cached file: " + cachedArtwork);
                var b = SourceFile.ReadAllBytes(cachedArtwork, StreamerSettings.GetCredential(cachedArtwork.GetUNCShare()));
                return ResizeImage(new MemoryStream(b), size);
            }

            // Parsed only after ValidateUserToken has accepted the same text, so the parse
            // succeeds here; the Guid is sent with the remote API calls below.
            var guid = Guid.Parse(token);
            MemoryStream fileArtwork = null;
            string filePath = null;
            Logging.LogInfo(ClassName, "GetArtwork2", "Calling _getArtwork for all metadata.");
            Logging.LogInfo(ClassName, "GetArtwork2", string.Format("{0} - {1} - {2}  ({3})", artist, albumName, name, size));

            // The database lookup supplies the song file whose sidecar images, tags and folder are
            // searched next.
            filePath = InMemDb.Current.GetFilePath(Session.Current.SecurityToken, artist, albumHash, albumName, name);
            Logging.LogInfo(ClassName, "GetArtwork2", string.Format("Checking file '{0}' for artwork", filePath));
            fileArtwork = _getArtwork(cachedArtwork, artist, albumKey, name, thumb, filePath, StreamerSettings.GetCredential(filePath.GetUNCShare()));
            Logging.LogInfo(string.Format("File found for: {0} - {1} - {2} - {3}. File: {4}", artist, albumHash, albumName, name, filePath));

            // Results under 1000 bytes count as no artwork, so tiny or empty images fall through
            // to the folder search; a folder result must exceed 1000 bytes to be returned.
            if (fileArtwork == null || fileArtwork.Length < 1000)
            {
                Logging.LogInfo(ClassName, "GetArtwork2", "Calling _getArtwork for artist and/ album.");
                fileArtwork = getFolderArtwork(filePath, cachedArtwork, artist, albumName, size);
            }

            if (fileArtwork != null && fileArtwork.Length > 1000)
            {
                Logging.LogInfo(ClassName, "GetArtwork2", "Found artwork for: " + artist + " | " + albumName + " | " + name);
                return fileArtwork;
            }

            #region iTunes Lookup
            // The web lookup needs the setting on, a non-empty album name and a non-blank artist.
            // It searches by artist alone and then picks the album whose collectionName equals
            // albumName, ignoring case.
            if (StreamerSettings.ArtworkWebLookup)
            {
                string search = null;
                if (!String.IsNullOrEmpty(albumName) && !String.IsNullOrWhiteSpace(artist))
                {
                    search = artist;

                    //check the artist cache in the local service cache folder
                    string cacheContents = null;
                    // Search results are cached per artist in the temp folder, under a file name
                    // hashed from the artist, in the same encrypted Base64 form the remote API
                    // returns.
                    string cacheFile = Path.Combine(Path.GetTempPath(), "Privelix", Crypto.HashToFileNameCI(search) + ".tmp");
                    Logging.LogInfo(ClassName, "GetArtwork2", "iTunes cache file: " + cacheFile);
                    try
                    {
                        var dir = Path.GetDirectoryName(cacheFile);
                        if (!Directory.Exists(dir))
                        {
                            Directory.CreateDirectory(dir);
                        }
                        // The directory is created here so the later cache writes can succeed; any
                        // error leaves cacheContents null, and the remote API is asked instead.
                        if (File.Exists(cacheFile))
                        {
                            cacheContents = File.ReadAllText(cacheFile);
                        }
                    }
                    catch
                    {
                        //ignore
                    }

                    AlbumWrapper albumData = null;
                    iTunesAlbumSearchResult result = null;
                    // Without a local cache the remote API is asked first; a null reply leads to
                    // the direct iTunes query below.
                    if (string.IsNullOrEmpty(cacheContents))
                    {
                        using (var source = new WebApiClient<IiTunesController>())
                        {
                            Logging.LogInfo(ClassName, "GetArtwork2", "API: SearchAlbums for: " + search);
                            cacheContents = source.Api.SearchAlbums(guid, search);
                        }
                    }
                    else
                    {
                        Logging.LogInfo(ClassName, "GetArtwork2", "Cache loaded from temp file: " + cacheFile);
                    }

                    // Cached or API text is decrypted with Crypto and deserialized; a decryption
                    // or JSON error is not caught here and propagates to the caller. The text is
                    // then written back to the cache file, even when it was just read from there.
                    if (cacheContents != null)
                    {
                        //decrypt the cacheContents
                        result = JsonConvert.DeserializeObject<iTunesAlbumSearchResult>(new Crypto(Class1.Sec1).DecryptFromBase64(cacheContents));
                        try
                        {
                            File.WriteAllText(cacheFile, cacheContents);
                            Logging.LogInfo(ClassName, "GetArtwork2", "Cache saved to temp file: " + cacheFile);
                        }
                        catch
                        {

                        }
                    }

                    Logging.LogInfo(ClassName, "GetArtwork2", string.Format("Result is null? {0}", result == null));
                    
                    // An empty result is a cached negative answer: the method stops with an empty
                    // stream without querying iTunes again.
                    if (result != null && result.resultCount == 0)
                    {
                        Logging.LogWarn("Found iTunes cached result, but it has nothing");
                        return new MemoryStream(new byte[0]);
                    }
                    if (result == null)
                    {
                        Logging.LogWarn(@"************************ ITUNES API CALL *****************************");
                        Logging.LogWarn(@"Requesting iTunes for: " + search);
                        Logging.LogWarn(@"**********************************************************************");

						// Direct iTunes query, reached only when neither the cache nor the API had
						// data.
						result = iTunesArtwork.SearchAlbums(search);

                        if (result != null)
                        {
                            Logging.LogInfo(ClassName, "GetArtwork2", string.Format("Request from iTunes for '{0}' found {1} results", search, result.resultCount));

                            //send API back the result
                            result.Term = search;
                            // The new result, tagged with its search term, is encrypted and posted
                            // back through SaveAlbumSearch, then stored in the local cache in the
                            // same encrypted form, so later requests skip both remote calls.
                            var body = new SaveAlbumSearch_Request()
                            {
                                Token = guid,
                                Data = new Crypto(Class1.Sec1).EncryptToBase64(JsonConvert.SerializeObject(result))
                            };

                            using (var source = new WebApiClient<IiTunesController>())
                            {
                                var r = source.Api.SaveAlbumSearch(body);
                                Logging.LogWarn(string.Format("Save result cache returned: '{0}'", r));
                            }

                            try
                            {
                                File.WriteAllText(cacheFile, body.Data);
                                Logging.LogInfo(ClassName, "GetArtwork2", "Api call saved to temp file: " + cacheFile);
                            }
                            catch
                            {

                            }
                        }
                    }

                    // A fresh empty iTunes result also ends here with an empty stream; it has
                    // already been cached, so the next request stops at the earlier check.
                    if (result != null && result.resultCount == 0)
                    {
                        Logging.LogInfo(ClassName, "GetArtwork2", "Request found nothing in iTunes for: " + search);
                        return new MemoryStream(new byte[0]);
                    }

                    if (result != null)
                    {
                        // Only an exact, case-insensitive album-name match is accepted; an artist
                        // with results but no matching album falls through to the final empty
                        // stream.
                        albumData = result.results.FirstOrDefault(s => s.collectionName.Equals(albumName, StringComparison.CurrentCultureIgnoreCase));
                    }

                    if (albumData != null)
                    {
                        Logging.LogInfo(ClassName, "GetArtwork2", string.Format("Found top album '{0}' for artist '{1}'", albumData.collectionName, search));
                        var artworkUrl = albumData.artworkUrl100;
                        if (artworkUrl != null)
                        {
                            // The 100x100 size in the artwork link is rewritten to 600x600 to
                            // download the larger image; links without that text are fetched as
                            // given.
                            artworkUrl = artworkUrl.Replace("100x100", "600x600");
                        }
                        else
                        {
                            return new MemoryStream(new byte[] { });
                        }

                        var uri = new Uri(artworkUrl);
                        Logging.LogInfo(ClassName, "GetArtwork2", "Getting iTunes artwork from: " + artworkUrl);
                        // Downloaded through the configured proxy; the unresized bytes go to the
                        // Artwork\Cached file that later requests read first, and the stream is
                        // rewound before ResizeImage, which disposes it.
                        memory = new MemoryStream(uri.GetBytes(Proxy.Instance));
                        memory.Position = 0;
                        cacheArtwork(cachedArtwork, memory.ToArray());
                        memory.Position = 0;
                        return ResizeImage(memory, size);
                    }
                }
            }
            #endregion

            return new MemoryStream(new byte[] { });
        }

        /// <summary>
        /// Rejects non-positive ids before the token is checked, so a bad id fails with
        /// ArgumentException even for an invalid token. A null result from Converter.GetPreview, or
        /// one of exactly 100 bytes, throws InvalidDataException; anything else is returned in a
        /// new MemoryStream.
        /// </summary>
        public Stream GetPreview(string token, long id)
        {
            GA.SendEvent("IService", "GetPreview");
            //validate song Id
            if (id <= 0)
            {
                throw new ArgumentException("Invalid track id");
            }

            Logging.LogInfo(ClassName, "GetPreview", string.Format("Requesting preview for a song id: {0}", id));
            
			ValidateUserToken(token);

			// final task is to send a preview file
			string previewFilePath = null;
			var bytes = Converter.GetPreview(id, null, out previewFilePath);
			if (bytes != null)
				Logging.LogInfo(ClassName, "GetPreview", string.Format("Got song {0} preview {1} bytes.", id, bytes.Length));
			else
				throw new InvalidDataException(string.Format("Preview for a song {0} return nothing.", id));

			if (bytes.Length == 100)
				throw new InvalidDataException(string.Format("Preview for a song {0} not found.", id));

			return new MemoryStream(bytes);
            
        }

        /// <summary>
        /// Generic request endpoint: the token is validated, the encrypted Base64 Args decrypts to
        /// a file path, and Method picks the action, 'GetLyrics' for tag lyrics or 'File' for an
        /// upload of that file. A decryption failure becomes ArgumentException and an unknown
        /// method NotSupportedException; when Args is empty the path stays null.
        /// </summary>
        public string GetData(GetDataRequest args)
        {
            ValidateUserToken(args.Token);
            GA.SendEvent("IService", "GetData");

            string filePath = null;
            if (!string.IsNullOrEmpty(args.Args))
            {
                try
                {
                    // Args must be Base64 text encrypted with this fixed key, which is separate
                    // from the one used for the artwork search cache.
                    filePath = new Crypto("CRYPTO_KEY_PLACEHOLDER").DecryptFromBase64(args.Args);
                }
                catch
                {
                    throw new ArgumentException("Invalid arguments");
                }
            }
            switch (args.Method)
            {
                case "GetLyrics":
                    return GetLyrics(filePath);
                case "File":
                    return GetFile(args.Token, filePath);
                default:
                    throw new NotSupportedException(string.Format("GetData Method '{0}' not supported", args.Method));
            }
        }

        /// <summary>
        /// ISO, DFF, DSF and WAV files are answered with 'NOTSUPPORTED:' and the lowercased
        /// extension, for example 'NOTSUPPORTED:.wav'; other files return TagLib's Lyrics value,
        /// and TagLib errors propagate to the caller.
        /// </summary>
        string GetLyrics(string filePath)
        {
            string ext = System.IO.Path.GetExtension(filePath).ToLower();
            if (ext == ".iso" || ext == ".dff" || ext == ".dsf" || ext == ".wav")
            {
                return "NOTSUPPORTED:" + ext;
            }

            using (var file = TagLib.File.Create(filePath, TagLib.ReadStyle.Average, StreamerSettings.GetCredential(filePath.GetUNCShare())))
            {
                return file.Tag.Lyrics;
            }
        }

        /// <summary>
        /// Returns the result of UploadHelper.UploadFile as text, or 'FAILED' when the upload
        /// throws for any reason.
        /// </summary>
        string GetFile(Guid token, string filePath)
        {
            try
            {
                return UploadHelper.UploadFile(token.ToString(), filePath).ToString();
            }
            catch
            {
                return "FAILED";
            }
        }
		
		#endregion HTTP
		
        #region Private and Internal Methods

        /// <summary>
        /// Resolves a track by file identifier under the fixed artist 'HASHED', with album hash 0
        /// and no album name, then streams it using the names stored on the track itself and passes
        /// the requested gain through.
        /// </summary>
        private TrackStream StreamFile3(string token, string file, int startPos, int bitrate, int? applyGain)
        {
            Logging.LogInfo(ClassName, "StreamFile3", string.Format("Request to stream file: '{0}' from start pos: {1} with quality: {2} and gain: {3}dB", file, startPos, bitrate, applyGain));
            var track = InMemDb.Current.GetTrack(Session.Current.SecurityToken, "HASHED", 0, string.Empty, file, false);
            return _streamFile(track, track.Name, track.AlbumName, track.ArtistName, startPos, bitrate, applyGain);
        }

        #endregion

        /// <summary>
        /// Pairs stream metadata with the stream that carries its data.
        /// </summary>
        internal class GetStreamFileInfoResponse
        {
            public StreamFileInfo FileInfo { get; set; }
            public Stream FileStream { get; set; }
        }
    }
}
