namespace Solredex.CC.MainModel
{
    /// <summary>
    /// 在线状态（-1 表示未知）
    /// </summary>
    public static class ActiveStates
    {
        /// <summary>
        /// 在线
        /// </summary>
        public const int OnLine = 0;
        /// <summary>
        /// 离线
        /// </summary>
        public const int OffLine = 1;
        /// <summary>
        /// 隐身
        /// </summary>
        public const int Hidden = 2;
    }
}
