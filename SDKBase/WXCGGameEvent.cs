/*
 * Contract for sending game events with a string reply callback, and for sharing.
 */
using System;

namespace SDKBase {
    public interface IWXCGGameEvent {
        void SendGameEvent(string msg, Action<string> action);
        void Share(string msg);
    }
}
