/*
 * Plain data holder for an upload reply: success flag, status, code, message and file name.
 */
namespace IOTPlatform.Model
{
    //上传图片返回结果
    public class ImageFileModel
    {
        public bool success { get; set; }
        public int status { get; set; }

        public string message { get; set; }
        public string filename { get; set; }
        public int code { get; set; }
    }
}
