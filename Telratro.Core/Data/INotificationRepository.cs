/*
 * Declares a store of string keys that can be checked, set, deleted or cleared.
 */
namespace Telratro.Core.Data
{
    public interface INotificationRepository
    {
        bool Get(string key);
        void Set(string key);
        void Delete(string key);
        void Clear();
    }
}
