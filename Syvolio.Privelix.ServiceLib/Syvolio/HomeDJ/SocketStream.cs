using System;
using System.IO;
using System.Net.Sockets;

namespace Syvolio.HomeDJ
{
    /// <summary>
    /// Messages over the TCP relay socket: each message is its length (4 bytes, little-endian) followed by its bytes.
    /// </summary>
    public class SocketStream
    {
        private readonly NetworkStream _stream;

        public SocketStream(Socket socket)
        {
            _stream = new NetworkStream(socket, false);
        }

        public byte[] Read()
        {
            var length = new byte[4];
            _stream.ReadExactly(length, 0, length.Length);
            var data = new byte[BitConverter.ToInt32(length, 0)];
            _stream.ReadExactly(data, 0, data.Length);
            return data;
        }

        public void Write(byte[] data)
        {
            _stream.Write(BitConverter.GetBytes(data.Length), 0, 4);
            _stream.Write(data, 0, data.Length);
            _stream.Flush();
        }

        public void Close()
        {
            _stream.Close();
        }
    }
}
