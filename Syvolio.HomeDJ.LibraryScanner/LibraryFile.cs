/*
 * Turns a library file path into the lookup key that LibraryIndex uses for its entries.
 */
using System;
using Privelix.LocalStorage;

namespace Syvolio.HomeDJ.LibraryScanner;

public class LibraryFile
{
    readonly string _key;

    public LibraryFile(string libraryFile)
    {
        // A null or empty path is rejected before any key is computed.
        if (string.IsNullOrEmpty(libraryFile)) throw new ArgumentException("libraryFile is empty.");
        _key=LocalDatabase.Key(libraryFile);
    }


    public string Key => _key;
}
