/*
 * Chooses a Xamarin.Forms data template for each bound item. PestImage items get one of two
 * templates depending on their Result, and everything else shares a third.
 */
using Xamarin.Forms;
using IOTPlatform.Api.Models;

namespace IOTPlatform.Pages.Home
{
    public class PlantControlMoreDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate NormalTemplate { get; set; }
        public DataTemplate NoneFuncTemplate { get; set; }
        public DataTemplate NormalTemplate1 { get; set; }
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is PestImage pi)
            {
                // A PestImage whose Result is null gets NoneFuncTemplate instead of
                // NormalTemplate.
                if (pi.Result is null)
                    return NoneFuncTemplate;
                else
                    return NormalTemplate;
            }
            else
            {
                // A null item also lands here, because the type pattern fails on null.
                return NormalTemplate1;
            }
        }
    }
}
