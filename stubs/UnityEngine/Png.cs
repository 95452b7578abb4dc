// Stand-in for Unity's engine: the small PNG codec behind Texture2D.LoadImage and EncodeToPNG
// (non-interlaced grayscale, RGB, palette, grayscale+alpha and RGBA; rows flipped to Unity's bottom-up order).
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    internal static class Png
    {
        static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        internal static bool TryDecode(byte[] data, out int width, out int height, out Color32[] pixels)
        {
            width = height = 0; pixels = null;
            try { return Decode(data, out width, out height, out pixels); }
            catch (Exception) { return false; }
        }

        static int BE(byte[] b, int o) => b[o] << 24 | b[o + 1] << 16 | b[o + 2] << 8 | b[o + 3];

        static bool Decode(byte[] data, out int width, out int height, out Color32[] pixels)
        {
            width = height = 0; pixels = null;
            if (data == null || data.Length < 8) return false;
            for (var i = 0; i < 8; i++) if (data[i] != Signature[i]) return false;
            int depth = 0, colorType = 0, interlace = 0;
            byte[] palette = null, trns = null;
            var idat = new MemoryStream();
            for (var pos = 8; pos + 8 <= data.Length;)
            {
                var len = BE(data, pos);
                var type = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4);
                var start = pos + 8;
                if (type == "IHDR") { width = BE(data, start); height = BE(data, start + 4); depth = data[start + 8]; colorType = data[start + 9]; interlace = data[start + 12]; }
                else if (type == "PLTE") palette = data.AsSpan(start, len).ToArray();
                else if (type == "tRNS") trns = data.AsSpan(start, len).ToArray();
                else if (type == "IDAT") idat.Write(data, start, len);
                else if (type == "IEND") break;
                pos = start + len + 4;
            }
            if (width <= 0 || height <= 0 || interlace != 0) return false;
            int channels = colorType switch { 0 => 1, 2 => 3, 3 => 1, 4 => 2, 6 => 4, _ => 0 };
            if (channels == 0 || (colorType == 3 && palette == null)) return false;
            int bitsPerPixel = channels * depth, stride = (width * bitsPerPixel + 7) / 8, bpp = Math.Max(1, bitsPerPixel / 8);

            idat.Position = 0;
            var raw = new MemoryStream();
            using (var z = new ZLibStream(idat, CompressionMode.Decompress)) z.CopyTo(raw);
            var buf = raw.ToArray();
            if (buf.Length < (stride + 1) * height) return false;

            var rows = new byte[height * stride];
            for (var y = 0; y < height; y++)
            {
                int filter = buf[y * (stride + 1)], src = y * (stride + 1) + 1, dst = y * stride;
                for (var x = 0; x < stride; x++)
                {
                    int a = x >= bpp ? rows[dst + x - bpp] : 0, b = y > 0 ? rows[dst - stride + x] : 0, c = x >= bpp && y > 0 ? rows[dst - stride + x - bpp] : 0;
                    int v = buf[src + x];
                    switch (filter)
                    {
                        case 1: v += a; break;
                        case 2: v += b; break;
                        case 3: v += (a + b) / 2; break;
                        case 4:
                            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
                            v += pa <= pb && pa <= pc ? a : pb <= pc ? b : c; break;
                    }
                    rows[dst + x] = (byte)v;
                }
            }

            // sample n of a row as 0..255 (16-bit keeps the high byte; low depths are scaled up)
            int Sample(int rowStart, int n)
            {
                if (depth == 8) return rows[rowStart + n];
                if (depth == 16) return rows[rowStart + n * 2];
                int bit = n * depth, v = rows[rowStart + bit / 8] >> (8 - depth - bit % 8) & ((1 << depth) - 1);
                return colorType == 3 ? v : v * 255 / ((1 << depth) - 1);
            }

            pixels = new Color32[width * height];
            for (var y = 0; y < height; y++)
            {
                int rs = y * stride, outRow = (height - 1 - y) * width;
                for (var x = 0; x < width; x++)
                {
                    int s = x * channels;
                    Color32 c;
                    switch (colorType)
                    {
                        case 0: { var g = (byte)Sample(rs, s); c = new Color32(g, g, g, 255); break; }
                        case 2: c = new Color32((byte)Sample(rs, s), (byte)Sample(rs, s + 1), (byte)Sample(rs, s + 2), 255); break;
                        case 3:
                            {
                                var i = Sample(rs, s);
                                if (i * 3 + 2 >= palette.Length) return false;
                                c = new Color32(palette[i * 3], palette[i * 3 + 1], palette[i * 3 + 2], trns != null && i < trns.Length ? trns[i] : (byte)255);
                                break;
                            }
                        case 4: { var g = (byte)Sample(rs, s); c = new Color32(g, g, g, (byte)Sample(rs, s + 1)); break; }
                        default: c = new Color32((byte)Sample(rs, s), (byte)Sample(rs, s + 1), (byte)Sample(rs, s + 2), (byte)Sample(rs, s + 3)); break;
                    }
                    pixels[outRow + x] = c;
                }
            }
            return true;
        }

        internal static byte[] Encode(int width, int height, Color32[] pixels)
        {
            var raw = new byte[(width * 4 + 1) * height];
            for (var y = 0; y < height; y++)
            {
                int o = y * (width * 4 + 1) + 1, src = (height - 1 - y) * width;
                for (var x = 0; x < width; x++)
                {
                    var p = pixels[src + x];
                    raw[o++] = p.r; raw[o++] = p.g; raw[o++] = p.b; raw[o++] = p.a;
                }
            }
            var compressed = new MemoryStream();
            using (var z = new ZLibStream(compressed, CompressionLevel.Optimal, true)) z.Write(raw, 0, raw.Length);

            var png = new MemoryStream();
            png.Write(Signature, 0, 8);
            var ihdr = new byte[13];
            WriteBE(ihdr, 0, width); WriteBE(ihdr, 4, height);
            ihdr[8] = 8; ihdr[9] = 6;
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", compressed.ToArray());
            Chunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        static void WriteBE(byte[] b, int o, int v) { b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v; }

        static void Chunk(Stream s, string type, byte[] body)
        {
            var head = new byte[8];
            WriteBE(head, 0, body.Length);
            System.Text.Encoding.ASCII.GetBytes(type, 0, 4, head, 4);
            s.Write(head, 0, 8);
            s.Write(body, 0, body.Length);
            var crc = Crc(Crc(0xFFFFFFFF, head, 4, 4), body, 0, body.Length) ^ 0xFFFFFFFF;
            var c = new byte[4];
            WriteBE(c, 0, (int)crc);
            s.Write(c, 0, 4);
        }

        static uint[] _table;
        static uint Crc(uint crc, byte[] b, int off, int len)
        {
            if (_table == null)
            {
                var t = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    var c = n;
                    for (var k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                    t[n] = c;
                }
                _table = t;
            }
            for (var i = off; i < off + len; i++) crc = _table[(crc ^ b[i]) & 0xFF] ^ (crc >> 8);
            return crc;
        }
    }
}
