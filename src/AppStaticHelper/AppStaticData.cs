using System.Threading;
using Solredex.CC.ChatService;
using Solredex.CC.ExpressionWindow;
using Solredex.CC.MainModel;

namespace Solredex.CC.AppStaticHelper
{
    /// <summary>
    /// 程序共享的数据
    /// </summary>
    public static class AppStaticData
    {
        private static int m_Sequence; //最后一个包序号

        /// <summary>
        /// 每次读取得到一个新的包序号
        /// </summary>
        public static uint Sequence
        {
            // Interlocked keeps numbers unique across threads, and the first number is 1. After
            // int.MaxValue the counter wraps to negative values, and the cast turns them into
            // 2147483648 and up.
            get { return (uint)Interlocked.Increment(ref m_Sequence); }
        }
        /// <summary>
        /// 当前用户（使用时加锁）
        /// </summary>
        public static AccountInfoModel CurrentUserInfo;
        /// <summary>
        /// 网络服务
        /// </summary>
        public static NetWorkServer NetWorkServer;
        /// <summary>
        /// 表情窗体
        /// </summary>
        public static ChatExpression m_ChatExpression;
    }
}
