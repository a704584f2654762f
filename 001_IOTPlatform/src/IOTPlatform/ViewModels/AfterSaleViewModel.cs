/*
 * Exposes a fixed, one-entry collection of after-sale contact details for binding; it is built
 * once at construction and the property has no setter.
 */
using System.Collections.ObjectModel;
using IOTPlatform.Model;

namespace IOTPlatform.ViewModels
{
    /// <summary>
    /// 客服服务
    /// </summary>
    public class AfterSaleViewModel
    {
        public ObservableCollection<AfterSaleModel> AfterSale { get; } = new ObservableCollection<AfterSaleModel>
        {
            new AfterSaleModel { Company = "客服", Address = "示例公司 售后服务", Phone = "400-000-0000" },
        };
    }
}
