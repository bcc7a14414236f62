/*
 * Adapts each operation of ISrvService to CoreWCF's IOperationInvoker, with one sealed class per
 * operation. The dispatcher asks an invoker for an input array sized to the operation's parameter
 * count and fills it with the deserialized message parameters. It then calls InvokeAsync with the
 * service instance, and the invoker reads each slot in order, calls the service method
 * synchronously and returns its result with an empty output array. Each class's static
 * RegisterOperationInvoker stores one instance under a key made of the interface's full name, the
 * method name and its parameter types. No invoker has fields, so that single registered instance
 * can serve every call.
 */
using CoreWCF;
using CoreWCF.Dispatcher;
using System;
using System.Threading.Tasks;
using Syvolio.HomeDJ.MIP;
using Syvolio.HomeDJ.ServiceModel;
namespace CoreWCF.Dispatcher
{
    /// <summary>
    /// CheckVersion takes one string slot and returns the service's
    /// ServiceCallResult&lt;CheckVersionStatus&gt; as the reply value.
    /// </summary>
    internal sealed class CheckVersionInvoker : IOperationInvoker
    {
        /// <summary>
        /// The service call runs synchronously on the calling thread and the ValueTask is already
        /// complete when returned. An exception from CheckVersion therefore leaves this method
        /// directly rather than through the task.
        /// </summary>
        public ValueTask<(object?, object?[])> InvokeAsync(object instance, object?[] inputs)
        {
            // A null slot stays null. The check only skips the cast, since casting null to string
            // would also give null.
            string loginInfo = inputs[0] == null ? null : ((string)inputs[0]);
            // Casting instance throws InvalidCastException if the dispatcher passes an object that
            // does not implement ISrvService. The global:: prefix makes the name resolve from the
            // root namespace, so no type or namespace under CoreWCF can capture it.
            ServiceCallResult<CheckVersionStatus> result = ((global::Syvolio.HomeDJ.Interfaces.ISrvService)instance).CheckVersion(loginInfo);
            // No parameter of this operation is out or ref, so nothing is sent back to the caller
            // besides the return value.
            object[] outputs = AllocateOutputs();
            return new ValueTask<(object?, object?[])>((result, outputs));
        }
        /// <summary>
        /// The dispatcher fills this array with the deserialized parameters, so its length must
        /// equal the number of slots InvokeAsync reads. Here that is one slot, for loginInfo.
        /// </summary>
        public object[] AllocateInputs()
        {
            return new object[1];
        }
        private object[] AllocateOutputs()
        {
            // Array.Empty returns one cached empty array per element type, so every call shares it
            // without allocating.
            return Array.Empty<object>();
        }
        /// <summary>
        /// The key must match the method's full signature exactly. Renaming CheckVersion or
        /// changing its parameter type needs the same change in this string.
        /// </summary>
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.ISrvService.CheckVersion(string)", new CheckVersionInvoker());
        }
    }
    /// <summary>
    /// GetLatestVersion has no parameters, so the inputs array is never read, and the returned
    /// string becomes the reply value.
    /// </summary>
    internal sealed class GetLatestVersionInvoker : IOperationInvoker
    {
        public ValueTask<(object?, object?[])> InvokeAsync(object instance, object?[] inputs)
        {
            string latestVersion = ((global::Syvolio.HomeDJ.Interfaces.ISrvService)instance).GetLatestVersion();
            object[] outputs = AllocateOutputs();
            return new ValueTask<(object?, object?[])>((latestVersion, outputs));
        }
        public object[] AllocateInputs()
        {
            // An empty input array tells the dispatcher there is nothing to deserialize into.
            // Reading any slot of it in InvokeAsync would throw IndexOutOfRangeException.
            return Array.Empty<object>();
        }
        private object[] AllocateOutputs()
        {
            return Array.Empty<object>();
        }
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.ISrvService.GetLatestVersion()", new GetLatestVersionInvoker());
        }
    }
    /// <summary>
    /// StartSession forwards a single string and replies with a ServiceCallResult&lt;Guid&gt;. The
    /// Guid comes only from the service; this class creates none.
    /// </summary>
    internal sealed class StartSessionInvoker : IOperationInvoker
    {
        public ValueTask<(object?, object?[])> InvokeAsync(object instance, object?[] inputs)
        {
            string loginInfo = inputs[0] == null ? null : ((string)inputs[0]);
            ServiceCallResult<Guid> serviceCallResult = ((global::Syvolio.HomeDJ.Interfaces.ISrvService)instance).StartSession(loginInfo);
            object[] outputs = AllocateOutputs();
            // The result is a reference type, so it goes into the object return slot without
            // boxing.
            return new ValueTask<(object?, object?[])>((serviceCallResult, outputs));
        }
        public object[] AllocateInputs()
        {
            return new object[1];
        }
        private object[] AllocateOutputs()
        {
            return Array.Empty<object>();
        }
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.ISrvService.StartSession(string)", new StartSessionInvoker());
        }
    }
    /// <summary>
    /// UninstallServer takes one string, and its string result, which may be null, is the reply
    /// value.
    /// </summary>
    internal sealed class UninstallServerInvoker : IOperationInvoker
    {
        public ValueTask<(object?, object?[])> InvokeAsync(object instance, object?[] inputs)
        {
            string loginInfo = inputs[0] == null ? null : ((string)inputs[0]);
            string s = ((global::Syvolio.HomeDJ.Interfaces.ISrvService)instance).UninstallServer(loginInfo);
            object[] outputs = AllocateOutputs();
            return new ValueTask<(object?, object?[])>((s, outputs));
        }
        public object[] AllocateInputs()
        {
            return new object[1];
        }
        private object[] AllocateOutputs()
        {
            return Array.Empty<object>();
        }
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.ISrvService.UninstallServer(string)", new UninstallServerInvoker());
        }
    }
    /// <summary>
    /// CheckIp is the first invoker here with a value-type parameter, which changes how that slot
    /// is read.
    /// </summary>
    internal sealed class CheckIpInvoker : IOperationInvoker
    {
        public ValueTask<(object?, object?[])> InvokeAsync(object instance, object?[] inputs)
        {
            string ip = inputs[0] == null ? null : ((string)inputs[0]);
            // Unboxing a null slot straight to int would throw NullReferenceException, so a
            // missing port becomes 0. For example, inputs holding a string and null call CheckIp
            // with that string and 0. A boxed value of another type, such as a long, still throws
            // InvalidCastException, because unboxing needs the exact type.
            int port = ((inputs[1] != null) ? ((int)inputs[1]) : 0);
            ServiceCallResult<bool> result = ((global::Syvolio.HomeDJ.Interfaces.ISrvService)instance).CheckIp(ip, port);
            object[] outputs = AllocateOutputs();
            return new ValueTask<(object?, object?[])>((result, outputs));
        }
        public object[] AllocateInputs()
        {
            // There are two slots, read in declaration order: ip at index 0 and port at index 1.
            // Changing the parameter order in the contract means changing these indices to match.
            return new object[2];
        }
        private object[] AllocateOutputs()
        {
            return Array.Empty<object>();
        }
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.ISrvService.CheckIp(string, int)", new CheckIpInvoker());
        }
    }
    /// <summary>
    /// LogOpenPort returns nothing, so the reply value is null and only the call's side effects
    /// matter.
    /// </summary>
    internal sealed class LogOpenPortInvoker : IOperationInvoker
    {
        public ValueTask<(object?, object?[])> InvokeAsync(object instance, object?[] inputs)
        {
            // A null entry is passed on as null, and the service method decides what a missing log
            // entry means.
            PortOpeningLogEntry logEntry = ((inputs[0] != null) ? ((PortOpeningLogEntry)inputs[0]) : null);
            ((global::Syvolio.HomeDJ.Interfaces.ISrvService)instance).LogOpenPort(logEntry);
            object[] outputs = AllocateOutputs();
            // null fills the return value for a void operation, and the empty outputs array still
            // has to be supplied alongside it.
            return new ValueTask<(object?, object?[])>((null, outputs));
        }
        public object[] AllocateInputs()
        {
            return new object[1];
        }
        private object[] AllocateOutputs()
        {
            return Array.Empty<object>();
        }
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.ISrvService.LogOpenPort(Syvolio.HomeDJ.ServiceModel.PortOpeningLogEntry)", new LogOpenPortInvoker());
        }
    }
    /// <summary>
    /// Ping takes one string and has no result, so the call's completion is the only reply.
    /// </summary>
    internal sealed class PingInvoker : IOperationInvoker
    {
        public ValueTask<(object?, object?[])> InvokeAsync(object instance, object?[] inputs)
        {
            string token = inputs[0] == null ? null : ((string)inputs[0]);
            ((global::Syvolio.HomeDJ.Interfaces.ISrvService)instance).Ping(token);
            object[] outputs = AllocateOutputs();
            // As with every void operation here, the tuple's first item is null and carries no
            // meaning.
            return new ValueTask<(object?, object?[])>((null, outputs));
        }
        public object[] AllocateInputs()
        {
            return new object[1];
        }
        private object[] AllocateOutputs()
        {
            return Array.Empty<object>();
        }
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.ISrvService.Ping(string)", new PingInvoker());
        }
    }
    /// <summary>
    /// RegisterUser reads email from slot 0 and loginInfo from slot 1, so the order of the two
    /// strings in the message decides which is which.
    /// </summary>
    internal sealed class RegisterUserInvoker : IOperationInvoker
    {
        public ValueTask<(object?, object?[])> InvokeAsync(object instance, object?[] inputs)
        {
            string email = inputs[0] == null ? null : ((string)inputs[0]);
            string loginInfo = inputs[1] == null ? null : ((string)inputs[1]);
            // Either string can be null when the message omits it, and both are passed through
            // unchanged.
            string s = ((global::Syvolio.HomeDJ.Interfaces.ISrvService)instance).RegisterUser(email, loginInfo);
            object[] outputs = AllocateOutputs();
            return new ValueTask<(object?, object?[])>((s, outputs));
        }
        public object[] AllocateInputs()
        {
            return new object[2];
        }
        private object[] AllocateOutputs()
        {
            return Array.Empty<object>();
        }
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.ISrvService.RegisterUser(string, string)", new RegisterUserInvoker());
        }
    }
    /// <summary>
    /// UnRegister takes loginInfo and then why, both strings, and returns the service's string as
    /// the reply value.
    /// </summary>
    internal sealed class UnRegisterInvoker : IOperationInvoker
    {
        public ValueTask<(object?, object?[])> InvokeAsync(object instance, object?[] inputs)
        {
            string loginInfo = inputs[0] == null ? null : ((string)inputs[0]);
            string why = inputs[1] == null ? null : ((string)inputs[1]);
            string s = ((global::Syvolio.HomeDJ.Interfaces.ISrvService)instance).UnRegister(loginInfo, why);
            object[] outputs = AllocateOutputs();
            return new ValueTask<(object?, object?[])>((s, outputs));
        }
        public object[] AllocateInputs()
        {
            // There are two slots, for loginInfo and why, in that order.
            return new object[2];
        }
        private object[] AllocateOutputs()
        {
            return Array.Empty<object>();
        }
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.ISrvService.UnRegister(string, string)", new UnRegisterInvoker());
        }
    }
    /// <summary>
    /// ConnectionInfo forwards a string and a ConnectionStatusInfo and returns nothing.
    /// </summary>
    internal sealed class ConnectionInfoInvoker : IOperationInvoker
    {
        public ValueTask<(object?, object?[])> InvokeAsync(object instance, object?[] inputs)
        {
            string userEmail = inputs[0] == null ? null : ((string)inputs[0]);
            // The object is used exactly as deserialized. A slot holding another type throws
            // InvalidCastException rather than becoming null.
            ConnectionStatusInfo connectionInfo = inputs[1] == null ? null : ((ConnectionStatusInfo)inputs[1]);
            ((global::Syvolio.HomeDJ.Interfaces.ISrvService)instance).ConnectionInfo(userEmail, connectionInfo);
            object[] outputs = AllocateOutputs();
            return new ValueTask<(object?, object?[])>((null, outputs));
        }
        public object[] AllocateInputs()
        {
            return new object[2];
        }
        private object[] AllocateOutputs()
        {
            return Array.Empty<object>();
        }
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.ISrvService.ConnectionInfo(string, Syvolio.HomeDJ.ServiceModel.ConnectionStatusInfo)", new ConnectionInfoInvoker());
        }
    }
    /// <summary>
    /// RelayGetBestServer takes no parameters and returns a ushort.
    /// </summary>
    internal sealed class RelayGetBestServerInvoker : IOperationInvoker
    {
        public ValueTask<(object?, object?[])> InvokeAsync(object instance, object?[] inputs)
        {
            ushort bestServer = ((global::Syvolio.HomeDJ.Interfaces.ISrvService)instance).RelayGetBestServer();
            object[] outputs = AllocateOutputs();
            // The ushort is boxed into the object return slot, so the dispatcher receives a boxed
            // ushort, not an int.
            return new ValueTask<(object?, object?[])>((bestServer, outputs));
        }
        public object[] AllocateInputs()
        {
            return Array.Empty<object>();
        }
        private object[] AllocateOutputs()
        {
            return Array.Empty<object>();
        }
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.ISrvService.RelayGetBestServer()", new RelayGetBestServerInvoker());
        }
    }
    /// <summary>
    /// ProcessUploadedTracks forwards a string and a bool and returns nothing.
    /// </summary>
    internal sealed class ProcessUploadedTracksInvoker : IOperationInvoker
    {
        public ValueTask<(object?, object?[])> InvokeAsync(object instance, object?[] inputs)
        {
            string token = inputs[0] == null ? null : ((string)inputs[0]);
            // The && short-circuits, so a null slot yields false without any unboxing, while a
            // boxed true yields true.
            bool isFull = inputs[1] != null && ((bool)inputs[1]);
            ((global::Syvolio.HomeDJ.Interfaces.ISrvService)instance).ProcessUploadedTracks(token, isFull);
            object[] outputs = AllocateOutputs();
            return new ValueTask<(object?, object?[])>((null, outputs));
        }
        public object[] AllocateInputs()
        {
            return new object[2];
        }
        private object[] AllocateOutputs()
        {
            return Array.Empty<object>();
        }
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.ISrvService.ProcessUploadedTracks(string, bool)", new ProcessUploadedTracksInvoker());
        }
    }
    /// <summary>
    /// ProcessUploadedNewTracks forwards one string and returns nothing.
    /// </summary>
    internal sealed class ProcessUploadedNewTracksInvoker : IOperationInvoker
    {
        public ValueTask<(object?, object?[])> InvokeAsync(object instance, object?[] inputs)
        {
            string token = inputs[0] == null ? null : ((string)inputs[0]);
            ((global::Syvolio.HomeDJ.Interfaces.ISrvService)instance).ProcessUploadedNewTracks(token);
            object[] outputs = AllocateOutputs();
            return new ValueTask<(object?, object?[])>((null, outputs));
        }
        public object[] AllocateInputs()
        {
            return new object[1];
        }
        private object[] AllocateOutputs()
        {
            return Array.Empty<object>();
        }
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.ISrvService.ProcessUploadedNewTracks(string)", new ProcessUploadedNewTracksInvoker());
        }
    }
    /// <summary>
    /// GetTrackFiles reads four slots, three strings and one long, and replies with a
    /// WebResponse&lt;string[]&gt;.
    /// </summary>
    internal sealed class GetTrackFilesInvoker : IOperationInvoker
    {
        public ValueTask<(object?, object?[])> InvokeAsync(object instance, object?[] inputs)
        {
            string token = inputs[0] == null ? null : ((string)inputs[0]);
            string artist = inputs[1] == null ? null : ((string)inputs[1]);
            // A null slot gives an albumHash of 0, which the service receives the same as an
            // explicit 0. Past this line the two cases cannot be told apart.
            long albumHash = ((inputs[2] != null) ? ((long)inputs[2]) : 0);
            string album = inputs[3] == null ? null : ((string)inputs[3]);
            WebResponse<string[]> trackFiles = ((global::Syvolio.HomeDJ.Interfaces.ISrvService)instance).GetTrackFiles(token, artist, albumHash, album);
            object[] outputs = AllocateOutputs();
            return new ValueTask<(object?, object?[])>((trackFiles, outputs));
        }
        public object[] AllocateInputs()
        {
            // There are four slots, in the order token, artist, albumHash, album.
            return new object[4];
        }
        private object[] AllocateOutputs()
        {
            return Array.Empty<object>();
        }
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.ISrvService.GetTrackFiles(string, string, long, string)", new GetTrackFilesInvoker());
        }
    }
    /// <summary>
    /// GetTracks reads the same first four slots as GetTrackFiles plus a name at index 4, and
    /// replies with a WebResponse&lt;Track[]&gt;.
    /// </summary>
    internal sealed class GetTracksInvoker : IOperationInvoker
    {
        public ValueTask<(object?, object?[])> InvokeAsync(object instance, object?[] inputs)
        {
            string token = inputs[0] == null ? null : ((string)inputs[0]);
            string artist = inputs[1] == null ? null : ((string)inputs[1]);
            // The same null-to-0 rule applies as in GetTrackFiles. For example, inputs {t, a,
            // null, b, n} call GetTracks(t, a, 0, b, n).
            long albumHash = ((inputs[2] != null) ? ((long)inputs[2]) : 0);
            string album = inputs[3] == null ? null : ((string)inputs[3]);
            string name = inputs[4] == null ? null : ((string)inputs[4]);
            WebResponse<Track[]> tracks = ((global::Syvolio.HomeDJ.Interfaces.ISrvService)instance).GetTracks(token, artist, albumHash, album, name);
            object[] outputs = AllocateOutputs();
            return new ValueTask<(object?, object?[])>((tracks, outputs));
        }
        public object[] AllocateInputs()
        {
            // There are five slots, and every index InvokeAsync reads must stay below this length.
            return new object[5];
        }
        private object[] AllocateOutputs()
        {
            return Array.Empty<object>();
        }
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.ISrvService.GetTracks(string, string, long, string, string)", new GetTracksInvoker());
        }
    }
    /// <summary>
    /// SaveFingerPrint forwards a token and a FingerPrint and replies with a
    /// WebResponse&lt;bool&gt;.
    /// </summary>
    internal sealed class SaveFingerPrintInvoker : IOperationInvoker
    {
        public ValueTask<(object?, object?[])> InvokeAsync(object instance, object?[] inputs)
        {
            string token = inputs[0] == null ? null : ((string)inputs[0]);
            // Because one branch of the conditional is null, FingerPrint is a reference type, so a
            // null slot passes through as null rather than being replaced by a default.
            FingerPrint print = ((inputs[1] != null) ? ((FingerPrint)inputs[1]) : null);
            WebResponse<bool> result = ((global::Syvolio.HomeDJ.Interfaces.ISrvService)instance).SaveFingerPrint(token, print);
            object[] outputs = AllocateOutputs();
            return new ValueTask<(object?, object?[])>((result, outputs));
        }
        public object[] AllocateInputs()
        {
            return new object[2];
        }
        private object[] AllocateOutputs()
        {
            return Array.Empty<object>();
        }
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.ISrvService.SaveFingerPrint(string, Syvolio.HomeDJ.ServiceModel.FingerPrint)", new SaveFingerPrintInvoker());
        }
    }
    /// <summary>
    /// GetFingerPrint takes one FingerPrint as its request and replies with a
    /// WebResponse&lt;FingerPrint&gt;.
    /// </summary>
    internal sealed class GetFingerPrintInvoker : IOperationInvoker
    {
        public ValueTask<(object?, object?[])> InvokeAsync(object instance, object?[] inputs)
        {
            FingerPrint request = ((inputs[0] != null) ? ((FingerPrint)inputs[0]) : null);
            // The request object is handed over as deserialized, and whatever the service returns,
            // including null, becomes the reply value.
            WebResponse<FingerPrint> fingerPrint = ((global::Syvolio.HomeDJ.Interfaces.ISrvService)instance).GetFingerPrint(request);
            object[] outputs = AllocateOutputs();
            return new ValueTask<(object?, object?[])>((fingerPrint, outputs));
        }
        public object[] AllocateInputs()
        {
            return new object[1];
        }
        private object[] AllocateOutputs()
        {
            return Array.Empty<object>();
        }
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.ISrvService.GetFingerPrint(Syvolio.HomeDJ.ServiceModel.FingerPrint)", new GetFingerPrintInvoker());
        }
    }
    /// <summary>
    /// LibScanStarted forwards a token and an int thread count and returns nothing.
    /// </summary>
    internal sealed class LibScanStartedInvoker : IOperationInvoker
    {
        public ValueTask<(object?, object?[])> InvokeAsync(object instance, object?[] inputs)
        {
            string token = inputs[0] == null ? null : ((string)inputs[0]);
            // A missing count becomes 0, so the service sees zero threads rather than the call
            // failing on unboxing.
            int threads = ((inputs[1] != null) ? ((int)inputs[1]) : 0);
            ((global::Syvolio.HomeDJ.Interfaces.ISrvService)instance).LibScanStarted(token, threads);
            object[] outputs = AllocateOutputs();
            return new ValueTask<(object?, object?[])>((null, outputs));
        }
        public object[] AllocateInputs()
        {
            return new object[2];
        }
        private object[] AllocateOutputs()
        {
            return Array.Empty<object>();
        }
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.ISrvService.LibScanStarted(string, int)", new LibScanStartedInvoker());
        }
    }
    /// <summary>
    /// LibScanEnded forwards a token and a reason string and returns nothing.
    /// </summary>
    internal sealed class LibScanEndedInvoker : IOperationInvoker
    {
        public ValueTask<(object?, object?[])> InvokeAsync(object instance, object?[] inputs)
        {
            string token = inputs[0] == null ? null : ((string)inputs[0]);
            string reason = inputs[1] == null ? null : ((string)inputs[1]);
            ((global::Syvolio.HomeDJ.Interfaces.ISrvService)instance).LibScanEnded(token, reason);
            object[] outputs = AllocateOutputs();
            return new ValueTask<(object?, object?[])>((null, outputs));
        }
        public object[] AllocateInputs()
        {
            return new object[2];
        }
        private object[] AllocateOutputs()
        {
            return Array.Empty<object>();
        }
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.ISrvService.LibScanEnded(string, string)", new LibScanEndedInvoker());
        }
    }
    /// <summary>
    /// LibScanLibrary forwards seven parameters, with three ints between the strings, and returns
    /// nothing.
    /// </summary>
    internal sealed class LibScanLibraryInvoker : IOperationInvoker
    {
        public ValueTask<(object?, object?[])> InvokeAsync(object instance, object?[] inputs)
        {
            string token = inputs[0] == null ? null : ((string)inputs[0]);
            // Each of the three ints defaults to 0 on its own. For example, inputs {t, 5, null, 2,
            // m, c, r} call the service with total 5, mixable 0 and validate 2.
            int total = ((inputs[1] != null) ? ((int)inputs[1]) : 0);
            int mixable = ((inputs[2] != null) ? ((int)inputs[2]) : 0);
            int validate = ((inputs[3] != null) ? ((int)inputs[3]) : 0);
            string msg = inputs[4] == null ? null : ((string)inputs[4]);
            string cpu = inputs[5] == null ? null : ((string)inputs[5]);
            string mem = inputs[6] == null ? null : ((string)inputs[6]);
            ((global::Syvolio.HomeDJ.Interfaces.ISrvService)instance).LibScanLibrary(token, total, mixable, validate, msg, cpu, mem);
            object[] outputs = AllocateOutputs();
            return new ValueTask<(object?, object?[])>((null, outputs));
        }
        public object[] AllocateInputs()
        {
            // There are seven slots. Adding a parameter to the contract means growing this array,
            // adding a read in InvokeAsync and updating the key string, all together.
            return new object[7];
        }
        private object[] AllocateOutputs()
        {
            return Array.Empty<object>();
        }
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.ISrvService.LibScanLibrary(string, int, int, int, string, string, string)", new LibScanLibraryInvoker());
        }
    }
    /// <summary>
    /// LibScanAnalyzer has the same seven-parameter shape and null defaulting as LibScanLibrary but
    /// calls a different service method. The two registration keys differ only in the method name.
    /// </summary>
    internal sealed class LibScanAnalyzerInvoker : IOperationInvoker
    {
        public ValueTask<(object?, object?[])> InvokeAsync(object instance, object?[] inputs)
        {
            string token = inputs[0] == null ? null : ((string)inputs[0]);
            int total = ((inputs[1] != null) ? ((int)inputs[1]) : 0);
            int mixable = ((inputs[2] != null) ? ((int)inputs[2]) : 0);
            int validate = ((inputs[3] != null) ? ((int)inputs[3]) : 0);
            string msg = inputs[4] == null ? null : ((string)inputs[4]);
            string cpu = inputs[5] == null ? null : ((string)inputs[5]);
            string mem = inputs[6] == null ? null : ((string)inputs[6]);
            ((global::Syvolio.HomeDJ.Interfaces.ISrvService)instance).LibScanAnalyzer(token, total, mixable, validate, msg, cpu, mem);
            object[] outputs = AllocateOutputs();
            return new ValueTask<(object?, object?[])>((null, outputs));
        }
        public object[] AllocateInputs()
        {
            return new object[7];
        }
        private object[] AllocateOutputs()
        {
            return Array.Empty<object>();
        }
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.ISrvService.LibScanAnalyzer(string, int, int, int, string, string, string)", new LibScanAnalyzerInvoker());
        }
    }
    /// <summary>
    /// LibScanFailed forwards a token, an error message and a call stack, all strings, and returns
    /// nothing.
    /// </summary>
    internal sealed class LibScanFailedInvoker : IOperationInvoker
    {
        public ValueTask<(object?, object?[])> InvokeAsync(object instance, object?[] inputs)
        {
            string token = inputs[0] == null ? null : ((string)inputs[0]);
            string errorMsg = inputs[1] == null ? null : ((string)inputs[1]);
            string errorCallStack = inputs[2] == null ? null : ((string)inputs[2]);
            ((global::Syvolio.HomeDJ.Interfaces.ISrvService)instance).LibScanFailed(token, errorMsg, errorCallStack);
            object[] outputs = AllocateOutputs();
            return new ValueTask<(object?, object?[])>((null, outputs));
        }
        public object[] AllocateInputs()
        {
            // There are three slots, in the order token, errorMsg, errorCallStack.
            return new object[3];
        }
        private object[] AllocateOutputs()
        {
            return Array.Empty<object>();
        }
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.ISrvService.LibScanFailed(string, string, string)", new LibScanFailedInvoker());
        }
    }
    /// <summary>
    /// LibScanSaved forwards a token and an int size, reading a null size as 0, and returns
    /// nothing.
    /// </summary>
    internal sealed class LibScanSavedInvoker : IOperationInvoker
    {
        public ValueTask<(object?, object?[])> InvokeAsync(object instance, object?[] inputs)
        {
            string token = inputs[0] == null ? null : ((string)inputs[0]);
            int dbSize = ((inputs[1] != null) ? ((int)inputs[1]) : 0);
            ((global::Syvolio.HomeDJ.Interfaces.ISrvService)instance).LibScanSaved(token, dbSize);
            object[] outputs = AllocateOutputs();
            return new ValueTask<(object?, object?[])>((null, outputs));
        }
        public object[] AllocateInputs()
        {
            return new object[2];
        }
        private object[] AllocateOutputs()
        {
            return Array.Empty<object>();
        }
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.ISrvService.LibScanSaved(string, int)", new LibScanSavedInvoker());
        }
    }
    /// <summary>
    /// LibScanFolders forwards a token and an int folder count, reading a null count as 0, and
    /// returns nothing.
    /// </summary>
    internal sealed class LibScanFoldersInvoker : IOperationInvoker
    {
        public ValueTask<(object?, object?[])> InvokeAsync(object instance, object?[] inputs)
        {
            string token = inputs[0] == null ? null : ((string)inputs[0]);
            int folders = ((inputs[1] != null) ? ((int)inputs[1]) : 0);
            ((global::Syvolio.HomeDJ.Interfaces.ISrvService)instance).LibScanFolders(token, folders);
            object[] outputs = AllocateOutputs();
            return new ValueTask<(object?, object?[])>((null, outputs));
        }
        public object[] AllocateInputs()
        {
            return new object[2];
        }
        private object[] AllocateOutputs()
        {
            return Array.Empty<object>();
        }
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.ISrvService.LibScanFolders(string, int)", new LibScanFoldersInvoker());
        }
    }
    /// <summary>
    /// LibScanHeartbeat forwards a token, two ServerState objects and three strings, and returns
    /// nothing.
    /// </summary>
    internal sealed class LibScanHeartbeatInvoker : IOperationInvoker
    {
        public ValueTask<(object?, object?[])> InvokeAsync(object instance, object?[] inputs)
        {
            string token = inputs[0] == null ? null : ((string)inputs[0]);
            // Because the conditional yields null in one branch, ServerState is a reference type,
            // so a null slot stays null. The lib and val slots are read independently, so either
            // can be null while the other is set.
            ServerState lib = ((inputs[1] != null) ? ((ServerState)inputs[1]) : null);
            ServerState val = ((inputs[2] != null) ? ((ServerState)inputs[2]) : null);
            string stat = inputs[3] == null ? null : ((string)inputs[3]);
            string cpu = inputs[4] == null ? null : ((string)inputs[4]);
            string mem = inputs[5] == null ? null : ((string)inputs[5]);
            ((global::Syvolio.HomeDJ.Interfaces.ISrvService)instance).LibScanHeartbeat(token, lib, val, stat, cpu, mem);
            object[] outputs = AllocateOutputs();
            return new ValueTask<(object?, object?[])>((null, outputs));
        }
        public object[] AllocateInputs()
        {
            // There are six slots, in the order token, lib, val, stat, cpu, mem.
            return new object[6];
        }
        private object[] AllocateOutputs()
        {
            return Array.Empty<object>();
        }
        internal static void RegisterOperationInvoker()
        {
            // The key spells out both ServerState parameters with their namespace, in parameter
            // order, so the string must list them once each.
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.ISrvService.LibScanHeartbeat(string, Syvolio.HomeDJ.MIP.ServerState, Syvolio.HomeDJ.MIP.ServerState, string, string, string)", new LibScanHeartbeatInvoker());
        }
    }
    /// <summary>
    /// LibScanLog forwards a user, a message and a call stack, all strings, and returns nothing.
    /// Unlike the other LibScan operations, its first slot is user rather than token.
    /// </summary>
    internal sealed class LibScanLogInvoker : IOperationInvoker
    {
        public ValueTask<(object?, object?[])> InvokeAsync(object instance, object?[] inputs)
        {
            string user = inputs[0] == null ? null : ((string)inputs[0]);
            string message = inputs[1] == null ? null : ((string)inputs[1]);
            string callStack = inputs[2] == null ? null : ((string)inputs[2]);
            ((global::Syvolio.HomeDJ.Interfaces.ISrvService)instance).LibScanLog(user, message, callStack);
            object[] outputs = AllocateOutputs();
            return new ValueTask<(object?, object?[])>((null, outputs));
        }
        public object[] AllocateInputs()
        {
            return new object[3];
        }
        private object[] AllocateOutputs()
        {
            return Array.Empty<object>();
        }
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.ISrvService.LibScanLog(string, string, string)", new LibScanLogInvoker());
        }
    }
    /// <summary>
    /// CheckServerIdConnection forwards four strings and replies with a
    /// ServiceCallResult&lt;int&gt;.
    /// </summary>
    internal sealed class CheckServerIdConnectionInvoker : IOperationInvoker
    {
        public ValueTask<(object?, object?[])> InvokeAsync(object instance, object?[] inputs)
        {
            string serverId = inputs[0] == null ? null : ((string)inputs[0]);
            string gatewayIp = inputs[1] == null ? null : ((string)inputs[1]);
            string localIp = inputs[2] == null ? null : ((string)inputs[2]);
            string hostName = inputs[3] == null ? null : ((string)inputs[3]);
            // All four values may be null, and the service receives them exactly as they arrived.
            ServiceCallResult<int> result = ((global::Syvolio.HomeDJ.Interfaces.ISrvService)instance).CheckServerIdConnection(serverId, gatewayIp, localIp, hostName);
            object[] outputs = AllocateOutputs();
            return new ValueTask<(object?, object?[])>((result, outputs));
        }
        public object[] AllocateInputs()
        {
            // There are four slots, in the order serverId, gatewayIp, localIp, hostName.
            return new object[4];
        }
        private object[] AllocateOutputs()
        {
            return Array.Empty<object>();
        }
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.ISrvService.CheckServerIdConnection(string, string, string, string)", new CheckServerIdConnectionInvoker());
        }
    }
}
