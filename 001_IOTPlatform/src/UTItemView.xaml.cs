/*
 * A content view with a bindable string Title that XAML bindings and styles can set through
 * TitleProperty.
 */
using Xamarin.Forms;

namespace IOTPlatform
{
    public partial class UTItemView : ContentView
    {

        /// <summary>
        /// No default value is given, so Title starts null.
        /// </summary>
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(UTItemView));

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public UTItemView()
        {
            InitializeComponent();
        }

    }
}
