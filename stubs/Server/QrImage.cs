// Stands in for the vendor's sign-in/management service: the QR picture it sends for authenticator
// set-up. It is a PNG whose square pattern is drawn from the set-up token, not a scannable code.
using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;

namespace Server
{
    public static class QrImage
    {
        const int Modules = 16;
        const int Scale = 8;

        public static byte[] Png(string token)
        {
            var bits = SHA256.HashData(Encoding.UTF8.GetBytes(token ?? ""));
            var size = Modules * Scale;
            var raw = new byte[size * (size + 1)];
            for (var y = 0; y < size; y++)
            {
                raw[y * (size + 1)] = 0;
                for (var x = 0; x < size; x++)
                {
                    var bit = (y / Scale) * Modules + x / Scale;
                    var dark = (bits[bit / 8 % bits.Length] >> (bit % 8) & 1) == 1;
                    raw[y * (size + 1) + 1 + x] = dark ? (byte)0 : (byte)255;
                }
            }
            using var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var header = new byte[13];
            WriteInt(header, 0, size);
            WriteInt(header, 4, size);
            header[8] = 8;
            Chunk(png, "IHDR", header);
            using (var data = new MemoryStream())
            {
                using (var z = new ZLibStream(data, CompressionLevel.Optimal, true))
                    z.Write(raw);
                Chunk(png, "IDAT", data.ToArray());
            }
            Chunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        static void Chunk(Stream png, string type, byte[] data)
        {
            var body = new byte[4 + data.Length];
            Encoding.ASCII.GetBytes(type).CopyTo(body, 0);
            data.CopyTo(body, 4);
            var buffer = new byte[4];
            WriteInt(buffer, 0, data.Length);
            png.Write(buffer);
            png.Write(body);
            WriteInt(buffer, 0, (int)Crc(body));
            png.Write(buffer);
        }

        static uint Crc(byte[] bytes)
        {
            var crc = 0xFFFFFFFFu;
            foreach (var b in bytes)
            {
                crc ^= b;
                for (var k = 0; k < 8; k++)
                    crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
            }
            return crc ^ 0xFFFFFFFFu;
        }

        static void WriteInt(byte[] buffer, int offset, int value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }
    }
}
