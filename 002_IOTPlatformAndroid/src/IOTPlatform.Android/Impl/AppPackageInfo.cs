using System;

[assembly: Xamarin.Forms.Dependency(typeof(IOTPlatform.Droid.Impl.AppPackageInfo))]
namespace IOTPlatform.Droid.Impl
{
    public class AppPackageInfo : IAppInfos
    {
        /// <summary>
        /// Static, so every instance shares the context and PackageManager captured by the static
        /// constructor.
        /// </summary>
        static Android.Content.Context m_context;
        static Android.Content.PM.PackageManager m_packageManager;

        static AppPackageInfo()
        {
            m_context = MainActivity.Current;
            m_packageManager = m_context.PackageManager;
        }
        public string AppPackageID
        {
            get
            {
                return m_context.PackageName;
            }
        }

        public string AppVersion
        {
            get
            {
                // The Activities flag also asks for activity info, but only VersionName is read
                // from the result.
                var info = m_packageManager.GetPackageInfo(AppPackageID, Android.Content.PM.PackageInfoFlags.Activities);
                return info.VersionName;
            }
        }

        public string AppPackageName 
        { 
            get
            {
                // Flag 0 requests no extra metadata; the label is resolved from the
                // ApplicationInfo rather than read from a field.
                var appInfo = m_packageManager.GetApplicationInfo(AppPackageID, 0);
                return m_packageManager.GetApplicationLabel(appInfo);
            }
        }

        public void AppJumpDownLoad(string url)
        {
            //跳转应用市场地址
            var _context = MainActivity.Current;
            string pageName_huawei = "com.huawei.appmarket";
            string pageName_other = "com.tencent.android.qqdownloader";
            // The second package name is checked first, so when both stores are installed it wins.
            if (isAvilible(_context.ApplicationContext, pageName_other))
            {
                launchAppDetail(pageName_other, "com.tencent.pangu.link.LinkProxyActivity");
            }
            else if (isAvilible(_context.ApplicationContext, pageName_huawei))
            {
                launchAppDetail(pageName_huawei,
                    "com.huawei.appmarket.service.externalapi.view.ThirdApiActivity");
            }
            else
            {
                // Fallback when neither store package is installed: ActionView on an https URI
                // lets the system choose a browser.
                var uri = Android.Net.Uri.Parse("https://appgallery.cloud.huawei.com/ag/n/app/YOUR_APP_ID?channelId=%E5%95%86%E5%9F%8E&id=YOUR_LISTING_ID&s=YOUR_SIGNATURE&detailType=0&v=");
                var launchBrowser = new Android.Content.Intent(Android.Content.Intent.ActionView, uri);
                _context.StartActivity(launchBrowser);
            }
        }

        public void launchAppDetail(string marketPkg, string marketPage)
        {
            try
            {
                string appPkg = AppPackageID;

                // Without a package id the market URI would be incomplete, so nothing is launched.
                if (string.IsNullOrEmpty(appPkg))
                {
                    return;
                }

                var _context = MainActivity.Current;
                Android.Net.Uri uri = Android.Net.Uri.Parse("market://details?id=" + appPkg);
                Android.Content.Intent intent = new Android.Content.Intent(Android.Content.Intent.ActionView, uri);
                // SetPackage limits the intent to the chosen store app; an empty marketPkg leaves
                // the choice to the system.
                if (!string.IsNullOrEmpty(marketPkg))
                {
                    intent.SetPackage(marketPkg);
                }
                // NewTask starts the store activity in its own task.
                intent.AddFlags(Android.Content.ActivityFlags.NewTask);
                _context.StartActivity(intent);

            }
            catch (Exception e)
            {
                // Any failure to start the activity, for example when nothing handles the market
                // URI, is caught, and the method returns without a result.
                e.ToString();
            }
        }

        /// <summary>
        /// Linear scan of the installed packages, with exact, case-sensitive name comparison.
        /// Returns false when the list is null or no name matches.
        /// </summary>
        public static bool isAvilible(Android.Content.Context context, string packageName)
        {
            // 获取Packagemanager
            var packageManager = context.PackageManager;
            // 获取所有已安装程序的包信息
            var pinfo = packageManager.GetInstalledPackages(0);
            if (pinfo != null)
            {
                for (int i = 0; i < pinfo.Count; i++)
                {
                    // 循环判断是否存在指定包名
                    string pn = pinfo[i].PackageName;
                    if (pn.Equals(packageName))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
