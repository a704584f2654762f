/*
 * Exposes a single call that hides the on-screen keyboard.
 */
namespace IOTPlatform.Services
{
    public interface IKeyboardHelper
    {
        void HideKeyboard();
    }
}
