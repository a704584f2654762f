/*
 * Picks a list cell template for each device item from its numeric TypeId. OnSelectTemplate maps
 * known ids to the template properties and sends everything else to DefaultDianCiTemplate.
 */
using Xamarin.Forms;
using IOTPlatform.Model;
namespace IOTPlatform.Pages.Messages
{
    public class DeviceTimingSelector : DataTemplateSelector
    {
        public DataTemplate HaschildTemplate { get; set; }
        public DataTemplate UnhaschildTemplate { get; set; }
        public DataTemplate DefaultDianCiTemplate { get; set; }
        public DataTemplate ThreeWaysTemplate { get; set; }
        public DataTemplate TwoWaysTemplate { get; set; }
        public DataTemplate TwoTreeTemplate { get; set; }
        public DataTemplate TwoAboutViewCell { get; set; }
        /// <summary>
        /// The checks run top to bottom and return on the first match. For example, TypeId 45 fails
        /// the 6/36, 18 and 38 checks and returns TwoAboutViewCell.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var model = item as DeviceListItemModel;
            if (model != null)
            {
               if (model.TypeId==6||model.TypeId==36)
                {
                    return DefaultDianCiTemplate;
                }
                if (model.TypeId == 18)
                {
                    return ThreeWaysTemplate;
                }
                if (model.TypeId == 38)
                {
                    return TwoWaysTemplate;
                }
                if (model.TypeId == 17|| model.TypeId == 9 || model.TypeId == 45)
                {
                    return TwoAboutViewCell;
                }
                if (model.TypeId == 21)
                {
                    return TwoTreeTemplate;
                }
            }

            // Reached for a null item, a non-DeviceListItemModel item or any unlisted TypeId such
            // as 7, so every item gets a template.
            return DefaultDianCiTemplate;
        }
    }
}
