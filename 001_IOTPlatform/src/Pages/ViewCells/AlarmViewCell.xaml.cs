/*
 * A Xamarin.Forms list cell whose layout comes from XAML compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlarmViewCell : ViewCell
    {
        public AlarmViewCell()
        {
            // Builds the cell's controls from that XAML; without it the cell stays empty.
            InitializeComponent();
        }
    }
}
