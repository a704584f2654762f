/*
 * Chooses a row template for each item: point data models with signal type 0 and read/write mode 0
 * get the digital-read template, and everything else gets the digital-write template.
 */
using Xamarin.Forms;

namespace IOTPlatform.Pages.Me.TimingProgram
{
    public class TestDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DigitalReadTemplate { get; set; }
        public DataTemplate DigitalWriteTemplate { get; set; }
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Any other item type casts to null, so it falls through to the write template.
            var tmp = item as Model.PointDataModel;
            //数字量读
            if (tmp != null && tmp.SignalType == 0 && tmp.RwMode == 0)
            {
                return DigitalReadTemplate;
            }
            else
            {
                return DigitalWriteTemplate;
            }
        }
    }
}
