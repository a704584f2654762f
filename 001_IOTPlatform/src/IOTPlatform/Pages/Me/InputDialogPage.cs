/*
 * Declares callbacks taking the confirmed input text, or nothing on cancel.
 */
namespace IOTPlatform.Pages.Me
{
    public delegate void ConfirmHandler(string input);

    public delegate void CancelHandler();
}
