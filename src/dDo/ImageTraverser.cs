using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace dDo
{
    /// <summary>
    /// Reads the pixels of a bitmap as 32-bit ARGB ints. The pixels come from a locked
    /// 32bppArgb copy, so the scanned bitmap itself stays unlocked and can still be saved.
    /// </summary>
    unsafe class ImageTraverser : IDisposable
    {
        // Kept as a field so the locked pixels behind ImageScan0AsIntPointer stay valid.
        private Bitmap argbCopy;
        private BitmapData argbData;

        public ImageTraverser(Bitmap image)
        {
            Image = image;
            Rectangle bounds = new Rectangle(0, 0, image.Width, image.Height);
            argbCopy = image.Clone(bounds, PixelFormat.Format32bppArgb);
            argbData = argbCopy.LockBits(bounds, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            ImageScan0AsIntPointer = (int*)argbData.Scan0;
        }

        public Bitmap Image { get; }

        public int ImageWidth { get { return argbData.Width; } }

        public int ImageHeight { get { return argbData.Height; } }

        // Points to the first pixel of the ARGB copy; valid until Dispose.
        public int* ImageScan0AsIntPointer { get; }

        // The pixel's color as Color.ToArgb gives it.
        public int this[int x, int y]
        {
            get { return ImageScan0AsIntPointer[y * (argbData.Stride / 4) + x]; }
        }

        // Unlocks and frees the ARGB copy; Image stays with its owner.
        public void Dispose()
        {
            argbCopy.UnlockBits(argbData);
            argbCopy.Dispose();
        }
    }
}
