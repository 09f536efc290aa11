// Stand-in for the Unity build of ZXing.Net (zxing.unity.dll): its non-generic BarcodeWriter, whose
// Write returns UnityEngine.Color32[] for Texture2D.SetPixels32, as the game's QRSMS calls it. It runs
// over the NuGet package ZXing.Net 0.16.11 (BarcodeWriter<T>), whose .NET builds have no
// non-generic BarcodeWriter, so there is no clash.
using UnityEngine;
using ZXing.Common;
using ZXing.Rendering;

namespace ZXing
{
    public class BarcodeWriter : BarcodeWriter<Color32[]>
    {
        public BarcodeWriter() { Renderer = new Color32Renderer(); }
    }

    // As zxing.unity's Color32Renderer: one pixel per matrix cell, row-major, the matrix's top row
    // (y = 0) first; a set cell is opaque black, an unset one opaque white. Unity's SetPixels32 takes
    // the bottom row first, so the texture shows the code flipped upside down, as it does in Unity
    // (scanners read mirrored codes). Read back as RGBA32 bytes in the same order, it decodes as is.
    internal class Color32Renderer : IBarcodeRenderer<Color32[]>
    {
        public Color32[] Render(BitMatrix matrix, BarcodeFormat format, string content) => Render(matrix, format, content, null);

        public Color32[] Render(BitMatrix matrix, BarcodeFormat format, string content, EncodingOptions options)
        {
            var black = new Color32(0, 0, 0, 255);
            var white = new Color32(255, 255, 255, 255);
            var result = new Color32[matrix.Width * matrix.Height];
            for (int y = 0; y < matrix.Height; y++)
                for (int x = 0; x < matrix.Width; x++)
                    result[y * matrix.Width + x] = matrix[x, y] ? black : white;
            return result;
        }
    }
}
