/*
 * Runs a one-to-one chat window for the contact whose AccountInfoModel is the DataContext. It
 * shows received messages, sends typed rich text, and keeps each sent message in a local message
 * database. The history pane pages through that database. An outgoing message is serialized once
 * as an IMRequest, and the same bytes are both saved and sent; PageCalculate later deserializes
 * them for display. File transfers are kept in m_FileTransferManager, keyed by transfer ID, and
 * the Cancel and Save buttons of each FileInfoControl carry that ID in Tag so the handlers can
 * find their entry. Side panels widen and narrow the window by fixed amounts that the open and
 * close paths undo in pairs, and a window shake is driven by a background timer that moves the
 * window through the dispatcher.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Forms;
using Solredex.CC.DigitalHelper;
using Solredex.CC.WindowContorl;
using Solredex.CC.ChatHelper;
using Solredex.CC.AppResource.Properties;
using Solredex.CC.AppStaticHelper;
using Solredex.CC.FontCompleteContorl;
using Solredex.CC.ChatModel;
using Solredex.CC.Protocol;
using Solredex.CC.Protocols;
using Solredex.CC.PromptAppWindow;
using Timer = System.Timers.Timer;
using Application = System.Windows.Application;
using Button = System.Windows.Controls.Button;
using MessageBox = System.Windows.MessageBox;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using DataFormats = System.Windows.DataFormats;
using Color = System.Windows.Media.Color;
using FontFamily = System.Windows.Media.FontFamily;
using Brushes = System.Windows.Media.Brushes;
using Solredex.CC.TransferHelper;
using Solredex.CC.ChatService;
using System.IO;
using System.Linq;
using Solredex.CC.MainModel;
using Solredex.CC.TextBoxContorl;
using System.Collections.Concurrent;

namespace Solredex.CC.ChatWindow
{
    /// <summary>
    /// ChatToolWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ChatToolWindow
    {
        /// <summary>
        /// Created in the Loaded handler around rtf_EditText; bnt_Send_Click reads its isUnderscore
        /// flag to decide whether the outgoing font is underlined.
        /// </summary>
        private FontControl m_FontControl; //字体设置对象
        /// <summary>
        /// Assigned once the window handle exists (SourceInitialized) and used to attach
        /// Win32.WindowProc as a message hook.
        /// </summary>
        private HwndSource _HwndSource;
        /// <summary>
        /// Created in the Loaded handler, so sending and history paging both depend on Loaded
        /// having run first.
        /// </summary>
        private ChatMessagesDAL chatMesDal; //操作聊天记录数据库
        /// <summary>
        /// Set to 30 in the constructor and used both for the database page query and for working
        /// out totalPage.
        /// </summary>
        private int pageSize; //每页条数
        private int totalPage; //总页数
        /// <summary>
        /// Counts pages backwards from the newest: 0 is the newest page and totalPage - 1 is the
        /// oldest.
        /// </summary>
        private int currentPage; //当前页
        /// <summary>
        /// A fresh timer is created for each shake that does not overlap a running one, and it is
        /// disposed after the last move.
        /// </summary>
        private Timer timer_Action; //窗口抖动定时器
        /// <summary>
        /// Shared between timer ticks; it is only reset to 0 once a shake finishes, so every shake
        /// starts from the beginning.
        /// </summary>
        private int ShakeCounter; //抖动次数
        /// <summary>
        /// The position saved by WindowShakeAction before it moves the window away, so the
        /// following call can put the window back exactly there.
        /// </summary>
        private double shakeLeft, shakeTop; //抖动前的位置
        /// <summary>
        /// Decides whether the next WindowShakeAction call moves the window away or restores it.
        /// </summary>
        private bool shakeMoved; //窗口已移开
        /// <summary>
        /// Cooldown for sending shakes: it is started after each send and stops itself on its first
        /// tick 30 seconds later, and bnt_Shake_Click refuses while it is still enabled.
        /// </summary>
        public DispatcherTimer m_EventShakeTimer; //发送抖动间隔定时器
        /// <summary>
        /// Hides txt_Prompt 3 seconds after Prompt shows it.
        /// </summary>
        public DispatcherTimer m_PromptTimer; //提示信息定时器
        /// <summary>
        /// Keyed by FileTransferModel.ID. It holds outgoing transfers added by
        /// ShowFileTransmissionControl and incoming ones added by ReceiverFileInfo, and an entry is
        /// removed by CloseFileList or bnt_Close_Click.
        /// </summary>
        public Dictionary<string, FileTransferManager> m_FileTransferManager; //文件传送管理

        /// <summary>
        /// 显示收到的消息
        /// </summary>
        public IMRequest ShowMessage
        {
            // Write-only: assigning a request renders it into rtf_ShowText. Nothing is stored.
            set
            {
                // Invoke runs the build on the application dispatcher and waits for it, so the
                // setter can be assigned from a non-UI thread.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    Grid grid = new Grid();
                    WrapPanel WP_UserTalkMessage = new WrapPanel();
                    WP_UserTalkMessage.Margin = new Thickness(3, 3, 3, 3);
                    WP_UserTalkMessage.Orientation = System.Windows.Controls.Orientation.Horizontal;
                    // The header always uses the contact's RealName from the DataContext, because
                    // this setter only shows messages that come in from that contact.
                    TextBlock triname = new TextBlock
                    {
                        FontSize = 12,
                        FontStyle = FontStyles.Normal,
                        FontFamily = new FontFamily("宋体"),
                        Foreground = Brushes.Blue,
                        Text = (DataContext as AccountInfoModel).RealName + " " + value.SendDateTime.ToString("HH:mm:ss")
                    };
                    // The name line and the message body are added as two separate blocks, so the
                    // body always starts on its own line under the header.
                    ChatWindowHelper.RtbDocumentBlocksAdd(rtf_ShowText, triname);
                    string text = value.Encode.GetString(value.Message);
                    // Splits the text into plain runs and picture tags. For "hi<pic|a.png/>yo" the
                    // matches are "hi", then the tag with group 1 "a.png", then "yo". Group 1 is
                    // empty only for plain runs.
                    Regex regex = new Regex("(?is)(?:(?!<pic\\|).)+|<pic\\|\\s*([^/]+)/>");
                    // Replace is used only to visit the matches in order. Its returned string is
                    // discarded, and each evaluator call appends a control to the panel.
                    regex.Replace(text, new MatchEvaluator(delegate(Match match)
                    {
                        // An empty group 1 marks a plain-text run, which is drawn with the
                        // sender's font, size, colour, weight, slant and underline carried in the
                        // request.
                        if (match.Groups[1].Value == string.Empty)
                        {
                            //文字
                            TextBlock tri = new TextBlock
                            {
                                FontSize = value.FontStyle.Size,
                                FontFamily = new FontFamily(value.FontStyle.Name),
                                Foreground = new SolidColorBrush(Color.FromArgb(value.FontColor.A, value.FontColor.R,
                                value.FontColor.G, value.FontColor.B)),
                                FontWeight = value.FontStyle.Bold ? FontWeights.Bold : FontWeights.Normal,
                                FontStyle = value.FontStyle.Italic ? FontStyles.Italic : FontStyles.Normal,
                                TextDecorations = value.FontStyle.Underline ? TextDecorations.Underline : null,
                                Text = match.Groups[0].Value
                            };
                            WP_UserTalkMessage.Children.Add(tri);
                            // The return value is unused, because the controls have already been
                            // added to WP_UserTalkMessage.
                            return null;
                        }
                        //图片
                        WP_UserTalkMessage.Children.Add(new ImageControl(match.Groups[1].Value));
                        return null;
                    }));
                    grid.Children.Add(WP_UserTalkMessage);
                    // The panel goes into a Grid before it is added, so all the runs and images of
                    // one message sit in a single block of the display document.
                    ChatWindowHelper.RtbDocumentBlocksAdd(rtf_ShowText, grid);
                    rtf_ShowText.ScrollToEnd();
                }));
            }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public ChatToolWindow()
        {
            // Set before InitializeComponent so the paging size and the transfer dictionary exist
            // before any XAML-wired handler can run.
            pageSize = 30;
            m_FileTransferManager = new Dictionary<string, Solredex.CC.TransferHelper.FileTransferManager>();
            InitializeComponent();
            // The HwndSource only exists once the native window is created, which is why the hook
            // is attached in SourceInitialized and not in the constructor.
            SourceInitialized += delegate(object sender, EventArgs e)
            {
                //如果用到消息路由的话需让Wpf依附到HwndSource的消息钩子下面
                _HwndSource = PresentationSource.FromVisual((Visual)sender) as HwndSource;
                _HwndSource.AddHook(Win32.WindowProc);
            };
            // Caps the size at the primary screen's working area, so maximizing does not cover the
            // taskbar region.
            this.MaxWidth = Screen.PrimaryScreen.WorkingArea.Width;
            this.MaxHeight = Screen.PrimaryScreen.WorkingArea.Height;
            bnt_Minimize.Click += new RoutedEventHandler(bnt_Minimize_Click);
            bnt_Maximize.Click += new RoutedEventHandler(bnt_Maximize_Click);
            Closed += new EventHandler(ChatToolWindow_Closed);
            bnt_Close.Click += new RoutedEventHandler(bnt_Close_Click);
            Loaded += new RoutedEventHandler(ChatToolWindow_Loaded);
        }

        /// <summary>
        /// 窗体加载事件
        /// </summary>
        void ChatToolWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Both timers are created here, not in the constructor, so Prompt and the shake
            // handlers rely on the window having loaded.
            m_EventShakeTimer = new DispatcherTimer();
            m_EventShakeTimer.Tick += ShakeTimer_OnTick;
            m_EventShakeTimer.Interval = TimeSpan.FromSeconds(30);

            m_PromptTimer = new DispatcherTimer();
            m_PromptTimer.Tick += m_PromptTimer_Tick;
            m_PromptTimer.Interval = TimeSpan.FromSeconds(3);
            //聊天记录数据库
            chatMesDal = new ChatMessagesDAL(string.Format("{0}\\msg.db", Application.Current.Properties["DataBasePath"]));
            rtf_EditText.Document.LineHeight = 1;
            rtf_ShowText.Document.LineHeight = 1;
            // Starts the editor empty, so the first bnt_Send_Click sees Blocks.Count 0 until
            // something is typed or inserted.
            rtf_EditText.Document.Blocks.Clear();

            //弹出菜单
            rtf_ShowText.SetMenuItem(1);
            rtf_EditText.SetMenuItem(2);
            //窗体图标
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            // The embedded logo is written into a memory stream, and that stream becomes the
            // window's icon.
            AppResource.Properties.Resources.Logo.Save(ms);
            // 设置窗体的图标
            ImageConvert.SetWindowIcon(this, ms);
            // The font control is bound to the editor it styles and is placed in sp_Font, which
            // bnt_Font_Click shows and hides.
            m_FontControl = new FontControl(rtf_EditText);
            sp_Font.Children.Add(m_FontControl);
            rtf_EditText.Focus();
        }

        void m_PromptTimer_Tick(object sender, EventArgs e)
        {
            // The timer is stopped after it hides the prompt, so the next Prompt call starts a
            // full new 3-second period.
            txt_Prompt.Visibility = Visibility.Hidden;
            m_PromptTimer.Stop();
        }
        private void Prompt(string txt)
        {
            txt_Prompt.Text = txt;
            txt_Prompt.Visibility = Visibility.Visible;
            // The timer is only started when idle. A second prompt shown 2 seconds after the first
            // therefore disappears about 1 second later, when the first period ends.
            if (!m_PromptTimer.IsEnabled)
            {
                m_PromptTimer.Start();
            }
        }


        /// <summary>
        /// 发送按钮事件
        /// </summary>
        private void bnt_Send_Click(object sender, RoutedEventArgs e)
        {
            TextRange trange = new TextRange(rtf_EditText.Document.ContentStart,
                rtf_EditText.Document.ContentEnd);
            // Both parts must hold to reject: a document that has blocks, such as an inserted
            // image with no text, still gets through.
            if (rtf_EditText.Document.Blocks.Count == 0 && trange.Text.Trim().Length <= 0)
            {
                Prompt("请输入要发送的内容。");
                return;
            }
            // The trimmed text must be under 500 characters. At 499 the message is sent; at 500 it
            // is refused.
            if (trange.Text.Trim().Length >= 500)
            {
                Prompt("您发送的信息内容太长，请分段发送。");
                return;
            }
            // The local copy is shown before the address check, so the message appears in the
            // display even when the contact has no IpAddress and nothing is sent or stored.
            Border bdr_MsgText = ChatWindowHelper.Construe(rtf_EditText);
            ChatWindowHelper.RtbDocumentBlocksAdd(rtf_ShowText, bdr_MsgText);
            AccountInfoModel m = DataContext as AccountInfoModel;
            if (m.IpAddress != null)
            {
                uint uSequence = AppStaticData.Sequence;
                IMRequest imRequest = new IMRequest(Protocols.Version.V_0001, uSequence, 0xaa);
                // CurrentUserInfo is locked here and also when the shake is sent and when history
                // is read.
                lock (AppStaticData.CurrentUserInfo)
                {
                    imRequest.SendUserIdentity = AppStaticData.CurrentUserInfo.UserIdentity;
                }
                imRequest.ReceiveUserIdentity = m.UserIdentity;
                imRequest.SendClientVersion = 0xbb;
                imRequest.SendDateTime = DateTime.Now;
                imRequest.Encode = Encoding.Unicode;
                // Bold and italic come from the editor's own properties, while underline comes
                // from the font control's flag. The flags are OR-ed together, so bold plus italic
                // gives Bold | Italic.
                System.Drawing.FontStyle fontStyle = System.Drawing.FontStyle.Regular;
                if (rtf_EditText.FontWeight == FontWeights.Bold)
                {
                    fontStyle |= System.Drawing.FontStyle.Bold;
                }
                if (rtf_EditText.FontStyle == FontStyles.Italic)
                {
                    fontStyle |= System.Drawing.FontStyle.Italic;
                }
                if (m_FontControl.isUnderscore)
                {
                    fontStyle |= System.Drawing.FontStyle.Underline;
                }
                imRequest.FontStyle = new Font(rtf_EditText.FontFamily.Source,
                    (float)rtf_EditText.FontSize, fontStyle, GraphicsUnit.Point);
                // The editor's Foreground is cast to SolidColorBrush, and its ARGB channels are
                // copied one by one into a System.Drawing colour.
                imRequest.FontColor = System.Drawing.Color.FromArgb(
                    ((SolidColorBrush)rtf_EditText.Foreground).Color.A,
                    ((SolidColorBrush)rtf_EditText.Foreground).Color.R,
                    ((SolidColorBrush)rtf_EditText.Foreground).Color.G,
                    ((SolidColorBrush)rtf_EditText.Foreground).Color.B);
                string strMessage = ChatWindowHelper
                    .GetRichTextBoxBodyConstrue(rtf_EditText, m.IpAddress);
                imRequest.Message = imRequest.Encode.GetBytes(strMessage);
                // The request is serialized once. The same bytes go to the database and to the
                // network, which is why PageCalculate can deserialize stored rows with
                // IMRequest.Deserialize.
                using (MemoryStream ms = new MemoryStream())
                {
                    imRequest.Serialize(ms, 0u);
                    //保存信息
                    ChatMessageModel message = new ChatMessageModel
                    {
                        Account = imRequest.ReceiveUserIdentity,
                        SendTime = imRequest.SendDateTime
                    };
                    // Only the peer's identity, the send time and the raw serialized bytes are
                    // stored; the sender is recovered later from the bytes themselves.
                    message.Message = ms.ToArray();
                    chatMesDal.Add(message);
                    AppStaticData.NetWorkServer.Send(ms.ToArray(), m.IpAddress);
                }

            }
            // The editor is cleared whether or not the message was sent.
            rtf_EditText.Document.Blocks.Clear();
            rtf_EditText.Focus();
            rtf_ShowText.ScrollToEnd();
        }

        void bnt_Font_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the font toolbar between Collapsed and Visible; any other state (Hidden) is
            // treated as visible and collapses it.
            if (sp_Font.Visibility == Visibility.Collapsed)
            {
                sp_Font.Visibility = Visibility.Visible;
            }
            else
            {
                sp_Font.Visibility = Visibility.Collapsed;
            }
        }


        /// <summary>
        /// 表情按钮点击事件
        /// </summary>
        private void bnt_Expression_Click(object sender, RoutedEventArgs e)
        {
            // A single expression window kept in AppStaticData is shown and activated here; it is
            // not created per chat window.
            AppStaticData.m_ChatExpression.Show();
            AppStaticData.m_ChatExpression.Activate();
        }
        /// <summary>
        /// 抖动定时器
        /// </summary>
        void ShakeTimer_OnTick(object sender, EventArgs e)
        {
            // Stopping on the first tick makes this timer a one-shot 30-second cooldown, not a
            // repeating one.
            m_EventShakeTimer.Stop();
        }
        /// <summary>
        /// 窗口抖动
        /// </summary>
        private void bnt_Shake_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // While the cooldown runs, the click only shows a prompt.
                if (m_EventShakeTimer.IsEnabled)
                {
                    Prompt("我累了，您先抖会！");
                    return;
                }
                AccountInfoModel m = DataContext as AccountInfoModel;
                // A contact whose ActiveState is -1, OffLine or Hidden cannot receive a shake, so
                // nothing is sent and no cooldown starts.
                if (m.ActiveState == -1 || m.ActiveState == ActiveStates.OffLine
                    || m.ActiveState == ActiveStates.Hidden)
                {
                    Prompt("用户不在线或隐身，您不能发送窗口抖动");
                    return;
                }
                lock (AppStaticData.CurrentUserInfo)
                {
                    SendTransfer.SendIMRequestInfo(0x38, m, string.Format("{0}给您发送了抖动窗口",
                        AppStaticData.CurrentUserInfo.RealName));
                }
                // The cooldown starts only after the request has been handed to SendTransfer; an
                // exception there skips it and is swallowed below.
                m_EventShakeTimer.Start();
                InsertChatMessage(string.Format("您对{0}发送了抖动窗口", m.RealName));
                // A null request makes WindowShake skip the message text and only shake this
                // window, mirroring what the contact sees.
                WindowShake(null);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 选择图片按钮点击事件
        /// </summary>
        private void bnt_SelectImg_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //选择图片
                Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
                openFileDialog.Title = "选择图片";
                openFileDialog.Filter = "图片文件(*.jpg,*.png,*.gif,*.bmp)|*.jpg;*.png;*.gif;*.bmp";
                openFileDialog.FilterIndex = 0;
                openFileDialog.RestoreDirectory = true;
                openFileDialog.Multiselect = false;
                // ShowDialog returns bool?; cancelling gives false, so nothing is inserted.
                if ((bool)openFileDialog.ShowDialog())
                {

                    FileInfo pinfo = new FileInfo(openFileDialog.FileName);
                    // The limit is 5 × 1,048,576 = 5,242,880 bytes. Anything larger is refused
                    // here and has to go through file transfer.
                    long size = 5 * 1048576;
                    if (pinfo.Length > size)
                    {
                        Prompt("图片文件大小超过5M，请选择传送文件方式发送！");
                        return;
                    }
                    ChatWindowHelper.SelectImageInRichTextBox(rtf_EditText, pinfo);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 文件传送按钮点击事件
        /// </summary>
        private void bnt_SendFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Uses the WinForms dialog with Multiselect, so several files can be handed to
                // ShowFileTransmissionControl at once.
                using (OpenFileDialog openFileDialog = new OpenFileDialog())
                {
                    openFileDialog.Filter = "所有文件(*.*)|*.*";
                    openFileDialog.FilterIndex = 0;
                    openFileDialog.RestoreDirectory = true;
                    openFileDialog.Multiselect = true;
                    if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        ShowFileTransmissionControl(openFileDialog.FileNames.ToList());
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 截取屏幕按钮点击事件
        /// </summary>
        private void bnt_Screenshot_Click(object sender, RoutedEventArgs e)
        {
            ChatWindowHelper.ScreenshotInRichTextBox(this.rtf_EditText);
        }
        /// <summary>
        /// 窗体拖拽上传事件
        /// </summary>
        private void Window_DragOver(object sender, System.Windows.DragEventArgs e)
        {
            try
            {
                // Every DragOver event passes the dropped paths on. Repeats add nothing new,
                // because ShowFileTransmissionControl skips paths already being transferred.
                string[] arrayList = ((string[])e.Data.GetData(DataFormats.FileDrop));
                ShowFileTransmissionControl(arrayList.ToList());
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// 显示文件传输控件并发送文件信息
        /// </summary>
        private void ShowFileTransmissionControl(List<string> list)
        {
            AccountInfoModel model = DataContext as AccountInfoModel;
            // A missing IpAddress counts as offline too, because each transfer needs a remote
            // address.
            if (model.IpAddress == null || model.ActiveState == -1 || model.ActiveState == ActiveStates.OffLine
                 || model.ActiveState == ActiveStates.Hidden)
            {
                Prompt("对方不在线，无法传送文件！");
                return;
            }
            foreach (string item in list)
            {
                // Deduplicates by file path, so a path that already has a transfer is skipped
                // silently.
                var findItem = m_FileTransferManager.FirstOrDefault(m => m.Value.m_FileTransferModel.FilePath == item);
                if (findItem.Value == null)
                {
                    FileTransferManager fileTransferManager = new FileTransferManager(item);
                    // A null model marks an empty file. The prompt is shown and the loop stops, so
                    // files later in the list are not handled.
                    if (fileTransferManager.m_FileTransferModel == null)
                    {
                        Prompt("文件为空，无法发送。");
                        break;
                    }
                    FileInfoControl fileItem = new FileInfoControl();
                    fileItem.HorizontalAlignment = HorizontalAlignment.Center;
                    fileItem.InsertFileShow(fileTransferManager.m_FileTransferModel);
                    // The sending side hides Save; only Cancel is wired, and its Tag holds the
                    // transfer ID that bnt_Canceled_Click passes to CloseFileList.
                    fileItem.bnt_Save.Visibility = Visibility.Collapsed;
                    fileItem.bnt_Canceled.Click += new RoutedEventHandler(bnt_Canceled_Click);
                    // RemotePoint is set before the model is sent and before Start, so both use
                    // the contact's address.
                    fileTransferManager.m_FileTransferModel.RemotePoint = model.IpAddress;
                    fileItem.bnt_Canceled.Tag = fileTransferManager.m_FileTransferModel.ID;
                    spanel_filelist.Children.Add(fileItem);
                    // The peer is told about the file first; then the manager is registered and
                    // started, so progress and cancel lookups can find it by ID.
                    SendTransfer.SendIMRequestInfo(0x39, model, fileTransferManager.m_FileTransferModel);
                    m_FileTransferManager.Add(fileTransferManager.m_FileTransferModel.ID, fileTransferManager);
                    fileTransferManager.Start();
                }
            }
            // Runs even if no new transfer was added; FileRecord does nothing when the dictionary
            // is empty or the file tab is already shown.
            FileRecord();
        }

        /// <summary>
        /// 取消
        /// </summary>
        private void bnt_Canceled_Click(object sender, RoutedEventArgs e)
        {
            Button button = (Button)sender;
            // Passing true makes CloseFileList notify the peer before stopping the transfer
            // locally.
            CloseFileList(DigitalConvert.ToString(button.Tag, ""), "您已经取消发送", true);
        }

        /// <summary>
        /// 保存文件按钮点击事件
        /// </summary>
        private void bnt_Save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                AccountInfoModel model = DataContext as AccountInfoModel;
                Button con = (Button)sender;
                // Save buttons exist only on received files, and their Tag is the transfer ID set
                // in ReceiverFileInfo.
                var findItem = m_FileTransferManager.FirstOrDefault(m => m.Key == DigitalConvert.ToString(con.Tag, ""));
                if (findItem.Value != null)
                {
                    using (SaveFileDialog Save = new SaveFileDialog())
                    {
                        Save.AddExtension = true;
                        Save.Title = "另存为";
                        // The filter is built from FileSuffix on both sides; a suffix of ".zip"
                        // gives ".zip文件|*.zip".
                        Save.Filter = string.Format("{0}文件|*{0}", findItem.Value.m_FileTransferModel.FileSuffix);
                        Save.FileName = findItem.Value.m_FileTransferModel.FileName;
                        if (Save.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            // The output stream is attached before the accept message (0x41) is
                            // sent, so incoming data has somewhere to be written. The Save button
                            // is hidden once the file opens, so the file is accepted only once and
                            // a place that cannot be written can be picked again.
                            FileStream fileStream = new FileStream(Save.FileName, FileMode.Create, FileAccess.Write);
                            con.Visibility = Visibility.Collapsed;
                            findItem.Value.m_FileStream = fileStream;
                            SendTransfer.SendIMRequestInfo(0x41, model, findItem.Value.m_FileTransferModel);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// 打开文件传送显示
        /// </summary>
        private void FileRecord()
        {
            // Only acts when there are transfers and the file tab is still collapsed, so repeated
            // calls do not widen the window again.
            if (m_FileTransferManager.Count > 0 && tabItem_filelist.Visibility == Visibility.Collapsed)
            {
                tabControl_mes.SelectedItem = tabItem_filelist;
                if (tabItem_mes.Visibility == Visibility.Collapsed)
                {
                    // When the history tab is closed the whole side panel was hidden, so it is
                    // opened at 240 wide and the window grows by 90; if history is already open,
                    // no width changes.
                    tabControl_mes.Width = 240;
                    grid_guanggao.Visibility = Visibility.Collapsed;
                    this.Width += 90;
                }
                tabControl_mes.Visibility = Visibility.Visible;
                tabItem_filelist.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Reverses FileRecord once the last file item is gone. With history open it only switches
        /// tabs; otherwise it takes back the 90 and shows grid_guanggao again.
        /// </summary>
        private void FileRecordClose()
        {
            if (spanel_filelist.Children.Count == 0)
            {
                if (tabItem_mes.Visibility == Visibility.Visible)
                {
                    tabControl_mes.SelectedItem = tabItem_mes;
                    tabItem_filelist.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.Width -= 90;
                    tabControl_mes.Visibility = Visibility.Collapsed;
                    tabItem_filelist.Visibility = Visibility.Collapsed;
                    grid_guanggao.Visibility = Visibility.Visible;
                }
            }
        }
        /// <summary>
        /// 聊天记录按钮点击事件
        /// </summary>
        private void bnt_MessageRecord_Click(object sender, RoutedEventArgs e)
        {
            // Opening history always starts at the newest page (currentPage 0).
            if (tabItem_mes.Visibility == Visibility.Collapsed)
            {
                tabControl_mes.Width = 360;
                currentPage = 0;
                PageCalculate();
                grid_guanggao.Visibility = Visibility.Collapsed;
                tabControl_mes.Visibility = Visibility.Visible;
                tabItem_mes.Visibility = Visibility.Visible;
                tabControl_mes.SelectedItem = tabItem_mes;
                // The panel costs 210 in total while history is shown. If the file tab already
                // added 90, only 120 more is added; otherwise the full 210 is added.
                if (tabItem_filelist.Visibility == Visibility.Visible)
                    Width += 120;
                else
                    Width += 210;
                ric_meslist.ScrollToEnd();
            }
            else
            {
                // Closing history undoes the same amounts: back to the 240-wide file panel minus
                // 120, or the whole panel minus 210.
                if (tabItem_filelist.Visibility == Visibility.Visible)
                {
                    tabControl_mes.Width = 240;
                    tabItem_mes.Visibility = Visibility.Collapsed;
                    tabControl_mes.SelectedItem = tabItem_filelist;
                    this.Width -= 120;
                }
                else
                {
                    grid_guanggao.Visibility = Visibility.Visible;
                    tabControl_mes.Visibility = Visibility.Collapsed;
                    tabItem_mes.Visibility = Visibility.Collapsed;
                    this.Width -= 210;
                }
            }
        }
        /// <summary>
        /// 加载聊天记录
        /// </summary>
        private void PageCalculate()
        {
            AccountInfoModel model = DataContext as AccountInfoModel;
            // The query takes the page index, page size and contact identity; each returned row
            // carries the contact's total message count in SumCount.
            List<ChatMessageModel> list = chatMesDal.GetMesCountPage(currentPage, pageSize, model.UserIdentity);
            // With no rows the method returns early, and the previous page, numbers and button
            // states stay as they were.
            if (list.Count <= 0)
            {
                return;
            }
            // Page numbers run backwards from the newest messages. currentPage 0 is the newest
            // page, and the box shows totalPage - currentPage. For example, SumCount 65 with
            // pageSize 30 gives totalPage 3, so currentPage 0 is shown as page 3 and currentPage 2
            // as page 1.
            totalPage = (list[0].SumCount % pageSize == 0) ? 
                list[0].SumCount / pageSize : (list[0].SumCount / pageSize) + 1;
            // The rows are reversed before display, so they are drawn in the opposite order to the
            // one returned by the query.
            list.Reverse();
            textBox_goto.Text = DigitalConvert.ToString(totalPage - currentPage, "");
            txt_pageindex.Text = string.Format("页/{0}页 ", totalPage);
            // All four buttons are enabled and then switched off at the edges. At currentPage 0,
            // next and end are disabled; at totalPage - 1, first and prev are disabled. With one
            // page, all four are off.
            button_first.IsEnabled = true; button_prev.IsEnabled = true;
            button_next.IsEnabled = true; button_end.IsEnabled = true;
            if (currentPage <= 0)
            {
                button_next.IsEnabled = false; button_end.IsEnabled = false;
            }
            if (currentPage >= totalPage - 1)
            {
                button_first.IsEnabled = false; button_prev.IsEnabled = false;
            }
            ric_meslist.Document.Blocks.Clear();
            foreach (ChatMessageModel message in list)
            {
                using (MemoryStream ms = new MemoryStream(message.Message))
                {
                    IMRequest imRequest = new IMRequest(0, 0, 0);
                    imRequest.Deserialize(ms, 0u);
                    string userName;
                    lock (AppStaticData.CurrentUserInfo)
                    {
                        // Rows are stored from the serialized request, so the sender is decided by
                        // comparing its SendUserIdentity with the current user: own name on a
                        // match, the contact's name otherwise.
                        userName = AppStaticData.CurrentUserInfo.UserIdentity ==
                            imRequest.SendUserIdentity ? AppStaticData.CurrentUserInfo.RealName :
                            model.RealName;
                        TextBlock triname = new TextBlock
                        {
                            IsEnabled = false,
                            FontSize = 12,
                            FontStyle = FontStyles.Normal,
                            FontFamily = new FontFamily("宋体"),
                            Foreground = Brushes.Blue,
                            Text = userName + " " + imRequest.SendDateTime.ToString("HH:mm:ss")
                        };
                        ChatWindowHelper.RtbDocumentBlocksAdd(ric_meslist, triname);
                    }
                    //显示输入信息
                    TextBlock tri = new TextBlock
                    {
                        IsEnabled = false,
                        FontSize = imRequest.FontStyle.Size,
                        FontFamily = new FontFamily(imRequest.FontStyle.Name),
                        Foreground = new SolidColorBrush(Color.FromArgb(imRequest.FontColor.A, imRequest.FontColor.R,
                        imRequest.FontColor.G, imRequest.FontColor.B)),
                        FontWeight = imRequest.FontStyle.Bold ? FontWeights.Bold : FontWeights.Normal,
                        FontStyle = imRequest.FontStyle.Italic ? FontStyles.Italic : FontStyles.Normal,
                        TextDecorations = imRequest.FontStyle.Underline ? TextDecorations.Underline : null,
                        Text = imRequest.Encode.GetString(imRequest.Message),
                        TextWrapping = TextWrapping.Wrap
                    };
                    // The whole decoded message goes into one wrapping TextBlock, with the font,
                    // colour and styles saved in the request.
                    ChatWindowHelper.RtbDocumentBlocksAdd(ric_meslist, tri);
                }
            }
            //滚动条移到最下面
            ric_meslist.ScrollToEnd();
        }
        /// <summary>
        /// 加载聊天记录（首页，上一页，下一页，尾页）
        /// </summary>
        private void button_prev_Click(object sender, RoutedEventArgs e)
        {
            // One handler serves all four paging buttons and tells them apart by Name.
            switch (((Button)sender).Name)
            {
                // "First" jumps to the oldest page. With totalPage 3, currentPage becomes 2, which
                // is shown as page 1.
                case "button_first": currentPage = totalPage - 1; break;
                // "Prev" steps towards older pages by increasing currentPage; "next" moves towards
                // newer pages by decreasing it.
                case "button_prev": currentPage += (currentPage < totalPage) ? 1 : 0; break;
                case "button_next": currentPage -= (currentPage > 0) ? 1 : 0; break;
                case "button_end": currentPage = 0; break;
            }
            PageCalculate();
        }
        /// <summary>
        /// 加载聊天记录（跳转页）
        /// </summary>
        private void bnt_Jump_Click(object sender, RoutedEventArgs e)
        {
            // The text is parsed into an int, and text that does not parse yields 0.
            int index = DigitalConvert.ToInt(textBox_goto.Text.Trim(), 0);
            // Numbers above totalPage are ignored, and so is 0 (text that does not parse becomes 0).
            if (index < 1 || index - 1 > totalPage - 1)
            {
                return;
            }
            // Turns the shown page number back into the reversed index: with totalPage 3, entering
            // 1 gives currentPage 2 and entering 3 gives currentPage 0.
            currentPage = totalPage - index;
            PageCalculate();
        }

        private void datepick_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            MessageBox.Show(datepick.SelectedDate.Value.ToString());
        }
        /// <summary>
        /// 关闭按钮点击事件
        /// </summary>
        private void bnt_Close_Click(object sender, RoutedEventArgs e)
        {
            AccountInfoModel m = DataContext as AccountInfoModel;
            // The confirmation is only asked when file items are listed. Declining keeps the
            // window open and every transfer running.
            if (spanel_filelist.Children.Count > 0)
            {
                //弹出文件传输终止提示窗口
                ConfirmWindow confirm = new ConfirmWindow();
                confirm.Owner = this;
                confirm.SetWarningText("您正在进行文件传输，是否要终止！");
                if (confirm.ShowDialog() != true)
                {
                    return;
                }
                // The loop walks a copy of the children, so every transfer is stopped and notified
                // (0x40) and its item removed before the window closes.
                foreach (FrameworkElement item in spanel_filelist.Children.OfType<FrameworkElement>().ToList())
                {
                    if (item is FileInfoControl)
                    {
                        FileInfoControl fileItem = (FileInfoControl)item;
                        var findItem = m_FileTransferManager.FirstOrDefault(k =>
                        k.Key == DigitalConvert.ToString(fileItem.bnt_Canceled.Tag, ""));
                        if (findItem.Value != null)
                        {
                            SendTransfer.SendIMRequestInfo(0x40, m, findItem.Value.m_FileTransferModel);
                            findItem.Value.Stop();
                            m_FileTransferManager.Remove(findItem.Key);
                            spanel_filelist.Children.Remove(item);
                        }
                    }
                }
            }
            // Closing raises Closed, whose handler runs CloseChatWin.
            this.Close();
        }
        /// <summary>
        /// 关闭窗体事件
        /// </summary>
        void ChatToolWindow_Closed(object sender, EventArgs e)
        {
            // Runs for every close path, including closes that bypass bnt_Close_Click.
            CloseChatWin();
        }
        /// <summary>
        /// 关闭聊天窗体通知
        /// </summary>
        private void CloseChatWin()
        {
            try
            {
                AccountInfoModel model = DataContext as AccountInfoModel;
                // Clears the model's reference to this window; any exception, such as a
                // DataContext that is not an AccountInfoModel, is swallowed.
                model.ChatWindow = null;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 最大化按钮点击事件
        /// </summary>
        private void bnt_Maximize_Click(object sender, RoutedEventArgs e)
        {
            if (this.WindowState == System.Windows.WindowState.Maximized)
            {
                this.WindowState = System.Windows.WindowState.Normal;
            }
            else
            {
                this.WindowState = System.Windows.WindowState.Maximized;
            }
        }

        /// <summary>
        /// 最小化按钮点击事件
        /// </summary>
        private void bnt_Minimize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }
        /// <summary>
        /// 文本框文字验证(只能输入数字)
        /// </summary>
        private void textBox_goto_KeyDown(object sender, KeyEventArgs e)
        {
            // Filters keystrokes so the page box takes only numbers; with paste cancelled below,
            // typed digits are the only way in.
            BasicControlsValidation.TextBoxValidationNumber(sender, e);
        }
        /// <summary>
        /// 禁用文本框中的粘贴
        /// </summary>
        private void textBox_goto_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            e.CancelCommand();
        }
        /// <summary>
        /// 富文本编辑框Enter事件
        /// </summary>
        private void rtf_EditText_KeyDown(object sender, KeyEventArgs e)
        {
            // e.SystemKey is Return when Alt is held, so Alt+Enter and Ctrl+Enter both insert a
            // line break while plain Enter sends.
            if (e.SystemKey == Key.Return || (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.Return))
            {
                //换行
                rtf_EditText.AppendText("\r\n");
                //下滑
                rtf_EditText.RaiseEvent(new KeyEventArgs(Keyboard.PrimaryDevice, Keyboard.PrimaryDevice.ActiveSource, 0, Key.Down) { RoutedEvent = KeyDownEvent });
            }
            else
            {
                if (e.Key == Key.Return)
                {
                    // The send handler does not read its arguments, so it can be called with
                    // nulls.
                    bnt_Send_Click(null, null);
                }
            }
        }

        /// <summary>
        /// 接收文件信息
        /// </summary>
        public void ReceiverFileInfo(FileTransferModel fileTransferModel)
        {
            // Builds the receiving-side item. Unlike the sender path, the manager is not started
            // here and Save stays visible, so the user picks a target file first.
            FileTransferManager fileTransferManager = new FileTransferManager(fileTransferModel);
            FileInfoControl fileItem = new FileInfoControl();
            fileItem.HorizontalAlignment = HorizontalAlignment.Center;
            fileItem.bnt_Canceled.Click += new RoutedEventHandler(bnt_Canceled_Click);
            // Both buttons carry the transfer ID in Tag, so Cancel goes through CloseFileList and
            // Save finds the entry with the same key.
            fileItem.bnt_Save.Click += new RoutedEventHandler(bnt_Save_Click);
            fileItem.bnt_Canceled.Tag = fileTransferModel.ID;
            fileItem.bnt_Save.Tag = fileTransferModel.ID;
            fileItem.InsertFileShow(fileTransferModel);
            spanel_filelist.Children.Add(fileItem);
            // Dictionary.Add throws if an entry with the same ID already exists.
            m_FileTransferManager.Add(fileTransferManager.m_FileTransferModel.ID, fileTransferManager);
            FileRecord();
        }
        /// <summary>
        /// 设置进度条
        /// </summary>
        public void SetProgressBar(string id, long current, string nowfileSize)
        {
            try
            {
                // Items are matched by their m_ID, and the loop stops at the first match.
                foreach (var item in spanel_filelist.Children)
                {
                    if (item is FileInfoControl)
                    {
                        FileInfoControl fileItem = (FileInfoControl)item;
                        if (fileItem.m_ID == id)
                        {
                            fileItem.txt_NowFileSize.Text = nowfileSize;
                            // The raw current value is written to the progress bar, so it has to
                            // be in the range the bar was given when the item was set up.
                            fileItem.progressBars.Value = current;
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// 窗口抖动事件
        /// </summary>
        public void WindowShake(Protocol.IMRequest imRequest)
        {
            try
            {
                // Only an incoming shake has a request. Its decoded text is logged in the
                // conversation before the window moves.
                if (imRequest != null)
                {
                    TextBlock tri = new TextBlock
                    {
                        Text = imRequest.Encode.GetString(imRequest.Message)
                    };
                    ChatWindowHelper.RtbDocumentBlocksAdd(rtf_ShowText, tri);
                    rtf_ShowText.ScrollToEnd();
                }
                // A minimized or maximized window is restored first, so the moves to Left and Top
                // take effect and can be seen.
                this.WindowState = System.Windows.WindowState.Normal;
                // This is a System.Timers.Timer, so Elapsed runs off the UI thread and must go
                // through the dispatcher. Each 50 ms tick moves the window once. A shake that
                // comes while one is still running joins it, so one timer moves the window.
                if (timer_Action == null || !timer_Action.Enabled)
                {
                    timer_Action = new Timer();
                    timer_Action.Interval = 50;
                    timer_Action.Elapsed += timer_Action_Elapsed;
                    timer_Action.Start();
                }
            }
            catch (Exception)
            {
            }
        }

        void timer_Action_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // ShakeCounter runs 0 through 5, giving six jolts over about 300 ms. It is then reset
            // to 0 so the next shake starts fresh.
            if (ShakeCounter <= 5)
            {
                // Invoke blocks the timer thread until the move is done on the UI thread, so the
                // moves are applied in order.
                Application.Current.Dispatcher.Invoke(DispatcherPriority.Background,
                    new DELEGATE_SHAKE(WindowShakeAction));
                ++ShakeCounter;
            }
            else
            {
                // The seventh tick only ends the shake: it resets the counter, then stops and
                // disposes the timer.
                ShakeCounter = 0;
                timer_Action.Stop();
                timer_Action.Dispose();
            }
        }

        /// <summary>
        /// This delegate is used to marshal WindowShakeAction onto the dispatcher from the timer
        /// thread.
        /// </summary>
        private delegate void DELEGATE_SHAKE();


        /************************************
         *添加抖动效果
         *分析：我们要让窗体动起来，让窗体的Left属性和Top属性一直
         *变化就可以了(在一定范围内，否则就超出了屏幕范围了)，我
         *们可以通过定时器（Timer）来控制窗体属性的改变。
         ************************************/
        private void WindowShakeAction()
        {
            // A call moves the window away and the next call puts it back where it was, so each
            // jolt shows for one tick and the window ends where it started after the six calls.
            if (shakeMoved)
            {
                this.Left = shakeLeft;
                this.Top = shakeTop;
                shakeMoved = false;
                return;
            }
            // The position is saved before each move away, and the restore branch above puts it
            // back, so the offsets never add up.
            shakeLeft = this.Left;
            shakeTop = this.Top;
            shakeMoved = true;
            int left = DigitalConvert.ToInt(this.Left, 0);
            int top = DigitalConvert.ToInt(this.Top, 0);
            Random rValue = new Random();
            // Each offset is 0 to 19 pixels right and down; for example, Left 100 with Next(20) =
            // 7 becomes 107, and the next call sets it back to 100.
            this.Left = left + rValue.Next(20);
            this.Top = top + rValue.Next(20);
        }

        /// <summary>
        /// 关闭传送文件消息
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="PromptMessage"></param>
        public void CloseFileList(string ID, string PromptMessage, bool isSendIMRequest = false)
        {
            try
            {
                AccountInfoModel m = DataContext as AccountInfoModel;
                // Only the item whose Cancel tag equals ID is handled; the break after removing it
                // ends the loop before the changed children collection is enumerated again.
                foreach (FrameworkElement item in spanel_filelist.Children)
                {
                    if (item is FileInfoControl)
                    {
                        FileInfoControl fileItem = (FileInfoControl)item;
                        if (DigitalConvert.ToString(fileItem.bnt_Canceled.Tag, "") == ID)
                        {
                            var findItem = m_FileTransferManager.FirstOrDefault(k =>
                                k.Key == DigitalConvert.ToString(fileItem.bnt_Canceled.Tag, ""));
                            if (findItem.Value != null)
                            {
                                // With isSendIMRequest false (the default) the peer is not told,
                                // and the transfer only ends locally.
                                if (isSendIMRequest)
                                {
                                    SendTransfer.SendIMRequestInfo(0x40, m, findItem.Value.m_FileTransferModel);
                                }
                                // An open output stream, set when a received file was accepted
                                // through Save, is closed and cleared before the manager is
                                // stopped.
                                if (findItem.Value.m_FileStream != null)
                                {
                                    findItem.Value.m_FileStream.Close();
                                    findItem.Value.m_FileStream = null;
                                }
                                findItem.Value.Stop();
                                // Removes every TransferInfo whose Transfer.Id equals this ID from
                                // the manager's list.
                                findItem.Value.m_TransferInfoList.RemoveAll(
                                    delegate(TransferInfo M) { return M.Transfer.Id == ID; });
                                spanel_filelist.Children.Remove(item);
                                InsertChatMessage(string.Format("{0} {1}", findItem.Value.m_FileTransferModel.FileName, PromptMessage));
                                m_FileTransferManager.Remove(findItem.Key);
                                //判断是否要关闭面板
                                FileRecordClose();
                                // Once the item and its dictionary entry are gone, FileRecordClose
                                // has already decided whether the side panel should close.
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// 显示消息提示
        /// </summary>
        /// <param name="message"></param>
        public void InsertChatMessage(string message)
        {
            try
            {
                // The notice uses a plain TextBlock with default styling, so it stands apart from
                // the styled chat messages.
                TextBlock tri = new TextBlock
                {
                    Text = message
                };
                ChatWindowHelper.RtbDocumentBlocksAdd(rtf_ShowText, tri);
                rtf_ShowText.ScrollToEnd();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// 是否同意文件发送
        /// </summary>
        /// <param name="id"></param>
        public void SetIsSendStatus(string id)
        {
            // An id that is no longer in m_FileTransferManager (cancelled here) changes nothing.
            var findItem = m_FileTransferManager.FirstOrDefault(m => m.Key == id);
            if (findItem.Value != null)
            {
                // Only the IsSend flag on the stored model changes; no UI or network step follows
                // here.
                findItem.Value.m_FileTransferModel.IsSend = true;
            }
        }
    }
}
