namespace Solredex.CC.Protocols
{
    /// <summary>
    /// 协议版本
    /// </summary>
    public enum Version : ushort
    {
        /// <summary>
        /// 第一版
        /// </summary>
        V_0001 = 1
    }
}
