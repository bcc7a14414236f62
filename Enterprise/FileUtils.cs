namespace Enterprise
{
    using System.IO;
    using System.Linq;

    public static class FileUtils
    {
        public static void Delete(string filePath)
        {
            if (File.Exists(filePath))
            {
                File.SetAttributes(filePath, FileAttributes.Normal);
                File.Delete(filePath);
            }
        }

        public static void DeleteIt(string filePath)
        {
            Delete(filePath);
        }

        public static bool FilesAreEqual(string first, string second)
        {
            return File.ReadAllBytes(first).SequenceEqual(File.ReadAllBytes(second));
        }
    }
}
