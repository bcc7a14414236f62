/*
 * Exposes the application's persisted settings as static properties over one shared
 * ConfigurationSettings store, where each value is stored as text under a section and a key. Most
 * getters parse that text and fall back to a fixed default when it is missing or malformed, and
 * setters write the ToString form back. Sensitive values pass through one to three Crypto layers
 * keyed by Class1.Sec1 and Class1.Sec2, and each getter removes them in reverse order.
 * Network-share credentials are kept as one encrypted JSON dictionary under the cred key, cached
 * in memory behind CredentialGate and reloaded when the store's change stamp moves.
 */
using Enterprise;
using Enterprise.Diagnostics;
using Privelix.LocalStorage;
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using Syvolio.HomeDJ.ServiceModel;
using Syvolio.HomeDJ.ServiceModel.Scan;

namespace Syvolio.HomeDJ.Configuration
{
	/// <summary>
	/// All members are static, and the static constructor runs before first use, so the store
	/// exists and the legacy credential element has been moved before any property reads it.
	/// </summary>
	public class StreamerSettings
	{
		private static readonly ConfigurationSettings _settings;
		/// <summary>
		/// Guards _creds, _credentialStamp and _missingCredentialWarnings. Monitor locks are
		/// reentrant, so GetCredential can hold this lock while reading Credentials, which takes it
		/// again.
		/// </summary>
		private static readonly object CredentialGate = new();
		/// <summary>
		/// Stamp of the cred snapshot that _creds was loaded from; setting it to null forces the
		/// next Credentials read to reload.
		/// </summary>
		private static string? _credentialStamp;
		private static Dictionary<string, User> _creds = new();
		private static List<string> _blockedTargets = new();
		/// <summary>
		/// Targets already reported as having no credential, compared ignoring case, so each
		/// missing target is logged once until a credential for it is found, set or cleared.
		/// </summary>
		private static readonly HashSet<string> _missingCredentialWarnings =
			new(StringComparer.OrdinalIgnoreCase);

		public static ConfigurationSettings Settings
		{
			get
			{
				return _settings;
			}
		}

		/// <summary>
		/// Takes the application base directory, maps a path ending in \Update\ to its parent by
		/// replacing that segment, and guarantees a trailing backslash; for example C:\App\Update\
		/// becomes C:\App\.
		/// </summary>
		private static string GetRoot()
		{
			string root = AppDomain.CurrentDomain.BaseDirectory;
			if(root.EndsWith("\\Update\\", StringComparison.CurrentCultureIgnoreCase))
			{
				root = root.Replace("\\Update\\", "\\");
			}
			if(!root.EndsWith("\\"))
			{
				root += "\\";
			}
			return root;
		}

		static StreamerSettings()
		{
			_settings = new ConfigurationSettings();
			_settings.MigrateLegacyFiles();

			// Older builds cached the complete credential document under
			// the network section. Keep it encrypted when no current
			// credential exists, then remove that element.
			string? previousCredentialJson = _settings.ReadValue("credentials", "network");
			if(!string.IsNullOrEmpty(previousCredentialJson))
			{
				_settings.UpdateValue("", "cred", current =>
					string.IsNullOrEmpty(current) ?
						EncryptCredentialJson(previousCredentialJson) :
						current);
				// The old element is removed even when a current credential already existed and
				// the legacy copy was therefore discarded.
				_settings.WriteValue("credentials", "network", null);
			}
		}

		/// <summary>
		/// Clears the whole store and then the in-memory credential cache. Any exception is logged
		/// and swallowed, and if clearing the store throws, the cache is left as it was.
		/// </summary>
		public static void Remove()
		{
			try
			{
				_settings.Clear();
				lock(CredentialGate)
				{
					_creds.Clear();
					_credentialStamp = null;
				}
			}
			catch(Exception ex)
			{
				Logging.LogError("Error clearing local configuration settings.", ex);
			}
		}

		public static bool IsSecuritySet
		{
			get
			{
				// Needs a non-empty user name and a non-empty decrypted password; a corrupted
				// stored password makes this getter throw the ArgumentException raised by
				// Password.
				return !string.IsNullOrEmpty(UserName) && Password.Length > 0;
			}
		}

		public static bool IsDemoUser
		{
			get
			{
				// Exact, case-sensitive comparison against the trimmed user name.
				return UserName == "publicdemouser";
			}
		}

		public static string UserName
		{
			get
			{
				string? data = _settings.ReadValue("security", "username");
				if(data is not null)
				{
					data = data.Trim();  // Ensure username is trimmed for accidental spaces at the end.
				}
				return data;
			}
			set
			{
				// Stored as given; trailing spaces are removed only when the value is read back.
				_settings.WriteValue("security", "username", value);
			}
		}

		public static bool IncludePlaylistFolders
		{
			get
			{
				// Fixed at false; there is no stored key behind it.
				return false;
			}
		}

		public static int Threads
		{
			get
			{
				// Missing, non-numeric or values below 1 all give 1; for example "0" or "-3"
				// returns 1 and "4" returns 4.
				string? data = _settings.ReadValue("media", "threads");
				if(string.IsNullOrEmpty(data) == false)
				{
					int threads = 1;
					if(int.TryParse(data, out threads) == true)
					{
						if(threads < 1)
						{
							threads = 1;
						}

						return threads;
					}
				}
				return 1;
			}
			set
			{
				_settings.WriteValue("media", "threads", value.ToString());
			}
		}

		public static AnalysisStrength AnalysisLevel
		{
			get
			{
				// Enum.TryParse ignores case and also accepts numeric text, so the IsDefined check
				// is needed: "99" parses to an undefined value and falls back to Normal, as does a
				// missing value.
				if(Enum.TryParse(_settings.ReadValue("media", "analysisstrength"), true, out AnalysisStrength level) == false || Enum.IsDefined(level) == false)
				{
					return AnalysisStrength.Normal;
				}

				return level;
			}
			set
			{
				// Rejects values outside the enum, so this setter writes only names of defined
				// members.
				if(Enum.IsDefined(value) == false)
				{
					throw new ArgumentOutOfRangeException(nameof(value));
				}

				_settings.WriteValue("media", "analysisstrength", value.ToString());
			}
		}

		public static ScanModeEnum ScanMode
		{
			get
			{
				// Always Thorough; the setter discards its value and stores nothing.
				return ScanModeEnum.Thorough;
			}
			set
			{
			}
		}

        public static int CacheID
        {
            get
            {
                // Missing or non-integer text gives 0; negative integers are returned as they are.
                string? data = _settings.ReadValue("media", "cacheid");
                if (string.IsNullOrEmpty(data) == false)
                {
                    int cacheid = 0;
                    if (int.TryParse(data, out cacheid) == true)
                    {
                        return cacheid;
                    }
                }
                return 0;
            }
            set
            {
                _settings.WriteValue("media", "cacheid", value.ToString());
            }
        }

        public static bool GeneratePreviews
		{
			get
			{
				// bool.TryParse ignores case, so it accepts the True/False text the setter writes;
				// missing or unparseable text gives true.
				string? data = _settings.ReadValue("media", "genpreview");
				if(string.IsNullOrEmpty(data) == false)
				{
					bool result = false;
					if(bool.TryParse(data, out result) == true)
					{
						return result;
					}
				}
				return true;
			}
			set
			{
				_settings.WriteValue("media", "genpreview", value.ToString());
			}
		}

		public static bool RunAsService
		{
			get
			{
				// Missing or unparseable text gives false.
				string? data = _settings.ReadValue("server", "runservice");
				if(string.IsNullOrEmpty(data) == false)
				{
					bool runasservice = false;
					if(bool.TryParse(data, out runasservice) == true)
					{
						return runasservice;
					}
				}
				return false;
			}
			set
			{
				_settings.WriteValue("server", "runservice", value.ToString());
			}
		}

		/// <summary>
		/// Stored as two Base64 encryption layers: the setter applies the Class1.Sec1 key first and
		/// Class1.Sec2 outside, and the getter removes Sec2 and then Sec1.
		/// </summary>
		public static string Password
		{
			get
			{
				try
				{
					string? data = _settings.ReadValue("security", "password");
					if(data is not null && data.Length > 0)
					{
						Crypto r1 = new Crypto(Class1.Sec2);
						data = r1.DecryptFromBase64(data);

						Crypto r2 = new Crypto(Class1.Sec1);
						data = r2.DecryptFromBase64(data);
						return data;
					}
				}
				catch(Exception ex)
				{
					// Decryption failures are logged and rethrown as ArgumentException with the
					// original as inner exception; a missing or empty value instead yields
					// string.Empty.
					Logging.LogError(string.Format("Password is corrupted. Error: {0}", ex.Message), ex);
					throw new ArgumentException(string.Format("Password is corrupted. Error: {0}", ex.Message), ex);
				}
				return string.Empty;
			}
			set
			{
				Crypto r2 = new Crypto(Class1.Sec1);
				string clear = r2.EncryptToBase64(value);

				Crypto r1 = new Crypto(Class1.Sec2);
				string crypted = r1.EncryptToBase64(clear);

				_settings.WriteValue("security", "password", crypted);
			}
		}

		public static Guid Token
		{
			get
			{
				// Same layer order as Password, but Crypto failures are not caught here. Text that
				// decrypts but is not a GUID, or a missing value, yields Guid.Empty.
				string? sData = _settings.ReadValue("security", "token");
				if(sData != null && sData.Length > 0)
				{
					Crypto r1 = new Crypto(Class1.Sec2);
					sData = r1.DecryptFromBase64(sData);

					Crypto r2 = new Crypto(Class1.Sec1);
					sData = r2.DecryptFromBase64(sData);

					Guid tokenid;
					if(Guid.TryParse(sData, out tokenid) == true)
					{
						return tokenid;
					}
				}
				return Guid.Empty;
			}
			set
			{
				Crypto r2 = new Crypto(Class1.Sec1);
				string clear = r2.EncryptToBase64(value.ToString());
				
				Crypto r1 = new Crypto(Class1.Sec2);
				string crypted = r1.EncryptToBase64(clear);

				_settings.WriteValue("security", "token", crypted);
			}
		}

		/// <summary>
		/// Layer order is the reverse of Password: Class1.Sec2 is the inner layer and Class1.Sec1
		/// the outer one, so the getter removes Sec1 first; getter and setter must keep matching
		/// orders.
		/// </summary>
		public static string EMail
		{
			get
			{
				string? data = _settings.ReadValue("security", "email");
				if(data != null && data.Length > 0)
				{
					Crypto r1 = new Crypto(Class1.Sec1);
					data = r1.DecryptFromBase64(data);

					Crypto r2 = new Crypto(Class1.Sec2);
					data = r2.DecryptFromBase64(data);
					return data;
				}
				return string.Empty;
			}
			set
			{
				Crypto r1 = new Crypto(Class1.Sec2);
				string clear = r1.EncryptToBase64(value);

				Crypto r2 = new Crypto(Class1.Sec1);
				string crypted = r2.EncryptToBase64(clear);

				_settings.WriteValue("security", "email", crypted);
			}
		}

		/// <summary>
		/// Encrypts the whole credential dictionary JSON in a single layer; DecryptCredentialJson
		/// must use the same key so the cred value can round-trip.
		/// </summary>
		private static string EncryptCredentialJson(string json)
		{
			var crypto = new Crypto("CREDENTIAL_KEY_PLACEHOLDER");
			return crypto.EncryptToBase64(json);
		}

		private static string DecryptCredentialJson(string value)
		{
			var crypto = new Crypto("CREDENTIAL_KEY_PLACEHOLDER");
			return crypto.DecryptFromBase64(value);
		}

		/// <summary>
		/// Returns the cached dictionary, reloading it only when the store's ChangeStamp differs
		/// from the recorded stamp. An empty cred value starts a migration: if ServiceSec holds a
		/// user name, it becomes an OLD entry with this machine's name as domain and is saved.
		/// Callers get the cached instance itself, which GetCredential and ClearCredentialsFile
		/// clear in place.
		/// </summary>
		public static Dictionary<string, User> Credentials
		{
			get
			{
				lock(CredentialGate)
				{
					string stamp = _settings.ChangeStamp;
					if(_credentialStamp != stamp)
					{
						_creds = new Dictionary<string, User>();
						var stored = _settings.ReadSnapshot("", "cred");
						string json = string.IsNullOrEmpty(stored.Value) ?
							"" : DecryptCredentialJson(stored.Value);

						if(string.IsNullOrEmpty(json))
						{
							var sec = ServiceSec;
							if(!string.IsNullOrEmpty(sec.Key) && !_creds.ContainsKey("OLD"))
							{
								var old = new User
								{
									Domain = Environment.MachineName,
									Name = sec.Key,
									Password = sec.Value
								};
								_creds.Add("OLD", old);
								SaveCredential(_creds);
							}
						}
						else
						{
							// JSON that deserializes to null falls back to an empty dictionary.
							_creds = JsonSerializer.Deserialize<
								Dictionary<string, User>>(json) ??
								new Dictionary<string, User>();
						}
						// Records the snapshot's own stamp, which can differ from the ChangeStamp
						// compared above if the store changed in between; a mismatch only causes
						// another reload on the next read.
						_credentialStamp = stored.Stamp;
					}
					return _creds;
				}
			}
		}

		/// <summary>
		/// Looks up the upper-cased target in the cache and, on a miss, forces one reload from the
		/// store before giving up. A hit drops any earlier warning for that target. A miss after
		/// the reload logs a warning only the first time for each target and returns null, so the
		/// caller continues with the current Windows identity.
		/// </summary>
		public static NetworkCredential? GetCredential(string target)
		{
			if(string.IsNullOrEmpty(target))
			{
				return null;
			}

			lock(CredentialGate)
			{
				// ToUpper uses the current culture; SetCredential upper-cases the same way, so
				// written and looked-up keys match.
				var user = target.ToUpper();
				var creds = Credentials;
				if(creds.ContainsKey(user))
				{
					_missingCredentialWarnings.Remove(user);
					return creds[user].ToNetworkCredential();
				}

				// A concurrent process may have saved the element after our
				// last process-cache refresh. Refresh once before reporting
				// that the target really has no credential.
				_creds.Clear();
				// A null stamp never equals ChangeStamp, so the Credentials read below reloads
				// from the store.
				_credentialStamp = null;
				creds = Credentials;
				if(creds.ContainsKey(user))
				{
					_missingCredentialWarnings.Remove(user);
					return creds[user].ToNetworkCredential();
				}

				if(_missingCredentialWarnings.Add(user))
				{
					Logging.LogWarn("No saved credential for network share: " +
						target + ". Continuing with the current Windows identity.");
				}
			}
			return null;
		}

		/// <summary>
		/// Adds or replaces the credential for the upper-cased target inside the UpdateValue
		/// callback, so the decrypt, change and re-encrypt steps work on the stored value rather
		/// than on the in-memory cache. Afterwards the cached stamp is cleared so the next
		/// Credentials read loads the new entry, and any earlier missing-credential warning for the
		/// target is dropped.
		/// </summary>
		public static void SetCredential(NetworkCredential cred, string target)
		{
			string user;
			lock(CredentialGate)
			{
				user = target.ToUpper();
				// Re-read under the settings write owner so one thread's
				// credential cannot erase another thread's newly created one.
				_settings.UpdateValue("", "cred", encrypted =>
				{
					Dictionary<string, User> stored;
					if(!string.IsNullOrEmpty(encrypted))
					{
						stored = JsonSerializer.Deserialize<
							Dictionary<string, User>>(
								DecryptCredentialJson(encrypted)) ?? new Dictionary<string, User>();
					}
					else
					{
						stored = new Dictionary<string, User>();
					}

					// Indexer assignment overwrites an existing entry for the same target instead
					// of throwing on a duplicate key.
					stored[user] = User.Create(cred);
					return EncryptCredentialJson(JsonSerializer.Serialize(stored));
				});

				_credentialStamp = null;
				_missingCredentialWarnings.Remove(user);
			}
		}

		/// <summary>
		/// Writes an encrypted empty dictionary rather than an empty value, so Credentials finds
		/// non-empty JSON and skips the ServiceSec migration that an empty value would start.
		/// </summary>
		public static void ClearCredentialsFile()
		{
			lock(CredentialGate)
			{
				_settings.WriteValue("", "cred",
					EncryptCredentialJson(
						JsonSerializer.Serialize(new Dictionary<string, User>())));
				_creds.Clear();
				_credentialStamp = null;
				_missingCredentialWarnings.Clear();
			}
		}

		/// <summary>
		/// Writes dic only while the stored cred value is still empty, so a document saved
		/// meanwhile by another writer is kept. The cache is then reloaded from whatever is stored,
		/// which may not be dic.
		/// </summary>
		private static void SaveCredential(Dictionary<string, User> dic)
		{
			lock(CredentialGate)
			{
				string json = JsonSerializer.Serialize(dic);
				_settings.UpdateValue("", "cred", current =>
					string.IsNullOrEmpty(current) ? EncryptCredentialJson(json) : current);
				var stored = _settings.ReadSnapshot("", "cred");
				_creds = JsonSerializer.Deserialize<
					Dictionary<string, User>>(
						DecryptCredentialJson(stored.Value)) ??
					new Dictionary<string, User>();
				_credentialStamp = stored.Stamp;
			}
		}

		/// <summary>
		/// Stored as three layers: Class1.Sec1 innermost, then Sec2, then Sec1 again. Because that
		/// sequence reads the same in both directions, the getter decrypts in the same Sec1, Sec2,
		/// Sec1 order. Credentials uses the pair's key as a user name and its value as the
		/// password.
		/// </summary>
		public static KeyValuePair<string, string> ServiceSec
		{
			get
			{
				string? data = _settings.ReadValue("security", "service");
				if(data != null && data.Length > 0)
				{
					Crypto r1 = new Crypto(Class1.Sec1);
					data = r1.DecryptFromBase64(data);

					Crypto r2 = new Crypto(Class1.Sec2);
					data = r2.DecryptFromBase64(data);

					Crypto r3 = new Crypto(Class1.Sec1);
					data = r3.DecryptFromBase64(data);

					return JsonSerializer.Deserialize<KeyValuePair<string, string>>(data);
				}
				// A missing value yields two empty strings, which Credentials treats as having no
				// legacy account.
				return new KeyValuePair<string, string>(string.Empty, string.Empty);
			}
			set
			{
				string data = JsonSerializer.Serialize(value);

				Crypto r1 = new Crypto(Class1.Sec1);
				string clear = r1.EncryptToBase64(data);

				Crypto r2 = new Crypto(Class1.Sec2);
				string crypted = r2.EncryptToBase64(clear);

				Crypto r3 = new Crypto(Class1.Sec1);
				crypted = r3.EncryptToBase64(crypted);

				_settings.WriteValue("security", "service", crypted);
			}
		}

		public static string EncPassword(string clearTextPasword)
		{
			// Applies only the Class1.Sec2 layer, unlike the two layers the Password setter
			// stores.
			Crypto r1 = new Crypto(Class1.Sec2);
			string encrypted = r1.EncryptToBase64(clearTextPasword);
			return encrypted;
		}

		public static int ServerPort
		{
			get
			{
				int port = 0;
				string? data = _settings.ReadValue("server", "port");
				if(data != null && data.Length > 0)
				{
					int.TryParse(data, out port);
				}
				// Missing, non-numeric, zero, negative or values above IPEndPoint.MaxPort (65535)
				// become 11965, and that default is written back; for example, a stored 70000
				// returns 11965 and overwrites the entry.
				if(port <= 0 || port > IPEndPoint.MaxPort)
				{
					port = 11965;
					ServerPort = port;
				}
				return port;
			}
			set
			{
				_settings.WriteValue("server", "port", value.ToString());
			}
		}

		public static string PublicIP
		{
			get
			{
				// Returns the raw stored text, which is null when the key is absent.
				string? data = _settings.ReadValue("server", "ip");
				return data;
			}
		}

		public static string ServerID
		{
			get
			{
				// For a user name dj the result is dj_ followed by Crypto.MachineName.
				return string.Format("{0}_{1}", UserName, Crypto.MachineName);
			}
		}

		public static bool ForceRelay
		{
			get
			{
				// Missing or unparseable text gives true.
				string? data = _settings.ReadValue("server", "forcerelay");
				if(string.IsNullOrEmpty(data) == false)
				{
					bool forcerelay = false;
					if(bool.TryParse(data, out forcerelay) == true)
					{
						return forcerelay;
					}
				}
				return true;
			}
			set
			{
				_settings.WriteValue("server", "forcerelay", value.ToString());
			}
		}

		public static bool EnableAnalytics
		{
			get
			{
				// Missing text gives true, but text that does not parse gives false, because
				// TryParse sets its out value to false on failure.
				string? data = _settings.ReadValue("server", "enableanalytics");
				if(string.IsNullOrEmpty(data) == false)
				{
					bool analytics = false;
					bool.TryParse(data, out analytics);
					return analytics;
				}
				return true;
			}
			set
			{
				_settings.WriteValue("server", "enableanalytics", value.ToString());
			}
		}

		public static bool EnableDiag
		{
			get
			{
				// Missing or unparseable text gives true.
				string? data = _settings.ReadValue("server", "enablediag");
				if(string.IsNullOrEmpty(data) == false)
				{
					bool enablediag = false;
					if(bool.TryParse(data, out enablediag) == true)
					{
						return enablediag;
					}
				}
				return true;
			}
			set
			{
				_settings.WriteValue("server", "enablediag", value.ToString());
			}
		}

		public static bool AutoUpdate
		{
			get
			{
				// Missing or unparseable text gives true.
				string? data = _settings.ReadValue("server", "autoupdate");
				if(string.IsNullOrEmpty(data) == false)
				{
					bool update = false;
					if(bool.TryParse(data, out update) == true)
					{
						return update;
					}
				}
				return true;
			}
			set
			{
				_settings.WriteValue("server", "autoupdate", value.ToString());
			}
		}

		public static bool NoSleep
		{
			get
			{
				// Getter and setter share the key text noslep; missing or unparseable text gives
				// false.
				string? data = _settings.ReadValue("server", "noslep");
				if(string.IsNullOrEmpty(data) == false)
				{
					bool sleep = false;
					if(bool.TryParse(data, out sleep) == true)
					{
						return sleep;
					}
				}
				return false;
			}
			set
			{
				_settings.WriteValue("server", "noslep", value.ToString());
			}
		}

		public static string UploadType
		{
			get
			{
				// Missing or empty text gives wcf; the setter stores the string as given.
				string? data = _settings.ReadValue("server", "uploadtype");
				if(!string.IsNullOrEmpty(data))
				{
					return data;
				}
				return "wcf";
			}
			set
			{
				_settings.WriteValue("server", "uploadtype", value);
			}
		}

		public static RelayTypes RelayType
		{
			get
			{
				// Stored as the enum's integer. "2" reads as Tcp, while missing or non-numeric
				// text gives WebSocket80. Any integer is cast without a range check, so "7" yields
				// the undefined value 7.
				string? data = _settings.ReadValue("server", "relaytype");
				int relayType = 0;
				if(int.TryParse(data, out relayType))
				{
					return (RelayTypes)relayType;
				}
				return RelayTypes.WebSocket80; // Default
			}
			set
			{
				_settings.WriteValue("server", "relaytype", ((int)value).ToString());
			}
		}

		public static bool ConfigureUPnP
		{
			get
			{
				// Fixed at true, like ConfigureWindowsFirewall below; neither has a stored key.
				return true;
			}
		}

		public static bool ConfigureWindowsFirewall
		{
			get
			{
				return true;
			}
		}


		public static bool CleanMP3
		{
			get
			{
				// Read-only and stored in the syvolio section. Missing or empty text gives true,
				// while Convert.ToBoolean throws FormatException for any other text that is not
				// true or false.
				string? data = _settings.ReadValue("syvolio", "cleanmp3");
				if(data == null || data.Length <= 0)
				{
					return true;
				}
				return Convert.ToBoolean(data);
			}
		}

		public static bool ArtworkWebLookup
		{
			get
			{
				// Missing or unparseable text gives true.
				string? data = _settings.ReadValue("artwork", "weblookup");
				if(string.IsNullOrEmpty(data) == false)
				{
					bool enable = false;
					if(bool.TryParse(data, out enable) == true)
					{
						return enable;
					}
				}
				return true;
			}
			set
			{
				_settings.WriteValue("artwork", "weblookup", value.ToString());
			}
		}

		public static bool ArtworkUseFolder
		{
			get
			{
				// Fixed at true, like the other artwork source flags here; none has a stored
				// setting.
				return true;
			}
		}

		public static bool ArtworkUseCover
		{
			get
			{
				return true;
			}
		}

		public static bool EnableReplayGainScan
		{
			get
			{
				// Missing or unparseable text gives true.
				string? data = _settings.ReadValue("media", "replaygain");
				if(string.IsNullOrEmpty(data) == false)
				{
					bool enable = false;
					if(bool.TryParse(data, out enable) == true)
					{
						return enable;
					}
				}
				return true;
			}
			set
			{
				_settings.WriteValue("media", "replaygain", value.ToString());
			}
		}

		public static bool ArtworkUseAny
		{
			get
			{
				return true;
			}
		}

		public static bool SupportPlaylistCue
		{
			get
			{
				return true;
			}
		}

		public static bool ArtworkUseDefault
		{
			get
			{
				return true;
			}
		}

		public static bool UseFolderStructureForTags
		{
			get
			{
				// Missing or unparseable text gives true.
				string? data = _settings.ReadValue("tags", "usefolder");
				if(string.IsNullOrEmpty(data) == false)
				{
					bool enable = false;
					if(bool.TryParse(data, out enable) == true)
					{
						return enable;
					}
				}
				return true;
			}
			set
			{
				_settings.WriteValue("tags", "usefolder", value.ToString());
			}
		}

		public static int ProxyMode
		{
			get
			{
				// Missing or non-integer text gives 1; any integer is returned without a range
				// check.
				string? sProxyMode = _settings.ReadValue("proxy", "mode");
				if(!string.IsNullOrEmpty(sProxyMode))
				{
					int iProxyMode = 0;
					if(int.TryParse(sProxyMode, out iProxyMode))
					{
						return iProxyMode;
					}
				}
				return 1;
			}
			set
			{
				_settings.WriteValue("proxy", "mode", value.ToString());
			}
		}

		public static Uri? ProxyAddress
		{
			get
			{
				// Non-empty text is parsed with new Uri, which throws UriFormatException for
				// relative or malformed text. Assigning null stores an empty string, which reads
				// back as null.
				string? sProxyAddress = _settings.ReadValue("proxy", "host");
				if(!string.IsNullOrEmpty(sProxyAddress))
				{
					return new Uri(sProxyAddress);
				}
				return null;
			}
			set
			{
				if(value != null)
				{
					_settings.WriteValue("proxy", "host", value.ToString());
				}
				else
				{
					_settings.WriteValue("proxy", "host", string.Empty);
				}
			}
		}

		public static string? ProxyUserName
		{
			get
			{
				// Stored in plain text; returns null when the key is absent.
				return _settings.ReadValue("proxy", "username");
			}
			set
			{
				_settings.WriteValue("proxy", "username", value);
			}
		}

		public static string ProxyPassword
		{
			get
			{
				// Same layer order as EMail: Class1.Sec2 inner, Sec1 outer.
				string? cryptedPassword = _settings.ReadValue("proxy", "password");
				if(!string.IsNullOrEmpty(cryptedPassword))
				{
					Crypto r1 = new Crypto(Class1.Sec1);
					string crypted = r1.DecryptFromBase64(cryptedPassword);

					Crypto r2 = new Crypto(Class1.Sec2);
					return r2.DecryptFromBase64(crypted);
				}
				return string.Empty;
			}

			set
			{
				// Null or empty input stores an empty string, which reads back as string.Empty.
				if(!string.IsNullOrEmpty(value))
				{
					Crypto r1 = new Crypto(Class1.Sec2);
					string clear = r1.EncryptToBase64(value);

					Crypto r2 = new Crypto(Class1.Sec1);
					string crypted = r2.EncryptToBase64(clear);

					_settings.WriteValue("proxy", "password", crypted);
				}
				else
				{
					_settings.WriteValue("proxy", "password", string.Empty);
				}
			}
		}

		public static bool LibscanLogEnabled
		{
			get
			{
				// Store errors are swallowed on both get and set, so a read failure or unparseable
				// value gives false and a failed write is lost without notice.
				try
				{
					string? result = _settings.ReadValue("media", "logging");
					if(!string.IsNullOrEmpty(result))
					{
						bool res = false;
						if(bool.TryParse(result, out res))
						{
							return res;
						}
					}
				}
				catch
				{
				}
				return false;
			}
			set
			{
				try
				{
					_settings.WriteValue("media", "logging", value.ToString());
				}
				catch
				{
				}
			}
		}

		public static bool IsWebSocketsEnabled
		{
			get
			{
				// Same error swallowing as LibscanLogEnabled, but the default is true.
				try
				{
					string? result = _settings.ReadValue("settings", "IsWebSocketsEnabled");
					if(!string.IsNullOrEmpty(result))
					{
						bool res = true;
						if(bool.TryParse(result, out res))
						{
							return res;
						}
					}
				}
				catch
				{
				}
				return true;
			}
			set
			{
				try
				{
					_settings.WriteValue("settings", "IsWebSocketsEnabled", value.ToString());
				}
				catch
				{
				}
			}
		}

		public static bool IsWebSockets80Enabled
		{
			get
			{
				// Same error swallowing as IsWebSocketsEnabled, with a default of true.
				try
				{
					string? result = _settings.ReadValue("settings", "IsWebSockets80Enabled");
					if(!string.IsNullOrEmpty(result))
					{
						bool res = true;
						if(bool.TryParse(result, out res))
						{
							return res;
						}
					}
				}
				catch
				{
				}
				return true;
			}
			set
			{
				try
				{
					_settings.WriteValue("settings", "IsWebSockets80Enabled", value.ToString());
				}
				catch
				{
				}
			}
		}

		public static string StreamingIP
		{
			get
			{
				// string.Empty is returned only when the read throws; otherwise the stored text is
				// returned, null if the key is absent.
				string myResult = string.Empty;
				try
				{
					myResult = _settings.ReadValue("server", "StreamerIP");
				}
				catch
				{

				}
				return myResult;
			}
			set
			{
				try
				{
					_settings.WriteValue("server", "StreamerIP", value);
				}
				catch
				{

				}
			}
		}
	}

	/// <summary>
	/// Holds one share credential as an entry of the cred dictionary; Create and
	/// ToNetworkCredential copy user name, password and domain to and from NetworkCredential.
	/// </summary>
	public class User
	{
		public string? Name;
		public string? Password;
		public string? Domain;

		public NetworkCredential ToNetworkCredential()
		{
			return new NetworkCredential(Name, Password, Domain);
		}

		public static User Create(NetworkCredential cred)
		{
			return new User { Domain = cred.Domain, Name = cred.UserName, Password = cred.Password };
		}
	}
}
