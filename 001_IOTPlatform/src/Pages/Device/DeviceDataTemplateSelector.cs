/*
 * Picks a ListView item template for each item. An item that is a DeviceListItemModel with
 * IsOnline true gets OnlineTemplate; every other item, including null or another type, gets
 * OfflineTemplate.
 */
using Xamarin.Forms;
using IOTPlatform.Model;

namespace IOTPlatform.Pages.Device
{
    /// <summary>
    /// 设备列表选择器
    /// </summary>
    public class DeviceDataTemplateSelector: DataTemplateSelector
    {
        /// <summary>
        /// Both templates must be set before the list renders, because an unset one is returned as
        /// null.
        /// </summary>
        public DataTemplate OnlineTemplate { get; set; }
        public DataTemplate OfflineTemplate { get; set; }
        //重写OnSelectTemplate方法用来根据ItemSource中的项设置ListView的模板
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            //item为ItemSource中的每一项，设备在线时设置为OnlineTemplate，否则设置为OfflineTemplate
            DeviceListItemModel val = item as DeviceListItemModel;
            if (val != null)
            {
                if (val.IsOnline)
                {
                    return OnlineTemplate;
                }
                else
                {
                    return OfflineTemplate;
                }
            }
            return OfflineTemplate;
        }
    }
}
