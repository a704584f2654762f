/*
 * Chooses which of nine externally assigned data templates displays a bound item, testing a
 * PointDataModel's Store, then SignalType, then RwMode, then DeviceTypeId and, in one case, Name.
 * The templates are plain properties with no defaults, so a branch whose template was never set
 * returns null. Items that are not PointDataModel fall back to the analog read template.
 */
using Xamarin.Forms;
using IOTPlatform.Model;

namespace IOTPlatform.Pages.Device
{
    public class PointDataTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DigitalReadTemplate { get; set; }
        public DataTemplate DigitalWriteTemplate { get; set; }
        public DataTemplate AnalogReadTemplate { get; set; }
        public DataTemplate AnalogWriteTemplate { get; set; }
        public DataTemplate LiuLuTemplate { get; set; }
        public DataTemplate PLCReadTemplate { get; set; }
        public DataTemplate WeatherReadTemplate { get; set; }
        public DataTemplate PLCWriteTemplate { get; set; }
        public DataTemplate NoStoreTemplate { get; set; }

        /// <summary>
        /// Store is checked first, so a point with Store 0 gets NoStoreTemplate whatever its signal
        /// type, mode or device type.
        /// </summary>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if (item is PointDataModel model)
            {
                if (model.Store == 0)
                {
                    return this.NoStoreTemplate;
                }
                else
                {
                    //开关量
                    if (model.SignalType == 0)
                    {
                        // Only RwMode 0 counts as read; any other value, for example 2, takes the
                        // write branch and yields DigitalWriteTemplate.
                        if (model.RwMode == 0) //读写类型：读
                        {
                            if (model.DeviceTypeId == 19 || model.DeviceTypeId == 28 || model.DeviceTypeId == 13)
                            {
                                return this.PLCReadTemplate;
                            }
                            else
                            {
                                return this.DigitalReadTemplate;
                            }
                        }
                        else
                        {
                            return this.DigitalWriteTemplate;
                        }
                    }
                    else
                    {
                        // Every SignalType other than 0 reaches this branch, so values 1 and 5 are
                        // handled alike.
                        if (model.RwMode == 0)
                        {
                            // Device type 33 is tested before the Name check. The Name comparison
                            // is an exact ordinal match, so a type-2 point with any other name
                            // falls through to AnalogReadTemplate.
                            if (model.DeviceTypeId == 33)
                            {
                                return this.LiuLuTemplate;
                            }
                            else if (model.DeviceTypeId == 2 && model.Name == "风向")
                            {
                                return this.WeatherReadTemplate;
                            }
                            else
                            {
                                return this.AnalogReadTemplate;
                            }
                        }
                        else
                        {
                            // Device types 28 and 13 select the PLC template only on the digital
                            // read path; here they get AnalogWriteTemplate.
                            if(model.DeviceTypeId == 19)
                            {
                                return this.PLCWriteTemplate;
                            }
                            else
                            {
                                return this.AnalogWriteTemplate;
                            }
                        }
                    }
                }
            }
            else
            {
                // A null item also fails the type pattern and lands here.
                return this.AnalogReadTemplate;
            }
        }
    }
}
