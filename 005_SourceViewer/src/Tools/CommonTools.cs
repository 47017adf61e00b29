using System.IO;
using System.Windows.Media.Imaging;

namespace MiveVo.Tools
{
    internal static class CommonTools
    {
        /// <summary>
        /// Image of source turned by the page rotation
        /// </summary>
        public static BitmapImage RotateImage(BitmapSource source, Rotation rotation)
        {
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(source));
            MemoryStream stream = new MemoryStream();
            encoder.Save(stream);
            stream.Position = 0;
            BitmapImage image = new BitmapImage();
            image.BeginInit();
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.StreamSource = stream;
            image.Rotation = rotation;
            image.EndInit();
            image.Freeze();
            return image;
        }
    }
}
