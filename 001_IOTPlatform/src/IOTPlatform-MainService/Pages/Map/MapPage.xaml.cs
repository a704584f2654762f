/*
 * Builds the two row templates that list views on the map page use to show groups, each drawing
 * its text and colour from the bound item's Name and Textcolor properties. One row shows the name
 * with a trailing arrow and reacts to taps on both the name and the row, while the other shows
 * only the name. The tap handlers are page members shared by both templates.
 */
using Xamarin.Forms;

namespace IOTPlatform.Pages
{
    public partial class MapPage : ContentPage, IOTPlatform.Services.IDataUpdatable
    {
        #region 分组列表模板
        /// <summary>
        /// The factory lambda runs for each cell the list creates, so every cell gets its own
        /// label, image and tap recognizers.
        /// </summary>
        private DataTemplate CreateGroupNextTemplate()
        {
            return new DataTemplate(() =>
            {
                var nameLabel = new Label
                {
                    FontSize = 14,
                    Margin = new Thickness(10, 0, 0, 0),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.Start
                };
                // These paths are plain strings resolved against each item, so renaming the item's
                // properties breaks the binding silently instead of failing to compile.
                nameLabel.SetBinding(Label.TextColorProperty, "Textcolor");
                nameLabel.SetBinding(Label.TextProperty, "Name");
                var nameTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                nameTap.Tapped += GroupName_Tapped;
                nameLabel.GestureRecognizers.Add(nameTap);

                var arrowImage = new Image
                {
                    Source = ImageSource.FromFile("arrows.png"),
                    WidthRequest = 10,
                    HeightRequest = 10,
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };

                // Spacing is 0, so any gap between the name and the arrow comes only from the
                // label's left margin and the arrow's EndAndExpand option.
                var rowStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HeightRequest = 40,
                    Spacing = 0
                };
                // This recognizer sits on the whole row, separate from the one on the label, so
                // taps on the arrow or blank space still reach GroupNext_Tapped.
                var rowTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                rowTap.Tapped += GroupNext_Tapped;
                rowStack.GestureRecognizers.Add(rowTap);
                rowStack.Children.Add(nameLabel);
                rowStack.Children.Add(arrowImage);

                return new ViewCell { View = rowStack };
            });
        }

        private DataTemplate CreateGroupNameTemplate()
        {
            return new DataTemplate(() =>
            {
                // FillAndExpand lets the label span the row, since no arrow shares the row here.
                var groupNameLabel = new Label
                {
                    StyleId = "lbl_groupName",
                    FontSize = 14,
                    Margin = new Thickness(10, 0, 0, 0),
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };
                groupNameLabel.SetBinding(Label.TextColorProperty, "Textcolor");
                groupNameLabel.SetBinding(Label.TextProperty, "Name");
                var nameTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
                nameTap.Tapped += GroupName_Tapped;
                groupNameLabel.GestureRecognizers.Add(nameTap);

                var rowStack = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    HeightRequest = 40
                };
                rowStack.Children.Add(groupNameLabel);

                return new ViewCell { View = rowStack };
            });
        }
        #endregion
    }
}
