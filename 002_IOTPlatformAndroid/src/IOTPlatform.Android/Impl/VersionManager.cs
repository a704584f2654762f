/*
 * Downloads an APK from a URL, reports the outcome to the page that asked, then starts the
 * install. Update clears the abort flag and starts the download without awaiting it; the whole
 * file is read into memory, saved under the app data Download folder, and its path kept for
 * InstallApk. The page learns the outcome through an "AppUpdate" message carrying 100 on success
 * or -2 on failure; pages other than AboutTZPage and UpgradeVersionPage get no message.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using IOTPlatform.Pages.Me;
using IOTPlatform.Services;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(IOTPlatform.Droid.Impl.VersionManager))]
namespace IOTPlatform.Droid.Impl
{
    /// <summary>
    /// 下载新版本安装包并安装
    /// </summary>
    public class VersionManager : IVersionManager
    {
        static readonly HttpClient s_client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        string m_apkPath;
        bool m_abort;

        public void Update(string apkurl, ContentPage page)
        {
            m_abort = false;
            Android.Widget.Toast.Screen.Enqueue("[download] " + apkurl);
            _ = DownloadAsync(apkurl, page);
        }

        async Task DownloadAsync(string apkurl, ContentPage page)
        {
            double progress;
            try
            {
                var response = await s_client.GetAsync(apkurl);
                // The abort flag is checked only here, after the response has been received, so an
                // abort after this point still saves and installs the file.
                if (!response.IsSuccessStatusCode || m_abort)
                {
                    progress = -2;
                }
                else
                {
                    var bytes = await response.Content.ReadAsByteArrayAsync();
                    var dir = Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "Download");
                    Directory.CreateDirectory(dir);
                    // The file name is the last segment of the URL path, so .../files/app.apk is
                    // saved as app.apk; an existing file of that name is overwritten.
                    m_apkPath = Path.Combine(dir, Path.GetFileName(new Uri(apkurl).LocalPath));
                    File.WriteAllBytes(m_apkPath, bytes);
                    progress = 100;
                }
            }
            catch (Exception)
            {
                progress = -2;
            }
            Notify(page, progress);
            // The install only follows a success, and InstallApk does nothing while no file has
            // been saved.
            if (progress == 100)
            {
                InstallApk();
            }
        }

        static void Notify(ContentPage page, double progress)
        {
            if (page is AboutTZPage about)
            {
                MessagingCenter.Send(about, "AppUpdate", progress);
            }
            else if (page is UpgradeVersionPage upgrade)
            {
                MessagingCenter.Send(upgrade, "AppUpdate", progress);
            }
        }

        public void StartInstallN()
        {
            InstallApk();
        }

        public void InstallApk()
        {
            if (!string.IsNullOrEmpty(m_apkPath))
            {
                Android.Widget.Toast.Screen.Enqueue("[install] " + m_apkPath);
            }
        }

        public void AbortDownload()
        {
            m_abort = true;
        }
    }
}
