/*
 * Shows BoolLampImageTemplate for read-mode (RwMode 0) points with Store 2 whose Name contains 远程,
 * 故障 or 急停. Every other item, including non-PointDataModel items and null, gets NormalTemplate.
 */
using IOTPlatform.Model;
using Xamarin.Forms;

namespace IOTPlatform.Pages.Home
{
    public class ChuShuiGuanDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate NormalTemplate { get; set; }

        public DataTemplate BoolLampImageTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            PointDataModel pointDataModel = item as PointDataModel;
            if (pointDataModel!= null)
            {
                if (pointDataModel.RwMode == 0 && pointDataModel.Store == 2)
                {
                    // Any one of the three substrings is enough, and a matching Store 2 point
                    // whose name has none of them falls through to NormalTemplate.
                    if (pointDataModel.Name.Contains("远程")|| pointDataModel.Name.Contains("故障")|| pointDataModel.Name.Contains("急停"))
                    {
                        return BoolLampImageTemplate;
                    }
                               
                }

            }
            return NormalTemplate;
        }
    }
}
