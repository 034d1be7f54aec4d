// Stands in for Xamarin.Forms.GoogleMaps' Map and UiSettings. Nothing is drawn: the map keeps its
// pins, polylines, camera and the region it shows, so that a screen can list them.
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Xamarin.Forms.GoogleMaps
{
    public sealed class UiSettings
    {
        public bool MyLocationButtonEnabled { get; set; }

        public bool RotateGesturesEnabled { get; set; } = true;
    }

    public class Map : View
    {
        CameraUpdate initialCameraUpdate;
        bool cameraMoved;

        public ObservableCollection<Pin> Pins { get; } = new ObservableCollection<Pin>();

        public ObservableCollection<Polyline> Polylines { get; } = new ObservableCollection<Polyline>();

        public UiSettings UiSettings { get; } = new UiSettings();

        public bool IsShowingUser { get; set; }

        public bool MyLocationEnabled { get; set; }

        // Where the camera is, and the region it shows.
        public CameraPosition CameraPosition { get; private set; }

        public MapSpan VisibleRegion { get; private set; }

        // The camera a map opens with; once the camera has been moved it no longer applies.
        public CameraUpdate InitialCameraUpdate
        {
            get { return initialCameraUpdate; }
            set
            {
                initialCameraUpdate = value;
                if (!cameraMoved && value != null)
                    SetCamera(value.CameraPosition);
            }
        }

        public void MoveToRegion(MapSpan mapSpan, bool animate = true)
        {
            if (mapSpan == null)
                throw new ArgumentNullException(nameof(mapSpan));
            cameraMoved = true;
            VisibleRegion = mapSpan;
            double zoom = Math.Log(360 / Math.Max(mapSpan.LongitudeDegrees, 1e-9), 2);
            CameraPosition = new CameraPosition(mapSpan.Center, Math.Max(0, Math.Min(21, zoom)));
            OnPropertyChanged(nameof(CameraPosition));
            OnPropertyChanged(nameof(VisibleRegion));
        }

        public Task<AnimationStatus> AnimateCamera(CameraUpdate cameraUpdate, TimeSpan? duration = null)
        {
            if (cameraUpdate == null)
                throw new ArgumentNullException(nameof(cameraUpdate));
            cameraMoved = true;
            SetCamera(cameraUpdate.CameraPosition);
            return Task.FromResult(AnimationStatus.Finished);
        }

        void SetCamera(CameraPosition cameraPosition)
        {
            // At zoom z the map shows 360 / 2^z degrees of longitude.
            double longitudeDegrees = 360 / Math.Pow(2, cameraPosition.Zoom);
            double latitudeDegrees = longitudeDegrees * Math.Cos(cameraPosition.Target.Latitude * Math.PI / 180);
            CameraPosition = cameraPosition;
            VisibleRegion = new MapSpan(cameraPosition.Target, Math.Min(180, latitudeDegrees), Math.Min(360, longitudeDegrees));
            OnPropertyChanged(nameof(CameraPosition));
            OnPropertyChanged(nameof(VisibleRegion));
        }
    }
}
