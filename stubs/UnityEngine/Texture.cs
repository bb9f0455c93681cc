// Stand-in for UnityEngine's Texture, Texture2D (pixels held in memory; PNG encode/decode) and RenderTexture (nothing is rendered into it).
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, Default = 7 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        Color32[] m_Pixels;

        /// <summary>
        /// The mip chain argument is ignored and no mip levels exist, unlike Unity, which allocates
        /// them when it is true.
        /// </summary>
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            format = textureFormat;
            Resize(width, height);
        }

        public TextureFormat format { get; private set; }

        public bool Resize(int width, int height)
        {
            this.width = Math.Max(1, width);
            this.height = Math.Max(1, height);
            m_Pixels = new Color32[this.width * this.height];
            return true;
        }

        /// <summary>
        /// Here, coordinates outside the texture are dropped on write and clamped on read in
        /// GetPixel; Unity wraps or clamps both according to the texture's wrap mode, which is
        /// Repeat by default.
        /// </summary>
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < width && y < height) m_Pixels[y * width + x] = color; }
        public Color GetPixel(int x, int y) => m_Pixels[Math.Clamp(y, 0, height - 1) * width + Math.Clamp(x, 0, width - 1)];
        public void SetPixels(Color[] colors) { for (int i = 0; i < m_Pixels.Length && i < colors.Length; i++) m_Pixels[i] = colors[i]; }
        /// <summary>
        /// Both Apply overloads do nothing here, since the pixels live only in memory; in Unity,
        /// Apply uploads the pixel changes to the GPU.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }

        // Rendering is not rebuilt: reading the screen or a render texture gives blank pixels.
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true) { }

        // Writes the pixels as an 8-bit RGBA PNG.
        public byte[] EncodeToPNG()
        {
            using var ms = new MemoryStream();
            ms.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var ihdr = new byte[13];
            WriteBE(ihdr, 0, width); WriteBE(ihdr, 4, height);
            // The colour type is always RGBA, so an alpha channel is written whatever the format;
            // Unity leaves alpha out of the PNG for an RGB24 texture.
            ihdr[8] = 8; ihdr[9] = 6;
            Chunk(ms, "IHDR", ihdr);
            using (var raw = new MemoryStream())
            {
                using (var z = new ZLibStream(raw, CompressionLevel.Optimal, true))
                    for (int y = height - 1; y >= 0; y--)
                    {
                        z.WriteByte(0);
                        for (int x = 0; x < width; x++) { var c = m_Pixels[y * width + x]; z.Write(new[] { c.r, c.g, c.b, c.a }); }
                    }
                Chunk(ms, "IDAT", raw.ToArray());
            }
            Chunk(ms, "IEND", new byte[0]);
            return ms.ToArray();
        }

        // JPEG encoding is not rebuilt: the image is written as PNG, which LoadImage reads back.
        public byte[] EncodeToJPG() => EncodeToPNG();
        public byte[] EncodeToJPG(int quality) => EncodeToPNG();

        // Reads a PNG (8-bit, non-interlaced); for a JPEG only its size is read and the pixels stay blank.
        public bool LoadImage(byte[] data) => LoadImage(data, false);
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (data == null || data.Length < 8) return false;
            try
            {
                if (data[0] == 137 && data[1] == 80) return ReadPng(data);
                if (data[0] == 0xFF && data[1] == 0xD8) return ReadJpegSize(data);
            }
            catch (Exception e) { Debug.LogWarning("Texture2D.LoadImage: " + e.Message); }
            return false;
        }

        bool ReadPng(byte[] data)
        {
            int pos = 8, w = 0, h = 0, depth = 0, type = 0, interlace = 0;
            var idat = new MemoryStream();
            while (pos + 8 <= data.Length)
            {
                int len = ReadBE(data, pos);
                string kind = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4);
                if (kind == "IHDR") { w = ReadBE(data, pos + 8); h = ReadBE(data, pos + 12); depth = data[pos + 16]; type = data[pos + 17]; interlace = data[pos + 20]; }
                else if (kind == "IDAT") idat.Write(data, pos + 8, len);
                else if (kind == "IEND") break;
                pos += 12 + len;
            }
            int channels = type switch { 0 => 1, 2 => 3, 4 => 2, 6 => 4, _ => 0 };
            if (w <= 0 || h <= 0) return false;
            Resize(w, h);
            // Palette images, bit depths other than 8, and interlaced PNGs are sized but left
            // blank, yet still report success; Unity's decoder reads their pixels.
            if (depth != 8 || channels == 0 || interlace != 0) return true;
            idat.Position = 0;
            using var z = new ZLibStream(idat, CompressionMode.Decompress);
            int stride = w * channels;
            var prev = new byte[stride];
            var cur = new byte[stride];
            for (int y = 0; y < h; y++)
            {
                int filter = z.ReadByte();
                z.ReadExactly(cur, 0, stride);
                for (int i = 0; i < stride; i++)
                {
                    int a = i >= channels ? cur[i - channels] : 0, b = prev[i], c = i >= channels ? prev[i - channels] : 0;
                    int add = filter switch { 1 => a, 2 => b, 3 => (a + b) / 2, 4 => Paeth(a, b, c), _ => 0 };
                    cur[i] = (byte)(cur[i] + add);
                }
                for (int x = 0; x < w; x++)
                {
                    int o = x * channels;
                    Color32 px = channels switch
                    {
                        1 => new Color32(cur[o], cur[o], cur[o], 255),
                        2 => new Color32(cur[o], cur[o], cur[o], cur[o + 1]),
                        3 => new Color32(cur[o], cur[o + 1], cur[o + 2], 255),
                        _ => new Color32(cur[o], cur[o + 1], cur[o + 2], cur[o + 3]),
                    };
                    m_Pixels[(h - 1 - y) * w + x] = px;
                }
                (prev, cur) = (cur, prev);
            }
            return true;
        }

        bool ReadJpegSize(byte[] d)
        {
            int i = 2;
            while (i + 9 < d.Length)
            {
                if (d[i] != 0xFF) { i++; continue; }
                byte m = d[i + 1];
                int len = (d[i + 2] << 8) | d[i + 3];
                if (m >= 0xC0 && m <= 0xC3) { Resize((d[i + 7] << 8) | d[i + 8], (d[i + 5] << 8) | d[i + 6]); return true; }
                i += 2 + len;
            }
            return false;
        }

        static int Paeth(int a, int b, int c)
        {
            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }
        static int ReadBE(byte[] d, int i) => (d[i] << 24) | (d[i + 1] << 16) | (d[i + 2] << 8) | d[i + 3];
        static void WriteBE(byte[] d, int i, int v) { d[i] = (byte)(v >> 24); d[i + 1] = (byte)(v >> 16); d[i + 2] = (byte)(v >> 8); d[i + 3] = (byte)v; }
        static void Chunk(Stream s, string kind, byte[] body)
        {
            var len = new byte[4]; WriteBE(len, 0, body.Length); s.Write(len);
            var head = System.Text.Encoding.ASCII.GetBytes(kind);
            s.Write(head); s.Write(body);
            var crc = new byte[4]; WriteBE(crc, 0, (int)Crc(head, body)); s.Write(crc);
        }
        static uint Crc(byte[] a, byte[] b)
        {
            uint c = 0xFFFFFFFF;
            foreach (var arr in new[] { a, b })
                foreach (byte x in arr)
                {
                    c ^= x;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                }
            return c ^ 0xFFFFFFFF;
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { this.width = width; this.height = height; this.depth = depth; this.format = format; }
        /// <summary>
        /// Create allocates nothing and Release frees nothing here, and setting active does not
        /// redirect any rendering, unlike Unity, where these manage GPU memory and the render
        /// target.
        /// </summary>
        public bool Create() => true;
        public void Release() { }
    }
}
