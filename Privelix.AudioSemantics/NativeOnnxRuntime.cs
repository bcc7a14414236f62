/*
 * Extracts the native DLLs embedded in this assembly into a per-user folder, verifies them, loads
 * them from exact paths and routes ONNX Runtime's managed bindings to the loaded library.
 * EnsureLoaded runs Load once through a Lazy, so a failure is cached and rethrown on later calls.
 * Load hashes every embedded DLL, names a folder after the combined hash, writes any missing files
 * atomically, re-hashes each file on disk, loads the C++ runtime DLLs before onnxruntime.dll, and
 * checks the runtime's reported version before installing the resolver.
 */
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using Microsoft.ML.OnnxRuntime;

namespace Privelix.AudioSemantics;
/// <summary>
/// BundledDependencies holds the resource names with the prefix stripped, which are the file names
/// written to disk.
/// </summary>
public sealed record NativeRuntimeInfo(string LibraryPath, string Version, string Architecture, string OperatingSystem, string[] BundledDependencies);
public static class NativeOnnxRuntime
{
    private const string prefix="Privelix.Native.";
    private static readonly Lazy<NativeRuntimeInfo> runtime=new(Load);
    public static NativeRuntimeInfo EnsureLoaded()=>runtime.Value;
    private static NativeRuntimeInfo Load(){
        if(!OperatingSystem.IsWindows()||RuntimeInformation.ProcessArchitecture!=Architecture.X64)
            throw new PlatformNotSupportedException("Privelix's bundled ONNX runtime requires Windows x64.");
        var assembly=typeof(NativeOnnxRuntime).Assembly;
        // Ordinal sorting gives a fixed order, so the hash key built from this list is the same on
        // every run.
        var names=assembly.GetManifestResourceNames().Where(n=>n.StartsWith(prefix,StringComparison.Ordinal)&&n.EndsWith(".dll",StringComparison.OrdinalIgnoreCase)).Order(StringComparer.Ordinal).ToArray();
        if(!names.Contains(prefix+"onnxruntime.dll",StringComparer.Ordinal))
            throw new InvalidDataException("The combined executable is missing its embedded ONNX runtime.");
        var hashes=new Dictionary<string,byte[]>();foreach(var n in names)using(var s=assembly.GetManifestResourceStream(n)!)hashes[n]=SHA256.HashData(s);
        // The key covers each name and its content hash, so changing any embedded DLL selects a
        // new folder instead of reusing stale files.
        var key=Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(string.Join("\n",names.Select(n=>n+":"+Convert.ToHexString(hashes[n])))))).ToLowerInvariant();
        var directory=Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"Privelix","Native",key);Directory.CreateDirectory(directory);
        foreach(var name in names){
            var path=Path.Combine(directory,name[prefix.Length..]);
            if(!File.Exists(path)){
                // A unique temp name opened with CreateNew keeps concurrent extractions from
                // writing into the same file.
                var temp=path+"."+Guid.NewGuid().ToString("N")+".tmp";
                try{using(var source=assembly.GetManifestResourceStream(name)!)using(var target=new FileStream(temp,FileMode.CreateNew,FileAccess.Write,FileShare.None))source.CopyTo(target);
                    // If another process moved its copy into place first, the move fails and the
                    // existing file is kept; the hash check below still validates it.
                    try{File.Move(temp,path);}catch(IOException) when(File.Exists(path)){}
                }finally{if(File.Exists(temp))File.Delete(temp);}
            }
            // Files left by earlier runs are checked as well, so a tampered or truncated file
            // stops loading.
            using var loaded=File.OpenRead(path);if(!SHA256.HashData(loaded).AsSpan().SequenceEqual(hashes[name]))throw new InvalidDataException("Bundled native runtime integrity validation failed: "+path);
        }
        // These must be among the extracted files, otherwise LoadExact throws.
        foreach(var dependency in new[]{"vcruntime140.dll","vcruntime140_1.dll","msvcp140.dll","msvcp140_1.dll"})LoadExact(Path.Combine(directory,dependency));
        var library=Path.Combine(directory,"onnxruntime.dll");
        var handle=LoadExact(library);
        var getApiBaseAddress=NativeLibrary.GetExport(handle,"OrtGetApiBase");
        var getApiBase=Marshal.GetDelegateForFunctionPointer<GetApiBase>(getApiBaseAddress);
        var api=getApiBase();
        // OrtApiBase holds the GetApi pointer followed by the GetVersionString pointer, so the
        // second pointer-sized slot is read.
        var getVersionAddress=Marshal.ReadIntPtr(api,IntPtr.Size);
        var getVersion=Marshal.GetDelegateForFunctionPointer<GetVersionString>(getVersionAddress);
        var versionAddress=getVersion();
        var version=Marshal.PtrToStringUTF8(versionAddress)??"Unknown";
        if(!version.StartsWith("1.32.",StringComparison.Ordinal))throw new InvalidDataException("Unexpected bundled ONNX runtime version: "+version);
        // Every DllImport of onnxruntime from the bindings assembly resolves to this handle. Other
        // names return zero, which leaves them to default probing.
        NativeLibrary.SetDllImportResolver(typeof(InferenceSession).Assembly,(name,_,_)=>name is "onnxruntime"or"onnxruntime.dll"?handle:IntPtr.Zero);
        return new(library,version,RuntimeInformation.ProcessArchitecture.ToString(),RuntimeInformation.OSDescription,names.Select(n=>n[prefix.Length..]).ToArray());
    }
    [DllImport("kernel32.dll",CharSet=CharSet.Unicode,SetLastError=true,EntryPoint="LoadLibraryExW")]private static extern IntPtr LoadLibraryExW(string path,IntPtr file,uint flags);
    [DllImport("kernel32.dll",CharSet=CharSet.Unicode,SetLastError=true,EntryPoint="GetModuleFileNameW")]private static extern uint GetModuleFileNameW(IntPtr module,StringBuilder path,int size);
    /// <summary>
    /// Searches only the DLL's own folder and System32, then throws when Windows reports a
    /// different module path or the path cannot be read. The 32768-character buffer covers
    /// extended-length paths.
    /// </summary>
    private static IntPtr LoadExact(string path){const uint LOAD_LIBRARY_SEARCH_DLL_LOAD_DIR=0x100,LOAD_LIBRARY_SEARCH_SYSTEM32=0x800;var module=LoadLibraryExW(path,IntPtr.Zero,LOAD_LIBRARY_SEARCH_DLL_LOAD_DIR|LOAD_LIBRARY_SEARCH_SYSTEM32);if(module==0){var code=Marshal.GetLastWin32Error();throw new Win32Exception(code,$"Cannot load bundled native library '{path}' on {RuntimeInformation.OSDescription}: {new Win32Exception(code).Message} (Win32 {code}).");}var actual=new StringBuilder(32768);if(GetModuleFileNameW(module,actual,actual.Capacity)==0||!Path.GetFullPath(actual.ToString()).Equals(Path.GetFullPath(path),StringComparison.OrdinalIgnoreCase))throw new InvalidDataException("Windows did not load the requested bundled native library: "+path);return module;}
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]private delegate IntPtr GetApiBase();
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]private delegate IntPtr GetVersionString();
}
