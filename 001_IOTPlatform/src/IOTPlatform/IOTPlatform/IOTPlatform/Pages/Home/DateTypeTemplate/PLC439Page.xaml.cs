/*
 * Builds in code the per-item layout for a device-state cell: name, an image with lamp text over
 * it, full value, update time, and thin grey separator lines on the right and bottom. Every
 * visible value comes from a binding on the item's binding context, keyed by StateDeviceObject
 * property names, and single taps on the cell go to text_Click. The Xamarin.Forms.Markup helpers
 * Bind, Row, Column, RowSpan, ColumnSpan and Invoke set up bindings and grid placement inline.
 */
using Xamarin.Forms;
using Xamarin.Forms.Markup;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home.DateTypeTemplate
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PLC439Page : ContentPage
    {
        
 /// <summary>
 /// Returns a DataTemplate whose factory lambda runs for each item, so each cell gets its own Grid,
 /// labels and tap recognizer. Binding paths use nameof, so renaming a model property updates them
 /// at compile time.
 /// </summary>
 private DataTemplate CreateDeviceTemplate()
        {
            // With HeightRequest 100, the fixed rows take 20 and 1, and the three star rows split
            // the remaining 79, about 26.3 each. Column 1 is 1 wide and holds only the vertical
            // separator over rows 0 to 3, while row 4 holds the bottom separator across both
            // columns. The image and the lamp label share row 1, so the label, added later, draws
            // over the image.
            return new DataTemplate(() => new Grid
            {
                RowSpacing = 0,
                ColumnSpacing = 0,
                HeightRequest = 100,
                RowDefinitions =
                {
                    new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") },
                    new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("20") },
                    new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") },
                    new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") },
                    new RowDefinition { Height = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("1") },
                   },
                ColumnDefinitions =
                {
                    new ColumnDefinition{ Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("*") },
                    new ColumnDefinition{ Width = (GridLength)new GridLengthTypeConverter().ConvertFromInvariantString("1") },
                   },
                GestureRecognizers ={
                    new TapGestureRecognizer{NumberOfTapsRequired = 1,}
                    .Invoke(e=>e.Tapped+=text_Click),

            },
                Children = {
                    new Label {
                        // The name keeps a fixed black colour, while the lamp label's colour
                        // follows the ValueColor binding.
                        HorizontalTextAlignment = TextAlignment.Center,
                        TextColor=Color.Black,
                    }
                    .Bind(Label.TextProperty,nameof(Models.StateDeviceObject.Name))
                    .Row(0).Column(0),


                    new Image {
                         
                        
                    } .Bind(Image.SourceProperty, nameof(Models.StateDeviceObject.Image))
                    .Row(1).Column(0),

                    new Label {
                        HorizontalTextAlignment = TextAlignment.Center,
                        FontSize =12,
                    }
                     .Bind(Label.TextProperty, nameof(Models.StateDeviceObject.BooleanLamp))
                   .Bind(Label.TextColorProperty, nameof(Models.StateDeviceObject.ValueColor))
                    .Row(1).Column(0),

                        new Label() {
                                 HorizontalOptions = LayoutOptions.Center,
                                
                                 TextColor= Color.FromRgba(50,172,56,255),
                                 FontAttributes=FontAttributes.Bold,
                                 FontSize=15,

                        } .Bind(Label.TextProperty, nameof(Models.StateDeviceObject.FullValue))
                         .Row(2).Column(0),


                           new Label {
                                 HorizontalTextAlignment = TextAlignment.Center,
                                 FontSize =12,

                               } 
                               .Bind(Label.TextProperty, nameof(Models.StateDeviceObject.UpdateTime))
                                .Row(3).Column(0),

                             new StackLayout{
                                 Margin = new Thickness(0, 10, 0, 10),
                                BackgroundColor = Color.FromRgba(234,235,235,255),

                             }.Row(0).Column(1).RowSpan(4),


                   new StackLayout{
                               BackgroundColor =Color.FromRgba(234,235,235,255),

                                 }.Row(4).Column(0).ColumnSpan(2),
                }
            });

        }



    }
}
