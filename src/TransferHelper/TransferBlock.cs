namespace Solredex.CC.TransferHelper
{
    /// <summary>
    /// 一块文件数据属于哪次传送、在文件中的位置
    /// </summary>
    public class TransferBlock
    {
        /// <summary>
        /// 传送编号
        /// </summary>
        public string Id { get; set; }
        /// <summary>
        /// 在文件中的位置
        /// </summary>
        public long Position { get; set; }
    }
}
