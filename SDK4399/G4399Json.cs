namespace SDK4399
{
    public class G4399AdultPopConfig
    {
        public int sort;
        public string content;
        public string funcname;
        public string[] tips;
    }

    public struct G4399AdultJson
    {
        public int code;
        public string message;
        public string sign;

        public G4399AdultResult result;
    }

    public struct G4399AdultResult
    {
        public int idcard_status;
        public string token;
        public int interval;
        public int playtime;
        public int time_remaining;
        public int verify_status;

        public G4399AdultPopConfig[] pop_config;
    }
}
