// Stand-in for Plugin.Media (Xam.Plugin.Media): a photo file taken or picked on the phone.
// The phone's camera and album give a blank placeholder photo (a 1x1 JPEG) in the app data folder.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Plugin.Media.Abstractions
{
    public class MediaFile
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Stream GetStream()
        {
            return File.OpenRead(Path);
        }
    }
}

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
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
    }

    public class StoreCameraMediaOptions : PickMediaOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
    }
}

namespace Plugin.Media
{
    using Plugin.Media.Abstractions;

    public class CrossMedia
    {
        static readonly CrossMedia s_current = new CrossMedia();

        public static CrossMedia Current => s_current;

        /// <summary>
        /// These are fixed true. The real plugin checks the device.
        /// </summary>
        public bool IsCameraAvailable => true;
        public bool IsTakePhotoSupported => true;
        public bool IsPickPhotoSupported => true;

        public Task<bool> Initialize() => Task.FromResult(true);

        /// <summary>
        /// Writes the same placeholder bytes each time and ignores PhotoSize. It never gives null,
        /// though the real plugin returns null when the user cancels. PickPhotoAsync below
        /// overwrites one file.
        /// </summary>
        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            var dir = Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, options?.Directory ?? "Pictures");
            return Task.FromResult(WritePlaceholder(dir, options?.Name ?? "photo.jpg"));
        }

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
        {
            var dir = Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "Album");
            return Task.FromResult(WritePlaceholder(dir, "album.jpg"));
        }

        static MediaFile WritePlaceholder(string dir, string name)
        {
            Directory.CreateDirectory(dir);
            var path = Path.Combine(dir, name);
            File.WriteAllBytes(path, Convert.FromBase64String(BlankJpeg));
            return new MediaFile(path);
        }

        const string BlankJpeg =
            "/9j/4AAQSkZJRgABAQEASABIAAD/2wBDAP//////////////////////////////////////////////////////////////////////////////////////wgALCAABAAEBAREA/8QAFBABAAAAAAAAAAAAAAAAAAAAAP/aAAgBAQABPxA=";
    }
}
