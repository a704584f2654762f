#region Using Directives

using System;
using Microsoft.AspNetCore.SignalR.Client;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using IOTPlatform.Model;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;

#endregion

namespace IOTPlatform.Pages.Home
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class CountPage : ContentPage
	{
		/// <summary>
		/// Set once this page has asked to be popped; it is never reset afterwards.
		/// </summary>
		bool m_disposed = false;


		public CountPage ()
		{
			InitializeComponent ();

		}


		void TapGestureRecognizer_Tapped_DataType (object sender, EventArgs e)
		{


		}
		//返回按钮
		void IbtnBack_Click (object sender, EventArgs e)
		{
			lock (this)
			{
				// The check and the set both happen under the lock, so quick repeated back taps
				// start PopAsync only once and cannot pop a second page off the stack.
				if (!m_disposed)
				{
					Navigation.PopAsync ();
					m_disposed = true;
				}
			}
		}

		void TapGestureRecognizer_Tapped (object sender, EventArgs e)
		{
		}
	}
}
