/*
 * Points the AppContext base directory at a temporary root so that LocalDatabase.DirectoryPath,
 * and with it settings.db, lands inside it. It writes music folders, a share credential and proxy
 * settings through the static settings classes and reads each one back. It then opens settings.db
 * directly to check that neither password appears in the stored values. The finally block clears
 * the SQLite pools, restores the base directory and deletes the root.
 */
using System.Net;
using Microsoft.Data.Sqlite;
using Privelix.LocalStorage;
using Syvolio.HomeDJ.Client.Shared;
using Syvolio.HomeDJ.Configuration;
using Xunit;

// This class moves the process's base directory (and so its settings database): no other test runs meanwhile.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Clients.Tests;

// The folders, share credentials and proxy settings the configurator stores and the workers read back.
public class SettingsTests
{
    [Fact]
    public void FoldersCredentialsAndProxyAreKeptInTheSettingsDatabase()
    {
        // The previous value is kept so the finally block can restore it for the other tests.
        object? baseDirectory = AppContext.GetData("APP_CONTEXT_BASE_DIRECTORY");
        string root = Directory.CreateTempSubdirectory("clients-settings-").FullName;
        AppContext.SetData("APP_CONTEXT_BASE_DIRECTORY", root + Path.DirectorySeparatorChar);
        try
        {
            string[] music = [Path.Combine(root, "music"), Path.Combine(root, "more music")];
            FolderSettings.Folders = music;
            StreamerSettings.SetCredential(new NetworkCredential("reader", "s3cret", "NAS"), @"\\nas\share");
            StreamerSettings.ProxyAddress = new Uri("http://127.0.0.1:3128");
            StreamerSettings.ProxyUserName = "proxyuser";
            StreamerSettings.ProxyPassword = "proxypass";

            Assert.Equal(music, FolderSettings.Folders);
            var credential = StreamerSettings.GetCredential(@"\\nas\share");
            Assert.Equal(("reader", "s3cret", "NAS"), (credential!.UserName, credential.Password, credential.Domain));
            // Uri.ToString adds the trailing slash to the proxy address.
            Assert.Equal(("http://127.0.0.1:3128/", "proxyuser", "proxypass"),
                (StreamerSettings.ProxyAddress!.ToString(), StreamerSettings.ProxyUserName, StreamerSettings.ProxyPassword));

            // Secrets are not stored in the clear.
            using var db = new SqliteConnection("Data Source=" + Path.Combine(LocalDatabase.DirectoryPath, "settings.db"));
            db.Open();
            using var all = db.CreateCommand();
            // group_concat joins every stored value into one string, so one search covers them
            // all.
            all.CommandText = "SELECT group_concat(value, ' ') FROM settings";
            string stored = (string)all.ExecuteScalar()!;
            Assert.DoesNotContain("s3cret", stored);
            Assert.DoesNotContain("proxypass", stored);
        }
        finally
        {
            // Pooled connections keep settings.db open; clearing them lets Directory.Delete remove
            // the folder.
            SqliteConnection.ClearAllPools();
            AppContext.SetData("APP_CONTEXT_BASE_DIRECTORY", baseDirectory);
            Directory.Delete(root, true);
        }
    }
}
