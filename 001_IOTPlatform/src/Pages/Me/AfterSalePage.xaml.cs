/*
 * Shows the after-sale contacts supplied by AfterSaleViewModel and passes a tapped contact's phone
 * number to CallPhone.PlacePhoneCall. The selection is cleared after each tap so the same entry
 * can be tapped again, and the back handler pops this page only once.
 */
using IOTPlatform.Model;
using IOTPlatform.ViewModels;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace IOTPlatform.Pages.Me
{
    /// <summary>
    /// 购买客服页面
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AfterSalePage : ContentPage
    {
        /// <summary>
        /// Set after the first pop so later back taps do not pop further pages off the navigation
        /// stack.
        /// </summary>
        private bool m_disposed = false;         // 是否已返回上一个界面

        /// <summary>
        /// 构造方法
        /// </summary>
        public AfterSalePage()
        {
            InitializeComponent();
            // 为界面上的控件绑定数据
            this.BindingContext = new AfterSaleViewModel();
        }

        /// <summary>
        /// 返回按钮点击事件
        /// </summary>
        /// <param name="sender">事件源</param>
        /// <param name="e">Click事件的EventArgs</param>
        private void IbtnBack_Click(object sender, EventArgs e)
        {
            // The lock and the flag together keep the pop to one, even if taps overlap.
            lock (this)
            {
                if (!m_disposed)
                {
                    // 返回上一个界面
                    Navigation.PopAsync();

                    // 标注为已返回
                    m_disposed = true;
                }
            }
        }

        /// <summary>
        /// 选择条目事件
        /// </summary>
        /// <param name="sender">事件源</param>
        /// <param name="e">选择条目改变事件的EventArgs</param>
        private void LvwAfterSale_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // 获取所选择的条目
            var item = e.SelectedItem as AfterSaleModel;
            // Clearing SelectedItem below raises this event again with a null item, which this
            // check skips.
            if (item != null)
            {
                // 获取客服电话
                string strPhone = item.Phone;
                // A null or empty number is not dialed, but the selection is still cleared.
                if (!string.IsNullOrEmpty(strPhone))
                {
                    // 打电话给客服
                    CallPhone.PlacePhoneCall(strPhone);
                }

                // 取消选择条目
                lvwAfterSale.SelectedItem = null;
            }
        }
    }
}
