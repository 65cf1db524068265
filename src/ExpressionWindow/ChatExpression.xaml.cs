/*
 * An emoticon picker that builds a 28×28 button for each PNG in the Expression folder beside the
 * executable. A click inserts that file into the first open chat window's editor in the same way
 * as a chosen picture, copying it into the image folder under its hash name. Closing only hides
 * the window, so the single instance kept in AppStaticData can be shown again.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Solredex.CC.ChatHelper;
using Solredex.CC.ChatWindow;

namespace Solredex.CC.ExpressionWindow
{
    /// <summary>
    /// 表情窗体：显示程序目录 Expression 文件夹中的表情图片，点击后插入聊天窗体的编辑框
    /// </summary>
    public partial class ChatExpression
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public ChatExpression()
        {
            InitializeComponent();
            // The Expression folder must exist, or GetFiles throws and the window is not built.
            foreach (string file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Expression"), "*.png"))
            {
                Button button = new Button
                {
                    Width = 28,
                    Height = 28,
                    Margin = new Thickness(2),
                    Tag = file,
                    Content = new Image { Source = new BitmapImage(new Uri(file)) }
                };
                button.Click += bnt_Expression_Click;
                wp_Expression.Children.Add(button);
            }
        }

        /// <summary>
        /// 关闭时只隐藏，下次还能Show()
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
        }

        /// <summary>
        /// 表情点击事件：插入聊天窗体的编辑框后隐藏
        /// </summary>
        private void bnt_Expression_Click(object sender, RoutedEventArgs e)
        {
            // Uses the first ChatToolWindow found. With none open, nothing is inserted but the
            // picker still hides.
            ChatToolWindow window = Application.Current.Windows.OfType<ChatToolWindow>().FirstOrDefault();
            if (window != null)
            {
                ChatWindowHelper.SelectImageInRichTextBox(window.rtf_EditText, new FileInfo((string)((Button)sender).Tag));
            }
            Hide();
        }
    }
}
