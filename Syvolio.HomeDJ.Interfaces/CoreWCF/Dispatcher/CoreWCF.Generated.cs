/*
 * Connects service operations to the IFolderService, IGenreService, IPlaylistService and
 * ILastFmServices methods, with one sealed IOperationInvoker class per operation. Each InvokeAsync
 * reads a positional object array whose length AllocateInputs defines, unboxes every slot into a
 * typed local, calls the interface method synchronously and returns its result with an empty
 * output array. Each class's static RegisterOperationInvoker passes a signature string and a new
 * invoker to DispatchOperationRuntimeHelpers. None of the classes has fields, so no state is
 * shared between calls or between invokers.
 */
namespace CoreWCF.Dispatcher
{
    using System.Threading.Tasks;
    using System.ServiceModel.Channels;

    /// <summary>
    /// Handles IFolderService.SearchStartWith, whose seven arguments arrive in slots 0 to 6 in the
    /// same order as the method's parameters.
    /// </summary>
    internal sealed class FolderSearchStartWithInvoker : IOperationInvoker
    {
        /// <summary>
        /// Calls the service method synchronously and wraps its result in an already completed
        /// ValueTask, so an exception from SearchStartWith or from a cast leaves this call directly
        /// instead of being stored in the returned task.
        /// </summary>
        public ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            // A null slot becomes null for reference types and default(T) for value types. For
            // example, a null slot 3 gives offset 0 and a null slot 6 gives favOnly false. A
            // non-null slot is unboxed, which needs the exact boxed type: a boxed int in slot 1
            // makes the long cast throw InvalidCastException.
            string token = inputs[0] == null ? null : ((string)inputs[0]);
            long id = inputs[1] == null ? default(long) : ((long)inputs[1]);
            string searchText = inputs[2] == null ? null : ((string)inputs[2]);
            int offset = inputs[3] == null ? default(int) : ((int)inputs[3]);
            int limit = inputs[4] == null ? default(int) : ((int)inputs[4]);
            // A null slot gives the enum's zero value, whether or not OrderByEnum names a member
            // for zero.
            global::Syvolio.HomeDJ.ServiceModel.Mobile.OrderByEnum orderBy = inputs[5] == null ? default(global::Syvolio.HomeDJ.ServiceModel.Mobile.OrderByEnum) : ((global::Syvolio.HomeDJ.ServiceModel.Mobile.OrderByEnum)inputs[5]);
            bool favOnly = inputs[6] == null ? default(bool) : ((bool)inputs[6]);
            // The instance is cast to the interface without a check, so an object that does not
            // implement IFolderService throws InvalidCastException here.
            var result = ((global::Syvolio.HomeDJ.Interfaces.IFolderService)instance).SearchStartWith(token, id, searchText, offset, limit, orderBy, favOnly);
            // Array.Empty returns a shared zero-length array, which fits because the operation has
            // no out or ref parameters to report.
            object[] outputs = AllocateOutputs();
            return new ValueTask<(object, object[])>((result, outputs));
        }

        /// <summary>
        /// The length 7 is one more than the highest index InvokeAsync reads; a shorter array would
        /// throw IndexOutOfRangeException at inputs[6].
        /// </summary>
        public object[] AllocateInputs() { return new object[7]; }

        private object[] AllocateOutputs() { return global::System.Array.Empty<object>(); }

        /// <summary>
        /// Builds a new invoker on each call. The class has no fields, so one instance can serve
        /// concurrent requests.
        /// </summary>
        internal static void RegisterOperationInvoker()
        {
            // The key names the interface, the method and the parameter types in the same order
            // that InvokeAsync unpacks the slots.
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IFolderService.SearchStartWith(string, long, string, int, int, Syvolio.HomeDJ.ServiceModel.Mobile.OrderByEnum, bool)", new FolderSearchStartWithInvoker());
        }
    }


    /// <summary>
    /// Handles IFolderService.GetLetters with four positional arguments: token, startsWith, id and
    /// favOnly.
    /// </summary>
    internal sealed class FolderLettersInvoker : IOperationInvoker
    {
        public ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            string token = inputs[0] == null ? null : ((string)inputs[0]);
            string startsWith = inputs[1] == null ? null : ((string)inputs[1]);
            // Here id is an int, unlike the long id of SearchStartWith, so a boxed long in slot 2
            // fails this unbox with InvalidCastException. A null slot gives 0.
            int id = inputs[2] == null ? default(int) : ((int)inputs[2]);
            bool favOnly = inputs[3] == null ? default(bool) : ((bool)inputs[3]);
            var result = ((global::Syvolio.HomeDJ.Interfaces.IFolderService)instance).GetLetters(token, startsWith, id, favOnly);
            object[] outputs = AllocateOutputs();
            return new ValueTask<(object, object[])>((result, outputs));
        }

        /// <summary>
        /// Four slots match the indices 0 to 3 read in InvokeAsync.
        /// </summary>
        public object[] AllocateInputs() { return new object[4]; }

        private object[] AllocateOutputs() { return global::System.Array.Empty<object>(); }

        internal static void RegisterOperationInvoker()
        {
            // The key's parameter list (string, string, int, bool) mirrors the casts above slot by
            // slot.
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IFolderService.GetLetters(string, string, int, bool)", new FolderLettersInvoker());
        }
    }


    /// <summary>
    /// Handles IFolderService.GetTrackFolders, which takes only a token and a track id.
    /// </summary>
    internal sealed class FolderTrackFoldersInvoker : IOperationInvoker
    {
        public ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            string token = inputs[0] == null ? null : ((string)inputs[0]);
            // trackId must arrive boxed as a long; a null slot sends 0 to GetTrackFolders, which
            // then decides how to treat it.
            long trackId = inputs[1] == null ? default(long) : ((long)inputs[1]);
            var result = ((global::Syvolio.HomeDJ.Interfaces.IFolderService)instance).GetTrackFolders(token, trackId);
            object[] outputs = AllocateOutputs();
            return new ValueTask<(object, object[])>((result, outputs));
        }

        /// <summary>
        /// Two slots, read at indices 0 and 1.
        /// </summary>
        public object[] AllocateInputs() { return new object[2]; }

        private object[] AllocateOutputs() { return global::System.Array.Empty<object>(); }

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IFolderService.GetTrackFolders(string, long)", new FolderTrackFoldersInvoker());
        }
    }


    /// <summary>
    /// Handles IGenreService.GetList, passing the sort order and the favourites flag along with the
    /// token.
    /// </summary>
    internal sealed class GenreListInvoker : IOperationInvoker
    {
        public ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            string token = inputs[0] == null ? null : ((string)inputs[0]);
            // A null slot 1 gives the zero OrderByEnum value and a null slot 2 gives favOnly
            // false, so a caller that omits both still reaches GetList.
            global::Syvolio.HomeDJ.ServiceModel.Mobile.OrderByEnum orderBy = inputs[1] == null ? default(global::Syvolio.HomeDJ.ServiceModel.Mobile.OrderByEnum) : ((global::Syvolio.HomeDJ.ServiceModel.Mobile.OrderByEnum)inputs[1]);
            bool favOnly = inputs[2] == null ? default(bool) : ((bool)inputs[2]);
            var result = ((global::Syvolio.HomeDJ.Interfaces.IGenreService)instance).GetList(token, orderBy, favOnly);
            object[] outputs = AllocateOutputs();
            return new ValueTask<(object, object[])>((result, outputs));
        }

        /// <summary>
        /// Three slots for token, orderBy and favOnly.
        /// </summary>
        public object[] AllocateInputs() { return new object[3]; }

        private object[] AllocateOutputs() { return global::System.Array.Empty<object>(); }

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IGenreService.GetList(string, Syvolio.HomeDJ.ServiceModel.Mobile.OrderByEnum, bool)", new GenreListInvoker());
        }
    }


    /// <summary>
    /// Handles IGenreService.Search; slot 1 holds the search text and comes before the sort order,
    /// unlike SearchStartWith where the text is in slot 2.
    /// </summary>
    internal sealed class GenreSearchInvoker : IOperationInvoker
    {
        public ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            string token = inputs[0] == null ? null : ((string)inputs[0]);
            // A null search string is passed through as null; this invoker does no trimming or
            // empty check.
            string search = inputs[1] == null ? null : ((string)inputs[1]);
            global::Syvolio.HomeDJ.ServiceModel.Mobile.OrderByEnum orderBy = inputs[2] == null ? default(global::Syvolio.HomeDJ.ServiceModel.Mobile.OrderByEnum) : ((global::Syvolio.HomeDJ.ServiceModel.Mobile.OrderByEnum)inputs[2]);
            bool favOnly = inputs[3] == null ? default(bool) : ((bool)inputs[3]);
            var result = ((global::Syvolio.HomeDJ.Interfaces.IGenreService)instance).Search(token, search, orderBy, favOnly);
            object[] outputs = AllocateOutputs();
            return new ValueTask<(object, object[])>((result, outputs));
        }

        /// <summary>
        /// Four slots, indices 0 to 3.
        /// </summary>
        public object[] AllocateInputs() { return new object[4]; }

        private object[] AllocateOutputs() { return global::System.Array.Empty<object>(); }

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IGenreService.Search(string, string, Syvolio.HomeDJ.ServiceModel.Mobile.OrderByEnum, bool)", new GenreSearchInvoker());
        }
    }


    /// <summary>
    /// Handles IGenreService.GetListByTrackId, which takes a sort order but no favourites flag.
    /// </summary>
    internal sealed class GenreListByTrackIdInvoker : IOperationInvoker
    {
        public ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            string token = inputs[0] == null ? null : ((string)inputs[0]);
            // trackId is unboxed as a long here, matching the long trackId of GetTrackFolders.
            long trackId = inputs[1] == null ? default(long) : ((long)inputs[1]);
            global::Syvolio.HomeDJ.ServiceModel.Mobile.OrderByEnum orderBy = inputs[2] == null ? default(global::Syvolio.HomeDJ.ServiceModel.Mobile.OrderByEnum) : ((global::Syvolio.HomeDJ.ServiceModel.Mobile.OrderByEnum)inputs[2]);
            // The three typed locals are passed in declaration order, the same order as the
            // registration key's parameter types.
            var result = ((global::Syvolio.HomeDJ.Interfaces.IGenreService)instance).GetListByTrackId(token, trackId, orderBy);
            object[] outputs = AllocateOutputs();
            return new ValueTask<(object, object[])>((result, outputs));
        }

        /// <summary>
        /// Three slots for token, trackId and orderBy.
        /// </summary>
        public object[] AllocateInputs() { return new object[3]; }

        private object[] AllocateOutputs() { return global::System.Array.Empty<object>(); }

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IGenreService.GetListByTrackId(string, long, Syvolio.HomeDJ.ServiceModel.Mobile.OrderByEnum)", new GenreListByTrackIdInvoker());
        }
    }


    /// <summary>
    /// Handles IGenreService.Get, looking up a genre by a token and an int id.
    /// </summary>
    internal sealed class GenreGetInvoker : IOperationInvoker
    {
        public ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            string token = inputs[0] == null ? null : ((string)inputs[0]);
            // The genre id is an int, so a null slot gives 0 and a boxed long throws
            // InvalidCastException.
            int id = inputs[1] == null ? default(int) : ((int)inputs[1]);
            var result = ((global::Syvolio.HomeDJ.Interfaces.IGenreService)instance).Get(token, id);
            object[] outputs = AllocateOutputs();
            return new ValueTask<(object, object[])>((result, outputs));
        }

        /// <summary>
        /// Two slots, indices 0 and 1.
        /// </summary>
        public object[] AllocateInputs() { return new object[2]; }

        private object[] AllocateOutputs() { return global::System.Array.Empty<object>(); }

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IGenreService.Get(string, int)", new GenreGetInvoker());
        }
    }


    /// <summary>
    /// Handles IGenreService.GetCount with only a token and the favourites flag.
    /// </summary>
    internal sealed class GenreCountInvoker : IOperationInvoker
    {
        public ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            string token = inputs[0] == null ? null : ((string)inputs[0]);
            // A null favOnly slot counts as false, so a caller that omits it gets the
            // non-restricted form of GetCount.
            bool favOnly = inputs[1] == null ? default(bool) : ((bool)inputs[1]);
            var result = ((global::Syvolio.HomeDJ.Interfaces.IGenreService)instance).GetCount(token, favOnly);
            object[] outputs = AllocateOutputs();
            return new ValueTask<(object, object[])>((result, outputs));
        }

        /// <summary>
        /// Two slots, indices 0 and 1.
        /// </summary>
        public object[] AllocateInputs() { return new object[2]; }

        private object[] AllocateOutputs() { return global::System.Array.Empty<object>(); }

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IGenreService.GetCount(string, bool)", new GenreCountInvoker());
        }
    }


    /// <summary>
    /// Handles IGenreService.GetLetters, which has the same method name as
    /// IFolderService.GetLetters but no id argument. The two are registered under separate keys
    /// that differ in interface name and parameter list.
    /// </summary>
    internal sealed class GenreLettersInvoker : IOperationInvoker
    {
        public ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            string token = inputs[0] == null ? null : ((string)inputs[0]);
            // startsWith is passed through unchanged, including null.
            string startsWith = inputs[1] == null ? null : ((string)inputs[1]);
            bool favOnly = inputs[2] == null ? default(bool) : ((bool)inputs[2]);
            var result = ((global::Syvolio.HomeDJ.Interfaces.IGenreService)instance).GetLetters(token, startsWith, favOnly);
            object[] outputs = AllocateOutputs();
            return new ValueTask<(object, object[])>((result, outputs));
        }

        /// <summary>
        /// Three slots, one fewer than the folder form because there is no id.
        /// </summary>
        public object[] AllocateInputs() { return new object[3]; }

        private object[] AllocateOutputs() { return global::System.Array.Empty<object>(); }

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IGenreService.GetLetters(string, string, bool)", new GenreLettersInvoker());
        }
    }


    /// <summary>
    /// Handles IGenreService.GetRandomSong for a single genre chosen by an int id.
    /// </summary>
    internal sealed class GenreRandomSongInvoker : IOperationInvoker
    {
        public ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            string token = inputs[0] == null ? null : ((string)inputs[0]);
            // An int here, whereas GetRandomSongByGenreGroup takes a long id, so callers must box
            // the matching type for each operation.
            int id = inputs[1] == null ? default(int) : ((int)inputs[1]);
            var result = ((global::Syvolio.HomeDJ.Interfaces.IGenreService)instance).GetRandomSong(token, id);
            object[] outputs = AllocateOutputs();
            return new ValueTask<(object, object[])>((result, outputs));
        }

        /// <summary>
        /// Two slots, indices 0 and 1.
        /// </summary>
        public object[] AllocateInputs() { return new object[2]; }

        private object[] AllocateOutputs() { return global::System.Array.Empty<object>(); }

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IGenreService.GetRandomSong(string, int)", new GenreRandomSongInvoker());
        }
    }


    /// <summary>
    /// Handles IGenreService.GetRandomSongByGenreGroup; the class name is shorter than the method
    /// name, but the registration key uses the full method name.
    /// </summary>
    internal sealed class GenreRandomSongByGroupInvoker : IOperationInvoker
    {
        public ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            string token = inputs[0] == null ? null : ((string)inputs[0]);
            // The group id is unboxed as a long; a boxed int in slot 1 throws
            // InvalidCastException.
            long id = inputs[1] == null ? default(long) : ((long)inputs[1]);
            var result = ((global::Syvolio.HomeDJ.Interfaces.IGenreService)instance).GetRandomSongByGenreGroup(token, id);
            object[] outputs = AllocateOutputs();
            return new ValueTask<(object, object[])>((result, outputs));
        }

        /// <summary>
        /// Two slots, indices 0 and 1.
        /// </summary>
        public object[] AllocateInputs() { return new object[2]; }

        private object[] AllocateOutputs() { return global::System.Array.Empty<object>(); }

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IGenreService.GetRandomSongByGenreGroup(string, long)", new GenreRandomSongByGroupInvoker());
        }
    }


    /// <summary>
    /// Handles IGenreService.GetRandomSongs, taking a genre id and how many songs to return.
    /// </summary>
    internal sealed class GenreRandomSongsInvoker : IOperationInvoker
    {
        public ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            string token = inputs[0] == null ? null : ((string)inputs[0]);
            int genreId = inputs[1] == null ? default(int) : ((int)inputs[1]);
            // A null count slot gives 0, which is passed to GetRandomSongs unchanged; this invoker
            // applies no minimum or maximum.
            int count = inputs[2] == null ? default(int) : ((int)inputs[2]);
            var result = ((global::Syvolio.HomeDJ.Interfaces.IGenreService)instance).GetRandomSongs(token, genreId, count);
            object[] outputs = AllocateOutputs();
            return new ValueTask<(object, object[])>((result, outputs));
        }

        /// <summary>
        /// Three slots for token, genreId and count.
        /// </summary>
        public object[] AllocateInputs() { return new object[3]; }

        private object[] AllocateOutputs() { return global::System.Array.Empty<object>(); }

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IGenreService.GetRandomSongs(string, int, int)", new GenreRandomSongsInvoker());
        }
    }


    /// <summary>
    /// Handles IGenreService.GetRandomSongsByGenreGroup, which adds a forceMixed flag to the group
    /// id and count.
    /// </summary>
    internal sealed class GenreRandomSongsByGroupInvoker : IOperationInvoker
    {
        public ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            string token = inputs[0] == null ? null : ((string)inputs[0]);
            // Although the local is named genreId, it is passed as the group id argument and must
            // be boxed as a long, unlike the int genreId of GetRandomSongs.
            long genreId = inputs[1] == null ? default(long) : ((long)inputs[1]);
            int count = inputs[2] == null ? default(int) : ((int)inputs[2]);
            // A null slot gives forceMixed false.
            bool forceMixed = inputs[3] == null ? default(bool) : ((bool)inputs[3]);
            var result = ((global::Syvolio.HomeDJ.Interfaces.IGenreService)instance).GetRandomSongsByGenreGroup(token, genreId, count, forceMixed);
            object[] outputs = AllocateOutputs();
            return new ValueTask<(object, object[])>((result, outputs));
        }

        /// <summary>
        /// Four slots, indices 0 to 3.
        /// </summary>
        public object[] AllocateInputs() { return new object[4]; }

        private object[] AllocateOutputs() { return global::System.Array.Empty<object>(); }

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IGenreService.GetRandomSongsByGenreGroup(string, long, int, bool)", new GenreRandomSongsByGroupInvoker());
        }
    }


    /// <summary>
    /// Handles IGenreService.GetGenreGroupList, one of the group operations whose token is a Guid
    /// rather than a string.
    /// </summary>
    internal sealed class GenreGroupListInvoker : IOperationInvoker
    {
        public ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            // A null slot gives default(Guid). A string placed in slot 0 cannot be unboxed to Guid
            // and throws InvalidCastException, so callers must convert the token before dispatch.
            System.Guid token = inputs[0] == null ? default(System.Guid) : ((global::System.Guid)inputs[0]);
            bool favOnly = inputs[1] == null ? default(bool) : ((bool)inputs[1]);
            var result = ((global::Syvolio.HomeDJ.Interfaces.IGenreService)instance).GetGenreGroupList(token, favOnly);
            object[] outputs = AllocateOutputs();
            return new ValueTask<(object, object[])>((result, outputs));
        }

        /// <summary>
        /// Two slots, indices 0 and 1.
        /// </summary>
        public object[] AllocateInputs() { return new object[2]; }

        private object[] AllocateOutputs() { return global::System.Array.Empty<object>(); }

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IGenreService.GetGenreGroupList(System.Guid, bool)", new GenreGroupListInvoker());
        }
    }


    /// <summary>
    /// Handles IGenreService.GetGenreGroupContent, listing one group's content with a sort order
    /// and the favourites flag.
    /// </summary>
    internal sealed class GenreGroupContentInvoker : IOperationInvoker
    {
        public ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            System.Guid token = inputs[0] == null ? default(System.Guid) : ((global::System.Guid)inputs[0]);
            // genreGroupId is an int here, while the group id of GetRandomSongsByGenreGroup is a
            // long, so the same group value must be boxed differently for the two operations.
            int genreGroupId = inputs[1] == null ? default(int) : ((int)inputs[1]);
            global::Syvolio.HomeDJ.ServiceModel.Mobile.OrderByEnum orderBy = inputs[2] == null ? default(global::Syvolio.HomeDJ.ServiceModel.Mobile.OrderByEnum) : ((global::Syvolio.HomeDJ.ServiceModel.Mobile.OrderByEnum)inputs[2]);
            bool favOnly = inputs[3] == null ? default(bool) : ((bool)inputs[3]);
            var result = ((global::Syvolio.HomeDJ.Interfaces.IGenreService)instance).GetGenreGroupContent(token, genreGroupId, orderBy, favOnly);
            object[] outputs = AllocateOutputs();
            return new ValueTask<(object, object[])>((result, outputs));
        }

        /// <summary>
        /// Four slots, indices 0 to 3.
        /// </summary>
        public object[] AllocateInputs() { return new object[4]; }

        private object[] AllocateOutputs() { return global::System.Array.Empty<object>(); }

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IGenreService.GetGenreGroupContent(System.Guid, int, Syvolio.HomeDJ.ServiceModel.Mobile.OrderByEnum, bool)", new GenreGroupContentInvoker());
        }
    }


    /// <summary>
    /// Handles IGenreService.CreateGenreGroup with a Guid token, a group name and a string of ids.
    /// </summary>
    internal sealed class GenreGroupCreateInvoker : IOperationInvoker
    {
        public ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            System.Guid token = inputs[0] == null ? default(System.Guid) : ((global::System.Guid)inputs[0]);
            string name = inputs[1] == null ? null : ((string)inputs[1]);
            // The ids string is passed as given; any splitting or parsing is up to
            // CreateGenreGroup, not this invoker.
            string ids = inputs[2] == null ? null : ((string)inputs[2]);
            var result = ((global::Syvolio.HomeDJ.Interfaces.IGenreService)instance).CreateGenreGroup(token, name, ids);
            object[] outputs = AllocateOutputs();
            return new ValueTask<(object, object[])>((result, outputs));
        }

        /// <summary>
        /// Three slots for token, name and ids.
        /// </summary>
        public object[] AllocateInputs() { return new object[3]; }

        private object[] AllocateOutputs() { return global::System.Array.Empty<object>(); }

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IGenreService.CreateGenreGroup(System.Guid, string, string)", new GenreGroupCreateInvoker());
        }
    }


    /// <summary>
    /// Handles IGenreService.DeleteGenreGroup for one group given by an int id.
    /// </summary>
    internal sealed class GenreGroupDeleteInvoker : IOperationInvoker
    {
        public ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            System.Guid token = inputs[0] == null ? default(System.Guid) : ((global::System.Guid)inputs[0]);
            int id = inputs[1] == null ? default(int) : ((int)inputs[1]);
            // The value DeleteGenreGroup returns is passed back as the operation result without
            // inspection.
            var result = ((global::Syvolio.HomeDJ.Interfaces.IGenreService)instance).DeleteGenreGroup(token, id);
            object[] outputs = AllocateOutputs();
            return new ValueTask<(object, object[])>((result, outputs));
        }

        /// <summary>
        /// Two slots, indices 0 and 1.
        /// </summary>
        public object[] AllocateInputs() { return new object[2]; }

        private object[] AllocateOutputs() { return global::System.Array.Empty<object>(); }

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IGenreService.DeleteGenreGroup(System.Guid, int)", new GenreGroupDeleteInvoker());
        }
    }


    /// <summary>
    /// Handles IGenreService.RenameGenreGroup, taking the group id before the new name.
    /// </summary>
    internal sealed class GenreGroupRenameInvoker : IOperationInvoker
    {
        public ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            System.Guid token = inputs[0] == null ? default(System.Guid) : ((global::System.Guid)inputs[0]);
            int id = inputs[1] == null ? default(int) : ((int)inputs[1]);
            // A null newName slot is passed through as null; this invoker does no validation.
            string newName = inputs[2] == null ? null : ((string)inputs[2]);
            var result = ((global::Syvolio.HomeDJ.Interfaces.IGenreService)instance).RenameGenreGroup(token, id, newName);
            object[] outputs = AllocateOutputs();
            return new ValueTask<(object, object[])>((result, outputs));
        }

        /// <summary>
        /// Three slots for token, id and newName.
        /// </summary>
        public object[] AllocateInputs() { return new object[3]; }

        private object[] AllocateOutputs() { return global::System.Array.Empty<object>(); }

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IGenreService.RenameGenreGroup(System.Guid, int, string)", new GenreGroupRenameInvoker());
        }
    }


    /// <summary>
    /// Handles ILastFmServices.Authenticate, the only operation here that takes no token and
    /// returns nothing.
    /// </summary>
    internal sealed class LastFmAuthenticateInvoker : IOperationInvoker
    {
        public ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            string userName = inputs[0] == null ? null : ((string)inputs[0]);
            // Both credentials come from the input array unchanged; a null slot gives a null
            // string.
            string password = inputs[1] == null ? null : ((string)inputs[1]);
            ((global::Syvolio.HomeDJ.Auth.ILastFmServices)instance).Authenticate(userName, password);
            object[] outputs = AllocateOutputs();
            // Authenticate returns void, so the result part of the tuple is null.
            return new ValueTask<(object, object[])>((null, outputs));
        }

        /// <summary>
        /// Two slots for userName and password.
        /// </summary>
        public object[] AllocateInputs() { return new object[2]; }

        private object[] AllocateOutputs() { return global::System.Array.Empty<object>(); }

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Auth.ILastFmServices.Authenticate(string, string)", new LastFmAuthenticateInvoker());
        }
    }


    /// <summary>
    /// Handles IPlaylistService.GetLastModifiedDate, which takes only the token.
    /// </summary>
    internal sealed class PlaylistLastModifiedDateInvoker : IOperationInvoker
    {
        public ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            string token = inputs[0] == null ? null : ((string)inputs[0]);
            // The return value is passed back as an object; this invoker applies no conversion or
            // formatting.
            var result = ((global::Syvolio.HomeDJ.Interfaces.IPlaylistService)instance).GetLastModifiedDate(token);
            object[] outputs = AllocateOutputs();
            return new ValueTask<(object, object[])>((result, outputs));
        }

        /// <summary>
        /// One slot, index 0.
        /// </summary>
        public object[] AllocateInputs() { return new object[1]; }

        private object[] AllocateOutputs() { return global::System.Array.Empty<object>(); }

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IPlaylistService.GetLastModifiedDate(string)", new PlaylistLastModifiedDateInvoker());
        }
    }


    /// <summary>
    /// Handles IPlaylistService.GetCount; its key differs from IGenreService.GetCount in both
    /// interface name and parameter list.
    /// </summary>
    internal sealed class PlaylistCountInvoker : IOperationInvoker
    {
        public ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            string token = inputs[0] == null ? null : ((string)inputs[0]);
            var result = ((global::Syvolio.HomeDJ.Interfaces.IPlaylistService)instance).GetCount(token);
            object[] outputs = AllocateOutputs();
            return new ValueTask<(object, object[])>((result, outputs));
        }

        /// <summary>
        /// One slot, index 0.
        /// </summary>
        public object[] AllocateInputs() { return new object[1]; }

        private object[] AllocateOutputs() { return global::System.Array.Empty<object>(); }

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IPlaylistService.GetCount(string)", new PlaylistCountInvoker());
        }
    }


    /// <summary>
    /// Handles IPlaylistService.GetPlaylistList, a paged listing driven by offset and limit.
    /// </summary>
    internal sealed class PlaylistListInvoker : IOperationInvoker
    {
        public ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            string token = inputs[0] == null ? null : ((string)inputs[0]);
            // A null offset or limit slot gives 0, and both are passed on unchecked. For example,
            // slots (token, null, 20) call GetPlaylistList(token, 0, 20).
            int offset = inputs[1] == null ? default(int) : ((int)inputs[1]);
            int limit = inputs[2] == null ? default(int) : ((int)inputs[2]);
            var result = ((global::Syvolio.HomeDJ.Interfaces.IPlaylistService)instance).GetPlaylistList(token, offset, limit);
            object[] outputs = AllocateOutputs();
            return new ValueTask<(object, object[])>((result, outputs));
        }

        /// <summary>
        /// Three slots for token, offset and limit.
        /// </summary>
        public object[] AllocateInputs() { return new object[3]; }

        private object[] AllocateOutputs() { return global::System.Array.Empty<object>(); }

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IPlaylistService.GetPlaylistList(string, int, int)", new PlaylistListInvoker());
        }
    }


    /// <summary>
    /// Handles IPlaylistService.SendPlaylistHead, the widest operation here, with sixteen
    /// positional arguments in slots 0 to 15.
    /// </summary>
    internal sealed class PlaylistSendHeadInvoker : IOperationInvoker
    {
        public ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            // Each slot is unboxed to its exact declared type; swapping two arguments of different
            // types, such as a long date and an int count, throws InvalidCastException.
            string token = inputs[0] == null ? null : ((string)inputs[0]);
            string name = inputs[1] == null ? null : ((string)inputs[1]);
            int type = inputs[2] == null ? default(int) : ((int)inputs[2]);
            bool isShuffled = inputs[3] == null ? default(bool) : ((bool)inputs[3]);
            bool isGapless = inputs[4] == null ? default(bool) : ((bool)inputs[4]);
            long seedId = inputs[5] == null ? default(long) : ((long)inputs[5]);
            int seedType = inputs[6] == null ? default(int) : ((int)inputs[6]);
            // The three dates arrive as long values and are passed on without conversion; a null
            // slot gives 0.
            long createDate = inputs[7] == null ? default(long) : ((long)inputs[7]);
            long modifyDate = inputs[8] == null ? default(long) : ((long)inputs[8]);
            long playDate = inputs[9] == null ? default(long) : ((long)inputs[9]);
            int playCount = inputs[10] == null ? default(int) : ((int)inputs[10]);
            int mixStyle = inputs[11] == null ? default(int) : ((int)inputs[11]);
            int mixVariety = inputs[12] == null ? default(int) : ((int)inputs[12]);
            bool mixGenre = inputs[13] == null ? default(bool) : ((bool)inputs[13]);
            int mixRepeatArtist = inputs[14] == null ? default(int) : ((int)inputs[14]);
            bool isTemp = inputs[15] == null ? default(bool) : ((bool)inputs[15]);
            // The sixteen locals are passed in slot order, which is also the order of the types in
            // the registration key.
            var result = ((global::Syvolio.HomeDJ.Interfaces.IPlaylistService)instance).SendPlaylistHead(token, name, type, isShuffled, isGapless, seedId, seedType, createDate, modifyDate, playDate, playCount, mixStyle, mixVariety, mixGenre, mixRepeatArtist, isTemp);
            object[] outputs = AllocateOutputs();
            return new ValueTask<(object, object[])>((result, outputs));
        }

        /// <summary>
        /// Sixteen slots; a shorter array would throw IndexOutOfRangeException at inputs[15].
        /// </summary>
        public object[] AllocateInputs() { return new object[16]; }

        private object[] AllocateOutputs() { return global::System.Array.Empty<object>(); }

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IPlaylistService.SendPlaylistHead(string, string, int, bool, bool, long, int, long, long, long, int, int, int, bool, int, bool)", new PlaylistSendHeadInvoker());
        }
    }


    /// <summary>
    /// Handles IPlaylistService.SavePlaylist, whose single argument is a string named dto.
    /// </summary>
    internal sealed class PlaylistSaveInvoker : IOperationInvoker
    {
        public ValueTask<(object, object[])> InvokeAsync(object instance, object[] inputs)
        {
            // The string is handed to SavePlaylist as received; any deserialization happens inside
            // the service.
            string dto = inputs[0] == null ? null : ((string)inputs[0]);
            var result = ((global::Syvolio.HomeDJ.Interfaces.IPlaylistService)instance).SavePlaylist(dto);
            object[] outputs = AllocateOutputs();
            return new ValueTask<(object, object[])>((result, outputs));
        }

        /// <summary>
        /// One slot, index 0.
        /// </summary>
        public object[] AllocateInputs() { return new object[1]; }

        private object[] AllocateOutputs() { return global::System.Array.Empty<object>(); }

        internal static void RegisterOperationInvoker()
        {
            // Registers SavePlaylist with a one-parameter key matching the single slot read in
            // InvokeAsync.
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IPlaylistService.SavePlaylist(string)", new PlaylistSaveInvoker());
        }
    }
}
