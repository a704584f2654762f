/*
 * Exposes one settable untyped object for passing data back.
 */
namespace IOTPlatform.Services
{
    public interface IDataReturnBack
    {
        object ObjectDataReturn { get; set; }
    }
}
