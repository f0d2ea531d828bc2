using GameLibLitJson;

namespace SDKBase
{
    public class CustomHttPResult
    {
        public int code = 0;
        public string msg = null;
        public JsonData data = null;
    }
}
