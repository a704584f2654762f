/*
 * Stores and reads string and boolean values by key, and deletes keys.
 */
namespace zaldeVia.Services
{
    public interface IUserPreferences
    {
        void SetString(string key, string value);
        void SetBoolean(string key, bool value);
        string GetString(string key);
        bool GetBoolean(string key);
        void Delete(string key);
    }
}
