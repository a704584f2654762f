/*
 * An Image subclass that adds no behavior; its constructor is empty.
 */
using Xamarin.Forms;

namespace zaldeVia.Views
{
    public class CircleImage : Image
    {
        public CircleImage()
        {
 
        }
    }
}
