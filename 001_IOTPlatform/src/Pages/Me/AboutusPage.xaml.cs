/*
 * Shows a page with a caption and a web view loaded from the given address; its back button pops
 * the page off the navigation stack at most once.
 */
using IOTPlatform.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Me
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutusPage : ContentPage
    {
 

		/// <summary>
		/// Set after the first pop, so repeated back taps cannot pop pages beneath this one.
		/// </summary>
		bool m_disposed = false;
		public AboutusPage(string title, string url)
        {
            InitializeComponent();
			lbl_title.Text = title;
			cus_wkview.WebURL = url;
        }

          void IbtnBack_Click(object sender, EventArgs e)
        {
              // The lock keeps the flag check and the pop together as one step.
              lock(this)
              {
                  if (!m_disposed)
                  {
                      Navigation.PopAsync();
                      m_disposed = true;

                  }
              }

        }




	}
}
