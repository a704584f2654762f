/*
 * Checks file read-write permission for a page, returning a bool result.
 */
using Xamarin.Forms;

namespace IOTPlatform.Server
{
    /// <summary>
    /// 需要动态获取的权限
    /// 现在有：拍照、存储
    /// </summary>
    public interface IPermission
    {
        bool CheckFileReadWritePerssion(ContentPage page);
    }
}
