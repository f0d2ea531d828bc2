/*
 * Singleton that routes word checks to registered checker delegates and returns a default
 * DirtyResult when none are registered.
 */
using GameLibLitJson;
namespace SDKBase.DirtyWord
{
    public class DirtyWordManager : Singleton<DirtyWordManager>
    {
        public delegate DirtyResult DirtyDelegate(string words);
        public DirtyDelegate dirtyDele;

        public void SetDirtyCallBack(DirtyDelegate dirtyDelegate)
        {
            // Handlers accumulate rather than replace; with several registered, CheckDirtyWord
            // gets only the last one's DirtyResult.
            dirtyDele += dirtyDelegate;

        }

        public DirtyResult CheckDirtyWord(string words)
        {
            if (dirtyDele == null)
            {
                return new DirtyResult();
            }
            return dirtyDele(words);
        }
    }

    public class DirtyResult
    {
        public bool result = false;
        public string originalWords = "";
        public string dirtyWords = "";
    }
}
