/*
 * Xamarin.Forms page with no logic of its own; its XAML defines all content.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DeviceTypeGroupsPage : ContentPage {
		public DeviceTypeGroupsPage() {
			// Builds the XAML-declared controls; they don't exist until this runs.
			InitializeComponent();
		}
	}
}
