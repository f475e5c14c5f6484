// Stands in for the phone runtime's imaging (System.Windows.Media, System.Windows.Media.Imaging):
// SkiaSharp decodes and encodes the pictures.
using System.IO;
using SkiaSharp;

namespace System.Windows.Media
{
    public abstract class ImageSource { }
}

namespace System.Windows.Media.Imaging
{
    public abstract class BitmapSource : ImageSource
    {
        internal SKBitmap Pixels;

        public int PixelWidth => Pixels.Width;
        public int PixelHeight => Pixels.Height;
    }

    public class BitmapImage : BitmapSource
    {
        public BitmapImage() { }

        // Decodes the picture file from the app's folder.
        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
            Pixels = SKBitmap.Decode(uriSource.OriginalString);
        }

        // The file shown, until SetSource replaces it.
        public Uri UriSource { get; private set; }

        public void SetSource(Stream streamSource)
        {
            UriSource = null;
            Pixels = SKBitmap.Decode(streamSource);
        }
    }

    public class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(BitmapSource source) { Pixels = source.Pixels.Copy(); }

        public void SaveJpeg(Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality)
        {
            using SKBitmap sized = Pixels.Resize(new SKImageInfo(targetWidth, targetHeight), SKSamplingOptions.Default);
            sized.Encode(targetStream, SKEncodedImageFormat.Jpeg, quality);
        }
    }
}
