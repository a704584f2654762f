/*
 * Requests permission for an AddLandPage and stops location; both return nothing.
 */
using IOTPlatform.Pages.Map;

namespace IOTPlatform.Services
{
    public interface ILocation
    {
        void RequestPerssion(AddLandPage page);
        void StopLocation();
    }
}
