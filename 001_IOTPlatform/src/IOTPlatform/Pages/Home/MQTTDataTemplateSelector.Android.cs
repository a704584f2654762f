/*
 * Chooses how a PointDataModel row is drawn: names containing any of three keywords get
 * BoolTemplate, and everything else gets NormalTemplate.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace IOTPlatform.Pages.Home
{
    public class MQTTDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate NormalTemplate { get; set; }
        public DataTemplate BoolTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var pointData = item as IOTPlatform.Model.PointDataModel;

            if (pointData != null)
            {
                // One matching substring anywhere in the name is enough. Items that are not
                // PointDataModel fall through to NormalTemplate.
                if (pointData.Name.Contains("倾倒") || pointData.Name.Contains("信号") || pointData.Name.Contains("下雨")) //布尔量
                {
                    return BoolTemplate;
                }
            }

            return NormalTemplate;

        }
    }
}
