/*
 * Chooses a cell template for alarm list items, using the acknowledged template when either item
 * type reports Status 1.
 */
using Xamarin.Forms;
using IOTPlatform.Model;
using IOTPlatform.Api.Models;

namespace IOTPlatform.Pages.Message
{
    public class AlarmDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate UnAckTemplate { get; set; }
        public DataTemplate AckedTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Null or other item types give a null status, so they get UnAckTemplate.
            return ((item as MsgListItemModel)?.Status == 1 || (item as HistAlarm)?.Status == 1) ? AckedTemplate : UnAckTemplate;
        }
    }
}
