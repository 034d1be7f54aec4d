// Stands in for FFImageLoading's CachedImage: an Image with the loading options the app sets.
// Nothing is downloaded or cached here; the image shows its Source as a Xamarin.Forms Image does,
// and keeps the placeholders and options.
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        // Shown while Source loads.
        public ImageSource LoadingPlaceholder { get; set; }

        // Shown when Source fails to load.
        public ImageSource ErrorPlaceholder { get; set; }

        public bool DownsampleToViewSize { get; set; }

        public bool BitmapOptimizations { get; set; }

        public int RetryCount { get; set; }
    }
}
