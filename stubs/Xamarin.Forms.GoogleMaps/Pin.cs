// Stands in for Xamarin.Forms.GoogleMaps' Pin, PinType, BitmapDescriptor and
// BitmapDescriptorFactory: a marker with its label, position, icon and stacking order. A draggable
// pin's Position is where the user last dropped it.
namespace Xamarin.Forms.GoogleMaps
{
    public enum PinType
    {
        Place,
        SavedPin,
        SearchResult
    }

    public sealed class BitmapDescriptor
    {
        internal BitmapDescriptor(string bundleName, View view)
        {
            BundleName = bundleName;
            View = view;
        }

        // The image file of the app bundle, when made from one.
        public string BundleName { get; }

        // The view drawn into the marker, when made from one.
        public View View { get; }
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromBundle(string bundleName)
        {
            return new BitmapDescriptor(bundleName, null);
        }

        public static BitmapDescriptor FromView(View view)
        {
            return new BitmapDescriptor(null, view);
        }
    }

    public class Pin
    {
        public string Label { get; set; }

        public Position Position { get; set; }

        public BitmapDescriptor Icon { get; set; }

        public PinType Type { get; set; }

        public int ZIndex { get; set; }

        public bool IsDraggable { get; set; }
    }
}
