/*
 * Response holder: integer state, message text and untyped JSON data.
 */
using GameLibLitJson;

namespace SDKBase
{
    public class CustomHttpData
    {
        public int state = 0;
        public string message = null;
        public JsonData data = null;
    }
}
