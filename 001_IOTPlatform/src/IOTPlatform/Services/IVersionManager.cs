/*
 * Covers starting an APK update from a URL, installing, and aborting downloads.
 */
using Xamarin.Forms;

namespace IOTPlatform.Services
{
    public interface IVersionManager
    {
        void Update(string apkurl, ContentPage page);
        void StartInstallN();
        void InstallApk();
        void AbortDownload();
    }
}
