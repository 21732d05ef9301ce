// Stand-in for Unity's ImageConversion.LoadImage: decodes a PNG (8-bit RGB or RGBA, not interlaced) into a Texture2D.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public static class ImageConversion
    {
        /// <summary>
        /// Replaces the texture's size and pixels with the PNG's and returns true; returns false and
        /// leaves the texture as it was when the data is not a PNG this stand-in reads.
        /// </summary>
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            // markNonReadable is ignored here, so the texture stays readable. Unity's LoadImage
            // marks the texture non-readable when it is true.
            byte[] rgba = DecodePng(data, out int width, out int height);
            // JPG data also gives false here, while Unity's LoadImage decodes both PNG and JPG.
            if (rgba == null) return false;
            tex.Replace(width, height, rgba);
            return true;
        }

        public static bool LoadImage(this Texture2D tex, byte[] data) => LoadImage(tex, data, false);

        static readonly byte[] signature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        static int ReadInt(byte[] b, int at) => (b[at] << 24) | (b[at + 1] << 16) | (b[at + 2] << 8) | b[at + 3];

        /// <summary>RGBA32 rows from the bottom up (Unity's order), or null.</summary>
        static byte[] DecodePng(byte[] data, out int width, out int height)
        {
            width = height = 0;
            if (data == null || data.Length < 8) return null;
            for (int i = 0; i < 8; i++) if (data[i] != signature[i]) return null;

            int channels = 0;
            bool seenHeader = false, seenEnd = false;
            var idat = new MemoryStream();
            for (int at = 8; at + 12 <= data.Length && !seenEnd; )
            {
                int length = ReadInt(data, at);
                if (length < 0 || at + 12 + length > data.Length) return null;
                string type = System.Text.Encoding.ASCII.GetString(data, at + 4, 4);
                int start = at + 8;
                if (type == "IHDR")
                {
                    if (length < 13) return null;
                    width = ReadInt(data, start);
                    height = ReadInt(data, start + 4);
                    int bitDepth = data[start + 8], colorType = data[start + 9];
                    int compression = data[start + 10], filter = data[start + 11], interlace = data[start + 12];
                    channels = colorType == 6 ? 4 : colorType == 2 ? 3 : 0;
                    if (width <= 0 || height <= 0 || bitDepth != 8 || channels == 0 || compression != 0 || filter != 0 || interlace != 0) return null;
                    seenHeader = true;
                }
                else if (type == "IDAT") idat.Write(data, start, length);
                else if (type == "IEND") seenEnd = true;
                at = start + length + 4;
            }
            if (!seenHeader || idat.Length == 0) return null;

            int stride = width * channels;
            var raw = new byte[(long)height * (stride + 1)];
            try
            {
                idat.Position = 0;
                using (var z = new ZLibStream(idat, CompressionMode.Decompress))
                {
                    int read = 0;
                    while (read < raw.Length)
                    {
                        int n = z.Read(raw, read, raw.Length - read);
                        if (n == 0) return null;
                        read += n;
                    }
                }
            }
            catch (InvalidDataException)
            {
                return null;
            }

            // Undo each scanline's filter (PNG specification, section 9): a is the byte one pixel to
            // the left, b the byte above, c the byte above and to the left; 0 outside the image.
            var prev = new byte[stride];
            var line = new byte[stride];
            var rgba = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
            {
                int row = y * (stride + 1);
                int filterType = raw[row];
                for (int i = 0; i < stride; i++)
                {
                    int x = raw[row + 1 + i];
                    int a = i >= channels ? line[i - channels] : 0;
                    int b = prev[i];
                    int c = i >= channels ? prev[i - channels] : 0;
                    switch (filterType)
                    {
                        case 0: break;
                        case 1: x += a; break;
                        case 2: x += b; break;
                        case 3: x += (a + b) >> 1; break;
                        case 4: x += Paeth(a, b, c); break;
                        default: return null;
                    }
                    line[i] = (byte)x;
                }
                int dst = (height - 1 - y) * width * 4;
                for (int p = 0; p < width; p++)
                {
                    rgba[dst + p * 4] = line[p * channels];
                    rgba[dst + p * 4 + 1] = line[p * channels + 1];
                    rgba[dst + p * 4 + 2] = line[p * channels + 2];
                    rgba[dst + p * 4 + 3] = channels == 4 ? line[p * channels + 3] : (byte)255;
                }
                (prev, line) = (line, prev);
            }
            return rgba;
        }

        static int Paeth(int a, int b, int c)
        {
            int p = a + b - c;
            int pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            if (pa <= pb && pa <= pc) return a;
            return pb <= pc ? b : c;
        }
    }
}
