/*
 * Holds one instant-message packet and turns it into bytes and back. Serialize and Deserialize
 * each first seek the stream to the given offset, then write or read the same fields in the same
 * fixed order, so a field added to one must be added at the same place in the other. Both wrap the
 * caller's stream in a BinaryWriter or BinaryReader without disposing it, so the stream stays open
 * afterwards.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;

namespace Solredex.CC.Protocol
{
    /// <summary>
    /// 即时消息数据包：发送的和保存到聊天记录的是同样的字节
    /// </summary>
    public class IMRequest
    {
        /// <summary>
        /// Set by the constructor or by Deserialize and used only as the first two header fields of
        /// the packet; no property exposes them.
        /// </summary>
        private Protocols.Version m_Version; //协议版本
        private uint m_Sequence; //包序号

        /// <summary>
        /// 命令字（0xaa 聊天消息，0x38 窗口抖动，0x39 文件信息，0x40 取消，0x41 同意，0x42 文件数据，0x43 图片）
        /// </summary>
        public byte Command { get; private set; }
        /// <summary>
        /// 发送者
        /// </summary>
        public uint SendUserIdentity { get; set; }
        /// <summary>
        /// 接收者
        /// </summary>
        public uint ReceiveUserIdentity { get; set; }
        /// <summary>
        /// 发送者的客户端版本
        /// </summary>
        public byte SendClientVersion { get; set; }
        /// <summary>
        /// 发送时间
        /// </summary>
        public DateTime SendDateTime { get; set; }
        /// <summary>
        /// 消息内容的编码
        /// </summary>
        public Encoding Encode { get; set; }
        /// <summary>
        /// 字体（名称、大小、样式）
        /// </summary>
        public Font FontStyle { get; set; }
        /// <summary>
        /// 字体颜色
        /// </summary>
        public Color FontColor { get; set; }
        /// <summary>
        /// 消息内容
        /// </summary>
        public byte[] Message { get; set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        public IMRequest(Protocols.Version version, uint sequence, byte command)
        {
            m_Version = version;
            m_Sequence = sequence;
            Command = command;
        }

        /// <summary>
        /// 从流的offset位置起写入数据包
        /// </summary>
        public void Serialize(Stream stream, uint offset)
        {
            // Encode, FontStyle and Message are dereferenced below, so they must be non-null
            // before calling.
            stream.Position = offset;
            BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);
            writer.Write((ushort)m_Version);
            writer.Write(m_Sequence);
            writer.Write(Command);
            writer.Write(SendUserIdentity);
            writer.Write(ReceiveUserIdentity);
            writer.Write(SendClientVersion);
            // ToBinary keeps the DateTime's Kind along with its ticks, and FromBinary restores
            // both.
            writer.Write(SendDateTime.ToBinary());
            // Only the code page number is stored; Deserialize rebuilds the encoding from it with
            // Encoding.GetEncoding.
            writer.Write(Encode.CodePage);
            // A length-prefixed UTF-8 string after a fixed 28-byte header; with the name 宋体 (6
            // UTF-8 bytes plus a 1-byte prefix), the message bytes start 28 + 7 + 16 = 51 bytes
            // after the offset.
            writer.Write(FontStyle.Name);
            writer.Write(FontStyle.Size);
            writer.Write((int)FontStyle.Style);
            writer.Write(FontColor.ToArgb());
            // The message is stored as an Int32 byte count followed by the raw bytes, and the
            // reader uses that count with ReadBytes.
            writer.Write(Message.Length);
            writer.Write(Message);
            writer.Flush();
        }

        /// <summary>
        /// 从流的offset位置起读出数据包
        /// </summary>
        public void Deserialize(Stream stream, uint offset)
        {
            stream.Position = offset;
            BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);
            m_Version = (Protocols.Version)reader.ReadUInt16();
            m_Sequence = reader.ReadUInt32();
            Command = reader.ReadByte();
            SendUserIdentity = reader.ReadUInt32();
            ReceiveUserIdentity = reader.ReadUInt32();
            SendClientVersion = reader.ReadByte();
            SendDateTime = DateTime.FromBinary(reader.ReadInt64());
            Encode = Encoding.GetEncoding(reader.ReadInt32());
            // The font is rebuilt in GraphicsUnit.Point, and the stored int is cast back to the
            // style flags.
            FontStyle = new Font(reader.ReadString(), reader.ReadSingle(), (System.Drawing.FontStyle)reader.ReadInt32(), GraphicsUnit.Point);
            FontColor = Color.FromArgb(reader.ReadInt32());
            Message = reader.ReadBytes(reader.ReadInt32());
        }
    }
}
