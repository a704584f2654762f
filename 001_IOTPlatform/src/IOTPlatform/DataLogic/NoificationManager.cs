/*
 * A single shared instance that shows a message as a long alert. MessageReceived queues the work
 * on the UI thread and returns at once, and it resolves IMessage through DependencyService on each
 * call.
 */
using Xamarin.Forms;

namespace IOTPlatform.DataLogic
{
    /// <summary>
    /// 推送消息的本地通知
    /// </summary>
    public sealed class NoificationManager
    {
        private static readonly NoificationManager s_instance = new NoificationManager();

        private NoificationManager()
        {
        }

        public static NoificationManager GetInstance()
        {
            return s_instance;
        }

        public void MessageReceived(string message)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                DependencyService.Get<zaldeVia.Services.IMessage>().LongAlert(message);
            });
        }
    }
}
