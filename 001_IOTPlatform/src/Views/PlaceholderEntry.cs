/*
 * An Entry subclass that adds no members and cannot be subclassed further.
 */
using Xamarin.Forms;

namespace IOTPlatform.Views
{
    public sealed class PlaceholderEntry : Entry
    {
        public PlaceholderEntry()
        {
        }
    }
}
