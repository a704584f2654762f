/*
 * Filters a caller-supplied list of messages as the user types, showing the items whose name or
 * content contains the text. Each text change rebuilds the list view's items, and the back button
 * leaves the page once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Iiot.Api.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Messages
{
    /// <summary>
    /// 搜索告警
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MessageSearchPage : ContentPage
    {
        /// <summary>
        /// Replaced by the constructor argument; every search reads this list.
        /// </summary>
        List<MessageesListItemModel> m_messageList = new List<MessageesListItemModel>();
        bool m_disposed;

        public MessageSearchPage(List<MessageesListItemModel> list)
        {
            InitializeComponent();
            this.m_messageList = list;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            this.entContent.Focus();
        }
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                // The flag makes repeated back taps pop the page only once; it is never reset.
                if (!m_disposed)
                {
                    Navigation.PopAsync();
                    m_disposed = true;
                }
            }
           
        }

        private IEnumerable<MessageesListItemModel> Query(String text)
        {
            // Contains is case-sensitive, so "pump" does not match a name of "Pump 3".
            return m_messageList.Where(item => item.Name.Contains(text) || item.Content.Contains(text));
        }
        private void Enty_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Empty text clears the results rather than showing every item.
            if (String.IsNullOrEmpty(entContent.Text))
                this.lvwAlarms.ItemsSource = null;
            else
            {
                this.lvwAlarms.ItemsSource = null;
                // Whitespace-only text passes the check above and trims to "", which every item
                // contains, so all items appear.
                this.lvwAlarms.ItemsSource = Query(entContent.Text.Trim()).ToList<MessageesListItemModel>();
            }
        }

        private void LvwAlarms_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
        }

     
    }
}
