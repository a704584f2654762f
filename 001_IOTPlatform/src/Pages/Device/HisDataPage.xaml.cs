/*
 * Shows historical point values handed in by the caller. The constructor stores the nested lists
 * and flattens them into one list, which is bound to the list view.
 */
using System.Collections.Generic;
using Iiot.Api.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Device
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class HisDataPage : ContentPage
	{
		private List<List<PointValue>> m_dataList = new List<List<PointValue>>();
		public HisDataPage(List<List<PointValue>> DataList)
		{
			InitializeComponent();
			m_dataList = DataList;

			RequestData();
		}

		/// <summary>
		/// Concatenates the inner lists in order, so [[a,b],[c]] becomes [a,b,c]. An empty outer
		/// list leaves ItemsSource unset.
		/// </summary>
		void RequestData()
		{	
			var result = new List<PointValue>();

			for (int i = 0; i < m_dataList.Count; i++)
			{
				result.AddRange(m_dataList[i]);
				lvwDataLiulu.ItemsSource = result;
			
			}
		}

		void Date_DateSelected(object sender, DateChangedEventArgs e)
		{
			
		}
	}
}
