/*
 * A Switch with one extra bindable bool, CurrentSwitchStatus, defaulting to false and kept apart
 * from IsToggled; nothing in this class links the two.
 */
using Xamarin.Forms;

namespace IOTPlatform.Views
{
    public class CustomSwitch : Switch
    {
        public static readonly BindableProperty CurrentSwitchStatusProperty =
            BindableProperty.Create(nameof(CurrentSwitchStatus), typeof(bool), typeof(CustomSwitch), false);

        /// <summary>
        /// 当前开关状态
        /// </summary>
        public bool CurrentSwitchStatus
        {
            get { return (bool)GetValue(CurrentSwitchStatusProperty); }
            set { SetValue(CurrentSwitchStatusProperty, value); }
        }
    }
}
