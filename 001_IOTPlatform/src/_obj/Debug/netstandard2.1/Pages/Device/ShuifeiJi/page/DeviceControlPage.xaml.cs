#pragma warning disable 1591

namespace IOTPlatform.Pages.Device.ShuifeiJi.@set {
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [Xamarin.Forms.Xaml.XamlCompilationAttribute(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class DeviceControlPage : global::Xamarin.Forms.ContentPage {
    }
}
