/*
 * Declares a time picker view holding two bindable boolean flags plus two plain TimeSpan values,
 * an initial time and a received time.
 */
using System;
using System.Net.Http.Headers;
using Xamarin.Forms;

namespace IOTPlatform.Views
{
    public class CustomTimePicker : View
    {
        /// <summary>
        /// Registered as "IsShowTimePicker"; the value creator makes it default to false.
        /// </summary>
        public static readonly BindableProperty IsShowProperty = BindableProperty.Create(
            "IsShowTimePicker",
            typeof(bool),
            typeof(CustomTimePicker),
            null,
            BindingMode.Default,
            defaultValueCreator: bindable => false);

        /// <summary>
        /// Registered as "IsReciveTimePicker", which differs from the CLR name IsInitTimePicker, so
        /// listeners must match the registered string.
        /// </summary>
        public static readonly BindableProperty IsInitTimeProperty = BindableProperty.Create(
            "IsReciveTimePicker",
            typeof(bool),
            typeof(CustomTimePicker),
            null,
            BindingMode.Default,
            defaultValueCreator: bindable => false);

        public bool IsShowTimePicker
        {
            get { return (bool)GetValue(IsShowProperty); }
            set { SetValue(IsShowProperty, value); }
        }

        public bool IsInitTimePicker
        {
            get { return (bool)GetValue(IsInitTimeProperty); }
            set { SetValue(IsInitTimeProperty, value); }
        }

        /// <summary>
        /// Both TimeSpans are ordinary fields that start at TimeSpan.Zero and raise no change
        /// notification; only the two flags announce changes.
        /// </summary>
        private TimeSpan m_reciveTime;

        private TimeSpan m_initTime;

        public TimeSpan InitTime
        {
            set
            {
                m_initTime = value;
            }

            get
            {
                return m_initTime;
            }
        }

        public TimeSpan ReciveTime
        {
            get
            {
                return m_reciveTime;
            }
            set
            {
                m_reciveTime = value;
            }
        }
    }
}
