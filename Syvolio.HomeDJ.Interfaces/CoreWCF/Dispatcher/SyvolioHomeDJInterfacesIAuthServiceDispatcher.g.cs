using System;
using System.IO;
using System.Threading.Tasks;
using CoreWCF.Dispatcher;
using Syvolio.HomeDJ.ServiceModel;
using Syvolio.HomeDJ.ServiceModel.Mobile;

namespace CoreWCF.Dispatcher
{
    internal sealed class ClientHeartbeatInvoker : IOperationInvoker
    {
        public ValueTask<(object returnValue, object[] outputs)> InvokeAsync(object instance, object[] inputs)
        {
            // Copy inputs from object array.
            string enc = inputs[0] == null ? null : (string)inputs[0];

            // Invoke target method and get results.
            bool result = ((global::Syvolio.HomeDJ.Interfaces.IAuthService)instance).ClientHeartbeat(enc);

            // Allocate outputs.
            object[] outputs = AllocateOutputs();

            return new ValueTask<(object, object[])>((result, outputs));
        }
        public object[] AllocateInputs() => new object[1];

        private object[] AllocateOutputs() => Array.Empty<object>();

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IAuthService.ClientHeartbeat(string)", new ClientHeartbeatInvoker());
        }
    }

    internal sealed class CheckConnectionInvoker : IOperationInvoker
    {
        public ValueTask<(object returnValue, object[] outputs)> InvokeAsync(object instance, object[] inputs)
        {
            // Copy inputs from object array.
            string token = inputs[0] == null ? null : (string)inputs[0];
            string ip = inputs[1] == null ? null : (string)inputs[1];
            int port = inputs[2] == null ? default(int) : (int)inputs[2];

            // Invoke target method and get results.
            ServiceCallResult<int> result = ((global::Syvolio.HomeDJ.Interfaces.IAuthService)instance).CheckConnection(token, ip, port);

            // Allocate outputs.
            object[] outputs = AllocateOutputs();

            return new ValueTask<(object, object[])>((result, outputs));
        }
        public object[] AllocateInputs() => new object[3];

        private object[] AllocateOutputs() => Array.Empty<object>();

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IAuthService.CheckConnection(string, string, int)", new CheckConnectionInvoker());
        }
    }

    internal sealed class TestDbUploadInvoker : IOperationInvoker
    {
        public ValueTask<(object returnValue, object[] outputs)> InvokeAsync(object instance, object[] inputs)
        {
            // Copy inputs from object array.
            int clientId = inputs[0] == null ? default(int) : (int)inputs[0];
            bool db = inputs[1] == null ? default(bool) : (bool)inputs[1];

            // Invoke target method and get results.
            string result = ((global::Syvolio.HomeDJ.Interfaces.IAuthService)instance).TestDbUpload(clientId, db);

            // Allocate outputs.
            object[] outputs = AllocateOutputs();

            return new ValueTask<(object, object[])>((result, outputs));
        }
        public object[] AllocateInputs() => new object[2];

        private object[] AllocateOutputs() => Array.Empty<object>();

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IAuthService.TestDbUpload(int, bool)", new TestDbUploadInvoker());
        }
    }

    internal sealed class TestConnectionInvoker : IOperationInvoker
    {
        public ValueTask<(object returnValue, object[] outputs)> InvokeAsync(object instance, object[] inputs)
        {
            // Invoke target method and get results.
            string result = ((global::Syvolio.HomeDJ.Interfaces.IAuthService)instance).TestConnection();

            // Allocate outputs.
            object[] outputs = AllocateOutputs();

            return new ValueTask<(object, object[])>((result, outputs));
        }
        public object[] AllocateInputs() => Array.Empty<object>();

        private object[] AllocateOutputs() => Array.Empty<object>();

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IAuthService.TestConnection()", new TestConnectionInvoker());
        }
    }

    internal sealed class DownloadUpdateInvoker : IOperationInvoker
    {
        public ValueTask<(object returnValue, object[] outputs)> InvokeAsync(object instance, object[] inputs)
        {
            // Copy inputs from object array.
            string ip = inputs[0] == null ? null : (string)inputs[0];
            string version = inputs[1] == null ? null : (string)inputs[1];

            // Invoke target method and get results.
            Stream result = ((global::Syvolio.HomeDJ.Interfaces.IAuthService)instance).DownloadUpdate(ip, version);

            // Allocate outputs.
            object[] outputs = AllocateOutputs();

            return new ValueTask<(object, object[])>((result, outputs));
        }
        public object[] AllocateInputs() => new object[2];

        private object[] AllocateOutputs() => Array.Empty<object>();

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IAuthService.DownloadUpdate(string, string)", new DownloadUpdateInvoker());
        }
    }

    internal sealed class LoginInvoker : IOperationInvoker
    {
        public ValueTask<(object returnValue, object[] outputs)> InvokeAsync(object instance, object[] inputs)
        {
            // Copy inputs from object array.
            string username = inputs[0] == null ? null : (string)inputs[0];

            // Invoke target method and get results.
            Token result = ((global::Syvolio.HomeDJ.Interfaces.IAuthService)instance).Login(username);

            // Allocate outputs.
            object[] outputs = AllocateOutputs();

            return new ValueTask<(object, object[])>((result, outputs));
        }
        public object[] AllocateInputs() => new object[1];

        private object[] AllocateOutputs() => Array.Empty<object>();

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IAuthService.Login(string)", new LoginInvoker());
        }
    }

    internal sealed class RegisterInvoker : IOperationInvoker
    {
        public ValueTask<(object returnValue, object[] outputs)> InvokeAsync(object instance, object[] inputs)
        {
            // Copy inputs from object array.
            string username = inputs[0] == null ? null : (string)inputs[0];
            string name = inputs[1] == null ? null : (string)inputs[1];

            // Invoke target method and get results.
            string result = ((global::Syvolio.HomeDJ.Interfaces.IAuthService)instance).Register(username, name);

            // Allocate outputs.
            object[] outputs = AllocateOutputs();

            return new ValueTask<(object, object[])>((result, outputs));
        }
        public object[] AllocateInputs() => new object[2];

        private object[] AllocateOutputs() => Array.Empty<object>();

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IAuthService.Register(string, string)", new RegisterInvoker());
        }
    }

    internal sealed class CheckUserNameInvoker : IOperationInvoker
    {
        public ValueTask<(object returnValue, object[] outputs)> InvokeAsync(object instance, object[] inputs)
        {
            // Copy inputs from object array.
            string username = inputs[0] == null ? null : (string)inputs[0];

            // Invoke target method and get results.
            int result = ((global::Syvolio.HomeDJ.Interfaces.IAuthService)instance).CheckUserName(username);

            // Allocate outputs.
            object[] outputs = AllocateOutputs();

            return new ValueTask<(object, object[])>((result, outputs));
        }
        public object[] AllocateInputs() => new object[1];

        private object[] AllocateOutputs() => Array.Empty<object>();

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IAuthService.CheckUserName(string)", new CheckUserNameInvoker());
        }
    }

    internal sealed class DownloadInvoker : IOperationInvoker
    {
        public ValueTask<(object returnValue, object[] outputs)> InvokeAsync(object instance, object[] inputs)
        {
            // Copy inputs from object array.
            Guid streamKey = inputs[0] != null ? (Guid)inputs[0] : default(Guid);

            // Invoke target method and get results.
            Stream result = ((global::Syvolio.HomeDJ.Interfaces.IAuthService)instance).Download(streamKey);

            // Allocate outputs.
            object[] outputs = AllocateOutputs();

            return new ValueTask<(object, object[])>((result, outputs));
        }
        public object[] AllocateInputs() => new object[1];

        private object[] AllocateOutputs() => Array.Empty<object>();

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IAuthService.Download(System.Guid)", new DownloadInvoker());
        }
    }

    internal sealed class ConfirmInvoker : IOperationInvoker
    {
        public ValueTask<(object returnValue, object[] outputs)> InvokeAsync(object instance, object[] inputs)
        {
            // Copy inputs from object array.
            Guid confirmKey = inputs[0] != null ? (Guid)inputs[0] : default(Guid);

            // Invoke target method and get results.
            Stream result = ((global::Syvolio.HomeDJ.Interfaces.IAuthService)instance).Confirm(confirmKey);

            // Allocate outputs.
            object[] outputs = AllocateOutputs();

            return new ValueTask<(object, object[])>((result, outputs));
        }
        public object[] AllocateInputs() => new object[1];

        private object[] AllocateOutputs() => Array.Empty<object>();

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IAuthService.Confirm(System.Guid)", new ConfirmInvoker());
        }
    }

    internal sealed class GetSyncDataInvoker : IOperationInvoker
    {
        public ValueTask<(object returnValue, object[] outputs)> InvokeAsync(object instance, object[] inputs)
        {
            // Copy inputs from object array.
            string token = inputs[0] == null ? null : (string)inputs[0];
            int startPos = inputs[1] == null ? default(int) : (int)inputs[1];

            // Invoke target method and get results.
            Stream result = ((global::Syvolio.HomeDJ.Interfaces.IAuthService)instance).GetSyncData(token, startPos);

            // Allocate outputs.
            object[] outputs = AllocateOutputs();

            return new ValueTask<(object, object[])>((result, outputs));
        }
        public object[] AllocateInputs() => new object[2];

        private object[] AllocateOutputs() => Array.Empty<object>();

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IAuthService.GetSyncData(string, int)", new GetSyncDataInvoker());
        }
    }

    internal sealed class GetTrackCountInvoker : IOperationInvoker
    {
        public ValueTask<(object returnValue, object[] outputs)> InvokeAsync(object instance, object[] inputs)
        {
            // Copy inputs from object array.
            string token = inputs[0] == null ? null : (string)inputs[0];

            // Invoke target method and get results.
            int result = ((global::Syvolio.HomeDJ.Interfaces.IAuthService)instance).GetTrackCount(token);

            // Allocate outputs.
            object[] outputs = AllocateOutputs();

            return new ValueTask<(object, object[])>((result, outputs));
        }
        public object[] AllocateInputs() => new object[1];

        private object[] AllocateOutputs() => Array.Empty<object>();

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IAuthService.GetTrackCount(string)", new GetTrackCountInvoker());
        }
    }

    internal sealed class GetGenreCountInvoker : IOperationInvoker
    {
        public ValueTask<(object returnValue, object[] outputs)> InvokeAsync(object instance, object[] inputs)
        {
            // Copy inputs from object array.
            string token = inputs[0] == null ? null : (string)inputs[0];

            // Invoke target method and get results.
            int result = ((global::Syvolio.HomeDJ.Interfaces.IAuthService)instance).GetGenreCount(token);

            // Allocate outputs.
            object[] outputs = AllocateOutputs();

            return new ValueTask<(object, object[])>((result, outputs));
        }
        public object[] AllocateInputs() => new object[1];

        private object[] AllocateOutputs() => Array.Empty<object>();

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IAuthService.GetGenreCount(string)", new GetGenreCountInvoker());
        }
    }

    internal sealed class GetAlbumCountInvoker : IOperationInvoker
    {
        public ValueTask<(object returnValue, object[] outputs)> InvokeAsync(object instance, object[] inputs)
        {
            // Copy inputs from object array.
            string token = inputs[0] == null ? null : (string)inputs[0];

            // Invoke target method and get results.
            int result = ((global::Syvolio.HomeDJ.Interfaces.IAuthService)instance).GetAlbumCount(token);

            // Allocate outputs.
            object[] outputs = AllocateOutputs();

            return new ValueTask<(object, object[])>((result, outputs));
        }
        public object[] AllocateInputs() => new object[1];

        private object[] AllocateOutputs() => Array.Empty<object>();

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IAuthService.GetAlbumCount(string)", new GetAlbumCountInvoker());
        }
    }

    internal sealed class GetArtistCountInvoker : IOperationInvoker
    {
        public ValueTask<(object returnValue, object[] outputs)> InvokeAsync(object instance, object[] inputs)
        {
            // Copy inputs from object array.
            string token = inputs[0] == null ? null : (string)inputs[0];

            // Invoke target method and get results.
            int result = ((global::Syvolio.HomeDJ.Interfaces.IAuthService)instance).GetArtistCount(token);

            // Allocate outputs.
            object[] outputs = AllocateOutputs();

            return new ValueTask<(object, object[])>((result, outputs));
        }
        public object[] AllocateInputs() => new object[1];

        private object[] AllocateOutputs() => Array.Empty<object>();

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IAuthService.GetArtistCount(string)", new GetArtistCountInvoker());
        }
    }

    internal sealed class SearchCountsInvoker : IOperationInvoker
    {
        public ValueTask<(object returnValue, object[] outputs)> InvokeAsync(object instance, object[] inputs)
        {
            // Copy inputs from object array.
            string token = inputs[0] == null ? null : (string)inputs[0];
            string searchPattern = inputs[1] == null ? null : (string)inputs[1];

            // Invoke target method and get results.
            Syvolio.HomeDJ.Interfaces.SearchCountsItem[] result = ((global::Syvolio.HomeDJ.Interfaces.IAuthService)instance).SearchCounts(token, searchPattern);

            // Allocate outputs.
            object[] outputs = AllocateOutputs();

            return new ValueTask<(object, object[])>((result, outputs));
        }
        public object[] AllocateInputs() => new object[2];

        private object[] AllocateOutputs() => Array.Empty<object>();

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IAuthService.SearchCounts(string, string)", new SearchCountsInvoker());
        }
    }

    internal sealed class SearchAutoCompleteInvoker : IOperationInvoker
    {
        public ValueTask<(object returnValue, object[] outputs)> InvokeAsync(object instance, object[] inputs)
        {
            // Copy inputs from object array.
            string token = inputs[0] == null ? null : (string)inputs[0];
            string searchPattern = inputs[1] == null ? null : (string)inputs[1];

            // Invoke target method and get results.
            Syvolio.HomeDJ.Interfaces.AutoCompleteItem[] result = ((global::Syvolio.HomeDJ.Interfaces.IAuthService)instance).SearchAutoComplete(token, searchPattern);

            // Allocate outputs.
            object[] outputs = AllocateOutputs();

            return new ValueTask<(object, object[])>((result, outputs));
        }
        public object[] AllocateInputs() => new object[2];

        private object[] AllocateOutputs() => Array.Empty<object>();

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IAuthService.SearchAutoComplete(string, string)", new SearchAutoCompleteInvoker());
        }
    }

    internal sealed class GetCacheIdInvoker : IOperationInvoker
    {
        public ValueTask<(object returnValue, object[] outputs)> InvokeAsync(object instance, object[] inputs)
        {
            // Copy inputs from object array.
            string token = inputs[0] == null ? null : (string)inputs[0];

            // Invoke target method and get results.
            string result = ((global::Syvolio.HomeDJ.Interfaces.IAuthService)instance).GetCacheID(token);

            // Allocate outputs.
            object[] outputs = AllocateOutputs();

            return new ValueTask<(object, object[])>((result, outputs));
        }
        public object[] AllocateInputs() => new object[1];

        private object[] AllocateOutputs() => Array.Empty<object>();

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IAuthService.GetCacheID(string)", new GetCacheIdInvoker());
        }
    }

    internal sealed class CreateMixInvoker : IOperationInvoker
    {
        public ValueTask<(object returnValue, object[] outputs)> InvokeAsync(object instance, object[] inputs)
        {
            // Copy inputs from object array.
            string token = inputs[0] == null ? null : (string)inputs[0];
            string trackIds = inputs[1] == null ? null : (string)inputs[1];
            int style = inputs[2] == null ? default(int) : (int)inputs[2];
            int variety = inputs[3] == null ? default(int) : (int)inputs[3];
            bool mixGenre = inputs[4] == null ? default(bool) : (bool)inputs[4];
            int size = inputs[5] == null ? default(int) : (int)inputs[5];
            int rejectsize = inputs[6] == null ? default(int) : (int)inputs[6];

            // Invoke target method and get results.
            Syvolio.HomeDJ.Interfaces.MixResponse result = ((global::Syvolio.HomeDJ.Interfaces.IAuthService)instance).CreateMix(token, trackIds, style, variety, mixGenre, size, rejectsize);

            // Allocate outputs.
            object[] outputs = AllocateOutputs();

            return new ValueTask<(object, object[])>((result, outputs));
        }
        public object[] AllocateInputs() => new object[7];

        private object[] AllocateOutputs() => Array.Empty<object>();

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IAuthService.CreateMix(string, string, int, int, bool, int, int)", new CreateMixInvoker());
        }
    }

    internal sealed class UpdateLastUsedInvoker : IOperationInvoker
    {
        public ValueTask<(object returnValue, object[] outputs)> InvokeAsync(object instance, object[] inputs)
        {
            // Copy inputs from object array.
            string token = inputs[0] == null ? null : (string)inputs[0];
            long id = inputs[1] == null ? default(long) : (long)inputs[1];
            string entity = inputs[2] == null ? null : (string)inputs[2];

            // Invoke target method and get results.
            string result = ((global::Syvolio.HomeDJ.Interfaces.IAuthService)instance).UpdateLastUsed(token, id, entity);

            // Allocate outputs.
            object[] outputs = AllocateOutputs();

            return new ValueTask<(object, object[])>((result, outputs));
        }
        public object[] AllocateInputs() => new object[3];

        private object[] AllocateOutputs() => Array.Empty<object>();

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IAuthService.UpdateLastUsed(string, long, string)", new UpdateLastUsedInvoker());
        }
    }

    internal sealed class UpdatePlayCountInvoker : IOperationInvoker
    {
        public ValueTask<(object returnValue, object[] outputs)> InvokeAsync(object instance, object[] inputs)
        {
            // Copy inputs from object array.
            string token = inputs[0] == null ? null : (string)inputs[0];
            long id = inputs[1] == null ? default(long) : (long)inputs[1];
            string entity = inputs[2] == null ? null : (string)inputs[2];
            string deviceId = inputs[3] == null ? null : (string)inputs[3];

            // Invoke target method and get results.
            string result = ((global::Syvolio.HomeDJ.Interfaces.IAuthService)instance).UpdatePlayCount(token, id, entity, deviceId);

            // Allocate outputs.
            object[] outputs = AllocateOutputs();

            return new ValueTask<(object, object[])>((result, outputs));
        }
        public object[] AllocateInputs() => new object[4];

        private object[] AllocateOutputs() => Array.Empty<object>();

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IAuthService.UpdatePlayCount(string, long, string, string)", new UpdatePlayCountInvoker());
        }
    }

    internal sealed class AuthRandomSongsInvoker : IOperationInvoker
    {
        public ValueTask<(object returnValue, object[] outputs)> InvokeAsync(object instance, object[] inputs)
        {
            // Copy inputs from object array.
            string token = inputs[0] == null ? null : (string)inputs[0];
            int count = inputs[1] == null ? default(int) : (int)inputs[1];

            // Invoke target method and get results.
            Syvolio.HomeDJ.Interfaces.RandomTrackInfo[] result = ((global::Syvolio.HomeDJ.Interfaces.IAuthService)instance).GetRandomSongs(token, count);

            // Allocate outputs.
            object[] outputs = AllocateOutputs();

            return new ValueTask<(object, object[])>((result, outputs));
        }
        public object[] AllocateInputs() => new object[2];

        private object[] AllocateOutputs() => Array.Empty<object>();

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IAuthService.GetRandomSongs(string, int)", new AuthRandomSongsInvoker());
        }
    }

    internal sealed class GetBaseUriInvoker : IOperationInvoker
    {
        public ValueTask<(object returnValue, object[] outputs)> InvokeAsync(object instance, object[] inputs)
        {
            // Copy inputs from object array.
            string token = inputs[0] == null ? null : (string)inputs[0];
            string gatewayIp = inputs[1] == null ? null : (string)inputs[1];
            string deviceIp = inputs[2] == null ? null : (string)inputs[2];
            int version = inputs[3] == null ? default(int) : (int)inputs[3];

            // Invoke target method and get results.
            ServiceCallResult<string> result = ((global::Syvolio.HomeDJ.Interfaces.IAuthService)instance).GetBaseUri(token, gatewayIp, deviceIp, version);

            // Allocate outputs.
            object[] outputs = AllocateOutputs();

            return new ValueTask<(object, object[])>((result, outputs));
        }
        public object[] AllocateInputs() => new object[4];

        private object[] AllocateOutputs() => Array.Empty<object>();

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IAuthService.GetBaseUri(string, string, string, int)", new GetBaseUriInvoker());
        }
    }

    internal sealed class ValidateUrlInvoker : IOperationInvoker
    {
        public ValueTask<(object returnValue, object[] outputs)> InvokeAsync(object instance, object[] inputs)
        {
            // Copy inputs from object array.
            string token = inputs[0] == null ? null : (string)inputs[0];
            string url = inputs[1] == null ? null : (string)inputs[1];

            // Invoke target method and get results.
            bool result = ((global::Syvolio.HomeDJ.Interfaces.IAuthService)instance).ValidateUrl(token, url);

            // Allocate outputs.
            object[] outputs = AllocateOutputs();

            return new ValueTask<(object, object[])>((result, outputs));
        }
        public object[] AllocateInputs() => new object[2];

        private object[] AllocateOutputs() => Array.Empty<object>();

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IAuthService.ValidateUrl(string, string)", new ValidateUrlInvoker());
        }
    }

    internal sealed class IpInvoker : IOperationInvoker
    {
        public ValueTask<(object returnValue, object[] outputs)> InvokeAsync(object instance, object[] inputs)
        {
            // Invoke target method and get results.
            string result = ((global::Syvolio.HomeDJ.Interfaces.IAuthService)instance).IP();

            // Allocate outputs.
            object[] outputs = AllocateOutputs();

            return new ValueTask<(object, object[])>((result, outputs));
        }
        public object[] AllocateInputs() => Array.Empty<object>();

        private object[] AllocateOutputs() => Array.Empty<object>();

        internal static void RegisterOperationInvoker()
        {
            DispatchOperationRuntimeHelpers.RegisterOperationInvoker("Syvolio.HomeDJ.Interfaces.IAuthService.IP()", new IpInvoker());
        }
    }

}
