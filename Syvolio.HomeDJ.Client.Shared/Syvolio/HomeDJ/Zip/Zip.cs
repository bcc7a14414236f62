using System.Collections;
using System.IO;

namespace Syvolio.HomeDJ.Zip
{
    /// <summary>A new zip archive (SharpZipLib), filled through BeginUpdate/Add/CommitUpdate.</summary>
    public class ZipFile7Zip : ICSharpCode.SharpZipLib.Zip.ZipFile
    {
        ZipFile7Zip(Stream stream) : base(stream, false)
        {
        }

        public static new ZipFile7Zip Create(string fileName)
        {
            return new ZipFile7Zip(File.Create(fileName));
        }
    }
}

namespace Syvolio.HomeDJ.Zip.Zip
{
    /// <summary>An entry of <see cref="ZipFile"/>.</summary>
    public class ZipEntry : ICSharpCode.SharpZipLib.Zip.ZipEntry
    {
        public ZipEntry(ICSharpCode.SharpZipLib.Zip.ZipEntry entry) : base(entry)
        {
        }
    }

    /// <summary>An existing zip archive (SharpZipLib) whose entries enumerate as <see cref="ZipEntry"/>.</summary>
    public class ZipFile : ICSharpCode.SharpZipLib.Zip.ZipFile
    {
        public ZipFile(string name) : base(name)
        {
        }

        public new IEnumerator GetEnumerator()
        {
            foreach (ICSharpCode.SharpZipLib.Zip.ZipEntry entry in (ICSharpCode.SharpZipLib.Zip.ZipFile)this)
                yield return new ZipEntry(entry);
        }
    }
}
