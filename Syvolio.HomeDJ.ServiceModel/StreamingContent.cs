/*
 * WCF message contract that sends the position as a header the receiver must understand and the
 * file stream as the message body.
 */
using System;
using System.ServiceModel;
using System.IO;

namespace Syvolio.HomeDJ.ServiceModel
{
    [MessageContract]
    public class StreamingContent : IDisposable
    {
        [MessageHeader(MustUnderstand = true)]
        public long Position;

        [MessageBodyMember(Order = 1)]
        public Stream FileStream;

        public void Dispose()
        {
            if (FileStream != null)
                FileStream.Close();
            // Clearing the field after closing makes a second Dispose call do nothing.
            FileStream = null;
        }
    }
}
