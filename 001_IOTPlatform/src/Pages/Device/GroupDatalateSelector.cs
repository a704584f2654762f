/*
 * Chooses a DataTemplate for each item: a DevGroup that is not a leaf gets HaschildTemplate, and a
 * leaf DevGroup gets UnhaschildTemplate.
 */
using IOTPlatform.DataLogic;
using Xamarin.Forms;

namespace IOTPlatform.Pages.Device
{
    public class GroupDatalateSelector : DataTemplateSelector
    {
        public DataTemplate HaschildTemplate { get; set; }
        public DataTemplate UnhaschildTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            DevGroup group = item as DevGroup;
            if (group != null)
            {
                if (group.IsLeaf)
                    return UnhaschildTemplate;
                else
                    return HaschildTemplate;
            }
            else
            {
                // A null item, or any item that is not a DevGroup, falls back to the leaf
                // template, UnhaschildTemplate.
                return UnhaschildTemplate;
            }

        }
    } 
}
