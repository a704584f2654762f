/*
 * Offers long and short text alerts plus a home-key action.
 */
namespace zaldeVia.Services
{
    public interface IMessage
    {
        void LongAlert(string message);
        void ShortAlert(string message);
        void ClickHomeKey();
    }
}
