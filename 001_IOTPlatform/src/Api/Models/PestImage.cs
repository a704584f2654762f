namespace IOTPlatform.Api.Models
{
    /// <summary>
    /// 虫口图片
    /// </summary>
    public class PestImage
    {
        /// <summary>IMEI号</summary>
        public string Imei { get; set; }

        /// <summary>实时图像</summary> 
        public string Image { get; set; }

        /// <summary>处理结果</summary> 
        public string ResultImage { get; set; }

        /// <summary>时间戳</summary> 
        public string DataTime { get; set; }

        /// <summary>统计结果</summary> 
        public PestResult Result { get; set; }
    }

    /// <summary>
    /// 虫口图片的识别结果
    /// </summary>
    public class PestResult
    {
        /// <summary>识别类型数量</summary> 
        public int kind { get; set; }

        /// <summary>害虫数量</summary> 
        public int total { get; set; }

        /// <summary>斜纹夜蛾数量</summary> 
        public int xiechun { get; set; }

        /// <summary>甜菜螟数量</summary>
        public int tanglang { get; set; }

        /// <summary>黄虫数量</summary>
        public int huangchong { get; set; }
    }

    /// <summary>
    /// 第三方返回的结果
    /// </summary>
    public class CQResult123<T>
    {
        /// <summary>状态码</summary>
        public int code { get; set; }

        /// <summary>状态描述</summary>
        public string msg { get; set; }

        /// <summary>返回的数据</summary>
        public T[] data { get; set; }
    }

    /// <summary>
    /// 第三方返回的图片数据
    /// </summary>
    public class PestImage1
    {
        /// <summary>设备Id</summary>
        public string imei { get; set; }

        /// <summary>图片</summary>
        public string picUrl { get; set; }

        /// <summary>时间</summary>
        public long photoTime { get; set; }

        /// <summary>类型 上光或杀虫灯</summary>
        public string upDown { get; set; }

        /// <summary>时间</summary>
        public string Time { get; set; }
    }
}
