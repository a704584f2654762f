/*
 * Holds a URL and a bindable reload flag for a web view. Reload toggles the flag, so each call
 * changes its value and raises a property change.
 */
using Xamarin.Forms;

namespace IOTPlatform.Views
{
    public class CustomWKWebView : View
    {
        public bool IsWebViewReload
        {
            get { return (bool)GetValue(IsReloadDataProperty); }
            set { SetValue(IsReloadDataProperty, value); }
        }

        /// <summary>
        /// Registered as "IsReloadData"; the value creator makes it default to false.
        /// </summary>
        public static readonly BindableProperty IsReloadDataProperty = BindableProperty.Create(
            "IsReloadData",
            typeof(bool),
            typeof(CustomWKWebView),
            null,
            BindingMode.Default,
            defaultValueCreator: bindable => false);

        /// <summary>
        /// Plain field: setting WebURL raises no notification by itself.
        /// </summary>
        private string m_webURL;

        public string WebURL
        {
            get
            {
                return m_webURL;
            }
            set
            {
                m_webURL = value;
            }
        }

        public void Reload()
        {
            IsWebViewReload = !IsWebViewReload;
        }
    }
}
