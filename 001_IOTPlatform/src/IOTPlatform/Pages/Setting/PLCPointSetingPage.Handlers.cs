using System;
using Xamarin.Forms;

namespace IOTPlatform.Pages.Setting
{
    public partial class PLCPointSetingPage
    {
        public PLCPointSetingPage()
        {
            InitializeComponent();
        }

        private void IbtnBack_Click(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        private void Save_Tapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        private void ShowPopView(bool show)
        {
            bgStack.IsVisible = show;
            groupView.IsVisible = show;
            pop_listview.IsVisible = show;
        }

        private void SlBackground_Tapped(object sender, EventArgs e)
        {
            ShowPopView(false);
        }

        private void Volume_Focused(object sender, FocusEventArgs e)
        {
            ShowPopView(true);
        }

        private void peifang_listview_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem != null)
            {
                entry_volume.Text = e.SelectedItem.ToString();
            }
            ShowPopView(false);
        }

        private object LoadPeifangTemplate()
        {
            var name = new Label { FontSize = 15, TextColor = Color.Black, HorizontalTextAlignment = TextAlignment.Center };
            name.SetBinding(Label.TextProperty, ".");
            return new ViewCell { View = name };
        }
    }
}
