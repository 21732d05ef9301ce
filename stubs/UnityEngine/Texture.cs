// Stand-in for Unity's Texture and Texture2D: RGBA32 pixels held in memory, read and written, and encoded as a real PNG.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public enum FilterMode { Point, Bilinear, Trilinear }

    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }

    public class Texture : Object
    {
        internal int texWidth, texHeight;

        internal Texture() { }

        public int width => texWidth;
        public int height => texHeight;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
    }

    public class Texture2D : Texture
    {
        byte[] pixels;

        /// <summary>A placeholder for missing art: 4x4, clear.</summary>
        internal Texture2D() : this(4, 4)
        {
            Array.Clear(pixels);
        }

        /// <summary>RGBA32, every pixel (205, 205, 205, 205) until set, as a new texture in Unity.</summary>
        public Texture2D(int width, int height)
        {
            if (width <= 0 || height <= 0) throw new ArgumentException("Texture dimensions must be positive");
            texWidth = width;
            texHeight = height;
            pixels = new byte[width * height * 4];
            Array.Fill(pixels, (byte)205);
        }

        static byte ToByte(float v) => (byte)Math.Round(Mathf.Clamp01(v) * 255);

        int Wrap(int i, int size)
        {
            if (wrapMode == TextureWrapMode.Clamp) return Math.Clamp(i, 0, size - 1);
            return ((i % size) + size) % size;
        }

        /// <summary>The pixel at x, y (0, 0 is the bottom left); outside the texture the wrap mode applies.</summary>
        public Color GetPixel(int x, int y)
        {
            int i = (Wrap(y, texHeight) * texWidth + Wrap(x, texWidth)) * 4;
            return new Color(pixels[i] / 255f, pixels[i + 1] / 255f, pixels[i + 2] / 255f, pixels[i + 3] / 255f);
        }

        /// <summary>Outside the texture the wrap mode applies, as for GetPixel.</summary>
        public void SetPixel(int x, int y, Color color)
        {
            int i = (Wrap(y, texHeight) * texWidth + Wrap(x, texWidth)) * 4;
            pixels[i] = ToByte(color.r);
            pixels[i + 1] = ToByte(color.g);
            pixels[i + 2] = ToByte(color.b);
            pixels[i + 3] = ToByte(color.a);
        }

        /// <summary>Row by row from the bottom, left to right.</summary>
        public Color[] GetPixels()
        {
            var result = new Color[texWidth * texHeight];
            for (int i = 0; i < result.Length; i++) result[i] = GetPixel(i % texWidth, i / texWidth);
            return result;
        }

        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length != texWidth * texHeight) throw new ArgumentException("Array size must be at least width*height");
            for (int i = 0; i < colors.Length; i++) SetPixel(i % texWidth, i / texWidth, colors[i]);
        }

        /// <summary>New size and RGBA32 pixels, bottom row first (ImageConversion.LoadImage).</summary>
        internal void Replace(int width, int height, byte[] rgba)
        {
            texWidth = width;
            texHeight = height;
            pixels = rgba;
        }

        /// <summary>Uploads to the GPU in Unity; nothing to do here.</summary>
        public void Apply() { }

        /// <summary>An 8-bit RGBA PNG, top row first.</summary>
        public byte[] EncodeToPNG()
        {
            var raw = new byte[texHeight * (texWidth * 4 + 1)];
            for (int y = 0; y < texHeight; y++)
            {
                int row = y * (texWidth * 4 + 1);
                Buffer.BlockCopy(pixels, (texHeight - 1 - y) * texWidth * 4, raw, row + 1, texWidth * 4);
            }
            byte[] idat;
            using (var ms = new MemoryStream())
            {
                using (var z = new ZLibStream(ms, CompressionLevel.Optimal, true)) z.Write(raw, 0, raw.Length);
                idat = ms.ToArray();
            }
            var header = new byte[13];
            WriteInt(header, 0, texWidth);
            WriteInt(header, 4, texHeight);
            header[8] = 8;
            header[9] = 6;
            using (var png = new MemoryStream())
            {
                png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
                WriteChunk(png, "IHDR", header);
                WriteChunk(png, "IDAT", idat);
                WriteChunk(png, "IEND", new byte[0]);
                return png.ToArray();
            }
        }

        static void WriteInt(byte[] b, int at, int v)
        {
            b[at] = (byte)(v >> 24);
            b[at + 1] = (byte)(v >> 16);
            b[at + 2] = (byte)(v >> 8);
            b[at + 3] = (byte)v;
        }

        static void WriteChunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8];
            WriteInt(head, 0, data.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
            s.Write(head, 0, 8);
            s.Write(data, 0, data.Length);
            uint crc = Crc(Crc(0xFFFFFFFFu, head, 4, 4), data, 0, data.Length) ^ 0xFFFFFFFFu;
            var tail = new byte[4];
            WriteInt(tail, 0, (int)crc);
            s.Write(tail, 0, 4);
        }

        static uint[] crcTable;

        static uint Crc(uint crc, byte[] data, int start, int count)
        {
            if (crcTable == null)
            {
                var table = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    table[n] = c;
                }
                crcTable = table;
            }
            for (int i = start; i < start + count; i++) crc = crcTable[(crc ^ data[i]) & 0xFF] ^ (crc >> 8);
            return crc;
        }
    }
}
