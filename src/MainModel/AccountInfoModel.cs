using System.Net;
using Solredex.CC.ChatWindow;

namespace Solredex.CC.MainModel
{
    /// <summary>
    /// 用户信息
    /// </summary>
    public class AccountInfoModel
    {
        /// <summary>
        /// 用户号
        /// </summary>
        public uint UserIdentity { get; set; }
        /// <summary>
        /// 姓名
        /// </summary>
        public string RealName { get; set; }
        /// <summary>
        /// 用户的地址，null 表示没有地址
        /// </summary>
        public IPEndPoint IpAddress { get; set; }
        /// <summary>
        /// 在线状态（见 ActiveStates，-1 表示未知）
        /// </summary>
        public int ActiveState { get; set; }
        /// <summary>
        /// 打开的聊天窗体，关闭后为 null
        /// </summary>
        public ChatToolWindow ChatWindow { get; set; }
    }
}
