/*
 * Uploads a stream through the upload web API in chunks of up to 65000 bytes, one call per chunk.
 * Each chunk carries its data in Base64 and a header encrypted with Class1.SecStream. The header
 * holds the file name, type, token and the byte offset where the chunk starts.
 */
using System;
using System.IO;
using Syvolio.HomeDJ.Client.Shared;
using Syvolio.HomeDJ.Configuration;
using Syvolio.HomeDJ.ServiceModel;
using Syvolio.Privelix.Client.Interfaces;
using Syvolio.Privelix.Client.Interfaces.Models;

namespace Syvolio.HomeDJ.Extensions
{
    public static class ChunkFileUploadModelExtensions
    {
        public static void Upload(this ChunkFileUploadModel model, ChunkFileUploadType type, Guid token, string fileName, Stream stream)
        {
            byte[] buffer = new byte[65000];
            // Read 65000 bytes
            ChunkFileUploadHeaderModel h = new()
            {
                Pos = 0,
                FileName = fileName,
                Type = type,
                TokenOrUserName = token.ToString()
            };

            ChunkFileUploadModel m = new();
            // Reading stops when Read returns 0, so an empty stream sends no chunk at all.
            int count = stream.Read(buffer, 0, buffer.Length);
            while (count > 0)
            {
                // Only the first count bytes are encoded, so a short final chunk does not resend
                // stale bytes from the previous read.
                m.D = Convert.ToBase64String(buffer, 0, count);
                m.H = new Crypto(Class1.SecStream).EncryptToBase64(JsonSerializer.Serialize(h));
                using (WebApiClient<IUploadController> api = new())
                {
                    // A reply of -1 stops the upload with OperationCanceledException; chunks
                    // already sent are not undone here.
                    if (api.Api.SaveChunk(m) == -1)
                        throw new OperationCanceledException();
                    // The header is encrypted before Pos moves forward, so each chunk carries its
                    // own start offset: 0, then 65000, then 130000.
                    h.Pos += count;
                }

                count = stream.Read(buffer, 0, buffer.Length); 
            }
        }
    }
}
