#region Using Directives

using System;
using static IOTPlatform.Controller.FrmMessageNotice;
using IOTPlatform.Controller;
using Microsoft.AspNetCore.SignalR.Client;
using IOTPlatform.DATA;
using GalaSoft.MvvmLight.Command;
using System.Runtime.CompilerServices;
using IOTPlatform.Pages.Wode;
using GalaSoft.MvvmLight.Messaging;
using IOTPlatform.Pages.Wode.Controller;
using Xamarin.Forms;
using IOTPlatform.Model;
using IOTPlatform.Controller.Communication;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Extensions;
using zaldeVia.ViewModels.PopupVM;
using Rg.Plugins.Popup.Services;
using IOTPlatform.DATA.Country;
using zaldeVia.Views;

#endregion

namespace IOTPlatform.Pages.Home
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class CountPage : ContentPage
	{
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
