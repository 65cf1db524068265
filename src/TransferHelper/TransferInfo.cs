/*
 * Converts one block of file data to and from the content of command 0x42. ToArray writes the
 * transfer ID as a length-prefixed UTF-8 string, then the 8-byte position, an Int32 data length
 * and the data, and Parse reads them back in the same order.
 */
using System.IO;
using System.Text;

namespace Solredex.CC.TransferHelper
{
    /// <summary>
    /// 一块文件数据（命令 0x42 的内容）
    /// </summary>
    public class TransferInfo
    {
        /// <summary>
        /// 所属传送和位置
        /// </summary>
        public TransferBlock Transfer { get; set; }
        /// <summary>
        /// 数据
        /// </summary>
        public byte[] Data { get; set; }

        /// <summary>
        /// 写成命令内容
        /// </summary>
        public byte[] ToArray()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                BinaryWriter writer = new BinaryWriter(ms, Encoding.UTF8);
                writer.Write(Transfer.Id);
                writer.Write(Transfer.Position);
                // With a 32-character ID, a full block takes 33 + 8 + 4 + 65536 = 65581 bytes.
                writer.Write(Data.Length);
                writer.Write(Data);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// 从命令内容读出数据块
        /// </summary>
        public static TransferInfo Parse(byte[] message)
        {
            BinaryReader reader = new BinaryReader(new MemoryStream(message), Encoding.UTF8);
            return new TransferInfo
            {
                Transfer = new TransferBlock { Id = reader.ReadString(), Position = reader.ReadInt64() },
                Data = reader.ReadBytes(reader.ReadInt32())
            };
        }
    }
}
