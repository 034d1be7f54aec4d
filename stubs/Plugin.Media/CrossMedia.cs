// Stands in for the Xam.Plugin.Media camera and gallery (CrossMedia.Current, MediaFile and the
// options), on a machine without a phone: the photo the camera takes or the gallery gives is the
// file named by ZENTETO_PHOTO; with none set, the user is taken to have cancelled (null). A taken
// photo is saved, as a camera would, under Directory/Name in the app's data folder.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize
    {
        Small,
        Medium,
        Large,
        Full
    }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
    }

    public class StoreCameraMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
        public string Directory { get; set; }
        public string Name { get; set; }
    }

    public class MediaFile : IDisposable
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        // Each call opens the file anew, so every caller gets a stream of its own that stays
        // readable after the MediaFile is disposed.
        public Stream GetStream()
        {
            return File.OpenRead(Path);
        }

        public void Dispose()
        {
        }
    }

    public interface IMedia
    {
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        bool IsPickPhotoSupported { get; }

        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);

        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new FileMedia();
    }

    class FileMedia : IMedia
    {
        public bool IsCameraAvailable => true;
        public bool IsTakePhotoSupported => true;
        public bool IsPickPhotoSupported => true;

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            var photo = Photo();
            if (photo == null)
                return Task.FromResult<MediaFile>(null);
            var folder = Path.Combine(FileSystem.AppDataDirectory, options.Directory ?? "");
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, options.Name ?? Path.GetFileName(photo));
            File.Copy(photo, path, true);
            return Task.FromResult(new MediaFile(path));
        }

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
        {
            var photo = Photo();
            return Task.FromResult(photo == null ? null : new MediaFile(photo));
        }

        static string Photo()
        {
            var photo = Environment.GetEnvironmentVariable("ZENTETO_PHOTO");
            return string.IsNullOrEmpty(photo) ? null : photo;
        }
    }
}
