/*
 * Defines shared integer constants: artwork maximum size 600 and thumbnail size 64.
 */
using System;

namespace Syvolio.HomeDJ.Configuration
{
    public static class Constants
    {
        public const Int32 ARTWORK_MAX_SIZE = 600;
        public const Int32 ARTWORK_THUMB_SIZE = 64;
    }
}
