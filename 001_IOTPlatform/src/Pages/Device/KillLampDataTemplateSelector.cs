/*
 * Chooses among three settable Xamarin.Forms templates for each item by the Name of a
 * PointDataModel, and falls back to the normal template for anything else.
 */
using IOTPlatform.Model;
using Xamarin.Forms;

namespace IOTPlatform.Pages.Device
{

    public class KillLampDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate NormalTemplate { get; set; }
        public DataTemplate BoolTemplate { get; set; }
        public DataTemplate TimeSpanTemplate { get; set; }
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var index = item as PointDataModel;
            if (index != null)
            {
                // The exact match is tested before the substring tests, so this name gets
                // TimeSpanTemplate.
                if (index.Name.Equals("开启时长"))
                {
                    return TimeSpanTemplate;
                }
                else if (index.Name.Contains("倾倒") || index.Name.Contains("信号")
                    || index.Name.Contains("下雨")
                    )
                {
                    return BoolTemplate;
                }
            }
            // Items that are not PointDataModel and names that match no test land here.
            return NormalTemplate;
        }
    }
}
