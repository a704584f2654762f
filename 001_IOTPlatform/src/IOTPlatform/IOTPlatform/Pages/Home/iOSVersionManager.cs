/*
 * Declares a one-method contract, Update, which receives an apkurl string; implementations decide
 * what updating means.
 */
namespace IOTPlatform.Pages.Home
{
	public interface IVersionManager
	{
		void Update(string apkurl);
	}
}
