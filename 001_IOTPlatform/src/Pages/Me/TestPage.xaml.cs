/*
 * Loads the page's XAML, then builds a wrapping column FlexLayout and fills it with colored boxes
 * made by AppHelper.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Me
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TestPage : ContentPage
    {
        public TestPage()
        {
            InitializeComponent();

            // Column direction with wrap stacks children downward and starts a new column when
            // height runs out; AlignContent Start packs the columns at the start.
            var flexLayout = new FlexLayout
            {
                Direction = FlexDirection.Column,
                Wrap = FlexWrap.Wrap,
                AlignContent = FlexAlignContent.Start,
                JustifyContent = FlexJustify.SpaceEvenly
            };

            // Five passes of five colors give 25 boxes in the repeating order blue, red, purple,
            // green, orange.
            for (int i = 0; i < 5; i++)
            {
                flexLayout.Children.Add(AppHelper.CreateBoxView(Color.Blue));
                flexLayout.Children.Add(AppHelper.CreateBoxView(Color.Red));
                flexLayout.Children.Add(AppHelper.CreateBoxView(Color.Purple));
                flexLayout.Children.Add(AppHelper.CreateBoxView(Color.Green));
                flexLayout.Children.Add(AppHelper.CreateBoxView(Color.Orange));
            }
 
        }
    }

    public static class AppHelper
    {
        /// <summary>
        /// Each call returns a new 50 by 50 BoxView, so no view instance is shared.
        /// </summary>
        public static BoxView CreateBoxView(Color color)
        {
            return new BoxView
            {
                Color = color,
                WidthRequest = 50,
                HeightRequest = 50
            };
        }
    }
}
