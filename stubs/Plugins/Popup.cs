// Stand-in for Rg.Plugins.Popup: a popup page is shown over the current page (kept on the app's modal stack, so the phone shows it).
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public bool CloseWhenBackgroundIsClicked { get; set; } = true;
        public bool HasSystemPadding { get; set; } = true;
        public Rg.Plugins.Popup.Interfaces.Animations.IPopupAnimation Animation { get; set; }

        /// <summary>The phone's tap outside the popup: closes it when CloseWhenBackgroundIsClicked.</summary>
        public void SendBackgroundClicked()
        {
            if (OnBackgroundClicked() && CloseWhenBackgroundIsClicked)
                Rg.Plugins.Popup.Services.PopupNavigation.Instance.RemovePageAsync(this);
        }

        protected virtual bool OnBackgroundClicked() => CloseWhenBackgroundIsClicked;
    }
}

namespace Rg.Plugins.Popup.Interfaces.Animations
{
    public interface IPopupAnimation { }
}

namespace Rg.Plugins.Popup.Enums
{
    public enum MoveAnimationOptions { Center, Left, Right, Top, Bottom }
}

namespace Rg.Plugins.Popup.Animations
{
    using Rg.Plugins.Popup.Enums;
    using Xamarin.Forms;

    /// <summary>
    /// These settings are only stored, and no animation runs.
    /// </summary>
    public class ScaleAnimation : Rg.Plugins.Popup.Interfaces.Animations.IPopupAnimation
    {
        public MoveAnimationOptions PositionIn { get; set; }
        public MoveAnimationOptions PositionOut { get; set; }
        public double ScaleIn { get; set; }
        public double ScaleOut { get; set; }
        public uint DurationIn { get; set; }
        public uint DurationOut { get; set; }
        public Easing EasingIn { get; set; }
        public Easing EasingOut { get; set; }
        public bool HasBackgroundAnimation { get; set; }
    }
}

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        IReadOnlyList<Rg.Plugins.Popup.Pages.PopupPage> PopupStack { get; }
        Task PushAsync(Rg.Plugins.Popup.Pages.PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
        Task PopAllAsync(bool animate = true);
        Task RemovePageAsync(Rg.Plugins.Popup.Pages.PopupPage page, bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    using Rg.Plugins.Popup.Contracts;
    using Rg.Plugins.Popup.Pages;

    public static class PopupNavigation
    {
        static readonly PopupNavigationImpl s_instance = new PopupNavigationImpl();

        public static IPopupNavigation Instance => s_instance;

        [System.Obsolete] public static IReadOnlyList<PopupPage> PopupStack => s_instance.PopupStack;
        [System.Obsolete] public static Task PushAsync(PopupPage page, bool animate = true) => s_instance.PushAsync(page, animate);
        [System.Obsolete] public static Task PopAsync(bool animate = true) => s_instance.PopAsync(animate);
        [System.Obsolete] public static Task PopAllAsync(bool animate = true) => s_instance.PopAllAsync(animate);
        [System.Obsolete] public static Task RemovePageAsync(PopupPage page, bool animate = true) => s_instance.RemovePageAsync(page, animate);
    }

    class PopupNavigationImpl : IPopupNavigation
    {
        readonly List<PopupPage> m_stack = new List<PopupPage>();

        public IReadOnlyList<PopupPage> PopupStack => m_stack;

        static INavigation Host => Application.Current.MainPage.Navigation;

        /// <summary>
        /// Pushes the popup onto the main page's modal stack, so Navigation.ModalStack shows it.
        /// The real plugin draws popups in a separate platform layer that leaves that stack
        /// unchanged.
        /// </summary>
        public async Task PushAsync(PopupPage page, bool animate = true)
        {
            m_stack.Add(page);
            await Host.PushModalAsync(page, animate);
        }

        public async Task PopAsync(bool animate = true)
        {
            if (m_stack.Count > 0)
                await RemovePageAsync(m_stack[m_stack.Count - 1], animate);
        }

        public async Task PopAllAsync(bool animate = true)
        {
            while (m_stack.Count > 0)
                await PopAsync(animate);
        }

        /// <summary>
        /// The modal is popped only when this page is on top. A page removed from lower in the list
        /// stays on the modal stack.
        /// </summary>
        public async Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            if (!m_stack.Remove(page))
                return;
            var modals = Host.ModalStack;
            if (modals.Count > 0 && modals[modals.Count - 1] == page)
                await Host.PopModalAsync(animate);
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    using Rg.Plugins.Popup.Pages;
    using Rg.Plugins.Popup.Services;

    public static class NavigationExtension
    {
        public static Task PushPopupAsync(this INavigation navigation, PopupPage page, bool animate = true) => PopupNavigation.Instance.PushAsync(page, animate);
        public static Task PopPopupAsync(this INavigation navigation, bool animate = true) => PopupNavigation.Instance.PopAsync(animate);
        public static Task PopAllPopupAsync(this INavigation navigation, bool animate = true) => PopupNavigation.Instance.PopAllAsync(animate);
        public static Task RemovePopupPageAsync(this INavigation navigation, PopupPage page, bool animate = true) => PopupNavigation.Instance.RemovePageAsync(page, animate);
    }
}
