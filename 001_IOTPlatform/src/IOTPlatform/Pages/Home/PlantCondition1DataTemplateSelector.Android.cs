/*
 * A template selector that returns NormalTemplate for every item, so the values of
 * BoolLampTemplate and NonUnitTemplate never change the result.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace IOTPlatform.Pages.Home
{
    public class PlantCondition1DataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate NormalTemplate { get; set; }
        public DataTemplate BoolLampTemplate { get; set; }
        public DataTemplate NonUnitTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            return NormalTemplate;

        }
    }

}
