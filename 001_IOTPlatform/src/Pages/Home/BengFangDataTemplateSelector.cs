/*
 * Picks a list-item template for a PointDataModel from its SignalType, RwMode and, in one case,
 * its BooleanValue. Any item that is not a PointDataModel, null included, gets NoStoreTemplate.
 * The template properties are returned exactly as they were set.
 */
using IOTPlatform.Model;
using Xamarin.Forms;

namespace IOTPlatform.Pages.Home
{
    public class BengFangDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DigitalReadTemplate { get; set; }

        public DataTemplate DigitalWriteTemplate { get; set; }

        public DataTemplate AnalogReadTemplate { get; set; }

        public DataTemplate AnalogWriteTemplate { get; set; }

        public DataTemplate GrayImgTemplate { get; set; }

        public DataTemplate GreenImgTemplate { get; set; }

        public DataTemplate NoStoreTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            PointDataModel model = item as PointDataModel;
            if (model != null)
            {

                // SignalType 0 takes the digital branch, and every other value, not just 1, is
                // treated as analog.
                if (model.SignalType == 0)
                {
                    // With RwMode 0, a digital point shows a green or gray image chosen by its
                    // BooleanValue instead of DigitalReadTemplate. DigitalReadTemplate is reached
                    // only for RwMode values other than 0 and 1, e.g. RwMode 2.
                    if (model.RwMode == 0)
                    {
                        if (model.BooleanValue)
                        {
                            return GreenImgTemplate;
                        }
                        else
                        {
                            return GrayImgTemplate;
                        }
                    }   
                    else if (model.RwMode == 1)
                    {
                        return DigitalWriteTemplate;
                    }
                    else
                    {
                        return DigitalReadTemplate;
                    }
                }
                else
                {
                    // Analog points split only on RwMode 0, so any other value, including 2, gets
                    // AnalogWriteTemplate.
                    if (model.RwMode == 0)
                    {
                        return AnalogReadTemplate;
                    }
                    else
                    {
                        return AnalogWriteTemplate;
                    }
                }
            }

            return NoStoreTemplate;
        }


    }
}
