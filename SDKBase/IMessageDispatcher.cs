/*
 * Declares a contract for firing string messages identified by key.
 */
namespace SDKBase {
    public interface IMessageDispatcher {
        void FireMessage(string key, string value);
    }
}
