/*
 * Shows one pest image record on a page titled by the caller. The constructor keeps the model,
 * each appearance binds the grid to it, and the back button pops the page at most once.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using IOTPlatform.Api.Models;

namespace IOTPlatform.Pages.Home
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlantControlDetailPage : ContentPage
    {
        PestImage m_pestImage { get; set; }
        //是否已经析构
        private Boolean m_disposed = false;
        public PlantControlDetailPage(string name, PestImage model)
        {
            InitializeComponent();
            m_pestImage = model;
            this.lblTitle.Text = name;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Binding happens here, not in the constructor, so it is redone on every appearance.
            pest_grid.BindingContext = m_pestImage;
        }
        #region 界面响应
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            lock (this)
            {
                if (!m_disposed)
                {
                    Navigation.PopAsync();
                    // Nothing clears this flag, so later back taps do nothing.
                    m_disposed = true;
                }
            }
        }
        #endregion
    }
}
