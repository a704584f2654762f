/*
 * Exposes app version and package details and a download-link jump.
 */
namespace IOTPlatform
{
    public interface IAppInfos
    {
        string AppVersion {  get; }
        string AppPackageName { get; }
        string AppPackageID { get; }
        void AppJumpDownLoad(string url);
    }
}
