// Stand-in for Plugin.Media (Xam.Plugin.Media): a photo file taken or picked on the phone.
using System.IO;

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
