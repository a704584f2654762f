/*
 * Supplies the device-type page's group header template and a selector that picks one of four row
 * templates for each DeviceTypeList item from its SignalType, RwMode and DeviceTypeId.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace IOTPlatform.Pages.Home
{
    public partial class DeviceTypePage : ContentPage
    {
        /// <summary>
        /// Builds the header cell for grouped lists: a StackLayout with zero padding and margin,
        /// holding one green 14-point label.
        /// </summary>
        private DataTemplate CreateGroupTitleTemplate()
        {
            return new DataTemplate(() =>
            {
                var layout = new StackLayout
                {
                    Padding = new Thickness(0, 0, 0, 0),
                    Margin = new Thickness(0)
                };

                var titleLabel = new Label
                {
                    TextColor = Color.FromHex("#23AC38"),
                    FontSize = 14
                };
                // The path is resolved against each group object, so the group type needs a
                // GroupTitle property for the header to show text.
                titleLabel.SetBinding(Label.TextProperty, "GroupTitle");
                layout.Children.Add(titleLabel);

                return new ViewCell { View = layout };
            });
        }
    }


    public class DeviceTypeTemplateSelector : DataTemplateSelector
    {
        public DataTemplate DigitalReadTemplate { get; set; }
        public DataTemplate DigitalWriteTemplate { get; set; }
        public DataTemplate AnalogReadTemplate { get; set; }
        public DataTemplate RainFallTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var deviceType = item as IOTPlatform.Model.DeviceTypeList;
            if (deviceType != null)
            {
                // SignalType 0 with RwMode 0 gives the rainfall template for DeviceTypeId 13 and
                // the digital-read template otherwise. SignalType 0 with any other RwMode gives
                // digital-write, and any nonzero SignalType gives analog-read.
                if (deviceType.SignalType == 0)
                {
                    if (deviceType.RwMode == 0)
                    {
                        if (deviceType.DeviceTypeId == 13)
                        {
                            return RainFallTemplate;
                        }
                        else
                        {
                            return DigitalReadTemplate;
                        }
                    }
                    else
                    {
                        return DigitalWriteTemplate;
                    }
                }
                else
                {
                    return AnalogReadTemplate;
                }
            }
            // Items that are not DeviceTypeList, including null, also get the analog-read
            // template.
            return AnalogReadTemplate;
        }
    }
}
