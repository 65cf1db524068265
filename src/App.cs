/*
 * Runs a one-to-one chat client from six command-line arguments: own user id (also used as the
 * data folder name), own name, listening port, contact id, contact name and contact address:port.
 * OnStartup builds the data folder, the message database, the current user, the network server and
 * a single chat window bound to the contact. Packets from the server's receive threads are moved
 * to the UI thread and routed in Receive by their command byte. ShowProgress hooks a transfer's
 * Progress event to the window's progress bar. OnExit flushes the send queues before the process
 * ends.
 */
using System;
using System.IO;
using System.Net;
using System.Windows;
using Solredex.CC.AppStaticHelper;
using Solredex.CC.ChatHelper;
using Solredex.CC.ChatModel;
using Solredex.CC.ChatService;
using Solredex.CC.ChatWindow;
using Solredex.CC.DigitalHelper;
using Solredex.CC.ExpressionWindow;
using Solredex.CC.MainModel;
using Solredex.CC.Protocol;
using Solredex.CC.TransferHelper;

namespace Solredex.CC
{
    /// <summary>
    /// 程序入口：命令行为 自己的用户号 姓名 端口 对方的用户号 姓名 地址:端口
    /// </summary>
    public class App : Application
    {
        private AccountInfoModel m_Contact; //聊天对象
        private ChatMessagesDAL m_ChatMessagesDAL; //聊天记录数据库

        /// <summary>
        /// 程序入口
        /// </summary>
        [STAThread]
        public static void Main()
        {
            new App().Run();
        }

        /// <summary>
        /// 启动：设置当前用户，开始网络服务，打开与对方的聊天窗体
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            string[] args = e.Args;
            // args[0] is the folder name here and the user id below; if it is not a valid uint,
            // the folder is still created before uint.Parse throws.
            string dataBasePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, args[0]);
            Directory.CreateDirectory(dataBasePath);
            // ChatWindowHelper.ImagePath reads this property, so it must be set before any image
            // is inserted or received.
            Properties["DataBasePath"] = dataBasePath;
            m_ChatMessagesDAL = new ChatMessagesDAL(Path.Combine(dataBasePath, "msg.db"));
            AppStaticData.CurrentUserInfo = new AccountInfoModel
            {
                UserIdentity = uint.Parse(args[0]),
                RealName = args[1],
                ActiveState = ActiveStates.OnLine
            };
            AppStaticData.NetWorkServer = new NetWorkServer(int.Parse(args[2]));
            // The handler is attached before Start, because Received?.Invoke drops any packet that
            // arrives while no handler is attached.
            AppStaticData.NetWorkServer.Received += delegate(byte[] packet)
            {
                // Received fires on a network thread. BeginInvoke queues Receive on the UI thread
                // without blocking the reader, so packets from one connection are handled in
                // arrival order.
                Dispatcher.BeginInvoke(new Action(() => Receive(packet)));
            };
            AppStaticData.NetWorkServer.Start();
            AppStaticData.m_ChatExpression = new ChatExpression();
            string[] address = args[5].Split(':');
            m_Contact = new AccountInfoModel
            {
                UserIdentity = uint.Parse(args[3]),
                RealName = args[4],
                IpAddress = new IPEndPoint(IPAddress.Parse(address[0]), int.Parse(address[1])),
                ActiveState = ActiveStates.OnLine
            };
            ChatToolWindow window = new ChatToolWindow { DataContext = m_Contact };
            m_Contact.ChatWindow = window;
            MainWindow = window;
            // Closing the chat window ends the application, which triggers OnExit.
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            window.Show();
        }

        /// <summary>
        /// 退出：先发完已排队的数据包（如关闭窗体时的取消通知）
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            // Waits up to 5 seconds so queued packets go out; the send threads are background
            // threads and would otherwise stop with the process.
            AppStaticData.NetWorkServer.Flush();
            base.OnExit(e);
        }

        /// <summary>
        /// 把收到的数据包按命令交给对方的聊天窗体
        /// </summary>
        private void Receive(byte[] packet)
        {
            IMRequest request = new IMRequest(0, 0, 0);
            using (MemoryStream ms = new MemoryStream(packet))
            {
                request.Deserialize(ms, 0u);
            }
            ChatToolWindow window = m_Contact.ChatWindow;
            // Packets from anyone but the configured contact, or arriving when no window is set,
            // are dropped.
            if (window == null || request.SendUserIdentity != m_Contact.UserIdentity)
            {
                return;
            }
            switch (request.Command)
            {
                case 0xaa: //聊天消息：保存后显示
                    // The whole raw packet is stored, not just its text, so history can be
                    // deserialized like a freshly received message.
                    m_ChatMessagesDAL.Add(new ChatMessageModel
                    {
                        Account = request.SendUserIdentity,
                        SendTime = request.SendDateTime,
                        Message = packet
                    });
                    window.ShowMessage = request;
                    break;
                case 0x38: //窗口抖动
                    window.WindowShake(request);
                    break;
                case 0x39: //文件信息
                    FileTransferModel model = FileTransferModel.Parse(request.Message);
                    model.RemotePoint = m_Contact.IpAddress;
                    window.ReceiverFileInfo(model);
                    // ShowProgress looks up model.ID in window.m_FileTransferManager, so an entry
                    // for it must exist by this point.
                    ShowProgress(window, model.ID, "文件接收完成");
                    break;
                case 0x40: //对方取消
                    window.CloseFileList(FileTransferModel.Parse(request.Message).ID, "对方取消了文件传送");
                    break;
                case 0x41: //对方同意接收
                    string id = FileTransferModel.Parse(request.Message).ID;
                    // A 0x41 for an id the window does not know is ignored.
                    if (window.m_FileTransferManager.ContainsKey(id))
                    {
                        ShowProgress(window, id, "文件发送完成");
                        window.SetIsSendStatus(id);
                    }
                    break;
                case 0x42: //文件数据
                    TransferInfo block = TransferInfo.Parse(request.Message);
                    FileTransferManager manager;
                    // Data blocks for transfers that are not in the window's managers are dropped.
                    if (window.m_FileTransferManager.TryGetValue(block.Transfer.Id, out manager))
                    {
                        manager.Write(block);
                    }
                    break;
                case 0x43: //图片
                    ChatWindowHelper.SavePicture(request.Message);
                    break;
            }
        }

        /// <summary>
        /// 在窗体上显示一次传送的进度，传送完成时关闭该项并提示
        /// </summary>
        private void ShowProgress(ChatToolWindow window, string id, string completeMessage)
        {
            // Every call adds another handler to this manager. The handler runs wherever Progress
            // is raised, so the UI work is marshalled through the Dispatcher.
            FileTransferManager manager = window.m_FileTransferManager[id];
            manager.Progress += delegate(long current)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    window.SetProgressBar(id, current, DigitalConvert.ToFileSize(current));
                    // Completion requires an exact match: a 2048-byte file closes its item only
                    // when Progress reports 2048.
                    if (current == manager.m_FileTransferModel.FileSize)
                    {
                        window.CloseFileList(id, completeMessage);
                    }
                }));
            };
        }
    }
}
