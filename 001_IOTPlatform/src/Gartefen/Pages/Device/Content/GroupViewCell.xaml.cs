/*
 * A list cell whose layout comes from its compiled XAML, loaded by the constructor.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Gartefen.Pages.Device.Content
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GroupViewCell : ViewCell
    {
        public GroupViewCell()
        {
            InitializeComponent();
        }
    }
}
