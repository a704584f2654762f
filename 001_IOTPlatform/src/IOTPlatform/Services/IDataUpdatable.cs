/*
 * Exposes a single read-write boolean, IsDataReUpdate, on implementers.
 */
namespace IOTPlatform.Services
{
    public interface IDataUpdatable
    {
        bool IsDataReUpdate { get; set; }
    }
}
