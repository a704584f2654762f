/*
 * Constructs the page and loads its layout from XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Home.DateTypeTemplate
{
	public partial class DingliangDingshiControlPage : ContentPage
	{
		public DingliangDingshiControlPage ()
		{
			// Named XAML elements stay null until this call runs.
			InitializeComponent ();
		}
	}
}
