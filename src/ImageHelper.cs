using System.IO;
using System.Windows.Media.Imaging;
using Valdefen.TalbeNo.Core;

namespace Valdefen.TalbeNo
{
    internal static class ImageHelper
    {
        /// <summary>
        /// Decodes the image bytes of the software's manifest entry; null when it has none.
        /// </summary>
        public static BitmapImage DecodeImage(Software software)
        {
            if (software.Image == null || software.Image.Length == 0)
                return null;

            var image = new BitmapImage();
            using (var stream = new MemoryStream(software.Image))
            {
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
            }
            image.Freeze();
            return image;
        }
    }
}
