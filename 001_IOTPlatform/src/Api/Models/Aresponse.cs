/*
 * Models for a third-party GPRS card query. GPRSModel carries the request code and message plus
 * one GPRSMap, which holds a card's identifiers, provider, plan, dates, state and traffic figures.
 * GPRSSendJson holds three strings: agencyCode, iccid and sign. Every member is a plain
 * auto-property, so nothing here validates, converts or derives any value.
 */
namespace IOTPlatform.Api.Models
{
    /// <summary>
    /// 第三方GPRS返回
    /// </summary>
    public class GPRSModel
    {
        /// <summary>
        /// 请求代码
        /// </summary>
        public string RequestCode { get; set; }

        /// <summary>
        /// 请求信息
        /// </summary>
        public string RequestMsg { get; set; }

        /// <summary>
        /// 结果返回
        /// </summary>
        public GPRSMap ResultMap { get; set; }
    }

    /// <summary>
    /// GPRS 返回结果
    /// </summary>
    public class GPRSMap
    {
       public  string agencyCode { get; set; }

       public string accessNum { get; set; }

       public string iccid { get; set; }

       public string Imsi { get; set; }

       public string provider { get; set; }

       public string arrea { get; set; }

       public string comboType { get; set; }

        public double comboValue { get; set; }

        /// <summary>
        /// Remaining, used and total traffic are separate doubles, and no member computes one from
        /// another.
        /// </summary>
        public double remainGprs { get; set; }

        public double useGprs { get; set; }

       public string activateDate { get; set; }

       public string deadLineDate { get; set; }

        public double totalGprs { get; set; }

       public string workingCondition { get; set; }

       public string state { get; set; }

       public string resultCode { get; set; }

       public string resultMsg { get; set; }
    }

    /// <summary>
    /// 返回SIM卡信息
    /// </summary>
    public class GPRSSendJson
    {
       public string agencyCode { get; set; }

       public string iccid { get; set; }

       public string sign { get; set; }

    }
}
