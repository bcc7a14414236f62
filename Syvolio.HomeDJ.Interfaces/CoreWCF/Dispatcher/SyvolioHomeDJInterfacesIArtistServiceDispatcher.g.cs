using System;
using System.Threading.Tasks;
using CoreWCF.Dispatcher;
using Syvolio.HomeDJ.ServiceModel.Mobile;

namespace CoreWCF.Dispatcher
{
    internal sealed class ArtistLettersByGenreGroupInvoker : IOperationInvoker
    {
        public ValueTask<(object returnValue, object[] outputs)> InvokeAsync(object instance, object[] inputs)
        {
            // Copy inputs from object array.
            string token = inputs[0] == null ? null : (string)inputs[0];
            string startsWith = inputs[1] == null ? null : (string)inputs[1];
            long genreGroupId = inputs[2] == null ? default(long) : (long)inputs[2];
            bool albumArtistOnly = inputs[3] == null ? default(bool) : (bool)inputs[3];

            // Invoke target method and get results.
            LetterResponse result = ((global::Syvolio.HomeDJ.Interfaces.IArtistService)instance).GetLettersByGenreGroup(token, startsWith, genreGroupId, albumArtistOnly);

            // Allocate outputs.
            object[] outputs = AllocateOutputs();

            return new ValueTask<(object, object[])>((result, outputs));
        }
        public object[] AllocateInputs() => new object[4];

        private object[] AllocateOutputs() => Array.Empty<object>();

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IArtistService.GetLettersByGenreGroup(string, string, long, bool)", new ArtistLettersByGenreGroupInvoker());
        }
    }

    internal sealed class ArtistRandomSongInvoker : IOperationInvoker
    {
        public ValueTask<(object returnValue, object[] outputs)> InvokeAsync(object instance, object[] inputs)
        {
            // Copy inputs from object array.
            string token = inputs[0] == null ? null : (string)inputs[0];
            int id = inputs[1] == null ? default(int) : (int)inputs[1];

            // Invoke target method and get results.
            long result = ((global::Syvolio.HomeDJ.Interfaces.IArtistService)instance).GetRandomSong(token, id);

            // Allocate outputs.
            object[] outputs = AllocateOutputs();

            return new ValueTask<(object, object[])>((result, outputs));
        }
        public object[] AllocateInputs() => new object[2];

        private object[] AllocateOutputs() => Array.Empty<object>();

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IArtistService.GetRandomSong(string, int)", new ArtistRandomSongInvoker());
        }
    }

    internal sealed class ArtistRandomSongsInvoker : IOperationInvoker
    {
        public ValueTask<(object returnValue, object[] outputs)> InvokeAsync(object instance, object[] inputs)
        {
            // Copy inputs from object array.
            string token = inputs[0] == null ? null : (string)inputs[0];
            int artistId = inputs[1] == null ? default(int) : (int)inputs[1];
            int count = inputs[2] == null ? default(int) : (int)inputs[2];

            // Invoke target method and get results.
            Syvolio.HomeDJ.Interfaces.RandomTrackInfo[] result = ((global::Syvolio.HomeDJ.Interfaces.IArtistService)instance).GetRandomSongs(token, artistId, count);

            // Allocate outputs.
            object[] outputs = AllocateOutputs();

            return new ValueTask<(object, object[])>((result, outputs));
        }
        public object[] AllocateInputs() => new object[3];

        private object[] AllocateOutputs() => Array.Empty<object>();

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IArtistService.GetRandomSongs(string, int, int)", new ArtistRandomSongsInvoker());
        }
    }

    internal sealed class ArtistSimilarInvoker : IOperationInvoker
    {
        public ValueTask<(object returnValue, object[] outputs)> InvokeAsync(object instance, object[] inputs)
        {
            // Copy inputs from object array.
            string token = inputs[0] == null ? null : (string)inputs[0];
            int artistId = inputs[1] == null ? default(int) : (int)inputs[1];

            // Invoke target method and get results.
            ArtistResponse result = ((global::Syvolio.HomeDJ.Interfaces.IArtistService)instance).GetSimilar(token, artistId);

            // Allocate outputs.
            object[] outputs = AllocateOutputs();

            return new ValueTask<(object, object[])>((result, outputs));
        }
        public object[] AllocateInputs() => new object[2];

        private object[] AllocateOutputs() => Array.Empty<object>();

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IArtistService.GetSimilar(string, int)", new ArtistSimilarInvoker());
        }
    }

}
