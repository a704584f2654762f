/*
 * Picks the row template for statistic items. SFJValveStatistic items get ValveDataTemplate, and
 * every other item, null included, gets ProgramDataTemplate.
 */
namespace IOTPlatform.Pages.Device.ShuifeiJi.set
{
    using IOTPlatform.Api.Models;
    using Xamarin.Forms;

    public class StatisticDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// 阀门命名提示样式
        /// </summary>
        public DataTemplate ValveDataTemplate { set; get; }
        /// <summary>
        /// 程序命名提示样式
        /// </summary>
        public DataTemplate ProgramDataTemplate { set; get; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Both templates are set from outside the selector, so if the chosen property was
            // never assigned, this returns null.
            if (item is SFJValveStatistic)
            {
                return ValveDataTemplate;
            }
            return ProgramDataTemplate;
        }
    }
}
