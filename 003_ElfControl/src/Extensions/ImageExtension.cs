using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;

namespace ElfControl.Extensions
{
    /// <summary>
    /// Screenshots (encoded image bytes) to drawing and WPF images, turned to the screen direction
    /// (ScreenDirection: 0 HomeDown as taken, 1 HomeRight a quarter turn left, 2 HomeLeft a quarter turn right).
    /// </summary>
    public static class ImageExtension
    {
        public static Image ToImage(this byte[] bytes)
        {
            using var stream = new MemoryStream(bytes);
            using var image = Image.FromStream(stream);
            return new Bitmap(image);
        }

        public static byte[] ToRotateByte(this byte[] bytes, int direction)
        {
            if (bytes == null || bytes.Length == 0 || direction == 0)
                return bytes;
            using var image = bytes.ToImage();
            var format = image.RawFormat;
            image.RotateFlip(direction == 1 ? RotateFlipType.Rotate270FlipNone : RotateFlipType.Rotate90FlipNone);
            using var output = new MemoryStream();
            image.Save(output, format.Equals(ImageFormat.Jpeg) ? ImageFormat.Jpeg : ImageFormat.Png);
            return output.ToArray();
        }

        public static BitmapImage ToBitmapImage(this byte[] bytes, System.Windows.Media.Imaging.Rotation rotation = System.Windows.Media.Imaging.Rotation.Rotate0)
        {
            if (bytes == null || bytes.Length == 0)
                return null;
            var image = new BitmapImage();
            image.BeginInit();
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.Rotation = rotation;
            image.StreamSource = new MemoryStream(bytes);
            image.EndInit();
            image.Freeze();
            return image;
        }

        public static BitmapSource ToBitmapSource(Bitmap bitmap)
        {
            using var stream = new MemoryStream();
            bitmap.Save(stream, ImageFormat.Png);
            return stream.ToArray().ToBitmapImage();
        }
    }
}
