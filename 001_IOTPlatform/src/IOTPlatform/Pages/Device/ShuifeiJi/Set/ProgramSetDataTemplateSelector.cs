/*
 * Selects a Xamarin.Forms template for each list item, splitting TimeSpanModel entries from
 * everything else.
 */
using Xamarin.Forms;

namespace IOTPlatform.Pages.Device.ShuifeiJi.@set
{
    public class ProgramSetDataTemplateSelector: DataTemplateSelector
    {
        public DataTemplate NormalTemplate { get; set; }
        public DataTemplate AddTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Any other object, and null (for which the is-check is false), falls through to
            // AddTemplate.
            if (item is IOTPlatform.Pages.Device.ShuifeiJi.ViewModel.TimeSpanModel)
            {
                return NormalTemplate;
            }
            else
            {
                return AddTemplate;
            }
        }
    }
}
