// Stand-in for ZXing.Net's Unity binding (zxing.unity.dll): the non-generic BarcodeReader and the
// Decode(Color32[], width, height) form, built on the real ZXing.Net package.
using UnityEngine;

namespace ZXing
{
    public class BarcodeReader : BarcodeReaderGeneric, IBarcodeReader
    {
    }

    public static class BarcodeReaderColor32Extensions
    {
        /// <summary>
        /// Decodes a frame as Unity hands it over: Color32 pixels, rows from the bottom up.
        /// </summary>
        public static Result Decode(this IBarcodeReader reader, Color32[] rawColor32, int width, int height)
        {
            var bytes = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
            {
                int source = (height - 1 - y) * width;
                int target = y * width * 4;
                for (int x = 0; x < width; x++)
                {
                    Color32 c = rawColor32[source + x];
                    bytes[target + x * 4] = c.r;
                    bytes[target + x * 4 + 1] = c.g;
                    bytes[target + x * 4 + 2] = c.b;
                    bytes[target + x * 4 + 3] = c.a;
                }
            }
            return reader.Decode(bytes, width, height, RGBLuminanceSource.BitmapFormat.RGBA32);
        }
    }
}
