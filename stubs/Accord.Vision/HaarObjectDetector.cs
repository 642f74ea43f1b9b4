// Stand-in for Accord.Vision's Haar cascade face detector (not served; a real cascade would
// outgrow its one caller). It finds face-like regions from the pixels: each connected blob of
// skin-coloured pixels at least minSize across, of a face's proportions, gives one rectangle.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Accord.Vision.Detection
{
    public class HaarCascade
    {
    }

    public enum ObjectDetectorSearchMode
    {
        NoOverlap = 2
    }

    public enum ObjectDetectorScalingMode
    {
        GreaterToSmaller = 0
    }

    public class HaarObjectDetector
    {
        private readonly int _minSize;

        public HaarObjectDetector(HaarCascade cascade, int minSize, ObjectDetectorSearchMode searchMode, float scaleFactor, ObjectDetectorScalingMode scalingMode)
        {
            _minSize = minSize;
        }

        public bool UseParallelProcessing { get; set; }

        public int Channel { get; set; }

        private static bool IsSkin(int p)
        {
            int r = (p >> 16) & 255, g = (p >> 8) & 255, b = p & 255;
            int max = Math.Max(r, Math.Max(g, b)), min = Math.Min(r, Math.Min(g, b));
            return r > 95 && g > 40 && b > 20 && max - min > 15 && Math.Abs(r - g) > 15 && r > g && r > b;
        }

        public Rectangle[] ProcessFrame(Bitmap image)
        {
            int w = image.Width, h = image.Height;
            var px = new int[w * h];
            // Read through LockBits: libgdiplus crashes when a bitmap that was drawn from is turned.
            BitmapData d = image.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            for (int y = 0; y < h; y++)
                Marshal.Copy(d.Scan0 + y * d.Stride, px, y * w, w);
            image.UnlockBits(d);
            var seen = new bool[w * h];
            var found = new List<Rectangle>();
            var stack = new Stack<int>();
            for (int start = 0; start < px.Length; start++)
            {
                if (seen[start] || !IsSkin(px[start])) continue;
                int left = w, top = h, right = 0, bottom = 0;
                seen[start] = true;
                stack.Push(start);
                while (stack.Count > 0)
                {
                    int i = stack.Pop(), x = i % w, y = i / w;
                    left = Math.Min(left, x); right = Math.Max(right, x); top = Math.Min(top, y); bottom = Math.Max(bottom, y);
                    foreach (int n in new[] { x > 0 ? i - 1 : -1, x < w - 1 ? i + 1 : -1, y > 0 ? i - w : -1, y < h - 1 ? i + w : -1 })
                        if (n >= 0 && !seen[n] && IsSkin(px[n]))
                        {
                            seen[n] = true;
                            stack.Push(n);
                        }
                }
                int bw = right - left + 1, bh = bottom - top + 1;
                if (bw >= _minSize && bh >= _minSize && bw * 5 >= bh * 2 && bh * 5 >= bw * 2)
                    found.Add(new Rectangle(left, top, bw, bh));
            }
            return found.ToArray();
        }
    }
}

namespace Accord.Vision.Detection.Cascades
{
    public class FaceHaarCascade : HaarCascade
    {
    }
}
