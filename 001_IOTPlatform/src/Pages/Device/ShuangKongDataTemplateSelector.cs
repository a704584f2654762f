/*
 * Chooses a Xamarin.Forms data template for each bound item. Items that are not a PointDataModel,
 * or whose SignalType is not 0, get DigitalReadTemplate.
 */
using System;
using Xamarin.Forms;
using IOTPlatform.Model;

namespace IOTPlatform.Pages.Device {
    public class ShuangKongDataTemplateSelector : DataTemplateSelector {
        public DataTemplate DigitalReadTemplate { get; set;  }
        public DataTemplate DigitalWriteTemplate1 { get; set; }
        public DataTemplate DigitalWriteTemplate2 { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container) {
            PointDataModel model = item as PointDataModel;
            // With SignalType 0, RwMode 0 gives the read template. Any other RwMode gives a write
            // template.
            if (model != null && model.SignalType == 0) {
                if (model.RwMode == 0) {
                    return DigitalReadTemplate;
                } else {
                    // A write point gets DigitalWriteTemplate1 when Name contains "1路" and
                    // DigitalWriteTemplate2 otherwise.
                    if (model.Name.Contains("1路")) {
                        return DigitalWriteTemplate1;
                    }
                    return DigitalWriteTemplate2;
                }
            } else {
                return DigitalReadTemplate;
            }
        }
    }
}
