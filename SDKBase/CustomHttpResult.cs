/*
 * Response holder with code, msg and untyped JSON data fields.
 */
using GameLibLitJson;

namespace SDKBase
{
    public class CustomHttpResult
    {
        public int code = 0;
        public string msg = null;
        public JsonData data = null;
    }
}
