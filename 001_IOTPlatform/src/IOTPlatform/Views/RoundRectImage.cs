/*
 * An Image subclass with no members of its own.
 */
using Xamarin.Forms;

namespace zaldeVia.Views
{
    public class RoundRectImage : Image
    {
    }
}
