/*
 * Yes/no dialog: the caller sets the prompt with SetWarningText before showing it, and the OK
 * handler sets DialogResult to true, which closes the modal window and makes ShowDialog return
 * true.
 */
using System.Windows;

namespace Solredex.CC.PromptAppWindow
{
    /// <summary>
    /// 确认对话框：确定时ShowDialog()返回true，取消或关闭时返回false
    /// </summary>
    public partial class ConfirmWindow
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public ConfirmWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 设置提示文字
        /// </summary>
        public void SetWarningText(string text)
        {
            txt_Warning.Text = text;
        }

        /// <summary>
        /// 确定按钮点击事件
        /// </summary>
        private void bnt_OK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
