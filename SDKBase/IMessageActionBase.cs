/*
 * Declares an internal contract for message actions started via Start.
 */
namespace SDKBase {
    interface IMessageActionBase {
        void Start();
    }
}
