/*
 * String constants used as message type names, each equal to its own identifier.
 */
namespace SDKBase
{
    public class BaseMessageType
    {
      

        public const string EVLELIX_SOCKET_Success = "EVLELIX_SOCKET_Success";
        public const string EVLELIX_SetDevelop = "EVLELIX_SetDevelop";

        
    }
}
