/*
 * Declares a lookup of artwork sources after a given position.
 */
using Dapper;

namespace Privelix.LocalStorage;

public interface IArtworkReferenceRepository
{
    ArtworkSource[] Sources(long after);
}
