/*
 * Describes one offered file and converts it to and from the command content. ToArray writes ID,
 * FileName and FileSuffix as length-prefixed UTF-8 strings, then FileSize as 8 bytes, and Parse
 * reads them back in that order. FilePath, RemotePoint and IsSend are not written, so a parsed
 * model has them unset.
 */
using System.IO;
using System.Net;
using System.Text;

namespace Solredex.CC.TransferHelper
{
    /// <summary>
    /// 传送的文件信息
    /// </summary>
    public class FileTransferModel
    {
        /// <summary>
        /// 传送编号（每次传送唯一）
        /// </summary>
        public string ID { get; set; }
        /// <summary>
        /// 文件路径（发送方）
        /// </summary>
        public string FilePath { get; set; }
        /// <summary>
        /// 文件名
        /// </summary>
        public string FileName { get; set; }
        /// <summary>
        /// 扩展名（带点）
        /// </summary>
        public string FileSuffix { get; set; }
        /// <summary>
        /// 文件大小（字节）
        /// </summary>
        public long FileSize { get; set; }
        /// <summary>
        /// 对方地址
        /// </summary>
        public IPEndPoint RemotePoint { get; set; }
        /// <summary>
        /// 对方已同意接收
        /// </summary>
        public bool IsSend { get; set; }

        /// <summary>
        /// 写成命令内容（编号、文件名、扩展名、大小）
        /// </summary>
        public byte[] ToArray()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                BinaryWriter writer = new BinaryWriter(ms, Encoding.UTF8);
                // BinaryWriter throws on a null string, so ID, FileName and FileSuffix must all be
                // set; an empty suffix is allowed.
                writer.Write(ID);
                writer.Write(FileName);
                writer.Write(FileSuffix);
                writer.Write(FileSize);
                // ToArray returns the whole buffer, whatever the stream's position.
                return ms.ToArray();
            }
        }

        /// <summary>
        /// 从命令内容读出文件信息
        /// </summary>
        public static FileTransferModel Parse(byte[] message)
        {
            // A message shorter than the four fields throws EndOfStreamException while reading.
            BinaryReader reader = new BinaryReader(new MemoryStream(message), Encoding.UTF8);
            return new FileTransferModel
            {
                ID = reader.ReadString(),
                FileName = reader.ReadString(),
                FileSuffix = reader.ReadString(),
                FileSize = reader.ReadInt64()
            };
        }
    }
}
