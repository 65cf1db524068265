/*
 * Wraps payloads in IMRequest packets stamped with the current user's id, a new sequence number
 * and the send time, serializes them, and queues them on the shared NetWorkServer for the given
 * address. The two convenience overloads turn text (UTF-16 through Encoding.Unicode) or file info
 * (ToArray) into bytes and drop the result task.
 */
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Solredex.CC.AppStaticHelper;
using Solredex.CC.MainModel;
using Solredex.CC.Protocol;
using Solredex.CC.TransferHelper;

namespace Solredex.CC.ChatService
{
    /// <summary>
    /// 发送命令数据包
    /// </summary>
    public static class SendTransfer
    {
        /// <summary>
        /// 发送带文字的命令（如 0x38 窗口抖动）
        /// </summary>
        public static void SendIMRequestInfo(byte command, AccountInfoModel to, string text)
        {
            SendIMRequestInfo(command, to.UserIdentity, to.IpAddress, Encoding.Unicode.GetBytes(text));
        }

        /// <summary>
        /// 发送文件传送命令（0x39 文件信息，0x40 取消，0x41 同意）
        /// </summary>
        public static void SendIMRequestInfo(byte command, AccountInfoModel to, FileTransferModel file)
        {
            SendIMRequestInfo(command, to.UserIdentity, to.IpAddress, file.ToArray());
        }

        /// <summary>
        /// 以当前用户的名义把命令和内容发到对方地址，返回发送结果
        /// </summary>
        public static Task<bool> SendIMRequestInfo(byte command, uint toIdentity, IPEndPoint to, byte[] message)
        {
            IMRequest imRequest = new IMRequest(Protocols.Version.V_0001, AppStaticData.Sequence, command);
            // Locks CurrentUserInfo, like Construe does, while reading the id.
            lock (AppStaticData.CurrentUserInfo)
            {
                imRequest.SendUserIdentity = AppStaticData.CurrentUserInfo.UserIdentity;
            }
            imRequest.ReceiveUserIdentity = toIdentity;
            imRequest.SendClientVersion = 0xbb;
            imRequest.SendDateTime = DateTime.Now;
            imRequest.Encode = Encoding.Unicode;
            // Font and colour are fixed defaults, not the editor's settings.
            imRequest.FontStyle = SystemFonts.DefaultFont;
            imRequest.FontColor = Color.Black;
            imRequest.Message = message;
            using (MemoryStream ms = new MemoryStream())
            {
                imRequest.Serialize(ms, 0u);
                // ToArray copies the serialized bytes before the stream is disposed. The returned
                // task completes when the send thread writes the packet or fails.
                return AppStaticData.NetWorkServer.Send(ms.ToArray(), to);
            }
        }
    }
}
