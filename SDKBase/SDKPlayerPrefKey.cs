/*
 * String constants naming stored preference keys; each value equals its constant's name, so
 * renaming one changes the stored key.
 */
namespace SDKBase
{
    public class SDKPlayerPrefKey
    {
       public const string TokenLastTime = "TokenLastTime";
       public const string FlashArgs = "FlashArgs";
       public const string JTAdultInfo = "JTAdultInfo";
       public const string LenovoLoginInfo = "LenovoLoginInfo";
       public const string LastLoginInfo = "LastLoginInfo";
    }
}
