/*
 * A plain holder of three strings, Company, Address and Phone, with no checks on them.
 */
namespace IOTPlatform.Model
{
    /// <summary>
    /// 客服联系方式
    /// </summary>
    public class AfterSaleModel
    {
        public string Company { get; set; }
        public string Address { get; set; }
        public string Phone { get; set; }
    }
}
