// Stand-in for the imaging members of WPF's PresentationCore that the add-in's ribbon icons go through
// (Utils.ConvertFromImage): an image source holding the pixels of a GDI bitmap.
using System;
using System.Drawing;

namespace System.Windows.Media
{
    public abstract class ImageSource
    {
        /// <summary>The pixels, for a host that draws the image.</summary>
        public Bitmap Bitmap { get; protected set; }

        public virtual double Width => Bitmap.Width;

        public virtual double Height => Bitmap.Height;
    }
}

namespace System.Windows.Media.Imaging
{
    public abstract class BitmapSource : ImageSource
    {
    }

    internal sealed class GdiBitmapSource : BitmapSource
    {
        internal GdiBitmapSource(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }
    }

    public class BitmapSizeOptions
    {
        private BitmapSizeOptions()
        {
        }

        public static BitmapSizeOptions FromEmptyOptions()
        {
            return new BitmapSizeOptions();
        }
    }
}

namespace System.Windows.Interop
{
    using System.Windows.Media.Imaging;

    public static class Imaging
    {
        /// <summary>Copies the bitmap behind the handle, cut to <paramref name="sourceRect"/> unless it is empty.</summary>
        public static BitmapSource CreateBitmapSourceFromHBitmap(IntPtr bitmap, IntPtr palette, Int32Rect sourceRect, BitmapSizeOptions sizeOptions)
        {
            Bitmap image = Image.FromHbitmap(bitmap);
            if (!sourceRect.IsEmpty)
            {
                image = image.Clone(new Rectangle(sourceRect.X, sourceRect.Y, sourceRect.Width, sourceRect.Height), image.PixelFormat);
            }
            return new GdiBitmapSource(image);
        }
    }
}
