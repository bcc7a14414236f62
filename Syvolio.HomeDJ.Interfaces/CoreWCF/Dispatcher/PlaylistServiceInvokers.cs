/*
 * Adapts each operation of the two playlist service contracts to CoreWCF's IOperationInvoker, so
 * the dispatcher can call it with an untyped argument array. Each operation has one sealed invoker
 * class. Its InvokeAsync unpacks the inputs slot by slot, turning a null slot into the parameter
 * type's default and casting the rest. It then calls the matching method on the service instance,
 * cast to IPlaylistService or IPlaylistSyncService. AllocateInputs sizes the argument array to the
 * operation's parameter count. AllocateOutputs supplies an empty array, because no contract method
 * has out or ref parameters. A static RegisterOperationInvoker adds one instance under a signature
 * key, and the invokers hold no fields or state between calls.
 */
namespace CoreWCF.Dispatcher
{
    /// <summary>
    /// Handles the single-argument RenamePlaylist operation; its one slot carries the string that
    /// the contract declares as its only parameter, authorization.
    /// </summary>
    internal sealed class RenamePlaylistInvoker : global::CoreWCF.Dispatcher.IOperationInvoker
    {
        /// <summary>
        /// Reads the argument array, calls the service synchronously and wraps the return value and
        /// the outputs array in an already-completed ValueTask. Nothing is awaited, so an exception
        /// from the service method is thrown directly out of this call instead of being stored in
        /// the returned task.
        /// </summary>
        public global::System.Threading.Tasks.ValueTask<global::System.ValueTuple<object?, object?[]?>> InvokeAsync(object? instance, object?[]? inputs)
        {
            // A null slot becomes default(string), which is null. The null-forgiving operator only
            // silences nullable warnings, so a null string still reaches the service unchanged.
            // The ! on inputs means a null array throws NullReferenceException at the index.
            string? param_dto = inputs![0] == null ? default(global::System.String) : (global::System.String)inputs[0]!;
            // The cast throws InvalidCastException if the instance does not implement
            // IPlaylistService, and a null instance throws NullReferenceException at the call.
            var result = ((global::Syvolio.HomeDJ.Interfaces.IPlaylistService)instance!).RenamePlaylist(param_dto!);
            var outputs = AllocateOutputs();
            // The tuple pairs the string result, held as object, with the outputs array. Building
            // the ValueTask straight from the tuple gives a completed task without allocating a
            // Task object.
            return new global::System.Threading.Tasks.ValueTask<global::System.ValueTuple<object?, object?[]?>>((result, outputs));
        }

        /// <summary>
        /// Returns a one-slot array to match the single parameter; InvokeAsync reads index 0, so a
        /// zero-length array would make it throw IndexOutOfRangeException.
        /// </summary>
        public object[] AllocateInputs()
        {
            return new object[1];
        }

        /// <summary>
        /// Array.Empty&lt;object&gt;() hands back one cached zero-length array, so every call
        /// returns the same instance without allocating.
        /// </summary>
        private object[] AllocateOutputs()
        {
            return global::System.Array.Empty<object>();
        }

        /// <summary>
        /// Registers a new instance through CoreWCF's DispatchOperationRuntimeHelpers under a key
        /// that spells out the contract interface, the method name and the parameter types in
        /// declaration order.
        /// </summary>
        internal static void RegisterOperationInvoker()
        {
            global::CoreWCF.Dispatcher.DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IPlaylistService.RenamePlaylist(string)", new global::CoreWCF.Dispatcher.RenamePlaylistInvoker());
        }
    }
    /// <summary>
    /// Handles IPlaylistService.DeletePlaylist, which shares its name with
    /// IPlaylistSyncService.DeletePlaylist; the two have separate invoker classes and separate
    /// registration keys.
    /// </summary>
    internal sealed class DeletePlaylistInvoker : global::CoreWCF.Dispatcher.IOperationInvoker
    {
        public global::System.Threading.Tasks.ValueTask<global::System.ValueTuple<object?, object?[]?>> InvokeAsync(object? instance, object?[]? inputs)
        {
            // Same one-slot unpacking as RenamePlaylist: a missing value reaches the service as a
            // null string, not an empty one.
            string? param_dto = inputs![0] == null ? default(global::System.String) : (global::System.String)inputs[0]!;
            var result = ((global::Syvolio.HomeDJ.Interfaces.IPlaylistService)instance!).DeletePlaylist(param_dto!);
            var outputs = AllocateOutputs();
            return new global::System.Threading.Tasks.ValueTask<global::System.ValueTuple<object?, object?[]?>>((result, outputs));
        }

        public object[] AllocateInputs()
        {
            return new object[1];
        }

        private object[] AllocateOutputs()
        {
            return global::System.Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker()
        {
            // This key ends in DeletePlaylist(string), while the sync contract's key ends in
            // DeletePlaylist(System.Guid, string) and carries a different interface prefix, so the
            // two keys differ.
            global::CoreWCF.Dispatcher.DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IPlaylistService.DeletePlaylist(string)", new global::CoreWCF.Dispatcher.DeletePlaylistInvoker());
        }
    }
    /// <summary>
    /// Unpacks eight slots for GetList, the widest operation here, mixing string, int, enum, long
    /// and bool parameters.
    /// </summary>
    internal sealed class GetListInvoker : global::CoreWCF.Dispatcher.IOperationInvoker
    {
        public global::System.Threading.Tasks.ValueTask<global::System.ValueTuple<object?, object?[]?>> InvokeAsync(object? instance, object?[]? inputs)
        {
            // Arguments are passed by position, so inputs[i] always feeds the (i+1)th parameter of
            // GetList as the interface declares it. For example, inputs[1] goes to the second
            // parameter, which the interface declares as takenumber. Slot order must therefore
            // follow the interface declaration.
            string? param_token = inputs![0] == null ? default(global::System.String) : (global::System.String)inputs[0]!;
            // A null slot becomes 0. A non-null slot is unboxed, which succeeds only if it holds a
            // boxed int exactly, so a boxed long such as 5L throws InvalidCastException.
            int param_type = inputs[1] == null ? default(global::System.Int32) : (global::System.Int32)inputs[1]!;
            int param_offset = inputs[2] == null ? default(global::System.Int32) : (global::System.Int32)inputs[2]!;
            int param_limit = inputs[3] == null ? default(global::System.Int32) : (global::System.Int32)inputs[3]!;
            // A null slot yields the enum's zero value, which GetList receives just as if the
            // caller had sent it.
            global::Syvolio.HomeDJ.ServiceModel.Mobile.OrderByEnum param_orderBy = inputs[4] == null ? default(global::Syvolio.HomeDJ.ServiceModel.Mobile.OrderByEnum) : (global::Syvolio.HomeDJ.ServiceModel.Mobile.OrderByEnum)inputs[4]!;
            string? param_search = inputs[5] == null ? default(global::System.String) : (global::System.String)inputs[5]!;
            // This slot must hold a boxed long. A boxed int such as 42 fails the unbox with
            // InvalidCastException, while null becomes 0L.
            long param_playlistId = inputs[6] == null ? default(global::System.Int64) : (global::System.Int64)inputs[6]!;
            // A null slot becomes false, so by the time GetList runs an omitted flag looks the
            // same as an explicit false.
            bool param_favOnly = inputs[7] == null ? default(global::System.Boolean) : (global::System.Boolean)inputs[7]!;
            // Both strings may be null here; the ! only suppresses compiler warnings and does not
            // check for null.
            var result = ((global::Syvolio.HomeDJ.Interfaces.IPlaylistService)instance!).GetList(param_token!, param_type, param_offset, param_limit, param_orderBy, param_search!, param_playlistId, param_favOnly);
            var outputs = AllocateOutputs();
            return new global::System.Threading.Tasks.ValueTask<global::System.ValueTuple<object?, object?[]?>>((result, outputs));
        }

        public object[] AllocateInputs()
        {
            // Eight slots, indices 0 to 7, one per GetList parameter. InvokeAsync reads all of
            // them, so a smaller array throws IndexOutOfRangeException at the first missing index.
            return new object[8];
        }

        private object[] AllocateOutputs()
        {
            return global::System.Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker()
        {
            // Primitive types appear as C# keywords and other types by their namespace-qualified
            // name, here Syvolio.HomeDJ.ServiceModel.Mobile.OrderByEnum. Every key in this file
            // uses that same form.
            global::CoreWCF.Dispatcher.DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IPlaylistService.GetList(string, int, int, int, Syvolio.HomeDJ.ServiceModel.Mobile.OrderByEnum, string, long, bool)", new global::CoreWCF.Dispatcher.GetListInvoker());
        }
    }
    /// <summary>
    /// Unpacks six slots for GetQueue, including a Guid at index 2.
    /// </summary>
    internal sealed class GetQueueInvoker : global::CoreWCF.Dispatcher.IOperationInvoker
    {
        public global::System.Threading.Tasks.ValueTask<global::System.ValueTuple<object?, object?[]?>> InvokeAsync(object? instance, object?[]? inputs)
        {
            string? param_token = inputs![0] == null ? default(global::System.String) : (global::System.String)inputs[0]!;
            string? param_deviceId = inputs[1] == null ? default(global::System.String) : (global::System.String)inputs[1]!;
            // A null slot yields default(Guid). Otherwise the slot must hold a boxed Guid, so a
            // Guid supplied in string form fails the unbox with InvalidCastException.
            global::System.Guid param_requestId = inputs[2] == null ? default(global::System.Guid) : (global::System.Guid)inputs[2]!;
            int param_offset = inputs[3] == null ? default(global::System.Int32) : (global::System.Int32)inputs[3]!;
            int param_limit = inputs[4] == null ? default(global::System.Int32) : (global::System.Int32)inputs[4]!;
            // Index 5 is the last slot and reaches GetQueue as its final bool parameter, declared
            // in the interface as reloadQueue.
            bool param_shuffle = inputs[5] == null ? default(global::System.Boolean) : (global::System.Boolean)inputs[5]!;
            var result = ((global::Syvolio.HomeDJ.Interfaces.IPlaylistService)instance!).GetQueue(param_token!, param_deviceId!, param_requestId, param_offset, param_limit, param_shuffle);
            var outputs = AllocateOutputs();
            return new global::System.Threading.Tasks.ValueTask<global::System.ValueTuple<object?, object?[]?>>((result, outputs));
        }

        public object[] AllocateInputs()
        {
            // Six slots for indices 0 to 5, matching the six reads in InvokeAsync.
            return new object[6];
        }

        private object[] AllocateOutputs()
        {
            return global::System.Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker()
        {
            // The key lists System.Guid in third place, matching the Guid read from index 2.
            global::CoreWCF.Dispatcher.DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IPlaylistService.GetQueue(string, string, System.Guid, int, int, bool)", new global::CoreWCF.Dispatcher.GetQueueInvoker());
        }
    }
    /// <summary>
    /// Unpacks five slots for GetItems; index 1 is unboxed as long, as in GetList and
    /// UpdatePlayCount.
    /// </summary>
    internal sealed class GetItemsInvoker : global::CoreWCF.Dispatcher.IOperationInvoker
    {
        public global::System.Threading.Tasks.ValueTask<global::System.ValueTuple<object?, object?[]?>> InvokeAsync(object? instance, object?[]? inputs)
        {
            string? param_token = inputs![0] == null ? default(global::System.String) : (global::System.String)inputs[0]!;
            // Worked case: a slot holding (object)7L yields 7, a slot holding (object)7 (an int)
            // throws InvalidCastException, and null yields 0.
            long param_playlistId = inputs[1] == null ? default(global::System.Int64) : (global::System.Int64)inputs[1]!;
            int param_offset = inputs[2] == null ? default(global::System.Int32) : (global::System.Int32)inputs[2]!;
            int param_limit = inputs[3] == null ? default(global::System.Int32) : (global::System.Int32)inputs[3]!;
            // The flag at index 4 is passed as the last GetItems parameter, so a null slot sends
            // false.
            bool param_favOnly = inputs[4] == null ? default(global::System.Boolean) : (global::System.Boolean)inputs[4]!;
            var result = ((global::Syvolio.HomeDJ.Interfaces.IPlaylistService)instance!).GetItems(param_token!, param_playlistId, param_offset, param_limit, param_favOnly);
            var outputs = AllocateOutputs();
            return new global::System.Threading.Tasks.ValueTask<global::System.ValueTuple<object?, object?[]?>>((result, outputs));
        }

        public object[] AllocateInputs()
        {
            // Five slots, indices 0 to 4, one per GetItems parameter.
            return new object[5];
        }

        private object[] AllocateOutputs()
        {
            return global::System.Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker()
        {
            global::CoreWCF.Dispatcher.DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IPlaylistService.GetItems(string, long, int, int, bool)", new global::CoreWCF.Dispatcher.GetItemsInvoker());
        }
    }
    /// <summary>
    /// CreateQueueByAlbum, CreateQueueByArtist, CreateQueueByGenre and CreateQueueByFolder share
    /// one five-slot layout: string, string, int, Guid, string. Their invokers unpack it the same
    /// way and differ only in the method called and the registration key.
    /// </summary>
    internal sealed class CreateQueueByAlbumInvoker : global::CoreWCF.Dispatcher.IOperationInvoker
    {
        public global::System.Threading.Tasks.ValueTask<global::System.ValueTuple<object?, object?[]?>> InvokeAsync(object? instance, object?[]? inputs)
        {
            string? param_token = inputs![0] == null ? default(global::System.String) : (global::System.String)inputs[0]!;
            string? param_deviceId = inputs[1] == null ? default(global::System.String) : (global::System.String)inputs[1]!;
            int param_albumId = inputs[2] == null ? default(global::System.Int32) : (global::System.Int32)inputs[2]!;
            // In this layout the Guid sits at index 3, not index 2 as in GetQueue, so slot
            // positions belong to each operation and are not shared across invokers.
            global::System.Guid param_requestId = inputs[3] == null ? default(global::System.Guid) : (global::System.Guid)inputs[3]!;
            string? param_orderBy = inputs[4] == null ? default(global::System.String) : (global::System.String)inputs[4]!;
            // The string result is passed back unchanged as the tuple's first element.
            var result = ((global::Syvolio.HomeDJ.Interfaces.IPlaylistService)instance!).CreateQueueByAlbum(param_token!, param_deviceId!, param_albumId, param_requestId, param_orderBy!);
            var outputs = AllocateOutputs();
            return new global::System.Threading.Tasks.ValueTask<global::System.ValueTuple<object?, object?[]?>>((result, outputs));
        }

        public object[] AllocateInputs()
        {
            // Five slots, indices 0 to 4.
            return new object[5];
        }

        private object[] AllocateOutputs()
        {
            return global::System.Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker()
        {
            // The key's parameter list (string, string, int, System.Guid, string) follows the slot
            // order read above.
            global::CoreWCF.Dispatcher.DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IPlaylistService.CreateQueueByAlbum(string, string, int, System.Guid, string)", new global::CoreWCF.Dispatcher.CreateQueueByAlbumInvoker());
        }
    }
    /// <summary>
    /// Uses the same five-slot layout as CreateQueueByAlbumInvoker and calls CreateQueueByArtist
    /// instead.
    /// </summary>
    internal sealed class CreateQueueByArtistInvoker : global::CoreWCF.Dispatcher.IOperationInvoker
    {
        public global::System.Threading.Tasks.ValueTask<global::System.ValueTuple<object?, object?[]?>> InvokeAsync(object? instance, object?[]? inputs)
        {
            string? param_token = inputs![0] == null ? default(global::System.String) : (global::System.String)inputs[0]!;
            string? param_deviceId = inputs[1] == null ? default(global::System.String) : (global::System.String)inputs[1]!;
            // The int slot is unboxed strictly: a boxed short or long fails with
            // InvalidCastException, and null becomes 0.
            int param_artistId = inputs[2] == null ? default(global::System.Int32) : (global::System.Int32)inputs[2]!;
            global::System.Guid param_requestId = inputs[3] == null ? default(global::System.Guid) : (global::System.Guid)inputs[3]!;
            string? param_orderBy = inputs[4] == null ? default(global::System.String) : (global::System.String)inputs[4]!;
            var result = ((global::Syvolio.HomeDJ.Interfaces.IPlaylistService)instance!).CreateQueueByArtist(param_token!, param_deviceId!, param_artistId, param_requestId, param_orderBy!);
            var outputs = AllocateOutputs();
            return new global::System.Threading.Tasks.ValueTask<global::System.ValueTuple<object?, object?[]?>>((result, outputs));
        }

        public object[] AllocateInputs()
        {
            return new object[5];
        }

        private object[] AllocateOutputs()
        {
            return global::System.Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker()
        {
            global::CoreWCF.Dispatcher.DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IPlaylistService.CreateQueueByArtist(string, string, int, System.Guid, string)", new global::CoreWCF.Dispatcher.CreateQueueByArtistInvoker());
        }
    }
    /// <summary>
    /// Uses the same five-slot layout as the other CreateQueueBy invokers and calls
    /// CreateQueueByGenre.
    /// </summary>
    internal sealed class CreateQueueByGenreInvoker : global::CoreWCF.Dispatcher.IOperationInvoker
    {
        public global::System.Threading.Tasks.ValueTask<global::System.ValueTuple<object?, object?[]?>> InvokeAsync(object? instance, object?[]? inputs)
        {
            string? param_token = inputs![0] == null ? default(global::System.String) : (global::System.String)inputs[0]!;
            string? param_deviceId = inputs[1] == null ? default(global::System.String) : (global::System.String)inputs[1]!;
            int param_genreId = inputs[2] == null ? default(global::System.Int32) : (global::System.Int32)inputs[2]!;
            global::System.Guid param_requestId = inputs[3] == null ? default(global::System.Guid) : (global::System.Guid)inputs[3]!;
            // A null last slot reaches CreateQueueByGenre as a null string.
            string? param_orderBy = inputs[4] == null ? default(global::System.String) : (global::System.String)inputs[4]!;
            var result = ((global::Syvolio.HomeDJ.Interfaces.IPlaylistService)instance!).CreateQueueByGenre(param_token!, param_deviceId!, param_genreId, param_requestId, param_orderBy!);
            var outputs = AllocateOutputs();
            return new global::System.Threading.Tasks.ValueTask<global::System.ValueTuple<object?, object?[]?>>((result, outputs));
        }

        public object[] AllocateInputs()
        {
            return new object[5];
        }

        private object[] AllocateOutputs()
        {
            return global::System.Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker()
        {
            global::CoreWCF.Dispatcher.DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IPlaylistService.CreateQueueByGenre(string, string, int, System.Guid, string)", new global::CoreWCF.Dispatcher.CreateQueueByGenreInvoker());
        }
    }
    /// <summary>
    /// Uses the same five-slot layout as the other CreateQueueBy invokers and calls
    /// CreateQueueByFolder.
    /// </summary>
    internal sealed class CreateQueueByFolderInvoker : global::CoreWCF.Dispatcher.IOperationInvoker
    {
        public global::System.Threading.Tasks.ValueTask<global::System.ValueTuple<object?, object?[]?>> InvokeAsync(object? instance, object?[]? inputs)
        {
            string? param_token = inputs![0] == null ? default(global::System.String) : (global::System.String)inputs[0]!;
            string? param_deviceId = inputs[1] == null ? default(global::System.String) : (global::System.String)inputs[1]!;
            // The slot at index 2 is the folder's int; null becomes 0, which is passed on like any
            // other number.
            int param_folderId = inputs[2] == null ? default(global::System.Int32) : (global::System.Int32)inputs[2]!;
            global::System.Guid param_requestId = inputs[3] == null ? default(global::System.Guid) : (global::System.Guid)inputs[3]!;
            string? param_orderBy = inputs[4] == null ? default(global::System.String) : (global::System.String)inputs[4]!;
            var result = ((global::Syvolio.HomeDJ.Interfaces.IPlaylistService)instance!).CreateQueueByFolder(param_token!, param_deviceId!, param_folderId, param_requestId, param_orderBy!);
            var outputs = AllocateOutputs();
            return new global::System.Threading.Tasks.ValueTask<global::System.ValueTuple<object?, object?[]?>>((result, outputs));
        }

        public object[] AllocateInputs()
        {
            return new object[5];
        }

        private object[] AllocateOutputs()
        {
            return global::System.Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker()
        {
            global::CoreWCF.Dispatcher.DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IPlaylistService.CreateQueueByFolder(string, string, int, System.Guid, string)", new global::CoreWCF.Dispatcher.CreateQueueByFolderInvoker());
        }
    }
    /// <summary>
    /// Unpacks three slots, two strings and a Guid, for CreateQueueAll; unlike the CreateQueueBy
    /// operations it has no int and no trailing string.
    /// </summary>
    internal sealed class CreateQueueAllInvoker : global::CoreWCF.Dispatcher.IOperationInvoker
    {
        public global::System.Threading.Tasks.ValueTask<global::System.ValueTuple<object?, object?[]?>> InvokeAsync(object? instance, object?[]? inputs)
        {
            string? param_token = inputs![0] == null ? default(global::System.String) : (global::System.String)inputs[0]!;
            string? param_deviceId = inputs[1] == null ? default(global::System.String) : (global::System.String)inputs[1]!;
            // The Guid here sits at index 2, the last slot, so it is the third argument to
            // CreateQueueAll.
            global::System.Guid param_requestId = inputs[2] == null ? default(global::System.Guid) : (global::System.Guid)inputs[2]!;
            var result = ((global::Syvolio.HomeDJ.Interfaces.IPlaylistService)instance!).CreateQueueAll(param_token!, param_deviceId!, param_requestId);
            var outputs = AllocateOutputs();
            return new global::System.Threading.Tasks.ValueTask<global::System.ValueTuple<object?, object?[]?>>((result, outputs));
        }

        public object[] AllocateInputs()
        {
            // Three slots, indices 0 to 2.
            return new object[3];
        }

        private object[] AllocateOutputs()
        {
            return global::System.Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker()
        {
            global::CoreWCF.Dispatcher.DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IPlaylistService.CreateQueueAll(string, string, System.Guid)", new global::CoreWCF.Dispatcher.CreateQueueAllInvoker());
        }
    }
    /// <summary>
    /// Unpacks three slots, a string, a long and a string, for IPlaylistService.UpdatePlayCount.
    /// </summary>
    internal sealed class UpdatePlayCountInvoker2 : global::CoreWCF.Dispatcher.IOperationInvoker
    {
        public global::System.Threading.Tasks.ValueTask<global::System.ValueTuple<object?, object?[]?>> InvokeAsync(object? instance, object?[]? inputs)
        {
            string? param_token = inputs![0] == null ? default(global::System.String) : (global::System.String)inputs[0]!;
            // Index 1 is unboxed as long and passed as the second parameter, which the interface
            // declares as songId.
            long param_playlistId = inputs[1] == null ? default(global::System.Int64) : (global::System.Int64)inputs[1]!;
            string? param_name = inputs[2] == null ? default(global::System.String) : (global::System.String)inputs[2]!;
            var result = ((global::Syvolio.HomeDJ.Interfaces.IPlaylistService)instance!).UpdatePlayCount(param_token!, param_playlistId, param_name!);
            var outputs = AllocateOutputs();
            return new global::System.Threading.Tasks.ValueTask<global::System.ValueTuple<object?, object?[]?>>((result, outputs));
        }

        public object[] AllocateInputs()
        {
            return new object[3];
        }

        private object[] AllocateOutputs()
        {
            return global::System.Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker()
        {
            // The key names UpdatePlayCount(string, long, string); the invoker's class name does
            // not appear in the key.
            global::CoreWCF.Dispatcher.DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IPlaylistService.UpdatePlayCount(string, long, string)", new global::CoreWCF.Dispatcher.UpdatePlayCountInvoker2());
        }
    }
    /// <summary>
    /// From here on the IPlaylistService operations take a single request object instead of loose
    /// parameters, so each invoker unpacks exactly one slot.
    /// </summary>
    internal sealed class PlaylistSyncStartedInvoker : global::CoreWCF.Dispatcher.IOperationInvoker
    {
        public global::System.Threading.Tasks.ValueTask<global::System.ValueTuple<object?, object?[]?>> InvokeAsync(object? instance, object?[]? inputs)
        {
            // For a reference type the cast is a checked conversion: a null slot gives null, and
            // an object of any other type throws InvalidCastException.
            global::Syvolio.HomeDJ.ServiceModel.Mobile.PlaylistSyncStartRequest? param_request = inputs![0] == null ? default(global::Syvolio.HomeDJ.ServiceModel.Mobile.PlaylistSyncStartRequest) : (global::Syvolio.HomeDJ.ServiceModel.Mobile.PlaylistSyncStartRequest)inputs[0]!;
            // A null request is forwarded as null; this invoker does no null check of its own.
            var result = ((global::Syvolio.HomeDJ.Interfaces.IPlaylistService)instance!).PlaylistSyncStarted(param_request!);
            var outputs = AllocateOutputs();
            return new global::System.Threading.Tasks.ValueTask<global::System.ValueTuple<object?, object?[]?>>((result, outputs));
        }

        public object[] AllocateInputs()
        {
            return new object[1];
        }

        private object[] AllocateOutputs()
        {
            return global::System.Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker()
        {
            global::CoreWCF.Dispatcher.DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IPlaylistService.PlaylistSyncStarted(Syvolio.HomeDJ.ServiceModel.Mobile.PlaylistSyncStartRequest)", new global::CoreWCF.Dispatcher.PlaylistSyncStartedInvoker());
        }
    }
    /// <summary>
    /// Forwards one PlaylistHeaderRequest slot to SavePlaylistHeader; the string result becomes the
    /// tuple's first element.
    /// </summary>
    internal sealed class SavePlaylistHeaderInvoker : global::CoreWCF.Dispatcher.IOperationInvoker
    {
        public global::System.Threading.Tasks.ValueTask<global::System.ValueTuple<object?, object?[]?>> InvokeAsync(object? instance, object?[]? inputs)
        {
            // Same rule as the other request slots: null passes through, and an object of another
            // type throws InvalidCastException.
            global::Syvolio.HomeDJ.ServiceModel.Mobile.PlaylistHeaderRequest? param_request = inputs![0] == null ? default(global::Syvolio.HomeDJ.ServiceModel.Mobile.PlaylistHeaderRequest) : (global::Syvolio.HomeDJ.ServiceModel.Mobile.PlaylistHeaderRequest)inputs[0]!;
            var result = ((global::Syvolio.HomeDJ.Interfaces.IPlaylistService)instance!).SavePlaylistHeader(param_request!);
            var outputs = AllocateOutputs();
            return new global::System.Threading.Tasks.ValueTask<global::System.ValueTuple<object?, object?[]?>>((result, outputs));
        }

        public object[] AllocateInputs()
        {
            return new object[1];
        }

        private object[] AllocateOutputs()
        {
            return global::System.Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker()
        {
            global::CoreWCF.Dispatcher.DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IPlaylistService.SavePlaylistHeader(Syvolio.HomeDJ.ServiceModel.Mobile.PlaylistHeaderRequest)", new global::CoreWCF.Dispatcher.SavePlaylistHeaderInvoker());
        }
    }
    /// <summary>
    /// Forwards one PlaylistDetailRequest slot to AddPlaylistDetails, following the same
    /// single-request pattern.
    /// </summary>
    internal sealed class AddPlaylistDetailsInvoker : global::CoreWCF.Dispatcher.IOperationInvoker
    {
        public global::System.Threading.Tasks.ValueTask<global::System.ValueTuple<object?, object?[]?>> InvokeAsync(object? instance, object?[]? inputs)
        {
            global::Syvolio.HomeDJ.ServiceModel.Mobile.PlaylistDetailRequest? param_request = inputs![0] == null ? default(global::Syvolio.HomeDJ.ServiceModel.Mobile.PlaylistDetailRequest) : (global::Syvolio.HomeDJ.ServiceModel.Mobile.PlaylistDetailRequest)inputs[0]!;
            var result = ((global::Syvolio.HomeDJ.Interfaces.IPlaylistService)instance!).AddPlaylistDetails(param_request!);
            var outputs = AllocateOutputs();
            return new global::System.Threading.Tasks.ValueTask<global::System.ValueTuple<object?, object?[]?>>((result, outputs));
        }

        public object[] AllocateInputs()
        {
            return new object[1];
        }

        private object[] AllocateOutputs()
        {
            return global::System.Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker()
        {
            global::CoreWCF.Dispatcher.DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IPlaylistService.AddPlaylistDetails(Syvolio.HomeDJ.ServiceModel.Mobile.PlaylistDetailRequest)", new global::CoreWCF.Dispatcher.AddPlaylistDetailsInvoker());
        }
    }
    /// <summary>
    /// CommitPlaylist returns a CommitPlaylistResponse rather than a string; it goes into the tuple
    /// as object without conversion.
    /// </summary>
    internal sealed class CommitPlaylistInvoker : global::CoreWCF.Dispatcher.IOperationInvoker
    {
        public global::System.Threading.Tasks.ValueTask<global::System.ValueTuple<object?, object?[]?>> InvokeAsync(object? instance, object?[]? inputs)
        {
            global::Syvolio.HomeDJ.ServiceModel.Mobile.CommitPlaylistRequest? param_request = inputs![0] == null ? default(global::Syvolio.HomeDJ.ServiceModel.Mobile.CommitPlaylistRequest) : (global::Syvolio.HomeDJ.ServiceModel.Mobile.CommitPlaylistRequest)inputs[0]!;
            var result = ((global::Syvolio.HomeDJ.Interfaces.IPlaylistService)instance!).CommitPlaylist(param_request!);
            var outputs = AllocateOutputs();
            return new global::System.Threading.Tasks.ValueTask<global::System.ValueTuple<object?, object?[]?>>((result, outputs));
        }

        public object[] AllocateInputs()
        {
            return new object[1];
        }

        private object[] AllocateOutputs()
        {
            return global::System.Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker()
        {
            global::CoreWCF.Dispatcher.DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IPlaylistService.CommitPlaylist(Syvolio.HomeDJ.ServiceModel.Mobile.CommitPlaylistRequest)", new global::CoreWCF.Dispatcher.CommitPlaylistInvoker());
        }
    }
    /// <summary>
    /// Forwards one PlaylistDatesRequest slot to GetDates, whose PlaylistDatesResponse is returned
    /// as the tuple's object.
    /// </summary>
    internal sealed class GetDatesInvoker : global::CoreWCF.Dispatcher.IOperationInvoker
    {
        public global::System.Threading.Tasks.ValueTask<global::System.ValueTuple<object?, object?[]?>> InvokeAsync(object? instance, object?[]? inputs)
        {
            global::Syvolio.HomeDJ.ServiceModel.Mobile.PlaylistDatesRequest? param_request = inputs![0] == null ? default(global::Syvolio.HomeDJ.ServiceModel.Mobile.PlaylistDatesRequest) : (global::Syvolio.HomeDJ.ServiceModel.Mobile.PlaylistDatesRequest)inputs[0]!;
            var result = ((global::Syvolio.HomeDJ.Interfaces.IPlaylistService)instance!).GetDates(param_request!);
            var outputs = AllocateOutputs();
            return new global::System.Threading.Tasks.ValueTask<global::System.ValueTuple<object?, object?[]?>>((result, outputs));
        }

        public object[] AllocateInputs()
        {
            return new object[1];
        }

        private object[] AllocateOutputs()
        {
            return global::System.Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker()
        {
            global::CoreWCF.Dispatcher.DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IPlaylistService.GetDates(Syvolio.HomeDJ.ServiceModel.Mobile.PlaylistDatesRequest)", new global::CoreWCF.Dispatcher.GetDatesInvoker());
        }
    }
    /// <summary>
    /// GetHeader and DeleteServerPlaylist both take a PlaylistRequest, so their invokers differ
    /// only in the method called, the return type and the key.
    /// </summary>
    internal sealed class GetHeaderInvoker : global::CoreWCF.Dispatcher.IOperationInvoker
    {
        public global::System.Threading.Tasks.ValueTask<global::System.ValueTuple<object?, object?[]?>> InvokeAsync(object? instance, object?[]? inputs)
        {
            global::Syvolio.HomeDJ.ServiceModel.Mobile.PlaylistRequest? param_request = inputs![0] == null ? default(global::Syvolio.HomeDJ.ServiceModel.Mobile.PlaylistRequest) : (global::Syvolio.HomeDJ.ServiceModel.Mobile.PlaylistRequest)inputs[0]!;
            var result = ((global::Syvolio.HomeDJ.Interfaces.IPlaylistService)instance!).GetHeader(param_request!);
            var outputs = AllocateOutputs();
            return new global::System.Threading.Tasks.ValueTask<global::System.ValueTuple<object?, object?[]?>>((result, outputs));
        }

        public object[] AllocateInputs()
        {
            return new object[1];
        }

        private object[] AllocateOutputs()
        {
            return global::System.Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker()
        {
            global::CoreWCF.Dispatcher.DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IPlaylistService.GetHeader(Syvolio.HomeDJ.ServiceModel.Mobile.PlaylistRequest)", new global::CoreWCF.Dispatcher.GetHeaderInvoker());
        }
    }
    /// <summary>
    /// Forwards one PlaylistRequest slot to DeleteServerPlaylist and returns its string result.
    /// </summary>
    internal sealed class DeleteServerPlaylistInvoker : global::CoreWCF.Dispatcher.IOperationInvoker
    {
        public global::System.Threading.Tasks.ValueTask<global::System.ValueTuple<object?, object?[]?>> InvokeAsync(object? instance, object?[]? inputs)
        {
            global::Syvolio.HomeDJ.ServiceModel.Mobile.PlaylistRequest? param_request = inputs![0] == null ? default(global::Syvolio.HomeDJ.ServiceModel.Mobile.PlaylistRequest) : (global::Syvolio.HomeDJ.ServiceModel.Mobile.PlaylistRequest)inputs[0]!;
            var result = ((global::Syvolio.HomeDJ.Interfaces.IPlaylistService)instance!).DeleteServerPlaylist(param_request!);
            var outputs = AllocateOutputs();
            return new global::System.Threading.Tasks.ValueTask<global::System.ValueTuple<object?, object?[]?>>((result, outputs));
        }

        public object[] AllocateInputs()
        {
            return new object[1];
        }

        private object[] AllocateOutputs()
        {
            return global::System.Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker()
        {
            global::CoreWCF.Dispatcher.DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IPlaylistService.DeleteServerPlaylist(Syvolio.HomeDJ.ServiceModel.Mobile.PlaylistRequest)", new global::CoreWCF.Dispatcher.DeleteServerPlaylistInvoker());
        }
    }
    /// <summary>
    /// Forwards one PlaylistUpdateStatusRequest slot to UpdateStatus.
    /// </summary>
    internal sealed class UpdateStatusInvoker : global::CoreWCF.Dispatcher.IOperationInvoker
    {
        public global::System.Threading.Tasks.ValueTask<global::System.ValueTuple<object?, object?[]?>> InvokeAsync(object? instance, object?[]? inputs)
        {
            global::Syvolio.HomeDJ.ServiceModel.Mobile.PlaylistUpdateStatusRequest? param_request = inputs![0] == null ? default(global::Syvolio.HomeDJ.ServiceModel.Mobile.PlaylistUpdateStatusRequest) : (global::Syvolio.HomeDJ.ServiceModel.Mobile.PlaylistUpdateStatusRequest)inputs[0]!;
            var result = ((global::Syvolio.HomeDJ.Interfaces.IPlaylistService)instance!).UpdateStatus(param_request!);
            var outputs = AllocateOutputs();
            return new global::System.Threading.Tasks.ValueTask<global::System.ValueTuple<object?, object?[]?>>((result, outputs));
        }

        public object[] AllocateInputs()
        {
            return new object[1];
        }

        private object[] AllocateOutputs()
        {
            return global::System.Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker()
        {
            global::CoreWCF.Dispatcher.DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IPlaylistService.UpdateStatus(Syvolio.HomeDJ.ServiceModel.Mobile.PlaylistUpdateStatusRequest)", new global::CoreWCF.Dispatcher.UpdateStatusInvoker());
        }
    }
    /// <summary>
    /// This invoker and the three after it cast the instance to IPlaylistSyncService instead, so
    /// the service object must implement that interface for these four operations.
    /// </summary>
    internal sealed class GetServerSyncHeadersInvoker : global::CoreWCF.Dispatcher.IOperationInvoker
    {
        public global::System.Threading.Tasks.ValueTask<global::System.ValueTuple<object?, object?[]?>> InvokeAsync(object? instance, object?[]? inputs)
        {
            // The first slot is unboxed as a Guid, a value type, so it needs no null-forgiving
            // operator when passed. It becomes the parameter declared as deviceId.
            global::System.Guid param_token = inputs![0] == null ? default(global::System.Guid) : (global::System.Guid)inputs[0]!;
            string? param_key = inputs[1] == null ? default(global::System.String) : (global::System.String)inputs[1]!;
            var result = ((global::Syvolio.HomeDJ.Interfaces.IPlaylistSyncService)instance!).GetServerSyncHeaders(param_token, param_key!);
            var outputs = AllocateOutputs();
            // The array from GetServerSyncHeaders is stored in the tuple as a single object;
            // outputs stays empty.
            return new global::System.Threading.Tasks.ValueTask<global::System.ValueTuple<object?, object?[]?>>((result, outputs));
        }

        public object[] AllocateInputs()
        {
            return new object[2];
        }

        private object[] AllocateOutputs()
        {
            return global::System.Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker()
        {
            global::CoreWCF.Dispatcher.DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IPlaylistSyncService.GetServerSyncHeaders(System.Guid, string)", new global::CoreWCF.Dispatcher.GetServerSyncHeadersInvoker());
        }
    }
    /// <summary>
    /// Forwards one PlaylistSyncRecord slot to UploadPlaylist; its bool result is boxed when placed
    /// in the tuple's object slot.
    /// </summary>
    internal sealed class UploadPlaylistInvoker : global::CoreWCF.Dispatcher.IOperationInvoker
    {
        public global::System.Threading.Tasks.ValueTask<global::System.ValueTuple<object?, object?[]?>> InvokeAsync(object? instance, object?[]? inputs)
        {
            // PlaylistSyncRecord comes from the Syvolio.HomeDJ.Interfaces namespace, not from
            // ServiceModel.Mobile like the other request types.
            global::Syvolio.HomeDJ.Interfaces.PlaylistSyncRecord? param_playlist = inputs![0] == null ? default(global::Syvolio.HomeDJ.Interfaces.PlaylistSyncRecord) : (global::Syvolio.HomeDJ.Interfaces.PlaylistSyncRecord)inputs[0]!;
            var result = ((global::Syvolio.HomeDJ.Interfaces.IPlaylistSyncService)instance!).UploadPlaylist(param_playlist!);
            var outputs = AllocateOutputs();
            return new global::System.Threading.Tasks.ValueTask<global::System.ValueTuple<object?, object?[]?>>((result, outputs));
        }

        public object[] AllocateInputs()
        {
            return new object[1];
        }

        private object[] AllocateOutputs()
        {
            return global::System.Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker()
        {
            global::CoreWCF.Dispatcher.DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IPlaylistSyncService.UploadPlaylist(Syvolio.HomeDJ.Interfaces.PlaylistSyncRecord)", new global::CoreWCF.Dispatcher.UploadPlaylistInvoker());
        }
    }
    /// <summary>
    /// Unpacks a Guid, a string and a bool for LoadPlaylist.
    /// </summary>
    internal sealed class LoadPlaylistInvoker : global::CoreWCF.Dispatcher.IOperationInvoker
    {
        public global::System.Threading.Tasks.ValueTask<global::System.ValueTuple<object?, object?[]?>> InvokeAsync(object? instance, object?[]? inputs)
        {
            global::System.Guid param_token = inputs![0] == null ? default(global::System.Guid) : (global::System.Guid)inputs[0]!;
            string? param_key = inputs[1] == null ? default(global::System.String) : (global::System.String)inputs[1]!;
            // A null third slot becomes false, so LoadPlaylist runs with that parameter false when
            // no value was sent.
            bool param_headerOnly = inputs[2] == null ? default(global::System.Boolean) : (global::System.Boolean)inputs[2]!;
            var result = ((global::Syvolio.HomeDJ.Interfaces.IPlaylistSyncService)instance!).LoadPlaylist(param_token, param_key!, param_headerOnly);
            var outputs = AllocateOutputs();
            return new global::System.Threading.Tasks.ValueTask<global::System.ValueTuple<object?, object?[]?>>((result, outputs));
        }

        public object[] AllocateInputs()
        {
            return new object[3];
        }

        private object[] AllocateOutputs()
        {
            return global::System.Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker()
        {
            global::CoreWCF.Dispatcher.DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IPlaylistSyncService.LoadPlaylist(System.Guid, string, bool)", new global::CoreWCF.Dispatcher.LoadPlaylistInvoker());
        }
    }
    /// <summary>
    /// Cannot reuse the name DeletePlaylistInvoker, which already belongs to the IPlaylistService
    /// invoker in this namespace; this one calls IPlaylistSyncService.DeletePlaylist.
    /// </summary>
    internal sealed class DeleteSyncPlaylistInvoker : global::CoreWCF.Dispatcher.IOperationInvoker
    {
        public global::System.Threading.Tasks.ValueTask<global::System.ValueTuple<object?, object?[]?>> InvokeAsync(object? instance, object?[]? inputs)
        {
            global::System.Guid param_token = inputs![0] == null ? default(global::System.Guid) : (global::System.Guid)inputs[0]!;
            string? param_key = inputs[1] == null ? default(global::System.String) : (global::System.String)inputs[1]!;
            // The bool result is boxed into the tuple's first element.
            var result = ((global::Syvolio.HomeDJ.Interfaces.IPlaylistSyncService)instance!).DeletePlaylist(param_token, param_key!);
            var outputs = AllocateOutputs();
            return new global::System.Threading.Tasks.ValueTask<global::System.ValueTuple<object?, object?[]?>>((result, outputs));
        }

        public object[] AllocateInputs()
        {
            return new object[2];
        }

        private object[] AllocateOutputs()
        {
            return global::System.Array.Empty<object>();
        }

        internal static void RegisterOperationInvoker()
        {
            // The key uses the IPlaylistSyncService prefix and the (System.Guid, string) parameter
            // list, so it differs from the IPlaylistService DeletePlaylist key.
            global::CoreWCF.Dispatcher.DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IPlaylistSyncService.DeletePlaylist(System.Guid, string)", new global::CoreWCF.Dispatcher.DeleteSyncPlaylistInvoker());
        }
    }
}
#pragma warning restore
