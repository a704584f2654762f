/*
 * Picks a Xamarin.Forms list item template by whether the item is null, with both templates set as
 * properties beforehand.
 */
using Xamarin.Forms;

namespace IOTPlatform.Pages.Home
{
    public class StatisticListDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate NormalTemplate
        {
            get;
            set;
        }

        public DataTemplate LastOneTemplate
        {
            get;
            set;
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Only a null item gets LastOneTemplate; any non-null item gets NormalTemplate.
            if(item == null) {
                return LastOneTemplate;
            }
            return NormalTemplate;
        }
    }
}
