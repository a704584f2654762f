/*
 * Picks a message cell template from the item's Status: 0 gives UnhaschildTemplate and 1 gives
 * HaschildTemplate.
 */
using Xamarin.Forms;
using Iiot.Api.Models;
using Xamarin.Essentials;
namespace IOTPlatform.Pages.Messages
{
    public class MessageTemplateSelector : DataTemplateSelector
    {
        public DataTemplate HaschildTemplate { get; set; }
        public DataTemplate UnhaschildTemplate { get; set; }
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var model = item as MessageesListItemModel;
            if (model != null)
            {
               if (model.Status == 0)
                {
                    return UnhaschildTemplate;
                }
               if (model.Status == 1)
                {
                    return HaschildTemplate;
                }
            }

            // Any other status, a null item or an item of another type falls back to
            // UnhaschildTemplate, the same as status 0.
            return UnhaschildTemplate;
        }
    }
}
