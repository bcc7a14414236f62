using System.Xml;

namespace Syvolio.HomeDJ.Client.Shared.iTunes;

/// <summary>Reads the Location entries of an iTunes library file: the paths of its tracks' files.</summary>
public static class iTunesLibraryReader
{
    public static IEnumerable<string> Locations(string xmlFile)
    {
        var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
        using var reader = XmlReader.Create(xmlFile, settings);
        while (reader.ReadToFollowing("key"))
        {
            if (reader.ReadElementContentAsString() != "Location" || !reader.IsStartElement("string"))
                continue;
            // file://localhost//server/share/... is a track on a network share
            yield return Uri.UnescapeDataString(reader.ReadElementContentAsString().Replace("file://localhost", "")).Replace('/', '\\');
        }
    }
}
