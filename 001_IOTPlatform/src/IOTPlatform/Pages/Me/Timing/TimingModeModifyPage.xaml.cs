/*
 * Shows a picker filled with a fixed list of timing modes, with the caller's current mode
 * preselected, and the back button pops this page off the navigation stack.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Me.Timing
{
    /// <summary>
    /// 模式修改界面
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TimingModeModifyPage : ContentPage
    {
        readonly List<string> m_TimingMode = new List<string>{
            " 每天", "隔一天", "隔二天"
        };
        public TimingModeModifyPage(string Mode)
        {
            InitializeComponent();
            SexValue.ItemsSource = m_TimingMode;
            // The mode only shows as selected when Mode matches a list entry exactly, including
            // any spaces.
            SexValue.SelectedItem = Mode;
        }

        private void IbtnBack_Click(object sender, System.EventArgs e)
        {
            Navigation.PopAsync();
        }

        private void BtnSave_Click(object sender, System.EventArgs e)
        {
        }
    }
}
