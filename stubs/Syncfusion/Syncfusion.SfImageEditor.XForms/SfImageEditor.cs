// Stand-in for the Syncfusion SfImageEditor control: it keeps the freehand strokes drawn on the picture in Source
// (a white canvas where there is none it can read) and hands ImageSaving the result as a PNG stream.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading;
using Xamarin.Forms;

namespace Syncfusion.SfImageEditor.XForms
{
    public enum ShapeType
    {
        Path
    }

    public class ImageSavingEventArgs : EventArgs
    {
        public Stream Stream { get; internal set; }

        public bool Cancel { get; set; }
    }

    public class SfImageEditor : View
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(SfImageEditor));

        readonly List<(Point From, Point To)> strokes = new List<(Point From, Point To)>();

        public ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        /// <summary>
        /// Never read, so strokes are always drawn black; in Syncfusion's editor this picks the
        /// starting pen colour from the toolbar palette.
        /// </summary>
        public int DefaultSelectedColorIndex { get; set; }

        public event EventHandler<ImageSavingEventArgs> ImageSaving;

        public void SetToolbarItemVisibility(string toolbarItemNames, bool isVisible)
        {
            // The stand-in draws no toolbar, so there is nothing to show or hide.
        }

        // A Path is freehand drawing; the stand-in takes every stroke as freehand, so it adds nothing.
        public void AddShape(ShapeType shapeType, object settings)
        {
        }

        // A stroke in the editor's coordinates; before any layout (Width <= 0) in those of the saved image.
        public void Draw(Point from, Point to)
        {
            strokes.Add((from, to));
        }

        // Hands ImageSaving a PNG of the Source picture fitted to the given size, with the strokes on top
        // (whatever the format asked for).
        public void Save(string format, Size size)
        {
            int width = size.Width > 0 ? (int)size.Width : 400;
            int height = size.Height > 0 ? (int)size.Height : 300;
            double scaleX = Width > 0 ? width / Width : 1;
            double scaleY = Height > 0 ? height / Height : 1;
            var stream = (Source as StreamImageSource)?.Stream(CancellationToken.None).Result;
            int pictureWidth = 0, pictureHeight = 0;
            var picture = stream == null ? null : DecodePng(stream, out pictureWidth, out pictureHeight);
            // Each pixel is one grey byte, so the saved image never has colour; Syncfusion's
            // editor keeps the picture's colours and the pen colour in what it saves.
            var pixels = new byte[width * height];
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = picture == null ? (byte)255
                    : picture[i / width * pictureHeight / height * pictureWidth + i % width * pictureWidth / width];
            }

            foreach (var (from, to) in strokes)
            {
                int steps = (int)Math.Max(Math.Abs(to.X - from.X) * scaleX, Math.Abs(to.Y - from.Y) * scaleY) + 1;
                for (int i = 0; i <= steps; i++)
                {
                    Plot(pixels, width, height, (from.X + (to.X - from.X) * i / steps) * scaleX, (from.Y + (to.Y - from.Y) * i / steps) * scaleY);
                }
            }

            // Cancel is never read after the handlers run, and nothing is saved to the device
            // either way; in Syncfusion's editor, setting Cancel stops the image being saved to
            // its default location.
            ImageSaving?.Invoke(this, new ImageSavingEventArgs { Stream = new MemoryStream(EncodePng(pixels, width, height)) });
        }

        static void Plot(byte[] pixels, int width, int height, double x, double y)
        {
            if (x >= 0 && y >= 0 && x < width && y < height)
            {
                pixels[(int)y * width + (int)x] = 0;
            }
        }

        // An 8-bit greyscale PNG: rows with filter byte 0, zlib-wrapped deflate.
        static byte[] EncodePng(byte[] pixels, int width, int height)
        {
            var raw = new byte[(width + 1) * height];
            for (int y = 0; y < height; y++)
            {
                Buffer.BlockCopy(pixels, y * width, raw, y * (width + 1) + 1, width);
            }

            var zlib = new MemoryStream();
            zlib.WriteByte(0x78);
            zlib.WriteByte(0x9C);
            using (var deflate = new DeflateStream(zlib, CompressionLevel.Optimal, true))
            {
                deflate.Write(raw, 0, raw.Length);
            }

            uint a = 1, b = 0;
            foreach (var value in raw)
            {
                a = (a + value) % 65521;
                b = (b + a) % 65521;
            }

            WriteUInt(zlib, (b << 16) | a);
            var header = new MemoryStream();
            WriteUInt(header, (uint)width);
            WriteUInt(header, (uint)height);
            header.Write(new byte[] { 8, 0, 0, 0, 0 }, 0, 5);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            WriteChunk(png, "IHDR", header.ToArray());
            WriteChunk(png, "IDAT", zlib.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        // Reads back the PNG kind that EncodePng writes; null for any other bytes.
        static byte[] DecodePng(Stream stream, out int width, out int height)
        {
            width = height = 0;
            if (stream.CanSeek)
            {
                stream.Position = 0;
            }

            var png = new MemoryStream();
            stream.CopyTo(png);
            var bytes = png.ToArray();
            if (bytes.Length < 33 || bytes[0] != 137 || Encoding.ASCII.GetString(bytes, 1, 3) != "PNG"
                || bytes[24] != 8 || bytes[25] != 0)
            {
                return null;
            }

            width = ReadInt(bytes, 16);
            height = ReadInt(bytes, 20);
            var zlib = new MemoryStream();
            for (int at = 8; at + 8 <= bytes.Length; at += ReadInt(bytes, at) + 12)
            {
                if (Encoding.ASCII.GetString(bytes, at + 4, 4) == "IDAT")
                {
                    zlib.Write(bytes, at + 8, ReadInt(bytes, at));
                }
            }

            zlib.Position = 2;
            var raw = new MemoryStream();
            using (var inflate = new DeflateStream(zlib, CompressionMode.Decompress))
            {
                inflate.CopyTo(raw);
            }

            var rows = raw.ToArray();
            if (rows.Length < (width + 1) * height)
            {
                return null;
            }

            var pixels = new byte[width * height];
            for (int y = 0; y < height; y++)
            {
                if (rows[y * (width + 1)] != 0)
                {
                    return null;
                }

                Buffer.BlockCopy(rows, y * (width + 1) + 1, pixels, y * width, width);
            }

            return pixels;
        }

        static int ReadInt(byte[] bytes, int at)
        {
            return bytes[at] << 24 | bytes[at + 1] << 16 | bytes[at + 2] << 8 | bytes[at + 3];
        }

        static void WriteChunk(Stream stream, string type, byte[] data)
        {
            var chunk = new byte[4 + data.Length];
            Encoding.ASCII.GetBytes(type, 0, 4, chunk, 0);
            Buffer.BlockCopy(data, 0, chunk, 4, data.Length);
            uint crc = 0xFFFFFFFF;
            foreach (var value in chunk)
            {
                crc ^= value;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
                }
            }

            WriteUInt(stream, (uint)data.Length);
            stream.Write(chunk, 0, chunk.Length);
            WriteUInt(stream, ~crc);
        }

        static void WriteUInt(Stream stream, uint value)
        {
            stream.Write(new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value }, 0, 4);
        }
    }
}
