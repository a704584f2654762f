/*
 * A list cell whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Me.RoundPlans
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RoundViewCell : ViewCell
    {
        public RoundViewCell()
        {
            // Builds the cell's views from its XAML; they don't exist before this call.
            InitializeComponent();
        }
    }
}
