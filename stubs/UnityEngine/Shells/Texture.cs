// Stands in for Unity's engine API: Texture, Texture2D and Texture3D; pixels live in memory, the screen read back is blank (black), and PNG is encoded and decoded for real.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public class Texture : Object
    {
        internal int m_width;
        internal int m_height;

        public int width { get { return m_width; } }
        public int height { get { return m_height; } }
        public int anisoLevel { get; set; } = 1;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture3D : Texture
    {
        internal int m_depth;

        public int depth { get { return m_depth; } }
    }

    public class Texture2D : Texture
    {
        private static readonly byte[] s_signature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        private Color[] m_pixels;
        private readonly bool m_mipChain;

        internal Texture2D() : this(1, 1)
        {
        }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            m_width = Math.Max(width, 1);
            m_height = Math.Max(height, 1);
            m_mipChain = mipChain;
            m_pixels = new Color[m_width * m_height];
        }

        public int mipmapCount
        {
            get
            {
                if (!m_mipChain)
                {
                    return 1;
                }
                int count = 1;
                for (int size = Math.Max(m_width, m_height); size > 1; size /= 2)
                {
                    count++;
                }
                return count;
            }
        }

        public Color[] GetPixels(int miplevel)
        {
            Color[] level = (Color[])m_pixels.Clone();
            int w = m_width;
            int h = m_height;
            for (int m = 0; m < miplevel; m++)
            {
                int nw = Math.Max(w / 2, 1);
                int nh = Math.Max(h / 2, 1);
                Color[] next = new Color[nw * nh];
                for (int y = 0; y < nh; y++)
                {
                    for (int x = 0; x < nw; x++)
                    {
                        int x0 = Math.Min(x * 2, w - 1), x1 = Math.Min(x * 2 + 1, w - 1);
                        int y0 = Math.Min(y * 2, h - 1), y1 = Math.Min(y * 2 + 1, h - 1);
                        Color sum = Add(Add(level[y0 * w + x0], level[y0 * w + x1]), Add(level[y1 * w + x0], level[y1 * w + x1]));
                        next[y * nw + x] = sum * 0.25f;
                    }
                }
                level = next;
                w = nw;
                h = nh;
            }
            return level;
        }

        public void SetPixels(Color[] colors)
        {
            SetPixels(colors, 0);
        }

        public void SetPixels(Color[] colors, int miplevel)
        {
            if (miplevel == 0)
            {
                Array.Copy(colors, m_pixels, Math.Min(colors.Length, m_pixels.Length));
            }
        }

        public Color GetPixelBilinear(float u, float v)
        {
            float fx = u * m_width - 0.5f;
            float fy = v * m_height - 0.5f;
            int x0 = (int)Math.Floor(fx);
            int y0 = (int)Math.Floor(fy);
            float tx = fx - x0;
            float ty = fy - y0;
            Color bottom = Color.Lerp(Pixel(x0, y0), Pixel(x0 + 1, y0), tx);
            Color top = Color.Lerp(Pixel(x0, y0 + 1), Pixel(x0 + 1, y0 + 1), tx);
            return Color.Lerp(bottom, top, ty);
        }

        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            for (int y = 0; y < (int)source.height; y++)
            {
                for (int x = 0; x < (int)source.width; x++)
                {
                    int px = destX + x;
                    int py = destY + y;
                    if (px < m_width && py < m_height)
                    {
                        m_pixels[py * m_width + px] = Color.black;
                    }
                }
            }
        }

        public void Apply()
        {
        }

        public byte[] EncodeToPNG()
        {
            byte[] raw = new byte[m_height * (m_width * 4 + 1)];
            int i = 0;
            for (int y = m_height - 1; y >= 0; y--)
            {
                raw[i++] = 0;
                for (int x = 0; x < m_width; x++)
                {
                    Color32 c = m_pixels[y * m_width + x];
                    raw[i++] = c.r;
                    raw[i++] = c.g;
                    raw[i++] = c.b;
                    raw[i++] = c.a;
                }
            }
            using (MemoryStream png = new MemoryStream())
            {
                png.Write(s_signature, 0, s_signature.Length);
                byte[] header = new byte[13];
                WriteInt(header, 0, m_width);
                WriteInt(header, 4, m_height);
                header[8] = 8;
                header[9] = 6;
                WriteChunk(png, "IHDR", header);
                using (MemoryStream compressed = new MemoryStream())
                {
                    using (ZLibStream zlib = new ZLibStream(compressed, CompressionLevel.Optimal, true))
                    {
                        zlib.Write(raw, 0, raw.Length);
                    }
                    WriteChunk(png, "IDAT", compressed.ToArray());
                }
                WriteChunk(png, "IEND", new byte[0]);
                return png.ToArray();
            }
        }

        public bool LoadImage(byte[] data)
        {
            if (data == null || data.Length < 33 || !data.AsSpan(0, 8).SequenceEqual(s_signature))
            {
                return false;
            }
            int width = 0, height = 0, channels = 0;
            MemoryStream idat = new MemoryStream();
            for (int pos = 8; pos + 8 <= data.Length;)
            {
                int length = ReadInt(data, pos);
                string type = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4);
                if (type == "IHDR")
                {
                    width = ReadInt(data, pos + 8);
                    height = ReadInt(data, pos + 12);
                    int colorType = data[pos + 17];
                    channels = colorType == 6 ? 4 : (colorType == 2 ? 3 : 0);
                    if (data[pos + 16] != 8 || channels == 0 || data[pos + 20] != 0)
                    {
                        return false;
                    }
                }
                else if (type == "IDAT")
                {
                    idat.Write(data, pos + 8, length);
                }
                pos += length + 12;
            }
            byte[] raw;
            using (ZLibStream zlib = new ZLibStream(new MemoryStream(idat.ToArray()), CompressionMode.Decompress))
            using (MemoryStream output = new MemoryStream())
            {
                zlib.CopyTo(output);
                raw = output.ToArray();
            }
            int stride = width * channels;
            if (width <= 0 || raw.Length < height * (stride + 1))
            {
                return false;
            }
            byte[] previous = new byte[stride];
            Color[] pixels = new Color[width * height];
            for (int row = 0; row < height; row++)
            {
                int start = row * (stride + 1);
                byte filter = raw[start];
                byte[] line = new byte[stride];
                for (int b = 0; b < stride; b++)
                {
                    int left = b >= channels ? line[b - channels] : 0;
                    int up = previous[b];
                    int upLeft = b >= channels ? previous[b - channels] : 0;
                    line[b] = (byte)(raw[start + 1 + b] + Predict(filter, left, up, upLeft));
                }
                int y = height - 1 - row;
                for (int x = 0; x < width; x++)
                {
                    int p = x * channels;
                    pixels[y * width + x] = new Color32(line[p], line[p + 1], line[p + 2], channels == 4 ? line[p + 3] : (byte)255);
                }
                previous = line;
            }
            m_width = width;
            m_height = height;
            m_pixels = pixels;
            return true;
        }

        private Color Pixel(int x, int y)
        {
            x = Math.Clamp(x, 0, m_width - 1);
            y = Math.Clamp(y, 0, m_height - 1);
            return m_pixels[y * m_width + x];
        }

        private static Color Add(Color a, Color b)
        {
            return new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a);
        }

        private static int Predict(byte filter, int left, int up, int upLeft)
        {
            switch (filter)
            {
                case 1: return left;
                case 2: return up;
                case 3: return (left + up) / 2;
                case 4:
                    int p = left + up - upLeft;
                    int pa = Math.Abs(p - left), pb = Math.Abs(p - up), pc = Math.Abs(p - upLeft);
                    return pa <= pb && pa <= pc ? left : (pb <= pc ? up : upLeft);
                default: return 0;
            }
        }

        private static void WriteChunk(Stream stream, string type, byte[] data)
        {
            byte[] length = new byte[4];
            WriteInt(length, 0, data.Length);
            stream.Write(length, 0, 4);
            byte[] body = new byte[4 + data.Length];
            System.Text.Encoding.ASCII.GetBytes(type, 0, 4, body, 0);
            Array.Copy(data, 0, body, 4, data.Length);
            stream.Write(body, 0, body.Length);
            byte[] crc = new byte[4];
            WriteInt(crc, 0, (int)Crc32(body));
            stream.Write(crc, 0, 4);
        }

        private static uint Crc32(byte[] bytes)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in bytes)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
                }
            }
            return ~crc;
        }

        private static void WriteInt(byte[] buffer, int offset, int value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        private static int ReadInt(byte[] buffer, int offset)
        {
            return (buffer[offset] << 24) | (buffer[offset + 1] << 16) | (buffer[offset + 2] << 8) | buffer[offset + 3];
        }
    }
}
