using System;
using Xamarin.Essentials;
namespace IOTPlatform.Pages.Me
{
    public class CallPhone
    {
        public static void PlacePhoneCall(string number)
        {
            // Every failure, including a blank number or no dialer, is swallowed; callers cannot
            // tell whether the dialer opened.
            try
            {
                PhoneDialer.Open(number);
            }
            catch (ArgumentNullException anEx)
            {
                // Number was null or white space
            }
            catch (FeatureNotSupportedException ex)
            {
                // Phone Dialer is not supported on this device.
            }
            catch (Exception ex)
            {
                // Other error has occurred.
            }
        }
    }
}
