global using Xunit;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Microsoft.Data.Sqlite;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Configurator.Tests;

// One UI thread runs the message loop; a test drives the real forms from its own thread through it (Post for a click
// that opens a modal box, Do/Get for the rest, which also run while a modal box is open).
public static class Ui
{
    static Form host;

    static Ui()
    {
        using var ready = new ManualResetEventSlim();
        Form form = null; // not the static field: this type is still being initialised
        var thread = new Thread(() =>
        {
            form = new Form();
            _ = form.Handle;
            ready.Set();
            Application.Run();
        }) { IsBackground = true };
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        ready.Wait();
        host = form;
    }

    public static T Get<T>(Func<T> get) => (T)host.Invoke(get);
    public static void Do(Action action) => host.Invoke(action);
    public static void Post(Action action) => host.BeginInvoke(action);

    /// <summary>Waits until the condition (checked on the UI thread) holds.</summary>
    public static void Until(Func<bool> condition, int seconds = 60)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (!Get(condition))
        {
            Assert.True(DateTime.UtcNow < end, "timed out");
            Thread.Sleep(100);
        }
    }

    /// <summary>The open window with this title, once it is shown.</summary>
    public static Form Window(string title)
    {
        Form found = null;
        Until(() => (found = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == title && f.Visible)) != null);
        return found;
    }

    public static T Find<T>(this Control parent, string name) where T : Control => Get(() => (T)parent.Controls.Find(name, true).First());

    public static T Field<T>(this object owner, string name) =>
        (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);

    /// <summary>Clicks a button of a modal box and waits until the box is gone.</summary>
    public static void Press(Form box, string button)
    {
        Do(() => Buttons(box).First(b => b.Name == button || b.Text == button).PerformClick());
        Until(() => !box.Visible);
    }

    static IEnumerable<Button> Buttons(Control c) => c is Button b ? new[] { b } : c.Controls.Cast<Control>().SelectMany(Buttons);
}

// The central-server stand-in on 127.0.0.1 for the whole run (the clients keep the host they first read); it accepts
// the one user of its settings (demo / demo-password).
static class Central
{
    public static readonly string Data = Path.Combine(Path.GetTempPath(), "configurator-tests-central-" + Guid.NewGuid().ToString("N"));
    static Process server;
    public const string NewVersion = "9.2.0.0";

    public static void Start()
    {
        if (server != null)
            return;
        Syvolio.Privelix.RestClients.UnityConfig.Register(); // as Program.Main does
        string repo = Path.GetDirectoryName(typeof(Central).Assembly.Location);
        while (!Directory.Exists(Path.Combine(repo, "stubs")))
            repo = Path.GetDirectoryName(repo);
        string stub = Path.Combine(repo, "stubs", "CentralServer", "bin", "Debug", "net10.0");
        int port = Loopback.FreePort();
        // the stand-in's settings with a newer published version, for the update notice
        string settings = Path.Combine(Directory.CreateDirectory(Data).FullName, "settings.json");
        File.WriteAllText(settings, File.ReadAllText(Path.Combine(stub, "settings.json")).Replace("\"LatestVersion\": \"9.1.0.0\"", $"\"LatestVersion\": \"{NewVersion}\""));
        server = Process.Start(new ProcessStartInfo(Path.Combine(stub, "CentralServer"),
            $"--port {port} --tcp-upload {Loopback.FreePort()} --tcp-relay {Loopback.FreePort()} --data \"{Data}\" --settings \"{settings}\"")
        { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
        server.OutputDataReceived += (_, _) => { };
        server.ErrorDataReceived += (_, _) => { };
        server.BeginOutputReadLine();
        server.BeginErrorReadLine();
        AppDomain.CurrentDomain.ProcessExit += (_, _) =>
        {
            server.Kill();
            server.WaitForExit();
            if (Directory.Exists(Data)) Directory.Delete(Data, true);
        };
        Environment.SetEnvironmentVariable("PRIVELIX_CENTRAL_HOST", "127.0.0.1:" + port);
        var end = DateTime.UtcNow.AddSeconds(30);
        while (!Listening(port))
        {
            Assert.True(DateTime.UtcNow < end, "central server stand-in did not start");
            Thread.Sleep(200);
        }
    }


    static bool Listening(int port)
    {
        try { using (new TcpClient("127.0.0.1", port)) return true; }
        catch (SocketException) { return false; }
    }
}

// The installation root of the run: a copy of the built configurator in a temp folder, removed at the end. This
// process takes it as its base directory (the configurator keeps its databases there, writes stop.txt there and
// relaunches the exe from there; StreamerSettings keeps the first root it sees). Disposing closes the test's windows.
public sealed class Install : IDisposable
{
    public static readonly string Root = Path.Combine(Path.GetTempPath(), "configurator-tests-" + Guid.NewGuid().ToString("N"));

    static Install()
    {
        string bin = Path.GetDirectoryName(typeof(Install).Assembly.Location);
        foreach (var file in Directory.EnumerateFiles(bin, "*", SearchOption.AllDirectories))
        {
            string copy = Root + file.Substring(bin.Length);
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(file, copy);
        }
        AppDomain.CurrentDomain.SetData("APP_CONTEXT_BASE_DIRECTORY", Root + Path.DirectorySeparatorChar);
        var setup = (AppDomainSetup)typeof(AppDomain).GetMethod("getSetup", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(AppDomain.CurrentDomain, null);
        setup.ApplicationBase = Root + Path.DirectorySeparatorChar; // Mono's AppDomain.BaseDirectory
        // the update notice is shown once per version: only the test of it clears this
        new Privelix.LocalStorage.ConfigurationSettings().WriteValue("configurator", "lastnotifiedversion", Central.NewVersion);
        AppDomain.CurrentDomain.ProcessExit += (_, _) =>
        {
            SqliteConnection.ClearAllPools();
            Directory.Delete(Root, true);
        };
    }

    public Install() => Central.Start();

    public void Dispose() =>
        Ui.Do(() => { foreach (var form in Application.OpenForms.Cast<Form>().Where(f => f.Visible).ToList()) form.Dispose(); });
}

// A process under a worker's name (a copy of sleep): the configurator follows its workers by process name.
public sealed class Worker : IDisposable
{
    readonly Process process;

    public Worker(string name)
    {
        string exe = Path.Combine(Install.Root, "workers", name);
        if (!File.Exists(exe))
        {
            Directory.CreateDirectory(Path.GetDirectoryName(exe));
            Process.Start("cp", $"/bin/sleep \"{exe}\"").WaitForExit();
        }
        process = Process.Start(exe, "600");
    }

    public void Dispose()
    {
        process.Kill();
        process.WaitForExit();
    }
}
