using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using System.Net;
using System.ServiceModel;
using Enterprise.Configuration;
using Enterprise.Diagnostics;

namespace Syvolio.HomeDJ.Configurator
{
    static class Program
    {
        private static bool IsApplicationAlreadyRunning()
        {
            string processName = Process.GetCurrentProcess().ProcessName;
            Process[] processes = new Process[1];
            int attempts = 0;
            while (processes.Length != 0)
            {
                processes = ConfiguratorTheme.IsMono ? MonoProcesses() : Process.GetProcessesByName(processName);
                if (processes.Length > 1) //There wil always be 1
                {
                    Thread.Sleep(2000);
                    attempts++;
                    if (attempts > 3)
                        return true; //Another process
                }
                else
                    return false; //This process only
            }
            return processes.Length == 0;
        }

        // Mono names other mono processes after the runtime ("mono-sgen"); their command lines name the program.
        private static Process[] MonoProcesses()
        {
            string exe = Path.GetFileName(System.Reflection.Assembly.GetEntryAssembly().Location);
            return Process.GetProcesses().Where(p =>
            {
                try { return File.ReadAllText($"/proc/{p.Id}/cmdline").Split('\0').Skip(1).Any(a => Path.GetFileName(a) == exe); }
                catch (IOException) { return false; }
            }).ToArray();
        }

        [STAThread]
        static void Main(string[] args)
        {
#if NET
            Application.SetHighDpiMode(HighDpiMode.PerMonitorV2);
            Application.SetDefaultFont(new System.Drawing.Font(Control.DefaultFont.FontFamily, Control.DefaultFont.SizeInPoints + 1F, Control.DefaultFont.Style));
#endif
            LogInit.Init(System.Reflection.Assembly.GetExecutingAssembly());
            global::Privelix.LocalStorage.LocalDatabase.WriteDiagnostic += message => Logging.LogWarn(message);
            Privelix.RestClients.UnityConfig.Register();
            if (IsApplicationAlreadyRunning())
            {
                MessageBox.Show("Privelix Configurator is already running.", "Duplicate Instance Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                Logging.LogWarn("Libscan already running.");
                Environment.Exit(-1);
            }
            Logging.OnLogError += new EventHandler<Enterprise.Diagnostics.LogErrorCallEventArgs>(Logging_OnLogError);

            Logging.LogInfo(ClassName, "Main", "Started");
            String code = "rx7Ljr2aRQjKLSehWgajfLeSXjHxCe4WHknDziJXP6UCjNnzve1Fquzovhj88KG8";
            Syvolio.HomeDJ.Configuration.Crypto cr = new Syvolio.HomeDJ.Configuration.Crypto(Syvolio.HomeDJ.Configuration.Class1.Sec2 + Syvolio.HomeDJ.Configuration.Class1.Sec1);
            Syvolio.HomeDJ.Configuration.Crypto crO = new Syvolio.HomeDJ.Configuration.Crypto(Syvolio.HomeDJ.Configuration.Class1.Sec1 + Syvolio.HomeDJ.Configuration.Class1.Sec2);

            String test = cr.DecryptFromBase64(crO.DecryptFromBase64(code));
            if (test != "Developed by Sam Example")
                throw new Syvolio.HomeDJ.ServiceModel.Exceptions.HackerException("Ouch!");

            try
            {
                string userName = Environment.UserName;
                using (LsaWrapper lsa = new LsaWrapper())
                {
                    lsa.AddPrivileges(userName, "SeImpersonatePrivilege");
                    Logging.LogInfo(ClassName, "Main", "Privileges for user " + userName + " are set.");
                }
            }
            catch
            {
                Logging.LogWarn("Better run under adminstrative privileges to allow impersonate.");
            }

            Logging.LogInfo(ClassName, "Main", "Configuration started");
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            ConfiguratorTheme.Initialize();
            new NotifyIcon();//This forces embedded resources init
            Application.EnableVisualStyles();
            int port = Syvolio.HomeDJ.Configuration.StreamerSettings.ServerPort;
            ServicePointManager.Expect100Continue = false;

            Thread t = new Thread(new ThreadStart(() =>
            {
                SaveDetectedProxy();
            }));
            t.Start();
            if (string.IsNullOrEmpty(Syvolio.HomeDJ.Configuration.StreamerSettings.UserName))
            {
                Application.Run(new StartupWizard());
            }
            else
            {
                Application.Run(new MainWindow());
            }
            return;
        }

        static void Logging_OnLogError(object sender, Enterprise.Diagnostics.LogErrorCallEventArgs e)
        {
            Syvolio.HomeDJ.Client.Shared.ErrorReporterServiceClient.LogErrorToServer(e.Message, e.Exception);
        }

        static void SaveDetectedProxy()
        {
            try
            {
                Uri p = null;
                var systemProxy = WebRequest.GetSystemWebProxy();
                if (systemProxy != null)
                {
                    Uri target = new Uri("http://www.google.com");
                    var proxy = systemProxy.GetProxy(target);
                    if (!target.Equals(proxy))
                        p = proxy;
                }
                if (p != null)
                    Syvolio.HomeDJ.Configuration.StreamerSettings.ProxyAddress = p;
                else if (Syvolio.HomeDJ.Configuration.StreamerSettings.ProxyAddress != null)
                    Syvolio.HomeDJ.Configuration.StreamerSettings.ProxyAddress = null;
            }
            catch { }
        }

        static String ClassName = "Program";
    }
}
