using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home.DateTypeTemplate
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DingliangDingshiControlPage : ContentPage
	{
		public DingliangDingshiControlPage ()
		{
			InitializeComponent ();
		}
	}
}
