/*
 * Adapts each ITrackService operation to the IOperationInvoker shape. One sealed class per
 * operation unpacks a positional object array of arguments, casts or unboxes each slot, calls the
 * matching method on the given service instance, and returns the boxed result with an empty output
 * array. AllocateInputs fixes how many slots that array has, and InvokeAsync reads the slots by
 * the same positions, so both must stay in step with the service method's parameter order. Each
 * class registers a fresh instance of itself under a string key naming the interface method and
 * its parameter types. OperationInvokerRegistry.RegisterOperationInvokers, marked with the
 * RegistrationEntry attribute declared at the end, runs those registrations from one fixed list.
 */
using System.Runtime.CompilerServices;

namespace CoreWCF.Dispatcher
{
    /// <summary>
    /// Invoker for ShuffleByFolder, which takes five positional arguments: token, paging offset and
    /// limit, folder id, and the likes flag. It holds no fields, so the one instance created at
    /// registration carries no per-call state.
    /// </summary>
    internal sealed class ShuffleByFolderInvoker : IOperationInvoker
    {
        /// <summary>
        /// The method is not marked async, so an exception from the cast, an unbox or the service
        /// call is thrown straight to the caller instead of being stored in a faulted ValueTask. On
        /// success the ValueTask is built already completed around the (result, outputs) tuple.
        /// </summary>
        public System.Threading.Tasks.ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            // A non-null instance that does not implement ITrackService throws
            // InvalidCastException here. A null instance passes the cast and then fails at the
            // service call below with NullReferenceException.
            var syvolioHomeDJInterfacesTrackServiceCast = (Syvolio.HomeDJ.Interfaces.ITrackService)instance;
            // For a string the null check changes nothing, since casting null to string already
            // yields null. The same pattern matters for value types below, where unboxing a null
            // slot would throw NullReferenceException.
            var token = inputs[0] == null ? default : (string)inputs[0];
            // Unboxing needs a boxed int exactly. A boxed long or short in this slot throws
            // InvalidCastException and is not widened or narrowed. A null slot yields 0.
            var offset = inputs[1] == null ? default : (int)inputs[1];
            var limit = inputs[2] == null ? default : (int)inputs[2];
            var folderId = inputs[3] == null ? default : (int)inputs[3];
            // The && short-circuits, so a null slot gives false without attempting the unbox. Only
            // a boxed true gives true.
            var likes = inputs[4] != null && (bool)inputs[4];
            // Worked case: inputs {"t", null, 20, 7, null} gives token "t", offset 0, limit 20,
            // folderId 7 and likes false, which are passed on exactly as read.
            var result = syvolioHomeDJInterfacesTrackServiceCast.ShuffleByFolder(
                token, offset, limit, folderId, likes);
            // The operation has no out or ref parameters, so nothing is copied back into the
            // output array.
            var outputs = AllocateOutputs();

            return new System.Threading.Tasks.ValueTask<(object, object[])>((result, outputs));
        }

        /// <summary>
        /// Five slots, indexes 0 to 4, one per parameter read in InvokeAsync. Reading index 4 from
        /// a shorter array would throw IndexOutOfRangeException.
        /// </summary>
        public object[] AllocateInputs()
        {
            return new object[5];
        }

        /// <summary>
        /// Array.Empty returns one shared cached zero-length array, so returning it allocates
        /// nothing per call.
        /// </summary>
        private object[] AllocateOutputs()
        {
            return System.Array.Empty<object>();
        }

        /// <summary>
        /// The key spells the interface, method and parameter types in the same order as the casts
        /// above. Any change to the method's parameter list needs the same change to this string,
        /// to AllocateInputs and to the slot casts.
        /// </summary>
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker(
                "Syvolio.HomeDJ.Interfaces.ITrackService.ShuffleByFolder(string, int, int, int, bool)",
                new ShuffleByFolderInvoker());
        }
    }

    /// <summary>
    /// Invoker for GenerateShuffleBySearchFolder. Unlike ShuffleByFolder it takes no paging or id
    /// arguments, only token, search text and the likes flag.
    /// </summary>
    internal sealed class GenerateShuffleBySearchFolderInvoker : IOperationInvoker
    {
        public System.Threading.Tasks.ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            var syvolioHomeDJInterfacesTrackServiceCast = (Syvolio.HomeDJ.Interfaces.ITrackService)instance;
            var token = inputs[0] == null ? default : (string)inputs[0];
            // A missing search text arrives as null and is handed to the service unchanged. This
            // invoker does no trimming or empty-string check.
            var searchText = inputs[1] == null ? default : (string)inputs[1];
            // The flag sits at index 2 here, not 4 as in ShuffleByFolder, because this operation
            // has three parameters.
            var likes = inputs[2] != null && (bool)inputs[2];
            var result = syvolioHomeDJInterfacesTrackServiceCast.GenerateShuffleBySearchFolder(
                token, searchText, likes);
            var outputs = AllocateOutputs();

            return new System.Threading.Tasks.ValueTask<(object, object[])>((result, outputs));
        }

        public object[] AllocateInputs()
        {
            // Three slots match the three reads at indexes 0 to 2.
            return new object[3];
        }

        private object[] AllocateOutputs()
        {
            return System.Array.Empty<object>();
        }

        /// <summary>
        /// The parameter list in the key is (string, string, bool). It differs from the album
        /// variant's key only in the method name.
        /// </summary>
        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker(
                "Syvolio.HomeDJ.Interfaces.ITrackService.GenerateShuffleBySearchFolder(string, string, bool)",
                new GenerateShuffleBySearchFolderInvoker());
        }
    }

    /// <summary>
    /// Same argument shape and unpacking as the folder-search invoker. Only the service method
    /// called and the registration key differ, and the key is what keeps the two apart.
    /// </summary>
    internal sealed class GenerateShuffleBySearchAlbumInvoker : IOperationInvoker
    {
        public System.Threading.Tasks.ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            var syvolioHomeDJInterfacesTrackServiceCast = (Syvolio.HomeDJ.Interfaces.ITrackService)instance;
            var token = inputs[0] == null ? default : (string)inputs[0];
            var searchText = inputs[1] == null ? default : (string)inputs[1];
            var likes = inputs[2] != null && (bool)inputs[2];
            // The result type is whatever GenerateShuffleBySearchAlbum returns, boxed into the
            // object half of the tuple with no conversion.
            var result = syvolioHomeDJInterfacesTrackServiceCast.GenerateShuffleBySearchAlbum(
                token, searchText, likes);
            var outputs = AllocateOutputs();

            return new System.Threading.Tasks.ValueTask<(object, object[])>((result, outputs));
        }

        public object[] AllocateInputs()
        {
            return new object[3];
        }

        private object[] AllocateOutputs()
        {
            return System.Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker(
                "Syvolio.HomeDJ.Interfaces.ITrackService.GenerateShuffleBySearchAlbum(string, string, bool)",
                new GenerateShuffleBySearchAlbumInvoker());
        }
    }

    /// <summary>
    /// Invoker for GetShuffleList. It mixes int paging arguments, a string type selector and a
    /// 64-bit seed id.
    /// </summary>
    internal sealed class GetShuffleListInvoker : IOperationInvoker
    {
        public System.Threading.Tasks.ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            var syvolioHomeDJInterfacesTrackServiceCast = (Syvolio.HomeDJ.Interfaces.ITrackService)instance;
            var token = inputs[0] == null ? default : (string)inputs[0];
            var offset = inputs[1] == null ? default : (int)inputs[1];
            var limit = inputs[2] == null ? default : (int)inputs[2];
            // Slot 3 is a string, so a null type reaches the service as null instead of defaulting
            // to some type name.
            var type = inputs[3] == null ? default : (string)inputs[3];
            // seedId is unboxed as long, so the slot must hold a boxed long. A boxed int, for
            // example 5, throws InvalidCastException, while a boxed 5L reads as 5.
            var seedId = inputs[4] == null ? default : (long)inputs[4];
            var result = syvolioHomeDJInterfacesTrackServiceCast.GetShuffleList(
                token, offset, limit, type, seedId);
            var outputs = AllocateOutputs();

            return new System.Threading.Tasks.ValueTask<(object, object[])>((result, outputs));
        }

        public object[] AllocateInputs()
        {
            // Five slots for token, offset, limit, type and seedId.
            return new object[5];
        }

        private object[] AllocateOutputs()
        {
            return System.Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker(
                "Syvolio.HomeDJ.Interfaces.ITrackService.GetShuffleList(string, int, int, string, long)",
                new GetShuffleListInvoker());
        }
    }

    /// <summary>
    /// Invoker for ShuffleAll. It has paging and the likes flag but no folder or search scope, so
    /// four slots.
    /// </summary>
    internal sealed class ShuffleAllInvoker : IOperationInvoker
    {
        public System.Threading.Tasks.ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            var syvolioHomeDJInterfacesTrackServiceCast = (Syvolio.HomeDJ.Interfaces.ITrackService)instance;
            var token = inputs[0] == null ? default : (string)inputs[0];
            var offset = inputs[1] == null ? default : (int)inputs[1];
            var limit = inputs[2] == null ? default : (int)inputs[2];
            // The likes flag moves to index 3 because there is no id argument before it.
            var likes = inputs[3] != null && (bool)inputs[3];
            var result = syvolioHomeDJInterfacesTrackServiceCast.ShuffleAll(
                token, offset, limit, likes);
            var outputs = AllocateOutputs();

            return new System.Threading.Tasks.ValueTask<(object, object[])>((result, outputs));
        }

        public object[] AllocateInputs()
        {
            // Four slots match indexes 0 to 3 read above.
            return new object[4];
        }

        private object[] AllocateOutputs()
        {
            return System.Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker(
                "Syvolio.HomeDJ.Interfaces.ITrackService.ShuffleAll(string, int, int, bool)",
                new ShuffleAllInvoker());
        }
    }

    /// <summary>
    /// Invoker for GetLetters. It passes an optional prefix, an entity type and id, and a
    /// favourites-only flag.
    /// </summary>
    internal sealed class GetLettersInvoker : IOperationInvoker
    {
        public System.Threading.Tasks.ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            var syvolioHomeDJInterfacesTrackServiceCast = (Syvolio.HomeDJ.Interfaces.ITrackService)instance;
            var token = inputs[0] == null ? default : (string)inputs[0];
            var startsWith = inputs[1] == null ? default : (string)inputs[1];
            // entityType is an int and entityId, on the next line, is a long. Each slot's boxed
            // type must match its own unbox, so swapping the two values' boxed types would throw.
            var entityType = inputs[2] == null ? default : (int)inputs[2];
            var entityId = inputs[3] == null ? default : (long)inputs[3];
            // A null slot means favOnly is false, so the request is not limited to favourites.
            var favOnly = inputs[4] != null && (bool)inputs[4];
            var result = syvolioHomeDJInterfacesTrackServiceCast.GetLetters(
                token, startsWith, entityType, entityId, favOnly);
            var outputs = AllocateOutputs();

            return new System.Threading.Tasks.ValueTask<(object, object[])>((result, outputs));
        }

        public object[] AllocateInputs()
        {
            return new object[5];
        }

        private object[] AllocateOutputs()
        {
            return System.Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker()
        {
            // The key lists (string, string, int, long, bool), which follows slot indexes 0 to 4.
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker(
                "Syvolio.HomeDJ.Interfaces.ITrackService.GetLetters(string, string, int, long, bool)",
                new GetLettersInvoker());
        }
    }

    /// <summary>
    /// Invoker for RateSong, which applies one rating to one track id.
    /// </summary>
    internal sealed class RateSongInvoker : IOperationInvoker
    {
        public System.Threading.Tasks.ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            var syvolioHomeDJInterfacesTrackServiceCast = (Syvolio.HomeDJ.Interfaces.ITrackService)instance;
            var token = inputs[0] == null ? default : (string)inputs[0];
            // trackId is a long. A null slot becomes 0 and is still passed to the service, not
            // rejected here.
            var trackId = inputs[1] == null ? default : (long)inputs[1];
            // No range check on rate happens in this invoker. A null slot becomes 0, and any int,
            // such as -3 or 100, passes through unchanged.
            var rate = inputs[2] == null ? default : (int)inputs[2];
            var result = syvolioHomeDJInterfacesTrackServiceCast.RateSong(
                token, trackId, rate);
            var outputs = AllocateOutputs();

            return new System.Threading.Tasks.ValueTask<(object, object[])>((result, outputs));
        }

        public object[] AllocateInputs()
        {
            return new object[3];
        }

        private object[] AllocateOutputs()
        {
            return System.Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker(
                "Syvolio.HomeDJ.Interfaces.ITrackService.RateSong(string, long, int)",
                new RateSongInvoker());
        }
    }

    /// <summary>
    /// Invoker for RateSongs. It differs from RateSong in taking its track ids as a single string
    /// instead of a long.
    /// </summary>
    internal sealed class RateSongsInvoker : IOperationInvoker
    {
        public System.Threading.Tasks.ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            var syvolioHomeDJInterfacesTrackServiceCast = (Syvolio.HomeDJ.Interfaces.ITrackService)instance;
            var token = inputs[0] == null ? default : (string)inputs[0];
            // The ids arrive as one string value. No splitting or parsing into numbers happens
            // here.
            var trackIds = inputs[1] == null ? default : (string)inputs[1];
            var rate = inputs[2] == null ? default : (int)inputs[2];
            var result = syvolioHomeDJInterfacesTrackServiceCast.RateSongs(
                token, trackIds, rate);
            var outputs = AllocateOutputs();

            return new System.Threading.Tasks.ValueTask<(object, object[])>((result, outputs));
        }

        public object[] AllocateInputs()
        {
            // Three slots: token, the id string and the rate.
            return new object[3];
        }

        private object[] AllocateOutputs()
        {
            return System.Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker(
                "Syvolio.HomeDJ.Interfaces.ITrackService.RateSongs(string, string, int)",
                new RateSongsInvoker());
        }
    }

    /// <summary>
    /// The only invokers declared async are this one, CreateShareUrl and GetTracksAsync, because
    /// their service methods return something that is awaited. Cast, unbox and service exceptions
    /// are captured in the returned ValueTask, so they surface when the caller awaits it, not when
    /// it calls.
    /// </summary>
    internal sealed class GetFavInvoker : IOperationInvoker
    {
        public async System.Threading.Tasks.ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            var syvolioHomeDJInterfacesTrackServiceCast = (Syvolio.HomeDJ.Interfaces.ITrackService)instance;
            // This operation's token is a Guid, not a string. A null slot yields default(Guid)
            // instead of throwing, and a boxed string in the slot throws InvalidCastException.
            var token = inputs[0] == null ? default : (System.Guid)inputs[0];
            var offset = inputs[1] == null ? default : (int)inputs[1];
            var limit = inputs[2] == null ? default : (int)inputs[2];
            // The awaited value, not the task, becomes the boxed result. The dispatcher therefore
            // receives the finished data.
            var result = await syvolioHomeDJInterfacesTrackServiceCast.GetFav(
                token, offset, limit);
            var outputs = AllocateOutputs();
            // In an async method this tuple is wrapped into the ValueTask automatically, unlike
            // the explicit construction in the synchronous invokers.
            return (result, outputs);
        }

        public object[] AllocateInputs()
        {
            return new object[3];
        }

        private object[] AllocateOutputs()
        {
            return System.Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker()
        {
            // The key names System.Guid in full for the first parameter, matching the Guid unbox
            // at slot 0.
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker(
                "Syvolio.HomeDJ.Interfaces.ITrackService.GetFav(System.Guid, int, int)",
                new GetFavInvoker());
        }
    }

    /// <summary>
    /// Invoker for GetFavByGenre: token, offset, limit and a genre id, all unboxed as int after the
    /// string token.
    /// </summary>
    internal sealed class GetFavByGenreInvoker : IOperationInvoker
    {
        public System.Threading.Tasks.ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            var syvolioHomeDJInterfacesTrackServiceCast = (Syvolio.HomeDJ.Interfaces.ITrackService)instance;
            var token = inputs[0] == null ? default : (string)inputs[0];
            var offset = inputs[1] == null ? default : (int)inputs[1];
            var limit = inputs[2] == null ? default : (int)inputs[2];
            // A null genre slot becomes 0 and is passed on as genre 0.
            var genreId = inputs[3] == null ? default : (int)inputs[3];
            var result = syvolioHomeDJInterfacesTrackServiceCast.GetFavByGenre(
                token, offset, limit, genreId);
            var outputs = AllocateOutputs();

            return new System.Threading.Tasks.ValueTask<(object, object[])>((result, outputs));
        }

        public object[] AllocateInputs()
        {
            return new object[4];
        }

        private object[] AllocateOutputs()
        {
            return System.Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker(
                "Syvolio.HomeDJ.Interfaces.ITrackService.GetFavByGenre(string, int, int, int)",
                new GetFavByGenreInvoker());
        }
    }

    /// <summary>
    /// Same four-argument shape as GetFavByGenre, with an artist id in the last slot. Only the
    /// method and key differ.
    /// </summary>
    internal sealed class GetFavByArtistInvoker : IOperationInvoker
    {
        public System.Threading.Tasks.ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            var syvolioHomeDJInterfacesTrackServiceCast = (Syvolio.HomeDJ.Interfaces.ITrackService)instance;
            var token = inputs[0] == null ? default : (string)inputs[0];
            var offset = inputs[1] == null ? default : (int)inputs[1];
            var limit = inputs[2] == null ? default : (int)inputs[2];
            // artistId is unboxed as int, so a boxed long id in this slot throws
            // InvalidCastException.
            var artistId = inputs[3] == null ? default : (int)inputs[3];
            var result = syvolioHomeDJInterfacesTrackServiceCast.GetFavByArtist(
                token, offset, limit, artistId);
            var outputs = AllocateOutputs();

            return new System.Threading.Tasks.ValueTask<(object, object[])>((result, outputs));
        }

        public object[] AllocateInputs()
        {
            return new object[4];
        }

        private object[] AllocateOutputs()
        {
            return System.Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker(
                "Syvolio.HomeDJ.Interfaces.ITrackService.GetFavByArtist(string, int, int, int)",
                new GetFavByArtistInvoker());
        }
    }

    /// <summary>
    /// Invoker for GetFavByAlbum. Unlike the genre and artist variants it takes no offset or limit,
    /// only token and album id.
    /// </summary>
    internal sealed class GetFavByAlbumInvoker : IOperationInvoker
    {
        public System.Threading.Tasks.ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            var syvolioHomeDJInterfacesTrackServiceCast = (Syvolio.HomeDJ.Interfaces.ITrackService)instance;
            var token = inputs[0] == null ? default : (string)inputs[0];
            var albumId = inputs[1] == null ? default : (int)inputs[1];
            var result = syvolioHomeDJInterfacesTrackServiceCast.GetFavByAlbum(
                token, albumId);
            var outputs = AllocateOutputs();

            return new System.Threading.Tasks.ValueTask<(object, object[])>((result, outputs));
        }

        public object[] AllocateInputs()
        {
            // Two slots: AllocateInputs must not copy the four of the neighbouring favourites
            // invokers.
            return new object[2];
        }

        private object[] AllocateOutputs()
        {
            return System.Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker(
                "Syvolio.HomeDJ.Interfaces.ITrackService.GetFavByAlbum(string, int)",
                new GetFavByAlbumInvoker());
        }
    }

    /// <summary>
    /// Async invoker for CreateShareUrl. It awaits the service call, so its failures reach the
    /// caller through the returned ValueTask.
    /// </summary>
    internal sealed class CreateShareUrlInvoker : IOperationInvoker
    {
        public async System.Threading.Tasks.ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            var syvolioHomeDJInterfacesTrackServiceCast = (Syvolio.HomeDJ.Interfaces.ITrackService)instance;
            var token = inputs[0] == null ? default : (string)inputs[0];
            // The key argument is passed through as read, and null stays null.
            var key = inputs[1] == null ? default : (string)inputs[1];
            var result = await syvolioHomeDJInterfacesTrackServiceCast.CreateShareUrl(
                token, key);
            var outputs = AllocateOutputs();
            // The awaited result is boxed into the tuple. The output array stays empty, as in
            // every invoker here.
            return (result, outputs);
        }

        public object[] AllocateInputs()
        {
            return new object[2];
        }

        private object[] AllocateOutputs()
        {
            return System.Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker(
                "Syvolio.HomeDJ.Interfaces.ITrackService.CreateShareUrl(string, string)",
                new CreateShareUrlInvoker());
        }
    }

    /// <summary>
    /// Invoker for GetReplayGain, which takes a token and a 64-bit id.
    /// </summary>
    internal sealed class GetReplayGainInvoker : IOperationInvoker
    {
        public System.Threading.Tasks.ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            var syvolioHomeDJInterfacesTrackServiceCast = (Syvolio.HomeDJ.Interfaces.ITrackService)instance;
            var token = inputs[0] == null ? default : (string)inputs[0];
            // The id must be a boxed long. A null slot gives 0.
            var id = inputs[1] == null ? default : (long)inputs[1];
            var result = syvolioHomeDJInterfacesTrackServiceCast.GetReplayGain(
                token, id);
            var outputs = AllocateOutputs();

            return new System.Threading.Tasks.ValueTask<(object, object[])>((result, outputs));
        }

        public object[] AllocateInputs()
        {
            return new object[2];
        }

        private object[] AllocateOutputs()
        {
            return System.Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker(
                "Syvolio.HomeDJ.Interfaces.ITrackService.GetReplayGain(string, long)",
                new GetReplayGainInvoker());
        }
    }

    /// <summary>
    /// Invoker for ClearCache, the one operation here with a single argument.
    /// </summary>
    internal sealed class ClearCacheInvoker : IOperationInvoker
    {
        public System.Threading.Tasks.ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            var syvolioHomeDJInterfacesTrackServiceCast = (Syvolio.HomeDJ.Interfaces.ITrackService)instance;
            var token = inputs[0] == null ? default : (string)inputs[0];
            var result = syvolioHomeDJInterfacesTrackServiceCast.ClearCache(
                token);
            var outputs = AllocateOutputs();

            return new System.Threading.Tasks.ValueTask<(object, object[])>((result, outputs));
        }

        public object[] AllocateInputs()
        {
            // One slot, the token at index 0.
            return new object[1];
        }

        private object[] AllocateOutputs()
        {
            return System.Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker(
                "Syvolio.HomeDJ.Interfaces.ITrackService.ClearCache(string)",
                new ClearCacheInvoker());
        }
    }

    /// <summary>
    /// Invoker for GetStreamInfo. It takes a Guid token like GetFav but is synchronous, so its
    /// errors are thrown directly from InvokeAsync.
    /// </summary>
    internal sealed class GetStreamInfoInvoker : IOperationInvoker
    {
        public System.Threading.Tasks.ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            var syvolioHomeDJInterfacesTrackServiceCast = (Syvolio.HomeDJ.Interfaces.ITrackService)instance;
            var token = inputs[0] == null ? default : (System.Guid)inputs[0];
            // The request is a single string handed through without parsing.
            var request = inputs[1] == null ? default : (string)inputs[1];
            var result = syvolioHomeDJInterfacesTrackServiceCast.GetStreamInfo(
                token, request);
            var outputs = AllocateOutputs();

            return new System.Threading.Tasks.ValueTask<(object, object[])>((result, outputs));
        }

        public object[] AllocateInputs()
        {
            return new object[2];
        }

        private object[] AllocateOutputs()
        {
            return System.Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker(
                "Syvolio.HomeDJ.Interfaces.ITrackService.GetStreamInfo(System.Guid, string)",
                new GetStreamInfoInvoker());
        }
    }

    /// <summary>
    /// Async invoker for GetTracksAsync. The service method is awaited, and its awaited value
    /// becomes the result.
    /// </summary>
    internal sealed class GetTracksAsyncInvoker : IOperationInvoker
    {
        public async System.Threading.Tasks.ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            var syvolioHomeDJInterfacesTrackServiceCast = (Syvolio.HomeDJ.Interfaces.ITrackService)instance;
            // Guid token, as in GetFav and GetStreamInfo. A null slot yields default(Guid).
            var token = inputs[0] == null ? default : (System.Guid)inputs[0];
            var key = inputs[1] == null ? default : (string)inputs[1];
            var result = await syvolioHomeDJInterfacesTrackServiceCast.GetTracksAsync(
                token, key);
            var outputs = AllocateOutputs();
            return (result, outputs);
        }

        public object[] AllocateInputs()
        {
            return new object[2];
        }

        private object[] AllocateOutputs()
        {
            return System.Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker()
        {
            // The key uses the method name including its Async suffix, exactly as declared on
            // ITrackService.
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker(
                "Syvolio.HomeDJ.Interfaces.ITrackService.GetTracksAsync(System.Guid, string)",
                new GetTracksAsyncInvoker());
        }
    }

    /// <summary>
    /// Invoker for GetServerTrackInfo: a Guid token and a long track id, called synchronously.
    /// </summary>
    internal sealed class GetServerTrackInfoInvoker : IOperationInvoker
    {
        public System.Threading.Tasks.ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            var syvolioHomeDJInterfacesTrackServiceCast = (Syvolio.HomeDJ.Interfaces.ITrackService)instance;
            var token = inputs[0] == null ? default : (System.Guid)inputs[0];
            // The track id must arrive as a boxed long. A null slot becomes 0.
            var trackId = inputs[1] == null ? default : (long)inputs[1];
            var result = syvolioHomeDJInterfacesTrackServiceCast.GetServerTrackInfo(
                token, trackId);
            var outputs = AllocateOutputs();

            return new System.Threading.Tasks.ValueTask<(object, object[])>((result, outputs));
        }

        public object[] AllocateInputs()
        {
            return new object[2];
        }

        private object[] AllocateOutputs()
        {
            return System.Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker(
                "Syvolio.HomeDJ.Interfaces.ITrackService.GetServerTrackInfo(System.Guid, long)",
                new GetServerTrackInfoInvoker());
        }
    }

    /// <summary>
    /// Registration list for every invoker class named below. Each call stores one new invoker
    /// instance under that class's signature key.
    /// </summary>
    internal sealed class OperationInvokerRegistry
    {
        /// <summary>
        /// The attribute comes from the System.Runtime.CompilerServices namespace declared at the
        /// end of this file, brought in by the using at the top. It only marks the method and
        /// carries no data.
        /// </summary>
        [RegistrationEntry]
        internal static void RegisterOperationInvokers()
        {
            // Registration runs in the listed order, one call per invoker class. The order matters
            // only if two classes used the same key.
            ArtistLettersByGenreGroupInvoker.RegisterOperationInvoker();
            ArtistRandomSongInvoker.RegisterOperationInvoker();
            ArtistRandomSongsInvoker.RegisterOperationInvoker();
            ArtistSimilarInvoker.RegisterOperationInvoker();
            ClientHeartbeatInvoker.RegisterOperationInvoker();
            CheckConnectionInvoker.RegisterOperationInvoker();
            TestDbUploadInvoker.RegisterOperationInvoker();
            TestConnectionInvoker.RegisterOperationInvoker();
            DownloadUpdateInvoker.RegisterOperationInvoker();
            LoginInvoker.RegisterOperationInvoker();
            RegisterInvoker.RegisterOperationInvoker();
            CheckUserNameInvoker.RegisterOperationInvoker();
            DownloadInvoker.RegisterOperationInvoker();
            ConfirmInvoker.RegisterOperationInvoker();
            GetSyncDataInvoker.RegisterOperationInvoker();
            GetTrackCountInvoker.RegisterOperationInvoker();
            GetGenreCountInvoker.RegisterOperationInvoker();
            GetAlbumCountInvoker.RegisterOperationInvoker();
            GetArtistCountInvoker.RegisterOperationInvoker();
            SearchCountsInvoker.RegisterOperationInvoker();
            SearchAutoCompleteInvoker.RegisterOperationInvoker();
            GetCacheIdInvoker.RegisterOperationInvoker();
            CreateMixInvoker.RegisterOperationInvoker();
            UpdateLastUsedInvoker.RegisterOperationInvoker();
            UpdatePlayCountInvoker.RegisterOperationInvoker();
            AuthRandomSongsInvoker.RegisterOperationInvoker();
            GetBaseUriInvoker.RegisterOperationInvoker();
            ValidateUrlInvoker.RegisterOperationInvoker();
            IpInvoker.RegisterOperationInvoker();
            FolderSearchStartWithInvoker.RegisterOperationInvoker();
            FolderLettersInvoker.RegisterOperationInvoker();
            FolderTrackFoldersInvoker.RegisterOperationInvoker();
            GenreListInvoker.RegisterOperationInvoker();
            GenreSearchInvoker.RegisterOperationInvoker();
            GenreListByTrackIdInvoker.RegisterOperationInvoker();
            GenreGetInvoker.RegisterOperationInvoker();
            GenreCountInvoker.RegisterOperationInvoker();
            GenreLettersInvoker.RegisterOperationInvoker();
            GenreRandomSongInvoker.RegisterOperationInvoker();
            GenreRandomSongByGroupInvoker.RegisterOperationInvoker();
            GenreRandomSongsInvoker.RegisterOperationInvoker();
            GenreRandomSongsByGroupInvoker.RegisterOperationInvoker();
            GenreGroupListInvoker.RegisterOperationInvoker();
            GenreGroupContentInvoker.RegisterOperationInvoker();
            GenreGroupCreateInvoker.RegisterOperationInvoker();
            GenreGroupDeleteInvoker.RegisterOperationInvoker();
            GenreGroupRenameInvoker.RegisterOperationInvoker();
            LastFmAuthenticateInvoker.RegisterOperationInvoker();
            PlaylistLastModifiedDateInvoker.RegisterOperationInvoker();
            PlaylistCountInvoker.RegisterOperationInvoker();
            PlaylistListInvoker.RegisterOperationInvoker();
            PlaylistSendHeadInvoker.RegisterOperationInvoker();
            PlaylistSaveInvoker.RegisterOperationInvoker();
            RenamePlaylistInvoker.RegisterOperationInvoker();
            DeletePlaylistInvoker.RegisterOperationInvoker();
            GetListInvoker.RegisterOperationInvoker();
            GetQueueInvoker.RegisterOperationInvoker();
            GetItemsInvoker.RegisterOperationInvoker();
            CreateQueueByAlbumInvoker.RegisterOperationInvoker();
            CreateQueueByArtistInvoker.RegisterOperationInvoker();
            CreateQueueByGenreInvoker.RegisterOperationInvoker();
            CreateQueueByFolderInvoker.RegisterOperationInvoker();
            CreateQueueAllInvoker.RegisterOperationInvoker();
            // UpdatePlayCountInvoker2 is a distinct class from UpdatePlayCountInvoker above, and
            // both are registered.
            UpdatePlayCountInvoker2.RegisterOperationInvoker();
            PlaylistSyncStartedInvoker.RegisterOperationInvoker();
            SavePlaylistHeaderInvoker.RegisterOperationInvoker();
            AddPlaylistDetailsInvoker.RegisterOperationInvoker();
            CommitPlaylistInvoker.RegisterOperationInvoker();
            GetDatesInvoker.RegisterOperationInvoker();
            GetHeaderInvoker.RegisterOperationInvoker();
            DeleteServerPlaylistInvoker.RegisterOperationInvoker();
            UpdateStatusInvoker.RegisterOperationInvoker();
            GetServerSyncHeadersInvoker.RegisterOperationInvoker();
            UploadPlaylistInvoker.RegisterOperationInvoker();
            LoadPlaylistInvoker.RegisterOperationInvoker();
            DeleteSyncPlaylistInvoker.RegisterOperationInvoker();
            CheckVersionInvoker.RegisterOperationInvoker();
            GetLatestVersionInvoker.RegisterOperationInvoker();
            StartSessionInvoker.RegisterOperationInvoker();
            UninstallServerInvoker.RegisterOperationInvoker();
            CheckIpInvoker.RegisterOperationInvoker();
            LogOpenPortInvoker.RegisterOperationInvoker();
            PingInvoker.RegisterOperationInvoker();
            RegisterUserInvoker.RegisterOperationInvoker();
            UnRegisterInvoker.RegisterOperationInvoker();
            ConnectionInfoInvoker.RegisterOperationInvoker();
            RelayGetBestServerInvoker.RegisterOperationInvoker();
            ProcessUploadedTracksInvoker.RegisterOperationInvoker();
            ProcessUploadedNewTracksInvoker.RegisterOperationInvoker();
            GetTrackFilesInvoker.RegisterOperationInvoker();
            GetTracksInvoker.RegisterOperationInvoker();
            SaveFingerPrintInvoker.RegisterOperationInvoker();
            GetFingerPrintInvoker.RegisterOperationInvoker();
            LibScanStartedInvoker.RegisterOperationInvoker();
            LibScanEndedInvoker.RegisterOperationInvoker();
            LibScanLibraryInvoker.RegisterOperationInvoker();
            LibScanAnalyzerInvoker.RegisterOperationInvoker();
            LibScanFailedInvoker.RegisterOperationInvoker();
            LibScanSavedInvoker.RegisterOperationInvoker();
            LibScanFoldersInvoker.RegisterOperationInvoker();
            LibScanHeartbeatInvoker.RegisterOperationInvoker();
            LibScanLogInvoker.RegisterOperationInvoker();
            CheckServerIdConnectionInvoker.RegisterOperationInvoker();
            // The last eighteen calls register the ITrackService invokers above, in the order they
            // are declared. A new invoker class in this file needs its own line here, or it is
            // never registered.
            ShuffleByFolderInvoker.RegisterOperationInvoker();
            GenerateShuffleBySearchFolderInvoker.RegisterOperationInvoker();
            GenerateShuffleBySearchAlbumInvoker.RegisterOperationInvoker();
            GetShuffleListInvoker.RegisterOperationInvoker();
            ShuffleAllInvoker.RegisterOperationInvoker();
            GetLettersInvoker.RegisterOperationInvoker();
            RateSongInvoker.RegisterOperationInvoker();
            RateSongsInvoker.RegisterOperationInvoker();
            GetFavInvoker.RegisterOperationInvoker();
            GetFavByGenreInvoker.RegisterOperationInvoker();
            GetFavByArtistInvoker.RegisterOperationInvoker();
            GetFavByAlbumInvoker.RegisterOperationInvoker();
            CreateShareUrlInvoker.RegisterOperationInvoker();
            GetReplayGainInvoker.RegisterOperationInvoker();
            ClearCacheInvoker.RegisterOperationInvoker();
            GetStreamInfoInvoker.RegisterOperationInvoker();
            GetTracksAsyncInvoker.RegisterOperationInvoker();
            GetServerTrackInfoInvoker.RegisterOperationInvoker();
        }
    }
}

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Restricted to methods and to one use per method. It is internal, so only this assembly can
    /// apply it.
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Method, AllowMultiple = false)]
    internal sealed class RegistrationEntryAttribute : Attribute
    {
    }
}
