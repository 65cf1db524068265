using System;

namespace Solredex.CC.ChatModel
{
    /// <summary>
    /// 一条聊天记录
    /// </summary>
    public class ChatMessageModel
    {
        /// <summary>
        /// 聊天对象的用户号
        /// </summary>
        public uint Account { get; set; }
        /// <summary>
        /// 发送时间
        /// </summary>
        public DateTime SendTime { get; set; }
        /// <summary>
        /// 序列化的消息包（IMRequest）
        /// </summary>
        public byte[] Message { get; set; }
        /// <summary>
        /// 该聊天对象的记录总数（查询时填写）
        /// </summary>
        public int SumCount { get; set; }
    }
}
