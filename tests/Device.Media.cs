using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Ghost.Shared.Core;
using SkiaSharp;
using File = System.IO.File;
using SQLite;

namespace Ghost.Tests
{
    /// <summary>What a device received and stored (decrypted files, file metadata, files in Firebase storage), and the media files tests make.</summary>
    public sealed partial class Device
    {
        /// <summary>The contents of the files this device downloaded and decrypted.</summary>
        public byte[][] Received()
        {
            var folder = Path.Combine(Home, "Documents", "download", "decrypt");
            return Directory.Exists(folder) ? Directory.GetFiles(folder).Select(File.ReadAllBytes).ToArray() : new byte[0][];
        }

        /// <summary>The file metadata of every stored row (name, size, format, resolution).</summary>
        public List<FileMeta> Metas()
        {
            using var connection = ReadDatabase();
            return connection.Query<Row>("select * from Row").Select(r => FileMeta.ConvertFromJson(r.Contents)).ToList();
        }

        /// <summary>How many files the Firebase replacement's storage holds.</summary>
        public int Stored()
        {
            var folder = Path.Combine(Store, "storage");
            return Directory.Exists(folder) ? Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Length : 0;
        }
    }

    /// <summary>Media files made for a test in a folder of its own, removed at the end.</summary>
    public sealed class Media : IDisposable
    {
        public readonly string Folder = Directory.CreateTempSubdirectory("ghost-media-").FullName;

        public void Dispose() => Directory.Delete(Folder, true);

        /// <summary>A file of the given bytes; its path.</summary>
        public string File(string name, byte[] bytes)
        {
            var path = Path.Combine(Folder, name);
            System.IO.File.WriteAllBytes(path, bytes);
            return path;
        }

        /// <summary>A file of that many seeded random bytes.</summary>
        public string File(string name, int length)
        {
            var bytes = new byte[length];
            new Random(length).NextBytes(bytes);
            return File(name, bytes);
        }

        /// <summary>A file of that length that holds nothing (sparse), for the size limits.</summary>
        public string Empty(string name, long length)
        {
            var path = Path.Combine(Folder, name);
            using (var stream = System.IO.File.Create(path))
                stream.SetLength(length);
            return path;
        }

        /// <summary>A copy of a file kept under tests/data.</summary>
        public string Data(string name)
        {
            var path = Path.Combine(Folder, name);
            System.IO.File.Copy(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "data", name), path);
            return path;
        }

        /// <summary>
        /// A blue picture with a red top-left quarter as the camera stored it, and the EXIF orientation (1 to 8)
        /// that says how to turn it upright; PNG when the name says so (then without EXIF).
        /// </summary>
        public string Picture(string name, int width, int height, int orientation = 1)
        {
            using var bitmap = new SKBitmap(width, height);
            using (var canvas = new SKCanvas(bitmap))
            {
                canvas.Clear(SKColors.Blue);
                canvas.DrawRect(0, 0, width / 2, height / 2, new SKPaint { Color = SKColors.Red });
            }
            bool png = name.EndsWith(".png");
            var bytes = bitmap.Encode(png ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg, 90).ToArray();
            if (png)
                return File(name, bytes);
            // An APP1 segment right after the start marker: "Exif", a big-endian TIFF header and one IFD entry 0x0112.
            byte[] exif =
            {
                0xFF, 0xE1, 0x00, 0x22, (byte)'E', (byte)'x', (byte)'i', (byte)'f', 0, 0,
                (byte)'M', (byte)'M', 0, 0x2A, 0, 0, 0, 8,
                0, 1, 0x01, 0x12, 0, 3, 0, 0, 0, 1, 0, (byte)orientation, 0, 0,
                0, 0, 0, 0,
            };
            return File(name, bytes.Take(2).Concat(exif).Concat(bytes.Skip(2)).ToArray());
        }

        /// <summary>A silent mono 8 kHz 16-bit WAV sound of the given milliseconds.</summary>
        public string Sound(string name, int millis)
        {
            int data = 8000 * 2 * millis / 1000;
            using var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write("RIFF".ToCharArray());
                writer.Write(36 + data);
                writer.Write("WAVEfmt ".ToCharArray());
                writer.Write(16);
                writer.Write((short)1);
                writer.Write((short)1);
                writer.Write(8000);
                writer.Write(16000);
                writer.Write((short)2);
                writer.Write((short)16);
                writer.Write("data".ToCharArray());
                writer.Write(data);
                writer.Write(new byte[data]);
            }
            return File(name, stream.ToArray());
        }

        /// <summary>Which quarter of the picture is red: "TL", "TR", "BL" or "BR".</summary>
        public static string RedQuarter(SKBitmap bitmap)
        {
            foreach (var (x, y, quarter) in new[] { (1, 1, "TL"), (3, 1, "TR"), (1, 3, "BL"), (3, 3, "BR") })
            {
                var pixel = bitmap.GetPixel(bitmap.Width * x / 4, bitmap.Height * y / 4);
                if (pixel.Red > 200 && pixel.Blue < 60)
                    return quarter;
            }
            return "none";
        }

        /// <summary>The first value of a JPEG's first quantization table: 40 for quality 20 (16 x 5000 / 20 / 100).</summary>
        public static int FirstQuantizer(byte[] jpeg)
        {
            for (int i = 0; i + 5 < jpeg.Length; i++)
                if (jpeg[i] == 0xFF && jpeg[i + 1] == 0xDB)
                    return jpeg[i + 5];
            return -1;
        }
    }
}
