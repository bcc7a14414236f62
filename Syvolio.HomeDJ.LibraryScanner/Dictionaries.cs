/*
 * Defines the dictionary type that maps lookup keys to scan index entries.
 */
using System.Collections.Generic;

namespace Syvolio.HomeDJ.LibraryScanner;

public class IndexDictionary : Dictionary<string, IndexValue>;
