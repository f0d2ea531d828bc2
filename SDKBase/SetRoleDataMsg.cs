/*
 * Parses the role JSON from the game into RoleData and stores it on MyUser. A parse failure logs
 * the raw text and leaves the previous role data in place.
 */
using GameLibLitJson;

namespace SDKBase
{
    public class SetRoleDataMsg : IMessageActionBase
    {
        private string curRole;
        public SetRoleDataMsg(string roleData)
        {
            curRole = roleData;
        }
        public void Start()
        {
            try
            {
                var data = JsonMapper.ToObject<RoleData>(curRole);
                Singleton<MyUser>.Instance().roleData = data;
            }
            catch (System.Exception ex)
            {
                Singleton<EVLELIX>.Instance().SDKError("解析RoleData异常 " + curRole + "：" + ex.Message);
                return;
            }
        }
    }
}
