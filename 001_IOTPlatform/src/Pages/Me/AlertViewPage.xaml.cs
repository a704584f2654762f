/*
 * Popup page, shown with Rg.Plugins.Popup, that only opens and closes itself and leaves the
 * confirm action to the caller through the delegate fields. PushBlueLoginView pushes or pops it
 * and may replace the title. IsViewShow records whether it is open and is cleared by pop calls,
 * button clicks and background taps.
 */
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace IOTPlatform.Pages.Me
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlertViewPage : PopupPage
    {
        public string Editext_Pwd { get; set; }
        public ConfirmHandler DelegateConfirm;//确定的逻辑在调用者的界面实现
        public CancelHandler DelegateCancel;//取消的逻辑在调用者的界面实现
        //这个页面除了关闭，其他的操作放到调用页面处理
        public AlertViewPage()
        {
            InitializeComponent();
        }
        public bool IsViewShow = false;//判断是否是用户手动关闭
        [Obsolete]
        public void PushBlueLoginView(bool bPush,string title) {
            if (bPush) {
                Rg.Plugins.Popup.Services.PopupNavigation.PushAsync(this);
                IsViewShow = true;
                // A null or empty title keeps the label's existing text.
                if (title!=null&&title.Length>0) {
                    lbl_title.Text = title;
                }
            }
            else {
                Rg.Plugins.Popup.Services.PopupNavigation.PopAsync();
                IsViewShow = false;
            }
        }
        
        [Obsolete]
        void Button_Clicked(object sender,EventArgs e) {
            Button vButton = (Button)sender;
            Rg.Plugins.Popup.Services.PopupNavigation.PopAsync();
            IsViewShow = false;
            // Any button closes the popup first; only Confirm then calls DelegateConfirm, passing
            // an empty string.
            if (vButton == Confirm)
            {
                DelegateConfirm?.Invoke("");
            }
        }
        void DoConfirmsyncCallBack(IAsyncResult result) {
            Console.WriteLine("DoConfirmsyncCallBack");
            DelegateConfirm.EndInvoke(result);
        }
        protected override bool OnBackgroundClicked()
        {
            IsViewShow = false;
            // Set before calling base so the tap closes the popup.
            CloseWhenBackgroundIsClicked = true;
            return base.OnBackgroundClicked();
        }
    }
}
