/*
 * Rich text box for the chat windows. The constructor turns off AcceptsReturn. Each call to
 * SetMenuItem replaces the context menu with items bound to WPF's standard clipboard and selection
 * commands, which the RichTextBox carries out itself.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace Solredex.CC.TextBoxContorl
{
    /// <summary>
    /// 聊天用的富文本框：回车不换段，交给窗体的KeyDown处理
    /// </summary>
    public class RtfTextBox : RichTextBox
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public RtfTextBox()
        {
            // 不接受回车，回车键的KeyDown才能到达窗体（窗体自己插入换行）
            AcceptsReturn = false;
        }

        /// <summary>
        /// 设置弹出菜单：1 只读显示框（复制、全选），2 编辑框（剪切、复制、粘贴、全选）
        /// </summary>
        public void SetMenuItem(int type)
        {
            ContextMenu menu = new ContextMenu();
            // Only type 2 adds Cut and Paste; any other value, not just 1, gives Copy and Select
            // All.
            if (type == 2)
            {
                menu.Items.Add(new MenuItem { Header = "剪切", Command = ApplicationCommands.Cut });
            }
            menu.Items.Add(new MenuItem { Header = "复制", Command = ApplicationCommands.Copy });
            if (type == 2)
            {
                menu.Items.Add(new MenuItem { Header = "粘贴", Command = ApplicationCommands.Paste });
            }
            menu.Items.Add(new MenuItem { Header = "全选", Command = ApplicationCommands.SelectAll });
            ContextMenu = menu;
        }
    }
}
